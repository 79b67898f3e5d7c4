/*
 * Round-trips an interpretation .meta file through the two metadata readers and checks the model
 * they build, then drives GeoObjStorage, HorizonMgr and FaultMgr directly. Each test writes its
 * file with MetaFileWriter into a temp directory that the constructor creates and Dispose deletes.
 * xUnit builds a new instance per test, so tests never share files. WriteMeta composes the whole
 * file from WriteHeader and WriteHorizon in the exact field order the readers expect. AssertCommon
 * checks what both readers decode alike, and each reader's own test checks mapping-grid extras and
 * faults; version 2 adds HSF IDs, separate RGB bytes and a fault section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using callerel.CALLERELSeismicFaults;
using callerel.datatypes.coordsys;
using callerel.datatypes.faults;
using callerel.datatypes.horizons;
using callerel.datatypes.interpretation;
using callerel.datatypes.surveys;
using Xunit;

namespace callerel.tests
{
    /// <summary>
    /// The two .meta readers, GeoObjStorage, HorizonMgr/FaultMgr/Horizon.
    /// </summary>
    public class InterpretationTests : IDisposable
    {
        /// <summary>
        /// Coordinate-system string of more than 300 characters, so the round trip covers a long
        /// string; AssertCommon expects it back unchanged as the first of the three init strings.
        /// </summary>
        private static readonly string Wkt = "PROJCS[\"UTM\"," + new string('x', 300) + "]";
        private readonly string m_dir;

        public InterpretationTests()
        {
            // A fresh GUID-named directory per test instance; the readers are given this
            // directory, and AssertCommon expects it back as InterpName and as each horizon's
            // InterpretationPath.
            m_dir = Path.Combine(Path.GetTempPath(), "interp_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // Recursive delete, because tests leave .meta files in the directory.
            Directory.Delete(m_dir, true);
        }

        private static SVNSeismicInterpretation Read(bool use64, string dir)
        {
            // Lets one theory run the same check against either reader.
            return use64 ? SVNInterpReader64Only.ReadInterpMetadata(dir) : SVNInterpReader.ReadInterpMetadata(dir);
        }

        /// <summary>
        /// Every value written here is one that AssertCommon expects back, so changing a value
        /// means changing the matching assertion.
        /// </summary>
        private static void WriteHeader(MetaFileWriter w, int version, byte lenUnit)
        {
            w.Write(version);
            // A non-ASCII project name, so the ProjectName check also covers how strings are
            // encoded.
            w.Write("Prospect \u03a9");
            w.Write(true);
            // Length unit byte: 0 is expected back as feet, 1 as metres.
            w.Write(lenUnit);
            w.Write((byte)1);                  // depth domain
            w.Write(Wkt); w.Write("GEOC"); w.Write("");
            // A set flag keeps the value (Datum 12.5); a cleared flag makes the reader report NaN
            // whatever value follows, as ReplacementVelocity shows.
            w.WriteOptional(true, 12.5f);      // datum
            w.WriteOptional(false, 1500f);     // replacement velocity, invalid
            // Written as 1,2,3,4 but expected as Min {1,3} and Max {2,4}, so the first two values
            // are the first coordinate's min and max; the AOI below becomes Min {5,7}, Max {6,8}
            // the same way.
            w.Write(1.0); w.Write(2.0); w.Write(3.0); w.Write(4.0);
            w.Write((byte)1);                  // AOI on
            w.Write(5.0); w.Write(6.0); w.Write(7.0); w.Write(8.0);
            w.Write(0);                        // spare
            // Version 1 headers end before this field, and the reader then leaves InterpreterHsfID
            // null.
            if (version >= 2) w.Write("INTERP-1");
        }

        /// <summary>
        /// Writes one horizon record; the groups become its GroupIDs, and an ID with no matching
        /// group (9 for Base) still stays in that list.
        /// </summary>
        private static void WriteHorizon(MetaFileWriter w, int version, string name, uint rgb, int id, params ushort[] groups)
        {
            // Symbol is the name's first letter and the formation name gets an Fm prefix, matching
            // T and FmTop in AssertCommon.
            w.Write(name); w.Write(name.Substring(0, 1)); w.Write(false); w.Write("Fm" + name);
            w.Write(rgb);
            if (version >= 2)
            {
                // Version 2 repeats the colour as separate R, G, B bytes taken from the packed
                // value; for 0x445566 the G byte is 0x55, while version 1 leaves ColorG at 0.
                w.Write((byte)(rgb >> 16)); w.Write((byte)(rgb >> 8)); w.Write((byte)rgb);
                w.Write("HSF-" + name);
            }
            w.Write(3);                        // usage
            // A flag and a double K of 0.25, expected back as the float 0.25f.
            w.Write(true); w.Write(0.25);      // K
            w.Write(id);
            // Count first, then one ushort per group ID.
            w.Write(groups.Length);
            foreach (ushort g in groups) w.Write(g);
            // event detection
            w.Write(true); w.Write(0.9f); w.Write(0.1f); w.Write(false); w.Write(0.8f); w.Write(7);
            // With the line above, these eleven values map in order onto the DetectInfo fields
            // listed in AssertCommon, the ints 2 and 1 becoming the PickType and Mode enums.
            w.Write(2); w.Write(true); w.Write(11); w.Write(0.5f); w.Write(1);
            // ZAP
            w.Write(true); w.Write(false); w.Write(true); w.Write(false); w.Write(2);
            w.Write(1.5); w.Write(2.5); w.Write(3); w.Write(4);
        }

        /// <summary>A complete file: two 3D surveys, a vintage, two 2D lines (one of an unknown
        /// vintage), a mapping grid, two groups, two horizons and (version 2) a fault.</summary>
        private void WriteMeta(int version, byte lenUnit)
        {
            // The using block closes the writer before any reader opens the file.
            using (var w = new MetaFileWriter(File.Create(Path.Combine(m_dir, "p.meta"))))
            {
                WriteHeader(w, version, lenUnit);
                // Two 3D surveys, North3D (ID 7) written first; storage still lists them by ID, 3
                // then 7.
                w.Write(2);
                // ID, name, then a valid datum of 100.
                w.Write(7); w.Write("North3D"); w.WriteOptional(true, 100f);
                // Static shift, phase and gain, read into MatchParams.
                w.Write(0.5f); w.Write(90f); w.Write(2f);
                // NumI, NumJ, IStart, JStart, origin X and Y, the two intervals and the angle, in
                // the order AssertCommon checks them.
                w.WriteGrid(10, 20, 1, 2, 1000.0, 2000.0, 12.5, 25.0, 30.0);
                // Version count; each entry is a main version followed by its timeslice version,
                // so n1,n2 end in MainVersions and t1,t2 in TimesliceVersions.
                w.Write(2);
                for (int v = 1; v <= 2; v++)
                {
                    w.WriteVersion(version, "v" + v, "n" + v + ".cmp", "c" + v, "H" + v);
                    w.WriteVersion(version, "t" + v, "t" + v + ".cmp", "tc" + v, "TH" + v);
                }
                // Active version index, expected back as ActiveVersion 1.
                w.Write(1);
                // South3D (ID 3) has an invalid datum, expected back as NaN.
                w.Write(3); w.Write("South3D"); w.WriteOptional(false, 9f);
                w.Write(0f); w.Write(0f); w.Write(1f);
                w.WriteGrid(5, 5, 0, 0, 0, 0, 1, 1, 0);
                // No versions, and active version 0.
                w.Write(0); w.Write(0);
                // vintages
                w.Write(1);
                w.Write("VintA"); w.Write("VA"); w.WriteOptional(true, 50f);
                // Wave-match values with gain 3, then the packed colour.
                w.Write(1f); w.Write(2f); w.Write(3f); w.Write(0x00FF8040u);
                // 2D surveys
                w.Write(2);
                w.Write(12u); w.Write("VintA"); w.Write("Line12"); w.WriteOptional(false, 0f);
                w.Write(0f); w.Write(0f); w.Write(1f);
                // One version, then active version 0.
                w.Write(1); w.WriteVersion(version, "l1", "l12.sgy", "c", "HL"); w.Write(0);
                w.Write(4u); w.Write("Other"); w.Write("Line4"); w.WriteOptional(true, 8f);
                w.Write(0f); w.Write(0f); w.Write(1f);
                w.Write(0); w.Write(0);
                // mapping grids
                w.Write(1);
                // ID, name, grid method 2 and base grid method 1; only the 64-bit reader's test
                // checks the methods.
                w.Write(9u); w.Write("Grid9"); w.Write(2); w.Write(1);
                // UseOnlySeedPicks, UseOnlyTimeInBounds, UseOnlyVelocityInBounds and UseFaults, in
                // that order.
                w.Write(true); w.Write(false); w.Write(true); w.Write(false);
                w.WriteGrid(50, 60, 1, 1, 10.0, 20.0, 5.0, 5.0, 0.0);
                // Polygon of two points, (1,2) and (3,4); SVNInterpReader leaves WrappingPolygon
                // null while SVNInterpReader64Only keeps it.
                w.Write(2); w.Write(1.0); w.Write(2.0); w.Write(3.0); w.Write(4.0);
                // groups
                w.Write(2);
                // Group ID, name and description.
                w.Write((ushort)1); w.Write("Shallow"); w.Write("first");
                w.Write((ushort)2); w.Write("Deep"); w.Write("second");
                // horizons
                w.Write(2);
                // Top joins groups 1 and 2, Base joins 2 and the absent 9, so Shallow holds only
                // Top and Deep holds both.
                WriteHorizon(w, version, "Top", 0x112233u, 5, 1, 2);
                WriteHorizon(w, version, "Base", 0x445566u, 6, 2, 9);
                // Only version 2 files carry a fault section; SVNInterpReader reads it, while
                // SVNInterpReader64Only still returns no faults.
                if (version >= 2)
                {
                    w.Write(1);
                    // Name, symbol, a bare file name, HSF ID and ID; the reader expands the file
                    // name to the directory plus a backslash.
                    w.Write("F1"); w.Write("f"); w.Write("f1.flt"); w.Write("HSF-F"); w.Write(21);
                    w.Write((byte)10); w.Write((byte)20); w.Write((byte)30);
                }
            }
        }

        /// <summary>Everything both readers read the same way.</summary>
        private void AssertCommon(SVNSeismicInterpretation si, int version, byte lenUnit)
        {
            var info = (SVNInterpInfo)si.InterpInfo;
            Assert.Equal(m_dir, info.InterpName);
            Assert.Equal("Prospect \u03a9", info.ProjectName);
            Assert.True(info.IsDOW);
            Assert.Equal(lenUnit == 0 ? StockLengthUnit.StockLenUnits.STOCK_LEN_FEET : StockLengthUnit.StockLenUnits.STOCK_LEN_METER,
                         info.LengthUnits);
            Assert.Equal(SeismicZUnit.ZUnit.DEPTH, info.MainDomain);
            string s1 = "", s2 = "", s3 = "";
            info.CoordSys.CTransJrInitStrings(ref s1, ref s2, ref s3);
            Assert.Equal(new[] { Wkt, "GEOC", "" }, new[] { s1, s2, s3 });
            Assert.Equal(12.5f, info.Datum);
            Assert.True(float.IsNaN(info.ReplacementVelocity));
            Assert.Equal(new[] { 1.0, 3.0, 2.0, 4.0 }, info.InterpExtents.Min.Concat(info.InterpExtents.Max));
            Assert.True(info.UsingAOI);
            Assert.Equal(new[] { 5.0, 7.0, 6.0, 8.0 }, info.AOIExtents.Min.Concat(info.AOIExtents.Max));
            Assert.Equal(version >= 2 ? "INTERP-1" : null, info.InterpreterHsfID);

            var st = (GeoObjStorage)si.Storages;
            // The 3D layer is sorted by ID, so South3D (3) comes before North3D (7) although it
            // was written second, and ElementAt(1) below is North3D.
            Assert.Equal(new[] { 3, 7 }, st.GetSeismic3DLayer().Select(s => s.ID));
            var north = (SeismicSurvey3D)st.GetSeismic3DLayer().ElementAt(1);
            Assert.Equal("North3D", north.Name);
            Assert.Equal(100f, north.Datum);
            Assert.Equal(new[] { 0.5f, 90f, 2f }, new[] { north.MatchParams.StaticShift, north.MatchParams.Phase, north.MatchParams.Gain });
            var g = north.MainGeometry;
            Assert.Equal(new[] { 10, 20, 1, 2 }, new[] { g.NumI, g.NumJ, g.IStart, g.JStart });
            Assert.Equal(new[] { 1000.0, 2000.0, 12.5, 25.0, 30.0 }, new[] { g.X, g.Y, g.XInterval, g.YInterval, g.Angle });
            Assert.Equal(new[] { "n1.cmp", "n2.cmp" }, north.MainVersions.Select(v => v.FileName));
            Assert.Equal(new[] { "t1.cmp", "t2.cmp" }, north.TimesliceVersions.Select(v => v.FileName));
            // The second timeslice entry is t2, whose HSF ID only version 2 files carry.
            Assert.Equal(version >= 2 ? "TH2" : null, north.TimesliceVersions[1].HsfID);
            Assert.Equal(1, north.ActiveVersion);
            Assert.True(float.IsNaN(((SeismicSurvey3D)st.GetSeismic3DLayer().ElementAt(0)).Datum));

            // 2D lines ordered by ID; only the one of a known vintage joins it
            Assert.Equal(new[] { 4, 12 }, st.GetSeismic2DLayer().Select(s => s.ID));
            // GetVintage is not public, so reflection looks the vintage up by name.
            var vint = (Vintage2D)typeof(GeoObjStorage).GetMethod("GetVintage", BindingFlags.NonPublic | BindingFlags.Instance)
                                                       .Invoke(st, new object[] { "VintA" });
            Assert.Equal(new[] { "Line12" }, vint.Surveys.Select(s => ((SeismicSurvey2D)s).Name));
            Assert.Equal("VA", vint.m_symbol);
            Assert.Equal(50f, vint.Datum);
            Assert.Equal(3f, vint.WaveMatch.Gain);
            Assert.Equal(0x00FF8040u, vint.Color);
            // ElementAt(1) is Line12 because the 2D layer is sorted by ID, 4 before 12.
            var line12 = (SeismicSurvey2D)st.GetSeismic2DLayer().ElementAt(1);
            Assert.Equal("l12.sgy", line12.MainVersions.Single().FileName);
            Assert.True(float.IsNaN(line12.Datum));

            // Single also asserts that exactly one grid was read.
            var grid = (MappingGrid)st.GetMappingGridLayer().Single();
            Assert.Equal("Grid9", grid.Name);
            Assert.Equal(9, grid.ID);
            Assert.Equal(new[] { 50, 60 }, new[] { grid.Geometry.NumI, grid.Geometry.NumJ });

            var mgr = si.HorizonMgr;
            Assert.Equal(new[] { "Shallow", "Deep" }, mgr.Groups.Select(x => x.Name));
            Assert.Equal(new[] { "Top" }, mgr.Groups[0].Horizons.Select(h => ((Horizon)h).HorizonName));
            Assert.Equal(new[] { "Top", "Base" }, mgr.Groups[1].Horizons.Select(h => ((Horizon)h).HorizonName));
            // Horizons keep file order, so index 0 is Top and 1 is Base.
            var top = (Horizon)mgr.Horizons[0];
            var bas = (Horizon)mgr.Horizons[1];
            // Group 9 matches no group yet stays in GroupIDs.
            Assert.Equal(new[] { 2, 9 }, bas.GroupIDs);
            Assert.Equal(m_dir, top.InterpretationPath);
            Assert.Equal("T", top.Symbol);
            Assert.Equal("FmTop", top.AssocFormationName);
            Assert.Equal(0x445566u, bas.ColorRGB);
            Assert.Equal(version >= 2 ? (byte)0x55 : (byte)0, bas.ColorG);
            Assert.Equal(version >= 2 ? "HSF-Base" : null, bas.HsfID);
            Assert.Equal((HorizonUsage)3, top.Usage);
            Assert.Equal(0.25f, top.K);
            Assert.Equal(new[] { 5, 6 }, new[] { top.ID, bas.ID });
            var d = top.DetectInfo;
            // Object arrays let one assertion compare values of mixed types in order.
            Assert.Equal(new object[] { true, 0.9f, 0.1f, false, 0.8f, 7, (EventDectectParams.EventDetectType)2, true, 11, 0.5f, (EventDectectParams.PickMode)1 },
                         new object[] { d.AmplitudeTest, d.AmpThreshholdMax, d.AmpThreshholdMin, d.CorrelationTest, d.CorrThreshhold, d.CorrWndLen, d.PickType, d.FineGrain, d.GuideWndLen, d.InvAmplitude, d.Mode });
            var z = bas.ZapInfo;
            Assert.Equal(new object[] { true, false, true, false, (ZapParams.ZapFaultMode)2, 1.5, 2.5, 3, 4 },
                         new object[] { z.ShowResults, z.SnapOutput, z.UpdateDisplay, z.UseSubSampleFaultPlane, z.FaultMode, z.CorrWnd, z.SearchWnd, z.FaultBlurFactor, z.Score });
        }

        /// <summary>
        /// Covers version 1 with feet and version 2 with both length units.
        /// </summary>
        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 0)]
        [InlineData(2, 1)]
        public void SVNInterpReader_ReadsEverySection(int version, byte lenUnit)
        {
            WriteMeta(version, lenUnit);
            var si = SVNInterpReader.ReadInterpMetadata(m_dir);
            AssertCommon(si, version, lenUnit);

            // This reader leaves the grid's Params and WrappingPolygon null even though the file
            // holds them.
            var grid = (MappingGrid)((GeoObjStorage)si.Storages).GetMappingGridLayer().Single();
            Assert.Null(grid.Params);
            Assert.Null(grid.WrappingPolygon);
            if (version < 2)
            {
                // Version 1 files have no fault section.
                Assert.Empty(si.FaultMgr.Faults);
                return;
            }
            var f = si.FaultMgr.Faults.Single();
            Assert.Equal(new[] { "F1", "f", m_dir + "\\f1.flt", "HSF-F" }, new[] { f.Name, f.Symbol, f.FileName, f.HsfID });
            Assert.Equal(21, f.ID);
            // The fault's ZUnit follows the header's depth domain.
            Assert.Equal(SeismicZUnit.ZUnit.DEPTH, f.ZUnit);
            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { f.ColorR, f.ColorG, f.ColorB });
        }

        [Theory]
        [InlineData(1, 0)]
        [InlineData(2, 0)]
        [InlineData(2, 1)]
        public void SVNInterpReader64Only_KeepsGridParamsAndPolygon(int version, byte lenUnit)
        {
            WriteMeta(version, lenUnit);
            var si = SVNInterpReader64Only.ReadInterpMetadata(m_dir);
            AssertCommon(si, version, lenUnit);

            var grid = (MappingGrid)((GeoObjStorage)si.Storages).GetMappingGridLayer().Single();
            var p = grid.Params;
            // Enums are cast to int to compare with the written 2 and 1.
            Assert.Equal(new object[] { 2, 1, true, false, true, false },
                         new object[] { (int)p.GridMethod, (int)p.BaseGridMethod, p.UseOnlySeedPicks, p.UseOnlyTimeInBounds, p.UseOnlyVelocityInBounds, p.UseFaults });
            Assert.Equal(new[] { 1.0, 2.0, 3.0, 4.0 }, grid.WrappingPolygon.SelectMany(pt => new[] { pt.X, pt.Y }));
            // Even a version 2 file that holds a fault yields no faults from this reader.
            Assert.Empty(si.FaultMgr.Faults);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Readers_NeedExactlyOneMetaFile(bool use64)
        {
            // An empty directory has no .meta file.
            Assert.Throws<FileNotFoundException>(() => Read(use64, m_dir));
            WriteMeta(2, 0);
            // A second .meta file must make both readers throw FileNotFoundException as well.
            File.Copy(Path.Combine(m_dir, "p.meta"), Path.Combine(m_dir, "q.meta"));
            Assert.Throws<FileNotFoundException>(() => Read(use64, m_dir));
        }

        /// <summary>
        /// Both -1 and 1&lt;&lt;20 (1,048,576) are 2D survey counts that cannot fit the 64 bytes
        /// that follow.
        /// </summary>
        [Theory]
        [InlineData(false, -1)]
        [InlineData(true, -1)]
        [InlineData(false, 1 << 20)]
        [InlineData(true, 1 << 20)]
        public void Readers_RejectCorruptCount(bool use64, int count)
        {
            using (var w = new MetaFileWriter(File.Create(Path.Combine(m_dir, "p.meta"))))
            {
                WriteHeader(w, 2, 0);
                w.Write(0); w.Write(0);      // no 3D surveys, no vintages
                w.Write(count);              // 2D survey count
                // Trailing zero bytes, so the file does not end right after the count.
                w.Write(new byte[64]);
            }
            // Both readers must report InvalidDataException for either count.
            Assert.Throws<InvalidDataException>(() => Read(use64, m_dir));
        }

        [Fact]
        public void GeoObjStorage_OrdersLayersCollectsVintagesAndRaisesEvents()
        {
            var st = new GeoObjStorage();
            var events = new List<GeoObjectEventArgs>();
            st.StorageUpdate += (s, e) => events.Add(e);
            // IDs are added out of order to show that the layer is kept sorted.
            var a = new SeismicSurvey3D { ID = 8 };
            var b = new SeismicSurvey3D { ID = 2 };
            var c = new SeismicSurvey3D { ID = 5 };
            st.AddSeismic3D(new List<ISeismicSurvey3D> { a, b });
            st.AddSeismic3D(new ISeismicSurvey3D[] { c });
            // Two batches merge into one ID-sorted layer: 2, 5, 8.
            Assert.Equal(new[] { 2, 5, 8 }, st.GetSeismic3DLayer().Select(s => s.ID));
            // GetLayer returns the very same collection instance.
            Assert.Same(st.GetSeismic3DLayer(), st.GetLayer(GeoObjEnum.Seismic3D));
            Assert.Equal(GeoObjFlags.Seismic3D, events[0].Flags);
            // The event carries the batch as passed, a before b, not in sorted order.
            Assert.Equal(new IGeoObj[] { a, b }, events[0].Objects);

            var vint = new Vintage2D { Name = "V" };
            st.AddVintage(vint);
            // Vintage names must be unique.
            Assert.Throws<ArgumentException>(() => st.AddVintage(new Vintage2D { Name = "V" }));
            var l1 = new SeismicSurvey2D { ID = 3, VintageName = "V" };
            var l2 = new SeismicSurvey2D { ID = 1, VintageName = "W" };
            // l1's vintage V exists, so it joins vint.Surveys; l2's W does not, so l2 is only
            // stored in the layer.
            st.AddSeismic2D(new ISeismicSurvey2D[] { l1, l2 });
            Assert.Equal(new ISeismicSurvey2D[] { l1 }, vint.Surveys);
            Assert.Equal(new[] { 1, 3 }, st.GetSeismic2DLayer().Select(s => s.ID));
            Assert.Same(st.GetSeismic2DLayer(), st.GetLayer(GeoObjEnum.SeismicSurvey2D));
            Assert.Equal(GeoObjFlags.Seismic2D, events.Last().Flags);

            // a mixed batch: one typed event per object, then one Unknown event for the batch
            var grid = new MappingGrid { ID = 4 };
            events.Clear();
            st.AddGeoObjects(new IGeoObj[] { grid });
            Assert.Equal(new List<GeoObjFlags> { GeoObjFlags.MappingGrid, GeoObjFlags.Unknown }, events.Select(e => e.Flags).ToList());
            Assert.Same(grid, st.GetLayer(GeoObjEnum.MappingGrid).Cast<IMappingGrid>().Single());

            // listeners hear of a removal while the objects are still stored
            bool storedAtEvent = false;
            // This second handler fires on every later event too, recording whether b is still in
            // the 3D layer when listeners are told.
            st.StorageUpdate += (s, e) => storedAtEvent = st.GetSeismic3DLayer().Contains(b);
            events.Clear();
            // b and grid belong to different layers yet give a single Remove event.
            st.RemoveGeoObjects(new IGeoObj[] { b, grid });
            Assert.True(storedAtEvent);
            Assert.Equal(GeoObjectEventArgs.EventType.Remove, events.Single().Type);
            // After the event, both objects are gone.
            Assert.Equal(new[] { 5, 8 }, st.GetSeismic3DLayer().Select(s => s.ID));
            Assert.Empty(st.GetMappingGridLayer());
        }

        [Fact]
        public void HorizonAndFaultMgrs_FollowGroupIDsAndDisplay()
        {
            var mgr = new HorizonMgr();
            var g1 = new HorizonGroup { ID = 1 };
            var g2 = new HorizonGroup { ID = 2 };
            mgr.AddGroup(g1);
            mgr.AddGroup(g2);
            // Group IDs must be unique within a manager.
            Assert.Throws<ArgumentException>(() => mgr.AddGroup(new HorizonGroup { ID = 1 }));
            var h1 = new Horizon { ID = 1, Display = true };
            h1.AddGroupID(1); h1.AddGroupID(2);
            var h2 = new Horizon { ID = 2 };
            // Group 7 does not exist, so h2 joins only group 2 but keeps 7 in GroupIDs.
            h2.AddGroupID(2); h2.AddGroupID(7);
            var h3 = new Horizon { ID = 3, Display = true };
            h3.AddGroupID(1);
            mgr.AddHorizon(h1);
            mgr.AddHorizons(new List<IHorizon> { h2, h3 });
            // Each group lists its horizons in the order added, whether through AddHorizon or
            // AddHorizons.
            Assert.Equal(new IHorizon[] { h1, h3 }, g1.Horizons);
            Assert.Equal(new IHorizon[] { h1, h2 }, g2.Horizons);
            // Only horizons with Display set, in added order.
            Assert.Equal(new IHorizon[] { h1, h3 }, mgr.DisplayHorizons);
            Assert.Equal(new[] { 2, 7 }, h2.GroupIDs);
            // RemoveGroupID reports whether the ID was present.
            Assert.True(h1.RemoveGroupID(2));
            Assert.False(h1.RemoveGroupID(5));
            Assert.Equal(new[] { 1 }, h1.GroupIDs);

            var fm = new FaultMgr();
            var f1 = new CALLERELSeismicFault { Display = true };
            var f2 = new CALLERELSeismicFault();
            var f3 = new CALLERELSeismicFault { Display = true };
            fm.AddFault(f1);
            fm.AddFaults(new List<IFault> { f2, f3 });
            Assert.Equal(new IFault[] { f1, f2, f3 }, fm.Faults);
            var shown = fm.DisplayFaults;
            Assert.Equal(new IFault[] { f1, f3 }, shown);
            // Clearing the returned list leaves the manager with three faults, so DisplayFaults
            // hands out a separate list.
            shown.Clear();
            Assert.Equal(3, fm.Faults.Count);
        }
    }
}
