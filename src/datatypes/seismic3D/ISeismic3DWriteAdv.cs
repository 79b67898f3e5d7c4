using System;
using callerel.datatypes.geometry;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Writing many traces of a 3D seismic volume at once.
	/// </summary>
	public interface ISeismic3DWriteAdv
	{
		/// <summary>
		/// traces[i][j] is the trace at range start + (i, j); a trace whose first sample is NaN is
		/// written dead.
		/// </summary>
		void SetTraces(IndexRange range, float[][][] traces);
	}
}
