/*
 * Reads and writes 3D horizon picks kept in one stream of a structured-storage file.
 * CALLEREL3DHorizonPickFile opens the storage and the stream chosen by the surface type, checks
 * open and read-only state, applies the shift value and raises change events. PickFile3D handles
 * the byte layout: a 400-byte header followed by fixed-size tiles of 4-byte pick words. Rectangle
 * reads and writes are split by tile; for each tile touched, the intersecting part is copied
 * between the caller's array and one reusable tile buffer, which is written back whole. Open must
 * run before any pick access, because it loads the header that every offset calculation uses.
 */
using System;
using System.Runtime.InteropServices;

using System.IO;

using System.Collections.Generic;

using nsStructStorage;
using callerel.datatypes.coordsys;
using callerel.datatypes.surface;
using callerel.generics.intervals;
using callerel.datatypes.exceptions;

using System.ComponentModel;
using System.Collections;
using callerel.datatypes.geometry;

// This is the data represetation of the feature pick file.
namespace callerel.datatypes.horizons
{
	/// <summary>
	/// Maps survey (iline, xline) positions to byte offsets in the pick stream and moves pick words
	/// between the stream and callers. SerializeMetadata(true) must load the header fields before
	/// any other call, because offsets and tile sizes come from them.
	/// </summary>
	internal class PickFile3D
	{
		protected System.Runtime.InteropServices.ComTypes.IStream m_stream;
		public	int m_versionNumber;
		public  int m_numTiles;
		public	int m_numTilesPerRow;
		public  int m_numTilesPerColumn;
		public  IndexRect m_range; 
		public  int m_multiplier;
		public float m_divider = 1.0f;
		public  int m_rowTileDimension;
		public  int m_columnTileDimension;
		public  bool m_extremesValid;
		public  int m_minValue;
		public  int m_maxValue;
		public  double m_aveSum;
		public  float m_aveCount;
		public	string m_description;

		/// <summary>
		/// Pick data always begins at byte 400, whatever the header's content length, so every
		/// offset below adds this.
		/// </summary>
		private static	int _headerLen  = 400;
		private static	int _pickLen = 4;
		private byte[]	 m_pickBits = new byte[_pickLen];
		/// <summary>
		/// Bytes in one tile, computed from the header as 4 * rowTileDimension *
		/// columnTileDimension.
		/// </summary>
		private int		 m_tileByteLen;
		/// <summary>
		/// The single tile buffer shared by LoadTile, SaveTile, LoadFromTile, SaveToTile and
		/// EraseTile. Each load or fill overwrites it and its range, so only one tile is held at a
		/// time.
		/// </summary>
		private PickTile m_tile;


		private class PickTile
		{
			public byte[]	m_data;
			public IndexRect	m_range;
			public PickTile(int numWords)
			{
				m_data = new byte[numWords * PickFile3D._pickLen];
			}
		}
		private enum STREAM_SEEK : int
		{
			STREAM_SEEK_SET = 0,
				STREAM_SEEK_CUR = 1,
				STREAM_SEEK_END = 2
		}
			
		public PickFile3D(System.Runtime.InteropServices.ComTypes.IStream stream)
		{
			m_stream = stream;
		}

