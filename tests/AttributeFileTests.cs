/*
 * Tests the 64-bit attribute-file loader against compound files written byte by byte. SvHeader
 * builds the SVHeader stream for a chosen revision, and Write pairs it with a fixed Header stream
 * and the node values with their flags. Each test loads the result through LoadAll or LoadHeaders
 * and checks the header fields, grid and values. Every instance writes to a path unique to it, and
 * Dispose removes that path and any file whose name extends it.
 */
using System;
using System.IO;
using Xunit;

using callerel.datatypes.geometry;
using callerel.datatypes.seismic3D;

namespace callerel.tests
{
    /// <summary>
    /// 3D attribute surfaces in compound files (Header, SVHeader and Nodes streams), both
    /// SVHeader layouts.
    /// </summary>
    public class AttributeFileTests : IDisposable
    {
        private const int NumI = 3, NumJ = 2;
        private readonly string m_path = Path.Combine(Path.GetTempPath(), "attrfile_" + Guid.NewGuid().ToString("N") + ".sv3a");

        // Node n lies at i = n % NumI, j = n / NumI; nodes 1 and 4 hold no value.
        private static readonly double[] Nodes = { 1.5, 99.0, -2.25, 7.0, 99.0, 3.0 };
        /// <summary>
        /// Flagged runs in step with Nodes: an unflagged node reads back as NaN whatever is stored,
        /// so the 99.0 entries never reach the grid or the range.
        /// </summary>
        private static readonly bool[] Flagged = { true, false, true, true, false, true };

        public void Dispose()
        {
            // The suffixed paths 1 to 3 used by the rejection test share m_path as a prefix, so
            // this one pattern removes them too.
            foreach (string f in Directory.GetFiles(Path.GetDirectoryName(m_path), Path.GetFileName(m_path) + "*"))
                File.Delete(f);
        }

        /// <summary>
        /// SVHeader stream: revision -1 is the string-first layout; revisions 2 and 3 add a grid
        /// of (numI, numJ) at start (7, 9), origin (500, 600), angle 30 degrees.
        /// </summary>
        private static byte[] SvHeader(int revision, int numI = NumI, int numJ = NumJ)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            // Revision -1 writes no leading revision word; 0 and up write one as a 4-byte uint.
            if (revision >= 0)
                bw.Write((uint)revision);
            bw.Write("amp"); bw.Write("RMS amplitude"); bw.Write("20 ms");
            // Revision 2 adds a value range of -40 to 40, then the grid counts, start, origin and
            // angle.
            if (revision > 1)
            {
                bw.Write(-40.0); bw.Write(40.0);
                bw.Write(numI); bw.Write(numJ); bw.Write(7); bw.Write(9);
                bw.Write(500.0); bw.Write(600.0); bw.Write(30.0);
            }
            // Revision 3 appends the analysis type, two horizon names and times, a second range of
            // -999 to 999 and the survey name.
            if (revision > 2)
            {
                bw.Write(4); bw.Write("top"); bw.Write("base"); bw.Write(1.25f); bw.Write(1.75f);
                bw.Write(-999.0); bw.Write(999.0); bw.Write("survey 3D");
            }
            bw.Flush();
            return ms.ToArray();
        }

        private void Write(byte[] svHeader, bool[] flagged = null, string path = null)
        {
            // The last two arguments, 1 and 2, come back as IStart and JStart whenever the
            // SVHeader stream holds no grid.
            byte[] header = SeismicFileBytes.AttributeHeaderStream(100.0, 300.0, 200.0, 250.0, 15.0, NumI, NumJ, 1, 2);
            SeismicFileBytes.WriteAttributeFile(path ?? m_path, header, svHeader, Nodes, flagged ?? Flagged);
        }

