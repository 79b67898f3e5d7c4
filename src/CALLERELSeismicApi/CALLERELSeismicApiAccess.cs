using System;
using System.Collections.Generic;
using System.IO;

using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic2D;
using callerel.datatypes.seismic3D;
using callerel.datatypes.seismicApi;

namespace callerel.CALLERELSeismicApi
{
	/// <summary>
	/// The seismic API done in this process: a 32-bit process uses it directly, the seismic
	/// service program hosts it for 64-bit ones. It creates new 3D volume files in the layout
	/// SeisFile reads, and checks whether a file already carries the 64-bit metadata. A legacy
	/// 32-bit file would need its legacy header layout to be converted, which is not held here, so
	/// such a file is reported as not converted.
	/// </summary>
	public class CALLERELSeismicApiAccess : IGGXSeismicApiAccess
	{
		/// <summary>
		/// Size of the info area of files from version 19 on, and of older ones (as SeisFile).
		/// </summary>
		private const long kInfoSize = 3000L;
		private const long kOldInfoSize = 1000L;

		/// <summary>
		/// Layout version from which the info area is kInfoSize bytes.
		/// </summary>
		private const int kLargeInfoVersion = 19;

		/// <summary>
		/// true when the file already holds readable 64-bit metadata, so SeisFile opens it
		/// natively; false for one without the footer, whose legacy header cannot be read here.
		/// </summary>
		public bool ConvertSeismic3D(string fileName)
		{
			using (FileStream fs = File.OpenRead(fileName))
			{
				VolumeGeometry geom = null;
				SeismicHeader header = null;
				CALLERELSeismic3DBrickInfo brickInfo = null;
				CALLERELSeismicHeaderEx headerEx = null;
				return SeisFile.Read64BitMetadata(fs, ref geom, ref header, ref brickInfo, ref headerEx);
			}
		}

		/// <summary>
		/// The same check for a 2D line (SeisFile2D's footer and metadata).
		/// </summary>
		public bool ConvertSeismic2D(string fileName)
		{
			using (FileStream fs = File.OpenRead(fileName))
			{
				Section2DGeometry geom = null;
				SeismicHeader header = null;
				List<TraceHeader2D> traceHeaders = null;
				string charHeader = null;
				CALLERELSeismicHeaderEx headerEx = null;
				return SeisFile2D.Read64BitMetadata(fs, ref geom, ref header, ref traceHeaders, ref charHeader, ref headerEx);
			}
		}

		/// <summary>
		/// Creates (or replaces) fileName as an empty volume: the info area (sized by
		/// headerEx.m_version), the data area of whole tiles, the live-flag block with no trace live
		/// and the trace-max block, then the 64-bit metadata footer. The file can then be opened
		/// for write. false when the file cannot be written.
		/// </summary>
		public bool Create3DSeismicFile(string fileName, VolumeGeometry geom, SeismicHeader header, CALLERELSeismic3DBrickInfo brickInfo, CALLERELSeismicHeaderEx headerEx)
		{
			GridGeometry grid = geom.GridGeom;
			int xyTileSize = brickInfo.m_brickDims.m_xyTileSize;
			int zTileSize = brickInfo.m_brickDims.m_zTileSize;
			int sampleSize = SeismicEnums.NumBytes(header.m_sampleFormat);

			long fileSize = CalcBlocksSize(grid.NumI, grid.NumJ, geom.NumK, xyTileSize, zTileSize, sampleSize, headerEx.m_version);
			try
			{
				// All blocks start zeroed: an empty info area and data area, no live trace and
				// trace maxima of 0.
				using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					fs.SetLength(fileSize);
				}
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			CALLERELSeismic3DFile64.Append64BitMetadata(fileName, geom, header, brickInfo, headerEx);
			return true;
		}

		/// <summary>
		/// Bytes before the 64-bit metadata, as SeisFile.CalcSizes counts them: info area, then
		/// the tiles that cover the volume (each xy by xy traces by z samples, the last ones running
		/// past the grid), then the live flags (a bit per trace in whole uints) and the trace maxima.
		/// A float per trace maximum (version 13 on) is also room enough for the byte per trace
		/// maximum and four bits per trace rms of older files, and SeisFile.Flush writes float
		/// maxima whatever the version.
		/// </summary>
		private static long CalcBlocksSize(int numI, int numJ, int numK, int xyTileSize, int zTileSize, int sampleSize, int version)
		{
			long infoSize = version < kLargeInfoVersion ? kOldInfoSize : kInfoSize;

			long tilesI = (numI - 1) / xyTileSize + 1;
			long tilesJ = (numJ - 1) / xyTileSize + 1;
			long tilesK = (numK - 1) / zTileSize + 1;
			long dataSize = tilesI * tilesJ * tilesK * xyTileSize * xyTileSize * zTileSize * sampleSize;

			long numTraces = (long)numI * numJ;
			long liveSize = sizeof(uint) * (1 + (numTraces - 1) / 32);
			long maxSize = numTraces * sizeof(float);

			return infoSize + dataSize + liveSize + maxSize;
		}
	}
}
