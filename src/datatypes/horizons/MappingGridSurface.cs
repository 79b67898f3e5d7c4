/*
 * Bundles a mapping grid, a file name and the horizon they belong to into one object with plain
 * get/set access and no validation, so any of the three stays null until a caller assigns it.
 */
using callerel.datatypes.surveys;
using callerel.datatypes.geometry;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// A class that joins the IMappingGrid data of a surface horizon with horizon metadata information. Useful for picking U/I
    /// and IO interfaces.
    /// Should be passed to IHorizonPicksService for picking and saving back the data.
    /// </summary>
    public class MappingGridSurface : IMappingGridSurface
    {
        IMappingGrid m_grid;
        string m_fileName;
        IHorizon m_horizon;
        public IMappingGrid MappingGrid
        {
            get { return m_grid; }
            set { m_grid = value; }
        }
        public string FileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }
        public IHorizon Horizon
        {
            get { return m_horizon; }
            set { m_horizon = value; }
        }
    }
}
