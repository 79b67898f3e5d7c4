/*
 * Enumerates the trace blocks of a 3D seismic volume over an index range, prefetching one block
 * ahead. While the caller works on Current, the next block loads in the background through the
 * delegate's BeginInvoke. The constructor gets the block layout from TraceBlockMath, wraps each
 * input surface in a GeoRefSurfaceView and loads the first block synchronously. Each MoveNext
 * waits for the pending load, promotes the prefetched block to Current and starts loading the
 * block after it. When an overlap window is given, every load also reads from and writes to a
 * SharedTraceBlockPool.
 */
using System;
using System.Collections.Generic;
using callerel.datatypes.geometry;
using callerel.datatypes.surface;
using System.Collections;

namespace callerel.datatypes.seismic3D
{
    public class CALLERELTraceBlockEnumerator : IEnumerator<TraceBlockBase>
    {
        #region LoadIter - encapsulate loop interation

        private TraceBlockMath m_mathObj;
        private IList<float[][]> m_inSurfaces;
        private float m_shift;
        private List<GeoRefSurfaceView> m_geoSurfs = new List<GeoRefSurfaceView>();
        private float m_traceWndOffset;
        /// <summary>
        /// Sample count spanning the largest gap between the input surfaces; it stays 0 when
        /// MaxSurfDifference is NaN.
        /// </summary>
        private int m_dualSurfTraceLen;

        private TraceBlockBase m_next = null;
        private TraceBlockBase m_current = null;
        /// <summary>
        /// Index of Current, or -1 before the first MoveNext.
        /// </summary>
        private int m_pos = -1;

        /// <summary>
        /// Handle of the background load of m_next, or null when no load is pending.
        /// </summary>
        private IAsyncResult m_nextAsyncResult = null;
        private TraceBlockProc m_proc = null;

        /// <summary>
        /// Created only when an overlap window is given.
        /// </summary>
        SharedTraceBlockPool m_pool = null;

        public CALLERELTraceBlockEnumerator(IndexRange ixRange, IGGXSeismic3D seisFile, TraceBlockControl blockInfo,
                                        BitKernel overlapWindow)
        {
            m_mathObj = new TraceBlockMath(ixRange, seisFile, overlapWindow);

            m_inSurfaces = blockInfo.Surfaces;
            m_shift = blockInfo.StaticShift;
            m_traceWndOffset = blockInfo.TraceWndOffset;  // relative to the Z surface

            // One geo-referenced view per input surface, all over the same index rectangle; the
            // list is handed to every block.
            foreach (float[][] surf in m_inSurfaces)
            {
                m_geoSurfs.Add(new GeoRefSurfaceView(seisFile.VolumeGeom.GridGeom, new IndexRect(ixRange), surf));
            }
            float maxDiff = DualSurfTraceBlock.MaxSurfDifference(m_inSurfaces);
            if (float.IsNaN(maxDiff) == false)
            {
                double geoZStart = seisFile.VolumeGeom.GeoZStart;
                // Example: if the start maps to K index 10 and the start plus maxDiff maps to 34,
                // the length is 25 samples.
                int startIdx = seisFile.VolumeGeom.GeoToKIndex(geoZStart);
                int endIdx = seisFile.VolumeGeom.GeoToKIndex(geoZStart + maxDiff);
                m_dualSurfTraceLen = endIdx - startIdx + 1;
            }

            // With no blocks, m_next stays null, so the first MoveNext sets Current to null and
            // returns false.
            if (m_mathObj.NumBlocks <= 0)
            {
                return;
            }
            m_next = TraceBlockBase.HatchTraceBlock(new IndexedBlockMath(m_pos + 1, m_mathObj), m_geoSurfs,
                                                    blockInfo.StaticShift, m_traceWndOffset, m_dualSurfTraceLen);
            // Only the first block gets fresh trace space; later blocks take over the buffers of
            // the block just finished.
            m_next.AllocTraces(null);

            if (overlapWindow != null)
            {
                // The pool is sized from the first block's trace length.
                m_pool = new SharedTraceBlockPool(m_mathObj, m_next.GetBlockTraceLen());
            }

            // The first block loads synchronously with m_pos at -1, so LoadTraceBlock skips the
            // pool read and writes block 0 to the pool.
            LoadTraceBlock(m_next);
        }

        #endregion

        #region IEnumerator<TraceBlockBase> Members

        public TraceBlockBase Current
        {
            get { return m_current; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // A prefetch still running is ended, so its wait handle is released and a load error
            // is passed on.
            if (m_nextAsyncResult != null)
            {
                m_proc.EndInvoke(m_nextAsyncResult);
                m_proc = null;
                m_nextAsyncResult = null;
            }
        }

        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get { return m_current; }
        }

        public bool MoveNext()
        {
            // 1. Wait for block load
            // 2. Set proc object to null
            if (m_nextAsyncResult != null)
            {
                // Waiting here, before m_pos changes, keeps m_pos fixed while the background load
                // runs, since LoadTraceBlock takes the block index from m_pos + 1. EndInvoke also
                // rethrows any load error.
                m_proc.EndInvoke(m_nextAsyncResult);
                m_proc = null;
                m_nextAsyncResult = null;
            }

            // The buffers of the block the caller just finished are reused for the new prefetch,
            // so a Current's Traces must not be kept past the next MoveNext.
            float[][][] origTraceSpace = (m_current != null) ? m_current.Traces : null;

            m_current = m_next;
            m_pos = m_pos + 1;

            // A prefetch starts only while another block follows the new Current. With 3 blocks,
            // positions 0 and 1 start loads of blocks 1 and 2, position 2 starts none, and a
            // fourth call returns false.
            if ((m_pos + 0) < (m_mathObj.NumBlocks - 1))
            {
                m_next = TraceBlockBase.HatchTraceBlock(new IndexedBlockMath(m_pos + 1, m_mathObj), m_geoSurfs, m_shift, m_traceWndOffset, m_dualSurfTraceLen);
                m_next.AllocTraces(origTraceSpace);
                m_proc = LoadTraceBlock;
                m_nextAsyncResult = m_proc.BeginInvoke(m_next, null, null);
            }
            return ((m_pos + 0) < m_mathObj.NumBlocks);
        }

        public void Reset()
        {
            m_pos = -1;
        }

        private delegate void TraceBlockProc(TraceBlockBase block);

        private void LoadTraceBlock(TraceBlockBase block)
        {
            // Pool data is read first for every block except the synchronously loaded block 0. The
            // file read then fills the block, and the result goes back to the pool under the same
            // index.
            if (m_pool != null && -1 < m_pos)
            {
                m_pool.ReadFromPool(block, m_pos + 1);
            }
            (m_mathObj.SeisFile as ISeismic3DReadAdv).GetTraceBlock(block);
            if (m_pool != null)
            {
                m_pool.WriteToPool(block, m_pos + 1);
            }
        }

        #endregion
    }
}
