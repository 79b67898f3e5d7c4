/*
 * Pins down Index, IndexRange, IndexRect, BitSurface, GeoRefSurfaceView and VolumeGeometry with
 * small cases worked out by hand. Each test builds its values inline and compares counts,
 * enumeration order or computed indices with the expected numbers. Ix builds an Index from its
 * arguments, and Str prints an Index2 as "(i, j)" so enumerations compare as strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.surface;
using callerel.datatypes.surveys;

namespace callerel.tests
{
    /// <summary>
    /// Rules of the index, rectangle and grid types that the volume, gather and pick files rest on:
    /// range counts and enumeration order, dimension reordering, masks, rectangle intersection
    /// and aprons, surface views and the grid-to-world map.
    /// </summary>
    public class FoundationTests
    {
        private static Index Ix(params int[] v)
        {
            return new Index(v);
        }

        private static string Str(Index2 p)
        {
            return "(" + p.i + ", " + p.j + ")";
        }

        [Fact]
        public void RangeCountsPerDimensionAndEnumeratesRowMajorByIncrement()
        {
            // Counts per dimension are (end - start) / incr + 1: (14 - 10) / 2 + 1 = 3, (26 - 20)
            // / 3 + 1 = 3 and (9 - 5) / 1 + 1 = 5.
            IndexRange r = new IndexRange(Ix(10, 20, 5), Ix(14, 26, 9), Ix(2, 3, 1));

            Assert.Equal(new[] { 3, 3, 5 }, new[] { r[0], r[1], r[2] });
            // IterateCount covers only the first two dimensions, 3 * 3 = 9 rather than 45, and the
            // enumeration yields those nine (i, j) pairs with i outer.
            Assert.Equal(9, r.IterateCount);
            // Traces are returned in this order by GetTraces and picks by GetPicks3D.
            Assert.Equal(new[] { "(10, 20)", "(10, 23)", "(10, 26)", "(12, 20)", "(12, 23)", "(12, 26)",
                                 "(14, 20)", "(14, 23)", "(14, 26)" },
                         r.Select(Str).ToArray());
            Assert.Equal(20, r.Range(1).Min);
            Assert.Equal(26, r.Range(1).Max);

            // An end before the start is an empty dimension (GetSurfaceGather returns at once).
            IndexRange empty = new IndexRange(Ix(0, 0, 0, 7), Ix(1, 1, 0, 6), Ix(1, 1, 1, 1));
            // Dimension 3 runs from 7 down to 6, so its count is 0.
            Assert.Equal(0, empty[3]);
        }

        [Fact]
        public void FixedDimensionGivesSingleSampleSliceAndTilesEnumerateAsIndex()
        {
            // The trailing 2 names the fixed dimension; start and end are both 4 there, giving one
            // sample and 3 * 4 = 12 (i, j) positions.
            IndexRange slice = new IndexRange(Ix(0, 0, 4), Ix(2, 3, 4), Ix(1, 1, 1), 2);
            Assert.Equal(1, slice[2]);
            Assert.Equal(12, slice.IterateCount);
            // A rect built from the range takes its first two dimensions.
            Assert.Equal(new IndexRect(0, 0, 2, 3), new IndexRect(slice));

            List<string> tiles = new List<string>();
            foreach (Index t in new IndexRange(Ix(1, 1), Ix(2, 2), Ix(1, 1)))
            {
                tiles.Add(t.i + "," + t.j);
            }
            Assert.Equal(new[] { "1,1", "1,2", "2,1", "2,2" }, tiles.ToArray());
        }

        [Fact]
        public void ReorderDimensionsKeepsListedDimensionsWithTheirSteps()
        {
            // Dimension 3 runs from 4 to 10 in steps of 3, so it holds 4, 7 and 10: three samples.
            IndexRange r = new IndexRange(Ix(1, 2, 30, 4), Ix(3, 5, 30, 10), Ix(1, 1, 1, 3));

            // Keeping dimensions 0, 1 and 3 drops the single-sample dimension 2 and moves
            // dimension 3, with its step, into slot 2.
            IndexRange f = IndexRange.ReorderDimensions(r, new[] { 0, 1, 3 });
            Assert.Equal(3, f.Dims);
            Assert.Equal(new[] { 1, 2, 4 }, new[] { f.Start[0], f.Start[1], f.Start[2] });
            Assert.Equal(new[] { 3, 5, 10 }, new[] { f.End[0], f.End[1], f.End[2] });
            Assert.Equal(3, f.Incr[2]);
            Assert.Equal(3, f[2]);
            // The first two dimensions are untouched, so the (i, j) enumeration is unchanged.
            Assert.Equal(r.Select(Str), f.Select(Str));

            IndexRange z = IndexRange.ReorderDimensions(r, new[] { 0, 1, 2 });
            Assert.Equal(30, z.Start[2]);
            Assert.Equal(1, z[2]);
        }

        [Fact]
        public void MaskIsIndexedByGridPositionAndLimitsTheRange()
        {
            // The mask starts at (100, 200) and spans 2 x 3, i.e. i 100 to 101 and j 200 to 202;
            // it is indexed by grid position, not from zero.
            BitSurface mask = new BitSurface(100, 200, 2, 3);
            mask[100, 201] = true;
            mask[101, 200] = true;
            IndexRange r = new IndexRange(Ix(100, 200), Ix(101, 202), Ix(1, 1), mask);

            // Of the six positions in the range, only the two set in the mask are enumerated.
            Assert.Equal(2, r.IterateCount);
            Assert.Equal(new[] { "(100, 201)", "(101, 200)" }, r.Select(Str).ToArray());
            Assert.True(r.Mask[100, 201]);
            Assert.False(r.Mask[101, 202]);
            // i 99 lies before the mask's start, so the access throws.
            Assert.Throws<IndexOutOfRangeException>(() => r.Mask[99, 200]);
        }

        [Fact]
        public void IntersectClipsComparesByValueAndMayBeEmpty()
        {
            IndexRect a = new IndexRect(0, 0, 9, 9);
            IndexRect b = new IndexRect(5, -3, 20, 4);

            // i runs from max(0, 5) to min(9, 20) and j from max(0, -3) to min(9, 4), giving (5,
            // 0)-(9, 4), which is 5 x 5.
            IndexRect ab = IndexRect.Intersect(a, b);
            Assert.Equal(new IndexRect(5, 0, 9, 4), ab);
            Assert.Equal(5, ab.NumI);
            Assert.Equal(5, ab.NumJ);
            Assert.False(ab.IsEmpty);

            // i 10 to 12 does not meet 0 to 9; the result is an empty, non-null rect that
            // enumerates nothing.
            IndexRect none = IndexRect.Intersect(a, new IndexRect(10, 0, 12, 9));
            Assert.NotNull(none);
            Assert.True(none.IsEmpty);
            Assert.Empty(none);
        }

        [Fact]
        public void ApronRectsCoverTheRingOutsideTheRectOnce()
        {
            IndexRect survey = new IndexRect(10, 20, 12, 23);
            const int half = 2;
            Dictionary<Index2, int> hits = new Dictionary<Index2, int>();
            foreach (IndexRect apron in IndexRect.GetApronRects(survey, half))
            {
                foreach (Index2 p in apron)
                {
                    hits[p] = hits.ContainsKey(p) ? hits[p] + 1 : 1;
                }
            }

            // Extending the 3 x 4 survey rect by 2 on every side gives 7 x 8 = 56 positions,
            // leaving a ring of 56 - 12 = 44.
            IndexRect outer = new IndexRect(8, 18, 14, 25);
            int ring = outer.Count() - survey.Count();
            Assert.Equal(ring, hits.Count);
            Assert.All(hits, kv => Assert.Equal(1, kv.Value));
            Assert.All(hits.Keys, p => Assert.True(outer.Contains(p.i, p.j) && !survey.Contains(p.i, p.j)));
            // A half-width of 0 gives no apron rects.
            Assert.Empty(IndexRect.GetApronRects(survey, 0));
        }

        [Fact]
        public void SurfaceViewOffsetsFollowTheArrayShape()
        {
            GridGeometry g = new GridGeometry(4, 5, 100, 200, 0.0, 0.0, 1.0, 1.0, 0.0, 0.0, null, null);
            IndexRect req = new IndexRect(101, 202, 102, 203);

            // A 2 x 2 array matches the 2 x 2 request, so the view is the request rect and the
            // offsets are its start.
            GeoRefSurfaceView sub = new GeoRefSurfaceView(g, req, NewArray(2, 2));
            Assert.Equal(GridSurfView.View_RECT, sub.ViewType);
            Assert.Equal(new[] { 101, 202 }, new[] { sub.OffsetI, sub.OffsetJ });

            // An array the size of the whole 4 x 5 grid gives a grid view whose offsets are the
            // grid start, not the request start.
            GeoRefSurfaceView whole = new GeoRefSurfaceView(g, req, NewArray(4, 5));
            Assert.Equal(GridSurfView.View_GRID, whole.ViewType);
            Assert.Equal(new[] { 100, 200 }, new[] { whole.OffsetI, whole.OffsetJ });

            // A 3 x 2 array matches neither shape.
            GeoRefSurfaceView wrong = new GeoRefSurfaceView(g, req, NewArray(3, 2));
            Assert.Equal(GridSurfView.None, wrong.ViewType);
        }

        [Fact]
        public void SampleIndexRoundsToNearestWithoutClamping()
        {
            // 100 samples from 1000 at an interval of 4.
            VolumeGeometry v = new VolumeGeometry(new GridGeometry(1, 1, 0.0, 0.0, 1.0, 1.0, 0.0, 0.0, null, null),
                                                  100, 1000.0, 4.0, null);
            Assert.Equal(0, v.GeoToKIndex(1000.0));
            // (1009.9 - 1000) / 4 = 2.475 rounds to 2; 988 gives -12 / 4 = -3 and 1480 gives 120,
            // both returned without clamping.
            Assert.Equal(2, v.GeoToKIndex(1009.9f));
            Assert.Equal(-3, v.GeoToKIndex(988.0));
            Assert.Equal(120, v.GeoToKIndex(1480.0));
            // 120 lies outside the sample range 0 to 99, while 99 is inside.
            Assert.False(v.KGridRange().WithinInclusive(v.GeoToKIndex(1480.0)));
            Assert.True(v.KGridRange().WithinInclusive(99));
        }

        private static float[][] NewArray(int n0, int n1)
        {
            float[][] a = new float[n0][];
            for (int i = 0; i < n0; i++)
            {
                a[i] = new float[n1];
            }
            return a;
        }
    }
}
