using callerel.datatypes.geometry;
using callerel.datatypes.seismic2D;
using Wintellect.PowerCollections;

namespace callerel.datatypes.seismic3D
{
    /// <summary>
    /// Helper class for the multi-threaded decimation.  
    /// There isn't any direct access for this structure.  It is primarted to allow for blocks
    /// of traces to be written to a ring buffer for asynchronous reading by the app thread.
    /// </summary>
    internal class SharedTraceBlock
    {
        /// <summary>
        /// The trace collection for this block.
        /// </summary>
        float[][][] m_traces;
        /// <summary>
        /// Blocks are allocated once and reused. WriteTraces copies into the existing trace arrays.
        /// </summary>
        public float[][][] Traces { get { return m_traces; } set { m_traces = value; } }

        /// <summary>
        /// The range that this block represents.  This can be used with the application to determine
        /// where this block lies in the overall range.
        /// </summary>
        IndexRange m_ixRect;
        public IndexRange ixRect { get { return m_ixRect; } set { m_ixRect = value; } }

        /// <summary>
        /// Used to determine whether this block contains valid data.
        /// </summary>
        bool m_inUse;
        /// <summary>
        /// This is false when the current id had no region for this block. ReadTraces then skips
        /// the block and leaves those traces unchanged.
        /// </summary>
        public bool InUse { get { return m_inUse; } set { m_inUse = value; } }

        /// <summary>
        /// Constructor which initializes the pool at the specified dimensions.
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="cols"></param>
        /// <param name="traceLen"></param>
        public SharedTraceBlock(int rows, int cols, int traceLen)
        {
            Traces = callerel.generics.arrays.JaggedArray.Allocate<float>(rows, cols, traceLen);
        }

        /// <summary>
        /// Shares the specified data with the fields of this block.
        /// </summary>
        /// <param name="copyRange">The data range.</param>
        /// <param name="block">The reference data used in the block</param>
        public void WriteTraces(IndexRange copyRange, TraceBlockBase block)
        {
            // ixRect holds absolute indexes. It is kept so ReadTraces can put the data back at the
            // same place in another block's expanded range.
            ixRect = copyRange;

            IndexRange blkExpIxRect = block.ixExpandedRange;       //the range for the block
            float[][][] blkTraces = block.Traces;
            int deltaRow = copyRange.Start[0] - blkExpIxRect.Start[0];  //skip over these rows in block
            int deltaCol = copyRange.Start[1] - blkExpIxRect.Start[1];  //skip over these cols in block

            //Now copy over the valid range
            int rows = ixRect[0];
            int cols = ixRect[1];
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    // The copy length comes from this block's trace length. Source traces must be
                    // at least that long.
                    System.Array.Copy(blkTraces[deltaRow + i][deltaCol + j], Traces[i][j],
                                        Traces[i][j].Length);
                }
            }

