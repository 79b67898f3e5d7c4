using System;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;

namespace callerel.datatypes.gather
{
	/// <summary>
	/// Reads time-frequency gathers of a 4D (inline, crossline, z, frequency) gather file.
	/// </summary>
	public interface IGatherRead
	{
		/// <summary>
		/// Opens the gather file read-only.
		/// </summary>
		void OpenGathers(string name);

		void Close();

		/// <summary>
		/// Header of the file, null when none is open.
		/// </summary>
		SeismicHeader CommonHeader { get; }

		/// <summary>
		/// Geometry of the 4D volume, null when no file is open.
		/// </summary>
		Volume4DGeometry Vol4DGeom { get; set; }

		/// <summary>
		/// Decomposition settings of the file, null when none is open.
		/// </summary>
		MPD.MPParams Params { get; }

		/// <summary>
		/// The full gather of one trace: gather[z][frequency].
		/// </summary>
		void GetGather(int iline, int xline, float[][] gather);

		/// <summary>
		/// A window of one trace's gather, z kStart..kEnd and frequency mStart..mEnd, both inclusive.
		/// </summary>
		void GetGather(int iline, int xline, int kStart, int kEnd, int mStart, int mEnd, float[][] gather);
	}
}
