using System.Collections.Generic;

using callerel.datatypes.surveys;
using callerel.datatypes.geometry;

namespace callerel.datatypes.horizons
{
    /// <summary>
    /// Finds the pick data of horizons on surveys and mapping grids. The seismic factory hands the
    /// manager out only as this interface.
    /// </summary>
    public interface IHorizonPicksMgr
    {
        IMappingGridSurface GetMappingGridSurface(IMappingGrid mappingGrid, IHorizon horz);

        IHorizonPicks2D GetPicks2D(ISeismicSurvey2D survey, IHorizon horz, PickSurfaceType surfaceType);

        /// <summary>
        /// The picks of one horizon on a 3D survey, or null when it has no pick file.
        /// </summary>
        IHorizonPicks3D GetPicks3D(ISeismicSurvey3D survey, IHorizon horz, PickSurfaceType surfaceType);

        void CreatePicks(ISurvey survey, IHorizon horz);

        /// <summary>
        /// Fills picks[h] with horizon h's picks in the enumeration order of range.
        /// </summary>
        void GetPicks3D(ISeismicSurvey3D survey, List<IHorizon> hrzs, IndexRange range, float[][] picks, PickSurfaceType surfaceType);

        /// <summary>
        /// Fills picks[h][n] with horizon h's pick at (ilines[n], xlines[n]).
        /// </summary>
        void GetPicks3D(ISeismicSurvey3D survey, List<IHorizon> hrzs, int[] ilines, int[] xlines, float[][] picks, PickSurfaceType surfaceType);

        void Remove(ISurvey obj, IHorizon horz);
    }
}
