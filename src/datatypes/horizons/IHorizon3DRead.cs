namespace callerel.datatypes.horizons
{
    /// <summary>
    /// Read access to the picks of a 3D horizon, by point, point list or rectangle.
    /// </summary>
    public interface IHorizon3DRead
    {
    }
}
