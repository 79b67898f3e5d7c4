namespace callerel.datatypes.interpretation
{
    /// <summary>
    /// The global description of an interpretation. InterpName is the interpretation folder: the
    /// readers set it to the path they read, and the factory keys its managers by it.
    /// </summary>
    public interface ISeismicInterpInfo
    {
        string InterpName { get; }
    }
}
