namespace callerel.gpbase.gridding
{
    /// <summary>
    /// The gridding algorithm of a mapping grid or contour set. Files store it as an Int32 code,
    /// which is kept as read; no code here names a method.
    /// </summary>
    public enum GriddingMethod : int
    {
    }

    /// <summary>
    /// What a mapping grid's base grid is built from. Stored as an Int32 code and kept as read.
    /// </summary>
    public enum BaseGridByMethod : int
    {
    }
}
