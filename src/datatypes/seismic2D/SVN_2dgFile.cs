using System;
using System.Collections.Generic;
using System.IO;

using callerel.cstring;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;

namespace callerel.datatypes.seismic2D
{
    /// <summary>
    /// Utility class to read 2dg files
    /// </summary>
    public static class SVN_2dgFile
    {
        /// <summary>
        /// Reads the 2dg file according to SVN_2dgFile's layout.
        /// </summary>
        /// <param name="fileName">The name of the 2dg file to read</param>
        /// <param name="numLines">The number of lines to read in the 2dg file, which is read from the .svx file.</param>
        /// <param name="geomList">An <see cref="IList{T}"/> that will contain the GeoPoints of the
        /// geometry contained in the file. Assumed initialized.</param> 
        /// <param name="traceIndexList">An <see cref="IList{T}"/> that will contain the trace indexes
        /// for each geometry contained in the file. Assumed initialized. If <c>null</c> will be ignored and
        /// no trace index information gathered.</param> 
        /// <param name="traceHeaders">An <see cref="IList{T}"/> that will contain <see cref="MiniTraceHeader2D"/>
        /// for each geometry contained in the file. Assumed initialized. If <c>null</c> will be ignored and
        /// no trace header information gathered.</param> 
        /// <param name="zArray">An <see cref="IList{T}"/> that will contain the array of z values
        /// for each geometry contained in the file. Assumed initialized. If <c>null</c> will be ignored and
        /// no z array information gathered.</param> 
        public static void ReadFile(string fileName, int numLines, IList<GeoPoint[]> geomList,
                             IList<int[]> traceIndexList, IList<MiniTraceHeader2D[]> traceHeaders,
                             IList<float[]> zArray)
        {
            // Every section is read whatever the flags say, because each record is packed with no
            // offsets and the reader has to move past the unwanted ones.
            bool readTracesIdx = (traceIndexList != null);
            bool readTracesHeader = (traceHeaders != null);
            bool readZVals = (zArray != null);

            FileStream proc_file = null;
            try
            {
                proc_file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(proc_file);

                /* file magic number */
                reader.ReadInt32(); // Magic key
                reader.ReadInt32(); // unknown field

                for (int i = 0; i < numLines; i++)
                {
                    reader.ReadDouble(); // lineWeight
                    reader.ReadDouble(); // cdpWeight
                    // Each count is checked against the bytes left in the file before anything is
                    // allocated, so a corrupt count cannot ask for a huge array.
                    int numXs = ReadArrayCount(reader, sizeof(double));
                    var geom = new GeoPoint[numXs];
                    for (int j = 0; j < numXs; j++)
                        geom[j].X = reader.ReadDouble();
                    int numYs = ReadArrayCount(reader, sizeof(double));
                    // With fewer Ys than Xs, the trailing points keep Y = 0.
                    if (numYs > numXs)
                        throw new InvalidDataException("The number of Y values exceeds the number of X values.");
                    for (int j = 0; j < numYs; j++)
                        geom[j].Y = reader.ReadDouble();
                    geomList.Add(geom);
                    // Trace indexes are stored as doubles, so the size check uses 8 bytes, and
                    // Convert.ToInt32 rounds them.
                    int numTIdx = ReadArrayCount(reader, sizeof(double));
                    var traceIdxArray = (readTracesIdx) ? new int[numTIdx] : null;
                    for (int j = 0; j < numTIdx; j++)
                    {
                        if (readTracesIdx)
                            traceIdxArray[j] = Convert.ToInt32(reader.ReadDouble());
                        else
                            reader.ReadDouble();
                    }
                    if (readTracesIdx)
                        traceIndexList.Add(traceIdxArray);
                    // CDP entries are pairs of doubles that are read and thrown away.
                    int numCDP = ReadArrayCount(reader, 2 * sizeof(double));
                    for (int j = 0; j < numCDP; j++)
                    {
                        reader.ReadDouble();
                        reader.ReadDouble();
                    }

                    reader.ReadInt32(); // line type
                    reader.ReadInt32(); // lineNo
                    reader.ReadDouble(); // north
                    reader.ReadDouble(); // west
                    reader.ReadDouble(); // south
                    reader.ReadDouble(); // east
                    reader.ReadDouble(); // distance
                    // This count is a plain Int32 and not an archive count, so it is checked
                    // directly with the 12-byte record size.
                    int numOfTraces = reader.ReadInt32(); // num Traces
                    // Each record holds a float distance, a uint ord and an int trno.
                    CheckArrayCount(reader, numOfTraces, sizeof(float) + sizeof(uint) + sizeof(int));
                    var traceHdrs = (readTracesHeader) ? new MiniTraceHeader2D[numOfTraces] : null;
                    for (int t = 0; t < numOfTraces; t++)
                    {
                        if (readTracesHeader)
                            traceHdrs[t] = new MiniTraceHeader2D(reader.ReadSingle(), // distance
                                                                      (int)reader.ReadUInt32(), // ord
                                                                      reader.ReadInt32()); // trno
                        else
                        {
                            reader.ReadSingle(); // distance
                            reader.ReadUInt32(); // ord
                            reader.ReadInt32(); // trno
                        }
                    }
                    if (readTracesHeader)
                        traceHeaders.Add(traceHdrs);
                    int numZArr = ReadArrayCount(reader, sizeof(float));
                    var zVal = (readZVals) ? new float[numZArr] : null;
                    for (int j = 0; j < numZArr; j++)
                    {
                        if (readZVals)
                            zVal[j] = reader.ReadSingle();
                        else
                            reader.ReadSingle();
                    }
                    if (readZVals)
                        zArray.Add(zVal);
                }
            }
            finally
            {
                if (proc_file != null) proc_file.Close();
            }
        }