		/// <summary>
		/// Only the loading direction does anything; passing false reads and writes nothing. Fields
		/// are read with BinaryReader in a fixed order, with the description as a length-prefixed
		/// string, so this order must match the file's layout exactly.
		/// </summary>
		public void SerializeMetadata(bool isLoading)
		{
			if (isLoading) {
				m_stream.Seek(0L, (int)STREAM_SEEK.STREAM_SEEK_SET, IntPtr.Zero);
				byte[] bytes = new byte[_headerLen];
				// Pins the buffer while the native stream read fills it, then frees the pin right
				// after.
				System.Runtime.InteropServices.GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
				m_stream.Read(bytes, bytes.Length, IntPtr.Zero);
				handle.Free();
				MemoryStream ms = new MemoryStream(bytes);
				BinaryReader br = new BinaryReader(ms);
				m_versionNumber = br.ReadInt32();
				m_description = br.ReadString();
				m_numTilesPerRow = br.ReadInt32();
				m_numTilesPerColumn = br.ReadInt32();
				m_numTiles = br.ReadInt32();
				int is1 = br.ReadInt32();
				int js1 = br.ReadInt32();
				int is2 = br.ReadInt32();
				int js2 = br.ReadInt32();
				m_range = new IndexRect(is1, js1, is2, js2);
				m_multiplier = br.ReadInt32();
				m_rowTileDimension = br.ReadInt32();
				m_columnTileDimension = br.ReadInt32();
				// Rejecting non-positive dimensions and a tile byte size above int.MaxValue keeps
				// the later division and buffer-size arithmetic from dividing by zero or
				// overflowing. The product is formed in long for this check.
				if (m_rowTileDimension <= 0 || m_columnTileDimension <= 0 ||
					(long)_pickLen * m_rowTileDimension * m_columnTileDimension > int.MaxValue) {
					throw new InvalidDataException("Invalid tile dimensions in pick file header");
				}
				m_tileByteLen = _pickLen * m_rowTileDimension * m_columnTileDimension;
				// Drops any tile buffer sized for an earlier header, so the next load allocates
				// one of the new size.
				m_tile = null;
				// The extremes flag is stored as an int, and any nonzero value means true.
				m_extremesValid = br.ReadInt32() == 0 ? false : true;
				m_minValue = br.ReadInt32();
				m_maxValue = br.ReadInt32();
				m_aveSum = br.ReadDouble();
				m_aveCount = (float)br.ReadInt32();
			}
		}

		/// <summary>
		/// Reads one 4-byte word at the pick's offset and reinterprets it as a uint in machine byte
		/// order. PickFileUtil then extracts the auto-pick flag and scales the value with
		/// m_multiplier. No shift is applied at this level.
		/// </summary>
		public unsafe float GetPick(int iline, int xline, out bool isAutopicked)
		{
			int offset = GridToFileOffset(iline, xline);
			m_stream.Seek((long)offset, (int)STREAM_SEEK.STREAM_SEEK_SET, IntPtr.Zero);
			m_stream.Read(m_pickBits, m_pickBits.Length, IntPtr.Zero);
			uint value;
			fixed (byte* p = &m_pickBits[0]) {
				value = *(uint*)p;
			}
			isAutopicked = PickFileUtil.GetIsAutoPickBit(value);
			return PickFileUtil.GetValue(value, m_multiplier);
		}

		/// <summary>
		/// Encodes the value and flag into one word through PickFileUtil and overwrites those 4
		/// bytes in place. Nothing is committed here; the caller commits the stream.
		/// </summary>
		public unsafe void SetPick(int iline, int xline, float value, bool isAutopicked)
		{
			int offset = GridToFileOffset(iline, xline);
			m_stream.Seek((long)offset, (int)STREAM_SEEK.STREAM_SEEK_SET, IntPtr.Zero);
			uint uvalue = 0;
			PickFileUtil.SetValue(ref uvalue, value, m_multiplier, isAutopicked);
			fixed (byte* p = &m_pickBits[0]) {
				*(int*)p = (int)uvalue;
			}
			m_stream.Write(m_pickBits, m_pickBits.Length, IntPtr.Zero);
		}

		/// <summary>
		/// The offset is the header, plus the whole tiles before this one, plus the picks before
		/// this one inside its tile. With the example under SurveyPt2TileIndices and 4x8 tiles of
		/// 128 bytes: 400 + 5*128 + 25*4 = 1140.
		/// </summary>
		private int GridToFileOffset(int iline, int xline)
		{
			int tileDex;
			int pickDex;
			SurveyPt2TileIndices(iline, xline, out tileDex, out pickDex);
			return _headerLen + tileDex * m_tileByteLen + pickDex * _pickLen;
		}

