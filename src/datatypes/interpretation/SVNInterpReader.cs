/*
 * Parses the single binary .meta file in an interpretation folder into an
 * SVNSeismicInterpretation, reading fields strictly in file order: global settings, 3D surveys, 2D
 * vintages, 2D surveys, mapping grids, horizon groups, horizons and, for file version 2 and later,
 * faults. The whole file is read into memory first, and its byte length caps every count read
 * through ReadCount. Each optional float is stored as a validity flag followed by the value. The
 * value is always consumed so the stream stays aligned, and it is replaced by NaN when the flag is
 * false. The version number decides whether several records carry extra strings or bytes, so a
 * wrong version misaligns every later field.
 */
using System.IO;
using callerel.cstring;
using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.horizons;
using callerel.datatypes.surveys;
using callerel.generics.intervals;
using callerel.gpbase.gridding;
using System.Collections.Generic;

namespace callerel.datatypes.interpretation
{
    public static class SVNInterpReader
    {
        /// <summary>
        /// Reads an Int32 item count and throws InvalidDataException unless it lies in 0..maxCount.
        /// Callers pass the metadata size in bytes, so a 500-byte file claiming 1000 items fails
        /// here instead of presizing a list with that capacity.
        /// </summary>
        private static int ReadCount(MetaStringReader reader, long maxCount)
        {
            int count = reader.ReadInt32();
            if (count < 0 || count > maxCount)
                throw new InvalidDataException("Invalid item count in interpretation metadata: " + count);
            return count;
        }

