/*
 * Checks CALLERELContourFile against contour files built byte by byte here. Build writes a
 * version, the identifiers, a class-tagged property block, the source file name, the grid
 * geometry, the points with per-line counts and the contour values, using the test's own string
 * and count encoders. AssertContents checks every parsed field. The round-trip tests also require
 * WriteFile to give back the same bytes. Each instance works in its own temporary folder, removed
 * on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

using callerel.datatypes.geometry;
using callerel.gpbase.contouring;
using callerel.gpbase.gridding;

namespace callerel.tests
{
    public class ContourTests : IDisposable
    {
        private readonly string m_dir;

        public ContourTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "contours_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // A folder still in use is left behind rather than failing the test.
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The three identifiers cover each string form: a short ASCII one, a 300-character one
        /// that needs the long length escape, and a non-ASCII one written as UTF-16.
        /// </summary>
        private static readonly string[] s_ids = { "Top Shale", new string('x', 300), "\u00DCn\u00EFc\u00F8d\u00E9 \u03A9" };
        /// <summary>
        /// Each line is flat x, y pairs; the empty middle line becomes a line with zero points, so
        /// the file holds 3 + 0 + 2 = 5 points.
        /// </summary>
        private static readonly double[][] s_lines = { new[] { 1.5, 2.5, 3.5, 4.5, 5.5, 6.5 }, new double[0], new[] { -7.25, 8.75, 9.0, -10.0 } };

        // ---- an MFC archive writer of the test's own: CString = [FF FE FF] + length + chars, count = UInt16 [+ UInt32] ----
        private static void CString(BinaryWriter w, string s)
        {
            // A string is ASCII here when its UTF-8 byte count equals its character count, so
            // every char encodes to one byte.
            bool ascii = Encoding.UTF8.GetByteCount(s) == s.Length;
            if (!ascii) { w.Write((byte)0xFF); w.Write((ushort)0xFFFE); }
            // Lengths under 0xFF fit one byte; 300 is written as 0xFF and then 300 as a 16-bit
            // word.
            if (s.Length < 0xFF) w.Write((byte)s.Length);
            else { w.Write((byte)0xFF); w.Write((ushort)s.Length); }
            w.Write(ascii ? Encoding.ASCII.GetBytes(s) : Encoding.Unicode.GetBytes(s));
        }

        private static void Count(BinaryWriter w, int n)
        {
            // 70000 is not under 0xFFFF, so it becomes 0xFFFF followed by 70000 as a 32-bit word,
            // while 3 is just the 16-bit 3.
            if (n < 0xFFFF) w.Write((ushort)n);
            else { w.Write((ushort)0xFFFF); w.Write((uint)n); }
        }

        /// <summary>A contour file as the C++ side writes it; lineCounts null means the true point counts.</summary>
        private static byte[] Build(double[] values, int[] lineCounts)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Version 7 fills the first four bytes, and AssertContents expects it back from
            // Version.
            w.Write(7);
            Count(w, s_ids.Length);
            foreach (string s in s_ids) CString(w, s);
            w.Write((int)FileVersion.eVersion_2_13);
            w.Write(new byte[] { 0xFF, 0xFF, 2, 0, 20, 0 });
            w.Write(Encoding.ASCII.GetBytes("CSVContourProperties"));
            // The property values follow the member order of ContourProperties, each in its own
            // type's width.
            w.Write(2); w.Write(true); w.Write(12.5); w.Write(-100.25); w.Write(880.0);
            w.Write(5); w.Write(0xFF0000u); w.Write(3); w.Write(0x00FF00u); w.Write(1);
            w.Write(true); w.Write(1500.5); w.Write(0.35); w.Write(0x123456u);
            w.Write(false); w.Write(750.25); w.Write(0.2); w.Write(0xABCDEFu);
            CString(w, "grids\\top.grd");
            // X, Y, NumI, NumJ, IStart, JStart, XInterval, YInterval, Angle
            w.Write(1000.5); w.Write(2000.25); w.Write(11); w.Write(23); w.Write(5); w.Write(7); w.Write(12.5); w.Write(25.0); w.Write(30.0);
            // Points are counted as pairs over all lines and written as one flat run of doubles,
            // not line by line.
            int numPts = 0;
            foreach (double[] l in s_lines) numPts += l.Length / 2;
            Count(w, numPts);
            foreach (double[] l in s_lines) foreach (double d in l) w.Write(d);
            Count(w, s_lines.Length);
            // Per-line point counts are 4-byte ints; a non-null lineCounts replaces them, so a
            // test can make them disagree with the points.
            for (int i = 0; i < s_lines.Length; i++) w.Write(lineCounts != null ? lineCounts[i] : s_lines[i].Length / 2);
            Count(w, values.Length);
            foreach (double d in values) w.Write(d);
            w.Flush();
            return ms.ToArray();
        }

        private string Save(string name, byte[] bytes)
        {
            string path = Path.Combine(m_dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static void AssertContents(CALLERELContourFile cf, double[] values)
        {
            Assert.Equal(7, cf.Version);
            Assert.Equal(s_ids, cf.Identifiers);
            ContourProperties p = cf.ContourProps;
            Assert.Equal((GriddingMethod)2, p.GriddingAlgorithm);
            Assert.Equal(new object[] { true, 12.5, -100.25, 880.0, 5, 0xFF0000u, 3, 0x00FF00u, 1 },
                new object[] { p.AutoContourIntervals, p.IntervalContour, p.MinContour, p.MaxContour, p.MajorLineEveryNth, p.MajorLineColor, p.MajorLineWeight, p.MinorLineColor, p.MinorLineWeight });
            Assert.Equal(new object[] { true, 1500.5, 0.35, 0x123456u, false, 750.25, 0.2, 0xABCDEFu, "grids\\top.grd" },
                new object[] { p.MajorAnnotateShow, p.MajorSpacing, p.MajorAnnotateFontHeightCm, p.MajorAnnotateFontColor, p.MinorAnnotateShow, p.MinorSpacing, p.MinorAnnotateFontHeightCm, p.MinorAnnotateFontColor, p.m_fileName });
            Assert.Equal(s_lines.Length, cf.ContourLines.Count);
            for (int l = 0; l < s_lines.Length; l++)
            {
                // Point k of a line is built from doubles 2k and 2k + 1 of its flat array.
                Assert.Equal(s_lines[l].Length / 2, cf.ContourLines[l].Length);
                for (int k = 0; k < cf.ContourLines[l].Length; k++)
                {
                    Assert.Equal(s_lines[l][2 * k], cf.ContourLines[l][k].X);
                    Assert.Equal(s_lines[l][2 * k + 1], cf.ContourLines[l][k].Y);
                }
            }
            Assert.Equal(values, cf.ContourValues);
            Assert.True(cf.AreAnySet);
            Assert.NotNull(cf.GridProps);
        }

        [Fact]
        public void ReadThenWrite_GivesBackTheSameFile()
        {
            double[] values = { 10.0, 20.5, -30.25 };
            // A null lineCounts gives the true counts 3, 0 and 2.
            byte[] original = Build(values, null);
            CALLERELContourFile cf = new CALLERELContourFile();
            cf.ReadFile(Save("in.ctr", original));
            AssertContents(cf, values);

            string outPath = Path.Combine(m_dir, "out.ctr");
            cf.WriteFile(outPath);
            // Byte equality means the writer reproduces the version, every string form and every
            // count escape exactly as they were read.
            Assert.Equal(original, File.ReadAllBytes(outPath));

            CALLERELContourFile again = new CALLERELContourFile();
            again.ReadFile(outPath);
            AssertContents(again, values);
        }

        [Fact]
        public void NewObject_GivenItsGridGeometry_WritesTheContents()
        {
            double[] values = { 10.0, 20.5, -30.25 };
            byte[] original = Build(values, null);
            CALLERELContourFile read = new CALLERELContourFile();
            read.ReadFile(Save("in.ctr", original));

            // Built in memory: every part is set, the grid geometry as Build writes it.
            CALLERELContourFile made = new CALLERELContourFile();
            made.Identifiers = read.Identifiers;
            made.ContourProps = read.ContourProps;
            made.ContourLines = read.ContourLines;
            made.ContourValues = read.ContourValues;
            // GridGeometry takes NumI, NumJ, IStart, JStart, X, Y, XInterval, YInterval and Angle,
            // while Build writes X and Y first, so these are Build's numbers in the constructor's
            // order.
            made.GridGeom = new GridGeometry(11, 23, 5, 7, 1000.5, 2000.25, 12.5, 25.0, 30.0, 0.0, null, null);
            string outPath = Path.Combine(m_dir, "made.ctr");
            made.WriteFile(outPath);
            // Only the version differs: 0 for an object that was never read.
            Assert.Equal(original.Skip(4), File.ReadAllBytes(outPath).Skip(4));
        }

        [Fact]
        public void LargeCountsRoundTrip_AndCorruptLineCountsThrow()
        {
            // 70000 values need the 0xFFFF escape and a 32-bit count.
            double[] values = new double[70000];
            for (int i = 0; i < values.Length; i++) values[i] = i * 0.5;
            byte[] original = Build(values, null);
            CALLERELContourFile cf = new CALLERELContourFile();
            cf.ReadFile(Save("big.ctr", original));
            AssertContents(cf, values);
            string outPath = Path.Combine(m_dir, "big_out.ctr");
            cf.WriteFile(outPath);
            Assert.Equal(original, File.ReadAllBytes(outPath));

            double[] few = { 1.0 };
            // Counts 3, -1 and 2 include a negative count, and the read throws
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new CALLERELContourFile().ReadFile(Save("neg.ctr", Build(few, new[] { 3, -1, 2 }))));
            // Counts 3, 1 and 2 ask for 6 points where 5 exist, which also throws
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new CALLERELContourFile().ReadFile(Save("over.ctr", Build(few, new[] { 3, 1, 2 }))));
        }
    }
}
