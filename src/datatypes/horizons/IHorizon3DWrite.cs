namespace callerel.datatypes.horizons
{
    /// <summary>
    /// Write access to the picks of a 3D horizon: setting by point, point list or rectangle, and
    /// erasing.
    /// </summary>
    public interface IHorizon3DWrite
    {
    }
}