        [Fact]
        public void LoadAll_Revision3_ReadsFlaggedNodesRangeHeaderAndGrid()
        {
            Write(SvHeader(3));
            var file = new CALLEREL3DAttributeFile64();
            file.LoadAll(m_path);

            AttributeHeader3D h = file.AttrHeader;
            Assert.Equal(new object[] { "amp", "RMS amplitude", "20 ms", 4, "top", "base", 1.25f, 1.75f, "survey 3D" },
                new object[] { h.Prefix, h.Name, h.Window, h.AnalysisType, h.HorizonName1, h.HorizonName2, h.Time1, h.Time2, h.SurveyName });
            // The node stream's range replaces the one the SVHeader stream stored.
            Assert.Equal(-2.25f, h.MinValue);
            Assert.Equal(7.0f, h.MaxValue);

            GridGeometry g = file.GridGeom;
            Assert.Equal(new object[] { NumI, NumJ, 7, 9, 500.0, 600.0, 30.0 },
                new object[] { g.NumI, g.NumJ, g.IStart, g.JStart, g.X, g.Y, g.Angle });

            // Values is indexed [i][j] with NumI rows of NumJ; node 5 is i 2, j 1, so it lands at
            // Values[2][1].
            Assert.Equal(NumI, file.Values.Length);
            for (int n = 0; n < Nodes.Length; n++)
            {
                float v = file.Values[n % NumI][n / NumI];
                if (Flagged[n])
                    Assert.Equal((float)Nodes[n], v);
                else
                    Assert.True(float.IsNaN(v));
            }

            // LoadHeaders reads no nodes, so Values stays null and the range is the revision-3
            // pair -999 to 999 as stored, not the -40 to 40 written before it.
            var headersOnly = new CALLEREL3DAttributeFile64();
            headersOnly.LoadHeaders(m_path);
            Assert.Null(headersOnly.Values);
            Assert.Equal(new object[] { "survey 3D", -999f, 999f, 7, 9 },
                new object[] { headersOnly.AttrHeader.SurveyName, headersOnly.AttrHeader.MinValue, headersOnly.AttrHeader.MaxValue,
                    headersOnly.GridGeom.IStart, headersOnly.GridGeom.JStart });
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(1)]
        [InlineData(2)]
        public void LoadAll_OlderLayouts_ReadTheirFieldsAndTheGridTheyCarry(int revision)
        {
            Write(SvHeader(revision));
            var file = new CALLEREL3DAttributeFile64();
            file.LoadAll(m_path);

            AttributeHeader3D h = file.AttrHeader;
            // These layouts lack the revision-3 fields, so AnalysisType is 0 and the names are
            // null.
            Assert.Equal(new object[] { "amp", "RMS amplitude", "20 ms", 0, null, null },
                new object[] { h.Prefix, h.Name, h.Window, h.AnalysisType, h.HorizonName1, h.SurveyName });
            Assert.Equal(-2.25f, h.MinValue);
            Assert.Equal(7.0f, h.MaxValue);
            GridGeometry g = file.GridGeom;
            // Without a grid in the SVHeader stream the Header stream's grid stands.
            int[] expected = revision == 2 ? new[] { NumI, NumJ, 7, 9 } : new[] { NumI, NumJ, 1, 2 };
            Assert.Equal(expected, new[] { g.NumI, g.NumJ, g.IStart, g.JStart });
            // Node 5 holds 3.0 under every layout.
            Assert.Equal(3.0f, file.Values[2][1]);
        }

        [Fact]
        public void LoadAll_WithoutFlaggedNodes_GivesNaNRange()
        {
            // An all-false flag array marks every node empty.
            Write(SvHeader(3), flagged: new bool[Nodes.Length]);
            var file = new CALLEREL3DAttributeFile64();
            file.LoadAll(m_path);
            // With no flagged value to take a minimum or maximum from, both ends of the range are
            // NaN.
            Assert.True(float.IsNaN(file.AttrHeader.MinValue));
            Assert.True(float.IsNaN(file.AttrHeader.MaxValue));
            Assert.All(file.Values, row => Assert.All(row, v => Assert.True(float.IsNaN(v))));
        }

        [Fact]
        public void LoadAll_RejectsNodeCountsOffTheGridAndMissingStreams()
        {
            // The grid of the revision-2 header has one node more than the stream holds. The
            // failed load closes its storage, so the file can be written again and loaded.
            Write(SvHeader(2, NumI + 1, NumJ), path: m_path + "1");
            // A 4 x 2 grid needs eight nodes against the six written, and LoadAll throws
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => new CALLEREL3DAttributeFile64().LoadAll(m_path + "1"));
            Write(SvHeader(2), path: m_path + "1");
            CALLEREL3DAttributeFile64 fixedFile = new CALLEREL3DAttributeFile64();
            fixedFile.LoadAll(m_path + "1");
            Assert.Equal(3.0f, fixedFile.Values[2][1]);

            // With null in place of the SVHeader bytes, LoadAll fails with IOException.
            Write(null, path: m_path + "2");
            Assert.Throws<IOException>(() => new CALLEREL3DAttributeFile64().LoadAll(m_path + "2"));

            // A plain text file is not a compound file, so even LoadHeaders fails with
            // IOException.
            File.WriteAllText(m_path + "3", "not a compound file");
            Assert.Throws<IOException>(() => new CALLEREL3DAttributeFile64().LoadHeaders(m_path + "3"));
        }
    }
}
