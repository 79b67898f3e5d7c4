using System;
using System.Runtime.InteropServices;

using callerel.datatypes.geometry;
using static callerel.datatypes.seismic.SeismicEnums;
using callerel.generics.intervals;

namespace callerel.datatypes.seismic3D
{
    /// <summary>
    /// It represents a column in the G SEISMIC disk file as a seismic volume.
    /// </summary>
    internal class SeisColumn
    {
        /// <summary>
        /// CorrectColumnLoaded returns mtColHit, mtColDisk or mtColAppend. mtColErr comes only from
        /// MoveTheTrace, and MoveTrace passes it on in place of the CorrectColumnLoaded result.
        /// </summary>
        public enum MoveTraceResult
        {
            mtColHit,
            mtColDisk,
            mtColAppend,
            mtColErr,
            mtOK = 0,
            mtOutOfRange = 2
        }

        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

        private SeisFile m_seisFile; // pointer to the file object

        private int m_sampleSize; // stored sample size

        private int m_index; // column unique index

        private bool m_dirty; // dirty flag used to flush the data

        private int m_numTiles; // number of tiles currently loaded in

        private byte[] m_fileSamples; // allocation of the samples

        private int m_inlineIndex; // index into the file

        private int m_crosslineIndex; // index into the file

        private int m_numTilesAlloc; // number of tiles allocated

        private int m_localStartTileIndex; // local copy of the start tile index for speed

        private int m_localEndTileIndex; // local copy of the end tile index for speed

        private int m_tileSizeTime; // local copy of the tile size time for speed

        private int m_tileSize; // local copy of the tile size for speed

        private int m_tileScanSize; // local copy of the scan size for speed

        private SampleFormatType m_sampleFormat; // local copy for speed

        public Interval<int> m_inlineRange;

        public Interval<int> m_crosslineRange;
        /**
          * load a column of data from the disk file into the column cache.
          * determines the number of tiles needed to load based on the tile load range
          */
        private void LoadData(int iline, int xline)
        {
            // GetTileSize is a count of samples, so it is scaled by m_sampleSize to get bytes. For
            // example, 4096 samples of 4-byte floats give a 16384-byte tile.
            int tileSamples = m_seisFile.GetTileSize(); // one tile slice size in samples

            int tileSize = tileSamples * m_sampleSize; // one tile slice size

            // This sets m_index and refills m_inlineRange and m_crosslineRange in place, so the
            // hit test in CorrectColumnLoaded works against the column that is now loaded.
            TracePointToGlobal(iline, xline, out m_index, m_inlineRange, m_crosslineRange);

            // The tile range is inclusive at both ends, so tiles 2..4 load three tiles.
            int tileCount = m_localEndTileIndex - m_localStartTileIndex + 1;

            int tileSizeCountToLoad = tileSize * tileCount;
            // Every column takes up m_numTiles tiles on disk, even when only some of them are
            // loaded. That keeps column n at a fixed offset of n times this span.
            int tileSpanAmount = tileSize * m_numTiles; // the size of the file col
            int st = m_localStartTileIndex * tileSize; // how far into the tiles to start
            // The product is done in long so that large volumes do not overflow int. The buffer
            // offset st is still an int.
            long columnStart = ((long)m_index) * tileSpanAmount;
            // The loaded tiles sit at the same byte offset in the buffer as they do in the file
            // column, so st serves as both offsets.
            long fileStart = columnStart + st;

            m_seisFile.GetSampleBytes(m_fileSamples, st, fileStart, tileSizeCountToLoad);
        }

        /**
           The function checks to see if tiles exist below or above a particular tile
           number.  How many will give the number of tiles that must be loaded into
           memory and appended to the existing memory block to make it pass.
        */
        private void AppendTiles(int numLowerTiles, int numHigherTiles)
        {
            int tileSamples = m_seisFile.GetTileSize(); // one tile slice size in samples

            int tileSize = tileSamples * m_sampleSize; // one tile slice size

            int tileSpanAmount = tileSize * m_numTiles; // the size of the file col

            // Since the column is expanding, m_localIDX must be reset
            m_localStartTileIndex -= numLowerTiles;
            m_localEndTileIndex += numHigherTiles;
            // Only the added tiles are read, each at its own position in the buffer. The tiles
            // already loaded may hold stored samples that are not flushed yet.
            int st = m_localStartTileIndex * tileSize; // how far to back up into the collumn

            long columnStart = ((long)m_index) * tileSpanAmount;

            m_seisFile.GetSampleBytes(m_fileSamples, st, columnStart + st, numLowerTiles * tileSize);
            int higherSt = (m_localEndTileIndex + 1 - numHigherTiles) * tileSize;
            m_seisFile.GetSampleBytes(m_fileSamples, higherSt, columnStart + higherSt, numHigherTiles * tileSize);
        } // private SeisColumn::AppendTiles

