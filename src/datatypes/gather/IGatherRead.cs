namespace callerel.datatypes.gather
{
    /// <summary>
    /// Reads time-frequency gathers of a 4D (inline, crossline, z, frequency) gather file.
    /// </summary>
    public interface IGatherRead
    {
    }
}
