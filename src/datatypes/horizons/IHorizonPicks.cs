namespace callerel.datatypes.horizons
{
    /// <summary>
    /// The picks of one horizon on one survey.
    /// </summary>
    public interface IHorizonPicks
    {
    }

    /// <summary>
    /// The picks of one horizon on one 2D survey.
    /// </summary>
    public interface IHorizonPicks2D : IHorizonPicks
    {
    }
}
