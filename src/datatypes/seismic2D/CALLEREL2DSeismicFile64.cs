/*
 * Reads 2D seismic lines that carry a 64-bit metadata block, working through a SeisFile2D.
 * OpenLine loads geometry, common header, trace headers, character header and extended header into
 * fields, and hands the same objects to the SeisFile2D. GetTraces then checks trace and sample
 * ranges against that geometry and the caller's buffer before copying traces out.
 * Append64BitMetadata is a standalone helper that writes the metadata block to the end of a file
 * unless the file already ends with the marker GUID.
 */
using System;
using System.Collections.Generic;

using callerel.datatypes.geometry;
using callerel.generics.intervals;

using callerel.datatypes.exceptions;

using callerel.datatypes.seismicApi;
using callerel.datatypes.seismic3D;
using callerel.datatypes.seismic;
using callerel.generics.arrays;

using callerel.CALLERELSeismicApi;

namespace callerel.datatypes.seismic2D
{
    public class CALLEREL2DSeismicFile64 : IGGXSeismic2D
    {
        /// <summary>
        /// Null until OpenLine runs and again after Close. GetTraces dereferences it, so OpenLine
        /// has to run first.
        /// </summary>
        SeisFile2D m_file;
        /// <summary>
        /// Filled by reference from Read64BitMetadata in OpenLine. Close leaves these values in
        /// place.
        /// </summary>
        SeismicHeader m_header = null;
        Section2DGeometry m_geom = null;
        List<TraceHeader2D> m_traceHeaders;

        CALLERELSeismicHeaderEx m_headerEx = null;

        private string m_charHeader;

        #region IGGXSeismic2D Members

        public CALLERELSeismicHeaderEx CALLERELHeaderEx
        {
            get 
            {
                return m_headerEx;
            }
        }

        #endregion

        #region ISeismic2D Members

        public string CharHeader 
        {
			get
			{
                return m_charHeader;
			}
			set
			{
				m_charHeader = value;
			}
		}

        public SeismicHeader CommonHeader
		{
			get
			{
                return m_header;
			}
		}

        public Section2DGeometry Line2DGeom
		{
			get 
			{ 
				return m_geom; 
			}
			set 
			{ 
				m_geom = value; 
			}
		}

        public List<TraceHeader2D> TraceHeaders
		{
			get
			{
				return m_traceHeaders;
			}
			set
			{
				m_traceHeaders = value;
			}
        }
        #endregion

        #region ISeismic2DRead Members

        public void Close()
        {
            if (m_file != null)
                m_file.Close();
            m_file = null;
        }

