/*
 * Reads a four-dimensional volume, indexed by inline, crossline, depth or time sample and
 * frequency, from a Wavelet3DFile and serves it as gathers, sections, slices and surface-following
 * slices. OpenGathers must run first: it closes any previous file, opens the new one and sets the
 * open flag that the read paths check, and the first read then opens the trace cache once. Gather
 * and section reads go trace by trace through Wavelet3DFile.GetGather with a list of frequencies.
 * Slice and surface reads first fix one dimension on the file and then hand a three-dimensional
 * range to TempGetSliceGather. That routine walks the request tile by tile, overlapping each
 * tile's column load with the processing of the previous tile, and splits each tile's inlines
 * across one worker per processor.
 */
using System;
using callerel.datatypes.geometry;
using callerel.datatypes.surface;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;
using callerel.datatypes.exceptions;
using callerel.generics.arrays;
using callerel.generics.intervals;

using System.Threading;


namespace callerel.datatypes.gather.mpd
{
    /// <summary>
    /// Adapter that exposes an open Wavelet3DFile through the gather-read interfaces; every read
    /// depends on OpenGathers having set m_file and m_isFileOpen.
    /// </summary>
    public class CALLERELWaveletFile : IGatherRead, IGatherReadAdv, I4dTo3dProjection
    {
        /// <summary>
        /// Underlying file; null before OpenGathers and after Close, in which case the geometry,
        /// header and parameter properties return null.
        /// </summary>
        private Wavelet3DFile m_file = null;
        /// <summary>
        /// Records whether OpenMoveTraces has run on the current file, so the cache is opened once
        /// per file; Close clears it so a reopened file opens its own cache.
        /// </summary>
        private bool m_isCacheOpen = false;
        /// <summary>
        /// Set only by OpenGathers and cleared by Close; each read path throws
        /// SeismicFileNotOpenedException while it is false.
        /// </summary>
        private bool m_isFileOpen = false;
        private FloatSeisTrace[] m_traces = null;

        #region Constructor & Opener
        public CALLERELWaveletFile()
            : base()
        {
        }

        ~CALLERELWaveletFile()
        {
            if (m_file != null)
            {
                m_file.Close();
            }

            m_file = null;
        }

        /// <summary>
        /// Called by each read before it touches traces; the flag makes repeat calls no-ops until
        /// Close resets it.
        /// </summary>
        void OpenTraceCache()
        {
            if (!m_isCacheOpen)
            {
                m_file.OpenMoveTraces(SeisFile.MovetracesType.movetracesInput);
                m_isCacheOpen = true;
            }
        }

        /// <summary>
        /// Closes and drops the file and clears both flags, so later reads throw until OpenGathers
        /// runs again; with no file open it only resets the flags.
        /// </summary>
        public void Close()
        {
            if (m_file != null)
            {
                m_file.Close();
            }

            m_isFileOpen = false;
            m_isCacheOpen = false;
            m_file = null;
        }

        /// <summary>
        /// Exposes the open file's header field directly, or null when no file is open.
        /// </summary>
        public SeismicHeader CommonHeader
        {
            get
            {
                if (m_file != null)
                {
                    return m_file.m_header;
                }
                else
                {
                    return null;
                }
            }
        }
        #endregion

        #region Short Gather Get Methods

        //Fast method to directly load full gathers
        public void GetGather(int iline, int xline, float[][] gather)
        {
            // The full gather must be exactly NumK samples by NumM frequencies; the checks run in
            // order, so a closed file is reported before a null or wrongly sized buffer.
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            else if (gather == null)
            {
                throw new ArgumentNullException("gather");
            }
            else if (!JaggedArray.DimsEqualTo(gather, Vol4DGeom.VolGeom.NumK, Vol4DGeom.NumM))
            {
                throw new ArgumentException("Insufficient memory allocated for gather");
            }

            OpenTraceCache();

            int nZ = Vol4DGeom.VolGeom.NumK;
            int nF = Vol4DGeom.NumM;
            // 2π divided by the reciprocal of ZInterval is 2π times ZInterval, and each geometric
            // frequency is scaled by it. For ZInterval 0.004, GeoWStart 10 and WInterval 5, tstep
            // is about 0.02513, so freq[0] is about 0.2513 and freq[1] about 0.3770.
            float tstep = (float)(2.0 * Math.PI / (1.0f / Vol4DGeom.VolGeom.ZInterval));
            float baseFreq = (float)(Vol4DGeom.GeoWStart);
            float freqD = (float)(Vol4DGeom.WInterval);

            float[] freq = new float[nF];
            for (int i = 0; i < nF; i++)
            {
                freq[i] = (baseFreq + i * freqD) * tstep;
            }

            // Reads all nZ samples starting at sample 0, for every frequency in freq, into gather.
            m_file.GetGather(iline, xline, 0, nZ, freq, gather);
        }