		/// <summary>
		/// Tiles are numbered with the xline tile index varying fastest, and picks inside a tile
		/// with xline fastest. m_columnTileDimension is a tile's iline extent and
		/// m_rowTileDimension its xline extent. Example: with range start (10,20), 4x8 tiles and 3
		/// tiles per row, point (17,37) gives offsets 7 and 17, tile (1,2), tileIndex 1*3+2 = 5,
		/// in-tile offsets 3 and 1, and pickIndex 3*8+1 = 25.
		/// </summary>
		private void SurveyPt2TileIndices(int iline, int xline, out int tileIndex, out int pickIndex)
		{
			int ioffset = iline - m_range.StartI;
			int joffset = xline - m_range.StartJ;
			int iTileDex = ioffset / m_columnTileDimension;
			int jTileDex = joffset / m_rowTileDimension;
			tileIndex = iTileDex * m_numTilesPerRow + jTileDex;
			int iTileOffset = ioffset - iTileDex * m_columnTileDimension;
			int jTileOffset = joffset - jTileDex * m_rowTileDimension;
			pickIndex = iTileOffset * m_rowTileDimension + jTileOffset;
		}

		/// <summary>
		/// Gives the same tile position SurveyPt2TileIndices computes, as separate iline and xline
		/// tile indices instead of a flat index.
		/// </summary>
		public void GetTileIndices(int iline, int xline, out int iTileDex, out int xTileDex)
		{
			iTileDex = (iline - m_range.StartI) / m_columnTileDimension;
			xTileDex = (xline - m_range.StartJ) / m_rowTileDimension;
		}

		/// <summary>
		/// Example: with range start (10,20) and tiles of 4 ilines by 8 xlines, tile (1,2) covers
		/// ilines 14..17 and xlines 36..43.
		/// </summary>
		public IndexRect GetTileRect(int iTileDex, int xTileDex)
		{
			// The full tile will always be returned. It is the responsibility of the caller to check the subset provided lies within bounds.
			int startI = m_range.StartI + iTileDex*m_columnTileDimension;
			int startJ = m_range.StartJ + xTileDex*m_rowTileDimension;
			return new IndexRect(startI, startJ, startI + m_columnTileDimension - 1, startJ + m_rowTileDimension - 1);
		}

		/// <summary>
		/// m_tile.m_range must already be set for the target tile. The differences are taken in
		/// long so extreme indices cannot overflow before the bounds test.
		/// </summary>
		private void CheckFillRect(IndexRect fillRect)
		{
			long iStart = (long)fillRect.StartI - m_tile.m_range.StartI;
			long iEnd = (long)fillRect.EndI - m_tile.m_range.StartI;
			long jStart = (long)fillRect.StartJ - m_tile.m_range.StartJ;
			long jEnd = (long)fillRect.EndJ - m_tile.m_range.StartJ;
			if (iStart < 0 || jStart < 0 || iEnd >= m_columnTileDimension || jEnd >= m_rowTileDimension) {
				throw new ArgumentOutOfRangeException("fillRect", "Fill rectangle lies outside the tile");
			}
		}

		/// <summary>
		/// Allocates the buffer on first use, then reads the whole tile from the stream at the
		/// offset of its first pick. The previous buffer contents are lost.
		/// </summary>
		public void LoadTile(int iTileDex, int xTileDex)
		{
			if (m_tile == null)
			{
				m_tile = new PickTile(m_rowTileDimension * m_columnTileDimension);
			}
			m_tile.m_range = GetTileRect( iTileDex, xTileDex);
			int seekPos = GridToFileOffset(m_tile.m_range.StartI, m_tile.m_range.StartJ);
			m_stream.Seek((long)seekPos, (int)STREAM_SEEK.STREAM_SEEK_SET, IntPtr.Zero);
				m_stream.Read(m_tile.m_data, m_tile.m_data.Length, IntPtr.Zero);
		}

