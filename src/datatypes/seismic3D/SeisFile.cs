using System;
using System.Collections;
using callerel.datatypes.coordsys;
using callerel.datatypes.exceptions;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using System.IO;
using System.Runtime.InteropServices;
using callerel.datatypes.seismic3D;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Native C# file IO for seismic 
	/// </summary>
	internal class SeisFile
	{
		/// <summary>
		/// Marker stored in the last 16 bytes of a file to show that it carries the 64-bit metadata
		/// footer.
		/// </summary>
		public static System.Guid k64BitMetadata = new System.Guid("19D3192C-FEB5-4860-98C2-53CB479006CA");

		[System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
		protected static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);
	
		public enum SeisAspectType
		{
			inlineAspect = 0,
			crosslineAspect,
			arbitrarylineAspect,
			timesliceAspect,
			seis2DAspect
		}
		public enum MovetracesType
		{
			movetracesInput = 0,
			movetracesOutput,
			movetracesAppend
		}
		protected string m_filename;
		public System.IO.FileStream m_file;

	  // file open status
		protected bool m_fileOpen;
		// open read-only (can't rebuild header blocks if true)
		protected bool m_readOnly;
		// don't rebuild headers if in TraceInput or TraceAppend
		protected bool m_movingTraces;
		// trace header arrays
		protected uint[] m_liveTraceFlagBlk;
		protected float[] m_traceMaxValues;
		// defer until first loop (computed and stored on LoadTrace return)
		protected float[] m_traceRmsValues;
		protected BitArray m_isLiveTiles;
		protected ushort[] m_datumValues;


		protected SeisColumn m_column;
		// alternate column buffer
		protected SeisColumn m_columnEx;
		protected double m_maxValue;
		protected int m_numTracesOutput;
		protected double m_rmsValue;
		// true - retrieving data traces (still false for header load in)
		protected bool m_gettingTraces;


		protected SeisTile m_tsTile;	// for retrieving upper code imaging traces
	  protected IndexRect m_arealRect;// IndexRect local rect
		protected VolumeGeometry m_geom;
		public SeismicHeader m_header;	// the header of the converted file which has everything except for size of block
		public CALLERELSeismic3DBrickInfo m_brickInfo;	// has brick info--block info? offset info?
		public CALLERELSeismicHeaderEx m_callerelHeaderEx;	// extended stuff which contians other strings for callerel seismic headers--ownerNme, custName, etc.
		protected int m_iStart;	// cache this stuff - doesn't change
		protected int	m_numJ;	// cache this stuff - doesn't change
		protected int m_jStart;	// cache this stuff - doesn't change
		protected int m_nxTiles; // number of tiles in X direction
		protected bool m_native64Bit;

		public SeisFile()
		{
			Init();
		}
		public SeisFile(string fileName)
		{
			Init();
			m_filename = fileName;
		}
		~SeisFile()
		{
			// The stream may have been finalized first, and nothing may leave a finalizer: a close
			// that fails is dropped.
			try
			{
				if (m_fileOpen)
					Close();
			}
			catch (Exception)
			{
			}
			m_fileOpen = false;
		}
		public virtual void Init()
		{
			m_fileOpen = false;
			m_column = null;
			m_readOnly = true;
			m_liveTraceFlagBlk = null;
			m_traceMaxValues = null;
			m_traceRmsValues = null;
			m_datumValues = null;
			m_gettingTraces = false;
			m_movingTraces = false;
		}
		public virtual VolumeGeometry VolGeom
		{
			get { return m_geom; }
			set { m_geom = value;}
		}
		public virtual SeismicEnums.SampleFormatType  GetTraceFormatType()
		{
			return m_header.m_sampleFormat;
		}

		/// <summary>
		/// Temporary routine to help bridge the gap until we get all of
		/// the other routines ported over.
		/// </summary>
		/// <param name="fileName"></param>
		public void TempInitialize(string fileName, VolumeGeometry geom, SeismicHeader header, 
			CALLERELSeismic3DBrickInfo brickInfo, CALLERELSeismicHeaderEx headerEx)
		{
			m_filename = fileName;
			m_geom = geom;
			m_header = header;
			m_brickInfo = brickInfo;
			m_callerelHeaderEx = headerEx;
			Open(true,false);
		}
		/// <summary>
		/// Open
		/// </summary>
		public virtual void Open(bool readOnly, bool native64Bit)
		{
			// Calling Open on an open file is a no-op, so it does not reread metadata or reopen
			// the stream.
			if (m_fileOpen)
				return;
			m_fileOpen = false;
			m_readOnly = readOnly;
			m_native64Bit = native64Bit;
			
			// open for file create/open/write
			m_file = readOnly ?
				new System.IO.FileStream(m_filename, System.IO.FileMode.Open, System.IO.FileAccess.Read) :
				new System.IO.FileStream(m_filename, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
			// In 64-bit mode geometry, header and brick info come from the file footer and replace
			// whatever was set before; the stream is closed before throwing, also when the footer
			// cannot be read, so the handle is not left open.
			try
			{
				if ( native64Bit && !Read64BitMetadata(m_file, ref m_geom, ref m_header, ref m_brickInfo, ref m_callerelHeaderEx) )
				{
					m_file.Close();

					throw new Meta64ConversionException(
						string.Format("{0} has not yet been modified to run native 64-bit",
						m_filename));
				}
			}
			catch
			{
				m_file.Close();
				throw;
			}
			
			// Everything below reads m_geom, so it must run after metadata has been loaded.
			m_tsTile = new SeisTile();
			m_tsTile.Initialize(this);
			m_arealRect = new IndexRect(m_geom.GridGeom);	// points to GridGeometry
			
			m_iStart = m_geom.GridGeom.IStart;
			m_numJ = m_geom.GridGeom.NumJ;
			m_jStart = m_geom.GridGeom.JStart;
			
			m_fileOpen = true;
		}
		public virtual bool Flush()
		{
			// When header blocks were never loaded there is nothing to write, and writing would
			// overwrite the stored headers.
			if ( m_traceMaxValues==null && m_liveTraceFlagBlk == null )
				return true;

			if ( m_fileOpen && !m_readOnly)
			{
				int infoSize;
				long dataSize;
				int liveHeaderBlkSize,maxHeaderBlkSize,rmsHeaderBlkSize,datumHeaderBlkSize;
				CalcSizes( out infoSize, out dataSize, out liveHeaderBlkSize, 
					out maxHeaderBlkSize, out rmsHeaderBlkSize, out datumHeaderBlkSize,true );
				
				try 
				{
					//	from v13.0+ trace headers are stored in the following sequence:
					//	As required they'll be in memory in a single block which consistes
					//	of 1) live trace flags, 2) then maxvals, 3) then premulticands .
					
					// written as a single block instead of consecutive writes
					int legacyRmsSize;
					if ( m_callerelHeaderEx.m_version < 13 )
						CalcLegacyTraceScalarSizes( out maxHeaderBlkSize, out legacyRmsSize);
					byte[] block = new byte[maxHeaderBlkSize + liveHeaderBlkSize]; // don't include rms!!
					// Both sizes are in bytes here because CalcSizes was called with calcInBytes
					// true.
					Buffer.BlockCopy(m_liveTraceFlagBlk, 0, block, 0, liveHeaderBlkSize);
					if ( m_callerelHeaderEx.m_version >= 13 )
						Buffer.BlockCopy(m_traceMaxValues, 0, block, liveHeaderBlkSize, maxHeaderBlkSize );
					else
					{
						// Older files hold one byte per trace, a fraction of the dataset max, as
						// AllocHeaderBlocks reads it back.
						float maxValue = (float)m_header.m_datasetMaxValue;
						for ( int i = 0; i < maxHeaderBlkSize; i++ )
							block[liveHeaderBlkSize + i] = (byte)Math.Max(0.0, Math.Min(255.0, Math.Round(m_traceMaxValues[i] * 255f / maxValue)));
					}
					
					// move file pointer to the headers
					m_file.Seek(infoSize+dataSize, System.IO.SeekOrigin.Begin);
					m_file.Write( block, 0, block.Length );
				}
				catch ( System.Exception )
				{
					// Any failure while writing headers is rethrown as an IOException naming the
					// file; the original exception is dropped.
					throw new System.IO.IOException(
						string.Format("Error writer 3D seismic trace headers to {0}", m_filename));
				}
				m_file.Flush();
			}
			else if (m_fileOpen)
			{
				m_file.Flush();//commit.
			}
			return true;
		}
		public virtual int Close()
		{
			if (m_fileOpen)
			{
				if (!m_readOnly)
				{
					// Read-write files write the column being written and their trace headers back
					// before closing.
					if (m_column != null)
						m_column.Flush();
					Flush();
				}
				m_file.Close();
			}
			m_fileOpen = false;
			return 0;
		}
		public void SetNameAndPath( string fileName)
		{
			m_filename = fileName;
		}
		public void GetNameAndPath( out string fileName)
		{
			fileName = m_filename;
		}
		public virtual bool Create(string fileName, VolumeGeometryInfo volGeom, 
			SeismicHeader mainHeader, 
			SeismicEnums.OptimizationType optType, GridAffineInfo gridTrans, 
			CALLERELSeismicHeaderEx callerelSeismicHeader)
		{
			return false;
		}

		public virtual bool OpenMoveTraces(MovetracesType movetype)
		{
			if ( !m_fileOpen )
			{
				// A file not yet open is opened read-only for input, read-write for output or append.
				Open( movetype == MovetracesType.movetracesInput, m_native64Bit );
				if ( !m_fileOpen )
					return false;
			}
			m_column = new SeisColumn();
			m_column.Initialize(this);
			GridGeometry gridGeom = m_geom.GridGeom;
			int startI = gridGeom.IStart;
			int endI = startI + gridGeom.NumI - 1;
			int startJ = gridGeom.JStart;
			int endJ = startJ + gridGeom.NumJ - 1;
			// Only output and append start collecting traces; with input, StoreTrace returns 1.
			if ( movetype== MovetracesType.movetracesOutput || movetype == MovetracesType.movetracesAppend )
			{
				m_gettingTraces = true;
				int numX = gridGeom.NumI;
				int numJ = gridGeom.NumJ;
				// if movetracesAppend then existing stats are loaded
				// parameters taken from first call populate datasets mainheader
				// these need to be cached for query via the dataset interface
				if ( movetype == MovetracesType.movetracesAppend )
				{
					// Append continues from the stored dataset max and rms and counts the traces
					// already live, so statistics keep building on existing data.
					m_maxValue = m_header.m_datasetMaxValue;
					m_rmsValue = m_header.m_datasetRMSValue;
					// counting fixes the error of trying to write to another 
					// indexrange object
					int count = 0;
					for ( int iline = startI; iline <= endI; iline++ )
						for ( int xline = startJ; xline <= endJ; xline++ )
							if ( LiveTrace(iline, xline))
								count++;
					m_numTracesOutput = count;
				}
				else if (movetype == MovetracesType.movetracesOutput)
				{
					m_maxValue = 0.0;
					// rms starts at 0 on fresh output, and StoreTrace adds squared rms values to
					// it.
					m_rmsValue = 0.0;
					m_numTracesOutput = 0;
				}
			}
			m_movingTraces = true;
			
			return true;
		}
		/// <summary>
		/// Retrieve a single trace from the dataset.
		/// </summary>
		/// <param name="iline"></param>
		/// <param name="xline"></param>
		/// <param name="theTrace"></param>
		/// <returns></returns>
		public virtual int RetrieveTrace( int iline, int xline, SeisTrace theTrace)
		{
			// Return codes: 0 success or dead trace, 2 out of bounds; any other value is the
			// column error code.
			if ( !TracePointInBounds( iline, xline ) )
				return (int)SeisColumn.MoveTraceResult.mtOutOfRange;
			bool isLive = LiveTrace( iline, xline );
			// A dead trace is returned with m_live false and its samples are not read.
			theTrace.m_live = isLive;
			if ( !isLive )
				return (int)SeisColumn.MoveTraceResult.mtOK;
			// set the gain values after the trace is moved
			// do corresponding read
			SeisColumn.MoveTraceResult result = m_column.MoveTrace( iline, xline, theTrace, false );

			float traceMax, traceRms;
			GetTraceScalars( iline, xline, out traceMax, out traceRms);
			// Gain values are applied after the move so the trace carries this position's scalars
			// and not the column's.
			theTrace.SetGainValues(traceMax, traceRms);
			
			if ( result != SeisColumn.MoveTraceResult.mtColErr )
				return (int)SeisColumn.MoveTraceResult.mtOK;
			else
				return (int)result;
		}
		public virtual int RetrieveTraceFast( int iline, int xline, SeisTrace theTrace )
		{
			// if you've got a extra column then we must use that to write it into 
			if (m_columnEx != null)
			{
				m_columnEx.MoveTraceFast( iline, xline, theTrace );
			}
			else 
			{
				m_column.MoveTraceFast( iline, xline, theTrace );
			}
			// trace gain max value
			theTrace.SetGainValues( this.GetMaxTraceScalars(iline, xline), 1.0f );
			return 0;
		}
		public virtual void CloseMoveTraces( )
		{
			if ( !m_fileOpen )
				return;
			if ( !m_movingTraces )
				return;
			if ( m_column != null)
				m_column.Flush();
			m_column = null;
			m_movingTraces = false;
			m_gettingTraces = false;
		}
		// This method if key for performance when writing tiles.  When you
		// have a bunch of NULL traces and one non-live trace it
		// means rewriting all the traces then setting them to null.  By
		// corrective loading this becomes a one-time write.  In
		// the reversal of this situation, where we have a large number
		// but not all traces live, it means no more rounds of reads and 
		// rewrites of the same columns.  So this is a serious performance
		// win for the write of dead traces.  Also we don't mark them
		// live, so there is no interference with the deadline live dump
		// We can also initialize all blocks live and then let load-correct
		// write the surrounding blocks to be dead.  Note that in these
		// cases we left the real live trace's autogain value unchanged.
		public virtual int LoadCorrectColumn( int iline, int xline, int startSample, int len )
		{
			if ( m_column != null)
			{
				// A byte trace is used only to carry the start sample and length; no samples are
				// filled in.
				SeisTrace theTrace = new ByteSeisTrace();
				theTrace.m_numSamples = len;
				theTrace.m_startSample = startSample;
				m_column.CorrectColumnLoaded( iline, xline, theTrace, false);
			}
			return 0;
		}
		public void SwapColumns(ref SeisColumn colToSwap)
		{
			SeisColumn tempSwap;
			tempSwap = m_column;
			m_column = colToSwap;
			colToSwap = tempSwap;
		}
		/// <summary>
		/// On first use the new column becomes m_column and the old one becomes m_columnEx; after
		/// that each call just exchanges the two.
		/// </summary>
		public void SwapColumnBuffer()
		{
			SeisColumn tempSwap;
			if ( m_columnEx == null)
			{
				// Allocate the column to handle srvr buffers 
				m_columnEx = new SeisColumn();
				m_columnEx.Initialize( this);
				tempSwap = m_columnEx;
				m_columnEx = m_column;
				m_column = tempSwap;
			}
			else 
			{
				tempSwap = m_column;
				m_column = m_columnEx;
				m_columnEx = tempSwap;
			}
		}
		// This returns a float. It would be worth it just to have
		// a special case for the int16 but there are deadlines.
		// No surround or mute bytes for raw raster data.
		public virtual int RetrieveSample( int iline, int xline, int sampleNumber, out float value )
		{
			// Return codes: 0 sample read, 1 dead trace (value stays NaN), 2 out of bounds, 3 tile
			// load failed.
			value = float.NaN;
			if ( !SampleInBounds(sampleNumber) )
				return 2;
			if ( !TracePointInBounds( iline, xline ) )
				return 2;
			if ( !LiveTrace( iline, xline ) )
				return 1;
			
			int I, J, K;
			int retcode;
			// The cached tile is reloaded only when the point falls outside it, so neighbouring
			// reads share one load.
			if ( !m_tsTile.PointInRange( iline, xline, sampleNumber ) )
			{
				GetTileIndices( iline, xline, sampleNumber, out I, out J, out K );
				retcode  = m_tsTile.LoadTile( I, J, K );
				if ( retcode != 0)
					return 3;
			}
			
			float mag, rms;
			m_tsTile.MoveRawSample( iline, xline, sampleNumber, out value);
			GetTraceScalars( iline, xline, out mag, out rms);
			// Raw samples are scaled by the trace max over 127; for example a raw 64 with max 254
			// gives 128.
			value = mag*value/127f;
			return 0;
		}
		/// <summary>
		/// Retrieve samples for a given sample number for all IxJ Traces contained within the tile.
		/// </summary>
		/// <param name="tileRect"></param>
		/// <param name="subsetRect"></param>
		/// <param name="sampleNumber"></param>
		/// <param name="slice"></param>
		/// <param name="offsetI"></param>
		/// <param name="offsetX"></param>
		/// <returns></returns>
		public virtual int RetrieveSamples(IndexRect tileRect, IndexRect subsetRect, int sampleNumber, float[][] slice,
			int offsetI, int offsetX)
		{
			// find out our range and load the tile if not capable
			if ( !SampleInBounds(sampleNumber) )
				return 2;
			// This intersection is not used; MoveSamples is given the full subsetRect.
			IndexRect validRect = IndexRect.Intersect(subsetRect, tileRect);
			int I,J,K;
			GetTileIndices( tileRect.StartI, tileRect.StartJ, sampleNumber,
				out I, out J, out K );
			// The tile is chosen from the tileRect start corner, so subsetRect must lie inside
			// that one tile.
			int retcode  = m_tsTile.LoadTile( I, J, K );
			if( retcode !=  0)
				return 3;
			m_tsTile.MoveSamples( subsetRect, sampleNumber, slice, offsetI, offsetX);	// use m_tsTile to move data

			return 0;
		}
		/// <summary>
		/// Retrieves samples for a requested sample number, subset must be within the same tile...
		/// example for a complete trace save for the sample passed in slice must be of size 
		/// ( m_numI x m_numJ);
		/// </summary>
		/// <param name="tileRect"></param>
		/// <param name="subsetRect"></param>
		/// <param name="sampleNumber"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		unsafe public virtual int RetrieveSamples(IndexRect tileRect, IndexRect subsetRect, int sampleNumber, float[] value)
		{
			// find out our range and load the tile if not capable
			if ( !SampleInBounds(sampleNumber) )
				return 2;
			IndexRect validRect = IndexRect.Intersect(subsetRect, tileRect);
			int I,J,K;
			GetTileIndices( tileRect.StartI, tileRect.StartJ, sampleNumber,
				out I, out J, out K );
			int retcode  = m_tsTile.LoadTile( I, J, K );
			if( retcode !=  0)
				return 3;
			// * This simplistic approach would work if there were no mutes or surrounds.
			// * These will either have to go or we'll need a different version of this
			// * method for raw raster data.But the fact that everybody else wants to 
			// * work in floats suggests the latter.
			// again we use the mover to place information and then do the scaling
			m_tsTile.MoveRawSamples( sampleNumber,value);
			double NormScale = 1.0/127;
			int I0, j0;
			// When the subset stops short of the tile's last J, the remaining entries in each row
			// are skipped; for example a tile EndJ of 40 and subset EndJ of 37 skips 3 per row.
			int rowSkip = subsetRect.EndJ<tileRect.EndJ ? tileRect.EndJ - subsetRect.EndJ : 0;
			fixed (float* p0= &value[0] )
			{
				float* p = p0;
				for ( I0 = validRect.StartI; I0 <= validRect.EndI; I0++ )
				{
					for (j0 = validRect.StartJ; j0 <= validRect.EndJ; j0++)
					{
						if ( LiveTrace( I0, j0 ) )
							*p++ *= (GetMaxTraceScalars( I0, j0 ) * (float) NormScale);
						else
							*p++ = float.NaN;
					}
					p += rowSkip;
				}
			}
			return 0;
		}
		// support code
		private void	LiveTraceBlkAccesors(int iline, int xline, out uint word, out uint mask )
		{
			if (m_liveTraceFlagBlk == null) 
			{
				AllocHeaderBlocks( true );
			}
			int	headerIndex = CalcHeaderIndex (iline, xline);
			// Live flags are packed 32 per uint, with bit headerIndex%32 in word headerIndex/32;
			// for example index 70 is bit 6 of word 2.
			int	liveTraceIndex = headerIndex / 32;	//sizeof(uint) * 8;
			int	liveTraceBit = headerIndex % 32;	//sizeof(uint) * 8;
			word = m_liveTraceFlagBlk[liveTraceIndex];
			mask = 1;
			mask = mask << liveTraceBit;
		}
		/// <summary>
		/// With readBlocks false, every trace starts live with unknown max; with true, the headers
		/// are read from the file. Does nothing while the file is closed, which leaves the arrays
		/// null.
		/// </summary>
		protected virtual void AllocHeaderBlocks(bool readBlocks)
		{
			if (m_fileOpen == false)
				return;
			
			int infoSize;
			long dataSize;
			int liveHeaderBlkSize,maxHeaderBlkSize,rmsHeaderBlkSize,datumHeaderBlkSize;
			CalcSizes( out infoSize, out dataSize, out liveHeaderBlkSize, 
				out maxHeaderBlkSize, out rmsHeaderBlkSize, out datumHeaderBlkSize,false );
			
			//	as of v13.0+ all data is at old locations...but the guts of the files
			//	have changed.  The blocks have some other ordering...however all we
			//	need to do is allocate.  
			int liveTraceFlagEntries = liveHeaderBlkSize/sizeof(uint);
			m_liveTraceFlagBlk = new uint[liveTraceFlagEntries];
			// maxHeaderBlkSize counts floats here because CalcSizes was called with calcInBytes
			// false.
			m_traceMaxValues = new float[maxHeaderBlkSize];
			if (!readBlocks)
			{
				m_traceRmsValues = new float[rmsHeaderBlkSize];
				m_datumValues = new ushort[datumHeaderBlkSize];
			}

			
			if ( !readBlocks )
			{
				// init 'em
				for ( int i = 0; i < liveTraceFlagEntries; i++ )
					m_liveTraceFlagBlk[i] = 0xffffffff;	// all live unless set non-live
				for ( int i = 0; i < maxHeaderBlkSize; i++ )
					m_traceMaxValues[i] = float.MinValue;	// compute on demand
				for ( int i = 0; i < rmsHeaderBlkSize; i++ )
					m_traceRmsValues[i] = float.MinValue;	// computed on trace traces
				for ( int i = 0; i < datumHeaderBlkSize; i++ )
					m_datumValues[i] = 255;
			}
			else
			{// READ BLOCKS!!
				// Version 13 and later store max values as raw floats in the same single block
				// that Flush writes.
				if ( m_callerelHeaderEx.m_version >= 13)
				{
					int traceMaxSizeInBytes = maxHeaderBlkSize * 4;
					m_file.Seek(infoSize+dataSize, System.IO.SeekOrigin.Begin);	// move file pointer to the headers
					byte[] fileBlock = new byte[ traceMaxSizeInBytes + liveHeaderBlkSize ];
					m_file.Read( fileBlock, 0, fileBlock.Length );
					Buffer.BlockCopy(fileBlock, 0, m_liveTraceFlagBlk, 0, liveHeaderBlkSize);
					Buffer.BlockCopy(fileBlock, liveHeaderBlkSize, m_traceMaxValues, 0, traceMaxSizeInBytes);
				}
				else
				{
					System.IO.BinaryReader binReader = new System.IO.BinaryReader(m_file);
					int legacyMaxSize, legacyRmsSize;
					// Older files hold one byte per trace, which is a fraction of the dataset max;
					// for example byte 51 with max 500 gives 100.
					CalcLegacyTraceScalarSizes( out legacyMaxSize, out legacyRmsSize);
					byte[] buffer = new byte[legacyMaxSize];

					m_file.Seek(infoSize+dataSize, System.IO.SeekOrigin.Begin);	// move file pointer to the headers
					for ( int i=0; i < liveTraceFlagEntries; i++)
					{
						m_liveTraceFlagBlk[i] = binReader.ReadUInt32();	// raw read no endian switch--still above C#
					}
					// read maxvals
					m_file.Seek(infoSize+dataSize+liveHeaderBlkSize, System.IO.SeekOrigin.Begin );

					for (int i=0; i<legacyMaxSize; i++)
					{
						buffer[i] = binReader.ReadByte();
					}

					// retreive values
					float maxValue = (float)m_header.m_datasetMaxValue;
					// offset values
					float rmsValue = (float)m_header.m_datasetRMSValue;
					// just unpack into the m_traceMaxValues array...
					for ( int i=0; i < maxHeaderBlkSize; i++)
					{
						// Use the 32bit max trace to residual multiplying constants
						m_traceMaxValues[i] = ((float)buffer[i])*maxValue/255f;
					}
				}
			}
			// setup the tile bitmap so that we can fast ignore dead spots...
			if (readBlocks)
			{
				IndexRect dexRect = new IndexRect(m_geom.GridGeom);	// profile
				IndexRect tileBounds = GetTileIndexBounds(SeisAspectType.timesliceAspect);

				// This is a one time per volume amoritized cost
				int ntile = GetNumTiles();	// same as segyi.h numtraces call
				m_isLiveTiles = new BitArray( ntile );
				// The dimensions of this are number of tiles in X x number in Y
				// This is different in profile so call it xnTiles
				m_nxTiles = tileBounds.NumJ;
				
				for ( int iTile = tileBounds.StartI; iTile <= tileBounds.EndI; iTile++ )
				{
					for ( int jTile = tileBounds.StartJ; jTile <= tileBounds.EndJ; jTile++ )
					{
						// stash the existence of live traces in this region
						// brain numbing convolution
						// we need to look at our original area rectangle
						DexIter dIter = new DexIter( IndexRect.Intersect( dexRect, GetTileRect(SeisAspectType.timesliceAspect,iTile,jTile) )); 
						
						m_isLiveTiles[iTile * m_nxTiles + jTile ] = AnyLiveTraces( dIter );
					}
				}
			}
		}
		public bool TracePointInBounds(int iline, int xline )
		{
			return m_arealRect.Contains(iline, xline);
		}
		/// <summary>
		/// Returns a tile bit pattern which is semantically
		/// equivalent to the original dead tile implementation.
		/// </summary>
		/// <param name="iTileDex"></param>
		/// <param name="xTileDex"></param>
		/// <returns></returns>
		public bool AnyLiveTracesInTile(int iTileDex, int xTileDex)
		{
			// m_isLiveTiles is built only when headers are read from the file; with fresh blocks
			// it stays unset.
			EnsureHeadersLoaded();
			return m_isLiveTiles[iTileDex * m_nxTiles + xTileDex];
		}
		public bool AnyLiveTraces(DexIter di)
		{
			EnsureHeadersLoaded();
			// convolution
			int headerIndex;
			for (int iline = di.StartI; iline <= di.EndI; iline++)
			{
				for (int xline = di.StartJ; xline <= di.EndJ; xline++)
				{
					headerIndex = CalcHeaderIndex (iline, xline);
					if ( 0 != 
						(m_liveTraceFlagBlk[headerIndex>>5]	// /32
						& (1u << (headerIndex % 32))) )
					{
						return true;
					}
				}
			}
			return false;
			
		}
		public bool LiveTrace( int iline, int xline )
		{
			// The first query loads headers from the file.
			if (m_liveTraceFlagBlk == null) 
			{
				AllocHeaderBlocks(true);
			}
			int headerIndex = CalcHeaderIndex (iline, xline);
			return ( 0 != 
				(m_liveTraceFlagBlk[headerIndex>>5]	// /32
				& (1u << (headerIndex % 32))) );
		}

		public virtual void GetTraceScalars( int iline, int xline, out float maxValue, out float rmsValue)
		{
			if (m_traceMaxValues == null)
				AllocHeaderBlocks(true);

			int headerIndex = CalcHeaderIndex( iline, xline );
			maxValue = m_traceMaxValues[headerIndex];
			if ( m_traceRmsValues != null )
				rmsValue = m_traceRmsValues[headerIndex];
			else
				rmsValue = -1.0f;
		}
		public virtual float GetMaxTraceScalars( int x, int y)
		{
			// Header blocks are loaded on first use, before the max array is indexed.
			if (m_traceMaxValues == null)
				AllocHeaderBlocks(true);
			return m_traceMaxValues[CalcHeaderIndex (x, y)];
		}
		public virtual void SetTraceScalars( int iline, int xline, float maxValue, float rmsValue)
		{
			// Headers are loaded from the file on first use, so the other traces keep theirs.
			if (m_traceMaxValues == null)
				AllocHeaderBlocks(true);
			int headerIndex = CalcHeaderIndex( iline, xline );
			m_traceMaxValues[headerIndex] = maxValue;
			if ( m_traceRmsValues != null )
				m_traceRmsValues[headerIndex] = rmsValue;
		}
		public void GetGlobalScalars( out float globalMax, out float globalRms )
		{
			globalMax = (float)m_header.m_datasetMaxValue;
			globalRms = (float)m_header.m_datasetRMSValue;
		}
		public virtual void EnsureHeadersLoaded()
		{
			if (m_traceMaxValues == null)
				AllocHeaderBlocks(true);
		}
		public virtual float FastGetMaxTraceScalar( int x, int y)
		{
			// Unlike LiveTrace this does not load headers, so EnsureHeadersLoaded must have run;
			// dead traces give NaN.
			int headerIndex = CalcHeaderIndex (x, y);
			if ( 0 != (m_liveTraceFlagBlk[headerIndex>>5]& (1u << (headerIndex % 32))) )
				return m_traceMaxValues[headerIndex];
			return float.NaN;
		}
		protected void SetLiveFlag( int iline, int xline, bool state )
		{
			// Flags are loaded from the file if needed so one change does not reset the others.
			if (m_liveTraceFlagBlk == null)
				AllocHeaderBlocks(true);
			int headerIndex = CalcHeaderIndex( iline, xline );
			int liveTraceIndex = headerIndex/32;
			int liveTraceBit = headerIndex % 32;
			if ( state )
				m_liveTraceFlagBlk[liveTraceIndex] |= (1u << liveTraceBit);
			else
				m_liveTraceFlagBlk[liveTraceIndex] &= ~(1u << liveTraceBit);
		}
		public int GetSampleBytes( byte[] destPtr, int destOffset, long offset, int numBytesToRead )
		{
			// Offsets are relative to the start of sample data, which sits past the info area.
			m_file.Seek(offset + GetSamplesStartOffset(), System.IO.SeekOrigin.Begin);
			int numRead = m_file.Read(destPtr, destOffset, numBytesToRead);//main read call

			// A short read returns 1; no retry is made.
			if ( numRead != numBytesToRead )
				return 1;
			return 0;
		}
		protected virtual long GetSamplesStartOffset()
		{
			// Files before version 19 have a 1000-byte info area, later ones 3000.
			if ( m_callerelHeaderEx.m_version < 19 )
				return kOldInfoOffset;
			else
				return kInfoOffset;
		}
	
		public int PutSampleBytes( byte[] sourcePtr, int sourceOffset, long offset, int numBytes )
		{
			long startOffset = GetSamplesStartOffset();
			long startPos = startOffset+offset;
			long endPos = startPos+numBytes;
			// The file is extended first so writes past the current end leave no gap that would be
			// read back as short.
			if ( endPos > m_file.Length )
				m_file.SetLength(endPos);
			m_file.Seek( startPos, System.IO.SeekOrigin.Begin );
			m_file.Write( sourcePtr, sourceOffset, numBytes );
			return 0;
		}
		const long k3dsArealDim = 32L;
		const long k3dxArealDim = 8L;
		const long k3dhArealDim = 128L;
		const long k3dsZDim = 8L;
		const long k3dxZDim = 128L;
		const long k3dhZDim = 1L;
		const long kInfoOffset = 3000L;
		const long kOldInfoOffset = 1000L;

		public IndexRect GetTileIndexBounds(SeisAspectType aspect)
		{
			int startI, endI, startJ, endJ, startZ;
			IndexRect geoRect = new IndexRect( m_geom.GridGeom );	// profile
			// profile
			GetTileIndices(geoRect.StartI, geoRect.StartJ, 0, out startI, out startJ, out startZ);
			GetTileIndices(geoRect.EndI, geoRect.EndJ, 0, out endI, out endJ, out startZ);
			return new IndexRect(startI,startJ,endI,endJ);
		}
		public IndexRect GetTileRect(SeisAspectType aspect, int inlineIndex, int crosslineIndex)
		{
			// profile - change this in 2D aspect
			int xytilesize = GetTileSizeXY();	// number of traces in a tile
			// Tiles are xytilesize traces per side from the grid start, so the last tile may run
			// past the grid edge.
			int startI = m_geom.GridGeom.IStart + inlineIndex*xytilesize;
			int startJ = m_geom.GridGeom.JStart + crosslineIndex*xytilesize;
			int endI = startI + xytilesize - 1;
			int endJ = startJ + xytilesize - 1;
			return new IndexRect(startI,startJ,endI,endJ);
		}
		/// <summary>
		/// In 64 bit world, xytilesize same as traces per tile.  BrickInfo.xyTileSize actually
		/// refers to how many bricks to a side of a cube.
		/// </summary>
		/// <returns></returns>
		public int GetTileSizeTime()
		{
			return m_brickInfo.m_brickDims.m_zTileSize;
		}
		/// <summary>
		/// Number of traces to a tile per side
		/// </summary>
		/// <returns></returns>
		public int GetTileSizeXY()
		{
			return m_brickInfo.m_brickDims.m_xyTileSize; // returns number of bricks per tile.
		}
		/// <summary>
		/// Derived tile size is in bricks, so this function does not apply
		/// </summary>
		/// <returns></returns>
		public int GetTileSize() 
		{
			// Samples per tile: side squared times tile depth; for example side 8 and depth 64
			// give 4096.
			return GetTileSizeXY() * GetTileSizeXY() * GetTileSizeTime();
		}
		///<summary>
		/// return the max tile size for a single pass over the tile.
		/// </summary>
		/// <returns></returns>
		public int GetTileScanSize()
		{
			return GetTileSizeXY()*GetTileSizeTime();

		}
		public int GetSampleSize()
		{
			return SeismicEnums.NumBytes(m_header.m_sampleFormat);
		}
		
		/// <summary>
		/// The index is a linear mapping into the live trace and header arrays.
		/// It represents a 2-D plane of the cube when considering inline and 
		/// crossline.  The motion is always in the direction of increasing j
		/// before increasing i.  All the head blocks are formatted this way
		/// It's important to make the distinction between size and index.
		/// This routine assumes that traces begin on even inline and xline boundaries.
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int CalcHeaderIndex (int x, int y)
		{
			// Row-major across the grid with J varying fastest; for example with NumJ 100, point
			// (IStart+2, JStart+5) maps to 205. Points outside the grid give out-of-range indices.
			return ((x - m_iStart) * m_numJ + (y - m_jStart));
		}
		/// <summary>
		/// In prior implementations the number of blocks and the number of bricks in those
		/// blocks had a one-to-one correspondence. THat was the channge made on July 7, 2019
		/// so that parts to downstream code, which depended on this assumption, would continue 
		/// to function properly even with the move from seg-y. In 64 bit world the number of 
		/// bricks and number of traces in a tile are decoupled. Do not be confused.  Tiles are made
		/// up of bricks.  This routine returns a tile index from inline, x-line, or sample number.
		/// This form is still required by much seg-y related activities so keep the sizes 
		/// consistent to that.
		/// </summary>
		/// <param name="inlineNum"></param>
		/// <param name="crosslineNum"></param>
		/// <param name="sampleNum"></param>
		/// <param name="inlineIndex"></param>
		/// <param name="crosslineIndex"></param>
		/// <param name="sampleIndex"></param>
		public void GetTileIndices(int inlineNum, int crosslineNum, int sampleNum, out int inlineIndex, out int crosslineIndex, out int sampleIndex)
		{
			int xytilesize = GetTileSizeXY();
			int addtlTimeSize = GetTileSizeTime();

			int dI = (inlineNum	- m_geom.GridGeom.IStart);
			int dJ = (crosslineNum - m_geom.GridGeom.JStart);
			int dK = (sampleNum - m_brickInfo.m_svStartSample);

			// Integer division gives zero-based tile indices; for example with tile side 8, offset
			// 17 falls in tile 2.
			inlineIndex = dI / xytilesize;
			crosslineIndex = dJ / xytilesize;
			sampleIndex = dK / addtlTimeSize; 
				

		}

	
		///<summary>
		///Return a Dexel index which looks similar to the Tile index, 
		/// but uses actual traces dimension, instead of the spoofed
		/// addtl x dim in 3d's.
		/// order is l-to-r then down.
		/// </summary>
		/// <param name="iline"></param>
		/// <param name="xline"></param>
		/// <returns></returns>
		public int GetTileDex(int iline, int xline)
		{
			int xytilesize = GetTileSizeXY();
			int dI = (iline	- m_geom.GridGeom.IStart)/xytilesize;
			int dJ = (xline - m_geom.GridGeom.JStart)/xytilesize;
			// Tiles per row is the ceiling of NumJ over the tile side; for example NumJ 100 with
			// side 8 gives 13.
			int tilesPerRow = (m_geom.GridGeom.NumJ - 1 + xytilesize)/xytilesize;
			return dI * tilesPerRow + dJ;
		}
		public int GetNumTiles()
		{
			// The tile count is the index of the last grid point's tile plus one.
			return GetTileDex(m_geom.GridGeom.IStart + m_geom.GridGeom.NumI - 1, m_geom.GridGeom.JStart + m_geom.GridGeom.NumJ - 1) + 1;
		}
		public bool SampleInBounds(int sampleNumber )
		{
			if ( sampleNumber < m_brickInfo.m_svStartSample )
				return false;
			// Valid samples run from the start sample through start sample + NumK - 1.
			if ( sampleNumber > (m_brickInfo.m_svStartSample + m_geom.NumK-1) )
				return false;
			return true;
		}
		/// <summary>
		/// //Blocking for data is different than the blocking for headers..header blocking has to
		/// be authoratitive...
		/// </summary>
		/// <param name="infoSize"></param>
		/// <param name="dataSize"></param>
		/// <param name="liveHeaderBlkSize"></param>
		/// <param name="maxHeaderBlkSize"></param>
		/// <param name="rmsHeaderBlkSize"></param>
		/// <param name="datumHeaderBlkSize"></param>
		/// <param name="calcInBytes"></param>
		protected virtual void CalcSizes(out int infoSize, out long dataSize, out int liveHeaderBlkSize,
			out int maxHeaderBlkSize, out int rmsHeaderBlkSize, out int datumHeaderBlkSize, bool calcInBytes)
		{
			infoSize = (int)GetSamplesStartOffset();
			
			// BrickInfo tilesize 
			int tileSize = GetTileSize();

			GridGeometry gridGeom = m_geom.GridGeom;
			// DataMovers presume a spherical boundary, not a cubical boundary!  This is the
			// reason for the arbirary 2x2 repetition.  version9+
			// But we are grown up now..so cubical boundary...
			
			// We want the last I,J,K point.
			int ikSliceEnd = gridGeom.IStart + gridGeom.NumI-1;
			int ijSliceEnd = gridGeom.JStart + gridGeom.NumJ-1;
			int kSliceEnd = m_brickInfo.m_svStartSample + m_geom.NumK - 1; 
			int inlineIndex, crosslineIndex, sampleIndex;
			// Tile indices of the last grid point give the number of tiles along each axis.
			GetTileIndices(ikSliceEnd, ijSliceEnd, kSliceEnd, out inlineIndex, out crosslineIndex, out sampleIndex );
			
			int	tileBlocks = (inlineIndex+1)*(crosslineIndex+1)*(sampleIndex+1);
			long numTileSamples = (long)tileSize * tileBlocks;
			long bytesPerSample = GetSampleSize();
			// All tiles are full size, so the data area is the tile count times samples per tile
			// times bytes per sample.
			dataSize = numTileSamples * bytesPerSample;
	
			
			// about the headerSize.  can't just size this to the number of tiles.
			// Tiles have variable sizes which are dependent upon original
			// data orientation when imported.  Particular to memory reads
			// (PROFILE) headersize is a function of data size. Note: sampSizX
			// is a function of data origin.

			int headerBlocksNeeded = gridGeom.NumI * gridGeom.NumJ; // traces
			// One bit per trace, rounded up to whole uints; for example 100 traces need 4 words,
			// or 16 bytes.
			liveHeaderBlkSize = sizeof(uint)*(1+(headerBlocksNeeded-1)/32);
			datumHeaderBlkSize = sizeof(ushort) * headerBlocksNeeded;
			maxHeaderBlkSize = headerBlocksNeeded;
			rmsHeaderBlkSize = headerBlocksNeeded;
			if ( calcInBytes )
			{
				maxHeaderBlkSize = maxHeaderBlkSize*sizeof(float);
				rmsHeaderBlkSize = rmsHeaderBlkSize*sizeof(float);
			}
		}
		/// <summary>
		/// Useful for accessing legacy headers.
		/// </summary>
		/// <param name="legacyMaxHeaderBlkSize"></param>
		/// <param name="legacyRmsHeaderBlkSize"></param>
		protected void CalcLegacyTraceScalarSizes(out int legacyMaxHeaderBlkSize, out int legacyRmsHeaderBlkSize)
		{
			// about the headerSize.  can't just size this to the number of tiles.
			// Tiles have variable sizes which are dependent upon original
			// data orientation when imported.  Particular to memory reads
			// (PROFILE) headersize is a function of data size. Note: sampSizX
			// is a function of data origin.

			int headerBlocksNeeded = m_geom.GridGeom.NumI * m_geom.GridGeom.NumJ; 
			if ( m_callerelHeaderEx.m_version < 13 )
			{
				legacyMaxHeaderBlkSize = headerBlocksNeeded;	// unsigned byte per
				// Rms was stored at 4 bits per trace before version 13.
				legacyRmsHeaderBlkSize = 1 + headerBlocksNeeded/2;// 4bit per 
			}
			else
			{
				legacyMaxHeaderBlkSize = headerBlocksNeeded*sizeof(float);	// unsigned byte per
				legacyRmsHeaderBlkSize = headerBlocksNeeded*sizeof(float);
			}
		}
		public virtual  int StoreTrace( int iline, int xline, SeisTrace theTrace )
		{
			// one based indexes
			if ( !m_gettingTraces )
				return 1;
			if ( !TracePointInBounds( iline, xline ) ) 
				return (int)SeisColumn.MoveTraceResult.mtOutOfRange;	// dead headers
			
			// need to grab the "new" scalars
			float maxValue, rmsValue;
			theTrace.GetGainValues( out maxValue, out rmsValue );
			// Per-trace scalars are written first so the header matches the trace even if the move
			// fails later.
			SetTraceScalars( iline,  xline,  maxValue, rmsValue );
			
			// accumulate global stats
			if ( Math.Abs(maxValue) > m_maxValue )
				m_maxValue = Math.Abs(maxValue);
			int numK = m_geom.NumK;
				// This is a running sum of squares; it is not divided or square-rooted here.
				m_rmsValue += rmsValue*rmsValue;
			m_numTracesOutput++;
			// remember to do the appropriate thing with live headers, arrays
			bool bLive = theTrace.IsLive();
			// Dead traces clear their live bit but are still passed to the column.
			SetLiveFlag ( iline,  xline,  bLive );	// don't set headers for output movers
			
			// do corresponding write
			SeisColumn.MoveTraceResult mtr = m_column.MoveTrace( iline, xline, theTrace, true );
			if ( mtr == SeisColumn.MoveTraceResult.mtColErr )
				return (int)SeisColumn.MoveTraceResult.mtColErr;	// except somebody already wrote somewhere
			return (int)SeisColumn.MoveTraceResult.mtOK;
		}

		

		public static bool Read64BitMetadata( FileStream file, 
			ref VolumeGeometry geom,ref SeismicHeader header,ref CALLERELSeismic3DBrickInfo brickInfo,
			ref CALLERELSeismicHeaderEx headerEx )
		{
			System.IO.BinaryReader br = new BinaryReader( file );
			long fiLength = file.Length;
			// The footer is the last 24 bytes: an 8-byte offset to the metadata block followed by
			// a 16-byte marker GUID, matching what Io64BitMetadata appends when append is true.
			file.Seek(fiLength-24, System.IO.SeekOrigin.Begin);	// go to the end of the file
			long headerOffset = br.ReadInt64();
			Guid guid = new Guid( br.ReadBytes( 16 ) );
			// A missing marker is reported as false rather than thrown, so Open can raise
			// Meta64ConversionException for files that were never given the 64-bit footer.
			if(!guid.Equals(k64BitMetadata)) 
				return false;
			// The offset must land inside the file and before the footer itself; anything else
			// cannot point at a metadata block written by Io64BitMetadata.
			if ( headerOffset < 0 || headerOffset > fiLength - 24 )
				throw new InvalidDataException(
					string.Format("Invalid 64-bit metadata offset {0}", headerOffset));

			file.Seek( headerOffset, System.IO.SeekOrigin.Begin ); // jump to the 3Dmd blocks

			// read the 64 metadata
			Io64BitMetadata(file,	ref geom, ref header,ref brickInfo,	ref headerEx, true, true );

			// The reader is left at the start of the file so later reads do not depend on where
			// metadata parsing stopped.
			file.Seek( 0, System.IO.SeekOrigin.Begin );
			return true;
		}

		/// <summary>
		/// Write and load must keep exactly the same field order and types, because the block has
		/// no tags or lengths; adding, removing or reordering a field on one side breaks every file
		/// written by the other.
		/// </summary>
		public static void Io64BitMetadata( FileStream file, 
			ref VolumeGeometry geom, ref SeismicHeader header, ref CALLERELSeismic3DBrickInfo brickInfo, 
			ref CALLERELSeismicHeaderEx headerEx, bool loading, bool append )
		{
			if ( !loading )
			{
				long fileLength = file.Length;
				// When appending, the file length is captured before writing so the footer offset
				// points at the first byte of this metadata block.
				if ( append )
				{
					file.Seek( 0, System.IO.SeekOrigin.End ); // start at end of file
				}
				System.IO.BinaryWriter bw = new BinaryWriter( file );
				bw.Write( headerEx.m_version );
				bw.Write( headerEx.m_customerName );
				bw.Write( headerEx.m_customerID );
				bw.Write( headerEx.m_locationName );
				bw.Write( headerEx.m_ownerName );
				bw.Write( header.m_datasetMaxValue );
				bw.Write( header.m_datasetMinValue );
				bw.Write( header.m_datasetName );
				bw.Write( header.m_datasetRMSValue );
				bw.Write( header.m_procDescription );
				// Enums are written as int but read back as UInt32; the bit pattern is the same,
				// so values round-trip as long as they are non-negative.
				bw.Write( ( int )header.m_sampleFormat );
				bw.Write( ( int )header.m_seisDataType );
				bw.Write( header.m_version );
				bw.Write( brickInfo.m_brickDims.m_xyTileSize );
				bw.Write( brickInfo.m_brickDims.m_zTileSize );
				bw.Write( brickInfo.m_gridAffine.m_xDirMult );
				bw.Write( brickInfo.m_gridAffine.m_xDirOffset );
				bw.Write( brickInfo.m_gridAffine.m_yDirMult );
				bw.Write( brickInfo.m_gridAffine.m_yDirOffset );
				bw.Write( ( int )brickInfo.m_optimizationType );
				bw.Write( brickInfo.m_svStartSample );
				// geometry
				string val1="",val2="",val3 = "";
				geom.GridGeom.CoordSys.CTransJrInitStrings( ref val1, ref val2, ref val3 );
				if ( val1==null) val1 = "";
				if ( val2==null) val2 = "";
				if ( val3==null) val3 = "";
				SeismicZUnit seisZunit= geom.zUnit;
				SeismicTimeUnit seisTimeUnit = geom.zUnit.TimeUnit;
				StockLengthUnit stockLengthUnit = geom.zUnit.DepthUnit as StockLengthUnit;
				StockLengthUnit stockLengthUnitXY = geom.GridGeom.CurXYUnit as StockLengthUnit;
								
				bw.Write( geom.NumK );
				bw.Write( geom.GeoZStart );
				bw.Write( geom.ZInterval );
				// A unit that is absent or of another type is stored as -1; the loader maps -1
				// back to null.
				bw.Write( seisZunit==null?-1:(int)seisZunit.Unit );
				bw.Write( seisTimeUnit==null?-1:(int)seisTimeUnit.Unit);
				bw.Write( stockLengthUnit==null?-1:(int)stockLengthUnit.LenUnit);
				bw.Write( stockLengthUnitXY==null?-1:(int)stockLengthUnitXY.LenUnit);
				bw.Write( geom.GridGeom.Angle );
				bw.Write( geom.GridGeom.IStart );
				bw.Write( geom.GridGeom.JStart );
				bw.Write( geom.GridGeom.NumI );
				bw.Write( geom.GridGeom.NumJ );
				bw.Write( geom.GridGeom.X );
				bw.Write( geom.GridGeom.XInterval );
				bw.Write( geom.GridGeom.Y );
				bw.Write( geom.GridGeom.YInterval );
				bw.Write( geom.GridGeom.Datum );
				bw.Write( val1);
				bw.Write( val2);
				bw.Write( val3);

				// The footer is written only in append mode; without it Read64BitMetadata cannot
				// locate this block.
				if ( append )
				{
					bw.Write( fileLength );
					bw.Write( k64BitMetadata.ToByteArray() );
					
				}
			}
			else // loading
			{
				System.IO.BinaryReader br = new BinaryReader( file );
				headerEx = new CALLERELSeismicHeaderEx();
				headerEx.m_version = br.ReadInt32();
				headerEx.m_customerName = br.ReadString();
				headerEx.m_customerID = br.ReadInt32();
				headerEx.m_locationName = br.ReadString();
				headerEx.m_ownerName = br.ReadString();        
				header = new SeismicHeader();
				header.m_datasetMaxValue = br.ReadDouble();
				header.m_datasetMinValue = br.ReadDouble();
				header.m_datasetName = br.ReadString();
				header.m_datasetRMSValue = br.ReadDouble();
				header.m_procDescription = br.ReadString();
				header.m_sampleFormat = (SeismicEnums.SampleFormatType)br.ReadUInt32();
				header.m_seisDataType = (SeismicEnums.SeisDataType)br.ReadUInt32();
				header.m_version = br.ReadString();
				
				brickInfo = new CALLERELSeismic3DBrickInfo();
				brickInfo.m_brickDims.m_xyTileSize = br.ReadInt32();
				brickInfo.m_brickDims.m_zTileSize = br.ReadInt32();
				brickInfo.m_gridAffine.m_xDirMult = br.ReadDouble();
				brickInfo.m_gridAffine.m_xDirOffset = br.ReadDouble();
				brickInfo.m_gridAffine.m_yDirMult = br.ReadDouble();
				brickInfo.m_gridAffine.m_yDirOffset = br.ReadDouble();
				brickInfo.m_optimizationType = (SeismicEnums.OptimizationType)br.ReadInt32();
				brickInfo.m_svStartSample = br.ReadInt32();
				
				int numK = br.ReadInt32();
				double geoZStart = br.ReadDouble();
				double zInterval = br.ReadDouble();
				int seisZunit = br.ReadInt32();

				int seisTimeUnit = br.ReadInt32();
				int stockLengthUnit = br.ReadInt32();
				int stockLengthUnitXY = br.ReadInt32();

				double angle = br.ReadDouble();
				int gridStartI = br.ReadInt32();
				int gridStartJ = br.ReadInt32();
				int gridNumI = br.ReadInt32();
				int gridNumJ = br.ReadInt32();
				double gridX = br.ReadDouble();
				double gridXInterval = br.ReadDouble();
				double gridY = br.ReadDouble();
				double gridYInterval = br.ReadDouble();
				double gridDatum= br.ReadDouble();

				string calInit1 = br.ReadString();
				string calInit2 = br.ReadString();
				string calInit3 = br.ReadString();

				// Tile dimensions must be positive because they are divisors in GetTileIndices and
				// GetTileDex, and their product is returned as an int by GetTileSize.
				if ( brickInfo.m_brickDims.m_xyTileSize <= 0 || brickInfo.m_brickDims.m_zTileSize <= 0 ||
					(long)brickInfo.m_brickDims.m_xyTileSize * brickInfo.m_brickDims.m_xyTileSize * brickInfo.m_brickDims.m_zTileSize > int.MaxValue )
					throw new InvalidDataException("Invalid brick dimensions in 64-bit metadata");
				// NumI*NumJ*4 is the byte size of the per-trace max block, which is held in int;
				// larger grids are rejected before any arrays are sized from them.
				if ( numK < 0 || gridNumI < 0 || gridNumJ < 0 ||
					(long)gridNumI * gridNumJ * sizeof(float) > int.MaxValue )
					throw new InvalidDataException("Invalid grid dimensions in 64-bit metadata");

				// Units are rebuilt innermost first because SeismicZUnit takes the depth and time
				// units as arguments.
				SeismicTimeUnit seisTimeUnit2 = seisTimeUnit==-1?null: new SeismicTimeUnit((SeismicTimeUnit.TimeUnit)seisTimeUnit);
				StockLengthUnit stockLengthUnitXY2 = stockLengthUnitXY==-1?null: new StockLengthUnit( (StockLengthUnit.StockLenUnits)stockLengthUnitXY );	//XYunit 
				StockLengthUnit stockLengthUnitZ= stockLengthUnit==-1?null: new StockLengthUnit( (StockLengthUnit.StockLenUnits)stockLengthUnit );	//DepthUnit 
				SeismicZUnit seisZunit2 = seisZunit == -1?null: new SeismicZUnit( (SeismicZUnit.ZUnit)seisZunit, stockLengthUnitZ, seisTimeUnit2 );
				
				ICoordSysInfo cs = new CTCoordSysStrings( calInit1, calInit2, calInit3 );

				geom = new VolumeGeometry(
					new GridGeometry( gridNumI, gridNumJ,
					gridStartI,	gridStartJ,
					gridX, gridY, gridXInterval, gridYInterval, angle, 
					gridDatum, cs, stockLengthUnitXY2 ),//CurXYUnit 
					numK, geoZStart, zInterval,
					seisZunit2 );
			}
		}
	}
}
