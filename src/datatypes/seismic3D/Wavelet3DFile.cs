/*
 * Stores seismic traces as encoded MPD atoms and decodes them back into Wigner gathers. Create
 * sizes the file and writes the version at offset 0, then the shared metadata, MPD parameters and
 * 4D geometry, in the order Open reads them back; Open also derives the frequency axis.
 * StoreWavelets copies encoded bytes into one shared ByteSeisTrace and passes it through
 * StoreTrace to the column. Reads fetch those bytes, decode them into an atom book and evaluate it
 * along the fixed dimension over the free range, so SetFixedDim and SetFreeRange must be called
 * first. Flush and Close write the live-trace flags after the trace data.
 */
using System;
using System.Collections;
using System.IO;

using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.interpretation;
using callerel.datatypes.seismic;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Summary description for Nugget seismic *.3D files.
	/// </summary> 
	internal class Wavelet3DFile : SeisFile
	{
		/// <summary>
		/// Offset to reserve space for various file metadata
		/// </summary>
		private const int kMetaOffset = 5000;

		/// <summary>
		/// The current version number. Under Unix these must store CStrings,
		/// so adding a long string requires a new version tag or some other
		/// method of dealing with forwards and backwards compatability.
		/// </summary>
		private static int	  kVersion = 1;
		/// <summary>
		/// The version stored in this file.
		/// </summary>
		private int     m_curVersion;
		/// <summary>
		/// Every encode-length and decode call below reads these parameters; Create assigns them
		/// and Open reads them from the file, so they are null before either runs.
		/// </summary>
		private MPD.MPParams m_params;
		/// <summary>
		/// Shared buffer reused by StoreWavelets, RetrieveTraceFast and GetGather; AllocByteTrace
		/// creates it once.
		/// </summary>
		private ByteSeisTrace m_trace;
		/// <summary>
		/// Decode book built once by GetDecodeBook; each decode overwrites its atoms.
		/// </summary>
		private MPD.AtomBook m_book;

		/// <summary>
		/// Full 4D geometry, the 3D volume plus NumM steps along the W axis; m_geom instead
		/// describes the encoded cube written to disk.
		/// </summary>
		private Volume4DGeometry m_vol4DGeom;

		//4D Wavelet only
		private float[] m_frequencies;
		/// <summary>
		/// Sample positions along the free axis, filled by SetFreeRange and passed to the Wigner
		/// gather calls in DecodeFixed; null until SetFreeRange runs.
		/// </summary>
		private float[] m_freeRange;
		/// <summary>
		/// Axis that DecodeFixed holds constant; only kZValue and kFreq produce output, and any
		/// other value leaves the output trace untouched.
		/// </summary>
		private int m_fixedDim = Wavelet3DFile.kFreq;
		/// <summary>
		/// Value on the fixed axis; NaN makes DecodeFixed use each output trace's m_startSample
		/// instead.
		/// </summary>
		private float m_fixedValue = 10f;

		/// <summary>
		/// Axis codes accepted by SetFixedDim and SetFreeRange.
		/// </summary>
		public static readonly int kIline = 0;
		public static readonly int kXline = 1;
		public static readonly int kZValue = 2;
		public static readonly int kFreq = 3;



		public Wavelet3DFile(string fileName)
		{ 
			m_filename = fileName;
		}

		public MPD.MPParams MPParams
		{
			get { return m_params; }
			set { m_params = value; }
		}

		public Volume4DGeometry Vol4DGeom
		{
			get
			{
				return this.m_vol4DGeom;
			}
			set
			{
				this.m_vol4DGeom = value;
			}
		}

		public float[] Frequencies
		{
			get { return this.m_frequencies; }
		}

		/// <summary>
		/// Builds free-axis positions for indices fStart through fEnd in steps of incr, and reuses
		/// the array when its length already fits. The length is ceil((fEnd-fStart+1)/incr), which
		/// equals the loop count for positive incr: fStart 0, fEnd 9 and incr 2 give 5 entries,
		/// from indices 0, 2, 4, 6 and 8. For kFreq the indices look up m_frequencies, so Open must
		/// run first and fEnd must stay below NumM. For kZValue the indices themselves are stored.
		/// Any other dim writes no entries.
		/// </summary>
		public void SetFreeRange(int fStart, int fEnd, int incr, int dim)
		{
			int size = Convert.ToInt32(Math.Ceiling((double) (fEnd-fStart+1)/incr));
			if(m_freeRange == null || m_freeRange.Length != size)
			{
				m_freeRange = new float[size];
			}
			if(dim == Wavelet3DFile.kFreq)
			{
				int i = fStart;
				int ix=0;
				while (i <= fEnd) 
				{
					m_freeRange[ix] = m_frequencies[i];
					i+=incr;
					ix+=1;
				}
			}
			else if(dim == Wavelet3DFile.kZValue)
			{
				int i = fStart;
				int ix=0;
				while (i <= fEnd) 
				{
					m_freeRange[ix] = i;
					i+=incr;
					ix+=1;
				}
			}
		}

		public void SetFixedDim(int dim, float kValue)
		{
			m_fixedDim = dim;
			m_fixedValue = kValue;
		}
		public void GetFixedDim(out int dim, out float kValue)
		{
			dim = m_fixedDim;
			kValue = m_fixedValue;
		}
		/// <summary>
		/// Describes the gather that DecodeFixed will produce. The header is a fresh copy set to
		/// 32-bit floats, and brickInfo refers to this file's own object. With frequency fixed, the
		/// free axis is z and volGeo copies the 3D volume. With z fixed, the free axis is W, so
		/// volGeo keeps the grid but takes NumM samples starting at GeoWStart with step WInterval.
		/// Any other dim leaves volGeo as passed.
		/// </summary>
		public void GetFixedDimMetadata(ref VolumeGeometry volGeo, 
			ref SeismicHeader header, ref CALLERELSeismic3DBrickInfo brickInfo)
		{
			header = new SeismicHeader();
			header.Copy(m_header);
			header.m_sampleFormat = SeismicEnums.SampleFormatType.sfFloat32Format;
			brickInfo = m_brickInfo;

			if(m_fixedDim == Wavelet3DFile.kFreq)
			{
				volGeo = new VolumeGeometry(this.Vol4DGeom.VolGeom);
				return;
			}
			else if(m_fixedDim == Wavelet3DFile.kZValue)
			{
				volGeo = new VolumeGeometry(this.Vol4DGeom.VolGeom.GridGeom, 
					this.Vol4DGeom.NumM, 
					this.Vol4DGeom.GeoWStart, 
					this.Vol4DGeom.WInterval, 
					this.Vol4DGeom.wUnit);
			}
		}
		
		#region SeisFile API
		/// <summary>
		/// Reads metadata in exactly the order Create wrote it: version, the shared 64-bit metadata
		/// block, MPD parameters, then 4D geometry; changing one side alone misreads every later
		/// field. Live flags are not read here, because EnsureHeadersLoaded loads them on demand.
		/// </summary>
		public override void Open(bool readOnly, bool native64Bit)
		{
			m_readOnly = readOnly;
			if (readOnly)
				m_file = new FileStream(m_filename, FileMode.Open, FileAccess.Read);
			else
				m_file = new FileStream(m_filename, FileMode.Open, FileAccess.ReadWrite);

			//read off the version.
			BinaryReader br = new BinaryReader(m_file);
			m_curVersion = br.ReadInt32();

			Io64BitMetadata(m_file, ref m_geom, ref m_header, ref m_brickInfo, 
				ref m_callerelHeaderEx, true, false);
			// native64Bit not used for this storage format.
			SerializeMpParams( m_file, ref m_params, false);
			SerializeVolume4DGeometry(m_file, ref m_vol4DGeom, false);
			

			m_tsTile = new SeisTile();
			m_tsTile.Initialize( this );

			//compute some useful member variables.
			m_arealRect = new IndexRect(m_geom.GridGeom);
			m_iStart = m_geom.GridGeom.IStart;
			m_numJ = m_geom.GridGeom.NumJ;
			m_jStart = m_geom.GridGeom.JStart;


			m_frequencies = new float[this.Vol4DGeom.NumM];
			// scale equals 2π times ZInterval, and each frequency is (i*WInterval +
			// GeoWStart)*scale. With ZInterval 0.004, WInterval 1 and GeoWStart 0, index 10 gives
			// about 0.251.
			float scale = (float)(2*Math.PI/(1/(this.Vol4DGeom.VolGeom.ZInterval)));
			for(int i=0; i<this.Vol4DGeom.NumM; i++)
			{
				this.m_frequencies[i] = (float)((i*this.Vol4DGeom.WInterval + this.Vol4DGeom.GeoWStart)*scale);
			}

			//indicate that we are good to go
			m_fileOpen = true;
		}


		/// <summary>
		/// Close the file. Any unflushed data will be lost.
		/// </summary>
		public override int Close() 
		{
			// A writable file flushes the column and then the live flags before closing; a
			// read-only file just closes. m_fileOpen ends false either way, and the result is
			// always 0.
			if (m_fileOpen)
			{
				if (!m_readOnly) 
				{
					if (m_column != null)
						m_column.Flush();
					Flush();
				}

				m_file.Close();
			}
			m_fileOpen = false;
			
			return 0;
		}

		/// <summary>
		/// Flush dirty header blocks to disk.
		/// </summary>
		public override bool Flush()
		{
			// Writes only the live-trace flag words, placed right after the trace data region;
			// returns false without writing when the file is closed or read-only.
			if (!m_fileOpen)
				return false;

			if (m_readOnly)
				return false;

			int headerDataSizes = 0;
			long traceDataSize = 0;
			int liveHeaderBlkSize = 0;
			CalcSizes( out headerDataSizes, out traceDataSize, out liveHeaderBlkSize );

			// Move to place to write live flags.
			m_file.Seek( traceDataSize + headerDataSizes, SeekOrigin.Begin );
			
			BinaryWriter writer = new BinaryWriter( m_file );
			for ( int i=0; i<m_liveTraceFlagBlk.Length; ++i )
				writer.Write( m_liveTraceFlagBlk[i] );

			m_file.Flush();
			return true;
		}

		/// <summary>
		/// Create a new file.
		/// </summary>
		/// <param name="vol4DGeom">Geometry of the output survey.</param>
		public bool Create( string fileName,  
			Volume4DGeometry vol4DGeom,
			SeismicHeader header, 
			CALLERELSeismicHeaderEx callerelHeader, 
			MPD.MPParams mpInfo)
		{
			// Create writes metadata only and closes the stream at the end, so Open must be called
			// before traces are stored or read.
			m_params = mpInfo;

			m_header = header;
			// Stored samples are the encoded bytes, so the on-disk format is byte even though
			// GetTraceFormatType reports floats for decoded output.
			m_header.m_sampleFormat = SeismicEnums.SampleFormatType.sfSVByteFormat;
			m_callerelHeaderEx = callerelHeader;

			m_vol4DGeom = vol4DGeom;
			//m_geom assign cube size for a single compreesed wavelets for each trace
			m_geom = GenerateCubeGeom(vol4DGeom, mpInfo);

			m_brickInfo = new CALLERELSeismic3DBrickInfo();
			m_brickInfo.m_svStartSample = 0;
			m_brickInfo.m_optimizationType = SeismicEnums.OptimizationType.otTimeSlices;
			m_brickInfo.m_brickDims.m_xyTileSize = 32;
			// One z tile spans the whole encoded trace, so each 32 by 32 tile column holds
			// complete encoded traces.
			m_brickInfo.m_brickDims.m_zTileSize = m_geom.NumK;

			m_file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
			m_fileOpen = true;
			m_readOnly = false;
			// Sizes the file to the header region plus trace data plus live flags before anything
			// is written.
			AllocateFile(m_file);

			//start the file with the version (to aid serialization).
			m_file.Seek(0, SeekOrigin.Begin);
			BinaryWriter writer = new BinaryWriter( m_file );
			// The version goes first at offset 0, which is where the first ReadInt32 in Open
			// expects it.
			writer.Write( kVersion );


			Io64BitMetadata(m_file, ref m_geom, ref m_header, ref m_brickInfo, ref m_callerelHeaderEx,
				false, false);
			SerializeMpParams( m_file, ref m_params,  true);
			SerializeVolume4DGeometry( m_file, ref m_vol4DGeom, true);
			

			// Must run while m_fileOpen is still true, because AllocHeaderBlocks returns at once
			// on a closed file; passing false marks every trace live in memory.
			AllocHeaderBlocks( false );
			
			// Make sure file is permanent, and hope windows does not complain.
			m_file.Flush();
			m_file.Close();
			m_fileOpen = false;

			return true;
		}
		
		#endregion SeisFile API


		/// <summary>
		/// Respond to request by windows for a file buffer to be allocated. One problem
		/// is that windows refuses to accept file sizes greater that 4 gig.
		/// </summary>
		/// <param name="file">For sand box  -- eventually includes a list of contiguous buffers for large files</param>
		private void AllocateFile( FileStream file ) 
		{
			// compute two big buffer sizes
			int headerDataSizes = 0;
			long traceDataSize = 0;
			int liveHeaderBlkSize = 0;
			CalcSizes( out headerDataSizes, out traceDataSize, out liveHeaderBlkSize );

			// Layout: a fixed 5000-byte metadata region, then the tiled trace data, then the
			// live-flag words.
			long fileEnd = headerDataSizes + traceDataSize + liveHeaderBlkSize;
			file.SetLength( fileEnd );
		}


		private void AllocByteTrace()
		{
			if (m_trace == null)
			{
				m_trace = new ByteSeisTrace();
				// The length matches NumK of the cube from GenerateCubeGeom, so one stored trace
				// holds one complete encoding.
				m_trace.SetLength(MPD.AtomBook.EncodeLength(this.m_params.m_numAtoms, this.m_params.m_storePhase), 0);
			}
		}

		private MPD.AtomBook GetDecodeBook()
		{
			if(this.m_book == null)
			{
				// The atoms are empty GaborAtom placeholders that Decode fills, so the same book
				// serves every later trace without reallocation.
				this.m_book = new MPD.GaborBook();
				System.Collections.Generic.List<MPD.Atom> atomList = new System.Collections.Generic.List<MPD.Atom>(this.m_params.m_numAtoms);
				for(int i=0; i<m_params.m_numAtoms; i++)
				{
					atomList.Add(new MPD.GaborAtom());
				}
				m_book.Atoms = atomList;
			}
			return m_book;
		}

		/// <summary>
		/// Builds independent books, and BuildWaveletTrace builds byte traces sized like the shared
		/// one, for callers of the five-argument RetrieveTraceFast who need their own buffers
		/// instead of m_book and m_trace.
		/// </summary>
		public MPD.AtomBook[] BuildDecodeBooks(int numBooks)
		{
			MPD.AtomBook[] bookArray = new MPD.AtomBook[numBooks];
			for(int j=0; j<bookArray.Length; j++)
			{
				bookArray[j] = new MPD.GaborBook();
				System.Collections.Generic.List<MPD.Atom> atomList = new System.Collections.Generic.List<MPD.Atom>(this.m_params.m_numAtoms);
				for(int i=0; i<m_params.m_numAtoms; i++)
				{
					atomList.Add(new MPD.GaborAtom());
				}
				bookArray[j].Atoms = atomList;
			}
			return bookArray;
		}

		public ByteSeisTrace[] BuildWaveletTrace(int numTraces)
		{
			ByteSeisTrace[] traceArray = new ByteSeisTrace[numTraces];
			for(int j=0; j<traceArray.Length; j++)
			{
				traceArray[j] = new ByteSeisTrace();
				traceArray[j].SetLength(MPD.AtomBook.EncodeLength(this.m_params.m_numAtoms, this.m_params.m_storePhase), 0);
			}
			return traceArray;
		}

		/// <summary>
		/// Compute how large various buffers must be.
		/// </summary>
		private void CalcSizes( out int infoSize, out long dataSize, out int liveHeaderBlkSize ) 
		{
			infoSize = (int)GetSamplesStartOffset();

			int tileSize = GetTileSize();
			GridGeometry grid = m_geom.GridGeom;
			int endIline = grid.IStart + grid.NumI - 1;
			int endXline = grid.JStart + grid.NumJ - 1;

			int stopSample = m_brickInfo.m_svStartSample + m_geom.NumK - 1;
			int iTile, jTile, kTile;
			GetTileIndices( endIline, endXline, stopSample, out iTile, out jTile, out kTile );
			// The tile count on each axis is the last tile's index plus one, and the three counts
			// are multiplied; data bytes are samples per tile times tile count times bytes per
			// sample.
			int numTiles = (iTile+1)*(jTile+1)*(kTile+1);
			
			long tileDataSize = (long)tileSize * numTiles ;
			long dataSampleSize = GetSampleSize();
			dataSize = tileDataSize * dataSampleSize;
			
			int numTraces = grid.NumI * grid.NumJ;
			// Size in bytes of one bit per trace, rounded up to whole 32-bit words: 5000 traces
			// give 1 + 4999/32 = 157 words, or 628 bytes.
			liveHeaderBlkSize = 4 * (1 + (numTraces - 1)/32);
		}

		protected override long GetSamplesStartOffset() 
		{
			return kMetaOffset;
		}

		/// <summary>
		/// Read (or allocate) header blocks
		/// </summary>
		protected override void AllocHeaderBlocks(bool readBlocks)
		{
			if (!m_fileOpen) return;

			int headerDataSizes = 0;
			long traceDataSize = 0;
			int liveHeaderBlkSize = 0;
			CalcSizes( out headerDataSizes, out traceDataSize, out liveHeaderBlkSize );

			// Allocate a buffer even old format that don't have a header, otherwise pain.
			int numLong = liveHeaderBlkSize/4;
			m_liveTraceFlagBlk = new uint[numLong];
			// A new file starts with every trace marked live; an existing file reads the words
			// from just after the trace data.
			if ( !readBlocks ) 
			{
				for ( int i=0; i<numLong; ++i )
					m_liveTraceFlagBlk[i] = 0xffffffff;
			} 
			else
			{
				BinaryReader reader = new BinaryReader( m_file );
				m_file.Seek( headerDataSizes+traceDataSize, SeekOrigin.Begin );
				for ( int i=0; i<numLong; ++i )
					m_liveTraceFlagBlk[i] = reader.ReadUInt32();
			}

			// Init live flags for tiles.
			if ( readBlocks ) 
			{
				// When reading, each timeslice tile is flagged live if any trace in its
				// intersection with the grid is live, indexed row by row with m_nxTiles tiles per
				// row.
				IndexRect grid = new IndexRect(m_geom.GridGeom);
				IndexRect tileRect = GetTileIndexBounds(SeisAspectType.timesliceAspect);

				int numTiles = GetNumTiles();
				m_isLiveTiles = new BitArray( numTiles );
				m_nxTiles = tileRect.NumJ;
				for ( int i=tileRect.StartI; i<=tileRect.EndI; ++i )
					for ( int j=tileRect.StartJ; j<=tileRect.EndJ; ++j )
					{
						DexIter iter = new DexIter( IndexRect.Intersect( grid, GetTileRect( SeisAspectType.timesliceAspect, i, j ) ) );
						m_isLiveTiles[i*m_nxTiles +j] = AnyLiveTraces( iter );
					}
			}
		}
		
		
		/// <summary>
		/// This function is only needed for file build by developers during
		/// course of a project. It allocates the header blocks, which is very
		/// quick, but does not set the flags. Typically this would eac results
		/// in a survery full of dead traces. The work-around is to manually
		/// compute the headers after the bulk insert has completed.
		/// </summary>
		public override void EnsureHeadersLoaded( ) 
		{
			// Loads live flags from the file the first time they are needed after Open.
			if (m_liveTraceFlagBlk ==  null)
				AllocHeaderBlocks(true);
		}

		/// <summary>
		/// Implementation of pure virutal from SeisFile.
		/// </summary>
		public override int StoreTrace(int iline, int xline,  SeisTrace theTrace )
		{
			// Returns 1 without storing unless the base class has trace output enabled. The live
			// flag is set before the column move, and any column result other than mtColErr is
			// reported as mtOK.
			if (!m_gettingTraces) return 1;

			bool inRange = TracePointInBounds(iline,xline);
			if (!inRange) return (int)SeisColumn.MoveTraceResult.mtOutOfRange;

			m_numTracesOutput++;

			bool newLive = theTrace.IsLive();
			SetLiveFlag( iline, xline, newLive );

			SeisColumn.MoveTraceResult result = m_column.MoveTrace(iline, xline, theTrace, true);
			if(result == SeisColumn.MoveTraceResult.mtColErr) 
			{
				return (int)SeisColumn.MoveTraceResult.mtColErr;
			}


			return (int)SeisColumn.MoveTraceResult.mtOK;
		}

		public void StoreWavelets(int iline, int xline, sbyte[] encodedWavelets)
		{
			AllocByteTrace();
			sbyte[] dataPtr = this.m_trace.GetByteDataPtr();

			// Copies exactly one encoded trace length; a longer input is cut off, and a shorter
			// one makes Array.Copy throw.
			System.Array.Copy(encodedWavelets, dataPtr, dataPtr.Length);
			this.StoreTrace(iline, xline, m_trace);
		}


		/// <summary>
		/// Reports floats because decoded gathers are floats, even though the stored samples are
		/// bytes.
		/// </summary>
		public override callerel.datatypes.seismic.SeismicEnums.SampleFormatType GetTraceFormatType()
		{
			return callerel.datatypes.seismic.SeismicEnums.SampleFormatType.sfFloat32Format;
		}
		

		/// <summary>
		/// Field order and types must match between the write and read branches. m_desc must not be
		/// null, because BinaryWriter rejects a null string, and the atom type is stored as an int.
		/// </summary>
		private void SerializeMpParams(FileStream file, ref MPD.MPParams mpInfo, bool isStoring)
		{
			if(isStoring)
			{
				BinaryWriter bw = new BinaryWriter( file );
				bw.Write(mpInfo.m_adaptiveValue);
				bw.Write(mpInfo.m_desc);
				bw.Write(mpInfo.m_dictionarySize);
				bw.Write(mpInfo.m_energyThres);
				bw.Write(mpInfo.m_hiBandLimit);
				bw.Write(mpInfo.m_loBandLimit);
				bw.Write(mpInfo.m_numAtoms);
				bw.Write(mpInfo.m_storePhase);
				bw.Write((int) mpInfo.m_type);
			}
			else
			{
				BinaryReader br = new BinaryReader(file);
				mpInfo = new MPD.MPParams();
				mpInfo.m_adaptiveValue = br.ReadDouble();
				mpInfo.m_desc = br.ReadString();
				mpInfo.m_dictionarySize = br.ReadInt32();
				mpInfo.m_energyThres = br.ReadDouble();
				mpInfo.m_hiBandLimit = br.ReadSingle();
				mpInfo.m_loBandLimit = br.ReadSingle();
				mpInfo.m_numAtoms = br.ReadInt32();
				mpInfo.m_storePhase = br.ReadBoolean();
				mpInfo.m_type = (MPD.Atom.AtomType)br.ReadInt32();
			}
		}

		private void SerializeVolume4DGeometry(FileStream file, ref Volume4DGeometry vol4DGeom, bool isStoring)
		{
			if(isStoring)
			{
				BinaryWriter bw = new BinaryWriter( file );
				VolumeGeometry volGeom = vol4DGeom.VolGeom;
				string datumStr="", projStr="", ellipseStr="";
				volGeom.GridGeom.CoordSys.CTransJrInitStrings(ref datumStr, ref projStr, ref ellipseStr);
				// Null strings become empty because BinaryWriter cannot write null, so reading
				// returns empty strings rather than null.
				if(datumStr == null)
				{
					datumStr = "";
				}
				if(projStr == null)
				{
					projStr = "";
				}
				if(ellipseStr == null)
				{
					ellipseStr = "";
				}

				SeismicZUnit szUnit = volGeom.zUnit;
				SeismicTimeUnit sTimeUnit = volGeom.zUnit.TimeUnit;
				StockLengthUnit sDepthUnit = volGeom.zUnit.DepthUnit as StockLengthUnit;

				StockLengthUnit sXYUnit = volGeom.GridGeom.CurXYUnit as StockLengthUnit;

				bw.Write(volGeom.NumK);
				bw.Write(volGeom.GeoZStart);
				bw.Write(volGeom.ZInterval);
				// Each unit is stored as its enum value, with -1 marking a missing unit; the read
				// branch maps -1 back to null.
				bw.Write(szUnit == null ? -1 : (int)szUnit.Unit);
				bw.Write(sTimeUnit == null ? -1 : (int)sTimeUnit.Unit);
				bw.Write(sDepthUnit == null ? -1 : (int)sDepthUnit.LenUnit);
				bw.Write(sXYUnit == null ? -1: (int)sXYUnit.LenUnit);
				bw.Write(volGeom.GridGeom.Angle);
				bw.Write(volGeom.GridGeom.IStart);
				bw.Write(volGeom.GridGeom.JStart);
				bw.Write(volGeom.GridGeom.NumI);
				bw.Write(volGeom.GridGeom.NumJ);
				bw.Write(volGeom.GridGeom.X);
				bw.Write(volGeom.GridGeom.XInterval);
				bw.Write(volGeom.GridGeom.Y);
				bw.Write(volGeom.GridGeom.YInterval);
				bw.Write(volGeom.GridGeom.Datum);
				bw.Write(datumStr);
				bw.Write(projStr);
				bw.Write(ellipseStr);

				bw.Write(vol4DGeom.NumM);
				bw.Write(vol4DGeom.GeoWStart);
				bw.Write(vol4DGeom.WInterval);
				SeismicZUnit wZUnit = vol4DGeom.wUnit;
				SeismicTimeUnit wTimeUnit = vol4DGeom.wUnit.TimeUnit;
				StockLengthUnit wDepthUnit = vol4DGeom.wUnit.DepthUnit as StockLengthUnit;
				bw.Write(wZUnit == null ? -1 : (int)wZUnit.Unit);
				bw.Write(wTimeUnit == null ? -1 : (int)wTimeUnit.Unit);
				bw.Write(wDepthUnit == null ? -1 : (int)wDepthUnit.LenUnit);
			
			}
			else
			{
				BinaryReader br = new BinaryReader(file);
				int numK =  br.ReadInt32();
				double geoZStart = br.ReadDouble();
				double zInterval = br.ReadDouble();
				int cubeTimeDepth = br.ReadInt32();
				int cubeDomain = br.ReadInt32();
				int cubeDepthDomain = br.ReadInt32();
				int cubeXYDomain = br.ReadInt32();
				double angle = br.ReadDouble();
				int iStart = br.ReadInt32();
				int jStart = br.ReadInt32();
				int numI = br.ReadInt32();
				int numJ = br.ReadInt32();
				double locX = br.ReadDouble();
				double iInterval = br.ReadDouble();
				double locY = br.ReadDouble();
				double jInterval = br.ReadDouble();
				double datum = br.ReadDouble();
				string datumStr = br.ReadString();
				string projStr = br.ReadString();
				string elipseStr = br.ReadString();

				int numM = br.ReadInt32();
				double wStart = br.ReadDouble();
				double wInterval = br.ReadDouble();
				int wtimeDepth = br.ReadInt32();
				int wdomain = br.ReadInt32();
				int wDepthDomain = br.ReadInt32();

				SeismicTimeUnit sTimeUnit = cubeDomain == -1 ? null : new SeismicTimeUnit((SeismicTimeUnit.TimeUnit)cubeDomain);
				StockLengthUnit sDepthUnit = cubeDepthDomain == -1 ? null : new StockLengthUnit((StockLengthUnit.StockLenUnits)cubeDepthDomain);
				StockLengthUnit cubeXYUnit = cubeXYDomain == -1 ? null : new StockLengthUnit((StockLengthUnit.StockLenUnits) cubeXYDomain);

				SeismicZUnit zUnit = cubeTimeDepth == -1 ? null : new SeismicZUnit((SeismicZUnit.ZUnit)cubeTimeDepth, sDepthUnit, sTimeUnit);
				// The coordinate system is rebuilt only from its three init strings.
				callerel.datatypes.coordsys.ICoordSysInfo iCoordSys = new callerel.datatypes.coordsys.CTCoordSysStrings(datumStr, projStr, elipseStr);
				GridGeometry gridGeom = new GridGeometry(numI, numJ, iStart, jStart, locX, locY, iInterval, jInterval, angle, datum,
					iCoordSys, cubeXYUnit);

				VolumeGeometry volGeom = new VolumeGeometry(gridGeom, numK, geoZStart, zInterval, zUnit);

				SeismicTimeUnit wTimeUnit = wdomain == -1 ? null : new SeismicTimeUnit((SeismicTimeUnit.TimeUnit)wdomain);
				StockLengthUnit wDepthUnit = wDepthDomain == -1 ? null : new StockLengthUnit((StockLengthUnit.StockLenUnits) wDepthDomain);
				SeismicZUnit wZUnit = wtimeDepth == -1 ? null : new SeismicZUnit((SeismicZUnit.ZUnit)wtimeDepth, wDepthUnit, wTimeUnit);

				vol4DGeom = new Volume4DGeometry(volGeom, numM, wStart, wInterval, wZUnit);
							
			}
		}

		#region Data Accessor functions


		public override int RetrieveTrace( int iline, int xline, SeisTrace theTrace )
		{
			if (!TracePointInBounds(iline,xline))
			{
				return (int)SeisColumn.MoveTraceResult.mtOutOfRange;
			}

			// Dead traces return mtOK with m_live false and no data read; live ones receive the
			// raw encoded bytes, not decoded samples.
			bool nowLive = LiveTrace(iline,xline);
			theTrace.m_live = nowLive;

			if (!nowLive) 
				return (int)SeisColumn.MoveTraceResult.mtOK;

			SeisColumn.MoveTraceResult result = m_column.MoveTrace(iline, xline, theTrace, false);
			if(result != SeisColumn.MoveTraceResult.mtColErr) 
			{
				return (int)SeisColumn.MoveTraceResult.mtOK;
			}
			return (int)result;
		}

		/// <summary>
		/// Compute the wigner gather from wavelets
		/// </summary>
		/// <param name="iline">the inline requested in bin-id</param>
		/// <param name="xline">the crossline requested in bin-id</param>
		/// <param name="theTrace">Store the output data</param>
		public override int RetrieveTraceFast( int iline, int xline, SeisTrace theTrace )
		{
			// Skips the bounds and live checks and reads into the shared m_trace, using m_columnEx
			// when it is set. The output must be a FloatSeisTrace, and the result is always 0.
			AllocByteTrace();
			MPD.AtomBook book = GetDecodeBook();

			if(m_columnEx != null)
			{
				m_columnEx.MoveTraceFast(iline, xline, m_trace);
			}
			else
			{
				m_column.MoveTraceFast(iline, xline, m_trace);
			}
			
			FloatSeisTrace floatTrace = theTrace as FloatSeisTrace;
			if(floatTrace == null)
			{
				throw new System.ArgumentException("Output gather trace must be an instance of FloatSeisTrace");
			}
			DecodeFixed( floatTrace, m_trace, book);
			return 0;
		}

		/// <summary>
		/// Decodes the same way but with a caller-owned trace and book, such as those from
		/// BuildWaveletTrace and BuildDecodeBooks, so the shared buffers are not touched.
		/// </summary>
		public int RetrieveTraceFast(int iline, int xline, FloatSeisTrace theTrace, ByteSeisTrace waveTrace, MPD.AtomBook theBook)
		{
			if(m_columnEx != null)
			{
				m_columnEx.MoveTraceFast(iline, xline, waveTrace);
			}
			else
			{
				m_column.MoveTraceFast(iline, xline, waveTrace);
			}
			
			this.DecodeFixed( theTrace, waveTrace, theBook);
			return 0;
		}

		/// <summary>
		/// Returns false for out-of-range or dead traces and on a column error. Otherwise it
		/// decodes the trace and passes startTrans, numTrans and freq to WignerTimeFreqGather,
		/// which fills amp.
		/// </summary>
		public bool GetGather(int iline, int xline, int startTrans, int numTrans, float[] freq, float[][] amp)
		{
			if (!TracePointInBounds(iline,xline))
			{
				return false;
			}

			bool nowLive = LiveTrace(iline,xline);
			if(!nowLive) return false;

			AllocByteTrace();
			MPD.AtomBook book = GetDecodeBook();
			SeisColumn.MoveTraceResult result = m_column.MoveTrace(iline, xline, m_trace, false);
			if(result != SeisColumn.MoveTraceResult.mtColErr) 
			{
				MPD.AtomBook.Decode(m_trace.GetByteDataPtr(), this.m_params.m_storePhase, this.m_vol4DGeom.VolGeom.NumK, book.Atoms);
				book.WignerTimeFreqGather(startTrans, numTrans, freq, ref amp);
				return true;
			}
			return false;
		}


		private void DecodeFixed(FloatSeisTrace outTrace, ByteSeisTrace wavelets, MPD.AtomBook book)
		{
			MPD.AtomBook.Decode(wavelets.GetByteDataPtr(), this.m_params.m_storePhase, this.m_vol4DGeom.VolGeom.NumK, book.Atoms);
			// A NaN fixed value falls back to the output trace's start sample. A fixed dim other
			// than kZValue or kFreq decodes but writes no output, and both branches need
			// SetFreeRange to have run.
			float fixedValue = float.IsNaN(this.m_fixedValue) ? outTrace.m_startSample : this.m_fixedValue;
			if(m_fixedDim == Wavelet3DFile.kZValue)
			{
				book.WignerTimeGather(fixedValue, this.m_freeRange, outTrace.GetFloatDataPtr());
			}
			else if(m_fixedDim == Wavelet3DFile.kFreq)
			{
				book.WignerFreqGather(fixedValue, this.m_freeRange, outTrace.GetFloatDataPtr());
			}
		}
		#endregion Data accessor functions

		/// <summary>
		/// The on-disk cube keeps the survey grid but replaces z with byte positions in the encoded
		/// trace: NumK is EncodeLength, starting at 0 with step 1 and labelled as two-way
		/// milliseconds.
		/// </summary>
		public static VolumeGeometry GenerateCubeGeom(Volume4DGeometry vol4DGeom, MPD.MPParams mpInfo)
		{
			GridGeometry gridGeom = vol4DGeom.VolGeom.GridGeom;
			int numZ = MPD.AtomBook.EncodeLength(mpInfo.m_numAtoms, mpInfo.m_storePhase);
			return new VolumeGeometry(gridGeom, numZ, 
				0, 1, new SeismicZUnit(SeismicZUnit.ZUnit.tWay, new SeismicTimeUnit(SeismicTimeUnit.TimeUnit.milliseconds)));
		}
	}
}