        /// <summary>
        /// Reads an .svx file to find the number of 2D lines contained.
        /// </summary>
        /// <param name="svxPath">The full file path to the .svx file.</param>
        /// <returns>The number of 2D lines listed in the file.</returns>
        public static int ReadSVXFor2DLines(string svxPath)
        {
            int numLines = 0;
            FileStream proc_file = null;
            try
            {
                proc_file = new FileStream(svxPath, FileMode.Open, FileAccess.Read);
                // Strings are CArchive CStrings, like the counts.
                BinaryReader reader = new MFCStringReader(proc_file);

                /* file magic number */
                reader.ReadInt32();

                // This string is read only to move past it.
                string str = reader.ReadString();

                int numFiles = CArchiveReadCount(reader);
                for (int i = 0; i < numFiles; i++)
                {
                    string file = reader.ReadString();
                    // The match must come after position 0. A name that starts with ".2ds" is not
                    // counted.
                    if (file.IndexOf(".2ds", 0, StringComparison.OrdinalIgnoreCase) > 0)
                    {
                        numLines++;
                    }
                }
            }
            finally
            {
                if (proc_file != null) proc_file.Close();
            }
            return numLines;
        }

        private static int ReadArrayCount(BinaryReader reader, int elementSize)
        {
            int count = CArchiveReadCount(reader);
            CheckArrayCount(reader, count, elementSize);
            return count;
        }

        private static void CheckArrayCount(BinaryReader reader, int count, int elementSize)
        {
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            if (count < 0 || (long)count * elementSize > remaining)
                throw new InvalidDataException("Array count exceeds the remaining file size.");
        }

        private static int CArchiveReadCount(BinaryReader reader)
        {
            // The count has a 16-bit prefix, and 0xffff marks a 32-bit count that follows. For
            // example, 70000 is stored as FFFF then 70000.
            ushort u = reader.ReadUInt16();
            if (u != 0xffff)
                return u;
            // A uint value above int.MaxValue becomes negative here, and CheckArrayCount rejects
            // it.
            return (int)reader.ReadUInt32();
        }
    }
}