        /// <summary>
        ///		function that computes the initial tile range the cache will load in start sample to numsamples respectively
        /// </summary>
        private void ComputeTileLoadRange(int startSample, int numSamples, out int localStartTileDex, out int localEndTileDex)
        {
            int volStartInSample = m_seisFile.m_brickInfo.m_svStartSample;
            // Integer division rounds toward zero. A start before the volume start could give a
            // negative tile or round the wrong way, so the result is clamped at 0 below.
            localStartTileDex = (startSample - volStartInSample) / m_tileSizeTime;
            localStartTileDex = Math.Max(0, localStartTileDex);

            // This is the last sample inclusive. With a start of 0, 100 samples and 64-sample
            // tiles, sample 99 falls in tile 1.
            localEndTileDex = (startSample - volStartInSample + numSamples - 1) / m_tileSizeTime;

            // A trace that runs past the end of the volume is clamped to the last tile. Nothing in
            // this method rejects it.
            localEndTileDex = Math.Min(m_numTiles - 1, localEndTileDex);
        }

        /// <summary>
        /// returns the total number of vol file bytes that the seis column will
        /// store in ram.  
        /// </summary>
        private int TotalColumnBytes()
        {
            return (m_seisFile.GetTileSize() * m_numTiles * m_sampleSize);
        }

        /// <summary>
        /// This function provides the number of tiles processed by all the local coordinate parameters.  
        /// (Doesn's seem to represent the number of tiles allocated.)
        /// </summary>
        private int NumBytesAlloc()
        {
            return (m_seisFile.GetTileSize() * m_numTilesAlloc * m_sampleSize);
        }

        /// <summary>
        /// Constructor iinitializer
        /// </summary>
        public SeisColumn()
        {
            m_dirty = false; // not dirty

            m_numTiles = 0; // incase of failure
            m_index = 0;

            m_localStartTileIndex = 0;
            m_localEndTileIndex = 0;

            // A sample size of 1 and empty ranges are held until Initialize runs. Nothing else
            // here is usable before that call.
            m_sampleSize = 1;
            m_tileSizeTime = 0;

            m_numTilesAlloc = 0;
        }

        /// <summary>
        /// initialize/reintialize the object from the information in the file that is stored.
        /// </summary>
        public void Initialize(SeisFile seisFile)
        {
            m_seisFile = seisFile;

            m_sampleSize = seisFile.GetSampleSize();

            int volStartInSample = 0;
            // This volStartInSample is local and always 0. It ignores m_brickInfo.m_svStartSample,
            // so at first the window covers every tile of the column.
            int volEndInSample = m_seisFile.VolGeom.NumK - 1;

            m_tileSizeTime = m_seisFile.GetTileSizeTime(); // preload the sizes for speed
            m_tileSize = m_seisFile.GetTileSize();
            m_tileScanSize = m_seisFile.GetTileScanSize();
            m_sampleFormat = m_seisFile.m_header.m_sampleFormat;

            m_localStartTileIndex = volStartInSample / m_tileSizeTime; // computed/computed stored int tile space
            m_localEndTileIndex = volEndInSample / m_tileSizeTime;

            // Both ranges start empty, so the first CorrectColumnLoaded is expected to miss and
            // load from disk.
            m_inlineRange = new Interval<int>();
            m_crosslineRange = new Interval<int>(); // nothing to start with

            // This is a ceiling division. For example, NumK 1000 with 64-sample tiles gives 16
            // tiles, and the last one is only partly used.
            m_numTiles = (m_seisFile.VolGeom.NumK - 1 + m_tileSizeTime) / m_tileSizeTime; // number of tiles to allocate

            // The buffer is sized for a whole column of tiles, whatever the load window. Every
            // copy and offset below depends on that.
            m_fileSamples = new byte[TotalColumnBytes()];

            m_numTilesAlloc = m_numTiles; // current allocation size
        } // private void SeisColumn.Initialize