        /// <summary>
        /// Sub-gather read over the inclusive index bounds kStart..kEnd and mStart..mEnd; both ends
        /// of each pair must lie inside the geometry's grid range.
        /// </summary>
        public void GetGather(int iline, int xline, int kStart, int kEnd, int mStart, int mEnd, float[][] gather)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            else if (gather == null)
            {
                throw new ArgumentNullException("gather");
            }
            else if (!Vol4DGeom.VolGeom.KGridRange().WithinInclusive(kStart)
                || !Vol4DGeom.VolGeom.KGridRange().WithinInclusive(kEnd))
            {
                throw new ArgumentOutOfRangeException("Time/Depth dimension out of range");
            }
            else if (!Vol4DGeom.MGridRange().WithinInclusive(mStart)
                || !Vol4DGeom.MGridRange().WithinInclusive(mEnd))
            {
                throw new ArgumentOutOfRangeException("Freq dimension out of range");
            }

            // Inclusive bounds give the counts: kStart 10 and kEnd 19 mean 10 samples, and mStart
            // 2 and mEnd 4 mean 3 frequencies. The buffer must match these counts exactly.
            int nZ = kEnd - kStart + 1;
            int nF = mEnd - mStart + 1;

            if (!JaggedArray.DimsEqualTo(gather, nZ, nF))
            {
                throw new ArgumentException("Insufficient memory allocated for gather");
            }

            OpenTraceCache();

            float tstep = (float)(2.0 * Math.PI / (1.0f / Vol4DGeom.VolGeom.ZInterval));
            float freqD = (float)(Vol4DGeom.WInterval);
            // The first requested frequency is offset by mStart steps, so with GeoWStart 10,
            // WInterval 5 and mStart 2 the list starts at 20 before scaling by tstep.
            float baseFreq = (float)(Vol4DGeom.GeoWStart + mStart * freqD);

            float[] freq = new float[nF];
            for (int i = 0; i < nF; i++)
            {
                freq[i] = (baseFreq + i * freqD) * tstep;
            }

            // Unlike the full read, reading starts at kStart rather than at sample 0.
            m_file.GetGather(iline, xline, kStart, nZ, freq, gather);
        }

        #endregion 

        #region Other IO

        //Open the file
        public void OpenGathers(string name)
        {
            // A later call closes the current file first.
            Close();
            // The flag is set only after the constructor and Open(true, true) return, so an
            // exception from either leaves m_isFileOpen false.
            m_file = new Wavelet3DFile(name);
            m_file.Open(true, true);

            m_isFileOpen = true;
        }

