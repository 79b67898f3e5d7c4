/*
 * Reads and writes a 3D seismic volume through a SeisFile, addressed by inline, crossline and
 * sample index. OpenVolume, OpenVolumeForWrite or Attach must run first: each fills the geometry,
 * headers, brick info, the sample offset m_svStartSample and the timeslice tile index range, and
 * sets m_isFileOpen, which most public methods check before touching the file. Bulk reads walk the
 * timeslice tiles that cover the request. A tile with no live traces is marked with NaN without
 * reading it; other tiles are read trace by trace or sample by sample. GetTraceBlock and GetVolume
 * overlap work: they load a tile's column while the previous tile's traces are still being read on
 * an asynchronously invoked delegate, then swap the file's column buffers. Writes open the output
 * trace cache once and store one SeisTrace at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

using callerel.datatypes.geometry;
using callerel.datatypes.exceptions;
using callerel.datatypes.surface;
using callerel.datatypes.seismic;
using callerel.generics.arrays;
using callerel.generics.intervals;

namespace callerel.datatypes.seismic3D
{
    public partial class CALLERELSeismic3DFile64 : IGGXSeismic3D, ISeismic3D, ISeismic3DRead, ISeismic3DReadAdv, ISeismic3DWriteAdv
    {
        /// <summary>
        /// Signature for writing one trace into a trace-oriented cube at local indices. When isLive
        /// is false, the target is filled with NaN instead of trace data.
        /// </summary>
        internal delegate void AssignTraceToVol(float[][][] vol, int ilineLoc, int xlineLoc, SeisTrace seisTrace, bool isLive);
        /// <summary>
        /// Stays null until OpenVolume, OpenVolumeForWrite or Attach reads the geometry from the
        /// file, so range checks that use it need an open file.
        /// </summary>
        private VolumeGeometry m_geom=null;
        private SeismicHeader m_commonHeader;
        private CALLERELSeismicHeaderEx m_callerelHeader;
        private CALLERELSeismic3DBrickInfo m_brickInfo;
        /// <summary>
        /// Single reusable trace buffer shared by all reads and writes. InitTheSeisTrace rebuilds
        /// it only when the sample window changes, and Close clears it.
        /// </summary>
        private SeisTrace m_pTrace;
        /// <summary>
        /// Set once the input move-traces mode is open, and also by OpenWriteTraceCache. Either
        /// way, OpenTraceCache then skips opening input mode.
        /// </summary>
        private bool m_isTraceCacheOpen;
        private bool m_isWriteCacheOpen;
        private bool m_isFileOpen;
        /// <summary>
        /// Holds the bounds of the timeslice tile indices. GetTraceBlock clips its tile footprint
        /// to this range.
        /// </summary>
        private IndexRange m_tileIndexer;
        private SeisFile m_pFile;
        /// <summary>
        /// Created on first use by GetColumnDualBuffer and then reused for later calls.
        /// </summary>
        private SeisColumn m_exColumn;
        /// <summary>
        /// Offset added to caller sample indices to get the file's sample indices; taken from the
        /// brick info when a volume is opened or attached.
        /// </summary>
        private int m_svStartSample;
        /// <summary>
        /// Set to AssignTraceOrientedVolume by the constructor, so an assigned replacement must
        /// follow the same indexing and NaN rules.
        /// </summary>
        internal AssignTraceToVol TraceToVol;

        #region Properties
        /// <summary>
        /// The setter replaces the geometry used by the range checks below without changing the
        /// open file.
        /// </summary>
        public VolumeGeometry VolumeGeom
        {
            get { return m_geom;}
            set { m_geom = value; }
        }
        public SeismicHeader CommonHeader
        {
            get { return m_commonHeader; }
        }
        public CALLERELSeismic3DBrickInfo CALLEREL3DBrickInfo
        {
            get { return m_brickInfo; }
        }
        public CALLERELSeismicHeaderEx CALLERELHeader
        {
            get { return m_callerelHeader; }
        }
        public IndexRange TileIndexRange
        {
            get { return m_tileIndexer; }
        }
        #endregion

        #region Constructors & destructors
        /// <summary>
        /// Starts with no file. Methods that check m_isFileOpen throw SeismicFileNotOpenedException
        /// until one of the open methods or Attach has run.
        /// </summary>
        public CALLERELSeismic3DFile64()
        {
            m_isTraceCacheOpen=false;
            m_isFileOpen = false;
            m_svStartSample = 0;
            TraceToVol = AssignTraceOrientedVolume;
        }

        /// <summary>
        /// Closes a file still referenced at finalization. After Detach the reference is null, so
        /// an attached file is left to its owner.
        /// </summary>
        ~CALLERELSeismic3DFile64()
        {
            if (m_pFile != null)
            {
                this.Close();
            }
            m_pFile = null;
        }
        #endregion
        
        /// <summary>
        /// Converts a caller sample index to a file sample index. For example, with m_svStartSample
        /// 100, sample 5 becomes 105.
        /// </summary>
        private int SampleSDKToSV(int s)
        {
            return m_svStartSample+s;
        }
        /// <summary>
        /// Inverse of SampleSDKToSV: with m_svStartSample 100, file sample 105 maps back to 5.
        /// </summary>
        private int SampleSVToSDK(int s)
        {
            return s - m_svStartSample;
        }

        /// <summary>
        /// Lazily builds the column helper against whatever file is current at its first call, and
        /// returns that same instance on every later call.
        /// </summary>
        private SeisColumn GetColumnDualBuffer()
        {
            if (m_exColumn == null)
            {
                m_exColumn = new SeisColumn();
                m_exColumn.Initialize(m_pFile);
            }
            return m_exColumn;
        }
        /// <summary>
        /// Opens the file's input move-traces mode only once per open file. Close resets the flag
        /// so the next volume opens its own cache.
        /// </summary>
        private void OpenTraceCache()
        {
            if (!m_isTraceCacheOpen)
            {
                m_pFile.OpenMoveTraces(SeisFile.MovetracesType.movetracesInput);
                m_isTraceCacheOpen = true;
            }
        }

        /// <summary>
        /// Called by SetTrace and SetTraces before each store. Because it also sets
        /// m_isTraceCacheOpen, any later read skips opening input mode.
        /// </summary>
        private void OpenWriteTraceCache()
        {
            // Output is opened once, also after a read opened the input cache, which stores
            // nothing. Reads then go through the output cache.
            if (!m_isWriteCacheOpen)
            {
                m_pFile.OpenMoveTraces(SeisFile.MovetracesType.movetracesOutput);
                m_isWriteCacheOpen = true;
            }
            m_isTraceCacheOpen = true;
        }
        /// <summary>
        /// Reuses the shared trace when both the sample count and the start match. For example,
        /// kFirst 10 and kLast 19 give 10 samples; a second call with 10..19 returns the same
        /// object, while 10..20 builds a new one through SeisTrace.HatchTrace.
        /// </summary>
        private SeisTrace InitTheSeisTrace(int kFirst, int kLast)
        {
            int numSamples = kLast - kFirst + 1;
            if (m_pTrace != null && numSamples == m_pTrace.m_numSamples  && m_pTrace.m_startSample == kFirst)
                return m_pTrace;

            m_pTrace = SeisTrace.HatchTrace(m_pFile, kFirst, kLast);
            return m_pTrace;
        }

        /// <summary>
        /// Fills block traces that lie in the requested rectangle but outside the loadable survey
        /// part. The filled cells are those in apron rectangles of half-kernel width around the
        /// survey grid, and each one gets a copy of the nearest loaded trace so an overlap kernel
        /// sees edge data instead of empty traces.
        /// </summary>
        private void HandleSurveyOverlapEffects(TraceBlockBase block, IndexRect loadableRect, IndexRect sectRect)
        {
            int halfKernel = block.BlockMath.Math.OverlapWnd.HalfKernelSize();
            int offsetI, offsetX;
            block.GetTraceOffset(out offsetI, out offsetX);
            foreach (IndexRect apron in IndexRect.GetApronRects(new IndexRect(m_geom.GridGeom), halfKernel))
            {
                IndexRect apronSect = IndexRect.Intersect(apron, sectRect);
                // Aprons that miss the request need no filling.
                if (apronSect.IsEmpty)
                {
                    continue;
                }
                DexIter iter = new DexIter(apronSect);
                for (int i = iter.StartI; i <= iter.EndI; i++)
                {
                    for (int j = iter.StartJ; j <= iter.EndJ; j++)
                    {
                        // int.MaxValue acts as a "no source" marker. Each of the three branches
                        // below assigns both coordinates.
                        int srcI = int.MaxValue;
                        int srcJ = int.MaxValue;
                        if (loadableRect.WithinIRange(i))
                        { // copy from the nearest loadable crossline edge
                            srcI = i;
                            // Strict less-than sends ties to EndJ. For example, j 5 with StartJ 3
                            // and EndJ 7 gives two equal distances of 2, so EndJ is chosen.
                            srcJ = System.Math.Abs(j - loadableRect.StartJ) < System.Math.Abs(j - loadableRect.EndJ) ? loadableRect.StartJ : loadableRect.EndJ;
                        }
                        else if (loadableRect.withinJRange(j))
                        { // copy from the nearest loadable inline edge
                            srcJ = j;
                            // Same choice along inlines: a tie between StartI and EndI picks EndI.
                            srcI = System.Math.Abs(i - loadableRect.StartI) < System.Math.Abs(i - loadableRect.EndI) ? loadableRect.StartI : loadableRect.EndI;
                        }
                        else
                        { // copy from the nearest loadable corner
                            // Corners are ordered (StartI,StartJ), (StartI,EndJ), (EndI,StartJ),
                            // (EndI,EndJ). The distance is the sum of absolute index differences,
                            // and a tie keeps the earlier corner.
                            int[] cornerI = new int[] { loadableRect.StartI, loadableRect.StartI, loadableRect.EndI, loadableRect.EndI };
                            int[] cornerJ = new int[] { loadableRect.StartJ, loadableRect.EndJ, loadableRect.StartJ, loadableRect.EndJ };
                            int nearest = 0;
                            int minDist = int.MaxValue;
                            for (int c = 0; c < 4; c++)
                            {
                                int dist = System.Math.Abs(i - cornerI[c]) + System.Math.Abs(j - cornerJ[c]);
                                if (dist < minDist)
                                {
                                    minDist = dist;
                                    nearest = c;
                                }
                            }
                            srcI = cornerI[nearest];
                            srcJ = cornerJ[nearest];
                        }
                        if (srcI != int.MaxValue && srcJ != int.MaxValue)
                        {
                            // Grid indices are shifted by the block's trace offset to index its
                            // local arrays. The source must already hold loaded data, which is why
                            // GetTraceBlock calls this only after all tile reads have finished.
                            float[] src = block.Traces[srcI - offsetI][srcJ - offsetX];
                            float[] dst = block.Traces[i - offsetI][j - offsetX];
                            // Copies src.Length samples, so every destination trace must be at
                            // least as long as its source.
                            Array.Copy(src, dst, src.Length);
                        }
                    }
                }
            }
        }

        #region Volume Opening Methods
        /// <summary>
        /// Opens with Open(true, true). If the file raises Meta64ConversionException, the seismic
        /// API is asked to convert it and the open is retried once. When conversion reports
        /// failure, the original exception is rethrown.
        /// </summary>
        public void OpenVolume(string fileName)
        {
            try
            {
                m_pFile = new SeisFile(fileName);
                m_pFile.Open(true, true);
            }
            catch (Meta64ConversionException e)
            {
                if (!CALLERELSeismicApi.CALLERELSeismicApiFactory.GetSeismicApiAccess().ConvertSeismic3D(fileName))
                {
                    throw e;
                }
                else 
                {
                    // try again
                    m_pFile = new SeisFile(fileName);
                    m_pFile.Open(true, true);
                }
            }
            // Geometry and headers are taken as references from the opened file, and the
            // properties above expose them directly.
            m_geom = m_pFile.VolGeom;
            m_brickInfo = m_pFile.m_brickInfo;
            m_commonHeader = m_pFile.m_header;
            m_callerelHeader = m_pFile.m_callerelHeaderEx;

            m_isFileOpen = true;

            m_svStartSample = m_brickInfo.m_svStartSample;
            
            // Tile bounds use the timeslice aspect, which is the same aspect every tile lookup in
            // this class uses.
            m_tileIndexer = new IndexRange(m_pFile.GetTileIndexBounds(SeisFile.SeisAspectType.timesliceAspect));
           
        }

        /// <summary>
        /// Same sequence as OpenVolume, except the first argument to Open is false. Conversion and
        /// a single retry also apply here.
        /// </summary>
        public void OpenVolumeForWrite(string fileName)
        {
            try
            {
                m_pFile = new SeisFile(fileName);
                m_pFile.Open(false, true);
            }
            catch (Meta64ConversionException e)
            {
                if (!CALLERELSeismicApi.CALLERELSeismicApiFactory.GetSeismicApiAccess().ConvertSeismic3D(fileName))
                {
                    throw e;
                }
                else
                {
                    // try again
                    m_pFile = new SeisFile(fileName);
                    m_pFile.Open(false, true);
                }
            }
            m_geom = m_pFile.VolGeom;
            m_brickInfo = m_pFile.m_brickInfo;
            m_commonHeader = m_pFile.m_header;
            m_callerelHeader = m_pFile.m_callerelHeaderEx;

            m_isFileOpen = true;

            m_svStartSample = m_brickInfo.m_svStartSample;

            m_tileIndexer = new IndexRange(m_pFile.GetTileIndexBounds(SeisFile.SeisAspectType.timesliceAspect));
        }
        /// <summary>
        /// Adopts an already open Wavelet3DFile and pulls geometry, common header and brick info
        /// from it by reference. m_callerelHeader is not assigned here.
        /// </summary>
        internal void Attach(Wavelet3DFile file)
        {
            this.m_pFile = file;
            file.GetFixedDimMetadata(ref m_geom, ref m_commonHeader, ref m_brickInfo);
            m_isFileOpen = true;
            m_svStartSample = m_brickInfo.m_svStartSample;
            m_tileIndexer = new IndexRange(m_pFile.GetTileIndexBounds(SeisFile.SeisAspectType.timesliceAspect));
        }
        /// <summary>
        /// Drops the reference without closing the file. Afterwards Close and the finalizer do
        /// nothing with it, because both test for a null file.
        /// </summary>
        internal void Detach()
        {
            m_pFile = null;
        }
        /// <summary>
        /// Acts only when a file is open and still referenced, so calling it twice is harmless.
        /// </summary>
        public void Close()
        {
            if (m_isFileOpen && m_pFile != null)
            {
                m_pFile.Close();
                m_isFileOpen = false;
                // A volume opened next gets its own trace caches and trace.
                m_isTraceCacheOpen = false;
                m_isWriteCacheOpen = false;
                m_pTrace = null;
            }
        }
        #endregion Volume Opening Methods
        /// <summary>
        /// Converts a tile's rectangle into a 2D inclusive range with step 1 along inline and
        /// crossline.
        /// </summary>
        public IndexRange GetTileRange(int inlineTileIndex, int crosslineTileIndex)
        {

            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            // Uses the timeslice aspect, so the rectangle covers inline and crossline only.
            IndexRect temp = m_pFile.GetTileRect(SeisFile.SeisAspectType.timesliceAspect, inlineTileIndex, crosslineTileIndex);
            Index i1 = new Index(new[] { temp.StartI, temp.StartJ });
            Index i2 = new Index(new[] { temp.EndI, temp.EndJ });

            return new IndexRange(i1, i2, new Index(new[] { 1, 1 })); 
        }

        public IndexRect GetTileRect(int inlineTileIndex, int crosslineTileIndex)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            return m_pFile.GetTileRect(SeisFile.SeisAspectType.timesliceAspect, inlineTileIndex, crosslineTileIndex);
        }

        /// <summary>
        /// Passes sample 0 and discards the time tile index, so only the inline and crossline tile
        /// indices are returned.
        /// </summary>
        public void GetTileIndices(int iline, int xline, out int iTileDex, out int xTileDex)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            int zTileDex;
            m_pFile.GetTileIndices(iline, xline, 0, out iTileDex, out xTileDex, out zTileDex);
        }


        #region Load Methods
        /// <summary>
        /// The sample index is shifted to file terms, and the file's status code is then
        /// translated: 0 returns the sample, 1 gives NaN for a dead trace, 2 throws an out-of-range
        /// exception and 3 throws a read exception. Any other code returns whatever value the file
        /// wrote to the out parameter.
        /// </summary>
        public float GetSample(int iline, int xline, int k)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            float sample;
            int returnStatus =  m_pFile.RetrieveSample(iline, xline, SampleSDKToSV(k), out sample);

            if (returnStatus == 0)
            { // 0 means trace is live, and sample is valid - perfection
                return sample;            
            }
            else if (returnStatus ==1)
            { // 1 trace is dead,should be treated as NaN in our lingo
                return float.NaN;
            }
            else if (returnStatus == 2)
            { // out of volume geometry range
                throw new System.ArgumentOutOfRangeException("inline, xline, or sample", "Out of range");
            }
            else if (returnStatus == 3)
            { // we've got a confused file pointer; bad.
                throw new TraceRead3DException();
            }
            return sample;
        }
        /// <summary>
        /// Reads samples kFirst..kLast of one trace into the caller's array, starting at
        /// traceIndexOffset. A dead trace is marked with NaN through ArrayUtil.SetArray, starting
        /// from that offset.
        /// </summary>
        public void GetTrace(int iline, int xline, int kFirst, int kLast, float[] trace, int traceIndexOffset)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (trace == null)
            {
                throw new System.ArgumentNullException("trace");
            }
            // For example, kFirst 10 and kLast 19 need 10 slots, so a 15-element array with offset
            // 6 leaves only 9 and the call throws.
            int numSamples = kLast - kFirst + 1;
            // The samples go from traceIndexOffset on, so they must fit after it.
            if (trace.Length - traceIndexOffset < numSamples)
            {
                throw new System.ArgumentOutOfRangeException("Trace", "Trace array length not long enough");
            }
            // The shared trace is sized before the cache opens, and the liveness test runs before
            // retrieval so dead traces are never read.
            SeisTrace pTrace = InitTheSeisTrace(kFirst, kLast);
            OpenTraceCache();

            if (m_pFile.LiveTrace(iline, xline))
            {
                // Any nonzero status from RetrieveTrace counts as a read failure.
                if (m_pFile.RetrieveTrace(iline, xline, pTrace) != 0)
                {
                    throw new TraceRead3DException();
                }
                pTrace.GetFloatVector(trace, traceIndexOffset, numSamples);
            }
            else
            {
                ArrayUtil.SetArray<float>(trace, float.NaN, traceIndexOffset);
            }
        }

        /// <summary>
        /// Fills traces in the order the range enumerates its inline/crossline pairs, one array per
        /// pair. The first array is used for the first pair, and so on.
        /// </summary>
        public void GetTraces(IndexRange range, float[][] traces)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (traces == null)
            {
                throw new System.ArgumentNullException("traces");
            }
            if (traces.Length < range.IterateCount)
            {
                throw new System.ArgumentOutOfRangeException("Traces", "Too few traces allocated to get section");
            }
            // range[2] is taken as the number of samples per trace. Each target array is checked
            // against it only when its turn comes, so earlier traces may already be filled when a
            // short one throws.
            int samplesPerTrace = range[2];
            SeisTrace pTrace = InitTheSeisTrace(range.Start[2], range.End[2]);
            OpenTraceCache();
            int ii = 0;
            foreach (Index2 ixj in range)
            {
                float[] trace = traces[ii++];
                if (trace.Length < samplesPerTrace)
                {
                    throw new System.ArgumentOutOfRangeException("Trace", "Too few samples allocated to load trace");
                }
                if (m_pFile.LiveTrace(ixj.i, ixj.j))
                {
                    if (m_pFile.RetrieveTrace(ixj.i, ixj.j, pTrace) != 0)
                    {
                        // The message names the failing inline, crossline and dataset so a failed
                        // read can be traced to its volume.
                        throw new Exception(String.Format("TraceReadError: {0}, {1} on volume {2}", ixj.i.ToString(), ixj.j.ToString(), m_pFile.m_header.m_datasetName));
                    }
                    pTrace.GetFloatVector(trace);
                }
                else
                {
                    ArrayUtil.SetArray<float>(trace, float.NaN);
                }
            }
        }

        /// <summary>
        /// Interpolates a trace at each fractional grid point from the four surrounding grid
        /// traces. Points are clamped to the survey, and when any neighbour is dead the result is
        /// the nearest neighbour's trace, or NaN if that one is dead.
        /// </summary>
        public void GetArbitraryTraces(IList<IndexD2> gridPts,  int kFirst, int kLast, float[][] traces)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }

            if (traces == null)
            {
                throw new System.ArgumentNullException("traces");
            }

            // Both sample bounds must lie inside the volume's sample range.
            Interval<int> kGridRange = m_geom.KGridRange();
            if (!kGridRange.WithinInclusive(kFirst) || !kGridRange.WithinInclusive(kLast))
            {
                throw new System.ArgumentOutOfRangeException("K Index out of volume's range");
            }
            int samplesPerTrace = kLast - kFirst + 1;
            // Only the first output array's length is checked; the rest are assumed to have the
            // same length.
            if (traces[0].Length < samplesPerTrace)
            {
                throw new System.ArgumentOutOfRangeException("Traces", "Too few traces allocated to get section");
            }

            // Four neighbour buffers are shared by all points. Buffer n corresponds to bit 1 << n
            // of liveMask.
            float[][] neighborTraces = JaggedArray.Allocate<float>(4, samplesPerTrace);
            float[] iLineXlineTrace = neighborTraces[0];
            float[] iLinePlus1XlineTrace = neighborTraces[1];
            float[] iLineXlinePlus1Trace = neighborTraces[2];
            float[] iLinePlus1XlinePlus1Trace = neighborTraces[3];
            SeisTrace pTrace = InitTheSeisTrace(kFirst, kLast);
            OpenTraceCache();
            int ilineMin= m_geom.GridGeom.IStart, ilineMax= m_geom.GridGeom.IEnd;
            int xlineMin = m_geom.GridGeom.JStart, xlineMax = m_geom.GridGeom.JEnd;
            try
            {
                for (int i=0; i<gridPts.Count;i++)
                { // read in main four neighboring traces

                    int liveMask = 0;
                    float[] trace = traces[i];
                    IndexD2 ixj = gridPts[i];
                    // The cast truncates toward zero before clamping. For example, point (12.3,
                    // 40.8) reads traces (12,40), (13,40), (12,41) and (13,41). At the last
                    // inline, i+1 clamps back onto the same inline, so two neighbours are the same
                    // trace.
                    int ilineMinPos = Clamp((int)ixj.i, ilineMin, ilineMax);
                    int xlineMinPos = Clamp((int)ixj.j, xlineMin, xlineMax);
                    int ilinePlus1Pos = Clamp((int)(ixj.i + 1), ilineMin, ilineMax);
                    int xlinePlus1Pos = Clamp((int)(ixj.j + 1), xlineMin, xlineMax);


                    // ReadTrace leaves a buffer untouched when its trace is dead, so the buffer
                    // may still hold the previous point's data. Only buffers whose bit is set are
                    // used below.
                    liveMask = (ReadTrace(ilineMinPos, xlineMinPos, kFirst, kLast, pTrace, iLineXlineTrace)) ? liveMask | 1 : liveMask;
                    liveMask = (ReadTrace(ilinePlus1Pos, xlineMinPos, kFirst, kLast, pTrace, iLinePlus1XlineTrace)) ? liveMask | 2 : liveMask;
                    liveMask = (ReadTrace(ilineMinPos, xlinePlus1Pos, kFirst, kLast, pTrace, iLineXlinePlus1Trace)) ? liveMask | 4 : liveMask;
                    liveMask = (ReadTrace(ilinePlus1Pos, xlinePlus1Pos, kFirst, kLast, pTrace, iLinePlus1XlinePlus1Trace)) ? liveMask | 8 : liveMask;

                    // 15 means all four bits are set, so every neighbour is live.
                    if (liveMask != 15)
                    { // some of the four were dead, we can't average
                      // choose the closest trace to ixj2d and return far (0,+inf) if its dead
                        int idxClosestPt = this.NearestTrace(ixj);
                        // The index from NearestTrace is used both as a bit position and as a
                        // buffer index, so it must follow the same 0..3 neighbour order.
                        if ((liveMask & (1 << idxClosestPt)) == 0)
                        { // closest trace was dead
                            ArrayUtil.SetArray<float>(trace, float.NaN);
                        }
                        else
                        {
                            float[] closest = neighborTraces[idxClosestPt];
                            // Copies no more than the shorter of the two lengths.
                            Array.Copy(closest, trace, Math.Min(trace.Length, closest.Length));
                        }
                    }
                    else
                    {
                        // weights are product of normalized distance of the two coordinates - such that the total weight is 1.0
                        // ie, wt=(1-x)*(1-z) + x*(1-z) + (1-x)*z + x*z where x and z (and thusly 1-x and 1-z) are each between 0 and 1
                        float fracI = (float)(ixj.i - System.Math.Floor(ixj.i));
                        // Example: fracI 0.3 and fracJ 0.8 give w1 0.14, w2 0.06, w3 0.56 and w4
                        // 0.24, which sum to 1.
                        float fracJ = (float)(ixj.j - System.Math.Floor(ixj.j));

                        float w1 = (1 - fracI) * (1 - fracJ);
                        float w2 = fracI * (1 - fracJ);
                        float w3 = (1 - fracI) * fracJ;
                        float w4 = fracI * fracJ;

                        // This loop runs over the kLast-kFirst+1 samples the neighbour traces hold;
                        // a longer output trace keeps the rest as it was.
                        for (int zi = 0; zi < samplesPerTrace; zi++)
                        {
                            trace[zi] = w1 * iLineXlineTrace[zi] +
                                        w2 * iLinePlus1XlineTrace[zi] +
                                        w3 * iLineXlinePlus1Trace[zi] +
                                        w4 * iLinePlus1XlinePlus1Trace[zi];
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A trace read error is passed on, not dropped with the remaining traces unfilled.
                throw;
            }
        }

        /// <summary>
        /// Limits val to the range [min, max]. For example, Clamp(205, 100, 200) returns 200.
        /// </summary>
        private int Clamp(int val, int min, int max)
        {
            return Math.Min(max, Math.Max(min, val));
        }
        /// <summary>
        /// Read trace and check if live
        /// </summary>
        private bool ReadTrace(int iline, int xline, int kFirst, int kLast, SeisTrace pTrace, float[] trace)
        {
            // Reads the whole trace into the caller's buffer only when it is live. Any nonzero
            // retrieval status throws with the inline, crossline and dataset name.
            if (m_pFile.LiveTrace(iline, xline))
            {
                if (m_pFile.RetrieveTrace(iline, xline, pTrace) != 0)
                {
                    throw new Exception(String.Format("TraceReadError: {0}, {1} on volume {2}", iline.ToString(), xline.ToString(), m_pFile.m_header.m_datasetName));
                }
                pTrace.GetFloatVector(trace);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a range spanning the whole inline and crossline grid at a single sample, then
        /// hands it to the range overload.
        /// </summary>
        public void GetSlice(int sampleIndex, float[][] slice)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            Interval<int> iGridRange = m_geom.GridGeom.IGridRange();
            Interval<int> jGridRange = m_geom.GridGeom.JGridRange();
            Interval<int> zGridRange = m_geom.KGridRange();

            if (!zGridRange.WithinInclusive(sampleIndex))
            {
                throw new System.IndexOutOfRangeException("GetSlice sampleIndex out of range");
            }
            Index minCorner = new Index(new[] { iGridRange.Min, jGridRange.Min, sampleIndex });
            Index maxCorner = new Index(new[] { iGridRange.Max, jGridRange.Max, sampleIndex });
            IndexRange range = new IndexRange(minCorner, maxCorner, new Index(new[] { 1, 1, 1 }), 2);
            GetSlice(range, slice);
        }

        /// <summary>
        /// Marks each grid cell of the iterator in a 2D slice with NaN, shifting grid indices by
        /// the slice offsets.
        /// </summary>
        private void SetNull(DexIter di, float[][] slice, int offsetI, int offsetX)
        {
            for (int i = di.StartI; i <= di.EndI; i++)
            {
                for (int x = di.StartJ; x <= di.EndJ; x++)
                {
                    slice[i - offsetI][x - offsetX] = float.NaN;
                }
            }
        }
        /// <summary>
        /// With allZ set, the whole trace is filled with NaN. Otherwise only its first sample is
        /// set, which is how GetTraceBlock marks dead traces.
        /// </summary>
        private void SetNull(DexIter di, float[][][] cube, int offsetI, int offsetX, bool allZ)
        {
            for (int i = di.StartI; i <= di.EndI; i++)
            {
                for (int x = di.StartJ; x <= di.EndJ; x++)
                {
                    if (allZ)
                    {
                        ArrayUtil.SetArray<float>(cube[i - offsetI][x - offsetX], float.NaN);

                    }
                    else
                    {
                        cube[i - offsetI][x - offsetX][0] = float.NaN;
                    }
                }
            }
        }


        /// <summary>
        /// Reads one time slice over a range by walking the timeslice tiles that cover it. The
        /// surface view supplies the offsets that map grid indices into the caller's array, and an
        /// unrecognised array shape is rejected.
        /// </summary>
        public void GetSlice(IndexRange range, float[][] slice)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (slice == null)
            {
                throw new System.ArgumentNullException("traces");
            }
            Interval<int> sampleRange = m_geom.KGridRange();
            int sampleIndex = range.Start[2];
            if (!sampleRange.WithinInclusive(sampleIndex))
            {
                throw new System.IndexOutOfRangeException("GetSlice sampleIndex out of range");
            }

            GeoRefSurfaceView view = new GeoRefSurfaceView(m_geom.GridGeom, new IndexRect(range), slice);
            if (view.ViewType == GridSurfView.View_NONE)
            {
                throw new ArgumentException("The slice doesn't match one of the pre-determined surface view types");
            }
            int offsetI = view.OffsetI, offsetX = view.OffsetJ;

            IndexRect request = new IndexRect(range);

            int tileStartI, tileStartJ, tileStartZ;
            // Tile indices of the request's two corners bound the footprint of tiles to visit.
            m_pFile.GetTileIndices(request.StartI, request.StartJ, range.Start[2], out tileStartI, out tileStartJ, out  tileStartZ);
            int tileEndI, tileEndJ, tileEndZ;
            m_pFile.GetTileIndices(request.EndI, request.EndJ, range.End[2], out tileEndI, out tileEndJ, out tileEndZ);

            IndexRect tileFootPrint = new IndexRect(tileStartI, tileStartJ, tileEndI, tileEndJ);

            foreach (Index2 inxjn in tileFootPrint)
            {
                IndexRect tileArea = m_pFile.GetTileRect(SeisFile.SeisAspectType.timesliceAspect, inxjn.i, inxjn.j);
                IndexRect intersect = IndexRect.Intersect(tileArea, request);
                // Tiles without live traces are filled with NaN and never read.
                if (!m_pFile.AnyLiveTracesInTile(inxjn.i, inxjn.j))
                {
                    SetNull(new DexIter(intersect), slice, offsetI, offsetX);
                }
                else
                {
                    // The sample index is shifted to file terms, and any nonzero status throws.
                    if (m_pFile.RetrieveSamples(tileArea, request, SampleSDKToSV(sampleIndex), slice, offsetI, offsetX) != 0)
                    {
                        throw new TraceRead3DException();
                    }
                }
            }
        }

        #region Horizon Based Slicing
        /// <summary>
        /// Reads, for each trace in the range, the sample at the input horizon plus shift. The
        /// output starts as NaN, so cells that are never reached stay NaN. SurfTileIndexer groups a
        /// tile's trace positions into buckets by sample index, so each bucket loads one tile brick
        /// and fills all its positions.
        /// </summary>
        public void GetSurfaceSlice(IndexRange range, float[][] inSurface, float shift, float[][] slice)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (inSurface == null)
            {
                throw new System.ArgumentNullException("Input Surface");
            }
            if (slice == null)
            {
                throw new System.ArgumentNullException("Output Slice");
            }

            SeisTile pTile = new SeisTile();
            pTile.Initialize(m_pFile);
            GridGeometry geom = m_geom.GridGeom;
            Interval<int> sampleRange = m_geom.KGridRange();
            Interval<int> iGridRange = range.Range(0);
            Interval<int> jGridRange = range.Range(1);
            JaggedArray.SetAllValues<float>(slice, float.NaN);
            GeoRefSurfaceView outputView = new GeoRefSurfaceView(geom, new IndexRect(range), slice);
            GeoRefSurfaceView inView = new GeoRefSurfaceView(geom, new IndexRect(range), inSurface);
            if ((outputView.ViewType == GridSurfView.View_NONE) || (inView.ViewType == GridSurfView.View_NONE))
            {
                throw new ArgumentException("The slice and/or surface doesn't match one of the pre-determined surface view types");
            }
            int inOffsetI = inView.OffsetI, inOffsetX = inView.OffsetJ;
            int outOffsetI = outputView.OffsetI, outOffsetX = outputView.OffsetJ;

            // The rectangle is built from start plus count minus one. For example, start 100 with
            // count 50 gives inlines 100..149.
            IndexRect rect = new IndexRect(range.Start[0], range.Start[1], range.Start[0] + range[0] - 1, range.Start[1] + range[1] - 1);
            int zTileDex;
            int tileStartI, tileStartJ, tileEndI, tileEndJ;
            int tileEndZ;
            m_pFile.GetTileIndices(rect.StartI, rect.StartJ, 0, out tileStartI, out tileStartJ, out zTileDex);
            m_pFile.GetTileIndices(rect.EndI, rect.EndJ, 0, out tileEndI, out tileEndJ, out tileEndZ);

            SurfTileIndexer indexer = new SurfTileIndexer(this, inSurface, shift, inOffsetI, inOffsetX);


            for (int tileIndexI = tileStartI; tileIndexI <= tileEndI; ++tileIndexI)
            {
                for (int tileIndexJ = tileStartJ; tileIndexJ <= tileEndJ; ++tileIndexJ)
                {
                    IndexRect tile = m_pFile.GetTileRect(SeisFile.SeisAspectType.timesliceAspect, tileIndexI, tileIndexJ);
                    IndexRect intersect = IndexRect.Intersect(rect, tile);
                    int inlineStartIndex = intersect.StartI;
                    int xlineStartIndex = intersect.StartJ;

                    // Tiles with no live traces are skipped and left as NaN.
                    if (m_pFile.AnyLiveTracesInTile(tileIndexI, tileIndexJ))
                    {
                        SurfTileIndexer.OrderedTile otile = indexer.DoIndexRange(intersect.StartI, intersect.EndI, intersect.StartJ,
                                intersect.EndJ);


                        int tileRowLen = otile.RowLen;

                        for (int bi = 0; bi < otile.m_zBuckets.Count; bi++)
                        {
                            SurfTileIndexer.TileZItems bucket = otile.m_zBuckets[bi];
                            // Buckets whose sample index lies outside the volume are skipped and
                            // left as NaN.
                            if (m_geom.KGridRange().WithinInclusive(bucket.ZIndex))
                            {
                                // The time tile index is the bucket's sample index divided by the
                                // tile's time size. For example, sample 130 with a tile size of 64
                                // gives tile 2.
                                int tileIndexK = bucket.ZIndex / m_pFile.GetTileSizeTime();
                                if (pTile.LoadTile(tileIndexI, tileIndexJ, tileIndexK) != 0)
                                {
                                    throw new TraceRead3DException();
                                }

                                List<SurfTileIndexer.TileOffset> pItems = bucket.m_zItems;
                                for (int zz = 0; zz < pItems.Count; zz++)
                                {
                                    int startOffset = pItems[zz].Offset;
                                    for (int tt = 0; tt < pItems[zz].Length; ++tt)
                                    {
                                        // Offsets within a tile are counted row by row across
                                        // crosslines. For example, with a row length of 64, offset
                                        // 130 is row 2 and column 2, added to the first inline
                                        // and crossline of the tile's part of the request.
                                        int traceI = (startOffset + tt) / tileRowLen + inlineStartIndex;
                                        int traceJ = (startOffset + tt) % tileRowLen + xlineStartIndex;
                                        // The tile sample is read at the bucket's sample index
                                        // shifted by m_svStartSample.
                                        slice[traceI - outOffsetI][traceJ - outOffsetX] = pTile.GetSample(traceI, traceJ, bucket.ZIndex + m_svStartSample, false);

                                    }
                                }
                            }
                        }
                    }
                }

            }
        }
        #endregion Horizon Based Slicing
        #region Trace Blocking
        /// <summary>
        /// GetTraceBlockEnumerator() returns an enumeration of the volume in deterministic blocks of traces.  If the overlapMask is null then some blocks may be rectangular, otherwise (overlap defined) then all blocks will be square until you reach the boundary
        /// </summary>
        /// <param name="range">Inclusive in all indicies</param>
        /// <param name="blockInfo">deterministic block information to define call opertation footprints</param>
        /// <param name="overlapWindow">overlap window around each block; must be square when given</param>
        /// <returns></returns>
        public IEnumerator<TraceBlockBase> GetTraceBlockEnumerator(IndexRange range, TraceBlockControl blockInfo, BitKernel overlapWindow)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            // The size check runs only when a window is given; a null window allows any block
            // shape.
            int windowNumI, windowNumJ;
            if (overlapWindow != null)
            {
                overlapWindow.GetSize(out windowNumI, out windowNumJ);
                if (windowNumI != windowNumJ)
                {
                    throw new ArgumentException("The overlap window must be square");
                }
            }
            IndexRect request = new IndexRect(range.Start[0], range.Start[1], range.End[0], range.End[1]);

            m_geom.GridGeom.IGridRange();
            m_geom.GridGeom.JGridRange();

            IndexRect rect = new IndexRect(m_geom.GridGeom);
            // Only a request with no overlap with the survey is rejected. A partly outside request
            // passes, and GetTraceBlock fills its outer part afterwards when an overlap window is
            // set.
            IndexRect intersect = IndexRect.Intersect(rect, request);
            if (intersect.IsEmpty)
            {
                throw new IndexOutOfRangeException("Requested range not proper subset of survey range");
            }
            Interval<int> sampleRange = m_geom.KGridRange();
            Interval<int> subSampleRange = range.Range(2);
            if (!sampleRange.WithinInclusive(subSampleRange.Min) || !sampleRange.WithinInclusive(subSampleRange.Max))
            {
                throw new IndexOutOfRangeException("Requested samples out of range");
            }

            // The input cache must be open before the enumerator starts calling GetTraceBlock.
            OpenTraceCache();
            return new CALLERELTraceBlockEnumerator(range, this, blockInfo, overlapWindow);
        }


        /// <summary>
        /// Loads one block's traces tile by tile. While one tile's traces are read on an
        /// asynchronously invoked delegate, the next tile's column is loaded; the pending read is
        /// waited for, and only then are the column buffers swapped and the next read started. Once
        /// all reads have finished, survey apron traces are filled for overlap windows.
        /// </summary>
        public void GetTraceBlock(TraceBlockBase block)
        {
            IndexRect volMax = new IndexRect(m_pFile.VolGeom.GridGeom);
            IndexRange rng = block.ixLoadRange;
            IndexRect requestRect = new IndexRect(rng);
            rng.Range(2);

            IndexRect intersect = IndexRect.Intersect(requestRect, volMax);

            int tileStartI, tileStartJ, tileStartZ;
            m_pFile.GetTileIndices(requestRect.StartI, requestRect.StartJ, rng.Start[2], out tileStartI, out tileStartJ, out tileStartZ);
            int tileEndI, tileEndJ, tileEndZ;
            m_pFile.GetTileIndices(requestRect.EndI, requestRect.EndJ, rng.End[2], out tileEndI, out tileEndJ, out tileEndZ);

            // The tile footprint is clipped to the file's tile bounds, so corner indices beyond
            // the volume are ignored.
            IndexRect tilerect = new IndexRect(m_tileIndexer);
            IndexRect tileFootPrint = new IndexRect(tileStartI, tileStartJ, tileEndI, tileEndJ);
            IndexRect ij_range = IndexRect.Intersect(tilerect, tileFootPrint);
            Index ixjmin = new Index(new[] { ij_range.StartI, ij_range.StartJ });
            Index ixjmax = new Index(new[] { ij_range.EndI, ij_range.EndJ });
            IndexRange ixj_range = new IndexRange(ixjmin, ixjmax, new Index(new[] { 1, 1 }));

            int offsetI, offsetX, blockLen;
            block.GetTraceOffset(out offsetI, out offsetX);
            blockLen = block.GetBlockTraceLen();
            // The buffer is sized for samples 0..blockLen. Before each read, the delegate sets the
            // real start and count for that trace.
            SeisTrace pTrace = InitTheSeisTrace(0, blockLen);
            bool[] cols = rng.Mask;
            IAsyncResult ar = null;
            ProcessColumn pf = null;
            ProcessColumn readColumns = null;
            foreach (Index2 inxj in ixj_range)
            {
                IndexRect tileArea = GetTileRect(inxj.i, inxj.j);
                // Only the part of the tile inside both the request and the survey is processed.
                IndexRect i_sect = IndexRect.Intersect(IndexRect.Intersect(requestRect, tileArea), volMax);
                if (!i_sect.IsEmpty)
                {
                    if (!m_pFile.AnyLiveTracesInTile(inxj.i, inxj.j))
                    {
                        // For a tile with no live traces, only the first sample of each trace is
                        // set to NaN to mark it dead.
                        SetNull(new DexIter(i_sect), block.Traces, offsetI, offsetX, false);
                    }
                    else
                    {
                        Interval<float> extrms = block.GetExtremes(new IndexRange(new Index(new[] { tileArea.StartI, tileArea.StartJ }),
                                                                          new Index(new[] { tileArea.EndI, tileArea.EndJ }),
                                                                          new Index(new[] { 1, 1 })));

                        // Sample bounds come from the block's value extremes over the whole tile,
                        // so one column load covers every trace that the tile contributes.
                        int sampleMin = m_geom.GeoToKIndex(extrms.Min);
                        int sampleMax = m_geom.GeoToKIndex(extrms.Max);
                        m_pFile.LoadCorrectColumn(i_sect.StartI, i_sect.StartJ, sampleMin + m_svStartSample, sampleMax - sampleMin + 1);


                        // The previous tile's read shares pTrace and the column buffers, so it
                        // must finish before the swap and before a new read starts.
                        if (ar != null)
                        {
                            pf.EndInvoke(ar);
                            ar = null; pf = null;
                        }
                        m_pFile.SwapColumnBuffer();


                        DexIter iter = new DexIter(i_sect);

                        if (readColumns == null)
                        {
                            // Built once and reused for every tile; it captures the block,
                            // offsets, pTrace and blockLen. Each live trace with block info gets
                            // its own start, shifted to file terms, and a count capped at
                            // blockLen. Dead traces or traces without info get NaN in their first
                            // sample.
                            readColumns = delegate(DexIter ix)
                                     {
                                         int startSample = 0, numSamples = 0;
                                         for (int i = ix.StartI; i <= ix.EndI; i++)
                                         {
                                             for (int j = ix.StartJ; j <= ix.EndJ; j++)
                                             {
                                                 float[] trc = block.Traces[i - offsetI][j - offsetX];
                                                 if (m_pFile.LiveTrace(i, j) && block.GetTraceInfo(i, j, ref startSample, ref numSamples))
                                                 {
                                                     pTrace.m_startSample = startSample + m_svStartSample;
                                                     pTrace.m_numSamples = (numSamples < blockLen) ? numSamples : blockLen;
                                                     m_pFile.RetrieveTraceFast(i, j, pTrace);
                                                     pTrace.GetFloatVector(trc);
                                                 }
                                                 else
                                                 {
                                                     trc[0] = float.NaN;
                                                 }
                                             }
                                         }
                                     };
                        }
                        pf = readColumns;
                        // Starts the read of the current tile on another thread, while the loop
                        // moves on to load the next tile's column.
                        ar = pf.BeginInvoke(iter, null, null);
                    }
                }
            }
            // Waits for the last pending read and swaps the buffers once more after the loop.
            if (ar != null)
            {
                pf.EndInvoke(ar);
                m_pFile.SwapColumnBuffer();
                ar = null;
                pf = null;

            }
            // Apron filling runs only when the block has an overlap window and the request reaches
            // outside the survey.
            if (block.BlockMath.Math.OverlapWnd != null)
            {
                if (!intersect.Equals(requestRect))
                {
                    HandleSurveyOverlapEffects(block, intersect, requestRect);
                }
            }
        }
        #endregion Trace Blocking

        #region Full Volume Loading
        /// <summary>
        /// Reads a full cube into vol[i][j][k]. The inline, crossline and sample ranges must each
        /// lie inside the survey, and the array dimensions must equal the range counts.
        /// </summary>
        public void GetVolume(IndexRange range, float[][][] vol)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (vol == null)
            {
                throw new System.ArgumentNullException("traces");
            }
            GridGeometry geom = m_geom.GridGeom;
            Interval<int> iGridRange = geom.IGridRange();
            Interval<int> jGridRange = geom.JGridRange();
            Interval<int> zGridRange = m_geom.KGridRange();
            Interval<int> iGridReqRange = range.Range(0);
            Interval<int> jGridReqRange = range.Range(1);
            Interval<int> zGridReqRange = range.Range(2);

            if (!zGridRange.WithinInclusive(zGridReqRange.Min) || !zGridRange.WithinInclusive(zGridReqRange.Max))
            {
                throw new System.IndexOutOfRangeException("GetVolume sampleIndicies out of range");
            }
            if (!iGridRange.WithinInclusive(iGridReqRange.Min) || !iGridRange.WithinInclusive(iGridReqRange.Max))
            {
                throw new System.IndexOutOfRangeException("GetVolume inline request out of range");
            }
            if (!jGridRange.WithinInclusive(jGridReqRange.Min) || !jGridRange.WithinInclusive(jGridReqRange.Max))
            {
                throw new System.IndexOutOfRangeException("GetVolume crossline request out of range");
            }
            if (!JaggedArray.DimsEqualTo<float>(vol, range[0], range[1], range[2]))
            {
                throw new System.ArgumentOutOfRangeException("Not enough memory allocated to load slice");
            }
            // this is the optimized method 
            bool isBlocked = vol.Length == geom.NumI && vol[0].Length == geom.NumJ;

            OpenTraceCache();
            SeisTrace pTrace = InitTheSeisTrace(range.Start[2], range.End[2]);

            int offsetI = isBlocked ? geom.IStart : iGridReqRange.Min;
            int offsetX = isBlocked ? geom.JStart : jGridReqRange.Min;
            IndexRect request = new IndexRect(range.Start.i, range.Start.j, range.End.i, range.End.j);

            int tileStartI, tileStartJ, tsTile;
            m_pFile.GetTileIndices(request.StartI, request.StartJ, range.Start[2], out tileStartI, out tileStartJ, out  tsTile);
            int tileEndI, tileEndJ, teTile;
            m_pFile.GetTileIndices(request.EndI, request.EndJ, range.End[2], out tileEndI, out tileEndJ, out teTile);

            Index ixjmin = new Index(new[] { tileStartI, tileStartJ });
            Index ixjmax = new Index(new[] { tileEndI, tileEndJ });
            IndexRange ts_range = new IndexRange(ixjmin, ixjmax, new Index(new[] { 1, 1 }));

            IAsyncResult ar = null;
            ProcessColumn pf = null;
            ProcessColumn readColumns = null;
            foreach (Index2 inxj in ts_range)
            {
                IndexRect tileArea = m_pFile.GetTileRect(SeisFile.SeisAspectType.timesliceAspect, inxj.i, inxj.j);
                IndexRect intersect = IndexRect.Intersect(request, tileArea);
                if (!intersect.IsEmpty)
                {
                    if (!m_pFile.AnyLiveTracesInTile(inxj.i, inxj.j))
                    {
                        // Tiles without live traces get NaN in every sample of every trace.
                        SetNull(new DexIter(intersect), vol, offsetI, offsetX, true);
                    }
                    else
                    {
                        // The column is loaded with the shared trace's sample window, which
                        // InitTheSeisTrace set from the requested range.
                        m_pFile.LoadCorrectColumn(intersect.StartI, intersect.StartJ, pTrace.m_startSample, pTrace.m_numSamples);


                        // As in GetTraceBlock, the previous read must finish before the buffer
                        // swap because it uses the same pTrace.
                        if (ar != null)
                        {
                            pf.EndInvoke(ar);
                            ar = null; pf = null;
                        }
                        m_pFile.SwapColumnBuffer();


                        // anonymous delegate used here so we can catch loop vars, ie, vol
                        DexIter iter = new DexIter(intersect);


                        if (readColumns == null)
                        {
                            // Created once and then reused for every tile. Each live trace is
                            // retrieved into pTrace and copied to its cell, and dead traces are
                            // filled with NaN.
                            readColumns = delegate(DexIter ix)
                         {
                             for (int i = ix.StartI; i <= ix.EndI; i++)
                             {
                                 for (int j = ix.StartJ; j <= ix.EndJ; j++)
                                 {
                                     bool isLive = m_pFile.LiveTrace(i, j);
                                     if (isLive)
                                     {
                                         m_pFile.RetrieveTraceFast(i, j, pTrace);

                                     }
                                     float[] readTrc;
                                     readTrc = vol[i - offsetI][j - offsetX];
                                     if (m_pFile.LiveTrace(i, j))
                                     {
                                         m_pFile.RetrieveTraceFast(i, j, pTrace);
                                         pTrace.GetFloatVector(readTrc);
                                     }
                                     else
                                     {
                                         ArrayUtil.SetArray<float>(readTrc, float.NaN);
                                     }

                                 }
                             }

                         };
                        }
                        pf = readColumns;
                        ar = pf.BeginInvoke(iter, null, null);


                    }
                }
            }
            // Waits for the last tile's read so vol is complete before the method returns.
            if (ar != null)
            {
                pf.EndInvoke(ar);
                ar = null;
                pf = null;

            }
        }
        #endregion Full Volume Loading
        #endregion Load Methods

        /// <summary>
        /// Default target of TraceToVol. The indices are already local to the array, and a dead
        /// trace is filled entirely with NaN.
        /// </summary>
        private void AssignTraceOrientedVolume(float[][][] vol, int ilineLoc, int xlineLoc, SeisTrace seisTrace, bool isLive)
        {
            float[] trace = vol[ilineLoc][xlineLoc];
            if (isLive)
            {
                seisTrace.GetFloatVector(trace);
            }
            else
            {
                ArrayUtil.SetArray<float>(trace, float.NaN);
            }

        }

        /// <summary>
        /// The grid range check uses NoCorners, and out-of-range positions throw instead of
        /// reporting dead.
        /// </summary>
        public bool IsTraceLive(int iline, int xline)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (!m_geom.GridGeom.GridPtInRange(iline, xline, GridGeometry.GeoCornerType.NoCorners))
            {
                throw new IndexOutOfRangeException("Inline/Crossline value out of range");
            }
            return m_pFile.LiveTrace(iline, xline);
        }


        /// <summary>
        /// Reads the stored trace maximum and RMS but returns only the maximum, through the ref
        /// argument.
        /// </summary>
        public void GetTraceMax(int iline, int xline, ref double max)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (!m_geom.GridGeom.GridPtInRange(iline, xline, GridGeometry.GeoCornerType.NoCorners))
            {
                throw new IndexOutOfRangeException("Inline/Crossline value out of range");
            }
            float traceMax, traceRms;
            m_pFile.GetTraceScalars(iline, xline, out traceMax, out traceRms);
            max = traceMax;
        }

        public bool Create(string fileName, VolumeGeometryInfo volGeom, SeismicHeader mainHeader, SeismicEnums.OptimizationType optType,
                GridAffineInfo gridTrans, CALLERELSeismicHeaderEx callerelSeismicHeader)
        {
            return false;
        }


        /// <summary>
        /// Stores samples k1..k2 of one trace with the caller's live flag. The write cache opens on
        /// first use, and the shared trace is sized to the window before storing.
        /// </summary>
        public void SetTrace(int iline, int xline, int k1, int k2, bool isLive, float[] trace)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (trace == null)
            {
                throw new System.ArgumentNullException("trace");
            }
            int numSamples = k2 - k1 + 1;
            if (trace.Length < numSamples)
            {
                throw new System.ArgumentOutOfRangeException("Trace", "Trace array length not long enough");
            }
            SeisTrace pTrace = InitTheSeisTrace(k1, k2);

            OpenWriteTraceCache();
            pTrace.m_live = isLive;
            pTrace.StoreFloatVector(trace);
            m_pFile.StoreTrace(iline, xline, pTrace);
        }

        /// <summary>
        /// Treats the file's last 16 bytes as a GUID marker. If they equal SeisFile.k64BitMetadata,
        /// the metadata is already present and nothing is written; otherwise the metadata is
        /// appended at the end. A file shorter than 16 bytes is not read before the comparison.
        /// </summary>
        public static void Append64BitMetadata(string fileName, VolumeGeometry geom, SeismicHeader header, CALLERELSeismic3DBrickInfo brickInfo, CALLERELSeismicHeaderEx headerEx)
        {
            FileStream fs = new FileStream(fileName, FileMode.Open, System.IO.FileAccess.Read);
            byte[] gid = new byte[16];
            if (fs.Length >= 16)
            {
                fs.Seek(-16, SeekOrigin.End);
                fs.Read(gid, 0, 16);
            }
            Guid guid = new Guid(gid);
            // The read stream is closed before reopening in append mode, because both open the
            // same file.
            fs.Close();

            if (guid == SeisFile.k64BitMetadata) // test whether 64-bit metadata was already written.
                return;

            fs = new FileStream(fileName, FileMode.Append, System.IO.FileAccess.Write);
            SeisFile.Io64BitMetadata(fs, ref geom, ref header, ref brickInfo, ref headerEx, false, true);
            fs.Close();
        }

        #region SetTraces
        /// <summary>
        /// Writes a cube of traces laid out as traces[i][j][k], indexed from the range start. The
        /// ranges are checked like GetVolume's, and traces are stored tile by tile over the
        /// request.
        /// </summary>
        public void SetTraces(IndexRange range, float[][][] traces)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            if (traces == null)
            {
                throw new System.ArgumentNullException("traces");
            }
            GridGeometry geom = m_geom.GridGeom;
            Interval<int> iGridRange = geom.IGridRange();
            Interval<int> jGridRange = geom.JGridRange();
            Interval<int> zGridRange = m_geom.KGridRange();
            Interval<int> iGridReqRange = range.Range(0);
            Interval<int> jGridReqRange = range.Range(1);
            Interval<int> zGridReqRange = range.Range(2);

            if (!zGridRange.WithinInclusive(zGridReqRange.Min) || !zGridRange.WithinInclusive(zGridReqRange.Max))
            {
                throw new System.IndexOutOfRangeException("GetVolume sampleIndicies out of range");
            }
            if (!iGridRange.WithinInclusive(iGridReqRange.Min) || !iGridRange.WithinInclusive(iGridReqRange.Max))
            {
                throw new System.IndexOutOfRangeException("GetVolume inline request out of range");
            }
            if (!jGridRange.WithinInclusive(jGridReqRange.Min) || !jGridRange.WithinInclusive(jGridReqRange.Max))
            {
                throw new System.IndexOutOfRangeException("GetVolume crossline request out of range");
            }

            OpenWriteTraceCache();
            SeisTrace pTrace = InitTheSeisTrace(range.Start[2], range.End[2]);

            int offsetI = range.Start[0];
            int offsetX = range.Start[1];
            IndexRect request = new IndexRect(range.Start.i, range.Start.j, range.End.i, range.End.j);

            int tileStartI, tileStartJ, zTileDex;
            m_pFile.GetTileIndices(request.StartI, request.StartJ, range.Start[2], out tileStartI, out tileStartJ, out zTileDex);
            int tileEndI, tileEndJ, teTile;
            m_pFile.GetTileIndices(request.EndI, request.EndJ, range.End[2], out tileEndI, out tileEndJ, out teTile);

            Index ixjmin = new Index(new[] { tileStartI, tileStartJ });
            Index ixjmax = new Index(new[] { tileEndI, tileEndJ });
            IndexRange ts_range = new IndexRange(ixjmin, ixjmax, new Index(new[] { 1, 1 }));
            foreach (Index2 inxj in ts_range)
            {
                IndexRect tileArea = m_pFile.GetTileRect(SeisFile.SeisAspectType.timesliceAspect, inxj.i, inxj.j);
                IndexRect intersect = IndexRect.Intersect(request, tileArea);
                if (!intersect.IsEmpty)
                {
                    foreach (Index2 inxj2 in intersect)
                    {
                        float[] trc = traces[inxj2.i - offsetI][inxj2.j - offsetX];
                        // A trace whose first sample is NaN is stored as dead, which matches how
                        // GetTraceBlock marks dead traces.
                        pTrace.m_live = !float.IsNaN(trc[0]);
                        pTrace.StoreFloatVector(trc);                        
                        m_pFile.StoreTrace(inxj2.i, inxj2.j, pTrace);
                    }
                }
            }
            
        }
        #endregion SetTraces

        /// <summary>
        /// Signature of the per-tile read delegates that GetTraceBlock and GetVolume start with
        /// BeginInvoke and finish with EndInvoke.
        /// </summary>
        private delegate void ProcessColumn(DexIter ix);
    }
}
