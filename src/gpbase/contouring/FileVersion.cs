namespace callerel.gpbase.contouring
{
    /// <summary>
    /// Serialization versions of the contour properties block. From 2 on the file holds the
    /// contour properties, from 3 on the grid geometry.
    /// </summary>
    public enum FileVersion : int
    {
        eVersion_2_13 = 4
    }
}