        /// <summary>
        /// function that transforms plan traces into vol file indexes
        /// </summary>
        public bool TracePointToGlobal(int iline, int xline, out int index, Interval<int> inlineRange, Interval<int> crosslineRange)
        {
            GridGeometry gridgeom = m_seisFile.VolGeom.GridGeom;
            int tileSizeXY;

            tileSizeXY = m_seisFile.GetTileSizeXY();

            int line_in_origin_i = iline - gridgeom.IStart;
            int line_in_origin_j = xline - gridgeom.JStart;

            // Inline and crossline tiles have the same side length. A trace index before the grid
            // start gives a negative offset, and division rounds it toward zero.
            int line_in_tile_i = line_in_origin_i / tileSizeXY;
            int line_in_tile_j = line_in_origin_j / tileSizeXY;

            m_inlineIndex = line_in_tile_i;
            m_crosslineIndex = line_in_tile_j;

            // num_total_tile_i isn't used
            int num_total_tile_i = (gridgeom.NumI - 1 + tileSizeXY) / tileSizeXY;
            // Tiles are laid out row-major by inline tile, then crossline tile. For example, with
            // 3 crossline tiles, tile (2,1) has index 7.
            int num_total_tile_j = (gridgeom.NumJ - 1 + tileSizeXY) / tileSizeXY;

            index = line_in_tile_i * num_total_tile_j + line_in_tile_j;

            // The tile's line range is snapped to the tile grid and is not clipped to NumI or
            // NumJ. Edge tiles can cover lines beyond the survey.
            int istart = line_in_tile_i * tileSizeXY + gridgeom.IStart;
            inlineRange.Min = istart;
            inlineRange.Max = istart + tileSizeXY - 1;
            int jstart = line_in_tile_j * tileSizeXY + gridgeom.JStart;
            crosslineRange.Min = jstart;
            crosslineRange.Max = jstart + tileSizeXY - 1;

            return true;
        }

        /// <summary>
        /// Flushes the current data to the disk if the dirty flag is set.
        /// </summary>
        public int Flush()
        {
            if (!m_dirty)
            {
                return 0;
            }

            int tileSamples = m_seisFile.GetTileSize(); // one tile slice size in samples

            int tileSize = tileSamples * m_sampleSize; // one tile slice size

            // Only the tiles of the load window are written back. The others hold whatever the
            // buffer last had there.
            int tileSpanAmount = tileSize * m_numTiles; // tile span
            int st = m_localStartTileIndex * tileSize; // how far into the tiles to start

            m_seisFile.PutSampleBytes(m_fileSamples, st, ((long)m_index) * tileSpanAmount + st, (m_localEndTileIndex - m_localStartTileIndex + 1) * tileSize);
            m_dirty = false;

            return 0;
        }

        public MoveTraceResult CorrectColumnLoaded(int iline, int xline, SeisTrace pTrace, bool flush)
        {
            bool res = m_inlineRange.WithinInclusive(iline) && m_crosslineRange.WithinInclusive(xline);

            if (!res) // New column is required
            {
                // The old column has to be flushed before LoadData overwrites the shared buffer,
                // or stored traces are lost.
                if (flush)
                {
                    Flush();
                }

                // The window is fitted to the requesting trace, not to the whole column, so a
                // trace from a different column loads only the tiles it needs.
                ComputeTileLoadRange(pTrace.m_startSample, pTrace.m_numSamples, out m_localStartTileIndex, out m_localEndTileIndex);
                LoadData(iline, xline);
                return MoveTraceResult.mtColDisk;
            }
            // The window's sample bounds are offset by the volume start sample. This is the
            // reverse of ComputeTileLoadRange.
            res = (pTrace.m_startSample >= m_localStartTileIndex * m_tileSizeTime + m_seisFile.m_brickInfo.m_svStartSample) &&
                (pTrace.m_startSample + pTrace.m_numSamples - 1 < (m_localEndTileIndex + 1) * m_tileSizeTime + m_seisFile.m_brickInfo.m_svStartSample);

            if (!res) // correction of tile group is required
            {
                int startTileNum, endTileNum;
                ComputeTileLoadRange(pTrace.m_startSample, pTrace.m_numSamples, out startTileNum, out endTileNum);
                // Only the missing tiles are counted. A side that already covers the trace adds 0.
                int numLowerTiles = (m_localStartTileIndex - startTileNum > 0) ? (m_localStartTileIndex - startTileNum) : 0;
                int numHigherTiles = (endTileNum - m_localEndTileIndex > 0) ? (endTileNum - m_localEndTileIndex) : 0;
                AppendTiles(numLowerTiles, numHigherTiles);
                return MoveTraceResult.mtColAppend;
            }

            return MoveTraceResult.mtColHit;
        }

