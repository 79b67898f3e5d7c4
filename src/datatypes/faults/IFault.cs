using callerel.datatypes.coordsys;

namespace callerel.datatypes.faults
{
    /// <summary>
    /// A fault of an interpretation: names, the full path of its file, its colour and whether it is
    /// shown. ZUnit is the project's main domain.
    /// </summary>
    public interface IFault
    {
        string Name { get; set; }
        string Symbol { get; set; }
        string FileName { get; set; }
        string HsfID { get; set; }
        int ID { get; set; }
        SeismicZUnit.ZUnit ZUnit { get; set; }
        byte ColorR { get; set; }
        byte ColorG { get; set; }
        byte ColorB { get; set; }
        bool Display { get; set; }
    }
}
