using System;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Cache of one tile (xy traces by xy traces by z samples) of a SeisFile, for reading samples
	/// across many traces at one time (slices) without loading whole columns.
	/// The file holds the tile columns one after the other, column (iTile, jTile) at index
	/// iTile*(tiles per row) + jTile, each column holding its time tiles in order. Inside a tile the
	/// sample (li, lj, lk) sits at (li*xy + lj)*z + lk, the layout SeisColumn moves traces in.
	/// Sample numbers given to a tile are file (SV) samples, i.e. offset by the start sample.
	/// </summary>
	internal class SeisTile
	{
		private SeisFile m_file;
		private int m_xyTileSize;		// traces per tile side
		private int m_zTileSize;		// samples per tile
		private int m_sampleSize;		// bytes per stored sample
		private SeismicEnums.SampleFormatType m_sampleFormat;
		private int m_numITiles;
		private int m_numJTiles;
		private int m_numKTiles;
		private int m_svStartSample;
		private IndexRect m_gridRect;
		private byte[] m_samples;		// the loaded tile

		// what is loaded
		private bool m_loaded;
		private int m_iTile, m_jTile, m_kTile;
		private IndexRect m_tileRect;	// traces of the loaded tile, not clipped to the grid
		private int m_tileStartSample;	// file sample of the loaded tile's first sample

		/// <summary>
		/// Caches the file's sizes and format. No tile is loaded yet.
		/// </summary>
		public void Initialize(SeisFile file)
		{
			m_file = file;
			m_xyTileSize = file.GetTileSizeXY();
			m_zTileSize = file.GetTileSizeTime();
			m_sampleSize = file.GetSampleSize();
			m_sampleFormat = file.m_header.m_sampleFormat;
			m_svStartSample = file.m_brickInfo.m_svStartSample;

			GridGeometry grid = file.VolGeom.GridGeom;
			m_gridRect = new IndexRect(grid);
			// ceiling divisions, as in SeisColumn
			m_numITiles = (grid.NumI - 1 + m_xyTileSize) / m_xyTileSize;
			m_numJTiles = (grid.NumJ - 1 + m_xyTileSize) / m_xyTileSize;
			m_numKTiles = (file.VolGeom.NumK - 1 + m_zTileSize) / m_zTileSize;

			m_samples = new byte[m_xyTileSize * m_xyTileSize * m_zTileSize * m_sampleSize];
			m_loaded = false;
		}

		/// <summary>
		/// True when the loaded tile holds this trace and file sample.
		/// </summary>
		public bool PointInRange(int iline, int xline, int sample)
		{
			return m_loaded && m_tileRect.Contains(iline, xline) &&
				sample >= m_tileStartSample && sample < m_tileStartSample + m_zTileSize;
		}

		/// <summary>
		/// Loads tile (iTile, jTile, kTile), unless it is the one already loaded.
		/// Returns 0 when loaded, 2 when there is no such tile, 1 when the read came up short.
		/// </summary>
		public int LoadTile(int iTile, int jTile, int kTile)
		{
			if (iTile < 0 || iTile >= m_numITiles || jTile < 0 || jTile >= m_numJTiles ||
				kTile < 0 || kTile >= m_numKTiles)
				return 2;
			if (m_loaded && iTile == m_iTile && jTile == m_jTile && kTile == m_kTile)
				return 0;

			long tileBytes = m_samples.Length;
			long column = (long)iTile * m_numJTiles + jTile;
			long offset = (column * m_numKTiles + kTile) * tileBytes;
			int retcode = m_file.GetSampleBytes(m_samples, 0, offset, m_samples.Length);
			if (retcode != 0)
			{
				m_loaded = false;
				return retcode;
			}
			m_iTile = iTile;
			m_jTile = jTile;
			m_kTile = kTile;
			m_tileRect = m_file.GetTileRect(SeisFile.SeisAspectType.timesliceAspect, iTile, jTile);
			m_tileStartSample = m_svStartSample + kTile * m_zTileSize;
			m_loaded = true;
			return 0;
		}

		/// <summary>
		/// The raw sample at a point of the loaded tile, on the +-127 scale that the trace max
		/// turns back into amplitude (value*max/127): byte and float samples as stored, short
		/// samples divided by 256.
		/// </summary>
		public void MoveRawSample(int iline, int xline, int sample, out float value)
		{
			value = RawSample(SampleIndex(iline, xline, sample));
		}

		/// <summary>
		/// Writes the amplitudes at one file sample into slice[i - offsetI][j - offsetX] for the
		/// traces of subsetRect that this tile holds inside the grid: raw*max/127, NaN for dead
		/// traces. Other cells of the slice are not touched.
		/// </summary>
		public void MoveSamples(IndexRect subsetRect, int sample, float[][] slice, int offsetI, int offsetX)
		{
			IndexRect validRect = IndexRect.Intersect(IndexRect.Intersect(subsetRect, m_tileRect), m_gridRect);
			if (validRect.IsEmpty)
				return;
			for (int i = validRect.StartI; i <= validRect.EndI; i++)
			{
				float[] row = slice[i - offsetI];
				for (int j = validRect.StartJ; j <= validRect.EndJ; j++)
				{
					row[j - offsetX] = ScaledSample(i, j, sample);
				}
			}
		}

		/// <summary>
		/// The raw samples (see MoveRawSample) of every trace of the tile at one file sample, row
		/// by row: inline rows of xy crosslines each. Stops early when values is shorter.
		/// </summary>
		public void MoveRawSamples(int sample, float[] values)
		{
			int lk = sample - m_tileStartSample;
			int count = Math.Min(values.Length, m_xyTileSize * m_xyTileSize);
			for (int n = 0; n < count; n++)
			{
				values[n] = RawSample(n * m_zTileSize + lk);
			}
		}

		/// <summary>
		/// The sample at a point of the loaded tile: raw (see MoveRawSample) when raw is true,
		/// otherwise the amplitude raw*max/127, NaN for a dead trace.
		/// </summary>
		public float GetSample(int iline, int xline, int sample, bool raw)
		{
			if (raw)
				return RawSample(SampleIndex(iline, xline, sample));
			return ScaledSample(iline, xline, sample);
		}

		private float ScaledSample(int iline, int xline, int sample)
		{
			if (!m_file.LiveTrace(iline, xline))
				return float.NaN;
			return RawSample(SampleIndex(iline, xline, sample)) * m_file.GetMaxTraceScalars(iline, xline) / 127f;
		}

		/// <summary>
		/// Index of a sample in the loaded tile; throws when the tile does not hold the point.
		/// </summary>
		private int SampleIndex(int iline, int xline, int sample)
		{
			if (!PointInRange(iline, xline, sample))
				throw new ArgumentOutOfRangeException("iline, xline, sample", "The point is not in the loaded tile");
			int li = iline - m_tileRect.StartI;
			int lj = xline - m_tileRect.StartJ;
			int lk = sample - m_tileStartSample;
			return (li * m_xyTileSize + lj) * m_zTileSize + lk;
		}

		private float RawSample(int index)
		{
			switch (m_sampleFormat)
			{
				case SeismicEnums.SampleFormatType.Byte:
					return (sbyte)m_samples[index];
				case SeismicEnums.SampleFormatType.Short:
					return BitConverter.ToInt16(m_samples, index * 2) / 256f;
				default:
					return BitConverter.ToSingle(m_samples, index * m_sampleSize);
			}
		}
	}
}
