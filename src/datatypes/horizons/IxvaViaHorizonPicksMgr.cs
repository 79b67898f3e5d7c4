/*
 * Finds and reads horizon pick files kept in one interpretation folder. Each file name is built
 * from the survey ID as five hex digits, the horizon ID as four decimal digits, and an extension
 * chosen by the kind of survey. GetPicks3D builds the path and returns null when no such file
 * exists; otherwise it wraps the file in a HorizonPicks3D. The two batch overloads call it once
 * per horizon, open the picks, fill that horizon's row of the caller's jagged array and close the
 * file again. EnumPickFiles lists matching files with wildcard patterns that follow the same
 * naming.
 */
using System;
using System.Collections.Generic;
using System.IO;

using callerel.datatypes.surveys;
using callerel.datatypes.horizons;
using Wintellect.PowerCollections;
using callerel.datatypes.geometry;
using callerel.datatypes.exceptions;


namespace callerel.datatypes.horizons
{
    public class IxvaViaHorizonPicksMgr : callerel.datatypes.horizons.IHorizonPicksMgr
    {
        public static String kSVN2DPicksExt = "sv2";

        public static String kSVN3DPicksExt = "sv3";


        Dictionary<Wintellect.PowerCollections.Pair<IGeoObj, IHorizon>,
                         IHorizonPicks> m_map = new Dictionary<Pair<IGeoObj, IHorizon>, IHorizonPicks>();
        /// <summary>
        /// Folder searched for pick files; when null, CreateHorizonPicksFilename yields a bare file
        /// name instead of a path.
        /// </summary>
        string m_interpDirectory;

        public IxvaViaHorizonPicksMgr(string interpDirectory)
        {
            m_interpDirectory = interpDirectory;
        }

        #region IHorizonPicksMgr Members

        public IMappingGridSurface GetMappingGridSurface(IMappingGrid mappingGrid, IHorizon horz)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Support for conventional surveys, currently unimplemented
        /// </summary>
        public IHorizonPicks2D GetPicks2D(ISeismicSurvey2D survey, IHorizon horz, PickSurfaceType surfaceType)
        {
            return null;
        }

        /// <summary>
        /// Support for 3D surveys, including mapping grids
        /// </summary>
        public IHorizonPicks3D GetPicks3D(ISeismicSurvey3D survey, IHorizon horz, PickSurfaceType surfaceType)
        {
            // For a survey type with no extension the name is null, and File.Exists(null) returns
            // false, so null comes back just as for a missing file.
            string path = CreateHorizonPicksFilename(horz, survey, m_interpDirectory);
            if (File.Exists(path) == false)
            {
                return null;
            }
            // surfaceType is handed on to the file reader; the manager itself does not interpret
            // it.
            CALLEREL3DHorizonPickFile file = new CALLEREL3DHorizonPickFile(path, surfaceType);
            return new HorizonPicks3D(horz, survey, file);
        }