        public MoveTraceResult MoveTrace(int iline, int xline, SeisTrace theTrace, bool storing)
        {
            // A read that loads another column flushes a dirty one too; Flush skips a clean one.
            MoveTraceResult traceMoveResult = CorrectColumnLoaded(iline, xline, theTrace, true);

            // Callers see the cache outcome, or mtColErr when the trace could not be moved.
            if (MoveTheTrace(iline, xline, theTrace, storing) == MoveTraceResult.mtColErr)
                traceMoveResult = MoveTraceResult.mtColErr;

            // A read keeps a column dirty that holds stored samples not yet flushed.
            m_dirty = m_dirty || storing;

            return traceMoveResult;
        }

        public void TracePointToLocal(int iline, int xline, out int localInline, out int localCrossline)
        {
            localInline = iline - m_inlineRange.Min;
            localCrossline = xline - m_crosslineRange.Min;
        }

        public int CalcDataPtrOffset(int tileIndex, int localInline, int localCrossline)
        {
            int timeSize = m_seisFile.GetTileSizeTime();
            int tileSize = m_seisFile.GetTileSize();
            int scanSize = m_seisFile.GetTileScanSize();

            // Within a tile, samples are ordered inline, then crossline, then time. Time is
            // contiguous, so each trace piece in a tile is one run.
            int elementIndex = (tileIndex * tileSize + localInline * scanSize + localCrossline * timeSize);

            return elementIndex * m_sampleSize;
        }

        /// <summary>
        /// The function provides for faster access to a vol file trace.  The user must allocate all of the space
        /// and computer the indexes to pass to the function.
        /// </summary>
        public MoveTraceResult MoveTraceFast(int iline, int xline, SeisTrace theTrace)
        {
            return MoveTheTrace(iline, xline, theTrace, false);
        }

        /// <summary>
        /// Another fast access mechanism for getting a sample from the loaded column.
        /// This function must convert all samples into floating point values when returning.
        /// </summary>
        public unsafe float GetLocalSampleFast(int x, int y, int z)
        {
            int tileIndex = z / m_tileSizeTime;
            // z is counted from the column's first sample, not from m_svStartSample, and it is not
            // checked against the loaded window.
            int elementIndex = tileIndex * m_tileSize + (x - m_inlineRange.Min) * m_tileScanSize + (y - m_crosslineRange.Min) * m_tileSizeTime + z % m_tileSizeTime;

            // The stored samples are normalized, and the trace's max scalar scales them back. A
            // NaN scalar marks a trace with no data.
            float maxAmp = m_seisFile.FastGetMaxTraceScalar(x, y);
            if (float.IsNaN(maxAmp))
            {
                return float.NaN;
            }
            // The fixed statement pins the buffer only for the length of the read.
            fixed (byte* pSample = &m_fileSamples[elementIndex * m_sampleSize])
            {
                sbyte* pDesDataByte = (sbyte*)pSample;
                switch (m_sampleFormat)
                {
                    case SampleFormatType.Byte:
                        maxAmp *= (*pDesDataByte) / 127.0f;
                        break;
                    case SampleFormatType.Float:
                        // Float samples are divided by 127 the same way as byte samples.
                        maxAmp *= (*(float*)(pDesDataByte)) / 127.0f;
                        break;
                    case SampleFormatType.Short:
                        // Short samples are divided by 127*256, which puts them on the same scale
                        // as byte samples.
                        maxAmp *= (*(Int16*)(pDesDataByte)) / (127.0f * 256.0f);
                        break;
                    // Unknown formats return the scalar without scaling.
                    default: break;
                }
            }

            return maxAmp;
        }

