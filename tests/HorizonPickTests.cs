/*
 * Exercises CALLEREL3DHorizonPickFile and IxvaViaHorizonPicksMgr on compound pick files that
 * PickFileBytes builds from Value and Auto over a 20 x 27 grid. The pick-file tests open a file
 * read-only or writable, with ShiftValue set before Open. They check reads against Value plus the
 * shift and raw stored words against the value less the shift. They also check the PropertyChanged
 * event each write or erase raises, and that changes survive reopening. The manager test puts
 * several pick files, named from survey and horizon IDs, in one folder and reads them per horizon,
 * over a range and over point lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xunit;

using callerel.datatypes.exceptions;
using callerel.datatypes.geometry;
using callerel.datatypes.horizons;
using callerel.datatypes.surface;
using callerel.datatypes.surveys;

namespace callerel.tests
{
    public class HorizonPickTests : IDisposable
    {
        // 20 x 27 picks from (100, 200) in tiles of 8 (I) x 10 (J): 3 x 3 tiles, the last ones partial.
        private readonly PickFileBytes m_grid = new PickFileBytes(100, 200, 20, 27, 8, 10);
        private readonly string m_dir;

        public HorizonPickTests()
        {
            m_dir = Path.Combine(Path.GetTempPath(), "picks_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // A folder still in use is left behind rather than failing the test.
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        private static float Value(int i, int j)
        {
            // Positions where i + j is a multiple of 7 are holes (NaN); elsewhere the value rises
            // 1.5 per inline and falls 0.25 per crossline from (100, 200), e.g. (105, 211): 316 %
            // 7 = 1, so 7.5 - 2.75 = 4.75, while (105, 210) is a hole.
            return (i + j) % 7 == 0 ? float.NaN : (i - 100) * 1.5f - (j - 200) * 0.25f;
        }

        private static bool Auto(int i, int j)
        {
            // A pick is auto where it has a value and i * j is a multiple of 3; holes are never
            // auto.
            return !float.IsNaN(Value(i, j)) && (i * j) % 3 == 0;
        }

        private string WriteFile(string name, Func<int, int, float> value)
        {
            string path = Path.Combine(m_dir, name);
            PickFileBytes.WriteCompoundFile(path, "TIME", m_grid.Build(value, Auto));
            return path;
        }

        private IEnumerable<Index2> All()
        {
            // The full extent, 100 to 119 by 200 to 226, covers every pick in the file.
            return new IndexRect(100, 200, 119, 226);
        }

        [Fact]
        public void ReadOnlyFile_EveryReadPathGivesTheStoredPicksPlusShift()
        {
            string path = WriteFile("read.sv3", Value);
            using (CALLEREL3DHorizonPickFile pf = new CALLEREL3DHorizonPickFile(path, PickSurfaceType.Time))
            {
                // The shift is set before Open and is added to every value read.
                pf.ShiftValue = 10f;
                pf.Open(true);
                Assert.True(pf.IsOpen && pf.IsReadOnly);
                foreach (Index2 p in All())
                {
                    bool auto;
                    // Holes read NaN, NaN + 10 stays NaN, and Assert.Equal counts NaN equal to
                    // NaN, so holes pass this check too.
                    Assert.Equal(Value(p.i, p.j) + 10f, pf.GetPick(p.i, p.j, out auto));
                    Assert.Equal(Auto(p.i, p.j), auto);
                }

                List<Index2> pts = new List<Index2> { new Index2(119, 226), new Index2(100, 200), new Index2(108, 213) };
                float[] list = new float[3];
                BitArray listAuto = new BitArray(3);
                // Point-list reads fill list and listAuto in the order of pts, not sorted.
                pf.GetPicks(pts, list, listAuto);
                for (int n = 0; n < pts.Count; n++)
                {
                    Assert.Equal(Value(pts[n].i, pts[n].j) + 10f, list[n]);
                    Assert.Equal(Auto(pts[n].i, pts[n].j), listAuto[n]);
                }

                // A rectangle across all nine tiles, read against GetPick.
                IndexRect rect = new IndexRect(103, 205, 117, 224);
                // The rect crosses the tile bounds at i 108 and 116 and at j 210 and 220; results
                // are stored from index 0, so the array and the mask are offset by the rect start
                // (103, 205).
                float[][] picks = NewArray(rect.NumI, rect.NumJ, 0f);
                BitSurface autoMask = new BitSurface(0, 0, rect.NumI, rect.NumJ);
                pf.GetPicks(new IndexRange(rect), picks, autoMask);
                foreach (Index2 p in rect)
                {
                    bool auto;
                    Assert.Equal(pf.GetPick(p.i, p.j, out auto), picks[p.i - 103][p.j - 205]);
                    Assert.Equal(auto, autoMask[p.i - 103, p.j - 205]);
                }

                // Every write or erase on a read-only file throws IOException.
                Assert.Throws<IOException>(() => pf.SetPick(100, 200, 1f, false));
                Assert.Throws<IOException>(() => pf.SetPicks(pts, list, null));
                Assert.Throws<IOException>(() => pf.SetPicks(new IndexRange(rect), picks, null));
                Assert.Throws<IOException>(() => pf.ErasePicks(new IndexRange(rect), false));
            }

            CALLEREL3DHorizonPickFile closed = new CALLEREL3DHorizonPickFile(path, PickSurfaceType.Time);
            bool a;
            // A file that was never opened refuses reads and writes alike with IOException.
            Assert.Throws<IOException>(() => closed.GetPick(100, 200, out a));
            Assert.Throws<IOException>(() => closed.GetPicks(new IndexRange(new IndexRect(100, 200, 101, 201)), NewArray(2, 2, 0f), null));
            Assert.Throws<IOException>(() => closed.SetPick(100, 200, 1f, false));
            // The file holds no DEPTH stream.
            Assert.Throws<StructuredStorageException>(() => new CALLEREL3DHorizonPickFile(path, PickSurfaceType.Depth).Open(true));
        }

        [Fact]
        public void WritableFile_StoresWordsWithoutShiftAndReportsEachChange()
        {
            // Every pick starts as a hole.
            string path = WriteFile("write.sv3", (i, j) => float.NaN);
            List<PropertyChangedEventArgs> events = new List<PropertyChangedEventArgs>();
            IndexRect rect = new IndexRect(104, 207, 113, 221);
            float[][] picks = NewArray(rect.NumI, rect.NumJ, 0f);
            BitSurface autoMask = new BitSurface(0, 0, rect.NumI, rect.NumJ);
            foreach (Index2 p in rect)
            {
                picks[p.i - 104][p.j - 207] = p.i * 0.5f - p.j * 0.125f;
                autoMask[p.i - 104, p.j - 207] = (p.i + p.j) % 2 == 0;
            }
            List<Index2> pts = new List<Index2> { new Index2(100, 200), new Index2(119, 226), new Index2(116, 203) };
            using (CALLEREL3DHorizonPickFile pf = new CALLEREL3DHorizonPickFile(path, PickSurfaceType.Time))
            {
                pf.ShiftValue = 5f;
                pf.Open(false);
                // The handler is attached after Open, so only the three Set calls below are
                // counted.
                pf.PropertyChanged += (s, e) => events.Add(e);
                // With shift 5, the 12.5 is stored as 7.5, as the raw-word check below confirms.
                pf.SetPick(101, 203, 12.5f, true);
                // List values and auto flags pair with pts by position: (119, 226) gets -2.25,
                // auto, stored as -7.25.
                pf.SetPicks(pts, new List<float> { 1f, -2.25f, 30f }, new BitArray(new bool[] { false, true, false }));
                pf.SetPicks(new IndexRange(rect), picks, autoMask);
            }

            // Raw words: the shift is removed, the auto-pick bit kept, the rest left unset.
            Assert.Equal(PickFileBytes.Encode(7.5f, true), m_grid.ReadWord(path, "TIME", 101, 203));
            Assert.Equal(PickFileBytes.Encode(-7.25f, true), m_grid.ReadWord(path, "TIME", 119, 226));
            foreach (Index2 p in rect)
            {
                Assert.Equal(PickFileBytes.Encode(picks[p.i - 104][p.j - 207] - 5f, autoMask[p.i - 104, p.j - 207]), m_grid.ReadWord(path, "TIME", p.i, p.j));
            }
            // (103, 207), (114, 221) and (110, 222) lie just outside the written rect and were
            // never set, so their words stay 0.
            Assert.Equal(0u, m_grid.ReadWord(path, "TIME", 103, 207));
            Assert.Equal(0u, m_grid.ReadWord(path, "TIME", 114, 221));
            Assert.Equal(0u, m_grid.ReadWord(path, "TIME", 110, 222));

            using (CALLEREL3DHorizonPickFile pf = new CALLEREL3DHorizonPickFile(path, PickSurfaceType.Time))
            {
                pf.ShiftValue = 5f;
                pf.Open(true);
                bool auto;
                // Reopened read-only with the same shift, 7.5 + 5 gives 12.5 back.
                Assert.Equal(12.5f, pf.GetPick(101, 203, out auto));
                Assert.True(auto);
                Assert.Equal(30f, pf.GetPick(116, 203, out auto));
                Assert.False(auto);
                // picks[3][4] is position (107, 211).
                Assert.Equal(picks[3][4], pf.GetPick(107, 211, out auto));
            }

            Assert.Equal(3, events.Count);
            Assert.All(events, e => Assert.Equal("SetPicks", e.PropertyName));
            Horizon3DPickChangedEventArgs one = (Horizon3DPickChangedEventArgs)events[0];
            // A single-point write reports a range of that one point and a value range of its
            // value alone.
            Assert.Equal(new[] { 101, 203, 101, 203 }, new[] { one.Range.Start.i, one.Range.Start.j, one.Range.End.i, one.Range.End.j });
            Assert.Equal(12.5f, one.ValueRange.Min);
            Assert.Equal(12.5f, one.ValueRange.Max);
            Horizon3DPickChangedEventArgs list = (Horizon3DPickChangedEventArgs)events[1];
            // A point-list write reports no range, only the range of the values passed in, -2.25
            // to 30, before the shift is removed.
            Assert.Null(list.Range);
            Assert.Equal(-2.25f, list.ValueRange.Min);
            Assert.Equal(30f, list.ValueRange.Max);
            Horizon3DPickChangedEventArgs block = (Horizon3DPickChangedEventArgs)events[2];
            Assert.Equal(new IndexRect(block.Range), rect);
            // Values rise with i and fall with j, so the minimum is at (104, 221): 52 - 27.625 =
            // 24.375, and the maximum at (113, 207): 56.5 - 25.875 = 30.625.
            Assert.Equal(picks[0][14], block.ValueRange.Min);
            Assert.Equal(picks[9][0], block.ValueRange.Max);
        }

        [Fact]
        public void MasksAndAutoPickErase_TouchOnlyTheChosenPicks()
        {
            string path = WriteFile("mask.sv3", Value);
            List<string> names = new List<string>();
            // The mask covers 102 to 111 by 204 to 215 and is set where i + 2j is a multiple of 3.
            BitSurface mask = new BitSurface(102, 204, 10, 12);
            foreach (Index2 p in new IndexRect(102, 204, 111, 215))
                mask[p.i, p.j] = (p.i + 2 * p.j) % 3 == 0;
            IndexRange masked = new IndexRange(new Index(new[] { 102, 204 }), new Index(new[] { 111, 215 }), new Index(new[] { 1, 1 }), mask);
            using (CALLEREL3DHorizonPickFile pf = new CALLEREL3DHorizonPickFile(path, PickSurfaceType.Time))
            {
                pf.Open(false);
                pf.PropertyChanged += (s, e) => names.Add(e.PropertyName);

                // The -999 fill shows which positions the masked read left untouched.
                float[][] read = NewArray(10, 12, -999f);
                pf.GetPicks(masked, read, null);
                // Only masked positions take 42; the rest keep their stored values.
                pf.SetPicks(masked, NewArray(10, 12, 42f), null);
                foreach (Index2 p in new IndexRect(102, 204, 111, 215))
                {
                    bool auto;
                    bool on = mask[p.i, p.j];
                    Assert.Equal(on ? Value(p.i, p.j) : -999f, read[p.i - 102][p.j - 204]);
                    Assert.Equal(on ? 42f : Value(p.i, p.j), pf.GetPick(p.i, p.j, out auto));
                }

                // Clears every masked position to a hole, manual or auto.
                pf.ErasePicks(masked, false);
                // Only auto-picked values go; manual picks stay.
                pf.ErasePicks(new IndexRange(new IndexRect(112, 200, 119, 226)), true);
            }

            // Erased picks stay erased after the file is reopened.
            using (CALLEREL3DHorizonPickFile pf = new CALLEREL3DHorizonPickFile(path, PickSurfaceType.Time))
            {
                pf.Open(true);
                foreach (Index2 p in new IndexRect(102, 204, 111, 215))
                {
                    bool auto;
                    // Masked positions were set to 42 and then erased, so they read as holes; the
                    // rest keep their original values.
                    Assert.Equal(mask[p.i, p.j] ? float.NaN : Value(p.i, p.j), pf.GetPick(p.i, p.j, out auto));
                }
                foreach (Index2 p in new IndexRect(112, 200, 119, 226))
                {
                    bool auto;
                    Assert.Equal(Auto(p.i, p.j) ? float.NaN : Value(p.i, p.j), pf.GetPick(p.i, p.j, out auto));
                    // After the auto-pick erase, no position in the rect is still flagged auto.
                    Assert.False(auto);
                }
            }
            // GetPicks raises no event, while each write or erase raises one named for its kind.
            Assert.Equal(new[] { "SetPicks", "ErasePicks", "EraseAutoPicks" }, names);
        }

        // ---- IxvaViaHorizonPicksMgr ----

        private static Horizon Hrz(int id)
        {
            Horizon h = new Horizon();
            h.ID = id;
            return h;
        }

        [Fact]
        public void PicksMgr_FindsAndReadsThePickFilesOfASurvey()
        {
            SeismicSurvey3D survey = new SeismicSurvey3D();
            // Files of this survey carry 001A2 after the H, followed by the horizon ID in four
            // digits, e.g. H001A20012 for horizon 12.
            survey.ID = 0x1A2;
            Horizon h7 = Hrz(7), h12 = Hrz(12), h30 = Hrz(30), h45 = Hrz(45);
            WriteFile("H001A20007.sv3", Value);
            WriteFile("H001A20012.sv3", (i, j) => Value(i, j) * 2f);
            // Horizon 7 of another survey: EnumPickFiles(h7) finds it, but the lookups for this
            // survey do not.
            WriteFile("H000030007.sv3", Value);
            // This file has a matching name but is not a compound file.
            File.WriteAllText(Path.Combine(m_dir, "H001A20045.sv3"), "not a compound file");
            IHorizonPicksMgr mgr = new IxvaViaHorizonPicksMgr(m_dir);

            IHorizonPicks3D single = mgr.GetPicks3D(survey, h12, PickSurfaceType.Time);
            single.Open(true);
            bool isNull;
            // Through this interface the out flag is true for a hole: (105, 211) reads 4.75 * 2 =
            // 9.5 with false, and (105, 210) reads NaN with true.
            Assert.Equal(Value(105, 211) * 2f, single.GetPick(105, 211, out isNull));
            Assert.False(isNull);
            Assert.True(float.IsNaN(single.GetPick(105, 210, out isNull)));
            Assert.True(isNull);
            single.Close();
            // No H001A20030 file exists, so the lookup returns null rather than throwing.
            Assert.Null(mgr.GetPicks3D(survey, h30, PickSurfaceType.Time));

            // Over a range: one row per horizon in the range's order (i outer, j fastest); a
            // missing file leaves its row.
            IndexRange range = new IndexRange(new IndexRect(101, 202, 103, 206));
            // One row per horizon with 3 x 5 = 15 positions each, filled with -1 to show rows left
            // untouched.
            float[][] rows = NewArray(3, 15, -1f);
            mgr.GetPicks3D(survey, new List<IHorizon> { h7, h30, h12 }, range, rows, PickSurfaceType.Time);
            for (int n = 0; n < 15; n++)
            {
                // Position n maps back as i = 101 + n / 5 and j = 202 + n % 5, with j running
                // fastest.
                int i = 101 + n / 5, j = 202 + n % 5;
                Assert.Equal(Value(i, j), rows[0][n]);
                Assert.Equal(-1f, rows[1][n]);
                Assert.Equal(Value(i, j) * 2f, rows[2][n]);
            }

            // Over point lists: a missing file leaves its row, an unopenable one gives NaN and one exception at the end.
            int[] il = { 100, 110, 119 }, xl = { 201, 215, 226 };
            float[][] pts = NewArray(4, 3, -1f);
            // h45's file cannot be opened, so its row turns NaN; h12's row after it is still read,
            // and the exception surfaces only when the call returns.
            Assert.Throws<StructuredStorageException>(() =>
                mgr.GetPicks3D(survey, new List<IHorizon> { h7, h30, h45, h12 }, il, xl, pts, PickSurfaceType.Time));
            for (int n = 0; n < 3; n++)
            {
                Assert.Equal(Value(il[n], xl[n]), pts[0][n]);
                Assert.Equal(-1f, pts[1][n]);
                Assert.True(float.IsNaN(pts[2][n]));
                Assert.Equal(Value(il[n], xl[n]) * 2f, pts[3][n]);
            }

            IxvaViaHorizonPicksMgr ixva = (IxvaViaHorizonPicksMgr)mgr;
            // Enumerating by horizon finds horizon 7's files across surveys; enumerating by survey
            // finds all three files of 0x1A2, the unreadable one included.
            Assert.Equal(new[] { "H000030007.sv3", "H001A20007.sv3" }, Names(ixva.EnumPickFiles(h7)));
            Assert.Equal(new[] { "H001A20007.sv3", "H001A20012.sv3", "H001A20045.sv3" }, Names(ixva.EnumPickFiles(survey)));
            Assert.Equal("sv3", IxvaViaHorizonPicksMgr.GetExtension(survey));
            // 3D surveys and mapping grids share sv3, 2D surveys use sv2, and null gives an empty
            // string.
            Assert.Equal("sv3", IxvaViaHorizonPicksMgr.GetExtension(new MappingGrid()));
            Assert.Equal("sv2", IxvaViaHorizonPicksMgr.GetExtension(new SeismicSurvey2D()));
            Assert.Equal("", IxvaViaHorizonPicksMgr.GetExtension(null));
        }

        private static string[] Names(IList<string> paths)
        {
            List<string> names = new List<string>();
            foreach (string p in paths)
                names.Add(Path.GetFileName(p));
            // Sorted ordinally so the comparison does not depend on the order the directory lists
            // its files.
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        private static float[][] NewArray(int n0, int n1, float fill)
        {
            float[][] a = new float[n0][];
            for (int i = 0; i < n0; i++)
            {
                a[i] = new float[n1];
                for (int j = 0; j < n1; j++)
                    a[i][j] = fill;
            }
            return a;
        }
    }
}
