/*
 * Reads 2D seismic sample files in which, after an 8-byte preamble, samples are stored in bands:
 * each band holds 50 consecutive samples of every trace, trace after trace. m_header and
 * m_traceHeaders must be filled before traces are read, for example from the values
 * Read64BitMetadata returns after locating the metadata block that Io64BitMetadata appends with a
 * 24-byte trailer. RetrieveTraces walks the requested sample window band by band. For each band it
 * loads the slice into a shared buffer with LoadDataBlock, then converts the stored values to
 * amplitudes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;

namespace callerel.datatypes.seismic2D
{
    class SeisFile2D
    {
        public FileStream m_file;
        /// <summary>
        /// Scratch buffer sized for one full band of every trace, allocated on the first
        /// RetrieveTraces call and reused; each trace's slice sits at the offset GetTraceBand
        /// gives.
        /// </summary>
        byte[] m_achBuf;
        private const int m_nSamplesPerBand = 50;
        /// <summary>
        /// Bytes before the first band; CalcFilePosition adds it to every sample position.
        /// </summary>
        private const int m_lOffsetToData = 8;

        SeisTrace m_trace;
        bool m_bFileOpen;

        public SeismicHeader m_header;
        public Section2DGeometry m_geom;
        /// <summary>
        /// Must be set before NumTraces, CalcFilePosition or RetrieveTraces is used; its count sets
        /// the width of every band in the file.
        /// </summary>
        public List<TraceHeader2D> m_traceHeaders;

        public SeisFile2D(String fileName)
        {
            // Opened read-only, so this instance can only read; Io64BitMetadata writes through a
            // stream the caller supplies.
            m_file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            m_bFileOpen = true;
        }

        public bool IsFileOpen
        {
            get { return m_bFileOpen; }
            set { m_bFileOpen = value; }
        }

        public void Close()
        {
            // Closes the stream only while the flag is set, so repeated calls do nothing more.
            if (m_bFileOpen)
                m_file.Close();
            m_bFileOpen = false;
        }

        public int NumTraces()
        {
            return m_traceHeaders.Count;
        }
        private int SamplesPerBand()
        {
            return m_nSamplesPerBand;
        }
        private int GetSampleSize()
        {
            return SeismicEnums.NumBytes(m_header.m_sampleFormat);
        }

        private int GetSamplesStartOffset()
        {
            return m_lOffsetToData;
        }

        private int GetTraceBand(int nIndex, int nSample)
        {
            // calculate the byte offset in the 1 Sample Band from the trace index
            // and the number of samples per band
            return ((nIndex * SamplesPerBand()) + nSample) * GetSampleSize();
        }

        private unsafe void XorBuffer(long startByte, long numBytes, char* buffer)
        {
            // no longer used
        }

        /// <summary>
        /// Reads one band's slice for a run of traces into m_achBuf, at the same place it has
        /// within the file band. Because a band stores each trace's 50 samples back to back,
        /// starting at sample s of the first trace and reading nNumTraces × 50 samples covers
        /// samples s..49 of every requested trace. nBlock returns the band index, and any exception
        /// during the read yields false.
        /// </summary>
        private bool LoadDataBlock(int nStartIndex, int nNumTraces, int lSample, out int nBlock)
        {
            // load data into m_achBuf.

            nBlock = (lSample / SamplesPerBand());

            try
            {

                int offset = GetTraceBand(nStartIndex, lSample % SamplesPerBand());
                int bytesToRead = nNumTraces * SamplesPerBand() * GetSampleSize();
                // Starting mid-slice, the read would otherwise run s samples past the buffer's end
                // when the window includes the last trace, so it is capped there.
                int lToRead = Math.Min(bytesToRead, ((m_achBuf.Length) - offset));
                long filePos = CalcFilePosition(nStartIndex, lSample);
                m_file.Seek(filePos, SeekOrigin.Begin);
                m_file.Read(m_achBuf, offset, lToRead);

            }
            catch (Exception exc)
            {
                string sExtra = exc.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Example: curSample 120 and lastSample 300 give a band end of (120 / 50 + 1) × 50 = 150,
        /// so 30 samples come from this band; lastSample cuts the final band short.
        /// </summary>
        private int CalcSamplesToNextBlock(int lCurSample, int lLastSample)
        {
            // figure out how many samples to read from the current block
            int endOfBlockSample = ((lCurSample / SamplesPerBand()) + 1) * SamplesPerBand();
            endOfBlockSample = Math.Min(endOfBlockSample, lLastSample);
            return (endOfBlockSample - lCurSample);
        }

        /// <summary>
        /// Example with 100 traces of 4-byte samples, trace 3, sample 120: a band is 100 × 50 × 4 =
        /// 20000 bytes, sample 120 is in band 2 at position 20, the skip is (20 + 150) × 4 = 680,
        /// and the result is 40000 + 680 + 8 = 40688.
        /// </summary>
        private long CalcFilePosition(int nIndex, int lSample)
        {
            // total number of bytes in one sample band for all of the traces
            long numBytesPerBand = NumTraces() * SamplesPerBand() * GetSampleSize();

            // which band is desired
            int whichBand = (lSample / SamplesPerBand());

            // how many bytes will be skipped to look into that band
            int skipBytes = (((lSample % SamplesPerBand()) + (nIndex * SamplesPerBand())) * GetSampleSize());

            // total bytes to look at from the beginning of the data
            return (numBytesPerBand * whichBand) + skipBytes + GetSamplesStartOffset();
        }

        /// <summary>
        /// Reads samples firstSampleIndex.. of traces firstTraceIndex.. into traces[t][s], one
        /// sample band at a time. m_achBuf mirrors one band of every trace, and each band's part
        /// of the window is loaded into it at its place in the band. Stored values are turned into
        /// amplitudes with the trace's m_maxAbsAmp gain, scaled as SeisTrace scales the format:
        /// bytes and floats by 1/127, shorts by 1/32512.
        /// </summary>
        public bool RetrieveTraces(float[][] traces, int numTraces, int firstTraceIndex, int numSamples, int firstSampleIndex)
        {
            // GetSampleSize throws for a format without a fixed sample size (compressed).
            SeismicEnums.SampleFormatType format = m_header.m_sampleFormat;
            int sampleSize = GetSampleSize();
            // Allocated once from the trace count and sample size at the first call, so the buffer
            // assumes neither changes later.
            if (m_achBuf == null)
                m_achBuf = new byte[NumTraces() * SamplesPerBand() * sampleSize];

            int curSample = firstSampleIndex;
            int lastSample = firstSampleIndex + numSamples;
            // traces must hold numTraces arrays of at least numSamples elements each; a numSamples
            // of zero or less skips the loop and returns true with nothing written.
            while (curSample < lastSample)
            {
                int toRead = CalcSamplesToNextBlock(curSample, lastSample);
                int nBlock;
                if (!LoadDataBlock(firstTraceIndex, numTraces, curSample, out nBlock))
                    return false;

                for (int t = 0; t < numTraces; t++)
                {
                    // Each trace uses its own header's maximum amplitude as gain, looked up by
                    // absolute trace number.
                    float gain = (float)m_traceHeaders[firstTraceIndex + t].m_maxAbsAmp;
                    // Starts at this trace's slot in the buffer plus the sample's position within
                    // the band and steps one sample size per sample.
                    int pos = GetTraceBand(firstTraceIndex + t, curSample % SamplesPerBand());
                    float[] trace = traces[t];
                    for (int s = 0; s < toRead; s++, pos += sampleSize)
                    {
                        float value;
                        // Unscaled samples are signed bytes and integer samples are 16-bit values
                        // in the machine's byte order; every other format is read as a 4-byte
                        // float.
                        if (format == SeismicEnums.SampleFormatType.kFormatUnscaled)
                            value = gain * (sbyte)m_achBuf[pos] * SeisTrace.kftTraceDiv;
                        else if (format == SeismicEnums.SampleFormatType.kFormatInt)
                            value = gain * BitConverter.ToInt16(m_achBuf, pos) * SeisTrace.kftIntDiv;
                        else
                            value = gain * BitConverter.ToSingle(m_achBuf, pos) * SeisTrace.kftTraceDiv;
                        // Output is indexed relative to firstSampleIndex, so trace[0] holds the
                        // first requested sample.
                        trace[curSample - firstSampleIndex + s] = value;
                    }
                }
                curSample += toRead;
            }
            return true;
        }

        /// <summary>
        /// Marks the appended metadata block; it forms the last 16 bytes of a file written by
        /// Io64BitMetadata with append set.
        /// </summary>
        public static Guid k64BitMetadata = new Guid("822093CF-8B53-4145-BDA9-ACA23A68C2D5");
        public static int k64BitMetadataVersion = 1;

        /// <summary>
        /// Looks for the 24-byte trailer: an 8-byte absolute offset of the metadata followed by the
        /// GUID. On a mismatch it returns false and leaves the stream at its end; on a match it
        /// reads the block and rewinds to the start. The reader is not disposed, so the file stays
        /// open.
        /// </summary>
        public static bool Read64BitMetadata(FileStream file, ref Section2DGeometry geom, ref SeismicHeader header, ref List<TraceHeader2D> traceHeaders, ref string charHeader, ref CALLERELSeismicHeaderEx headerEx)
        {
            BinaryReader br = new BinaryReader(file);

            long filelength = file.Length;
            file.Seek(filelength - 24, SeekOrigin.Begin);
            long pos = br.ReadInt64();
            Guid g = new Guid(br.ReadBytes(16));
            bool bFound = g.Equals(k64BitMetadata);
            if (!bFound) return false;

            file.Seek(pos, SeekOrigin.Begin);
            Io64BitMetadata(file, ref geom, ref header, ref traceHeaders, ref headerEx, ref charHeader, true, true);
            file.Seek(0, SeekOrigin.Begin);
            return true;
        }

        /// <summary>
        /// Writes when loading is false and reads when it is true, with the same field order in
        /// both branches, so any field added to one must go at the same place in the other. Strings
        /// use BinaryWriter's length-prefixed encoding.
        /// </summary>
        public static void Io64BitMetadata(FileStream file, ref Section2DGeometry geom, 
            ref SeismicHeader header, ref List<TraceHeader2D> traceHeaders, ref CALLERELSeismicHeaderEx headerEx,
            ref string charHeader, bool loading, bool append)
        {
            if (!loading)
            {
                // The length before appending is the block's start offset, stored in the trailer
                // at the end.
                long currentEnd = file.Length;
                if (append) file.Seek(0, SeekOrigin.End);

                BinaryWriter bw = new BinaryWriter(file);
                // Written first; the reading branch reads this version and discards it.
                bw.Write(k64BitMetadataVersion);

                bw.Write(headerEx.m_version);
                bw.Write(headerEx.m_customerName);
                bw.Write(headerEx.m_customerID);
                bw.Write(headerEx.m_locationName);
                bw.Write(headerEx.m_ownerName);

                bw.Write(header.m_datasetMaxValue);
                bw.Write(header.m_datasetMinValue);
                bw.Write(header.m_datasetName);
                bw.Write(header.m_datasetRMSValue);
                bw.Write(header.m_procDescription);
                bw.Write((int)header.m_sampleFormat);
                bw.Write((int)header.m_seisDataType);
                bw.Write(header.m_version);
                bw.Write(charHeader);

                // write coord sys info for this file
                string sProj = "";
                string sGeog = "";
                string sTransform = "";
                geom.PathGeom.CoordSys.CTransJrInitStrings(ref sProj, ref sGeog, ref sTransform);
                // BinaryWriter throws on a null string, so missing coordinate system strings are
                // written as empty.
                if (sProj == null)
                {
                    sProj = "";
                }
                if (sGeog == null)
                {
                    sGeog = "";
                }
                if (sTransform == null)
                {
                    sTransform = "";
                }

                // write 2D geometry
                SeismicZUnit zUnit = geom.zUnit;
                SeismicTimeUnit timeUnit = geom.zUnit.TimeUnit;
                StockLengthUnit depthUnit = geom.zUnit.DepthUnit as StockLengthUnit;
                StockLengthUnit xyUnit = geom.PathGeom.CurXYUnit as StockLengthUnit;

                bw.Write(geom.NumK);
                bw.Write(geom.GeoZStart);
                bw.Write(geom.ZInterval);
                // A missing unit is stored as -1, which the reading branch turns back into null.
                bw.Write(zUnit == null ? -1 : (int)zUnit.Unit);
                bw.Write(timeUnit == null ? -1 : (int)timeUnit.Unit);
                bw.Write(depthUnit == null ? -1 : (int)depthUnit.LenUnit);
                bw.Write(xyUnit == null ? -1 : (int)xyUnit.LenUnit);
                bw.Write(geom.PathGeom.Datum);
                bw.Write(sProj);
                bw.Write(sGeog);
                bw.Write(sTransform);
                bw.Write(geom.PathGeom.NumPoints);
                GeoPoint[] pts = geom.PathGeom.OriginalPts;
                for (int i = 0; i < geom.PathGeom.NumPoints; i++)
                {
                    bw.Write(pts[i].X);
                    bw.Write(pts[i].Y);
                }

                // write the trace headers
                bw.Write(traceHeaders.Count);
                for (int i = 0; i < traceHeaders.Count; i++)
                {
                    TraceHeader2D trace = traceHeaders[i];
                    bw.Write(trace.CMP);
                    bw.Write(trace.DeviationDistance);
                    bw.Write(trace.DatumElev);
                    bw.Write(trace.m_maxAbsAmp);
                    bw.Write(trace.m_RMSAmp);
                    bw.Write(trace.Shot);
                    bw.Write(trace.m_trace);
                }

                // Only an appended block gets the trailer, so a block written in place with append
                // false cannot be found by Read64BitMetadata.
                if (append)
                {
                    bw.Write(currentEnd); // absolute position of 64BitArray
                    bw.Write(k64BitMetadata.ToByteArray());
                }
            }
            else
            {
                BinaryReader br = new BinaryReader(file);
                br.ReadInt32(); // read version number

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
                // Written as int; reading the same 4 bytes as UInt32 and casting gives the same
                // enum value.
                header.m_sampleFormat = (SeismicEnums.SampleFormatType)(br.ReadUInt32());
                header.m_seisDataType = (SeismicEnums.SeisDataType)(br.ReadUInt32());
                header.m_version = br.ReadString();
                charHeader = br.ReadString();

                // read 2D geometry
                int nNumK = br.ReadInt32();
                double geoZStart = br.ReadDouble();
                double zInterval = br.ReadDouble();
                int zunit = br.ReadInt32();
                int timeUnit = br.ReadInt32();
                int depthUnit = br.ReadInt32();
                int xyUnit = br.ReadInt32();
                double datum = br.ReadDouble();
                string sProj = br.ReadString();
                string sGeog = br.ReadString();
                string sTransform = br.ReadString();

                int numPathPts = br.ReadInt32();
                GeoPoint[] pts = new GeoPoint[numPathPts];
                for (int i = 0; i < numPathPts; ++i)
                {
                    pts[i].X = br.ReadDouble();
                    pts[i].Y = br.ReadDouble();
                }

                SeismicTimeUnit tUnit = timeUnit == -1 ? null : new SeismicTimeUnit((SeismicTimeUnit.TimeUnit)timeUnit);
                StockLengthUnit dUnit = depthUnit == -1 ? null : new StockLengthUnit((StockLengthUnit.StockLenUnits)depthUnit);
                StockLengthUnit xyLengthUnit = xyUnit == -1 ? null : new StockLengthUnit((StockLengthUnit.StockLenUnits)xyUnit);
                // The z unit is rebuilt from the depth and time units created just above, so those
                // must exist first.
                SeismicZUnit zUnitNew = zunit == -1 ? null : new SeismicZUnit((SeismicZUnit.ZUnit)zunit, dUnit, tUnit);

                CTCoordSysStrings coordSys = new CTCoordSysStrings(sProj, sGeog, sTransform);
                geom = new Section2DGeometry(new Path2DGeometry(pts, datum, coordSys, xyLengthUnit),
                    nNumK, geoZStart, zInterval, zUnitNew);

                // read the trace headers

                int numTraceHeaders = br.ReadInt32();
                // Fields are read in the order the writing branch wrote them and passed in the
                // constructor's own argument order.
                traceHeaders = new List<TraceHeader2D>(numTraceHeaders);
                for (int i = 0; i < numTraceHeaders; i++)
                {
                    int cmp = br.ReadInt32();
                    double deviationDistance = br.ReadDouble();
                    double datumElev = br.ReadDouble();
                    double maxAmp = br.ReadDouble();
                    double RMSAmp = br.ReadDouble();
                    int shot = br.ReadInt32();
                    uint trace = br.ReadUInt32();
                    TraceHeader2D trcHdr = new TraceHeader2D(maxAmp, shot, cmp, deviationDistance, datumElev, RMSAmp, trace);
                    traceHeaders.Add(trcHdr);
                }
            }
        }
    }


}
