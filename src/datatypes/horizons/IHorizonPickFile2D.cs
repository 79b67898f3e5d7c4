namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A 2D horizon pick file: a compound file with one pick stream per surface type.
    /// </summary>
    public interface IHorizonPickFile2D
    {
    }
}
