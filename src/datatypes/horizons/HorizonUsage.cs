namespace callerel.datatypes.horizons
{
    /// <summary>
    /// What a horizon is used for. The metadata stores it as an Int32 code, kept as read; no code
    /// here names a usage.
    /// </summary>
    public enum HorizonUsage : int
    {
    }
}
