using System;
using callerel.datatypes.geometry;

namespace callerel.datatypes.gather
{
	/// <summary>
	/// Reads sections, slices and surfaces of a 4D gather file over a 4-dim (inline, crossline, z,
	/// frequency) index range.
	/// </summary>
	public interface IGatherReadAdv
	{
		/// <summary>
		/// One section per frequency (or per z sample) along the range's traces.
		/// </summary>
		void GetSectionGather(IndexRange range, bool areFreqSections, float[][][] sectionGather);

		/// <summary>
		/// Slices over inline and crossline, with either z or frequency fixed.
		/// </summary>
		void GetSliceGather(IndexRange range, float[][][] sliceGather);

		/// <summary>
		/// One slice per frequency along a z surface (plus shift).
		/// </summary>
		void GetSurfaceGather(IndexRange range, float[][] surface, float shift, float[][][] surfGather);
	}
}
