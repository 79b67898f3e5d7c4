namespace callerel.datatypes.seismic3D
{
    /// <summary>
    /// A stored 3D attribute surface: its header, grid geometry and node values, read from a
    /// file whole or headers only.
    /// </summary>
    public interface I3DSeismicAttributeFile
    {
    }
}
