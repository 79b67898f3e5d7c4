using System;
using System.Collections.Generic;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// How the traces of a block read are windowed. With no surface each trace holds the samples
	/// of the requested range. With one surface each trace starts at the surface (plus the static
	/// shift and the window offset) and holds as many samples as the requested range. With two
	/// surfaces each trace runs from the first surface to the second, both shifted the same way.
	/// Surfaces are [i][j] grids of geo-Z, either the size of the survey grid or of the requested
	/// range; NaN means no surface there, and the trace is then dead.
	/// </summary>
	public class TraceBlockControl
	{
		private readonly IList<float[][]> m_surfaces;
		private readonly float m_staticShift;
		private readonly float m_traceWndOffset;

		/// <param name="surfaces">0, 1 or 2 surfaces; null is the same as none</param>
		/// <param name="staticShift">geo-Z added to every surface value</param>
		/// <param name="traceWndOffset">geo-Z from the (shifted) surface to the window start</param>
		public TraceBlockControl(IList<float[][]> surfaces, float staticShift, float traceWndOffset)
		{
			m_surfaces = surfaces ?? new List<float[][]>();
			m_staticShift = staticShift;
			m_traceWndOffset = traceWndOffset;
		}

		public IList<float[][]> Surfaces
		{
			get { return m_surfaces; }
		}

		public float StaticShift
		{
			get { return m_staticShift; }
		}

		/// <summary>
		/// Offset of the trace window relative to the Z surface.
		/// </summary>
		public float TraceWndOffset
		{
			get { return m_traceWndOffset; }
		}
	}
}
