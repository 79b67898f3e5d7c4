/*
 * Reads the single .meta file in an interpretation folder and builds an SVNSeismicInterpretation
 * from it. The whole file is loaded into memory, and a MetaStringReader parses it in a fixed
 * order: header, 3D surveys, 2D vintages, 2D surveys, mapping grids, horizon groups, then
 * horizons. Fields carry no tags, so the order of reads must match the file layout exactly. The
 * leading version number switches on extra fields in version 2 and later. Optional floats are a
 * validity flag followed by a value, and the value becomes NaN when the flag is false. Counts used
 * to presize lists or arrays are bounded by CheckCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using callerel.datatypes.coordsys;
using callerel.cstring;
using callerel.datatypes.geometry;
using callerel.datatypes.surveys;
using callerel.gpbase.gridding;
using callerel.generics.intervals;
using callerel.datatypes.horizons;

namespace callerel.datatypes.interpretation
{
    public static class SVNInterpReader64Only
    {
        /// <summary>
        /// Requires exactly one *.meta file in interpPath. Parsing fills si.InterpInfo, the
        /// storages and si.HorizonMgr. Any exception thrown while parsing propagates, so no partly
        /// built interpretation is returned.
        /// </summary>
        public static SVNSeismicInterpretation ReadInterpMetadata(string interpPath)
        {
                SVNSeismicInterpretation si = new SVNSeismicInterpretation();

                string[] filenames = Directory.GetFiles(interpPath, "*.meta");
                // Zero or several matching files both throw, so the method never has to choose
                // between metadata files.
                if (filenames.Length != 1)
                    throw new FileNotFoundException("Could not find interpretation metadata file in: " + interpPath);

                using (FileStream fs = new FileStream(filenames[0], FileMode.Open, FileAccess.Read))
                {
                    // Loads the whole file into memory so every list count can be checked against
                    // the file size. ReadBytes reads until the buffer is full, which a single Read
                    // call is not guaranteed to do for every stream type.
                    byte[] metaBytes = new BinaryReader(fs).ReadBytes((int)fs.Length);

                    // All remaining reads come from this in-memory copy, and metaBytes.Length
                    // serves as the upper bound for counts.
                    MemoryStream ms = new MemoryStream(metaBytes);
                    IGeoObjStorage storages = si.Storages;

                    SVNInterpInfo interpInfo = new SVNInterpInfo();
                    // The interpretation name is the folder path passed in; no name is read from
                    // the file here.
                    interpInfo.InterpName = interpPath;

                    bool anythingValid = false;

                    MetaStringReader mtdata = new MetaStringReader(ms, 1024);

                    // Read first because it decides the layout below. Version 2 or later adds
                    // InterpreterHsfID, a fourth string in every VersionRecord, and per-horizon R,
                    // G and B bytes plus HsfID.
                    int versionNumber = mtdata.ReadInt32();

                    interpInfo.ProjectName = mtdata.ReadString();
                    interpInfo.IsDOW = mtdata.ReadBoolean();
                    // Only 0 means feet; any other byte value gives meters.
                    interpInfo.LengthUnits = mtdata.ReadByte() == 0 ? StockLengthUnit.StockLenUnits.Feet :
                        StockLengthUnit.StockLenUnits.Meters;
                    // Only 0 means TWT; any other byte value gives TVD.
                    interpInfo.MainDomain =
                        mtdata.ReadByte() == 0 ? SeismicZUnit.ZUnit.TWT : SeismicZUnit.ZUnit.TVD;

                    string csuse = mtdata.ReadString();
                    string vendor = mtdata.ReadString();
                    string vendorcs = mtdata.ReadString();
                    // The three coordinate-system strings are passed in the order they are stored.
                    interpInfo.CoordSys = new CTCoordSysStrings(csuse, vendor, vendorcs);

                    // anythingValid is reused as the validity flag for each optional value. The
                    // value is read whatever the flag says so the stream stays aligned: a false
                    // flag followed by 1200.0 still consumes the float, and Datum ends up NaN.
                    anythingValid = mtdata.ReadBoolean();
                    interpInfo.Datum = mtdata.ReadSingle();

                    if (!anythingValid) interpInfo.Datum = Single.NaN;

                    anythingValid = mtdata.ReadBoolean();
                    interpInfo.ReplacementVelocity = mtdata.ReadSingle();

                    if (!anythingValid) interpInfo.ReplacementVelocity = Single.NaN;

                    // C# evaluates arguments left to right, so the first two doubles form the
                    // first Interval and the next two form the second.
                    interpInfo.InterpExtents = new GeoRect(new Interval<double>(mtdata.ReadDouble(), mtdata.ReadDouble()),
                                                           new Interval<double>(mtdata.ReadDouble(), mtdata.ReadDouble()));

                    // True only when the byte equals 1; 0, 2 or any other value gives false.
                    interpInfo.UsingAOI = mtdata.ReadByte() == 1;

                    interpInfo.AOIExtents = new GeoRect(new Interval<double>(mtdata.ReadDouble(), mtdata.ReadDouble()),
                                                      new Interval<double>(mtdata.ReadDouble(), mtdata.ReadDouble()));

                    // This Int32 is read and discarded only to move past it in the stream.
                    mtdata.ReadInt32();

                    if (versionNumber >= 2)
                    {
                        interpInfo.InterpreterHsfID = mtdata.ReadString();
                    }

                    // Assigned before the survey sections, which do not depend on it.
                    si.InterpInfo = interpInfo;

                    // read 3D surveys

                    int numSurveys = mtdata.ReadInt32();

                    List<ISeismicSurvey3D> surveys = new List<ISeismicSurvey3D>();

                    // Each 3D survey record holds an ID, a name, a datum flag and value, three
                    // wavelet-match floats, the grid geometry, the version records, and finally
                    // the active version.
                    for (int i = 0; i < numSurveys; i++)
                    {
                        SeismicSurvey3D survey = new SeismicSurvey3D();

                        survey.ID = mtdata.ReadInt32();
                        survey.Name = mtdata.ReadString();

                        anythingValid = mtdata.ReadBoolean();
                        survey.Datum = mtdata.ReadSingle();

                        if (!anythingValid) survey.Datum = Single.NaN;

                        WaveletMatch match = new WaveletMatch();
                        match.StaticShift = mtdata.ReadSingle();
                        match.Phase = mtdata.ReadSingle();
                        match.Gain = mtdata.ReadSingle();


                        survey.MatchParams = match;

                        // Four ints and five doubles come from the file; the last three arguments
                        // are constants, not stored data. Assigning MainGeometry also rebuilds the
                        // survey's oriented box.
                        survey.MainGeometry = new GridGeometry(mtdata.ReadInt32(),  // istart
                                                                mtdata.ReadInt32(), // jstart 
                                                                mtdata.ReadInt32(), // insteplines
                                                                mtdata.ReadInt32(), // xsteptraces
                                                                mtdata.ReadDouble(), // easting0
                                                                mtdata.ReadDouble(), // easting10
                                                                mtdata.ReadDouble(), // easting01
                                                                mtdata.ReadDouble(), // northing0
                                                                mtdata.ReadDouble(), // northing10
                                                                double.NaN,          // northing01
                                                                null,                // csi
                                                                null);               // ulu

                        // Each counted version holds one main record followed by one timeslice
                        // record, so the two lists end up the same length, with matching indexes.
                        int numVersions = CheckCount(mtdata.ReadInt32(), metaBytes.Length);
                        survey.MainVersions = new List<VersionRecord>(numVersions);
                        survey.TimesliceVersions = new List<VersionRecord>(numVersions);

                        for (int v = 0; v < numVersions; v++)
                        {
                            // Before version 2 a record has three strings, from version 2 on it
                            // has four. With 2 versions in a version-1 file that is 2 × 2 × 3 = 12
                            // strings.
                            if (versionNumber < 2)
                            {
                                survey.MainVersions.Add(new VersionRecord(mtdata.ReadString(), mtdata.ReadString(),
                                                                          mtdata.ReadString()));
                                survey.TimesliceVersions.Add(new VersionRecord(mtdata.ReadString(), mtdata.ReadString(),
                                                                               mtdata.ReadString()));
                            }
                            else
                            {
                                survey.MainVersions.Add(new VersionRecord(mtdata.ReadString(), mtdata.ReadString(),
                                                                          mtdata.ReadString(), mtdata.ReadString()));
                                survey.TimesliceVersions.Add(new VersionRecord(mtdata.ReadString(), mtdata.ReadString(),
                                                                               mtdata.ReadString(), mtdata.ReadString()));
                            }
                        }

                        // Read after all version records and stored exactly as found.
                        survey.ActiveVersion = mtdata.ReadInt32();

                        surveys.Add(survey);
                    }

                    // All 3D surveys are handed to storage together, after the loop.
                    storages.AddSeismic3D(surveys);

                    // read Vintages
                    int numVintages = mtdata.ReadInt32();

                    // Each vintage holds a name, a symbol, a datum flag and value, three
                    // wavelet-match floats and a UInt32 color, and is stored as soon as it is
                    // read.
                    for (int i = 0; i < numVintages; i++)
                    {
                        Vintage2D vintage = new Vintage2D();
                        vintage.Name = mtdata.ReadString();
                        vintage.m_symbol = mtdata.ReadString();

                        anythingValid = mtdata.ReadBoolean();
                        vintage.Datum = mtdata.ReadSingle();

                        if (!anythingValid) vintage.Datum = Single.NaN;

                        WaveletMatch match = new WaveletMatch();
                        match.StaticShift = mtdata.ReadSingle();
                        match.Phase = mtdata.ReadSingle();
                        match.Gain = mtdata.ReadSingle();

                        vintage.WaveMatch = match;

                        vintage.Color = mtdata.ReadUInt32();
                        storages.AddVintage(vintage);
                    }


                    // read 2D surveys

                    int num2dsurveys = CheckCount(mtdata.ReadInt32(), metaBytes.Length);
                    // The capacity comes from the count already bounded by CheckCount.
                    List<ISeismicSurvey2D> surveys2d = new List<ISeismicSurvey2D>(num2dsurveys);

                    for (int i = 0; i < num2dsurveys; i++)
                    {
                        SeismicSurvey2D survey = new SeismicSurvey2D();

                        // Stored unsigned and cast to int; in the default unchecked context,
                        // values above int.MaxValue become negative IDs.
                        survey.ID = (int)mtdata.ReadUInt32();
                        survey.VintageName = mtdata.ReadString();
                        survey.Name = mtdata.ReadString();

                        anythingValid = mtdata.ReadBoolean();
                        survey.Datum = mtdata.ReadSingle();

                        if (!anythingValid) survey.Datum = Single.NaN;

                        WaveletMatch match = new WaveletMatch();
                        match.StaticShift = mtdata.ReadSingle();
                        match.Phase = mtdata.ReadSingle();
                        match.Gain = mtdata.ReadSingle();

                        survey.MatchParams = match;
                        // 2D surveys store only main version records, with no timeslice records,
                        // so each version is a single record.
                        int numVersions = CheckCount(mtdata.ReadInt32(), metaBytes.Length);
                        List<VersionRecord> mversions = new List<VersionRecord>(numVersions);

                        for (int x = 0; x < numVersions; x++)
                        {
                            if (versionNumber < 2)
                            {
                                mversions.Add(new VersionRecord(
                                                   mtdata.ReadString(), mtdata.ReadString(),
                                                   mtdata.ReadString()));
                            }
                            else
                            {
                                mversions.Add(new VersionRecord(
                                                   mtdata.ReadString(), mtdata.ReadString(),
                                                   mtdata.ReadString(), mtdata.ReadString()));
                            }
                        }
                        survey.MainVersions = mversions;

                        // Read after the version records, as in the 3D survey layout.
                        survey.ActiveVersion = mtdata.ReadInt32();

                        surveys2d.Add(survey);
                    }

                    // All 2D surveys are stored together after the loop, after the vintages whose
                    // names they carry.
                    storages.AddSeismic2D(surveys2d);


                    // read mapping grids
                    int nummg = CheckCount(mtdata.ReadInt32(), metaBytes.Length);
                    // The capacity comes from the count already bounded by CheckCount.
                    List<IMappingGrid> grids = new List<IMappingGrid>(nummg);

                    for (int i = 0; i < nummg; i++)
                    {
                        MappingGrid grid = new MappingGrid();

                        grid.ID = (int)mtdata.ReadUInt32();
                        grid.Name = mtdata.ReadString();

                        //read params
                        MappingGridParams mg_params = new MappingGridParams();

                        // The enums are cast from raw Int32 values without validation, so an
                        // unknown number becomes an undefined enum value and does not throw.
                        mg_params.GridMethod = (GriddingMethod)mtdata.ReadInt32();
                        mg_params.BaseGridMethod = (BaseGridByMethod)mtdata.ReadInt32();
                        mg_params.UseOnlySeedPicks = mtdata.ReadBoolean();
                        mg_params.UseOnlyTimeInBounds = mtdata.ReadBoolean();
                        mg_params.UseOnlyVelocityInBounds = mtdata.ReadBoolean();
                        mg_params.UseFaults = mtdata.ReadBoolean();

                        grid.Params = mg_params;

                        // Same geometry layout as the 3D survey: four ints, five doubles, and
                        // three constant arguments.
                        grid.Geometry = new GridGeometry(mtdata.ReadInt32(),  // istart
                                                            mtdata.ReadInt32(), // jstart 
                                                            mtdata.ReadInt32(), // insteplines
                                                            mtdata.ReadInt32(), // xsteptraces
                                                            mtdata.ReadDouble(), // easting0
                                                            mtdata.ReadDouble(), // easting10
                                                            mtdata.ReadDouble(), // easting01
                                                            mtdata.ReadDouble(), // northing0
                                                            mtdata.ReadDouble(), // northing10
                                                            double.NaN,          // northing01
                                                            null,                // csi
                                                            null);               // ulu

                        // Each polygon vertex is two doubles. A count of 4 consumes 8 doubles, or
                        // 64 bytes.
                        int len = CheckCount(mtdata.ReadInt32(), metaBytes.Length);
                        GeoPoint[] wrappingPolygon = new GeoPoint[len];
                        for (int p = 0; p < len; p++)
                        {
                            wrappingPolygon[p].X = mtdata.ReadDouble();
                            wrappingPolygon[p].Y = mtdata.ReadDouble();
                        }

                        grid.WrappingPolygon = wrappingPolygon;

                        grids.Add(grid);
                    }

                    // The grids are stored only after every grid's polygon has been read.
                    storages.AddMappingGrids(grids);

                    //read horizon groups
                    int numGroups = mtdata.ReadInt32();

                    // Groups are registered before any horizon is read, so that AddHorizons can
                    // later find each group by ID.
                    for (int i = 0; i < numGroups; i++)
                    {
                        HorizonGroup group = new HorizonGroup();
                        // Group IDs are stored as UInt16, so they fall in 0–65535, the same width
                        // as the group IDs listed in each horizon.
                        group.ID = (int)mtdata.ReadUInt16();
                        group.Name = mtdata.ReadString();
                        group.Comment = mtdata.ReadString();
                        si.HorizonMgr.AddGroup(group);
                    }


                    // read horizons
                    int numHorizons = CheckCount(mtdata.ReadInt32(), metaBytes.Length);
                    List<IHorizon> hors = new List<IHorizon>(numHorizons);

                    for (int i = 0; i < numHorizons; i++)
                    {
                        IHorizon hrz = new Horizon();

                        // Each horizon records the folder it was loaded from.
                        hrz.InterpretationPath = interpPath;
                        hrz.HorizonName = mtdata.ReadString();
                        hrz.Symbol = mtdata.ReadString();
                        hrz.IsMultiZ = mtdata.ReadBoolean();
                        hrz.AssocFormationName = mtdata.ReadString();
                        // The packed color is always present; the separate R, G and B bytes and
                        // HsfID follow only from version 2 on.
                        hrz.ColorRGB = mtdata.ReadUInt32();

                        if (versionNumber >= 2)
                        {
                            hrz.ColorR = mtdata.ReadByte();
                            hrz.ColorG = mtdata.ReadByte();
                            hrz.ColorB = mtdata.ReadByte();
                            hrz.HsfID = mtdata.ReadString();
                        }

                        hrz.Usage = (HorizonUsage)mtdata.ReadInt32();

                        // K is stored as a double but narrowed to float; NaN when not valid.
                        anythingValid = mtdata.ReadBoolean();
                        hrz.K = (float)mtdata.ReadDouble();
                        if (!anythingValid) hrz.K = Single.NaN;

                        // The horizon ID is a signed Int32, unlike the unsigned IDs used for 2D
                        // surveys and grids.
                        hrz.ID = mtdata.ReadInt32();

                        int numGroupIDs = mtdata.ReadInt32();

                        // Each group ID is a UInt16. Here it is only recorded on the horizon;
                        // HorizonMgr links the horizon to the groups when the list is added.
                        for (int j = 0; j < numGroupIDs; j++)
                        {
                            int n = mtdata.ReadUInt16();
                            hrz.AddGroupID(n);
                        }

                        // Eleven detection fields in fixed order. The maximum amplitude threshold
                        // comes before the minimum, and the enums are cast from Int32 without
                        // checks.
                        EventDectectParams detectInfo = new EventDectectParams();

                        detectInfo.AmplitudeTest = mtdata.ReadBoolean();
                        detectInfo.AmpThreshholdMax = mtdata.ReadSingle(); ;
                        detectInfo.AmpThreshholdMin = mtdata.ReadSingle(); ;
                        detectInfo.CorrelationTest = mtdata.ReadBoolean();
                        detectInfo.CorrThreshhold = mtdata.ReadSingle(); ;
                        detectInfo.CorrWndLen = mtdata.ReadInt32();
                        detectInfo.PickType = (EventDectectParams.EventDetectType)(mtdata.ReadInt32());
                        detectInfo.FineGrain = mtdata.ReadBoolean();
                        detectInfo.GuideWndLen = mtdata.ReadInt32();
                        detectInfo.InvAmplitude = mtdata.ReadSingle();
                        detectInfo.Mode = (EventDectectParams.PickMode)mtdata.ReadInt32();

                        hrz.DetectInfo = detectInfo;

                        // Nine fields: four bools, an Int32 fault mode, two doubles for the
                        // correlation and search windows, then two Int32 values.
                        ZapParams zapInfo = new ZapParams();

                        zapInfo.ShowResults = mtdata.ReadBoolean();
                        zapInfo.SnapOutput = mtdata.ReadBoolean();
                        zapInfo.UpdateDisplay = mtdata.ReadBoolean();
                        zapInfo.UseSubSampleFaultPlane = mtdata.ReadBoolean();
                        zapInfo.FaultMode = (ZapParams.ZapFaultMode)(mtdata.ReadInt32());
                        zapInfo.CorrWnd = mtdata.ReadDouble();
                        zapInfo.SearchWnd = mtdata.ReadDouble();
                        zapInfo.FaultBlurFactor = mtdata.ReadInt32();
                        zapInfo.Score = mtdata.ReadInt32();

                        hrz.ZapInfo = zapInfo;

                        hors.Add(hrz);
                    }

                    // Adding all horizons at once appends them to HorizonMgr.Horizons and attaches
                    // each to the groups registered above.
                    si.HorizonMgr.AddHorizons(hors);
                }

                return si;
        }

        /// <summary>
        /// A coarse bound: the count must be between 0 and the byte length of the whole file. For a
        /// 500-byte file, -1 and 501 throw InvalidDataException while 500 passes, so oversized
        /// presized lists and arrays are not allocated.
        /// </summary>
        private static int CheckCount(int count, int available)
        {
            if (count < 0 || count > available)
                throw new InvalidDataException("Invalid element count in interpretation metadata: " + count);
            return count;
        }
    }
}
