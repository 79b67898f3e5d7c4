using System;
using System.Collections.Generic;
using callerel.datatypes.surface;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// A block windowed by two surfaces: each trace runs from the first shifted surface to the
	/// second, so traces differ in length; all have room for the largest difference.
	/// </summary>
	public class DualSurfTraceBlock : TraceBlockBase
	{
		private readonly int m_traceLen;

		public DualSurfTraceBlock(IndexedBlockMath blockMath, List<GeoRefSurfaceView> surfaces, float staticShift,
			float traceWndOffset, int dualSurfTraceLen)
			: base(blockMath, surfaces, staticShift, traceWndOffset)
		{
			// at least one sample, so a dead trace can be marked
			m_traceLen = Math.Max(1, dualSurfTraceLen);
		}

		/// <summary>
		/// The largest geo-Z from the first surface down to the second over the points where both
		/// have a value; NaN with fewer than two surfaces or no such point.
		/// </summary>
		public static float MaxSurfDifference(IList<float[][]> surfaces)
		{
			if (surfaces == null || surfaces.Count < 2)
				return float.NaN;
			float[][] top = surfaces[0];
			float[][] bottom = surfaces[1];
			float maxDiff = float.NaN;
			int numI = Math.Min(top.Length, bottom.Length);
			for (int i = 0; i < numI; i++)
			{
				int numJ = Math.Min(top[i].Length, bottom[i].Length);
				for (int j = 0; j < numJ; j++)
				{
					float diff = bottom[i][j] - top[i][j];
					if (!float.IsNaN(diff) && (float.IsNaN(maxDiff) || diff > maxDiff))
						maxDiff = diff;
				}
			}
			return maxDiff;
		}

		public override int GetBlockTraceLen()
		{
			return m_traceLen;
		}

		protected override bool GetTraceWindow(int iline, int xline, out int startSample, out int numSamples)
		{
			startSample = 0;
			numSamples = 0;
			float zTop = SurfaceZ(m_surfaces[0], iline, xline);
			float zBottom = SurfaceZ(m_surfaces[1], iline, xline);
			if (float.IsNaN(zTop) || float.IsNaN(zBottom))
				return false;
			startSample = m_volGeom.GeoToKIndex(zTop);
			numSamples = m_volGeom.GeoToKIndex(zBottom) - startSample + 1;
			return numSamples > 0;
		}
	}
}
