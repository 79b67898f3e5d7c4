using System.Collections.Generic;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A horizon of an interpretation. ID is the "hhhh" of its pick files' names; GroupIDs lists
    /// the groups it belongs to.
    /// </summary>
    public interface IHorizon
    {
        string InterpretationPath { get; set; }
        string HorizonName { get; set; }
        string Symbol { get; set; }
        bool IsMultiZ { get; set; }
        string AssocFormationName { get; set; }
        uint ColorRGB { get; set; }
        byte ColorR { get; set; }
        byte ColorG { get; set; }
        byte ColorB { get; set; }
        string HsfID { get; set; }
        HorizonUsage Usage { get; set; }
        float K { get; set; }
        int ID { get; set; }
        EventDectectParams DetectInfo { get; set; }
        ZapParams ZapInfo { get; set; }
        bool Display { get; set; }
        List<int> GroupIDs { get; }

        void AddGroupID(int id);
    }
}
