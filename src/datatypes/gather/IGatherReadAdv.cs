namespace callerel.datatypes.gather
{
    /// <summary>
    /// Reads sections, slices and surfaces of a 4D gather file over a 4-dim (inline, crossline, z, frequency) index range.
    /// </summary>
    public interface IGatherReadAdv
    {
    }
}