		/// <summary>
		/// Writes the whole buffer to the given tile's position, so whatever the buffer holds for
		/// picks outside a fill rectangle is written as well.
		/// </summary>
		public void SaveTile(int iTileDex, int xTileDex)
		{
			if (m_tile == null) {
				throw new ArgumentException("Cannot save a non-existent tile");
			}
			m_tile.m_range = GetTileRect( iTileDex, xTileDex);
			int seekPos = GridToFileOffset(m_tile.m_range.StartI, m_tile.m_range.StartJ);
			m_stream.Seek((long)seekPos, (int)STREAM_SEEK.STREAM_SEEK_SET, IntPtr.Zero);
				m_stream.Write(m_tile.m_data, m_tile.m_data.Length, IntPtr.Zero);
		}

		/// <summary>
		/// Loads data for a subset from a tile which is loaded or will be loaded
		/// </summary>
		public unsafe void LoadFromTile(int iTileDex, int xTileDex, IndexRect fillRect, int iOffset, int jOffset, 
			float[][] picks, BitSurface isAutoPicked, float shiftValue, BitSurface pickLoadMask)
		{
			// The tile is read from the stream on every call, even when the same tile was just
			// loaded.
			LoadTile(iTileDex, xTileDex);
			CheckFillRect(fillRect);
			int iTileStart = m_tile.m_range.StartI;
			int xTileStart = m_tile.m_range.StartJ;
			fixed (byte *p = &m_tile.m_data[0])
			{
				uint *pTile = (uint *)p;
				for (int I = fillRect.StartI; I <= fillRect.EndI; I++)
				{
					// Index of the first filled pick in this tile row. With tile start (14,36),
					// fill start (15,37) and 8 xlines per tile it is 1*8+1 = 9, and it then steps
					// by one per xline.
					int tileIn = (I - iTileStart) * m_rowTileDimension + (fillRect.StartJ - xTileStart);
					for (int J = fillRect.StartJ; J <= fillRect.EndJ; J++)
					{
						// The mask is indexed by survey position, while picks and the autopick
						// flags are indexed after subtracting iOffset and jOffset. Masked-out
						// positions leave the caller's array untouched.
						if (pickLoadMask == null || pickLoadMask[I,J])
						{
							uint pickVal = pTile[tileIn];
							picks[I - iOffset][J - jOffset] = PickFileUtil.GetValue(pickVal, m_multiplier) + shiftValue;
							if (isAutoPicked != null) {
								isAutoPicked[I - iOffset, J - jOffset] = PickFileUtil.GetIsAutoPickBit(pickVal);
							}
						}
						tileIn++;
					}
				}
			}
		}

		/// <summary>
		/// Saves data for a subset from a tile which is loaded or will be loaded
		/// </summary>
		public unsafe void SaveToTile(int iTileDex, int xTileDex, IndexRect fillRect, int iOffset, int jOffset, 
			float[][] picks, BitSurface isAutoPicked, float shiftValue, BitSurface pickSaveMask)
		{
			// Unlike LoadFromTile, this does not read the tile. Positions outside fillRect or
			// masked out keep whatever the buffer already holds, and SaveTile writes them back;
			// callers that must keep existing picks load the tile first.
			if (m_tile == null){
				m_tile = new PickTile(m_rowTileDimension * m_columnTileDimension);
			}
			m_tile.m_range = GetTileRect(iTileDex, xTileDex);
			CheckFillRect(fillRect);
			int iTileStart = m_tile.m_range.StartI;
			int xTileStart = m_tile.m_range.StartJ;
			fixed (byte *p = &m_tile.m_data[0])
			{
				uint *pTile = (uint *)p;
				uint pickVal = 0;
				for (int I = fillRect.StartI; I <= fillRect.EndI; I++)
				{
					int tileIn = (I - iTileStart) * m_rowTileDimension + (fillRect.StartJ - xTileStart);
					for (int J = fillRect.StartJ; J <= fillRect.EndJ; J++)
					{
						if (pickSaveMask == null || pickSaveMask[I, J]) {
							// The shift is removed before storing, which reverses LoadFromTile
							// adding it. A null isAutoPicked stores every pick as not autopicked.
							float storedPick = picks[I - iOffset][J - jOffset] - shiftValue;
							PickFileUtil.SetValue(ref pickVal, storedPick, m_multiplier, isAutoPicked != null && isAutoPicked[I - iOffset, J - jOffset]);
							pTile[tileIn] = pickVal;
						}
						tileIn++;
					}
				}
			}
			SaveTile(iTileDex, xTileDex);
		}

