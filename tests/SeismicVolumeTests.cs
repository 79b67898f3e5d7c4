/*
 * Writes 3D volumes through the API's file layout, its factory and CALLERELSeismic3DFile64, then
 * checks them sample by sample against a closed-form model. Live and Value define the expected
 * content: a dead tile plus a scatter of dead traces, and a sine whose amplitude depends on inline
 * and crossline. Tol sets the read-back bound from each format's quantisation. The write tests
 * cover bulk SetTraces, trace-by-trace writes, sample windows, rewrites of reopened files, and
 * maxima stored as bytes for old versions. The read tests cover GetSample, GetTrace, GetTraces,
 * GetSlice, GetVolume, tile lookups, surface slices, arbitrary-point interpolation and restoring a
 * stripped footer. A second, smaller float volume with its own expected array checks that writes
 * to one tile column keep the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using callerel.CALLERELSeismicApi;
using callerel.datatypes.coordsys;
using callerel.datatypes.exceptions;
using callerel.datatypes.factory;
using callerel.datatypes.geometry;
using callerel.datatypes.interpretation;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;
using callerel.datatypes.surveys;
using Xunit;

namespace callerel.tests
{
    /// <summary>
    /// 3D volumes written through the code's own writers and read back through
    /// every read path. The volume is 20 x 17 traces (inline 100.., crossline 200..) of 40
    /// samples in 8-trace, 16-sample tiles; tile (2, 0) is all dead and a scatter of other traces
    /// too.
    /// </summary>
    public class SeismicVolumeTests : IDisposable
    {
        /// <summary>
        /// Tiles are 8 traces and 16 samples, so the volume is 3 x 3 tiles in i and j (100..107,
        /// 108..115, 116..123 and 200..207, 208..215, 216..223) and 3 tiles in k.
        /// </summary>
        internal const int NI = 20, NJ = 17, NK = 40, I0 = 100, J0 = 200;
        private readonly string m_dir;

        public SeismicVolumeTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "volumes_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The first clause kills i 116..119 with j 200..207, the whole of tile (2, 0) within the
        /// grid. The second kills scattered traces, for example (110, 209): 770 + 627 = 1397 = 11 x
        /// 127.
        /// </summary>
        internal static bool Live(int i, int j)
        {
            return !(i >= 116 && j <= 207) && (i * 7 + j * 3) % 11 != 0;
        }

        /// <summary>
        /// The amplitude factor runs from 10 (i % 5 = 0, j % 4 = 0) to 25 (i % 5 = 4, j % 4 = 3),
        /// so no sample exceeds 25 in magnitude; the version-12 test relies on this.
        /// </summary>
        internal static float Value(int i, int j, int k)
        {
            return (float)(Math.Sin(0.3 * k + 0.2 * i) * (10 + (i % 5) * 3 + (j % 4)));
        }

        /// <summary>
        /// The maximum starts at 0 and compares absolute values, matching the non-negative maximum
        /// GetTraceMax returns.
        /// </summary>
        internal static float TraceMax(int i, int j)
        {
            float max = 0;
            for (int k = 0; k < NK; k++) max = Math.Max(max, Math.Abs(Value(i, j, k)));
            return max;
        }

        /// <summary>Read-back tolerance for the format's scaling.</summary>
        internal static float Tol(SeismicEnums.SampleFormatType fmt, int i, int j)
        {
            // The step is the trace maximum divided by the format's step count, with 1% slack and
            // a small floor so a near-zero trace still passes. For example, a maximum of 20 in
            // Byte gives 20 / 254 x 1.01 + 1e-5, about 0.0795.
            float steps = fmt == SeismicEnums.SampleFormatType.Byte ? 254f : fmt == SeismicEnums.SampleFormatType.Short ? 65024f : 1e5f;
            return TraceMax(i, j) / steps * 1.01f + 1e-5f;
        }

        internal static void AssertSample(SeismicEnums.SampleFormatType fmt, int i, int j, int k, float actual)
        {
            // A dead trace must read NaN at every sample. Live samples are judged only within the
            // format's tolerance, never exactly.
            if (!Live(i, j))
                Assert.True(float.IsNaN(actual), string.Format("({0},{1},{2}) should be dead", i, j, k));
            else
                Assert.True(Math.Abs(Value(i, j, k) - actual) <= Tol(fmt, i, j),
                    string.Format("({0},{1},{2}): expected {3} got {4}", i, j, k, Value(i, j, k), actual));
        }

        /// <summary>
        /// A 20 x 17 grid at (1000, 2000) with 25 m spacing and no rotation. Z starts at 100 with a
        /// 4 ms interval, which the surface-slice test uses to place its samples.
        /// </summary>
        internal static VolumeGeometry Geom()
        {
            GridGeometry grid = new GridGeometry(NI, NJ, I0, J0, 1000.0, 2000.0, 25.0, 25.0, 0.0, 0.0,
                new CTCoordSysStrings("", "", ""), new StockLengthUnit(StockLengthUnit.StockLenUnits.Meters));
            return new VolumeGeometry(grid, NK, 100.0, 4.0,
                new SeismicZUnit(SeismicZUnit.ZUnit.TIME, null, new SeismicTimeUnit(SeismicTimeUnit.TimeUnit.milliseconds)));
        }

        /// <summary>
        /// Only the path, format and start sample vary; tiles are always 8 x 8 x 16, and the
        /// extended header keeps its defaults.
        /// </summary>
        internal static CALLERELVolumeCreateInfo CreateInfo(string path, SeismicEnums.SampleFormatType fmt, int svStart)
        {
            SeismicHeader header = new SeismicHeader();
            header.m_sampleFormat = fmt;
            header.m_datasetName = "test volume";
            CALLERELSeismic3DBrickInfo brick = new CALLERELSeismic3DBrickInfo();
            brick.m_brickDims.m_xyTileSize = 8;
            brick.m_brickDims.m_zTileSize = 16;
            brick.m_svStartSample = svStart;
            return new CALLERELVolumeCreateInfo(path, Geom(), header, brick, new CALLERELSeismicHeaderEx());
        }

        /// <summary>
        /// Ends are inclusive and every axis steps by 1, so Range3(I0, J0, 0, I0 + NI - 1, J0 + NJ
        /// - 1, NK - 1) covers the whole volume.
        /// </summary>
        internal static IndexRange Range3(int i0, int j0, int k0, int i1, int j1, int k1)
        {
            return new IndexRange(new Index(new[] { i0, j0, k0 }), new Index(new[] { i1, j1, k1 }), new Index(new[] { 1, 1, 1 }));
        }

        /// <summary>traces[i][j] of the whole volume, dead ones starting with NaN.</summary>
        internal static float[][][] AllTraces()
        {
            // The arrays are indexed from 0, offset by I0 and J0. Every sample of a dead trace is
            // NaN, which is how SetTraces here learns which traces are dead.
            float[][][] traces = new float[NI][][];
            for (int i = 0; i < NI; i++)
            {
                traces[i] = new float[NJ][];
                for (int j = 0; j < NJ; j++)
                {
                    traces[i][j] = new float[NK];
                    for (int k = 0; k < NK; k++)
                        traces[i][j][k] = Live(I0 + i, J0 + j) ? Value(I0 + i, J0 + j, k) : float.NaN;
                }
            }
            return traces;
        }

        /// <summary>A volume made in-process by the API's own file layout and SetTraces.</summary>
        internal static string WriteVolume(string dir, SeismicEnums.SampleFormatType fmt, int svStart)
        {
            // The format and start sample are part of the name because one test writes a second
            // volume of another format into the same directory.
            string path = Path.Combine(dir, "vol_" + fmt + "_" + svStart + ".cube");
            CALLERELVolumeCreateInfo info = CreateInfo(path, fmt, svStart);
            Assert.True(new CALLERELSeismicApiAccess().Create3DSeismicFile(path, info.VolumeGeom, info.Header, info.BrickInfo, info.CALLERELHeader));
            CALLERELSeismic3DFile64 vol = new CALLERELSeismic3DFile64();
            vol.OpenVolumeForWrite(path);
            // One SetTraces call over the full range writes every trace, dead ones included,
            // before Close writes the file out.
            vol.SetTraces(Range3(I0, J0, 0, I0 + NI - 1, J0 + NJ - 1, NK - 1), AllTraces());
            vol.Close();
            return path;
        }

        private static SVNSeismicInterpretation Interp(string dir)
        {
            // The interpretation's name is the test's temporary directory; the factory is built
            // from this object.
            SVNSeismicInterpretation interp = new SVNSeismicInterpretation();
            SVNInterpInfo info = new SVNInterpInfo();
            info.InterpName = dir;
            interp.InterpInfo = info;
            return interp;
        }

        [Fact]
        public void Write_CreateVolumeThroughFactory_WritesTracesThatReadBack()
        {
            // Short samples with start sample 0, written through the factory's CreateVolume rather
            // than the file layout call.
            CALLERELSeismicFactory factory = new CALLERELSeismicFactory(Interp(m_dir));
            string path = Path.Combine(m_dir, "made.cube");
            ISeismic3D vol = factory.CreateVolume(CreateInfo(path, SeismicEnums.SampleFormatType.Short, 0));
            float[][][] traces = AllTraces();
            // the first 8 inlines in one call, the rest trace by trace
            IndexRange firstRows = Range3(I0, J0, 0, I0 + 7, J0 + NJ - 1, NK - 1);
            ((ISeismic3DWriteAdv)vol).SetTraces(firstRows, traces);
            // From the second tile row onward each trace goes through SetTrace with its own live
            // flag; dead ones pass their all-NaN arrays marked not live.
            for (int i = 8; i < NI; i++)
                for (int j = 0; j < NJ; j++)
                    vol.SetTrace(I0 + i, J0 + j, 0, NK - 1, Live(I0 + i, J0 + j), traces[i][j]);
            vol.Close();

            ISeismic3DRead reader = factory.GetVolumeReader();
            reader.OpenVolume(path);
            float[] trace = new float[NK];
            for (int i = I0; i < I0 + NI; i++)
            {
                for (int j = J0; j < J0 + NJ; j++)
                {
                    // Each trace's live flag must match the model, whichever of the two write
                    // paths wrote it.
                    Assert.Equal(Live(i, j), reader.IsTraceLive(i, j));
                    reader.GetTrace(i, j, 0, NK - 1, trace, 0);
                    for (int k = 0; k < NK; k++)
                        AssertSample(SeismicEnums.SampleFormatType.Short, i, j, k, trace[k]);
                    if (Live(i, j))
                    {
                        double max = 0;
                        reader.GetTraceMax(i, j, ref max);
                        // The stored maximum must match the model's to 4 decimal places.
                        Assert.Equal(TraceMax(i, j), max, 4);
                    }
                }
            }
            Assert.Equal("test volume", reader.CommonHeader.m_datasetName);
            reader.Close();
        }

        [Fact]
        public void Write_VolumeOfAVersionBefore13_KeepsItsTraceMaximaAsBytes()
        {
            CALLERELSeismicFactory factory = new CALLERELSeismicFactory(Interp(m_dir));
            string path = Path.Combine(m_dir, "v12.cube");
            CALLERELVolumeCreateInfo info = CreateInfo(path, SeismicEnums.SampleFormatType.Float, 0);
            // A version below 13 stores trace maxima as bytes.
            info.CALLERELHeader.m_version = 12;
            // Trace maxima are stored as 255ths of the dataset maximum: steps of 0.1.
            info.Header.m_datasetMaxValue = 25.5;
            // With a maximum of 25.5 and the model's amplitudes capped at 25, every trace maximum
            // fits in the byte range.
            ISeismic3D vol = factory.CreateVolume(info);
            ((ISeismic3DWriteAdv)vol).SetTraces(Range3(I0, J0, 0, I0 + NI - 1, J0 + NJ - 1, NK - 1), AllTraces());
            vol.Close();

            ISeismic3DRead reader = factory.GetVolumeReader();
            reader.OpenVolume(path);
            float[] trace = new float[NK];
            double max = 0;
            foreach (Index2 p in new IndexRect(I0, J0, I0 + NI - 1, J0 + NJ - 1))
            {
                Assert.Equal(Live(p.i, p.j), reader.IsTraceLive(p.i, p.j));
                if (!Live(p.i, p.j))
                    continue;
                reader.GetTraceMax(p.i, p.j, ref max);
                // 0.051 allows half of a 0.1 step plus a little rounding; samples are held to the
                // same bound.
                Assert.True(Math.Abs(TraceMax(p.i, p.j) - max) <= 0.051, string.Format("({0},{1}) max {2}", p.i, p.j, max));
                reader.GetTrace(p.i, p.j, 0, NK - 1, trace, 0);
                for (int k = 0; k < NK; k++)
                    Assert.True(Math.Abs(Value(p.i, p.j, k) - trace[k]) <= 0.051, string.Format("({0},{1},{2})", p.i, p.j, k));
            }
            reader.Close();
        }

        // A float volume of 6 x 7 traces from (20, 40), 18 samples, in 4-trace, 6-sample tiles:
        // tile columns (0,0) = 20..23 x 40..43 and (1,1) = 24..25 x 44..46.
        private const int SI = 20, SJ = 40, SNI = 6, SNJ = 7, SK = 18;

        /// <summary>
        /// 6 x 7 traces in 4-trace tiles give tile columns 20..23 and 24..25 in i and 40..43 and
        /// 44..46 in j. The 18 samples split into time tiles 0..5, 6..11 and 12..17.
        /// </summary>
        private static CALLERELVolumeCreateInfo SmallInfo(string path)
        {
            GridGeometry grid = new GridGeometry(SNI, SNJ, SI, SJ, 1000.0, 2000.0, 25.0, 25.0, 0.0, 0.0,
                new CTCoordSysStrings("", "", ""), new StockLengthUnit(StockLengthUnit.StockLenUnits.Meters));
            SeismicHeader header = new SeismicHeader();
            header.m_sampleFormat = SeismicEnums.SampleFormatType.Float;
            CALLERELSeismic3DBrickInfo brick = new CALLERELSeismic3DBrickInfo();
            brick.m_brickDims.m_xyTileSize = 4;
            brick.m_brickDims.m_zTileSize = 6;
            return new CALLERELVolumeCreateInfo(path, new VolumeGeometry(grid, SK, 0.0, 4.0,
                new SeismicZUnit(SeismicZUnit.ZUnit.TIME, null, new SeismicTimeUnit(SeismicTimeUnit.TimeUnit.milliseconds))),
                header, brick, new CALLERELSeismicHeaderEx());
        }

        /// <summary>Writes samples k1..k2 of (i, j), shifted by shift, and records them in expected
        /// (samples never written are 0, a trace never written is null: dead).</summary>
        private static void WriteWindow(ISeismic3D vol, float[][][] expected, int i, int j, int k1, int k2, float shift)
        {
            // A trace written before keeps its earlier samples, so windows accumulate in one
            // expected array per trace.
            float[] full = expected[i - SI][j - SJ] ?? new float[SK];
            float[] window = new float[k2 - k1 + 1];
            for (int k = k1; k <= k2; k++)
                window[k - k1] = full[k] = Value(i, j, k) + shift;
            // Once a trace has an array it counts as live in AssertSmallVolume.
            expected[i - SI][j - SJ] = full;
            // The trace is always written as live, with only the window's samples.
            vol.SetTrace(i, j, k1, k2, true, window);
        }

        private static void AssertSmallVolume(CALLERELSeismicFactory factory, string path, float[][][] expected)
        {
            // Every trace is checked: null expected traces must read dead at every sample, and the
            // others must match to 1e-3.
            ISeismic3DRead reader = factory.GetVolumeReader();
            reader.OpenVolume(path);
            float[] trace = new float[SK];
            for (int i = SI; i < SI + SNI; i++)
            {
                for (int j = SJ; j < SJ + SNJ; j++)
                {
                    float[] want = expected[i - SI][j - SJ];
                    Assert.True((want != null) == reader.IsTraceLive(i, j), string.Format("({0},{1}) live", i, j));
                    reader.GetTrace(i, j, 0, SK - 1, trace, 0);
                    for (int k = 0; k < SK; k++)
                    {
                        if (want == null)
                            Assert.True(float.IsNaN(trace[k]), string.Format("({0},{1},{2}) should be dead", i, j, k));
                        else
                            Assert.True(Math.Abs(want[k] - trace[k]) <= 1e-3f, string.Format("({0},{1},{2}): expected {3} got {4}", i, j, k, want[k], trace[k]));
                    }
                }
            }
            reader.Close();
        }

        private static float[][][] SmallExpected()
        {
            // All trace slots start null, meaning never written and so dead.
            float[][][] expected = new float[SNI][][];
            for (int i = 0; i < SNI; i++)
                expected[i] = new float[SNJ][];
            return expected;
        }

        [Fact]
        public void Write_SampleWindowsOnANewVolume_KeepTheOtherTiles_AndTracesNeverWrittenReadDead()
        {
            CALLERELSeismicFactory factory = new CALLERELSeismicFactory(Interp(m_dir));
            string path = Path.Combine(m_dir, "windows.cube");
            float[][][] expected = SmallExpected();
            ISeismic3D vol = factory.CreateVolume(SmallInfo(path));
            // Column (1,1) is written first, then column (0,0), so the writer must move between
            // tile columns. Columns (1,0) and (0,1) are never written and must read dead.
            foreach (Index2 p in new IndexRect(24, 44, 25, 45))
                WriteWindow(vol, expected, p.i, p.j, 0, SK - 1, 0f);
            foreach (Index2 p in new IndexRect(20, 40, 23, 43))
                WriteWindow(vol, expected, p.i, p.j, 0, SK - 1, 0f);
            // back in column (1,1): one time tile loaded, then the next one added
            WriteWindow(vol, expected, 24, 46, 0, 5, 0f);
            // (25, 46) gets only samples 6..11, the second time tile; its samples 0..5 and 12..17
            // are expected to read 0, not NaN, because the trace is live.
            WriteWindow(vol, expected, 25, 46, 6, 11, 0f);
            vol.Close();
            AssertSmallVolume(factory, path, expected);
        }

        [Fact]
        public void Write_ReopenedVolume_KeepsTheTracesNotRewritten_WithReadsBetweenWrites()
        {
            CALLERELSeismicFactory factory = new CALLERELSeismicFactory(Interp(m_dir));
            string path = Path.Combine(m_dir, "rewrite.cube");
            float[][][] expected = SmallExpected();
            ISeismic3D vol = factory.CreateVolume(SmallInfo(path));
            // Every trace except (22, 43) is written in full with no shift.
            foreach (Index2 p in new IndexRect(SI, SJ, SI + SNI - 1, SJ + SNJ - 1))
                if (p.i != 22 || p.j != 43)
                    WriteWindow(vol, expected, p.i, p.j, 0, SK - 1, 0f);
            float[] nan = new float[SK];
            for (int k = 0; k < SK; k++) nan[k] = float.NaN;
            // (22, 43) is written explicitly dead; its expected slot stays null.
            vol.SetTrace(22, 43, 0, SK - 1, false, nan);
            vol.Close();

            // one trace rewritten: the others, the dead one included, keep what they held
            vol = factory.GetVolumeReadWriter();
            vol.OpenVolumeForWrite(path);
            // The shift of -2 makes the rewritten (21, 41) differ from what it held before.
            WriteWindow(vol, expected, 21, 41, 0, SK - 1, -2f);
            vol.Close();
            AssertSmallVolume(factory, path, expected);

            // reads before and between writes, of the same column and of another one, keep the writes
            vol = factory.GetVolumeReadWriter();
            vol.OpenVolumeForWrite(path);
            float[] read = new float[SK];
            // The first read, in column (1,1), happens before any write in this session.
            vol.GetTrace(25, 46, 0, SK - 1, read, 0);
            // (20, 40) is moved by -1 in column (0,0).
            WriteWindow(vol, expected, 20, 40, 0, SK - 1, -1f);
            vol.GetTrace(21, 40, 0, SK - 1, read, 0);
            // (21, 40) in the same column was written in the first session with no shift and must
            // still read that value.
            Assert.Equal(expected[1][0][7], read[7], 3);
            WriteWindow(vol, expected, 24, 44, 0, SK - 1, 3f);
            // After a write in column (1,1), reading back (20, 40) must give its -1 shift, so
            // switching columns must not lose the earlier write.
            vol.GetTrace(20, 40, 0, SK - 1, read, 0);
            Assert.Equal(expected[0][0][7], read[7], 3);
            vol.Close();
            AssertSmallVolume(factory, path, expected);
        }

        [Fact]
        public void Read_FileWithoutFooter_FailsConversion_ThenAppendMakesItReadableOnce()
        {
            // Byte samples with start sample 0.
            string path = WriteVolume(m_dir, SeismicEnums.SampleFormatType.Byte, 0);
            CALLERELSeismic3DFile64 vol = new CALLERELSeismic3DFile64();
            // The metadata objects are read now so they can be written back after the file is cut.
            vol.OpenVolume(path);
            VolumeGeometry geom = vol.VolumeGeom;
            SeismicHeader header = vol.CommonHeader;
            CALLERELSeismic3DBrickInfo brick = vol.CALLEREL3DBrickInfo;
            CALLERELSeismicHeaderEx headerEx = vol.CALLERELHeader;
            vol.Close();

            // cut the metadata and footer off: the samples and trace headers stay
            long dataEnd;
            // The BinaryReader is not disposed, because disposing it would close fs before
            // SetLength.
            using (FileStream fs = new FileStream(path, FileMode.Open))
            {
                fs.Seek(-24, SeekOrigin.End);
                // The footer's first 8 bytes give the offset where the metadata begins, which is
                // also where the trace data ends.
                dataEnd = new BinaryReader(fs).ReadInt64();
                fs.SetLength(dataEnd);
            }
            // Without the footer the open fails with this conversion exception rather than reading
            // the file.
            Assert.Throws<Meta64ConversionException>(() => new CALLERELSeismic3DFile64().OpenVolume(path));

            // The metadata read earlier goes back on the cut file along with a new footer.
            CALLERELSeismic3DFile64.Append64BitMetadata(path, geom, header, brick, headerEx);
            byte[] once = File.ReadAllBytes(path);
            CALLERELSeismic3DFile64.Append64BitMetadata(path, geom, header, brick, headerEx);
            // A second append must leave the file byte-for-byte the same, so appending to a file
            // that already has a footer adds nothing.
            Assert.Equal(once, File.ReadAllBytes(path));

            vol = new CALLERELSeismic3DFile64();
            vol.OpenVolume(path);
            // The restored geometry and a live sample inside the data read correctly, so the cut
            // removed no sample data.
            Assert.Equal(NK, vol.VolumeGeom.NumK);
            Assert.Equal(I0, vol.VolumeGeom.GridGeom.IStart);
            AssertSample(SeismicEnums.SampleFormatType.Byte, 109, 211, 17, vol.GetSample(109, 211, 17));
            vol.Close();
        }

        [Theory]
        [InlineData(SeismicEnums.SampleFormatType.Byte, 0)]
        [InlineData(SeismicEnums.SampleFormatType.Short, 5)]
        [InlineData(SeismicEnums.SampleFormatType.Float, 3)]
        public void Read_EveryReadPathGivesTheWrittenSamples(SeismicEnums.SampleFormatType fmt, int svStart)
        {
            // Byte with start sample 0, Short with 5 and Float with 3, so reads are checked across
            // both formats and start samples.
            string path = WriteVolume(m_dir, fmt, svStart);
            CALLERELSeismic3DFile64 vol = new CALLERELSeismic3DFile64();
            vol.OpenVolume(path);

            // GetSample, against the written values
            for (int i = I0; i < I0 + NI; i++)
                for (int j = J0; j < J0 + NJ; j++)
                    for (int k = 0; k < NK; k++)
                        AssertSample(fmt, i, j, k, vol.GetSample(i, j, k));
            // Sample index NK is one past the last valid index.
            Assert.Throws<ArgumentOutOfRangeException>(() => vol.GetSample(I0, J0, NK));

            // GetTrace of a sub-window into an offset
            float[] trace = new float[20];
            // Samples 10..25 are 16 values written from index 4, filling the 20-element array
            // exactly.
            vol.GetTrace(103, 205, 10, 25, trace, 4);
            for (int k = 10; k <= 25; k++)
                AssertSample(fmt, 103, 205, k, trace[k - 10 + 4]);

            // GetTraces over a range, in enumeration order
            IndexRange range = Range3(105, 203, 2, 110, 212, 30);
            // The range covers 6 inlines by 10 crosslines, and each trace holds samples 2..30,
            // which is 29 values.
            float[][] traces = new float[range.IterateCount][];
            for (int t = 0; t < traces.Length; t++) traces[t] = new float[29];
            // Trace n of the output must be the nth point that enumerating the range yields.
            vol.GetTraces(range, traces);
            int n = 0;
            foreach (Index2 p in range)
            {
                for (int k = 2; k <= 30; k++)
                    AssertSample(fmt, p.i, p.j, k, traces[n][k - 2]);
                n++;
            }

            // GetSlice over the grid and over a range across tiles, against GetSample
            float[][] slice = new float[NI][];
            for (int i = 0; i < NI; i++) slice[i] = new float[NJ];
            // Slice 17 covers the full grid, dead traces included, which must read NaN.
            vol.GetSlice(17, slice);
            for (int i = 0; i < NI; i++)
                for (int j = 0; j < NJ; j++)
                    AssertSample(fmt, I0 + i, J0 + j, 17, slice[i][j]);
            // Inlines 103..117 span all three i tiles, and crosslines 205..214 span the first two
            // j tiles.
            IndexRange sub = new IndexRange(new Index(new[] { 103, 205, 33 }), new Index(new[] { 117, 214, 33 }), new Index(new[] { 1, 1, 1 }), 2);
            float[][] subSlice = new float[15][];
            for (int i = 0; i < 15; i++) subSlice[i] = new float[10];
            // Each value must equal GetSample's exactly, not just within the tolerance.
            vol.GetSlice(sub, subSlice);
            for (int i = 0; i < 15; i++)
                for (int j = 0; j < 10; j++)
                    Assert.Equal(vol.GetSample(103 + i, 205 + j, 33), subSlice[i][j]);

            // GetVolume of a range-shaped block
            IndexRange vr = Range3(104, 206, 12, 113, 215, 20);
            // The cube has 10 inlines (104..113), 10 crosslines (206..215) and 9 samples (12..20),
            // indexed from 0.
            float[][][] cube = new float[10][][];
            for (int i = 0; i < 10; i++)
            {
                cube[i] = new float[10][];
                for (int j = 0; j < 10; j++) cube[i][j] = new float[9];
            }
            vol.GetVolume(vr, cube);
            for (int i = 0; i < 10; i++)
                for (int j = 0; j < 10; j++)
                    for (int k = 0; k < 9; k++)
                        AssertSample(fmt, 104 + i, 206 + j, 12 + k, cube[i][j][k]);

            // tiles
            int ti, tj;
            // (117 - 100) / 8 = 2 and (216 - 200) / 8 = 2.
            vol.GetTileIndices(117, 216, out ti, out tj);
            Assert.Equal(2, ti);
            Assert.Equal(2, tj);
            // The tile rectangle is not clipped to the grid: it runs to 123 and 223 although the
            // grid ends at 119 and 216.
            IndexRect tr = vol.GetTileRect(2, 2);
            Assert.Equal(new IndexRect(116, 216, 123, 223), tr);
            IndexRange tileRange = vol.GetTileRange(2, 2);
            Assert.Equal(116, tileRange.Start[0]);
            Assert.Equal(223, tileRange.End[1]);

            // (117, 201) lies in the dead tile (2, 0).
            Assert.False(vol.IsTraceLive(117, 201));
            // One past the last inline throws instead of returning false.
            Assert.Throws<IndexOutOfRangeException>(() => vol.IsTraceLive(I0 + NI, J0));
            vol.Close();
            // Any read after Close throws until the object is opened again.
            Assert.Throws<SeismicFileNotOpenedException>(() => vol.GetSample(I0, J0, 0));

            // The same object opens a volume of another format and reads it through new caches.
            SeismicEnums.SampleFormatType other = fmt == SeismicEnums.SampleFormatType.Float ? SeismicEnums.SampleFormatType.Byte : SeismicEnums.SampleFormatType.Float;
            // The window is GetVolume's, the last one read before Close.
            vol.OpenVolume(WriteVolume(m_dir, other, 0));
            // The same object reads the new file correctly, so caches sized for the old format are
            // not reused.
            vol.GetTrace(103, 205, 12, 20, trace, 4);
            for (int k = 12; k <= 20; k++)
                AssertSample(other, 103, 205, k, trace[k - 12 + 4]);
            vol.Close();
        }

        [Fact]
        public void Read_SurfaceSliceOffTileBoundaries_FollowsTheSurface()
        {
            // A float volume with start sample 2; the range starts at 105 and 203, off the tile
            // boundaries.
            string path = WriteVolume(m_dir, SeismicEnums.SampleFormatType.Float, 2);
            CALLERELSeismic3DFile64 vol = new CALLERELSeismic3DFile64();
            vol.OpenVolume(path);
            VolumeGeometry geom = vol.VolumeGeom;
            IndexRange range = new IndexRange(new Index(new[] { 105, 203 }), new Index(new[] { 118, 213 }), new Index(new[] { 1, 1 }));
            float[][] surf = new float[14][];
            float[][] slice = new float[14][];
            for (int i = 0; i < 14; i++)
            {
                surf[i] = new float[11];
                slice[i] = new float[11];
                for (int j = 0; j < 11; j++)
                    surf[i][j] = (i == 3 && j == 4) ? float.NaN : (float)(geom.GeoZStart + 4.0 * ((i * 3 + j * 2) % 37));
            }
            // Every surface value is 100 + 4n with n in 0..36, so each lies on a sample time. With
            // the 8 ms offset, each output value is expected to equal GetSample at the index
            // GeoToKIndex gives for surface + 8.
            vol.GetSurfaceSlice(range, surf, 8f, slice);
            for (int i = 0; i < 14; i++)
            {
                for (int j = 0; j < 11; j++)
                {
                    // A NaN surface value and an index outside 0..NK-1 both must read NaN.
                    int k = float.IsNaN(surf[i][j]) ? -1 : geom.GeoToKIndex(surf[i][j] + 8f);
                    if (k < 0 || k >= NK)
                        Assert.True(float.IsNaN(slice[i][j]));
                    else
                        Assert.Equal(vol.GetSample(105 + i, 203 + j, k), slice[i][j]);
                }
            }
            vol.Close();
        }

        [Fact]
        public void Read_ArbitraryTraces_InterpolateLiveNeighboursElseTakeTheNearest()
        {
            string path = WriteVolume(m_dir, SeismicEnums.SampleFormatType.Float, 0);
            CALLERELSeismic3DFile64 vol = new CALLERELSeismic3DFile64();
            vol.OpenVolume(path);
            // (103.25, 205.5): all four live; (109.7, 208.8): (110,209) is dead and nearest;
            // (109.2, 208.8): (109,209) live and nearest
            Assert.True(Live(103, 205) && Live(104, 205) && Live(103, 206) && Live(104, 206));
            // (110, 209) is dead, so the second point must read NaN.
            Assert.False(Live(110, 209));
            // At (103.25, 205.5) the bilinear weights are 0.75 x 0.5 = 0.375 for (103, 205) and
            // (103, 206), and 0.25 x 0.5 = 0.125 for (104, 205) and (104, 206).
            List<IndexD2> pts = new List<IndexD2> { new IndexD2(103.25, 205.5), new IndexD2(109.7, 208.8), new IndexD2(109.2, 208.8) };
            // output arrays longer than the 11 samples asked for
            float[][] traces = new float[3][];
            // Only the first 11 elements of each 13-element array are checked.
            for (int t = 0; t < 3; t++) traces[t] = new float[13];
            // Samples 5..15 are read, which is 11 values per point.
            vol.GetArbitraryTraces(pts, 5, 15, traces);
            for (int k = 5; k <= 15; k++)
            {
                // These are the weights worked out above, applied to the model values.
                float expected = 0.375f * Value(103, 205, k) + 0.125f * Value(104, 205, k) + 0.375f * Value(103, 206, k) + 0.125f * Value(104, 206, k);
                Assert.Equal(expected, traces[0][k - 5], 3);
                // The nearest trace to (109.7, 208.8) is the dead (110, 209), so every sample is
                // NaN.
                Assert.True(float.IsNaN(traces[1][k - 5]));
                // (110, 209) is among the neighbours of (109.2, 208.8) and is dead, so the point
                // takes the nearest trace, (109, 209), whose samples are compared to 4 places.
                Assert.Equal(vol.GetSample(109, 209, k), traces[2][k - 5], 4);
            }
            vol.Close();
        }

        [Fact]
        public void FactoryForAnInterpretation()
        {
            SVNSeismicInterpretation interp = Interp(m_dir);
            CALLERELSeismicFactory factory = new CALLERELSeismicFactory(interp);
            // The interpretation has its managers once the factory is constructed.
            Assert.NotNull(interp.HorizonPicksMgr);
            Assert.NotNull(interp.FaultSegmentMgr);
            Assert.Same(interp.HorizonPicksMgr, factory.GetHorizonPicksMgr());
            // With a null first argument the open string is the version record's file name.
            Assert.Equal("v1.cube", factory.BuildOpenVolumeStr(null, new VersionRecord("v1", "v1.cube", "")));

            ISeismic3D rw = factory.GetVolumeReadWriter();
            // A read-writer the factory hands out is not opened, so reads throw.
            Assert.Throws<SeismicFileNotOpenedException>(() => rw.GetSample(I0, J0, 0));
            // Creating a volume without create info throws ArgumentException.
            Assert.Throws<ArgumentException>(() => factory.CreateVolume(null));
        }
    }
}