        public void CreatePicks(ISurvey survey, IHorizon horz)
        {
        }
        public void GetPicks3D(ISeismicSurvey3D survey, List<IHorizon> hrzs, IndexRange range, float[][] picks, PickSurfaceType surfaceType)
        {
            // i is the picks row for the current horizon; it advances for skipped horizons too, so
            // rows stay aligned with the order of hrzs.
            int i = 0;
            foreach (IHorizon hrz in hrzs)
            {
                IHorizonPicks3D hPickFile = GetPicks3D(survey, hrz, surfaceType);
                // GetPicks3D returns null when the file is missing: that horizon's row is left
                // unchanged, as in the list overload.
                if (hPickFile == null)
                {
                    i++;
                    continue;
                }
                hPickFile.Open(true);
                try
                {
                    // The row is filled in the enumeration order of range, so picks[i] needs at
                    // least as many slots as range yields; the null flag is discarded and the
                    // returned value is stored as is.
                    int id = 0;
                    foreach (Index2 ix in range)
                    {
                        bool isNull = false;
                        picks[i][id] = hPickFile.GetPick(ix.i, ix.j, out isNull);
                        id++;
                    }
                }
                finally
                {
                    // Closing in finally releases the file even when a read throws; that exception
                    // then ends the loop over the remaining horizons.
                    hPickFile.Close();
                }
                i++;
            }
        }
        /// <summary>
        /// ilines and xlines are paired by position: slot j reads inline ilines[j] at crossline
        /// xlines[j], so xlines and each picks[i] must be at least as long as ilines.
        /// </summary>
        public void GetPicks3D(ISeismicSurvey3D survey, List<IHorizon> hrzs, int[] ilines, int[] xlines, float[][] picks, PickSurfaceType surfaceType)
        {
            int i = 0;
            int numHorizons = hrzs.Count;
            int j = 0;
            int ninlines = ilines.Length;
            bool loggedException = false;

            // In this overload a missing file leaves its row untouched, a failed open fills the
            // whole row with NaN, and a failed single read puts NaN in that slot only.
            for (i = 0; i < numHorizons; i++)
            {
                IHorizon hrz = hrzs[i];
                IHorizonPicks3D hPickFile = GetPicks3D(survey, hrz, surfaceType);
                if (hPickFile == null)
                    continue;

                try
                {
                    hPickFile.Open(true);
                }
                catch (Exception)
                {
                    String.Format("HorizonPicksMgr.GetPicks3D - unable to open pick stream, setting data to null ");
                    loggedException = true;

                    // Zap picks with nulls
                    for (j = 0; j < ninlines; j++)
                    {
                        picks[i][j] = float.NaN;
                    }
                    continue; // Loop to next hrz
                }

                for (j = 0; j < ninlines; j++)
                {
                    try
                    {
                        bool isNull = false;
                        picks[i][j] = hPickFile.GetPick(ilines[j], xlines[j], out isNull);
                    }
                    catch
                    {
                        picks[i][j] = float.NaN;
                    }
                }
                hPickFile.Close();
            }
            // Raised only after every horizon has been tried, so the rows of files that did open
            // are already filled when the caller catches it.
            if (loggedException)
            {
                throw new StructuredStorageException("Could not open one or more horizon pick file(s)");
            }
        }
        #region IPickMgr Members

        public void Remove(ISurvey obj, IHorizon horz)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #endregion

        /// <summary>
        /// Search filespec for pick files of the form
        /// HDDDDDhhhh.ext
        /// where DDDDD is geo obj id and hhhh is hrz id
        /// </summary>
        /// <param name="horz"></param>
        /// <returns></returns>
        public IList<String> EnumPickFiles(IHorizon horz)
        {
            // Pattern H*hhhh.* matches this horizon on every survey and survey type; for horizon
            // ID 7 it is H*0007.*.
            string pattern = CreateHorizonPicksPattern(horz);
            // Only the top folder is searched, and full paths are returned.
            return Directory.GetFiles(m_interpDirectory, pattern, SearchOption.TopDirectoryOnly);
        }
        public IList<String> EnumPickFiles(ISurvey survey)
        {
            // For survey ID 26 on a 3D survey the pattern is H0001A*.sv3, which matches every
            // horizon on that survey.
            string pattern = CreateSurveyPicksPattern(survey);

            return Directory.GetFiles(m_interpDirectory, pattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Path/filename for horizon picks on a 3D survey
        /// </summary>
        private static string CreateHorizonPicksFilename(IHorizon horizon, ISurvey survey, String directoryPath)
        {
            // Null is returned when the survey is neither 2D, 3D nor a mapping grid.
            string ext = GetExtension(survey);
            if (ext.Length == 0) return null;
            if (directoryPath != null)
            {
                // Example: survey ID 26, horizon ID 7 on a 3D survey in folder dir gives
                // dir\H0001A0007.sv3. X5 pads the hex to five digits and 0000 pads the decimal to
                // four; a horizon ID above 9999 makes that part longer.
                return String.Format("{3}\\H{0:X5}{1:0000}.{2}", survey.ID, horizon.ID, ext, directoryPath);
            }
            else
            {
                return String.Format("H{0:X5}{1:0000}.{2}", survey.ID, horizon.ID, ext);
            }
        }

        private static string CreateHorizonPicksPattern(IHorizon horz)
        {
            return String.Format("H*{0:0000}.*", horz.ID);
        }

        private static string CreateSurveyPicksPattern(ISurvey survey)
        {
            return String.Format("H{0:X5}*.{1}", survey.ID, GetExtension(survey));
        }

        public static String GetExtension(ISurvey survey)
        {
            // The 2D test comes first, so an object that is both 2D and 3D gets sv2. An empty
            // result tells callers the survey has no pick file type.
            if (survey is ISeismicSurvey2D)
            {
                return kSVN2DPicksExt;
            }
            else if ((survey is ISeismicSurvey3D) || (survey is IMappingGrid))
            {
                return kSVN3DPicksExt;
            }
            else
                return "";
        }
    }
}
