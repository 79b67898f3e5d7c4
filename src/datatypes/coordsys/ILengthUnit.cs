namespace callerel.datatypes.coordsys
{
    /// <summary>
    /// A unit of length, for map coordinates (XY) and depth.
    /// </summary>
    public interface ILengthUnit
    {
    }
}
