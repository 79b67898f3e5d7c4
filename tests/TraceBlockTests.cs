/*
 * Opens one temporary float volume per test and reads it back through the block enumerator of
 * CALLERELSeismic3DFile64, comparing every trace of every block against the samples V wrote. Each
 * test builds a TraceBlockControl (no surfaces, or surfaces with a shift and window) and
 * optionally a BitKernel apron, then walks the enumerator with MoveNext. It maps survey indices
 * into Traces through the offsets that GetTraceOffset returns. xUnit runs the constructor before
 * each test and Dispose after it; Dispose closes the volume before deleting the directory that
 * holds it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;
using callerel.datatypes.surface;
using Xunit;
using V = callerel.tests.SeismicVolumeTests;

namespace callerel.tests
{
    /// <summary>
    /// Reading a volume (the one of SeismicVolumeTests, float samples, start sample 2) in
    /// blocks, checked against the written samples.
    /// </summary>
    public class TraceBlockTests : IDisposable
    {
        private const SeismicEnums.SampleFormatType Fmt = SeismicEnums.SampleFormatType.Float;
        private readonly string m_dir;
        private readonly CALLERELSeismic3DFile64 m_vol;

        public TraceBlockTests()
        {
            // A fresh GUID-named directory per test instance keeps repeated or parallel runs from
            // sharing volume files.
            m_dir = Path.Combine(Path.GetTempPath(), "traceblocks_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
            m_vol = new CALLERELSeismic3DFile64();
            // The volume is written with start sample 2 and opened once, and every test in the
            // class reads this same file.
            m_vol.OpenVolume(V.WriteVolume(m_dir, Fmt, 2));
        }

        public void Dispose()
        {
            m_vol.Close();
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Checks a block trace against the written trace (i, j) from sample firstK on, for
        /// numK samples, NaN after them; a dead trace only needs a NaN first sample.
        /// </summary>
        private static void AssertTrace(float[] trc, int i, int j, int firstK, int numK)
        {
            // Dead traces are only checked at sample 0, so the rest of a dead block trace is not
            // constrained.
            if (!V.Live(i, j))
            {
                Assert.True(float.IsNaN(trc[0]));
                return;
            }
            // The whole block trace is walked: the first numK entries must equal written samples
            // firstK, firstK+1, and so on, and every later entry must be NaN padding, which is how
            // a shorter surface window shows up in a longer block trace.
            for (int t = 0; t < trc.Length; t++)
            {
                if (t < numK)
                    V.AssertSample(Fmt, i, j, firstK + t, trc[t]);
                else
                    Assert.True(float.IsNaN(trc[t]));
            }
        }

        /// <summary>
        /// Builds s[i][j] from 0 over the whole NI by NJ grid but evaluates z at survey indices
        /// I0+i, J0+j, so the lambdas can be written in survey coordinates.
        /// </summary>
        private static float[][] Surface(Func<int, int, float> z)
        {
            float[][] s = new float[V.NI][];
            for (int i = 0; i < V.NI; i++)
            {
                s[i] = new float[V.NJ];
                for (int j = 0; j < V.NJ; j++) s[i][j] = z(V.I0 + i, V.J0 + j);
            }
            return s;
        }

        [Fact]
        public void BlocksWithoutSurfaces_CoverTheRangeInOrder()
        {
            // Inlines 102..117 (16) and crosslines 203..215 (13) give two block rows of 8 and
            // block columns of 8 and 5; samples 4..20 give 17 per trace starting at sample 4.
            IndexRange range = V.Range3(102, 203, 4, 117, 215, 20);
            IEnumerator<TraceBlockBase> e = m_vol.GetTraceBlockEnumerator(range, new TraceBlockControl(null, 0f, 0f), null);
            HashSet<Index2> seen = new HashSet<Index2>();
            int n = 0;
            while (e.MoveNext())
            {
                TraceBlockBase block = e.Current;
                // Blocks come with j fastest: n = 0, 1, 2, 3 start at (102,203), (102,211),
                // (110,203), (110,211).
                Assert.Equal(102 + (n / 2) * 8, block.ixBlockRange.Start[0]);
                Assert.Equal(203 + (n % 2) * 8, block.ixBlockRange.Start[1]);
                int offI, offJ;
                // Traces is indexed from the block's offset rather than from 0 or the survey
                // start, so every lookup subtracts offI and offJ.
                block.GetTraceOffset(out offI, out offJ);
                foreach (Index2 p in block.ixBlockRange)
                {
                    // Add returns false if two blocks deliver the same trace.
                    Assert.True(seen.Add(p));
                    AssertTrace(block.Traces[p.i - offI][p.j - offJ], p.i, p.j, 4, 17);
                }
                n++;
            }
            Assert.Equal(4, n);
            // With the duplicate check above, equal counts show the blocks tile the range exactly.
            Assert.Equal(range.IterateCount, seen.Count);
        }

        [Fact]
        public void OneAndTwoSurfaces_WindowTheTraces()
        {
            // Surface values are absolute z from GeoZStart, and each step of 4.0 is one sample, as
            // the sample numbers below assume.
            double z0 = m_vol.VolumeGeom.GeoZStart;
            // top at sample 5..10, shifted down 2 samples, window 1 sample above: starts at 6..11
            float[][] top = Surface((i, j) => i == 110 && j == 206 ? float.NaN : (float)(z0 + 4.0 * (5 + (i + j) % 6)));
            // The bottom lies 3 + i%4 samples under the top, so the two-surface window spans 4 +
            // i%4 samples, from 4 to 7.
            float[][] bottom = Surface((i, j) => (float)(z0 + 4.0 * (5 + (i + j) % 6 + 3 + i % 4)));
            // Inlines and crosslines 103..114 split into blocks of 8 and 4 each way; samples 0..9
            // give the 10-sample length the one-surface blocks must report.
            IndexRange range = V.Range3(103, 201, 0, 114, 212, 9);

            // A shift of 8 is two samples down and a window of -4 starts one sample above,
            // matching the comment on the top surface.
            TraceBlockControl one = new TraceBlockControl(new List<float[][]> { top }, 8f, -4f);
            IEnumerator<TraceBlockBase> e = m_vol.GetTraceBlockEnumerator(range, one, null);
            int blocks = 0;
            while (e.MoveNext())
            {
                TraceBlockBase block = e.Current;
                Assert.Equal(10, block.GetBlockTraceLen());
                int offI, offJ;
                block.GetTraceOffset(out offI, out offJ);
                foreach (Index2 p in block.ixBlockRange)
                {
                    float[] trc = block.Traces[p.i - offI][p.j - offJ];
                    // Where the top surface is NaN there is no window, so the trace must come back
                    // dead although it is live in the volume; elsewhere, e.g. (103,201): 304%6 =
                    // 4, top at sample 9, window from 10 for 10 samples.
                    if (p.i == 110 && p.j == 206)
                        Assert.True(float.IsNaN(trc[0]));
                    else
                        AssertTrace(trc, p.i, p.j, 6 + (p.i + p.j) % 6, 10);
                }
                blocks++;
            }
            // The same 2 by 2 tiling as the flat case gives four blocks.
            Assert.Equal(4, blocks);

            TraceBlockControl two = new TraceBlockControl(new List<float[][]> { top, bottom }, 8f, -4f);
            e = m_vol.GetTraceBlockEnumerator(range, two, null);
            while (e.MoveNext())
            {
                TraceBlockBase block = e.Current;
                // 7 is the longest expected window, 4 + 3 at i%4 = 3; shorter windows are
                // NaN-padded.
                Assert.Equal(7, block.GetBlockTraceLen());
                int offI, offJ;
                block.GetTraceOffset(out offI, out offJ);
                foreach (Index2 p in block.ixBlockRange)
                {
                    float[] trc = block.Traces[p.i - offI][p.j - offJ];
                    // Example (105,201): start 6 + 306%6 = 6, i%4 = 1, so samples 6..10, then two
                    // NaN entries.
                    if (p.i == 110 && p.j == 206)
                        Assert.True(float.IsNaN(trc[0]));
                    else
                        AssertTrace(trc, p.i, p.j, 6 + (p.i + p.j) % 6, 4 + p.i % 4);
                }
            }
        }

        [Fact]
        public void OverlapWindow_ApronsFromNeighboursAndNearestSurveyEdge()
        {
            // The range is the whole survey with all samples, so the 2-trace apron of each outer
            // block reaches past the survey edge.
            IndexRange range = V.Range3(V.I0, V.J0, 0, V.I0 + V.NI - 1, V.J0 + V.NJ - 1, V.NK - 1);
            // BitKernel(2) widens each block by two traces on every side in ixExpandedRange.
            IEnumerator<TraceBlockBase> e = m_vol.GetTraceBlockEnumerator(range, new TraceBlockControl(null, 0f, 0f), new BitKernel(2));
            int n = 0;
            while (e.MoveNext())
            {
                TraceBlockBase block = e.Current;
                IndexRange exp = block.ixExpandedRange;
                // Only the start in i and the end in j are checked; both must lie exactly 2 beyond
                // the block.
                Assert.Equal(block.ixBlockRange.Start[0] - 2, exp.Start[0]);
                Assert.Equal(block.ixBlockRange.End[1] + 2, exp.End[1]);
                // Nine blocks in a 3 by 3 layout make n == 4 the middle one, with neighbours on
                // every side.
                if (n == 4)
                {
                    // the middle block reads neither its top nor its left band: the pool hands them on
                    Assert.Equal(exp.Start[0] + 4, block.ixLoadRange.Start[0]);
                    // The 4 skipped lines in each direction are this block's 2-trace apron plus
                    // its own first 2 lines, which the neighbour's apron had already loaded.
                    Assert.Equal(exp.Start[1] + 4, block.ixLoadRange.Start[1]);
                }
                int offI, offJ;
                block.GetTraceOffset(out offI, out offJ);
                // Every apron trace is checked, including those outside the survey.
                foreach (Index2 p in exp)
                {
                    // outside the survey: the trace at the nearest edge or corner
                    int si = Math.Max(V.I0, Math.Min(V.I0 + V.NI - 1, p.i));
                    int sj = Math.Max(V.J0, Math.Min(V.J0 + V.NJ - 1, p.j));
                    // Example: p.i = I0 - 2 clamps to si = I0, so that apron trace must equal the
                    // first inline's trace over all NK samples.
                    AssertTrace(block.Traces[p.i - offI][p.j - offJ], si, sj, 0, V.NK);
                }
                n++;
            }
            // Nine blocks, matching the 3 by 3 layout that the middle-block check assumes.
            Assert.Equal(9, n);
        }

        [Fact]
        public void RequestsOutsideTheVolumeAreRefused()
        {
            // Inlines 150..160 and crosslines 250..260 lie outside the survey.
            Assert.Throws<IndexOutOfRangeException>(() => m_vol.GetTraceBlockEnumerator(V.Range3(150, 250, 0, 160, 260, 5), new TraceBlockControl(null, 0f, 0f), null));
            // Sample end NK is one past the last sample.
            Assert.Throws<IndexOutOfRangeException>(() => m_vol.GetTraceBlockEnumerator(V.Range3(100, 200, 0, 105, 205, V.NK), new TraceBlockControl(null, 0f, 0f), null));
            // With BitKernel(3, 5) the refusal is an ArgumentException rather than an index error.
            Assert.Throws<ArgumentException>(() => m_vol.GetTraceBlockEnumerator(V.Range3(100, 200, 0, 105, 205, 5), new TraceBlockControl(null, 0f, 0f), new BitKernel(3, 5)));
            // A 2 by 2 surface does not match the NI by NJ grid that Surface builds.
            TraceBlockControl badSurface = new TraceBlockControl(new List<float[][]> { new[] { new float[2], new float[2] } }, 0f, 0f);
            Assert.Throws<ArgumentException>(() => m_vol.GetTraceBlockEnumerator(V.Range3(100, 200, 0, 105, 205, 5), badSurface, null));
        }
    }
}