		public unsafe void EraseTile(int iTileDex, int xTileDex, IndexRect fillRect, bool eraseOnlyAutopicks, BitSurface eraseMask)
		{
			LoadTile(iTileDex, xTileDex);
			CheckFillRect(fillRect);
			int iTileStart = m_tile.m_range.StartI;
			int xTileStart = m_tile.m_range.StartJ;
			fixed (byte *p = &m_tile.m_data[0])
			{
				uint *pTile = (uint *)p;
				for (int I = fillRect.StartI; I <= fillRect.EndI; I++)
				{
					int tileIn = (I - iTileStart) * m_rowTileDimension + (fillRect.StartJ - xTileStart);
					for (int J = fillRect.StartJ; J <= fillRect.EndJ; J++)
					{
						// Ignore locations not masked in
						if (eraseMask == null || eraseMask[I,J])
						{
							// Erasing writes a word of 0. With eraseOnlyAutopicks set, only words
							// whose auto-pick bit is set are cleared; otherwise every masked-in
							// position in the fill rectangle is cleared.
							if (!eraseOnlyAutopicks || (eraseOnlyAutopicks && PickFileUtil.GetIsAutoPickBit(pTile[tileIn])))
							{
								pTile[tileIn] = 0;
							}
						}
						tileIn++;
					}
				}
			}
			// The whole tile is written back, cleared positions included; the caller commits the
			// stream.
			SaveTile(iTileDex, xTileDex);
		}
	}

	/// <summary>
	/// Public horizon pick file. It wraps the storage file, keeps the open and read-only state, and
	/// converts between stored and shifted picks, where stored = given - ShiftValue. After each
	/// write it raises PropertyChanged with the changed range and value interval.
	/// </summary>
	public class CALLEREL3DHorizonPickFile : IHorizonPickFile3D, IHorizon3DRead, IDisposable, IHorizon3DWrite, INotifyPropertyChanged
	{
		/// <summary>
		/// Indexed by the surface type's integer value, so only the values 0, 1 and 2 select a
		/// stream.
		/// </summary>
		private static string[] m_streamNames = new string[] { "TIME", "VELOCITY", "DEPTH" };

		private StructStorage m_sStorage;
		private System.Runtime.InteropServices.ComTypes.IStream m_dataStream;
		private PickFile3D m_pickFile;
		private bool m_anyValuesSet;
		private string m_fullPath;
		private GridGeometry m_geometry;
		private float m_shiftValue;
		private PickSurfaceType m_surfType;
		private bool m_isReadOnly;

		public event PropertyChangedEventHandler PropertyChanged;

		public CALLEREL3DHorizonPickFile(string fileName, PickSurfaceType type)
		{
			m_fullPath = fileName;
			m_surfType = type;
		}

		public bool AnyValuesSet
		{
			get { return m_anyValuesSet; }
			set { m_anyValuesSet = value; }
		}

		public bool IsOpen
		{
			get { return m_sStorage != null && m_dataStream != null; }
		}

		public bool IsReadOnly
		{
			get { return m_isReadOnly; }
		}

		public string FullPath
		{
			get { return m_fullPath; }
			set { m_fullPath = value; }
		}