        /// <summary>
        /// The common function for moving a given SeisTrace either into or out of memory based on <paramref name="isStoring"/>.
        /// Returns mtColErr if the trace lies outside the tile coverage of the column.
        /// </summary>
        private unsafe MoveTraceResult MoveTheTrace(int iline, int xline, SeisTrace theTrace, bool isStoring)
        {
            int localInline; // local line number
            int localCrossline; // local cross line number
            TracePointToLocal(iline, xline, out localInline, out localCrossline);
            var pSrcTrace = theTrace.GetBufferLock();
            var srcTrace = (sbyte*)pSrcTrace.AddrOfPinnedObject().ToPointer(); // base of the trace destination pointer

            int baseIndex = CalcDataPtrOffset(0, localInline, localCrossline);
            // The array is pinned while the address taken next is in use.
            var pDataBase = GCHandle.Alloc(m_fileSamples, GCHandleType.Pinned);
            var colTrace = (sbyte*)Marshal.UnsafeAddrOfPinnedArrayElement(m_fileSamples, baseIndex).ToPointer(); // base of the column sample pointer

            int tileSize = m_seisFile.GetTileSizeTime();
            int fullColTileSize = m_seisFile.GetTileSize();

            int colTileCoverage = m_seisFile.VolGeom.NumK;

            // The trace start is made relative to the volume's first sample.
            int start = theTrace.m_startSample - m_seisFile.m_brickInfo.m_svStartSample;
            int numSamples = theTrace.m_numSamples;

            if (start < 0)
            {
                // Samples before the volume start are skipped in the trace buffer, and the run is
                // shortened by as many.
                srcTrace += (-start) * m_sampleSize;
                numSamples += start;
                start = 0;
            }

            int stop = start + numSamples - 1;
            int startTileNum = (start) / tileSize;
            int startInTile = (start) - startTileNum * tileSize;
            int stopTileNum = (stop) / tileSize;

            // The range check is against the full column height, not the loaded window. A trace
            // inside the column but outside the window still copies stale buffer bytes.
            int maxTileNum = (colTileCoverage - 1) / tileSize;

            if (stopTileNum > maxTileNum || startTileNum < 0)
            {
                pSrcTrace.Free();
                pDataBase.Free();
                return MoveTraceResult.mtColErr;
            }

            for (int i = startTileNum; i <= stopTileNum; i++)
            {
                int runLength = tileSize;
                int tileStartOffset = 0;

                // When the trace fits in one tile, the whole trace is one run starting at the
                // in-tile offset.
                if (startTileNum == stopTileNum)
                {
                    tileStartOffset = startInTile;
                    runLength = numSamples;
                }
                else if (i == startTileNum)
                {
                    tileStartOffset = startInTile;
                    runLength = tileSize - startInTile;
                }
                else if (i == stopTileNum)
                {
                    // Only the last tile gets a partial run, up to the stop sample. Middle tiles
                    // copy a full tile height.
                    runLength = stop - stopTileNum * tileSize + 1;
                }
                // This is the trace sample index where the run for tile i starts. For example,
                // with tile 64 and start offset 10, tile i+1 starts at trace sample 54.
                int moveSourceStart = (i - startTileNum) * tileSize - startInTile + tileStartOffset;
                int moveSourceOffset = moveSourceStart * m_sampleSize;
                var pMoveSourceBase = srcTrace + moveSourceOffset;

                int tileOffset = tileStartOffset * m_sampleSize;
                int tileSpanAmount = fullColTileSize * m_sampleSize;

                // The index is an int product widened to long only after it is computed.
                long moveInspanOffset = i * tileSpanAmount + tileOffset;
                var pMoveInspanBase = colTrace + moveInspanOffset;

                int moveDataSize = runLength * m_sampleSize;
                // Bytes are copied one at a time, so any sample size works.
                if (isStoring)
                    for (int j = 0; j < moveDataSize; j++)
                        pMoveInspanBase[j] = pMoveSourceBase[j];
                else
                    for (int j = 0; j < moveDataSize; j++)
                        pMoveSourceBase[j] = pMoveInspanBase[j];
            }
            pSrcTrace.Free();
            pDataBase.Free();
            return MoveTraceResult.mtColHit;
        }

        public void CopyData(SeisColumn pSrc)
        {
            // Only the position and the data are copied. The file, sizes and dirty flag stay as
            // they are, and the source and target must have been initialized with the same
            // geometry.
            m_index = pSrc.m_index;
            m_inlineIndex = pSrc.m_inlineIndex;
            m_crosslineIndex = pSrc.m_crosslineIndex;

            m_localStartTileIndex = pSrc.m_localStartTileIndex;
            m_localEndTileIndex = pSrc.m_localEndTileIndex;

            // Only the bounds are copied: each column keeps its own interval objects, which
            // TracePointToGlobal refills in place.
            m_inlineRange = new Interval<int>(pSrc.m_inlineRange.Min, pSrc.m_inlineRange.Max);
            m_crosslineRange = new Interval<int>(pSrc.m_crosslineRange.Min, pSrc.m_crosslineRange.Max);

            Array.Copy(pSrc.m_fileSamples, m_fileSamples, TotalColumnBytes());
        }
    }

}
