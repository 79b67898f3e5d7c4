/*
 * Writes small 4D wavelet files of encoded atoms into a per-test temporary directory and reads
 * them back, first as raw bytes through wavefile, then as energy gathers through
 * CALLERELWaveletFile. WriteFile creates a file from fixed geometry, headers and params and writes
 * each trace of Written, so every other trace stays dead; OpenGathers opens such a file for gather
 * reads. Each gather value is checked against Energy, which sums the closed-form energy of every
 * stored atom at a sample and at an angular frequency from Omega, within Near's tolerance. Tests
 * close the gather file in finally blocks, and after Close a read raises
 * SeismicFileNotOpenedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using callerel.datatypes.coordsys;
using callerel.datatypes.exceptions;
using callerel.datatypes.gather.mpd;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;
using Xunit;

namespace callerel.tests
{
    /// <summary>
    /// wavefile and CALLERELWaveletFile on small 4D wavelet files the tests write.
    /// Expected energies come from the atom parameters and the Gabor-Wigner formula, with the byte
    /// layout documented at the top of stubs/MPD.cs.
    /// </summary>
    public class WaveletTests : IDisposable
    {
        // 4D survey: inlines 10..12, crosslines 20..52 (two tile columns of 32, the second with no
        // live trace), 24 samples of 4 ms, 8 frequencies 5..40 Hz.
        const int NumI = 3, NumJ = 33, IStart = 10, JStart = 20, NumK = 24, NumM = 8;
        /// <summary>
        /// ZInt is the sample interval in seconds; frequency index m is WStart + m*WInt Hz, so
        /// indices 0..7 give 5..40 Hz.
        /// </summary>
        const double ZInt = 0.004, WStart = 5, WInt = 5;
        /// <summary>
        /// Every trace stores exactly two atoms of 11 bytes, so each encoded trace is 22 bytes.
        /// </summary>
        const int NumAtoms = 2;

        /// <summary>An atom as stored: position, scale, frequency and phase codes, amplitude.</summary>
        struct StoredAtom
        {
            /// <summary>
            /// The codes are raw u16 values that Energy scales: position over 65536 of the trace,
            /// scale over 64, frequency over 65535 of pi.
            /// </summary>
            public int P, S, F, Ph; public float Amp;
            public StoredAtom(int p, int s, int f, float amp, int ph) { P = p; S = s; F = f; Amp = amp; Ph = ph; }
        }

        // Traces written (i, j) -> atoms; every other trace is never written.
        static readonly Dictionary<Index2, StoredAtom[]> Written = new Dictionary<Index2, StoredAtom[]>
        {
            { new Index2(10, 20), new[] { new StoredAtom(16384, 256, 7864, 3f, 32), new StoredAtom(40960, 384, 15729, 1.5f, -64) } },
            { new Index2(11, 21), new[] { new StoredAtom(8192, 128, 11796, 2f, 0), new StoredAtom(0, 0, 0, 0f, 0) } },
            { new Index2(11, 22), new[] { new StoredAtom(27307, 320, 5243, -2.5f, 100), new StoredAtom(54613, 200, 20972, 1f, 5) } },
            { new Index2(12, 21), new[] { new StoredAtom(32768, 512, 9830, 1.25f, -1), new StoredAtom(13653, 96, 13107, 0.75f, 77) } },
        };

        readonly string m_dir;

        public WaveletTests()
        {
            // A GUID-named directory per test instance, removed in Dispose.
            m_dir = Path.Combine(Path.GetTempPath(), "wavelet_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        static Volume4DGeometry Geometry()
        {
            // A 3 by 33 grid from inline 10 and crossline 20, origin (1000, 2000), spacing 25 by
            // 12.5; the read-back test asserts these same values.
            GridGeometry grid = new GridGeometry(NumI, NumJ, IStart, JStart, 1000.0, 2000.0, 25.0, 12.5, 0.0, 0.0,
                new CTCoordSysStrings("WGS84", "UTM 31N", "wgs84"), new StockLengthUnit(StockLengthUnit.StockLenUnits.Meters));
            SeismicZUnit zUnit = new SeismicZUnit(SeismicZUnit.ZUnit.tWay, new SeismicTimeUnit(SeismicTimeUnit.TimeUnit.milliseconds));
            // Samples start at z 0, which lets Energy take a sample index directly as time in
            // samples.
            VolumeGeometry vol = new VolumeGeometry(grid, NumK, 0.0, ZInt, zUnit);
            // The frequency axis reuses the z unit, and the read-back test expects wUnit to be
            // two-way time.
            return new Volume4DGeometry(vol, NumM, WStart, WInt, zUnit);
        }

        static MPD.MPParams Params()
        {
            // Every value set here is asserted one by one after reading the file back.
            MPD.MPParams p = new MPD.MPParams();
            p.m_adaptiveValue = 0.25; p.m_desc = "test book"; p.m_dictionarySize = 4096; p.m_energyThres = 0.9;
            p.m_hiBandLimit = 80f; p.m_loBandLimit = 4f; p.m_numAtoms = NumAtoms; p.m_storePhase = true;
            p.m_type = MPD.Atom.AtomType.Gabor;
            return p;
        }

        static SeismicHeader Header()
        {
            SeismicHeader h = new SeismicHeader();
            h.m_datasetName = "wavelets"; h.m_procDescription = "mp"; h.m_version = "1"; h.m_datasetMaxValue = 1;
            return h;
        }

        static CALLERELSeismicHeaderEx HeaderEx()
        {
            CALLERELSeismicHeaderEx h = new CALLERELSeismicHeaderEx();
            h.m_version = 19; h.m_customerName = "c"; h.m_locationName = "l"; h.m_ownerName = "o";
            return h;
        }

        /// <summary>Bytes of a trace in the documented layout: per atom u16 p, u16 s, u16 f, f32 amp, i8 phase.</summary>
        static sbyte[] Encode(StoredAtom[] atoms)
        {
            // Codes go low byte first; the amplitude uses BitConverter, which writes in the
            // machine's byte order.
            List<byte> b = new List<byte>();
            foreach (StoredAtom a in atoms)
            {
                b.Add((byte)a.P); b.Add((byte)(a.P >> 8));
                b.Add((byte)a.S); b.Add((byte)(a.S >> 8));
                b.Add((byte)a.F); b.Add((byte)(a.F >> 8));
                b.AddRange(BitConverter.GetBytes(a.Amp));
                // Casting through sbyte keeps a negative phase such as -64 as its two's-complement
                // byte 0xC0.
                b.Add(unchecked((byte)(sbyte)a.Ph));
            }
            // wavefile takes sbyte buffers, so the bytes are reinterpreted without changing their
            // bits.
            return Array.ConvertAll(b.ToArray(), x => unchecked((sbyte)x));
        }

        static double Omega(double m)
        {
            // Angular frequency in radians per sample: Hz times seconds per sample times 2 pi;
            // e.g. m = 2 gives 15 Hz * 0.004 = 0.06 cycles, about 0.377 rad.
            return 2 * Math.PI * ZInt * (WStart + m * WInt);
        }

        /// <summary>Sum over atoms of a^2 * 2 exp(-2 pi (t-u)^2/s^2) exp(-s^2 (w-xi)^2 / (2 pi)).</summary>
        static double Energy(Index2 trace, double t, double w)
        {
            double e = 0;
            foreach (StoredAtom a in Written[trace])
            {
                // Example, first atom of (10,20): u = 16384*24/65536 = 6 samples, s = 256/64 = 4,
                // xi = 7864*pi/65535 ≈ 0.377, close to Omega(2), so its energy peaks near sample 6
                // at frequency index 2.
                double u = a.P * (double)NumK / 65536.0, s = a.S / 64.0, xi = a.F * Math.PI / 65535.0;
                // A zero scale code marks an empty atom, such as the second atom of (11,21), which
                // adds nothing.
                if (s == 0) continue;
                e += (double)a.Amp * a.Amp * 2 * Math.Exp(-2 * Math.PI * (t - u) * (t - u) / (s * s))
                     * Math.Exp(-s * s * (w - xi) * (w - xi) / (2 * Math.PI));
            }
            return e;
        }

        static void Near(double expected, double actual)
        {
            // The tolerance is 1e-4 absolute plus 1e-4 relative, since gathers come back as float.
            Assert.True(Math.Abs(expected - actual) <= 1e-4 + 1e-4 * Math.Abs(expected),
                "expected " + expected + " got " + actual);
        }

        /// <summary>Create, write every trace of Written, close (one session, as a decomposition run would).</summary>
        string WriteFile(bool reopenForWrite)
        {
            // A random 6-character name lets one test write several files into the same directory.
            string path = Path.Combine(m_dir, "w" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".4dw");
            wavefile w = new wavefile();
            w.Create(path, Geometry(), Header(), HeaderEx(), Params());
            // With reopenForWrite the writes go through Open instead of following Create directly;
            // OpenGathers takes this path and the first test takes the other.
            if (reopenForWrite)
            {
                w.Close();
                w = new wavefile();
                w.Open(path, false);
            }
            foreach (KeyValuePair<Index2, StoredAtom[]> t in Written)
                w.WriteWavelet(t.Key.i, t.Key.j, Encode(t.Value));
            // Close ends the write session, and every read in the tests opens the file afresh.
            w.Close();
            return path;
        }

        CALLERELWaveletFile OpenGathers()
        {
            CALLERELWaveletFile f = new CALLERELWaveletFile();
            f.OpenGathers(WriteFile(true));
            return f;
        }

        // ---- wavefile ----

        [Fact]
        public void Wavefile_CreateWriteClose_ReadsBackTracesGeometryAndParams()
        {
            string path = WriteFile(false);
            wavefile w = new wavefile();
            w.Open(path, true);

            // Two atoms of 11 bytes give a wave length of 22.
            Assert.Equal(NumAtoms * 11, w.WaveLen());
            MPD.MPParams p = w.MpParams;
            Assert.Equal(0.25, p.m_adaptiveValue); Assert.Equal("test book", p.m_desc); Assert.Equal(4096, p.m_dictionarySize);
            Assert.Equal(0.9, p.m_energyThres); Assert.Equal(80f, p.m_hiBandLimit); Assert.Equal(4f, p.m_loBandLimit);
            Assert.Equal(NumAtoms, p.m_numAtoms); Assert.True(p.m_storePhase); Assert.Equal(MPD.Atom.AtomType.Gabor, p.m_type);

            Volume4DGeometry g = w.Vol4DGeom;
            Assert.Equal(NumM, g.NumM); Assert.Equal(WStart, g.GeoWStart); Assert.Equal(WInt, g.WInterval);
            Assert.Equal(NumK, g.VolGeom.NumK); Assert.Equal(ZInt, g.VolGeom.ZInterval); Assert.Equal(0.0, g.VolGeom.GeoZStart);
            GridGeometry grid = g.VolGeom.GridGeom;
            Assert.Equal(NumI, grid.NumI); Assert.Equal(NumJ, grid.NumJ); Assert.Equal(IStart, grid.IStart); Assert.Equal(JStart, grid.JStart);
            Assert.Equal(1000.0, grid.X); Assert.Equal(2000.0, grid.Y); Assert.Equal(25.0, grid.XInterval); Assert.Equal(12.5, grid.YInterval);
            Assert.Equal(SeismicZUnit.ZUnit.tWay, g.wUnit.Unit);

            // The buffer is sized by WaveLen, the length ReadWavelet requires.
            sbyte[] buf = new sbyte[w.WaveLen()];
            foreach (KeyValuePair<Index2, StoredAtom[]> t in Written)
            {
                w.ReadWavelet(t.Key.i, t.Key.j, buf);
                Assert.Equal(Encode(t.Value), buf);
            }
            // A trace never written comes back as zero bytes (no atoms).
            buf[0] = 5;
            // Trace (12,23) is not in Written; buf[0] was set to 5 just above, so the all-zero
            // check shows the read overwrote the whole buffer.
            w.ReadWavelet(12, 23, buf);
            Assert.All(buf, b => Assert.Equal(0, b));
            // The buffer must hold WaveLen bytes.
            Assert.Throws<ArgumentException>(() => w.ReadWavelet(10, 20, new sbyte[3]));
            w.Close();

            // One object creates and writes two files in turn.
            wavefile writer = new wavefile();
            // One writer object is reused: each Create after Close starts a new file, and only the
            // second file's content is read back.
            string[] paths = { Path.Combine(m_dir, "a.4dw"), Path.Combine(m_dir, "b.4dw") };
            foreach (string name in paths)
            {
                writer.Create(name, Geometry(), Header(), HeaderEx(), Params());
                writer.WriteWavelet(11, 22, Encode(Written[new Index2(11, 22)]));
                writer.Close();
            }
            // The reader closed above opens again, this time on the second file.
            w.Open(paths[1], true);
            w.ReadWavelet(11, 22, buf);
            Assert.Equal(Encode(Written[new Index2(11, 22)]), buf);
            w.Close();
        }

        // ---- CALLERELWaveletFile ----

        [Fact]
        public void WaveletFile_GetGather_BothFormsGiveWignerEnergy()
        {
            CALLERELWaveletFile f = OpenGathers();
            try
            {
                // Geometry, params and the common header all come from the file that OpenGathers
                // opened.
                Assert.Equal(NumM, f.Vol4DGeom.NumM);
                Assert.Equal(IStart, f.Vol4DGeom.VolGeom.GridGeom.IStart);
                Assert.Equal(JStart, f.Vol4DGeom.VolGeom.GridGeom.JStart);
                Assert.Equal(NumAtoms, f.Params.m_numAtoms);
                Assert.Equal("wavelets", f.CommonHeader.m_datasetName);

                Index2 tr = new Index2(10, 20);
                // A full gather is [k][m]: NumK samples by NumM frequencies.
                float[][] full = Alloc(NumK, NumM);
                f.GetGather(tr.i, tr.j, full);
                for (int k = 0; k < NumK; k++)
                    for (int m = 0; m < NumM; m++)
                        Near(Energy(tr, k, Omega(m)), full[k][m]);

                Index2 tr2 = new Index2(11, 22);
                float[][] win = Alloc(6, 3);
                // The windowed form takes inclusive ranges: samples 10..15 and frequencies 2..4
                // give 6 by 3, with win[k][m] at sample 10+k and frequency 2+m.
                f.GetGather(tr2.i, tr2.j, 10, 15, 2, 4, win);
                for (int k = 0; k < 6; k++)
                    for (int m = 0; m < 3; m++)
                        Near(Energy(tr2, 10 + k, Omega(2 + m)), win[k][m]);

                // Wrong sizes and ranges raise what the code raises.
                Assert.Throws<ArgumentException>(() => f.GetGather(10, 20, Alloc(NumK, NumM - 1)));
                Assert.Throws<ArgumentNullException>(() => f.GetGather(10, 20, null));
                // Samples 0..5 need 6 rows, so a buffer of 5 rows is refused.
                Assert.Throws<ArgumentException>(() => f.GetGather(10, 20, 0, 5, 0, 1, Alloc(5, 2)));
                // Sample end NumK is past the last sample; the buffer is large enough, so only the
                // range fails.
                Assert.Throws<ArgumentOutOfRangeException>(() => f.GetGather(10, 20, 0, NumK, 0, 1, Alloc(NumK + 1, 2)));
                // Likewise, frequency end NumM is past the last frequency.
                Assert.Throws<ArgumentOutOfRangeException>(() => f.GetGather(10, 20, 0, 1, 0, NumM, Alloc(2, NumM + 1)));
            }
            finally { f.Close(); }
            // After Close, a gather read raises the file-not-opened exception.
            Assert.Throws<SeismicFileNotOpenedException>(() => f.GetGather(10, 20, Alloc(NumK, NumM)));

            // The same object opens other files, each read through its own trace cache.
            f.OpenGathers(WriteFile(true));
            // The second OpenGathers follows the first without a Close; both files hold the same
            // traces, so one value checks the read.
            f.OpenGathers(WriteFile(false));
            float[][] again = Alloc(NumK, NumM);
            f.GetGather(10, 20, again);
            // Sample 5 of (10,20) at frequency index 2.
            Near(Energy(new Index2(10, 20), 5, Omega(2)), again[5][2]);
            f.Close();
        }

        [Fact]
        public void WaveletFile_SliceGathers_FixedZAndFixedFrequency_DeadTracesNaN()
        {
            CALLERELWaveletFile f = OpenGathers();
            try
            {
                // z fixed at sample 7, frequencies 1..7 by 2 (4 slices), the whole grid: the tile
                // without live traces gives NaN too.
                float[][][] zs = Alloc3(4, 3, NumJ);
                // Range4 takes i, j, k with its step, then m with its step; the output is
                // [slice][i-10][j-20], one slice for each frequency 1, 3, 5, 7.
                f.GetSliceGather(Range4(10, 12, 20, 19 + NumJ, 7, 7, 1, 1, 7, 2), zs);
                // Slice s holds frequency index 1 + 2s at sample 7.
                CheckSlices(zs, (s, tr) => Energy(tr, 7, Omega(1 + 2 * s)));

                // Frequency fixed at index 3, samples 1..23 by 2 (12 slices), past the encoded
                // wavelet length of 22 bytes.
                float[][][] fs = Alloc3(12, 3, 3);
                // Samples 1, 3, ..., 23 give 12 slices at frequency 3, with slice s at sample 1 +
                // 2s.
                f.GetSliceGather(Range4(10, 12, 20, 22, 1, NumK - 1, 2, 3, 3, 1), fs);
                CheckSlices(fs, (s, tr) => Energy(tr, 1 + 2 * s, (float)Omega(3)));

                // Two slices where the range needs 12.
                Assert.Throws<ArgumentException>(() => f.GetSliceGather(Range4(10, 12, 20, 22, 1, NumK - 1, 2, 3, 3, 1), Alloc3(2, 3, 3)));
                IndexRange three = new IndexRange(new Index(new[] { 10, 20, 0 }), new Index(new[] { 12, 22, 4 }), new Index(new[] { 1, 1, 1 }));
                // A 3-D range has no frequency axis and is refused.
                Assert.Throws<ArgumentException>(() => f.GetSliceGather(three, fs));
                // Sample NumK lies past the trace, so the range fails even with a buffer of the
                // four slices that frequencies 0..3 would fill.
                Assert.Throws<ArgumentException>(() => f.GetSliceGather(Range4(10, 12, 20, 22, NumK, NumK, 1, 0, 3, 1), Alloc3(4, 3, 3)));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void WaveletFile_SurfaceGather_FollowsShiftedSurface()
        {
            CALLERELWaveletFile f = OpenGathers();
            try
            {
                // Inlines 10..11, crosslines 20..22 of a surface over the whole grid; the surface
                // plus the shift of 2 samples gives each trace its own sample (geo z / 4 ms). The
                // surface is undefined at the written trace (11,21), which comes back NaN.
                float[][] surf = new float[NumI][];
                for (int i = 0; i < NumI; i++)
                {
                    surf[i] = new float[NumJ];
                    for (int j = 0; j < NumJ; j++)
                        surf[i][j] = (float)((1 + 4 * i + 2 * j) * ZInt);
                }
                // Row 1, column 1 is trace (11,21), which is written but gets no sample.
                surf[1][1] = float.NaN;
                // Frequencies 2, 4, 6 over 2 inlines by 3 crosslines give [s][i][j].
                float[][][] g = Alloc3(3, 2, 3);
                // The shift 2*ZInt is two samples; e.g. (11,22) has surface (1+4+4)*ZInt, sample
                // 9, and is read at sample 11.
                f.GetSurfaceGather(Range4(10, 11, 20, 22, 0, 0, 1, 2, 6, 2), surf, (float)(2 * ZInt), g);
                for (int s = 0; s < 3; s++)
                    for (int i = 0; i < 2; i++)
                        for (int j = 0; j < 3; j++)
                        {
                            Index2 tr = new Index2(10 + i, 20 + j);
                            // Unwritten traces and the NaN surface point must both come back NaN.
                            if (Written.ContainsKey(tr) && !(i == 1 && j == 1))
                                Near(Energy(tr, 3 + 4 * i + 2 * j, Omega(2 + 2 * s)), g[s][i][j]);
                            else
                                Assert.True(float.IsNaN(g[s][i][j]));
                        }
                // Two slices where frequencies 2, 4, 6 need three.
                Assert.Throws<ArgumentException>(() => f.GetSurfaceGather(Range4(10, 11, 20, 22, 0, 0, 1, 2, 6, 2), surf, 0f, Alloc3(2, 2, 3)));
            }
            finally { f.Close(); }
        }

        [Fact]
        public void WaveletFile_SectionGather_ReadsFrequenciesFromRangeStart_DeadTracesNaN()
        {
            CALLERELWaveletFile f = OpenGathers();
            try
            {
                // Inline 11, crosslines 20..22 (20 dead, 21 and 22 written), samples 2..9, frequencies
                // 3..5: sections by frequency, then by sample.
                IndexRange r = Range4(11, 11, 20, 22, 2, 9, 1, 3, 5, 1);
                // With true the output is [frequency][crossline][sample], 3 by 3 by 8; with false
                // it is [sample][crossline][frequency].
                float[][][] sec = Alloc3(3, 3, 8), zsec = Alloc3(8, 3, 3);
                f.GetSectionGather(r, true, sec);
                f.GetSectionGather(r, false, zsec);
                // Index m maps to frequency 3 + m, counted from the range start rather than from
                // 0.
                for (int m = 0; m < 3; m++)
                    for (int t = 0; t < 3; t++)
                        for (int z = 0; z < 8; z++)
                            if (t == 0)
                                Assert.True(float.IsNaN(sec[m][t][z]) && float.IsNaN(zsec[z][t][m]), "dead trace in section " + m);
                            else
                            {
                                Near(Energy(new Index2(11, 20 + t), 2 + z, Omega(3 + m)), sec[m][t][z]);
                                Near(Energy(new Index2(11, 20 + t), 2 + z, Omega(3 + m)), zsec[z][t][m]);
                            }

                // Two sections for three frequencies.
                Assert.Throws<ArgumentException>(() => f.GetSectionGather(r, true, Alloc3(2, 3, 8)));
                // One row where crosslines 20..22 need three raises ArgumentOutOfRangeException
                // instead.
                Assert.Throws<ArgumentOutOfRangeException>(() => f.GetSectionGather(r, true, Alloc3(3, 1, 8)));
            }
            finally { f.Close(); }
        }

        static IndexRange Range4(int i0, int i1, int j0, int j1, int k0, int k1, int kInc, int m0, int m1, int mInc)
        {
            // i and j always step by 1; only k and m take increments.
            return new IndexRange(new Index(new[] { i0, j0, k0, m0 }), new Index(new[] { i1, j1, k1, m1 }), new Index(new[] { 1, 1, kInc, mInc }));
        }

        /// <summary>slices[s][i-10][j-20]: the expected energy on written traces, NaN on the others.</summary>
        static void CheckSlices(float[][][] slices, Func<int, Index2, double> expected)
        {
            for (int s = 0; s < slices.Length; s++)
                for (int i = 0; i < slices[s].Length; i++)
                    for (int j = 0; j < slices[s][i].Length; j++)
                    {
                        Index2 tr = new Index2(10 + i, 20 + j);
                        if (Written.ContainsKey(tr))
                            Near(expected(s, tr), slices[s][i][j]);
                        else
                            Assert.True(float.IsNaN(slices[s][i][j]), "dead trace " + tr + " slice " + s);
                    }
        }

        static float[][] Alloc(int n0, int n1)
        {
            // Each row is allocated separately, giving the jagged float[][] shape the gather calls
            // take.
            float[][] a = new float[n0][];
            for (int i = 0; i < n0; i++) a[i] = new float[n1];
            return a;
        }

        static float[][][] Alloc3(int n0, int n1, int n2)
        {
            float[][][] a = new float[n0][][];
            for (int i = 0; i < n0; i++) a[i] = Alloc(n1, n2);
            return a;
        }
    }
}