		public GridGeometry Geometry
		{
			get {
				// With no geometry set, an open file yields a unit-spacing grid sized to the
				// header's pick range, built fresh on each get. A closed file with no geometry
				// returns null.
				if (m_geometry == null && IsOpen) {
					return new GridGeometry(m_pickFile.m_range.NumI, m_pickFile.m_range.NumJ, 0.0, 0.0, 1.0, 1.0, 0.0, 0.0, null, null);
				}
				return m_geometry;
			}
			set { m_geometry = value; }
		}

		public float ShiftValue
		{
			get { return m_shiftValue; }
			set { m_shiftValue = value; }
		}

		public string StreamName
		{
			get { return m_streamNames[(int)m_surfType]; }
		}

		public PickSurfaceType SurfaceType
		{
			get { return m_surfType; }
			set { m_surfType = value; }
		}

		/// <summary>
		/// Releases the COM stream before closing its storage, then clears both fields. IsOpen then
		/// turns false, and a second call does nothing.
		/// </summary>
		public void Close()
		{
			if (m_dataStream != null) {
				Marshal.ReleaseComObject(m_dataStream);
			}
			if (m_sStorage != null) {
				m_sStorage.Close();
			}
			m_dataStream = null;
			m_sStorage = null;
		}

		public void Create(string fileName, PickSurfaceType surfaceType)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// The read-only choice is recorded first so later writes are refused. The storage opens,
		/// then the stream named by SurfaceType, and the header loads immediately, so SurfaceType
		/// must be set before opening.
		/// </summary>
		public void Open(bool readOnly)
		{
			if (m_fullPath == null || m_fullPath.Length == 0) {
				throw new FileNotFoundException("The requested pickfile has not been named");
			}
			m_isReadOnly = readOnly;
			uint mode = (uint)(readOnly ? 0x10 : 0x210042);
			m_sStorage = new StructStorage();
			uint result = m_sStorage.OpenStorageEx(m_fullPath, mode, 0u, 0u, IntPtr.Zero);
			if (result != 0u) {
				throw new StructuredStorageException("Could not open horizon pick file: " + m_fullPath);
			}
			if (!m_sStorage.OpenStream(out m_dataStream, StreamName, mode)) {
				throw new StructuredStorageException("Could not open horizon data stream: " + StreamName);
			}
			m_pickFile = new PickFile3D(m_dataStream);
			m_pickFile.SerializeMetadata(true);
		}

		/// <summary>
		/// Example: with ShiftValue 100 and a stored pick of 1400, this returns 1500.
		/// </summary>
		public float GetPick(int iline, int xline, out bool isAutoPicked)
		{
			if (!IsOpen) {
				throw new IOException("The pickfile is not open");
			}
			float pick = m_pickFile.GetPick(iline, xline, out isAutoPicked);
			pick += m_shiftValue;
			return pick;
		}

		/// <summary>
		/// Reads one pick at a time, with a seek per point. picks must have at least as many slots
		/// as ixList; isAutoPickedArray, if given, receives each flag at the same position.
		/// </summary>
		public void GetPicks(IList<Index2> ixList, IList<float> picks, BitArray isAutoPickedArray)
		{
			if (!IsOpen) {
				throw new IOException("The pickfile is not open");
			}
			if (ixList.Count > picks.Count) {
				throw new ArgumentOutOfRangeException("Pick array not large enough to hold requested index list");
			}
			bool isAuto;
			for (int i = 0; i < ixList.Count; i++) {
				picks[i] = GetPick(ixList[i].i, ixList[i].j, out isAuto);
				if (isAutoPickedArray != null) {
					isAutoPickedArray[i] = isAuto;
				}
			}
		}