        public void GetTrace(int traceIndex, int firstSampleIndex, int lastSampleIndex, float[] trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both index ranges are inclusive. Example: traces 10 to 19 and samples 0 to 99 give
        /// numTraces 10 and numSamples 100, so traces must pass JaggedArray.DimsEqualTo for 10 by
        /// 100 before anything is read.
        /// </summary>
        public void GetTraces(int firstTraceIndex, int lastTraceIndex, int firstSampleIndex, int lastSampleIndex, float[][] traces)
		{
            if (!m_file.IsFileOpen)
                throw new SeismicFileNotOpenedException();
            if (traces == null)
			    throw new ArgumentNullException("trace");
            Path2DGeometry path = m_geom.PathGeom;
            if (path == null)
                throw new Exception("A 2D line must have a Path2DGeometry instance");
            // Trace indices are checked against the line path's index range, and sample indices
            // against the geometry's K range.
            Interval<int> linePathRange = path.IndexRange();
			if (!linePathRange.WithinInclusive(firstTraceIndex) || !linePathRange.WithinInclusive(lastTraceIndex))
                throw new ArgumentOutOfRangeException("TraceIndex", "Trace Indicies out of range");

            Interval<int> sampleRange = m_geom.KGridRange();
			if (!sampleRange.WithinInclusive(firstSampleIndex) || !sampleRange.WithinInclusive(lastSampleIndex))
                throw new ArgumentOutOfRangeException("SampleIndex", "Sample Indicies out of range");

			int numTraces = lastTraceIndex - firstTraceIndex + 1;
			int numSamples = lastSampleIndex - firstSampleIndex + 1;
			if (!JaggedArray.DimsEqualTo(traces, numTraces, numSamples))
                throw new ArgumentOutOfRangeException("traces", "Too few traces allocated to fulfill request");
            
            // RetrieveTraces takes each count before its start index.
            m_file.RetrieveTraces(traces, numTraces, firstTraceIndex, numSamples, firstSampleIndex);
			return;
		}

        /// <summary>
        /// A line already open is closed first. If the 64-bit metadata cannot be read, the file is
        /// closed, converted in place through the API, reopened and read again; when that read
        /// fails too, the file is closed and Meta64ConversionException is thrown.
        /// </summary>
        public void OpenLine(string fullFileName)
        {
            Close();
            m_file = new SeisFile2D(fullFileName);
            if (!SeisFile2D.Read64BitMetadata(m_file.m_file, ref m_geom, ref m_header, ref m_traceHeaders, ref m_charHeader, ref m_headerEx))
            {
                // The handle is closed before conversion so the API can rewrite the file, and a
                // fresh SeisFile2D is then opened on the converted file.
                m_file.Close();
                CALLERELSeismicApiFactory.GetSeismicApiAccess().ConvertSeismic2D(fullFileName);
                m_file = new SeisFile2D(fullFileName);
                if (!SeisFile2D.Read64BitMetadata(m_file.m_file, ref m_geom, ref m_header, ref m_traceHeaders, ref m_charHeader, ref m_headerEx))
                {
                    Close();
                    throw new Meta64ConversionException(
                        string.Format("{0} has not yet been modified to run native 64-bit", fullFileName));
                }
            }

            // geom is a structural copy and isnt the same copy as passed to the constructor.
            // if this line is changed, then the values used to create the file will be operated on as well ...
            m_file.m_geom = m_geom;
            // The file object gets the same list and header references, so edits to their contents
            // are seen by both. Assigning a new list through TraceHeaders afterwards changes only
            // this class.
            m_file.m_traceHeaders = this.m_traceHeaders;
            m_file.m_header = m_header;
        }


        public bool Create(string fullPathName, SeismicHeader mainHeader, string charHeader, IList<TraceHeader2D> traceHeaders, Section2DGeometry sectionGeom, CALLERELSeismicHeaderEx callerelSeismicHeader)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetTrace(int traceIndex, int firstSampleIndex, int lastSampleIndex, float[] trace)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        #region Static Section File Utils

        /// <summary>
        /// Returns without writing when the last 16 bytes already equal SeisFile2D.k64BitMetadata.
        /// For a file shorter than 16 bytes nothing is read, and the buffer keeps its initial
        /// contents.
        /// </summary>
        public static void Append64BitMetadata(string fileName, Section2DGeometry geom, SeismicHeader header, List<TraceHeader2D> traceHeaders, string charHeader, CALLERELSeismicHeaderEx headerEx)
        {
            // See if there's a guid at the end of the file
            System.IO.FileStream s = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            byte[] bytes = new byte[16];
            if (s.Length >= 16)
            {
                s.Seek(-16, System.IO.SeekOrigin.End);
                s.Read(bytes, 0, 16);
            }
            Guid guid = new Guid(bytes);
            s.Close();
            if (guid == SeisFile2D.k64BitMetadata)
                return;

            // A null character header is passed on as an empty one.
            if (charHeader == null)
                charHeader = "";

            // Append mode puts the block after the existing data and leaves the earlier bytes
            // untouched.
            System.IO.FileStream f = new System.IO.FileStream(fileName, System.IO.FileMode.Append, System.IO.FileAccess.Write);
            SeisFile2D.Io64BitMetadata(f, ref geom, ref header, ref traceHeaders, ref headerEx, ref charHeader, false, true);
            f.Close();
        }

        #endregion
    }
}
