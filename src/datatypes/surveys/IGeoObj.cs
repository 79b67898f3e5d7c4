namespace callerel.datatypes.surveys
{
    /// <summary>
    /// An object kept in the interpretation's storage (a 3D or 2D survey or a mapping grid). ID
    /// orders the storage layers and names pick files.
    /// </summary>
    public interface IGeoObj
    {
        int ID { get; }
    }

    /// <summary>
    /// A geo object that horizons are picked on; pick files are found by its ID.
    /// </summary>
    public interface ISurvey : IGeoObj
    {
    }

    /// <summary>
    /// A 3D seismic survey.
    /// </summary>
    public interface ISeismicSurvey3D : ISurvey
    {
    }

    /// <summary>
    /// A 2D seismic line; VintageName ties it to the vintage it belongs to.
    /// </summary>
    public interface ISeismicSurvey2D : ISurvey
    {
        string VintageName { get; }
    }

    /// <summary>
    /// A mapping grid.
    /// </summary>
    public interface IMappingGrid : ISurvey
    {
    }
}
