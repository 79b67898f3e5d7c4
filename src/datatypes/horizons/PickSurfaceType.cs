namespace callerel.datatypes.horizons
{
    /// <summary>
    /// The kind of surface a pick file stream holds. The values index the stream-name tables of
    /// the pick files, so they must stay 0, 1 and 2.
    /// </summary>
    public enum PickSurfaceType : int
    {
        Time = 0,
        Velocity = 1,
        Depth = 2
    }
}