		public void GetPicks(IndexRange range, float[][] picks, BitSurface isAutoPickedMask)
		{
			if (!IsOpen) {
				throw new IOException("PickFile not open");
			}
			if (picks == null) {
				throw new ArgumentNullException("picks");
			}
			if (isAutoPickedMask != null) {
				if (isAutoPickedMask.NumI != picks.Length || isAutoPickedMask.NumJ != picks[0].Length) {
					throw new ArgumentException("Pick array and autopick bit mask must have same dimensions");
				}
			}
			// Only rectangular ranges are handled here; a range given as a point list is rejected.
			if (range.PtList != null) {
				throw new ArgumentException("Wrong function. Use GetPicks(IList<Index> ixList, float[] picks) for a 1-D slice of picks");
			}
			// The view supplies the offsets that turn survey indices into indices of the picks
			// array. A shape that fits no known view type is refused.
			GeoRefSurfaceView view = new GeoRefSurfaceView(Geometry, new IndexRect(range), picks);
			if (view.ViewType == GridSurfView.None) {
				throw new ArgumentException("The slice doesn't match one of the pre-determined surface view types");
			}
			int iOffset = view.OffsetI;
			int jOffset = view.OffsetJ;
			IndexRect rect = new IndexRect(range);
			int iStartTile, jStartTile;
			// The first and last tiles come from the rectangle's two corners, and every tile
			// between them is visited. Each tile is clipped to the rectangle and skipped when they
			// do not overlap.
			m_pickFile.GetTileIndices(rect.StartI, rect.StartJ, out iStartTile, out jStartTile);
			int iEndTile, jEndTile;
			m_pickFile.GetTileIndices(rect.EndI, rect.EndJ, out iEndTile, out jEndTile);
			IndexRect tiles = new IndexRect(iStartTile, jStartTile, iEndTile, jEndTile);
			foreach (Index2 tile in tiles) {
				IndexRect tileRect = m_pickFile.GetTileRect(tile.i, tile.j);
				IndexRect fillRect = IndexRect.Intersect(tileRect, rect);
				if (!fillRect.IsEmpty) {
					m_pickFile.LoadFromTile(tile.i, tile.j, fillRect, iOffset, jOffset, picks, isAutoPickedMask, m_shiftValue, range.Mask);
				}
			}
		}

		public void ErasePicks(IndexRange range, bool eraseOnlyAutopicks)
		{
			if (!IsOpen) {
				throw new IOException("PickFile not open");
			}
			if (IsReadOnly) {
				throw new IOException("Pick file is read-only");
			}
			IndexRect rect = new IndexRect(range);
			int iStartTile, jStartTile;
			m_pickFile.GetTileIndices(rect.StartI, rect.StartJ, out iStartTile, out jStartTile);
			int iEndTile, jEndTile;
			m_pickFile.GetTileIndices(rect.EndI, rect.EndJ, out iEndTile, out jEndTile);
			IndexRect tiles = new IndexRect(iStartTile, jStartTile, iEndTile, jEndTile);
			foreach (Index2 tile in tiles) {
				IndexRect tileRect = m_pickFile.GetTileRect(tile.i, tile.j);
				IndexRect fillRect = IndexRect.Intersect(tileRect, rect);
				if (!fillRect.IsEmpty) {
					m_pickFile.EraseTile(tile.i, tile.j, fillRect, eraseOnlyAutopicks, range.Mask);
				}
			}
			// Commits once, after all tiles have been written.
			m_dataStream.Commit(0);
			// The handler is copied to a local so that an unsubscribe between the null check and
			// the call cannot leave it null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				handler(this, new Horizon3DPickChangedEventArgs(eraseOnlyAutopicks ? "EraseAutoPicks" : "ErasePicks", range, null));
			}
		}

