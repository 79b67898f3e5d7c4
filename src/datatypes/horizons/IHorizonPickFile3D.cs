namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A 3D horizon pick file: a compound file with one tiled pick stream per surface type.
    /// </summary>
    public interface IHorizonPickFile3D
    {
    }
}