        /// <summary>
        /// Expects interpPath to be a folder holding exactly one *.meta file; the returned object
        /// carries the parsed global info, surveys, grids, horizons and faults.
        /// </summary>
        static public SVNSeismicInterpretation ReadInterpMetadata(string interpPath)
        {
            SVNSeismicInterpretation interpInfo = new SVNSeismicInterpretation();

            // Zero matches and more than one match both throw FileNotFoundException, so a folder
            // with two .meta files is rejected as well.
            string[] fileNames = Directory.GetFiles(interpPath, "*.meta");
            if (fileNames.Length != 1)
            {
                throw new FileNotFoundException("Could not find interpretation metadata file in: " + interpPath);
            }

            // Opened read-only; the stream is disposed when the block ends, even if parsing
            // throws.
            using (FileStream fs = new FileStream(fileNames[0], FileMode.Open, FileAccess.Read))
            {
                // The whole file is loaded into memory (ReadBytes reads until it has it all), and
                // metaBytes.Length later serves as the upper bound for item counts.
                byte[] metaBytes = new BinaryReader(fs).ReadBytes((int)fs.Length);
                MemoryStream memStream = new MemoryStream(metaBytes);

                // Surveys and mapping grids go through this storage object, while groups, horizons
                // and faults go to their own managers.
                IGeoObjStorage storages = interpInfo.Storages;

                SVNInterpInfo svnInterpInfo = new SVNInterpInfo();
                // The folder path doubles as the interpretation name and later serves as the base
                // for fault file paths.
                svnInterpInfo.InterpName = interpPath;
                bool opValid;

                MetaStringReader metaReader = new MetaStringReader(memStream, 1024);

                // read global info
                int fileVersion = metaReader.ReadInt32();


                // An Int32 file version has already been read; it later selects between the
                // version 1 and version 2 record layouts. The project name and DOW flag follow it.
                svnInterpInfo.ProjectName = metaReader.ReadString();
                svnInterpInfo.IsDOW = metaReader.ReadBoolean();

                // Only a zero byte means feet and only a zero byte means time; any other value,
                // such as 1 or 7, gives meters or depth respectively.
                svnInterpInfo.LengthUnits = (metaReader.ReadByte() == 0) ? StockLengthUnit.StockLenUnits.STOCK_LEN_FEET : StockLengthUnit.StockLenUnits.STOCK_LEN_METER;
                svnInterpInfo.MainDomain = (metaReader.ReadByte() == 0) ? SeismicZUnit.ZUnit.TIME : SeismicZUnit.ZUnit.DEPTH;

                string wktString = metaReader.ReadString(); // coordinate system WKT string
                string geocentricString = metaReader.ReadString(); // coordinate system alias geocentric string
                string verticalAlias = metaReader.ReadString(); // coordinate system vertical alias string
                svnInterpInfo.CoordSys = new CTCoordSysStrings(wktString, geocentricString, verticalAlias);

                opValid = metaReader.ReadBoolean();
                svnInterpInfo.Datum = metaReader.ReadSingle();
                // if datum is invalid, assign missing value to it.
                if (!opValid)
                    svnInterpInfo.Datum = float.NaN;

                opValid = metaReader.ReadBoolean();
                svnInterpInfo.ReplacementVelocity = metaReader.ReadSingle();
                // if replacement vel is invalid, assign missing value to it.
                if (!opValid)
                    svnInterpInfo.ReplacementVelocity = float.NaN;

                // C# evaluates arguments left to right, so the four doubles are consumed in file
                // order: the first pair for lines, the second for shot points.
                svnInterpInfo.InterpExtents = new GeoRect(
                    new Interval<double>(metaReader.ReadDouble(), metaReader.ReadDouble()), // ActiveLineRange
                    new Interval<double>(metaReader.ReadDouble(), metaReader.ReadDouble())); // ActiveShotPointRange 

                    // Only the exact byte 0x01 turns the area of interest on; 0x02 reads as false.
                    svnInterpInfo.UsingAOI = 0x01 == metaReader.ReadByte();

                // AOI extents are read whether or not UsingAOI is set, because they always occupy
                // the stream.
                svnInterpInfo.AOIExtents = new GeoRect(
                    new Interval<double>(metaReader.ReadDouble(), metaReader.ReadDouble()),
                    new Interval<double>(metaReader.ReadDouble(), metaReader.ReadDouble()));

                // advance over reserved metadata here
                int spare = metaReader.ReadInt32();

                // read the interpreter's Id
                if (fileVersion >= 2)
                    svnInterpInfo.InterpreterHsfID = metaReader.ReadString();

                // setup the return value first
                interpInfo.InterpInfo = svnInterpInfo;

                // metadata is valid, get all of the info out
                // 3D info.
                List<ISeismicSurvey3D> surveys3D = new List<ISeismicSurvey3D>();
                // A count of zero or less skips the loop and adds an empty list.
                int numSurveys3D = metaReader.ReadInt32();
                for (int i = 0; i < numSurveys3D; i++)
                {
                    SeismicSurvey3D surv3D = new SeismicSurvey3D();
                    surv3D.ID = metaReader.ReadInt32();
                    surv3D.Name = metaReader.ReadString();

                    opValid = metaReader.ReadBoolean();
                    surv3D.Datum = metaReader.ReadSingle();
                    // if datum is invalid, assign missing value to it.
                    if (!opValid)
                        surv3D.Datum = float.NaN;

                    WaveletMatch survMatch = new WaveletMatch();
                    // Static shift, phase and gain are three consecutive floats, the same layout
                    // used later for vintages and 2D surveys.
                    survMatch.StaticShift = metaReader.ReadSingle();
                    survMatch.Phase = metaReader.ReadSingle();
                    survMatch.Gain = metaReader.ReadSingle();
                    surv3D.MatchParams = survMatch;

                    // Four Int32 values and then five doubles go into the grid geometry; the sixth
                    // double is fixed at NaN and the last two arguments are null, so none of those
                    // come from the file.
                    surv3D.MainGeometry = new GridGeometry(metaReader.ReadInt32(), metaReader.ReadInt32(),
                                                           metaReader.ReadInt32(), metaReader.ReadInt32(),
                                                           metaReader.ReadDouble(), metaReader.ReadDouble(),
                                                           metaReader.ReadDouble(), metaReader.ReadDouble(),
                                                           metaReader.ReadDouble(), double.NaN,
                                                           null, null);

                    // read the main versions list
                    int numMain3DVersions = ReadCount(metaReader, metaBytes.Length);
                    // Main and timeslice lists share one count because each loop pass reads one
                    // record for each.
                    surv3D.MainVersions = new List<VersionRecord>(numMain3DVersions);
                    surv3D.TimesliceVersions = new List<VersionRecord>(numMain3DVersions);
                    for (int itemIndex = 0; itemIndex < numMain3DVersions; itemIndex++)
                    {
                        // Version 1 records hold three strings and later ones hold four; with 2
                        // versions in a version 2 file, this loop reads 16 strings.
                        if (fileVersion < 2
                            )
                        {
                            surv3D.MainVersions.Add(new VersionRecord(metaReader.ReadString(), metaReader.ReadString(),
                                                                     metaReader.ReadString()));
                            surv3D.TimesliceVersions.Add(new VersionRecord(metaReader.ReadString(),
                                                                           metaReader.ReadString(),
                                                                           metaReader.ReadString()));
                        }
                        else
                        {
                            surv3D.MainVersions.Add(new VersionRecord(metaReader.ReadString(), metaReader.ReadString(),
                                                                     metaReader.ReadString(), metaReader.ReadString()));
                            surv3D.TimesliceVersions.Add(new VersionRecord(metaReader.ReadString(),
                                                                           metaReader.ReadString(),
                                                                           metaReader.ReadString(),
                                                                           metaReader.ReadString()));                            
                        }
                    }
                    // The active version index follows the version lists and is stored as read.
                    surv3D.ActiveVersion = metaReader.ReadInt32();
                    surveys3D.Add(surv3D);
                }

                // add 3D surveys
                storages.AddSeismic3D(surveys3D);
                
                // Vintages
                int numVintages = metaReader.ReadInt32();
                // Each vintage is added to storage as soon as it is read, rather than collected
                // into a list first.
                for (int i = 0; i < numVintages; i++)
                {
                    Vintage2D vintag = new Vintage2D();

                    vintag.Name = metaReader.ReadString();
                    vintag.m_symbol = metaReader.ReadString();

                    opValid = metaReader.ReadBoolean();
                    vintag.Datum = metaReader.ReadSingle();
                    // if datum is invalid, assign missing value to it.
                    if (!opValid)
                        vintag.Datum = float.NaN;

                    WaveletMatch vintMatch = new WaveletMatch();
                    vintMatch.StaticShift = metaReader.ReadSingle();
                    vintMatch.Phase = metaReader.ReadSingle();
                    vintMatch.Gain = metaReader.ReadSingle();
                    vintag.WaveMatch = vintMatch;
                    // The colour is a packed UInt32 read after the wavelet match values.
                    vintag.Color = metaReader.ReadUInt32();
                    storages.AddVintage(vintag);
                }

                // 2D stuff
                int numSurveys2D = ReadCount(metaReader, metaBytes.Length);
                // The capacity comes from a count that ReadCount has already bounded by the file
                // size.
                List<ISeismicSurvey2D> surveys2D = new List<ISeismicSurvey2D>(numSurveys2D);

                for (int i = 0; i < numSurveys2D; i++)
                {
                    SeismicSurvey2D surv2D = new SeismicSurvey2D();

                    // The ID is stored unsigned and cast to int; in the default unchecked context,
                    // 4294967295 becomes -1.
                    surv2D.ID = (int)metaReader.ReadUInt32();
                    surv2D.VintageName = metaReader.ReadString();
                    surv2D.Name = metaReader.ReadString();

                    opValid = metaReader.ReadBoolean();
                    surv2D.Datum = metaReader.ReadSingle();
                    // if datum is invalid, assign missing value to it.
                    if (!opValid)
                        surv2D.Datum = float.NaN;

                    WaveletMatch survMatch = new WaveletMatch();
                    survMatch.StaticShift = metaReader.ReadSingle();
                    survMatch.Phase = metaReader.ReadSingle();
                    survMatch.Gain = metaReader.ReadSingle();
                    surv2D.MatchParams = survMatch;

                    int numVersions = ReadCount(metaReader, metaBytes.Length);

                    // 2D surveys carry only main versions, with no timeslice list, so each pass
                    // reads half as many strings as the 3D loop.
                    List<VersionRecord> mainVersionRecs = new List<VersionRecord>(numVersions);
                    for (int itemIndex = 0; itemIndex < numVersions; itemIndex++)
                    {
                        if ( fileVersion < 2
                          )
                        {
                            mainVersionRecs.Add(new VersionRecord(metaReader.ReadString(), metaReader.ReadString(),
                                                                  metaReader.ReadString()));
                        }
                        else
                        {
                            mainVersionRecs.Add(new VersionRecord(metaReader.ReadString(), metaReader.ReadString(),
                                                                  metaReader.ReadString(), metaReader.ReadString()));
                        }
                    }

                    surv2D.MainVersions = mainVersionRecs;
                    surv2D.ActiveVersion = metaReader.ReadInt32();
                    surveys2D.Add(surv2D);
                }

                // add 2D surveys
                storages.AddSeismic2D(surveys2D);
                
                // mapping grids
                int numGrids = ReadCount(metaReader, metaBytes.Length);
                List<IMappingGrid> mapGrids = new List<IMappingGrid>(numGrids);
                for (int i = 0; i < numGrids; i++)
                {
                    MappingGrid mapGrid = new MappingGrid();
                    mapGrid.ID = (int)metaReader.ReadUInt32();
                    mapGrid.Name = metaReader.ReadString();

                    MappingGridParams mgParams = new MappingGridParams();
                    // Both gridding methods are Int32 values cast to enums, and an undefined
                    // number is kept as is rather than rejected.
                    mgParams.GridMethod = (GriddingMethod)metaReader.ReadInt32();
                    mgParams.BaseGridMethod = (BaseGridByMethod)metaReader.ReadInt32();
                    mgParams.UseOnlySeedPicks = metaReader.ReadBoolean();
                    mgParams.UseOnlyTimeInBounds = metaReader.ReadBoolean();
                    mgParams.UseOnlyVelocityInBounds = metaReader.ReadBoolean();
                    mgParams.UseFaults = metaReader.ReadBoolean();
                    // Grid geometry uses the same nine-value layout as a 3D survey's main
                    // geometry, with the same fixed NaN and null arguments.
                    mapGrid.Geometry = new GridGeometry(metaReader.ReadInt32(), metaReader.ReadInt32(),
                                                        metaReader.ReadInt32(), metaReader.ReadInt32(),
                                                        metaReader.ReadDouble(), metaReader.ReadDouble(),
                                                        metaReader.ReadDouble(), metaReader.ReadDouble(),
                                                        metaReader.ReadDouble(), double.NaN,
                                                        null, null);
                    // Each polygon point takes two doubles, X then Y, so the stream advances 16
                    // bytes per point.
                    int numPolygonPoints = ReadCount(metaReader, metaBytes.Length);
                    // Wrapping polygon points are read only to move past them in the stream. They
                    // are not attached to mapGrid, and mgParams is not attached either.
                    GeoPoint[] wrappingPolygon = new GeoPoint[numPolygonPoints];
                    for (int itemIndex = 0; itemIndex < numPolygonPoints; itemIndex++)
                    {
                        wrappingPolygon[itemIndex].X = metaReader.ReadDouble();
                        wrappingPolygon[itemIndex].Y = metaReader.ReadDouble();
                    }

                    // Each grid is added with only its ID, name and geometry set.
                    mapGrids.Add(mapGrid);
                }

                // add mapping grids 
                storages.AddMappingGrids(mapGrids);

                // get any horizon groups
                int numGroups = ReadCount(metaReader, metaBytes.Length);
                List<HorizonGroup> hrzGroups = new List<HorizonGroup>(numGroups);
                for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
                {
                    HorizonGroup hrzGroup = new HorizonGroup();

                    // Group IDs are stored as UInt16, so they range from 0 to 65535 before
                    // widening to int.
                    hrzGroup.ID = (int)metaReader.ReadUInt16();
                    hrzGroup.Name = metaReader.ReadString();
                    hrzGroup.Comment = metaReader.ReadString();
                    // Groups go to the horizon manager one at a time, before any horizon is read,
                    // while horizons are added later as one batch.
                    interpInfo.HorizonMgr.AddGroup(hrzGroup);
                }

                // get horizon
                int numHorizons = ReadCount(metaReader, metaBytes.Length);
                List<IHorizon> horizons = new List<IHorizon>(numHorizons);
                for (int i = 0; i < numHorizons; i++)
                {
                    IHorizon hrz = new Horizon();
                    // Every horizon records the folder it was loaded from.
                    hrz.InterpretationPath = interpPath;

                    hrz.HorizonName = metaReader.ReadString();

                    hrz.Symbol = metaReader.ReadString();

                    hrz.IsMultiZ = metaReader.ReadBoolean();
                    hrz.AssocFormationName = metaReader.ReadString();
                    // The packed colour is always present. The separate R, G and B bytes and HsfID
                    // follow only in version 2 files, so in version 1 they keep the Horizon
                    // defaults of zero and null.
                    hrz.ColorRGB = metaReader.ReadUInt32();
                    
                    if (fileVersion >= 2)
                    {
                        hrz.ColorR = metaReader.ReadByte();
                        hrz.ColorG = metaReader.ReadByte();
                        hrz.ColorB = metaReader.ReadByte();
                        hrz.HsfID = metaReader.ReadString();
                    }

                    // Usage is an Int32 cast to HorizonUsage, and undefined numbers pass through
                    // unchanged.
                    hrz.Usage = (HorizonUsage)metaReader.ReadInt32();

                    // map fine K to old float K
                    opValid = metaReader.ReadBoolean();
                    // K is stored as a double and narrowed to float, so digits beyond float
                    // precision are rounded, and a false flag then overrides the result with NaN.
                    hrz.K = (float)metaReader.ReadDouble();
                    if (!opValid)
                        hrz.K = float.NaN;

                    hrz.ID = metaReader.ReadInt32();
                   
                    // read groups
                    int numGroupIDs = metaReader.ReadInt32();
                    // Each referenced group ID is a UInt16 widened to int, matching the width of
                    // the group records themselves; duplicates are kept because AddGroupID does
                    // not filter them.
                    for(int idIndex = 0; idIndex < numGroupIDs; idIndex++)
                    {
                        ushort gID = metaReader.ReadUInt16();
                        hrz.AddGroupID(gID);
                    }

                    // Event detection values are read in this fixed order, and the two Int32 enum
                    // fields accept any number.
                    EventDectectParams eventDetectParms = new EventDectectParams();
                    eventDetectParms.AmplitudeTest = metaReader.ReadBoolean();
                    eventDetectParms.AmpThreshholdMax = metaReader.ReadSingle();
                    eventDetectParms.AmpThreshholdMin = metaReader.ReadSingle();
                    eventDetectParms.CorrelationTest = metaReader.ReadBoolean();
                    eventDetectParms.CorrThreshhold = metaReader.ReadSingle();
                    eventDetectParms.CorrWndLen = metaReader.ReadInt32();
                    eventDetectParms.PickType = (EventDectectParams.EventDetectType)metaReader.ReadInt32();
                    eventDetectParms.FineGrain = metaReader.ReadBoolean();
                    eventDetectParms.GuideWndLen = metaReader.ReadInt32();
                    eventDetectParms.InvAmplitude = metaReader.ReadSingle();
                    eventDetectParms.Mode = (EventDectectParams.PickMode)metaReader.ReadInt32();
                    hrz.DetectInfo = eventDetectParms;


                    // Zap settings follow directly after event detection: four flags, a mode, two
                    // doubles, then two Int32 values.
                    ZapParams zapParms = new ZapParams();
                    zapParms.ShowResults = metaReader.ReadBoolean();
                    zapParms.SnapOutput = metaReader.ReadBoolean();
                    zapParms.UpdateDisplay = metaReader.ReadBoolean();
                    zapParms.UseSubSampleFaultPlane = metaReader.ReadBoolean();
                    zapParms.FaultMode = (ZapParams.ZapFaultMode)metaReader.ReadInt32();
                    zapParms.CorrWnd = metaReader.ReadDouble();
                    zapParms.SearchWnd = metaReader.ReadDouble();
                    zapParms.FaultBlurFactor = metaReader.ReadInt32();
                    zapParms.Score = metaReader.ReadInt32();
                    hrz.ZapInfo = zapParms;
                    horizons.Add(hrz);
                }

                // add horizon manager stuff
                interpInfo.HorizonMgr.AddHorizons(horizons);

                // Faults exist only in version 2 files, so for older files FaultMgr stays empty.
                if (fileVersion >= 2)
                {
                    int numFaults = ReadCount(metaReader, metaBytes.Length);
                    List<callerel.datatypes.faults.IFault> fltL = new List<callerel.datatypes.faults.IFault>(numFaults);
                    for (int idx = 0; idx < numFaults; idx++)
                    {
                        callerel.datatypes.faults.IFault flt = new CALLERELSeismicFaults.CALLERELSeismicFault();
                        flt.Name = metaReader.ReadString();
                        flt.Symbol = metaReader.ReadString();
                        // The stored file name is joined to the folder with a backslash; folder
                        // D:\interp and name f1.flt give D:\interp\f1.flt.
                        flt.FileName = string.Format(@"{0}\{1}", svnInterpInfo.InterpName, metaReader.ReadString());
                        flt.HsfID = metaReader.ReadString();
                        flt.ID = metaReader.ReadInt32();
                        // Faults take their Z unit from the interpretation's main domain rather
                        // than from the file.
                        flt.ZUnit = svnInterpInfo.MainDomain;
                        flt.ColorR = metaReader.ReadByte();
                        flt.ColorG = metaReader.ReadByte();
                        flt.ColorB = metaReader.ReadByte();

                        // Each fault goes straight to the fault manager as it is read.
                        interpInfo.FaultMgr.AddFault(flt);
                    }
                }
            }

            // The file stream is already closed by the time this returns.
            return interpInfo;
        }
    }
}