		public void SetPick(int iline, int xline, float value, bool isAuotPicked)
		{
			if (!IsOpen) {
				throw new IOException("PickFile not open");
			}
			if (IsReadOnly) {
				throw new IOException("Pick file is read-only");
			}
			// Stores value minus ShiftValue so that GetPick returns the same value. The event
			// reports a one-cell range and an interval holding just that value.
			m_pickFile.SetPick(iline, xline, value - m_shiftValue, isAuotPicked);
			m_dataStream.Commit(0);
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				Index start = new Index(new int[] { iline, xline });
				Index end = new Index(new int[] { iline, xline });
				IndexRange changed = new IndexRange(start, end, new Index(new int[] { 1, 1 }));
				handler(this, new Horizon3DPickChangedEventArgs("SetPicks", changed, new Interval<float>(value, value)));
			}
		}

		public void SetPicks(IList<Index2> ixList, IList<float> picks, BitArray isAutopickedArray)
		{
			if (!IsOpen) {
				throw new IOException("PickFile not open");
			}
			if (IsReadOnly) {
				throw new IOException("Pick file is read-only");
			}
			if (ixList.Count > picks.Count) {
				throw new ArgumentException("iline/xline list length cannot exceed pick list length");
			}
			// A null flag array stores every pick as not autopicked.
			if (isAutopickedArray != null && isAutopickedArray.Count > picks.Count) {
				throw new ArgumentException("Autopick bit array length cannot exceed pick list length");
			}
			for (int i = 0; i < ixList.Count; i++) {
				m_pickFile.SetPick(ixList[i].i, ixList[i].j, picks[i] - m_shiftValue, isAutopickedArray != null && isAutopickedArray[i]);
			}
			m_dataStream.Commit(0);
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				// The event carries no range, only an interval built from all the given picks.
				handler(this, new Horizon3DPickChangedEventArgs("SetPicks", null, new Interval<float>(picks)));
			}
		}

		public void SetPicks(IndexRange range, float[][] picks, BitSurface isAutoPickedMask)
		{
			if (!IsOpen) {
				throw new IOException("PickFile not open");
			}
			if (IsReadOnly) {
				throw new IOException("Pick file is read-only");
			}
			if (isAutoPickedMask != null) {
				if (isAutoPickedMask.NumI != picks.Length || isAutoPickedMask.NumJ != picks[0].Length) {
					throw new ArgumentException("Pick array and autopick bit mask must have same dimensions");
				}
			}
			GeoRefSurfaceView view = new GeoRefSurfaceView(Geometry, new IndexRect(range), picks);
			if (view.ViewType == GridSurfView.None) {
				throw new ArgumentException("The slice doesn't match one of the pre-determined surface view types");
			}
			int iOffset = view.OffsetI;
			int jOffset = view.OffsetJ;
			IndexRect rect = new IndexRect(range);
			int iStartTile, jStartTile;
			m_pickFile.GetTileIndices(rect.StartI, rect.StartJ, out iStartTile, out jStartTile);
			int iEndTile, jEndTile;
			m_pickFile.GetTileIndices(rect.EndI, rect.EndJ, out iEndTile, out jEndTile);
			IndexRect tiles = new IndexRect(iStartTile, jStartTile, iEndTile, jEndTile);
			foreach (Index2 tile in tiles) {
				IndexRect tileRect = m_pickFile.GetTileRect(tile.i, tile.j);
				IndexRect fillRect = IndexRect.Intersect(tileRect, rect);
				if (!fillRect.IsEmpty) {
					// The tile is loaded first because SaveToTile writes the whole buffer. Loading
					// keeps the stored picks outside the fill rectangle and outside the mask.
					m_pickFile.LoadTile(tile.i, tile.j);
					m_pickFile.SaveToTile(tile.i, tile.j, fillRect, iOffset, jOffset, picks, isAutoPickedMask, m_shiftValue, range.Mask);
				}
			}
			m_dataStream.Commit(0);
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) {
				// The interval is built from every entry of picks, whatever the mask.
				Interval<float> interval = new Interval<float>();
				interval.Add(picks);
				handler(this, new Horizon3DPickChangedEventArgs("SetPicks", range, interval));
			}
		}

		/// <summary>
		/// Only closes the file; the path and surface type stay set.
		/// </summary>
		public void Dispose()
		{
			Close();
		}
	}
}
