using System.Collections.Generic;

namespace callerel.datatypes.surveys
{
    /// <summary>
    /// The interpretation's store of surveys, vintages and mapping grids, one layer per kind of
    /// object, each ordered by ID.
    /// </summary>
    public interface IGeoObjStorage
    {
        void AddSeismic3D(IList<ISeismicSurvey3D> surveys);
        void AddVintage(Vintage2D vintage);
        void AddSeismic2D(IList<ISeismicSurvey2D> surveys);
        void AddMappingGrids(IList<IMappingGrid> grids);

        IGeoObjLayer GetLayer(GeoObjEnum type);
        Seismic3DLayer GetSeismic3DLayer();
        Seismic2DLayer GetSeismic2DLayer();
        MappingGridLayer GetMappingGridLayer();
    }
}
