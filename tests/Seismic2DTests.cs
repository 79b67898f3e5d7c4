/*
 * Writes 2D seismic lines and geometry files with the SeismicFileBytes helpers into a per-instance
 * temp directory and checks that CALLEREL2DSeismicFile64 and SVN_2dgFile read them back. WriteLine
 * builds a line of NumTraces traces by NumK samples from the fixed Raw pattern, then appends the
 * 64-bit metadata footer. The OpenLine tests compare every header, geometry and trace value with
 * what was written and recompute each sample. Other tests cover GetTraces argument checks,
 * skipping a footer that already exists, legacy lines without one, counting .2ds names in an .svx
 * file, and reading or rejecting .2dg files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

using callerel.datatypes.coordsys;
using callerel.datatypes.exceptions;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic2D;

namespace callerel.tests
{
    /// <summary>
    /// 2D line files (band-interleaved samples plus appended 64-bit metadata) and the .svx and
    /// .2dg geometry files.
    /// </summary>
    public class Seismic2DTests : IDisposable
    {
        /// <summary>
        /// Four traces of 120 samples; the argument tests use indexes inside these bounds and one
        /// past them.
        /// </summary>
        private const int NumTraces = 4;
        private const int NumK = 120;
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "lines2d_" + Guid.NewGuid().ToString("N"));

        public Seismic2DTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Fixed sample pattern in -100..100: the sum is reduced modulo 201 then shifted, so t = 1,
        /// k = 45 gives 532 % 201 = 130, hence 30.
        /// </summary>
        private static double Raw(int t, int k)
        {
            return ((t * 37 + k * 11) % 201) - 100;
        }

        /// <summary>
        /// Sample width to header format: 1 byte is Byte, 2 is Short, anything else Float.
        /// </summary>
        private static SeismicEnums.SampleFormatType Format(int bytes)
        {
            return bytes == 1 ? SeismicEnums.SampleFormatType.Byte
                : bytes == 2 ? SeismicEnums.SampleFormatType.Short : SeismicEnums.SampleFormatType.Float;
        }

        /// <summary>
        /// The first argument, 2.0 + t, is the per-trace factor the expected samples are multiplied
        /// by in the OpenLine test; the other values only need to round-trip.
        /// </summary>
        private static TraceHeader2D TraceHeader(int t)
        {
            return new TraceHeader2D(2.0 + t, 500 + t, 100 + 2 * t, 0.25 * (t + 1), 30.0 + t, 0.5 + t, (uint)(7 + t));
        }

        /// <summary>Writes a line of the given sample size with its metadata appended.</summary>
        private string WriteLine(int bytes, double rawScale)
        {
            // Each sample width gets its own file: line1.2ds, line2.2ds or line4.2ds.
            string path = Path.Combine(m_dir, "line" + bytes + ".2ds");
            var raw = new double[NumTraces][];
            for (int t = 0; t < NumTraces; t++)
            {
                raw[t] = new double[NumK];
                for (int k = 0; k < NumK; k++)
                    raw[t][k] = Raw(t, k) * rawScale;
            }
            // Sample data is written first; the metadata is then appended after it.
            SeismicFileBytes.WriteLineData(path, raw, bytes);

            var pts = new GeoPoint[NumTraces];
            for (int i = 0; i < NumTraces; i++)
            {
                // Points step 25 in X and -10 in Y per trace, checked later against OriginalPts.
                pts[i].X = 1000.0 + 25.0 * i;
                pts[i].Y = 2000.0 - 10.0 * i;
            }
            var path2D = new Path2DGeometry(pts, 12.5, new CTCoordSysStrings("proj", "geog", "xform"),
                new StockLengthUnit(StockLengthUnit.StockLenUnits.Meters));
            var zUnit = new SeismicZUnit(SeismicZUnit.ZUnit.TWT, new StockLengthUnit(StockLengthUnit.StockLenUnits.Feet),
                new SeismicTimeUnit(SeismicTimeUnit.TimeUnit.milliseconds));
            // NumK samples starting at Z 100 with interval 4.
            var geom = new Section2DGeometry(path2D, NumK, 100.0, 4.0, zUnit);
            var header = new SeismicHeader
            {
                m_datasetMaxValue = 9.5, m_datasetMinValue = -8.5, m_datasetName = "line A", m_datasetRMSValue = 2.25,
                m_procDescription = "migrated", m_sampleFormat = Format(bytes), m_seisDataType = (SeismicEnums.SeisDataType)3,
                m_version = "2.1"
            };
            var headerEx = new CALLERELSeismicHeaderEx
            {
                m_version = 19, m_customerName = "cust", m_customerID = 42, m_locationName = "loc", m_ownerName = "own"
            };
            var traceHeaders = new List<TraceHeader2D>();
            for (int t = 0; t < NumTraces; t++)
                traceHeaders.Add(TraceHeader(t));
            // The char header and extended header are appended with the rest and read back through
            // CharHeader and CALLERELHeaderEx.
            CALLEREL2DSeismicFile64.Append64BitMetadata(path, geom, header, traceHeaders, "C01 client", headerEx);
            return path;
        }

        /// <summary>
        /// Jagged n0 by n1 buffer in the shape GetTraces fills: one row per trace, one column per
        /// sample.
        /// </summary>
        private static float[][] Alloc(int n0, int n1)
        {
            var a = new float[n0][];
            for (int i = 0; i < n0; i++)
                a[i] = new float[n1];
            return a;
        }

        /// <summary>
        /// Each case pairs a sample width with the raw scale and the divisor used to predict
        /// decoded samples; for 1 byte, t = 0, k = 0, Raw is -100, so the expected value is 2.0 ×
        /// -100 / 127 ≈ -1.575.
        /// </summary>
        [Theory]
        [InlineData(1, 1.0, 127.0)]
        [InlineData(2, 300.0, 32512.0)]
        [InlineData(4, 0.75, 127.0)]
        public void OpenLine_ReadsAppendedMetadataAndBandInterleavedSamples(int bytes, double rawScale, double div)
        {
            var line = new CALLEREL2DSeismicFile64();
            line.OpenLine(WriteLine(bytes, rawScale));
            // try/finally closes the line even when an assertion fails.
            try
            {
                SeismicHeader h = line.CommonHeader;
                Assert.Equal(new object[] { 9.5, -8.5, "line A", 2.25, "migrated", Format(bytes), (SeismicEnums.SeisDataType)3, "2.1" },
                    new object[] { h.m_datasetMaxValue, h.m_datasetMinValue, h.m_datasetName, h.m_datasetRMSValue,
                        h.m_procDescription, h.m_sampleFormat, h.m_seisDataType, h.m_version });
                CALLERELSeismicHeaderEx hx = line.CALLERELHeaderEx;
                Assert.Equal(new object[] { 19, "cust", 42, "loc", "own" },
                    new object[] { hx.m_version, hx.m_customerName, hx.m_customerID, hx.m_locationName, hx.m_ownerName });
                Assert.Equal("C01 client", line.CharHeader);

                Section2DGeometry g = line.Line2DGeom;
                Assert.Equal(new object[] { NumK, 100.0, 4.0 }, new object[] { g.NumK, g.GeoZStart, g.ZInterval });
                var zUnit = g.zUnit;
                Assert.Equal(SeismicZUnit.ZUnit.TWT, zUnit.Unit);
                Assert.Equal(SeismicTimeUnit.TimeUnit.milliseconds, zUnit.TimeUnit.Unit);
                Assert.Equal(StockLengthUnit.StockLenUnits.Feet, ((StockLengthUnit)zUnit.DepthUnit).LenUnit);
                var path = g.PathGeom;
                Assert.Equal(StockLengthUnit.StockLenUnits.Meters, ((StockLengthUnit)path.CurXYUnit).LenUnit);
                Assert.Equal(12.5, path.Datum);
                string s1 = null, s2 = null, s3 = null;
                path.CoordSys.CTransJrInitStrings(ref s1, ref s2, ref s3);
                Assert.Equal(new[] { "proj", "geog", "xform" }, new[] { s1, s2, s3 });
                Assert.Equal(NumTraces, path.NumPoints);
                for (int i = 0; i < NumTraces; i++)
                {
                    Assert.Equal(1000.0 + 25.0 * i, path.OriginalPts[i].X);
                    Assert.Equal(2000.0 - 10.0 * i, path.OriginalPts[i].Y);
                }

                Assert.Equal(NumTraces, line.TraceHeaders.Count);
                for (int t = 0; t < NumTraces; t++)
                {
                    TraceHeader2D e = TraceHeader(t), a = line.TraceHeaders[t];
                    Assert.Equal(new object[] { e.CMP, e.DeviationDistance, e.DatumElev, e.m_maxAbsAmp, e.m_RMSAmp, e.Shot, e.m_trace },
                        new object[] { a.CMP, a.DeviationDistance, a.DatumElev, a.m_maxAbsAmp, a.m_RMSAmp, a.Shot, a.m_trace });
                }

                // Traces 1..3, samples 45..105: three bands, the last one partly filled.
                float[][] window = Alloc(3, 61);
                // Samples 45..105 inclusive are 61 values, the buffer's width; window row 0 holds
                // trace 1.
                line.GetTraces(1, 3, 45, 105, window);
                float[][] all = Alloc(NumTraces, NumK);
                // The full read is the reference the window is checked against.
                line.GetTraces(0, NumTraces - 1, 0, NumK - 1, all);
                for (int t = 0; t < NumTraces; t++)
                    for (int k = 0; k < NumK; k++)
                    {
                        // Per-trace factor times the written raw value over the case's divisor,
                        // compared to 4 decimal places because samples come back as floats.
                        double expected = (2.0 + t) * Raw(t, k) * rawScale / div;
                        Assert.Equal(expected, all[t][k], 4);
                        // Window entries must equal the full read exactly, offset by one trace and
                        // 45 samples.
                        if (t >= 1 && k >= 45 && k <= 105)
                            Assert.Equal(all[t][k], window[t - 1][k - 45]);
                    }
            }
            finally
            {
                line.Close();
            }
        }

        [Fact]
        public void GetTraces_RejectsWindowsOutsideTheLineAndWrongSizedArrays()
        {
            var line = new CALLEREL2DSeismicFile64();
            line.OpenLine(WriteLine(2, 1.0));
            try
            {
                // Trace end 4 is one past the last trace, with a 3 by 10 buffer matching the
                // request, so only the index can be rejected.
                Assert.Equal("TraceIndex", Assert.Throws<ArgumentOutOfRangeException>(() => line.GetTraces(2, NumTraces, 0, 9, Alloc(3, 10))).ParamName);
                // Sample end 120 is one past the last sample, with a matching 2 by 21 buffer.
                Assert.Equal("SampleIndex", Assert.Throws<ArgumentOutOfRangeException>(() => line.GetTraces(0, 1, 100, NumK, Alloc(2, 21))).ParamName);
                // Valid indexes but only 9 columns for the 10 samples 0..9, so ParamName names the
                // buffer.
                Assert.Equal("traces", Assert.Throws<ArgumentOutOfRangeException>(() => line.GetTraces(0, 1, 0, 9, Alloc(2, 9))).ParamName);
                Assert.Throws<ArgumentNullException>(() => line.GetTraces(0, 1, 0, 9, null));
            }
            finally
            {
                line.Close();
            }
        }

        [Fact]
        public void Append64BitMetadata_IsSkippedWhenTheFooterIsAlreadyThere()
        {
            string path = WriteLine(1, 1.0);
            // Length after the first append; appending again must leave it unchanged.
            long length = new FileInfo(path).Length;
            var line = new CALLEREL2DSeismicFile64();
            line.OpenLine(path);
            line.Close();
            // Passes back exactly what was read, with a null char header.
            CALLEREL2DSeismicFile64.Append64BitMetadata(path, line.Line2DGeom, line.CommonHeader, line.TraceHeaders, null, line.CALLERELHeaderEx);
            Assert.Equal(length, new FileInfo(path).Length);
        }

        [Fact]
        public void OpenLine_WithoutFooter_AsksTheApiToConvertAndKeepsTheLineUnread()
        {
            string path = Path.Combine(m_dir, "legacy.2ds");
            // Two traces of 60 zero samples, with no footer appended.
            SeismicFileBytes.WriteLineData(path, new[] { new double[60], new double[60] }, 2);
            long length = new FileInfo(path).Length;
            var line = new CALLEREL2DSeismicFile64();
            // The API cannot convert a legacy line, so the second read fails too and OpenLine throws.
            Assert.Throws<Meta64ConversionException>(() => line.OpenLine(path));
            // A failed open leaves the headers unset and the file's length unchanged.
            Assert.Null(line.CommonHeader);
            Assert.Null(line.TraceHeaders);
            Assert.Equal(length, new FileInfo(path).Length);
        }

        [Fact]
        public void ReadSVXFor2DLines_CountsNamesWith2dsAfterTheFirstCharacter()
        {
            string svx = Path.Combine(m_dir, "p.svx");
            // L1.2ds and L2.2DS count, so case is ignored; .2ds has the extension at the first
            // character and is not counted, and the other names lack it.
            SeismicFileBytes.WriteSvx(svx, "L1.2ds", "vol.3dv", "L2.2DS", ".2ds", "notes.txt");
            Assert.Equal(2, SVN_2dgFile.ReadSVXFor2DLines(svx));
        }

        /// <summary>
        /// Writes two lines; line2Ys replaces the second line's Ys and line2Traces is passed on for
        /// it, so the rejection tests can corrupt one count.
        /// </summary>
        private string Write2dg(int line2Traces = -1, double[] line2Ys = null)
        {
            string path = Path.Combine(m_dir, "g.2dg");
            using (BinaryWriter bw = SeismicFileBytes.Start2dg(path))
            {
                SeismicFileBytes.Write2dgLine(bw, new[] { 1.0, 2.0 }, new[] { 10.0, 20.0 }, new[] { 0.0, 4.6 },
                    new[] { 0f, 12.5f }, new uint[] { 1, 2 }, new[] { 101, 102 }, new[] { 0.5f, 0.25f, -1f });
                SeismicFileBytes.Write2dgLine(bw, new[] { 5.0, 6.0, 7.0 }, line2Ys ?? new[] { 50.0, 60.0 }, new[] { 1.4, 2.0, 3.0 },
                    new[] { 3f, 4f, 5f }, new uint[] { 7, 8, 9 }, new[] { -1, 0, 1 }, new float[0], line2Traces);
            }
            return path;
        }

        [Fact]
        public void ReadFile_ReadsEachLineAndSkipsListsThatAreNull()
        {
            string path = Write2dg();
            var geoms = new List<GeoPoint[]>();
            var idx = new List<int[]>();
            var hdrs = new List<MiniTraceHeader2D[]>();
            var zs = new List<float[]>();
            // Each non-null list receives one array per line read.
            SVN_2dgFile.ReadFile(path, 2, geoms, idx, hdrs, zs);

            Assert.Equal(2, geoms.Count);
            Assert.Equal(new[] { 1.0, 10.0, 2.0, 20.0 }, new[] { geoms[0][0].X, geoms[0][0].Y, geoms[0][1].X, geoms[0][1].Y });
            // The second line has one Y fewer than Xs: its last point keeps Y = 0.
            Assert.Equal(new[] { 5.0, 50.0, 6.0, 60.0, 7.0, 0.0 },
                new[] { geoms[1][0].X, geoms[1][0].Y, geoms[1][1].X, geoms[1][1].Y, geoms[1][2].X, geoms[1][2].Y });
            // Index values come back rounded to int: 0.0 and 4.6 give 0 and 5, and 1.4 gives 1.
            Assert.Equal(new[] { 0, 5 }, idx[0]);
            Assert.Equal(new[] { 1, 2, 3 }, idx[1]);
            Assert.Equal(new[] { 0f, 12.5f }, Array.ConvertAll(hdrs[0], h => h.Distance));
            Assert.Equal(new[] { 7, 8, 9 }, Array.ConvertAll(hdrs[1], h => h.Ord));
            Assert.Equal(new[] { -1, 0, 1 }, Array.ConvertAll(hdrs[1], h => h.TrNo));
            // Z values keep their own count, three for a two-point line.
            Assert.Equal(new[] { 0.5f, 0.25f, -1f }, zs[0]);
            Assert.Empty(zs[1]);

            var geomsOnly = new List<GeoPoint[]>();
            // Null lists are skipped, and the geometry still equals the full read.
            SVN_2dgFile.ReadFile(path, 2, geomsOnly, null, null, null);
            Assert.Equal(geoms, geomsOnly);
        }

        [Theory]
        [InlineData("negative")]
        [InlineData("ys")]
        [InlineData("traces")]
        public void ReadFile_CountsPastTheRemainingBytesThrowInvalidData(string which)
        {
            string path = Path.Combine(m_dir, "g.2dg");
            // Only the "negative" case writes the file inline; the other two use Write2dg, which
            // writes this same path.
            if (which == "ys")
                Write2dg(-1, new[] { 1.0, 2.0, 3.0, 4.0 });
            else if (which == "traces")
                Write2dg(1000);
            else
                using (BinaryWriter bw = SeismicFileBytes.Start2dg(path))
                {
                    // Two doubles, then the count 0xffffffff, then 20 doubles so bytes remain
                    // after the count.
                    bw.Write(1.0); bw.Write(2.0);
                    SeismicFileBytes.WriteCount(bw, 0xffffffffL, true);
                    for (int i = 0; i < 20; i++) bw.Write((double)i);
                }
            // All three cases must fail with InvalidDataException.
            Assert.Throws<InvalidDataException>(() => SVN_2dgFile.ReadFile(path, 2, new List<GeoPoint[]>(), null, null, null));
        }
    }
}