            InUse = true;
        }

        /// <summary>
        /// Reads any traces contained in this block into the provided traceset array.
        /// </summary>
        /// <param name="block">The output array of trace for this block, deltaI..deltaI+numI, deltaI..deltaI+numI</param>
        public void ReadTraces(TraceBlockBase block)
        {
            //verify that this pool elem was written to!
            if (!InUse)
                return;

            IndexRange blkExpIxRect = block.ixExpandedRange;       //the range for the block
            float[][][] blkTraces = block.Traces;
            int deltaRow = ixRect.Start[0] - blkExpIxRect.Start[0];  //skip over these rows in block
            int deltaCol = ixRect.Start[1] - blkExpIxRect.Start[1];  //skip over these cols in block

            //Now copy over the valid range
            int rows = ixRect[0];
            int cols = ixRect[1];
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    System.Array.Copy(Traces[i][j], blkTraces[deltaRow + i][deltaCol + j],
                                        Traces[i][j].Length);
                }
            }
        }
    }

    /// <summary>
    /// Class that represents a collection of SharedTraceSets.  The memory here is reused for multiple
    /// blocks being interested together,
    /// </summary>
    internal class SharedTraceBlockPool
    {
        /// <summary>
        /// Ring of small blocks for the outer loop blocks close to square and for io
        /// </summary>
        public Deque<SharedTraceBlock> m_outerLoopRing;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="blockMath"></param>
        /// <param name="traceLen"></param>
        public SharedTraceBlockPool(TraceBlockMath blockMath, int traceLen)
        {
            m_blockMath = blockMath;
            m_traceLen = traceLen;
            m_overlapLen = 0;

            // Without an overlap window the overlap length is 0, and every ring block is allocated
            // with zero size on that axis.
            if (blockMath.OverlapWnd != null)
                m_overlapLen = blockMath.OverlapWnd.KernelSize();

            int overlapLen = m_overlapLen;

            m_nextInnerLoop = new SharedTraceBlock(blockMath.BlockSideLen,
                overlapLen, traceLen);


            m_outerLoopRing = new Deque<SharedTraceBlock>();
            m_squareRing = new Deque<SharedTraceBlock>();

            // There is one outer and one square block per crossline block, so a block written for
            // one id is read back a full row of blocks later. The square ring has one more block
            // for the diagonal neighbour.
            for (int i = 0; i < m_blockMath.XLineNumBlocks; ++i)
            {
                m_outerLoopRing.Add(new SharedTraceBlock(overlapLen, blockMath.BlockSideLen,
                                    traceLen));
                m_squareRing.Add(new SharedTraceBlock(overlapLen, overlapLen, traceLen));
            }
            m_squareRing.Add(new SharedTraceBlock(overlapLen, overlapLen, traceLen));

        }

        /// <summary>
        /// Writes the current neighbolhood to different areas in the shared memory pool.
        /// </summary>
        /// <param name="block"></param>
        /// <param name="id"></param>
        public void WriteToPool(TraceBlockBase block, int id)
        {
            SharedTraceBlock tbElem = m_nextInnerLoop;
            WriteNextInnerBlock(block, tbElem, id);

            //Next select the top element of the outer loop area
            tbElem = m_outerLoopRing.GetAtFront();
            // The front block is rotated to the back after it is written, so the ring keeps the
            // last XLineNumBlocks writes in order.
            m_outerLoopRing.RemoveFromFront();
            WriteNextOuterBlock(block, tbElem, id);
            m_outerLoopRing.AddToBack(tbElem);

            tbElem = m_squareRing.GetAtFront();
            m_squareRing.RemoveFromFront();
            WriteNextSqureBlock(block, tbElem, id);
            m_squareRing.AddToBack(tbElem);
        }

        /// <summary>
        /// Reads from the pool.
        /// </summary>
        /// <param name="block"></param>
        /// <param name="id"></param>
        public void ReadFromPool(TraceBlockBase block, int id)
        {
            //these pool elements should always have traces in them
            m_nextInnerLoop.ReadTraces(block);
            // The read order depends on the writes for earlier ids. The square ring is read at the
            // back, at [1] and at the front to reach the neighbours just written, the one a row
            // back and the one beyond it.
            m_outerLoopRing.GetAtFront().ReadTraces(block);
            m_squareRing.GetAtBack().ReadTraces(block);
            m_squareRing[1].ReadTraces(block);
            m_squareRing.GetAtFront().ReadTraces(block);

        }

        private void WriteNextInnerBlock(TraceBlockBase block, SharedTraceBlock elem, int id)
        {
            //determine if anything should go into it or not?  No data if the
            //next block is along the border (in i direction)
            if ((id % m_blockMath.XLineNumBlocks) == m_blockMath.XLineNumBlocks - 1)
            {
                elem.InUse = false;
                return;
            }
            IndexRange blkExpIxRect = block.ixExpandedRange;
            // Ranges are inclusive, so subtracting 1 makes End - overlapLen + 1 span exactly
            // m_overlapLen indexes.
            int overlapLen = m_overlapLen - 1;

            //determine which border we are on in the j direction
            int blockRow = id / m_blockMath.XLineNumBlocks;

            IndexRange copyRange = null;
            // The first and last rows of blocks drop the overlap trim on their outer side, since
            // no neighbouring block shares that edge.
            if (blockRow == 0)  //top border
            {
                callerel.datatypes.geometry.Index startIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.Start[0], blkExpIxRect.End[1] - overlapLen + 1 });
                callerel.datatypes.geometry.Index endIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0] - overlapLen, blkExpIxRect.End[1] });
                copyRange = new IndexRange(startIdx, endIdx, new callerel.datatypes.geometry.Index(new int[] { 1, 1 }));
            }
            else if (blockRow == m_blockMath.ILineNumBlocks - 1)  //bottom border
            {
                callerel.datatypes.geometry.Index startIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.Start[0] + overlapLen, blkExpIxRect.End[1] - overlapLen + 1 });
                callerel.datatypes.geometry.Index endIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0], blkExpIxRect.End[1] });
                copyRange = new IndexRange(startIdx, endIdx, new callerel.datatypes.geometry.Index(new int[] { 1, 1 }));
            }
            else  //somewhere in the middle
            {
                callerel.datatypes.geometry.Index startIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.Start[0] + overlapLen, blkExpIxRect.End[1] - overlapLen + 1 });
                callerel.datatypes.geometry.Index endIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0] - overlapLen, blkExpIxRect.End[1] });
                copyRange = new IndexRange(startIdx, endIdx, new callerel.datatypes.geometry.Index(new int[] { 1, 1 }));
            }

            elem.WriteTraces(copyRange, block);

        }

        private void WriteNextOuterBlock(TraceBlockBase block, SharedTraceBlock elem, int id)
        {
            int blockRow = id / m_blockMath.XLineNumBlocks;
            int blockCol = id % m_blockMath.XLineNumBlocks;

            // Perform nothing when blockRow == m_blockMath.ILineNumBlocks - dont write
            if (blockRow == m_blockMath.ILineNumBlocks)
            {
                elem.InUse = false;
                return;
            }
            IndexRange blkExpIxRect = block.ixExpandedRange;
            int overlapLen = m_overlapLen - 1;

            //determine which border we are on in the j direction

            IndexRange copyRange = null;
            // The left and right columns of blocks keep their outer edge instead of trimming the
            // overlap.
            if (blockCol == 0)  //left  border
            {
                callerel.datatypes.geometry.Index startIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0] - overlapLen + 1, blkExpIxRect.Start[1] });
                callerel.datatypes.geometry.Index endIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0], blkExpIxRect.End[1] - overlapLen });
                copyRange = new IndexRange(startIdx, endIdx, new callerel.datatypes.geometry.Index(new int[] { 1, 1 }));
            }
            else if (blockCol == m_blockMath.XLineNumBlocks - 1)    //right border
            {
                callerel.datatypes.geometry.Index startIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0] - overlapLen + 1, blkExpIxRect.Start[1] + overlapLen });
                callerel.datatypes.geometry.Index endIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0], blkExpIxRect.End[1] });
                copyRange = new IndexRange(startIdx, endIdx, new callerel.datatypes.geometry.Index(new int[] { 1, 1 }));
            }
            else   // middle area
            {
                callerel.datatypes.geometry.Index startIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0] - overlapLen + 1, blkExpIxRect.Start[1] + overlapLen });
                callerel.datatypes.geometry.Index endIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0], blkExpIxRect.End[1] - overlapLen });
                copyRange = new IndexRange(startIdx, endIdx, new callerel.datatypes.geometry.Index(new int[] { 1, 1 }));
            }


            elem.WriteTraces(copyRange, block);
        }

        private void WriteNextSqureBlock(TraceBlockBase block, SharedTraceBlock elem, int id)
        {
            int blockRow = id / m_blockMath.XLineNumBlocks;
            int blockCol = id % m_blockMath.XLineNumBlocks;

            //determine if there is no traces for this setup
            if (blockCol == m_blockMath.XLineNumBlocks - 1 || blockRow == m_blockMath.ILineNumBlocks - 1)   //last in the xline or ilines!
            {
                elem.InUse = false;
                return;
            }

            IndexRange blkExpIxRect = block.ixExpandedRange;
            // The offset is 2 because the start index is End - overlapLen with no +1. The range
            // still spans m_overlapLen indexes on each axis.
            int overlapLen = m_overlapLen - 2;
            callerel.datatypes.geometry.Index startIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0] - overlapLen, blkExpIxRect.End[1] - overlapLen });
            callerel.datatypes.geometry.Index endIdx = new callerel.datatypes.geometry.Index(new int[] { blkExpIxRect.End[0], blkExpIxRect.End[1] });
            IndexRange copyRange = new IndexRange(startIdx, endIdx, new callerel.datatypes.geometry.Index(new int[] { 1, 1 }));

            elem.WriteTraces(copyRange, block);
        }

        public Deque<SharedTraceBlock> m_squareRing;
        SharedTraceBlock m_nextInnerLoop;
        TraceBlockMath m_blockMath;
        int m_overlapLen;
        int m_traceLen;
    }

}