        /// <summary>
        /// Passes straight through to the file; with no file open the getter returns null and the
        /// setter does nothing.
        /// </summary>
        public Volume4DGeometry Vol4DGeom
        {
            get
            {
                if (m_file != null)
                {
                    return m_file.Vol4DGeom;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (m_file != null)
                {
                    m_file.Vol4DGeom = value;
                }
            }
        }

        /// <summary>
        /// Returns the file's MPParams, or null when no file is open.
        /// </summary>
        public MPD.MPParams Params
        {
            get 
            {
                if (m_file != null)
                {
                    return m_file.MPParams;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        #region Methods for Interpreter

        /// <summary>
        /// Reads one gather per position of a 4-D range and rearranges the gathers into sections:
        /// with areFreqSections, one section per frequency whose traces hold samples, otherwise one
        /// per sample whose traces hold frequencies. Trace order in each section follows the
        /// range's iteration order.
        /// </summary>
        public void GetSectionGather(IndexRange range, bool areFreqSections, float[][][] sectionGather)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }

            if (sectionGather == null)
            {
                throw new ArgumentNullException("traces");
            }

            // The number of sections is the range's count along the chosen dimension; for 3
            // frequencies and 50 samples, areFreqSections gives 3 sections of 50-value traces,
            // otherwise 50 sections of 3-value traces.
            int numSections = areFreqSections ? range[Wavelet3DFile.kFreq] : range[Wavelet3DFile.kZValue];
            
            if (numSections != sectionGather.Length)
            {
                throw new ArgumentException("Too few sections allocated to fulfill request");
            }

            // Only the first section's length is checked against the number of positions the range
            // iterates.
            if (sectionGather[0].Length < range.IterateCount)
            {
                throw new ArgumentOutOfRangeException("Traces", "Too few traces allocated to get section");
            }

            if (range.Dims != 4)
            {
                throw new ArgumentException("GetSectionGather requires a 4-dim index range");
            }

            // Every gather is read as samples by frequencies; only the copy into the sections
            // differs.
            int numSamples = range[Wavelet3DFile.kZValue];

            float[] freq = new float[range[Wavelet3DFile.kFreq]];
            for (int i = 0; i < freq.Length; ++i)
            {
                // Frequency index i: from the range start, stepping by its increment.
                int k = range.Start[Wavelet3DFile.kFreq] + i * range.Incr[Wavelet3DFile.kFreq];
                freq[i] = m_file.Frequencies[k];
            }

            int kStart = range.Start[Wavelet3DFile.kZValue];

            // One sample-by-frequency buffer is reused for every position; each pass fully
            // overwrites it, either with NaN or with the read.
            float[][] temp = JaggedArray.Allocate<float>(numSamples, freq.Length);

            OpenTraceCache();
            // Index of the output trace, advanced once per range position whether the trace is
            // live or dead.
            int trace = 0;

            foreach (Index2 c in range)
            {
                if (!m_file.LiveTrace(c.i, c.j))
                {
                    // A dead position becomes a NaN trace in every section.
                    JaggedArray.SetAllValues<float>(temp, float.NaN);
                }
                else
                {
                    // Reads numSamples contiguous samples from kStart at the chosen frequencies.
                    m_file.GetGather(c.i, c.j, kStart, numSamples, freq, temp);
                }
                for (int i = 0; i < freq.Length; ++i)
                {
                    for (int z = 0; z < numSamples; ++z)
                    {
                        // Turns sample by frequency into one section per frequency, or one per
                        // depth or time sample.
                        if (areFreqSections)
                            sectionGather[i][trace][z] = temp[z][i];
                        else
                            sectionGather[z][trace][i] = temp[z][i];
                    }
                }
                ++trace;
            }
        }

        #endregion

        #region Indexed GetSliceGather
        /// <summary>
        /// Reads horizontal slices for a 4-D range in which one of the depth/time and frequency
        /// dimensions is held fixed while the other becomes the slice index. The buffer must be
        /// laid out as slices by inlines by crosslines.
        /// </summary>
        public void GetSliceGather(IndexRange range, float[][][] sliceGather)
        {
            if (range.Dims != 4)
            {
                throw new ArgumentException("GetSliceGather requires a 4-dim index range");
            }

            int iwrite = range[Wavelet3DFile.kIline];
            int xwrite = range[Wavelet3DFile.kXline];
            int zwrite = range[Wavelet3DFile.kZValue];
            int fwrite = range[Wavelet3DFile.kFreq];
            // The smaller of the two counts decides which dimension is fixed: 1 sample by 20
            // frequencies fixes z and yields 20 frequency slices. When the counts are equal,
            // including 1 and 1, the frequency is fixed instead.
            bool slice_is_twt = zwrite < fwrite;

            // The larger count is the number of slices the buffer must hold.
            int slowdim = Math.Max(zwrite, fwrite);

            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            else if (sliceGather == null)
            {
                throw new ArgumentNullException("sliceGather cannot be null");
            }
            else if (!JaggedArray.DimsEqualTo(sliceGather, slowdim, iwrite, xwrite))
            {
                throw new ArgumentException("Insufficient memory allocated for slice gather");
            }

            float value = 0;

            if (slice_is_twt)
            {
                // The fixed z is passed as the sample index of the range start, while the
                // frequency branch passes the frequency value looked up in Frequencies.
                value = range.Start[Wavelet3DFile.kZValue];
                if (!m_file.Vol4DGeom.VolGeom.KGridRange().WithinInclusive(range.Start[Wavelet3DFile.kZValue]))
                {
                    throw new ArgumentException("Z value out of range");
                }
                // Fixing a dimension and setting the free range are file state that
                // TempGetSliceGather reads back through GetFixedDimMetadata, so both must come
                // before that call.
                m_file.SetFixedDim(Wavelet3DFile.kZValue, value);
                m_file.SetFreeRange(range.Start[Wavelet3DFile.kFreq], range.End[Wavelet3DFile.kFreq], range.Incr[Wavelet3DFile.kFreq], Wavelet3DFile.kFreq);
                // The range is reduced to inline, crossline and the free dimension, the order that
                // TempGetSliceGather indexes as 0, 1 and 2.
                range = IndexRange.ReorderDimensions(range,new int[]{Wavelet3DFile.kIline,Wavelet3DFile.kXline,Wavelet3DFile.kFreq});            
            }
            else
            {
                // The frequency index is checked against the M grid range before it is used to
                // look up the frequency value.
                if (!m_file.Vol4DGeom.MGridRange().WithinInclusive(range.Start[Wavelet3DFile.kFreq]))
                {
                    throw new ArgumentException("Frequency value of out range");
                }
                value = m_file.Frequencies[range.Start[Wavelet3DFile.kFreq]];
                m_file.SetFixedDim(Wavelet3DFile.kFreq, value);
                m_file.SetFreeRange(range.Start[Wavelet3DFile.kZValue], range.End[Wavelet3DFile.kZValue], range.Incr[Wavelet3DFile.kZValue], Wavelet3DFile.kZValue);
                range = IndexRange.ReorderDimensions(range, new int[] { Wavelet3DFile.kIline, Wavelet3DFile.kXline, Wavelet3DFile.kZValue });  
            }

            TempGetSliceGather(range, sliceGather, null);
        }

        /// <summary>
        /// Reads one slice per frequency along a surface: each trace starts at the surface depth
        /// plus shift instead of at a fixed sample, and positions where the surface is NaN come out
        /// as NaN.
        /// </summary>
        public void GetSurfaceGather(IndexRange range, float[][] surface, float shift, float[][][] surfGather)
        {
            int numFreqs = range[Wavelet3DFile.kFreq];
            // A range with no frequencies returns before any check, leaving surfGather untouched.
            if (numFreqs == 0)
            {
                return;
            }
            else if (surfGather == null)
            {
                throw new ArgumentNullException("surfGather cannot be null");
            }
            else if (!JaggedArray.DimsEqualTo(surfGather, numFreqs, range[Wavelet3DFile.kIline], range[Wavelet3DFile.kXline]))
            {
                throw new ArgumentException("Insufficient memory allocated for slice gather");
            }

            // The view ties the surface array to the range rectangle; its offsets map grid indices
            // to positions in surface, and a layout it cannot classify is rejected.
            GeoRefSurfaceView grs = new GeoRefSurfaceView(Vol4DGeom.VolGeom.GridGeom, new IndexRect(range), surface);
            grs.ZShift = shift;

            if (grs.ViewType == GridSurfView.View_NONE)
            {
                throw new ArgumentException("The surface doesn't match one of the pre-determined surface view types");
            }

            // Z is fixed to NaN because TempGetSliceGather takes each trace's start sample from
            // the surface; frequency is the free dimension.
            m_file.SetFixedDim(Wavelet3DFile.kZValue, Single.NaN);
            m_file.SetFreeRange(range.Start[Wavelet3DFile.kFreq], range.End[Wavelet3DFile.kFreq], range.Incr[Wavelet3DFile.kFreq], Wavelet3DFile.kFreq);

            range = IndexRange.ReorderDimensions(range,new int[]{Wavelet3DFile.kIline,Wavelet3DFile.kXline,Wavelet3DFile.kFreq});   

            // Passing the surface view switches TempGetSliceGather to surface-following reads.
            TempGetSliceGather(range, surfGather, grs);
        }

        #endregion

        #region Project Methods

        public void GetProjection(out int dim, out float value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetProjection(int dim, float value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region Multi-processing Delegates

        private void AssignTraceToVol(float[][][] slices, int ilineLoc, int xlineLoc, SeisTrace seisTrace, bool isLive)
        {
            if (!isLive)
            {
                for (int i = 0; i < slices.Length; i++)
                {
                    slices[i][ilineLoc][xlineLoc] = Single.NaN;
                }
            }
            else
            {
                FloatSeisTrace trace = seisTrace as FloatSeisTrace;

                float[] lFloatArray = trace.GetFloatDataPtr();
                if (lFloatArray.Length != slices.Length)
                {
                    throw new ArgumentOutOfRangeException("Amplitude trace length must equal number of slices");
                }

                for (int i = 0; i < slices.Length; i++)
                {
                    slices[i][ilineLoc][xlineLoc] = lFloatArray[i];
                }
            }
        }

        private delegate void ProcessColumn(DexIter ix); //double buffered column subrectangle work delegate type
        /// <summary>
        /// Worker body; the int selects which worker's trace, wavelet and decode-book buffers are
        /// used.
        /// </summary>
        private delegate void ProcessWavelets(int q, DexIter ixr);

        #region Slow - Ordered/Interpolated Delegates

        /// <summary>
        /// Shared slice reader. It expects a three-dimensional range of inline, crossline and the
        /// free dimension, with the fixed dimension already set on the file, and fills
        /// slices[slice][inline][crossline]. A non-null grs supplies per-trace start depths.
        /// </summary>
        private void TempGetSliceGather(IndexRange range, float[][][] slices, GeoRefSurfaceView grs)
        {
            if (!m_isFileOpen)
            {
                throw new SeismicFileNotOpenedException();
            }
            else if (slices == null)
            {
                throw new ArgumentNullException("traces");
            }

            VolumeGeometry vGeom = Vol4DGeom.VolGeom;
            GridGeometry calleRel = m_file.VolGeom.GridGeom;

            // Inline and crossline limits come from the file's grid geometry; all three requested
            // intervals must lie inside their limits, and z is checked first.
            Interval<int> iRange = calleRel.IGridRange();
            Interval<int> xRange = calleRel.JGridRange();
            // The third dimension is samples with the frequency fixed, frequencies with z fixed.
            VolumeGeometry fixedGeom = null;
            SeismicHeader fixedHeader = null;
            CALLERELSeismic3DBrickInfo fixedBrick = null;
            m_file.GetFixedDimMetadata(ref fixedGeom, ref fixedHeader, ref fixedBrick);
            Interval<int> kRange = fixedGeom.KGridRange();

            Interval<int> interI = range.Range(0);
            Interval<int> interJ = range.Range(1);
            Interval<int> interK = range.Range(2);

            if (!kRange.WithinInclusive(interK.Min) || !kRange.WithinInclusive(interK.Max))
            {
                throw new IndexOutOfRangeException("GetVolume sampleIndicies out of range");
            }
            else if (!iRange.WithinInclusive(interI.Min) || !iRange.WithinInclusive(interI.Max))
            {
                throw new IndexOutOfRangeException("GetVolume inline request out of range");
            }
            else if (!xRange.WithinInclusive(interJ.Min) || !xRange.WithinInclusive(interJ.Max))
            {
                throw new IndexOutOfRangeException("GetVolume crossline request out of range");
            }

            // Wrapping slices[0] in a surface view yields the offsets that turn grid indices into
            // array positions, and confirms that the array layout matches the range rectangle.
            GeoRefSurfaceView grsw = new GeoRefSurfaceView(calleRel, new IndexRect(range), slices[0]);

            if (slices.Length != range[2])
            {
                throw new ArgumentException("Not enough memory allocated to load slices");
            }
            else if (grsw.ViewType == GridSurfView.View_NONE)
            {
                throw new ArgumentException("The slices array memory allocation doesn't match one of the predetermined view types");
            }

            int offsetI = grsw.OffsetI;
            int offsetX = grsw.OffsetJ;

            float[][] geoSurf = grs == null ? null : grs.Data;
            int gOffsetI = grs == null ? 0 : grs.OffsetI;
            int gOffsetJ = grs == null ? 0 : grs.OffsetJ;

            OpenTraceCache();


            // One worker per processor; each gets its own output trace, wavelet trace and decode
            // book, so workers never share decoding buffers.
            int ncpu = System.Environment.ProcessorCount;

            // Every output trace covers the free-dimension range with its increment, giving one
            // decoded value per slice, indexed the same way as slices.
            FloatSeisTrace[] traces = GenSeisTraces(range.Start[2],
                range.End[2],
                range.Incr[2],
                ncpu);
            ByteSeisTrace[] waves = m_file.BuildWaveletTrace(ncpu);
            MPD.AtomBook[] books = m_file.BuildDecodeBooks(ncpu);

            IndexRect rangeRect = new IndexRect(range.Start.i, range.Start.j, range.End.i, range.End.j);
            int startTileI, startTileJ, finalTileI, finalTileJ;
            // The tile holding the rectangle's first corner and the tile holding its last corner
            // bound an inclusive, step-1 range of tile indices; the third tile index is discarded.
            m_file.GetTileIndices(rangeRect.StartI, rangeRect.StartJ, range.Start[2], out startTileI, out startTileJ, out _);
            m_file.GetTileIndices(rangeRect.EndI, rangeRect.EndJ, range.End[2], out finalTileI, out finalTileJ, out _);
            IndexRange tilesToRead = new IndexRange(
              new Index(new int[] { startTileI, startTileJ }),
              new Index(new int[] { finalTileI, finalTileJ }),
              new Index(new int[] { 1, 1 })
            );

            IAsyncResult loadColumn = null;
            ProcessColumn pcStart = null;

            foreach (Index t in tilesToRead)
            {
                IndexRect tileR = m_file.GetTileRect(SeisFile.SeisAspectType.timesliceAspect,t.i,t.j);
                // Only the part of each tile that lies inside the request is processed.
                IndexRect tileWork = IndexRect.Intersect(rangeRect,tileR);

                // Tiles outside the request are skipped; tiles without live traces only get NaN.
                // No column is loaded or swapped for either.
                if (tileWork.IsEmpty)
                    continue;
                if (!m_file.AnyLiveTracesInTile(t.i, t.j))
                {
                    foreach (Index2 c in tileWork)
                    {
                        for (int sl = 0; sl < slices.Length; sl++)
                        {
                            slices[sl][c.i - offsetI][c.j - offsetX] = Single.NaN;
                        }
                    }
                    continue;
                }

                // This tile's column is loaded while the previous tile's work may still be
                // running; the wait comes only before the swap, so loading and processing overlap.
                m_file.LoadCorrectColumn(tileWork.StartI, tileWork.StartJ, 0, m_file.VolGeom.NumK);

                //sync up before using the new traces or messing with the spares
                if (loadColumn != null)
                {
                    pcStart.EndInvoke(loadColumn);
                    loadColumn = null;
                    pcStart = null;
                }
                m_file.SwapColumnBuffer();

                DexIter ixr = new DexIter(tileWork);

                if (pcStart == null)
                {
                    // Built anew for each tile, because pcStart is cleared after every wait; it
                    // starts ncpu workers on the tile and returns only when all of them have
                    // finished.
                    pcStart = delegate(DexIter ix)
                    {
                        ProcessWavelets[] pwWork = new ProcessWavelets[ncpu];
                        IAsyncResult[] resWork = new IAsyncResult[ncpu];
                        ProcessWavelets pwStart = null;
                        int q;

                        // Shared row counter, one below the first inline; each
                        // Interlocked.Increment hands the next row to exactly one worker. With
                        // StartI 100, EndI 103 and two workers, the first two increments give 100
                        // and 101, whoever finishes next takes 102 and then 103, and any later
                        // increment exceeds 103 and ends that worker.
                        int locki = ix.StartI - 1;
                        for (q = 0; q < ncpu; q++)
                        {
                            // One worker delegate is built and reused for every q; the worker
                            // index passed to it picks the buffers.
                            pwWork[q] = (pwStart ?? (pwStart =
                            delegate(int thread, DexIter di)
                            {

                                int i;
                                while ((i = Interlocked.Increment(ref locki)) <= di.EndI)
                                {
                                    for (int j = di.StartJ; j <= di.EndJ; j++)
                                    {
                                        // A trace where the given surface is undefined is
                                        // output as dead.
                                        bool isLive = m_file.LiveTrace(i, j)
                                            && (grs == null || !Single.IsNaN(geoSurf[i - gOffsetI][j - gOffsetJ]));

                                        //do trace loading outside of hot section
                                        //trace loading is dominant time use
                                        if (isLive)
                                        {
                                            if (grs != null && !Single.IsNaN(geoSurf[i - gOffsetI][j - gOffsetJ]))
                                            {
                                                // When a surface is given and defined here, the
                                                // trace starts at the shifted surface depth, so a slice
                                                // follows the surface instead of a fixed sample.
                                                traces[thread].m_startSample =
                                                vGeom.GeoToKIndex(geoSurf[i - gOffsetI][j - gOffsetJ] + grs.ZShift);
                                            }
                                            // Decodes the trace at (i, j) into this worker's
                                            // buffers; workers own distinct rows, so their writes
                                            // into slices never overlap.
                                            m_file.RetrieveTraceFast(i, j, traces[thread], waves[thread], books[thread]);
                                        }
                                        // Grid indices become array positions by subtracting the
                                        // offsets from the slice view.
                                        int li = i - offsetI;
                                        int lj = j - offsetX;

                                        if (!isLive)
                                        {
                                            for (int sl = 0; sl < slices.Length; sl++)
                                            {
                                                slices[sl][li][lj] = Single.NaN;
                                            }
                                        }
                                        else
                                        {
                                            // Value sl of the decoded trace goes to slice sl at
                                            // this position.
                                            float[] lFloatArray = traces[thread].GetFloatDataPtr();
                                            for (int sl = 0; sl < slices.Length; sl++)
                                            {
                                                slices[sl][li][lj] = lFloatArray[sl];
                                            }
                                        }
                                    }
                                }
                            }));

                            // Each worker runs asynchronously on the same tile rectangle; the loop
                            // below waits for all of them.
                            resWork[q] = pwWork[q].BeginInvoke(q, ix, null, null);
                        }

                        for (q = 0; q < ncpu; q++)
                        {
                            pwWork[q].EndInvoke(resWork[q]);
                        }

                    };
                }

                // Processing of this tile starts asynchronously, and the loop moves on to load the
                // next tile.
                loadColumn = pcStart.BeginInvoke(ixr,null,null);

            } //done pipelining loads and processes

            // Waits for the last tile's processing, so all slices are written when the method
            // returns.
            if (loadColumn != null)
            {
                pcStart.EndInvoke(loadColumn);
                loadColumn = null;
                pcStart = null;
            }

        }

        /// <summary>
        /// Makes one output trace per worker, each covering kFirst to kLast in steps of incr for
        /// the open file.
        /// </summary>
        private FloatSeisTrace[] GenSeisTraces(int kFirst, int kLast, int incr, int numTraces)
        {
            FloatSeisTrace[] traces = new FloatSeisTrace[numTraces];
            for (int i = 0; i < numTraces; i++)
            {
                traces[i] = (FloatSeisTrace) SeisTrace.HatchTrace(m_file, kFirst, kLast, incr);
            }

            return traces;
        }

        #endregion

        #endregion

    }
}
