using System.Collections.Generic;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// Keeps an interpretation's horizon groups and horizons. Groups are added first, so that
    /// horizons join them by their GroupIDs when they are added.
    /// </summary>
    public interface IHorizonMgr
    {
        List<HorizonGroup> Groups { get; }
        List<IHorizon> Horizons { get; }
        List<IHorizon> DisplayHorizons { get; }
        void AddGroup(HorizonGroup group);
        void AddHorizons(IList<IHorizon> horizons);
    }
}
