/*
 * Saves and loads contour lines together with their contour properties, grid geometry and values
 * through the MFC-style archive reader and writer. WriteFile emits the sections in a fixed order
 * and ReadFile consumes them in exactly that order, skipping the property and geometry sections
 * when the stored serialization number is older, so the two methods must change together. Contour
 * lines are stored flattened: one array of all points, then an array of per-line point counts used
 * to split it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;
using callerel.cstring;
using callerel.datatypes.geometry;
using callerel.gpbase.gridding;
using callerel.gridding;
using callerel.datatypes.surveys;

namespace callerel.gpbase.contouring
{
    public class CALLERELContourFile : IContourFile
    {
        /// <summary>
        /// Windows block copy that ReadFile uses to move raw point bytes into pinned GeoPoint
        /// arrays.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static unsafe extern void CopyMemory(IntPtr Destination, IntPtr Source, Int32 Length);

        private bool m_areAnySet;
        public bool AreAnySet
        {
            // True only when contour values exist; the lines themselves are not checked.
            get { return m_contourValues != null && m_contourValues.Length > 0; }
        }
        private List<GeoPoint[]> m_contourLines;
        public List<GeoPoint[]> ContourLines
        {
            get { return m_contourLines; }
            set { m_contourLines = value; }
        }
        private double[] m_contourValues;
        public double[] ContourValues
        {
            get { return m_contourValues; }
            set { m_contourValues = value; }
        }

        private List<string> m_identifiers;
        public List<string> Identifiers
        {
            get { return m_identifiers; }
            set { m_identifiers = value; }
        }

        int m_version;
        public int Version
        {
            get { return m_version; }
        }

        GridProperties m_gridProps;
        public GridProperties GridProps
        {
            get { return m_gridProps; }
            set { m_gridProps = value; }
        }

        callerel.datatypes.geometry.GridGeometry m_geom;
        public callerel.datatypes.geometry.GridGeometry GridGeom
        {
            get { return m_geom; }
            set { m_geom = value; }
        }
        ContourProperties m_contourProps;
        public ContourProperties ContourProps
        {
            get { return m_contourProps; }
            set { m_contourProps = value; }
        }

        /// <summary>
        /// Fixed block written as-is after the serialization number; ReadFile reads the same number
        /// of bytes and discards them.
        /// </summary>
        static byte[] m_archiveBuf = new byte[] {0xff, 0xff, 0x02, 0x00, 0x14, 0x00, 0x43, 0x53, 0x56, 0x43, 0x6f, 0x6e, 
            0x74, 0x6f, 0x75, 0x72, 0x50, 0x72, 0x6f, 0x70, 0x65, 0x72, 0x74, 0x69, 0x65, 0x73};

        /// <summary>
        /// m_identifiers, m_contourProps, m_geom, m_contourLines and m_contourValues must all be
        /// non-null. FileMode.Create truncates an existing file, and finally closes the stream even
        /// when a write throws.
        /// </summary>
        public void WriteFile(string filePath)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                using (MFCStringWriter archive = new MFCStringWriter(fileStream))
                {
                    archive.Write(m_version);

                    archive.WriteCArchiveArrayLen(m_identifiers.Count);
                    for (int i = 0; i < m_identifiers.Count; i++)
                    {
                        archive.Write(m_identifiers[i]);
                    }

                    // ReadFile compares this number against 2 and 3 to decide which of the
                    // following sections are present.
                    int ser = (int)FileVersion.eVersion_2_13; // 4;
                    archive.Write(ser);
                    archive.Write(m_archiveBuf, 0, m_archiveBuf.Length);
               
                    // write in order in .ser file!
                    archive.Write((int)m_contourProps.GriddingAlgorithm);
                    archive.Write(m_contourProps.AutoContourIntervals);
                    archive.Write(m_contourProps.IntervalContour);
                    archive.Write(m_contourProps.MinContour);
                    archive.Write(m_contourProps.MaxContour);
                    archive.Write(m_contourProps.MajorLineEveryNth);
                    archive.Write(m_contourProps.MajorLineColor);
                    archive.Write(m_contourProps.MajorLineWeight);
                    archive.Write(m_contourProps.MinorLineColor);
                    archive.Write(m_contourProps.MinorLineWeight);
                    archive.Write(m_contourProps.MajorAnnotateShow);
                    archive.Write(m_contourProps.MajorSpacing);
                    archive.Write(m_contourProps.MajorAnnotateFontHeightCm);
                    archive.Write(m_contourProps.MajorAnnotateFontColor);
                    archive.Write(m_contourProps.MinorAnnotateShow);
                    archive.Write(m_contourProps.MinorSpacing);
                    archive.Write(m_contourProps.MinorAnnotateFontHeightCm);
                    archive.Write(m_contourProps.MinorAnnotateFontColor);
                    archive.Write(m_contourProps.m_fileName);

                    archive.Write(m_geom.X);
                    archive.Write(m_geom.Y);
                    archive.Write(m_geom.NumI);
                    archive.Write(m_geom.NumJ);
                    archive.Write(m_geom.IStart);
                    archive.Write(m_geom.JStart);
                    archive.Write(m_geom.XInterval);
                    archive.Write(m_geom.YInterval);
                    archive.Write(m_geom.Angle);

                    // Write contour lines
                    int numPoints = 0;
                    for (int i = 0; i < m_contourLines.Count; i++)
                    {
                        numPoints += m_contourLines[i].Length;
                    }
                    archive.WriteCArchiveArrayLen(numPoints);
                    foreach (GeoPoint[] pts in m_contourLines)
                    {
                        for (int i = 0; i < pts.Length; i++)
                        {
                            archive.Write(pts[i].X);
                            archive.Write(pts[i].Y);
                        }
                    }
                    // The per-line counts follow the points; their sum must equal the total above
                    // for ReadFile to split the block back into lines.
                    archive.WriteCArchiveArrayLen(m_contourLines.Count);
                    for (int i = 0; i < m_contourLines.Count; i++)
                    {
                        archive.Write(m_contourLines[i].Length);
                    }

                    // Write contour values
                    archive.WriteCArchiveArrayLen(m_contourValues.Length);
                    for (int i = 0; i < m_contourValues.Length; i++)
                    {
                        archive.Write(m_contourValues[i]);
                    }
                }
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// Replaces the identifiers, properties, lines and values with the file's contents and
        /// resets grid properties to defaults. Below serialization number 3 the geometry is not
        /// read and m_geom keeps its previous value; below 2 the properties stay at their defaults.
        /// </summary>
        unsafe public void ReadFile(string filePath)
        {
            FileStream fileStream = null;
            try
            {
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                using (MFCStringReader archive = new MFCStringReader(fileStream))
                {
                    m_version = archive.ReadInt32();

                    int numIdentifiers = archive.ReadCArchiveArrayLen();
                    m_identifiers = new List<string>(numIdentifiers);
                    for (int i = 0; i < numIdentifiers; i++)
                    {
                        m_identifiers.Add(archive.ReadString());
                    }

                    int ser = archive.ReadInt32();
                    m_contourProps = new ContourProperties();

                    if (ser >= 2)
                    {
                        // The fixed block's content is not compared, only skipped by length.
                        byte[] buf = new byte[m_archiveBuf.Length]; // CSVContourProperties.ArchiveBuf
                        archive.Read(buf, 0, buf.Length);
                        m_contourProps.GriddingAlgorithm = (GriddingMethod)archive.ReadInt32();
                        m_contourProps.AutoContourIntervals = archive.ReadBoolean();
                        m_contourProps.IntervalContour = archive.ReadDouble();
                        m_contourProps.MinContour = archive.ReadDouble();
                        m_contourProps.MaxContour = archive.ReadDouble();
                        m_contourProps.MajorLineEveryNth = archive.ReadInt32();
                        m_contourProps.MajorLineColor = archive.ReadUInt32();
                        m_contourProps.MajorLineWeight = archive.ReadInt32();
                        m_contourProps.MinorLineColor = archive.ReadUInt32();
                        m_contourProps.MinorLineWeight = archive.ReadInt32();
                        m_contourProps.MajorAnnotateShow = archive.ReadBoolean();
                        m_contourProps.MajorSpacing = archive.ReadDouble();
                        m_contourProps.MajorAnnotateFontHeightCm = archive.ReadDouble();
                        m_contourProps.MajorAnnotateFontColor = archive.ReadUInt32();
                        m_contourProps.MinorAnnotateShow = archive.ReadBoolean();
                        m_contourProps.MinorSpacing = archive.ReadDouble();
                        m_contourProps.MinorAnnotateFontHeightCm = archive.ReadDouble();
                        m_contourProps.MinorAnnotateFontColor = archive.ReadUInt32();
                        m_contourProps.m_fileName = archive.ReadString();
                    }

                    if (ser >= 3)
                    {
                        double x = archive.ReadDouble();
                        double y = archive.ReadDouble();
                        int numI = archive.ReadInt32();
                        int numJ = archive.ReadInt32();
                        int iStart = archive.ReadInt32();
                        int jStart = archive.ReadInt32();
                        double xInterval = archive.ReadDouble();
                        double yInterval = archive.ReadDouble();
                        double angle = archive.ReadDouble();
                        m_geom = new GridGeometry(numI, numJ, iStart, jStart, x, y, xInterval, yInterval, angle, 0.0, null, null);
                    }

                    m_gridProps = new GridProperties();

                    // Read the contour line geometry
                    int numPoints = archive.ReadCArchiveArrayLen();
                    // Each point is two 8-byte doubles, X then Y, as WriteFile stored them;
                    // ReadBytes may return fewer bytes at the end of the stream, which is why the
                    // check below uses ptBuf.Length.
                    byte[] ptBuf = archive.ReadBytes(numPoints * 8 * 2);
                    int numContourLines = archive.ReadCArchiveArrayLen();
                    int[] linePointCounts = new int[numContourLines];
                    long totalContourPoints = 0;
                    for (int i = 0; i < linePointCounts.Length; i++)
                    {
                        linePointCounts[i] = archive.ReadInt32();
                        if (linePointCounts[i] < 0)
                            throw new InvalidDataException("Contour line point count is negative.");
                        totalContourPoints += linePointCounts[i];
                    }
                    // Example: 5 stored points give an 80-byte buffer; counts 2 and 3 sum to 5 and
                    // pass, while 2 and 4 sum to 6 and throw, so the raw copy never reads past
                    // ptBuf.
                    if (totalContourPoints > ptBuf.Length / (8 * 2))
                        throw new InvalidDataException("Contour line point counts exceed the stored point data.");
                    List<GeoPoint[]> contLns = new List<GeoPoint[]>(numContourLines);
                    // The source buffer and each destination array are pinned so the garbage
                    // collector cannot move them while CopyMemory works on raw addresses.
                    GCHandle hdl = GCHandle.Alloc(ptBuf, GCHandleType.Pinned);
                    IntPtr ptBufPtr = hdl.AddrOfPinnedObject();
                    // Reinterprets the bytes as GeoPoint, relying on GeoPoint being laid out as
                    // two consecutive doubles, X then Y.
                    GeoPoint* gPtr = (GeoPoint*)(ptBufPtr.ToPointer());
                    for (int i = 0; i < linePointCounts.Length; i++)
                    {
                        GeoPoint[] pts = new GeoPoint[linePointCounts[i]];
                        GCHandle ptsHdl = GCHandle.Alloc(pts, GCHandleType.Pinned);
                        CopyMemory(ptsHdl.AddrOfPinnedObject(), new IntPtr(gPtr), linePointCounts[i] * 2 * 8);
                        ptsHdl.Free();
                        // Pointer arithmetic on GeoPoint* advances by whole 16-byte points, to the
                        // first point of the next line.
                        gPtr += linePointCounts[i];
                        contLns.Add(pts);
                    }
                    hdl.Free();
                    m_contourLines = contLns;

                    // Read the contour values
                    int numContourValues = archive.ReadCArchiveArrayLen();
                    m_contourValues = new double[numContourValues];
                    for (int i = 0; i < numContourValues; i++)
                    {
                        m_contourValues[i] = archive.ReadDouble();
                    }
                }
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();
            }
        }
    }
}
