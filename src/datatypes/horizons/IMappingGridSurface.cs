namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A horizon's surface on a mapping grid.
    /// </summary>
    public interface IMappingGridSurface
    {
    }
}
