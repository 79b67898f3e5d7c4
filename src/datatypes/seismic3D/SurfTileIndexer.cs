/*
 * Groups the samples of a rectangular tile of a surface by the volume K index they fall on, so
 * each depth slice of the tile can be handled at once. DoIndexRange walks the tile row by row and
 * turns each non-NaN surface value plus the static shift into a K index. Runs of consecutive
 * samples with the same index are recorded as offset and length pairs in row-major tile positions,
 * gathered per K index. The buckets are returned sorted by ascending K index.
 */
using System;
using System.Collections.Generic;
using callerel.datatypes.seismic3D;
using callerel.datatypes.geometry;
using callerel.datatypes.surface;




namespace callerel.datatypes.seismic3D
{
    // SurfTileIndexer - class to encapsulate index computations for a Surface Tile for use in SurfaceTileRecoder

    internal class SurfTileIndexer
    {
        private readonly float[][] m_surface;
        private readonly IGGXSeismic3D m_seis3D;

        /// <summary>
        /// Subtracted from volume indices to address m_surface, whose indices start at these
        /// offsets.
        /// </summary>
        private readonly int m_iSurfOffset;
        private readonly int m_xSurfOffset;

        /// <summary>
        /// Added to every surface value before the value is turned into a K index.
        /// </summary>
        private readonly float m_staticShift;

        public SurfTileIndexer(IGGXSeismic3D seis3D, float[][] surf, float staticShift, int iSurfOffset, int xSurfOffset)
        {
            m_seis3D = seis3D;
            m_surface = surf;
            m_iSurfOffset = iSurfOffset;
            m_xSurfOffset = xSurfOffset;
            m_staticShift = staticShift;
        }


        public struct TileOffset
        {
            /// <summary>
            /// Tile position counted row by row from 0, and the number of consecutive samples in
            /// the run. As ushort values they allow at most 65,536 distinct offsets.
            /// </summary>
            public ushort Offset;
            public ushort Length;

            public TileOffset(ushort offset, ushort len)
            {
                Offset = offset;
                Length = len;
            }
        }


        public class TileZItems : IComparable<TileZItems>
        {
            private int m_zIndex;
            public int ZIndex
            {
                get { return m_zIndex; }
                set { m_zIndex = value; }
            }

            /// <summary>
            /// Runs of samples at this K index, in the order they were met.
            /// </summary>
            public List<TileOffset> m_zItems = new List<TileOffset>();  // tile offset and run length of each item

            public TileZItems(int zdex)
            {
                m_zIndex = zdex;
            }

            #region IComparable<TileZItems> members
            /// <summary>
            /// Compares by K index alone.
            /// </summary>
            public int CompareTo(TileZItems other)
            {
                if (this.m_zIndex < other.m_zIndex)
                {
                    return -1;
                }
                else if (this.m_zIndex > other.m_zIndex)
                {
                    return 1;
                }
                else
                    return 0;
            }
            #endregion
        }

        public class OrderedTile
        {
            private int m_rowLen;
            /// <summary>
            /// Number of columns, so offset = (row - i0) × RowLen + (column - x0).
            /// </summary>
            public int RowLen
            {
                get { return m_rowLen; }
                set { m_rowLen = value; }
            }

            public List<TileZItems> m_zBuckets;
        }

        /// <summary>
        /// The bounds are inclusive volume indices. Example: one row of four samples at K indices
        /// 5, 5, 7, 5 gives bucket 5 with runs (0,2) and (3,1), and bucket 7 with (2,1).
        /// </summary>
        public OrderedTile DoIndexRange(int i0, int i1, int x0, int x1)
        {
            OrderedTile tile = new OrderedTile();
            VolumeGeometry seisVolGeom = m_seis3D.VolumeGeom;
            tile.RowLen = (x1 - x0) + 1;

            int zIndex;
            // Sentinel meaning no run is open; a NaN sample resets the value to this.
            int last_zIndex = -Int32.MaxValue;
            float zval;
            Dictionary<int, TileZItems> zBuckets = new Dictionary<int, TileZItems>();
            ushort offset = 0;

            TileZItems tileZItem = null;
            for (int rowidx = i0; rowidx <= i1; rowidx++)
            {
                for (int colidx = x0; colidx <= x1; colidx++)
                {
                    // subtract off input offset since the surface indexes are geometry dependent
                    zval = m_surface[rowidx - m_iSurfOffset][colidx - m_xSurfOffset] + m_staticShift;
                    if (float.IsNaN(zval) == false)
                    {
                        zIndex = seisVolGeom.GeoToKIndex(zval);
                        // tileZItem still points at the bucket extended last, so its final run
                        // grows. Runs are not closed at row ends, so one can continue from the end
                        // of a row into the next, which matches the flat offsets.
                        if (last_zIndex == zIndex)
                        {
                            // add
                            TileOffset item = tileZItem.m_zItems[tileZItem.m_zItems.Count - 1];
                            // TileOffset is a struct, so the copy is changed and then written
                            // back.
                            item.Length++;
                            tileZItem.m_zItems[tileZItem.m_zItems.Count - 1] = item;
                        }
                        else if (zBuckets.TryGetValue(zIndex, out tileZItem))
                        {
                            tileZItem.m_zItems.Add(new TileOffset(offset, 1));
                        }
                        else
                        {
                            tileZItem = new TileZItems(zIndex);
                            zBuckets.Add(zIndex, tileZItem);
                            tileZItem.m_zItems.Add(new TileOffset(offset, 1));
                        }
                        last_zIndex = zIndex;
                    }
                    else
                    {
                        // a null sample ends the current run
                        last_zIndex = -Int32.MaxValue;
                    }
                    // The offset counts every cell, NaN or not, so it always equals the cell's
                    // flat position.
                    offset++;
                }
            }
            tile.m_zBuckets = new List<TileZItems>(zBuckets.Count);
            foreach (KeyValuePair<int, TileZItems> item in zBuckets)
            {
                tile.m_zBuckets.Add(item.Value);
            }
            // Sort ascending order
            tile.m_zBuckets.Sort();
            return tile;
        }
    }
}
