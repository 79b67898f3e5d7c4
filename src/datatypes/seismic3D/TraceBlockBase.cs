using System;
using System.Collections.Generic;
using callerel.datatypes.geometry;
using callerel.datatypes.surface;
using callerel.generics.arrays;
using callerel.generics.intervals;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// One block of traces of a volume, as handed out by a trace block enumerator. Traces holds
	/// the block and its apron (the expanded range): Traces[i - offsetI][j - offsetX][k], with the
	/// offsets from GetTraceOffset. A trace whose first sample is NaN is dead. Each trace holds the
	/// samples of its window (see TraceBlockControl); samples past the end of the volume are NaN.
	/// Sample indices here are counted from the volume's first sample.
	/// </summary>
	public abstract class TraceBlockBase
	{
		private readonly IndexedBlockMath m_blockMath;
		private readonly IndexRange m_blockRange;
		private readonly IndexRange m_expandedRange;
		private IndexRange m_loadRange;	// worked out on first use, when the subclass is set up
		private float[][][] m_traces;

		protected readonly List<GeoRefSurfaceView> m_surfaces;
		protected readonly float m_staticShift;
		protected readonly float m_traceWndOffset;
		protected readonly VolumeGeometry m_volGeom;

		protected TraceBlockBase(IndexedBlockMath blockMath, List<GeoRefSurfaceView> surfaces, float staticShift, float traceWndOffset)
		{
			m_blockMath = blockMath;
			m_surfaces = surfaces;
			m_staticShift = staticShift;
			m_traceWndOffset = traceWndOffset;
			m_volGeom = blockMath.Math.SeisFile.VolumeGeom;

			m_blockRange = RectRange(blockMath.BlockRect());
			m_expandedRange = RectRange(blockMath.ExpandedRect());
		}

		/// <summary>
		/// Makes the block for the number of surfaces: none, one, or two (from the first surface
		/// to the second; dualSurfTraceLen is then the trace length). Each surface view must match
		/// the grid or the requested range.
		/// </summary>
		public static TraceBlockBase HatchTraceBlock(IndexedBlockMath blockMath, List<GeoRefSurfaceView> surfaces,
			float staticShift, float traceWndOffset, int dualSurfTraceLen)
		{
			foreach (GeoRefSurfaceView view in surfaces)
			{
				if (view.ViewType == GridSurfView.View_NONE)
					throw new ArgumentException("A surface must be sized like the survey grid or like the requested range", "surfaces");
			}
			switch (surfaces.Count)
			{
				case 0:
					return new RangeTraceBlock(blockMath, surfaces, staticShift, traceWndOffset);
				case 1:
					return new SurfTraceBlock(blockMath, surfaces, staticShift, traceWndOffset);
				case 2:
					return new DualSurfTraceBlock(blockMath, surfaces, staticShift, traceWndOffset, dualSurfTraceLen);
				default:
					throw new ArgumentException("A trace block is windowed by at most two surfaces", "surfaces");
			}
		}

		public IndexedBlockMath BlockMath
		{
			get { return m_blockMath; }
		}

		/// <summary>[i][j][k] traces of the expanded range</summary>
		public float[][][] Traces
		{
			get { return m_traces; }
		}

		/// <summary>the traces of the block itself (inline, crossline)</summary>
		public IndexRange ixBlockRange
		{
			get { return m_blockRange; }
		}

		/// <summary>the block with its apron (inline, crossline); it may reach past the survey</summary>
		public IndexRange ixExpandedRange
		{
			get { return m_expandedRange; }
		}

		/// <summary>
		/// What has to be read from the file for this block (inline, crossline, sample); the rest
		/// of the expanded range comes from the shared pool. It may reach past the survey.
		/// </summary>
		public IndexRange ixLoadRange
		{
			get
			{
				if (m_loadRange == null)
				{
					// The samples to read are those of every trace window in the load rectangle.
					IndexRect load = m_blockMath.LoadRect();
					int kMin, kMax;
					if (!WindowExtremes(load.StartI, load.StartJ, load.EndI, load.EndJ, out kMin, out kMax))
					{
						kMin = 0;
						kMax = 0;
					}
					m_loadRange = new IndexRange(new Index(new[] { load.StartI, load.StartJ, kMin }),
						new Index(new[] { load.EndI, load.EndJ, kMax }), new Index(new[] { 1, 1, 1 }));
				}
				return m_loadRange;
			}
		}

		/// <summary>samples per trace</summary>
		public abstract int GetBlockTraceLen();

		/// <summary>
		/// The unclipped sample window of a trace (first sample and count); false when the trace
		/// has none.
		/// </summary>
		protected abstract bool GetTraceWindow(int iline, int xline, out int startSample, out int numSamples);

		/// <summary>
		/// Allocates the traces for the expanded range, reusing the given arrays (those of an
		/// earlier block) when they have the same shape. Every trace starts dead.
		/// </summary>
		public void AllocTraces(float[][][] reuse)
		{
			int numI = m_expandedRange.End[0] - m_expandedRange.Start[0] + 1;
			int numJ = m_expandedRange.End[1] - m_expandedRange.Start[1] + 1;
			int traceLen = GetBlockTraceLen();
			if (reuse != null && JaggedArray.DimsEqualTo<float>(reuse, numI, numJ, traceLen))
				m_traces = reuse;
			else
				m_traces = JaggedArray.Allocate<float>(numI, numJ, traceLen);
			foreach (float[][] row in m_traces)
				foreach (float[] trc in row)
					trc[0] = float.NaN;
		}

		/// <summary>
		/// What to subtract from inline and crossline to index Traces: the expanded range's start.
		/// </summary>
		public void GetTraceOffset(out int offsetI, out int offsetX)
		{
			offsetI = m_expandedRange.Start[0];
			offsetX = m_expandedRange.Start[1];
		}

		/// <summary>
		/// The geo-Z of the first and last sample read for any trace of the area; the load range's
		/// samples when no trace there has a window.
		/// </summary>
		public Interval<float> GetExtremes(IndexRange ijArea)
		{
			int kMin, kMax;
			if (!WindowExtremes(ijArea.Start[0], ijArea.Start[1], ijArea.End[0], ijArea.End[1], out kMin, out kMax))
			{
				kMin = ixLoadRange.Start[2];
				kMax = ixLoadRange.End[2];
			}
			return new Interval<float>(KToGeo(kMin), KToGeo(kMax));
		}

		/// <summary>
		/// The first sample and the number of samples to read for a trace, cut at the end of the
		/// volume (the trace's samples after them are set to NaN). False when the trace has no
		/// window or its window starts outside the volume; the trace is then dead.
		/// </summary>
		public bool GetTraceInfo(int iline, int xline, ref int startSample, ref int numSamples)
		{
			int start, num;
			if (!ClippedWindow(iline, xline, out start, out num))
				return false;
			startSample = start;
			numSamples = num;
			int li = iline - m_expandedRange.Start[0];
			int lj = xline - m_expandedRange.Start[1];
			if (m_traces != null && li >= 0 && li < m_traces.Length && lj >= 0 && lj < m_traces[li].Length)
			{
				float[] trc = m_traces[li][lj];
				for (int k = num; k < trc.Length; k++)
					trc[k] = float.NaN;
			}
			return true;
		}

		/// <summary>
		/// The shifted surface value at a trace: the surface point nearest to it (the surface may
		/// cover less than the expanded range) plus the static shift and the window offset. NaN
		/// when the surface has no value there.
		/// </summary>
		protected float SurfaceZ(GeoRefSurfaceView view, int iline, int xline)
		{
			float[][] data = view.Data;
			int i = System.Math.Max(0, System.Math.Min(data.Length - 1, iline - view.OffsetI));
			float[] row = data[i];
			int j = System.Math.Max(0, System.Math.Min(row.Length - 1, xline - view.OffsetJ));
			return row[j] + m_staticShift + m_traceWndOffset;
		}

		/// <summary>the number of samples of the requested range</summary>
		protected int RangeSampleCount()
		{
			IndexRange range = m_blockMath.Math.Range;
			return range.End[2] - range.Start[2] + 1;
		}

		private bool ClippedWindow(int iline, int xline, out int start, out int num)
		{
			if (!GetTraceWindow(iline, xline, out start, out num))
				return false;
			if (start < 0 || start > m_volGeom.NumK - 1)
				return false;
			num = System.Math.Min(num, System.Math.Min(m_volGeom.NumK - start, GetBlockTraceLen()));
			return num > 0;
		}

		private bool WindowExtremes(int startI, int startJ, int endI, int endJ, out int kMin, out int kMax)
		{
			kMin = int.MaxValue;
			kMax = int.MinValue;
			for (int i = startI; i <= endI; i++)
			{
				for (int j = startJ; j <= endJ; j++)
				{
					int start, num;
					if (ClippedWindow(i, j, out start, out num))
					{
						kMin = System.Math.Min(kMin, start);
						kMax = System.Math.Max(kMax, start + num - 1);
					}
				}
			}
			return kMin <= kMax;
		}

		private float KToGeo(int k)
		{
			return (float)(m_volGeom.GeoZStart + k * m_volGeom.ZInterval);
		}

		private static IndexRange RectRange(IndexRect rect)
		{
			return new IndexRange(new Index(new[] { rect.StartI, rect.StartJ }),
				new Index(new[] { rect.EndI, rect.EndJ }), new Index(new[] { 1, 1 }));
		}
	}

	/// <summary>
	/// A block without surfaces: every trace holds the samples of the requested range.
	/// </summary>
	internal class RangeTraceBlock : TraceBlockBase
	{
		public RangeTraceBlock(IndexedBlockMath blockMath, List<GeoRefSurfaceView> surfaces, float staticShift, float traceWndOffset)
			: base(blockMath, surfaces, staticShift, traceWndOffset)
		{
		}

		public override int GetBlockTraceLen()
		{
			return RangeSampleCount();
		}

		protected override bool GetTraceWindow(int iline, int xline, out int startSample, out int numSamples)
		{
			startSample = BlockMath.Math.Range.Start[2];
			numSamples = RangeSampleCount();
			return true;
		}
	}

	/// <summary>
	/// A block windowed by one surface: each trace starts at the shifted surface and holds as
	/// many samples as the requested range.
	/// </summary>
	internal class SurfTraceBlock : TraceBlockBase
	{
		public SurfTraceBlock(IndexedBlockMath blockMath, List<GeoRefSurfaceView> surfaces, float staticShift, float traceWndOffset)
			: base(blockMath, surfaces, staticShift, traceWndOffset)
		{
		}

		public override int GetBlockTraceLen()
		{
			return RangeSampleCount();
		}

		protected override bool GetTraceWindow(int iline, int xline, out int startSample, out int numSamples)
		{
			float z = SurfaceZ(m_surfaces[0], iline, xline);
			startSample = 0;
			numSamples = RangeSampleCount();
			if (float.IsNaN(z))
				return false;
			startSample = m_volGeom.GeoToKIndex(z);
			return true;
		}
	}
}
