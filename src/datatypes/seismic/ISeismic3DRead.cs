using System;
using System.Collections.Generic;
using callerel.datatypes.geometry;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// Reading a 3D seismic volume. A reader from a factory comes unopened: OpenVolume first.
	/// Sample indices are counted from the volume's first sample.
	/// </summary>
	public interface ISeismic3DRead
	{
		VolumeGeometry VolumeGeom { get; }
		SeismicHeader CommonHeader { get; }

		void OpenVolume(string fileName);
		void Close();

		float GetSample(int iline, int xline, int k);
		void GetTrace(int iline, int xline, int kFirst, int kLast, float[] trace, int traceIndexOffset);
		void GetTraces(IndexRange range, float[][] traces);
		void GetArbitraryTraces(IList<IndexD2> gridPts, int kFirst, int kLast, float[][] traces);
		void GetSlice(int sampleIndex, float[][] slice);
		void GetSlice(IndexRange range, float[][] slice);
		bool IsTraceLive(int iline, int xline);
		void GetTraceMax(int iline, int xline, ref double max);
	}
}
