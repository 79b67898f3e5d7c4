using System;
using callerel.datatypes.geometry;
using callerel.datatypes.surface;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Splits a requested range of a volume into square blocks of traces, numbered row by row
	/// (crossline fastest) from the range's first inline and crossline. Blocks are one tile side
	/// long, so a block touches few tile columns; the last block of a row or column may be
	/// shorter. With an overlap window each block is read with an apron of half the kernel on
	/// every side (its expanded range), and blocks are then at least one kernel long so the
	/// shared pool can hand the aprons on from block to block.
	/// </summary>
	public class TraceBlockMath
	{
		private readonly IndexRange m_range;
		private readonly IGGXSeismic3D m_seisFile;
		private readonly BitKernel m_overlapWnd;
		private readonly int m_blockSideLen;
		private readonly int m_halfKernel;
		private readonly int m_iLineNumBlocks;
		private readonly int m_xLineNumBlocks;

		public TraceBlockMath(IndexRange ixRange, IGGXSeismic3D seisFile, BitKernel overlapWindow)
		{
			m_range = ixRange;
			m_seisFile = seisFile;
			m_overlapWnd = overlapWindow;

			int tileSide = seisFile.CALLEREL3DBrickInfo.m_brickDims.m_xyTileSize;
			m_blockSideLen = tileSide;
			m_halfKernel = 0;
			if (overlapWindow != null)
			{
				m_halfKernel = overlapWindow.HalfKernelSize();
				// whole tiles, at least one kernel
				while (m_blockSideLen < overlapWindow.KernelSize())
					m_blockSideLen += tileSide;
			}
			int numI = ixRange.End[0] - ixRange.Start[0] + 1;
			int numJ = ixRange.End[1] - ixRange.Start[1] + 1;
			m_iLineNumBlocks = numI > 0 ? (numI + m_blockSideLen - 1) / m_blockSideLen : 0;
			m_xLineNumBlocks = numJ > 0 ? (numJ + m_blockSideLen - 1) / m_blockSideLen : 0;
		}

		/// <summary>the requested range (inline, crossline, sample), inclusive</summary>
		public IndexRange Range
		{
			get { return m_range; }
		}

		public IGGXSeismic3D SeisFile
		{
			get { return m_seisFile; }
		}

		/// <summary>the overlap window; null when blocks have no aprons</summary>
		public BitKernel OverlapWnd
		{
			get { return m_overlapWnd; }
		}

		/// <summary>apron width on each side of a block (0 without an overlap window)</summary>
		public int HalfKernel
		{
			get { return m_halfKernel; }
		}

		/// <summary>block side in traces</summary>
		public int BlockSideLen
		{
			get { return m_blockSideLen; }
		}

		/// <summary>blocks along the inline axis (rows of blocks)</summary>
		public int ILineNumBlocks
		{
			get { return m_iLineNumBlocks; }
		}

		/// <summary>blocks along the crossline axis (blocks per row)</summary>
		public int XLineNumBlocks
		{
			get { return m_xLineNumBlocks; }
		}

		public int NumBlocks
		{
			get { return m_iLineNumBlocks * m_xLineNumBlocks; }
		}
	}

	/// <summary>
	/// One block of a TraceBlockMath: its place in the block grid and its trace rectangles.
	/// </summary>
	public class IndexedBlockMath
	{
		private readonly int m_blockIndex;
		private readonly TraceBlockMath m_math;

		public IndexedBlockMath(int blockIndex, TraceBlockMath math)
		{
			m_blockIndex = blockIndex;
			m_math = math;
		}

		public TraceBlockMath Math
		{
			get { return m_math; }
		}

		/// <summary>row of the block, counted along the inline axis</summary>
		public int BlockRow
		{
			get { return m_blockIndex / m_math.XLineNumBlocks; }
		}

		/// <summary>position of the block in its row, counted along the crossline axis</summary>
		public int BlockColumn
		{
			get { return m_blockIndex % m_math.XLineNumBlocks; }
		}

		/// <summary>
		/// The traces of the block itself, inside the requested range.
		/// </summary>
		public IndexRect BlockRect()
		{
			IndexRange range = m_math.Range;
			int side = m_math.BlockSideLen;
			int startI = range.Start[0] + BlockRow * side;
			int startJ = range.Start[1] + BlockColumn * side;
			int endI = System.Math.Min(startI + side - 1, range.End[0]);
			int endJ = System.Math.Min(startJ + side - 1, range.End[1]);
			return new IndexRect(startI, startJ, endI, endJ);
		}

		/// <summary>
		/// The block with its apron of HalfKernel traces on every side; it may reach past the
		/// survey.
		/// </summary>
		public IndexRect ExpandedRect()
		{
			IndexRect block = BlockRect();
			int h = m_math.HalfKernel;
			return new IndexRect(block.StartI - h, block.StartJ - h, block.EndI + h, block.EndJ + h);
		}

		/// <summary>
		/// The part of the expanded rectangle that has to be read for this block. With an overlap
		/// window the shared pool hands on, from the blocks read before, the band of kernel size
		/// minus one (2*HalfKernel) traces this block shares with the block above (when there is more than one block per
		/// row) and the band it shares with the block to its left (when there is more than one
		/// row); those bands are not read again.
		/// </summary>
		public IndexRect LoadRect()
		{
			IndexRect expanded = ExpandedRect();
			if (m_math.OverlapWnd == null)
				return expanded;
			int shared = m_math.OverlapWnd.KernelSize() - 1;
			// A band is not skipped when that would leave nothing of the survey to read along
			// that axis: the traces past the survey are copied from its edge, read here.
			GridGeometry grid = m_math.SeisFile.VolumeGeom.GridGeom;
			bool fromAbove = BlockRow > 0 && m_math.XLineNumBlocks > 1 && expanded.StartI + shared <= grid.IEnd;
			bool fromLeft = BlockColumn > 0 && m_math.ILineNumBlocks > 1 && expanded.StartJ + shared <= grid.JEnd;
			return new IndexRect(expanded.StartI + (fromAbove ? shared : 0),
				expanded.StartJ + (fromLeft ? shared : 0), expanded.EndI, expanded.EndJ);
		}
	}
}
