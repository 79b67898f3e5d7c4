/*
 * Reads a gridded surface from a structured storage (compound) file. Three named streams, Header,
 * SVHeader and Nodes, supply the grid geometry, the attribute metadata and the per-node values.
 * LoadAll and LoadHeaders set the path, open the storage read-only, read the streams in a fixed
 * order and close the storage even when a read fails. The node read depends on the geometry and
 * header built by the two header reads. Values are held as a jagged array indexed [i][j], with NaN
 * for nodes whose flag lacks bit 0x100.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;
using nsStructStorage;
using callerel.datatypes.geometry;



namespace callerel.datatypes.seismic3D
{
    /// <summary>
    /// Provides storage for 3D surface (gridded) data.  The implementation relies 
    /// on the structured storage (compound file) library included in the framework. 
    /// 
    /// This class was first implemented to assist in the importing of surfaces that 
    /// are computed via attribute volumes or the generalized interpretive framework (GIF).
    /// </summary>
    /// <remarks>
    /// September 29, 2008: Modified for backwards compatibility issues
    /// October 22, 2007: Implementation of some methods need changing due to header changes
    /// January 18, 2007: First Implementation
    /// </remarks>
    public class CALLEREL3DAttributeFile64 : callerel.datatypes.seismic3D.I3DSeismicAttributeFile
    {
        #region Private Fields

        /// <summary>
        /// OLE storage object
        /// </summary>
        private StructStorage m_storage = null;

        /// <summary>
        /// Header of attribute that is read from the Raw file
        /// </summary>
        private AttributeHeader3D m_attrHeader = null;

        /// <summary>
        /// 3D grid geometry 
        /// </summary>
        private GridGeometry m_geometry = null;

        /// <summary>
        /// 2D picks array
        /// </summary>
        private float[][] m_values = null;

        /// <summary>
        /// Path to underlying surface file
        /// </summary>
        private string m_fullFileName = null;

        /// <summary>
        /// Read-only flag for opening or creating streams
        /// </summary>
        private uint m_readFlags = 0x10/*STGM_SHARE_EXCLUSIVE | STGM_READ*/;

        /// <summary>
        /// Read-write flag for opening or creating streams
        /// </summary>
        private uint m_rwFlags = (uint) (0x200000/*STGM_NOSNAPSHOT*/| 0x10000/*STGM_TRANSACTED*/| 0x40/*STGM_SHARE_DENY_NONE*/| 2/*STGM_READWRITE*/);

        #endregion

        #region Public Methods/Properties

        public AttributeHeader3D AttrHeader
        {
            set { m_attrHeader = value; }
            get { return m_attrHeader; }
        }
        /// <summary>
        /// Set by ReadHeaderStream, and set again by ReadSVNHeaderStream for old-format headers of
        /// revision 2 or higher.
        /// </summary>
        public GridGeometry GridGeom
        {
            set { m_geometry = value; }
            get { return m_geometry; }
        }

        /// <summary>
        /// Opens the OLE storage container
        /// </summary>
        /// <param name="readOnly">Set to true to open with read-only mode else read-write</param>
        private void OpenStorage(bool readOnly)
        {
            uint flags = readOnly ? m_readFlags : m_rwFlags;
            m_storage = new StructStorage();
            // Any nonzero status from OpenStorageEx is reported as an IOException naming the file.
            uint error = m_storage.OpenStorageEx(m_fullFileName, flags, 0, 0, IntPtr.Zero);
            if (error != 0)
                throw new IOException("Could not open 3D surface file: " + m_fullFileName);
        }
        /// <summary>
        /// Loads surface data
        /// </summary>
        /// <param name="fullFileName">Fully qualified path to filename</param>
        public void LoadAll(string fullFileName)
        {
            // The path is stored before OpenStorage because OpenStorage reads it from the field.
            m_fullFileName = fullFileName;

            OpenStorage(true);
            // The storage is closed also when a read throws.
            try
            {
                // Order matters: ReadNodeStream takes its size checks and array shape from
                // m_geometry and writes the min and max into m_attrHeader, and both of these come
                // from the two header reads.
                ReadHeaderStream();
                ReadSVNHeaderStream();
                ReadNodeStream();
            }
            finally
            {
                Close();
            }
        }
        /// <summary>
        /// Loads surface headers
        /// </summary>
        /// <param name="fullFileName">Fully qualified path to filename</param>
        public void LoadHeaders(string fullFileName)
        {
            m_fullFileName = fullFileName;

            // Values keeps its previous content; only the geometry and attribute header are
            // replaced, and the header's MinValue and MaxValue come from the file alone.
            OpenStorage(true);
            try
            {
                ReadHeaderStream();
                ReadSVNHeaderStream();
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// Not yet implemented
        /// </summary>
        public void Save(string fullFileName, bool overwriteExisting)
        {
            m_fullFileName = fullFileName;
        }

        /// <summary>
        /// Holds NumI rows of NumJ values, with NaN where the node's flag lacks bit 0x100.
        /// </summary>
        public float[][] Values
        {
            set { m_values = value; }
            get { return m_values; }
        }        

        //------Private methods-------//

        /// <summary>
        /// Reads the root metadata stream of the structured storage.
        /// </summary>
        private void ReadHeaderStream()
        {
            IStream iStreamObj = null;

            if (!m_storage.OpenStream(out iStreamObj, "Header", m_readFlags))
                throw new IOException("Could not 3D surface metadata stream");

            System.Runtime.InteropServices.ComTypes.STATSTG iStat;
            // Stat gives the stream length, so the whole stream is read into memory in one call
            // before parsing.
            iStreamObj.Stat(out iStat, 0);
            long streamSize = iStat.cbSize;
            byte[] tmpBuffer = new byte[streamSize];
            iStreamObj.Read(tmpBuffer, (int) streamSize, IntPtr.Zero);


            BinaryReader binRead = new BinaryReader(new MemoryStream(tmpBuffer));
            // Layout: an Int16 version, five doubles (x min, x max, y min, y max, angle), then six
            // Int32 values, 66 bytes in all. The version and the two thru values are read only to
            // step past them.
            binRead.ReadInt16();   // Version
            double xMin = binRead.ReadDouble();
            double xMax = binRead.ReadDouble();
            double yMin = binRead.ReadDouble();
            double yMax = binRead.ReadDouble();
            double angle = binRead.ReadDouble();
            int numI = binRead.ReadInt32();
            int numJ = binRead.ReadInt32();
            int startI = binRead.ReadInt32();
            int startJ = binRead.ReadInt32();
            binRead.ReadInt32();  //thruI
            binRead.ReadInt32();  //thruJ

            // This nine-argument call passes the counts and starts J before I, unlike the I-first
            // seven-argument call in ReadSVNHeaderStream.
            m_geometry = new GridGeometry(numJ, numI, startJ, startI, xMin, xMax, yMax, angle, yMin);

            if (iStreamObj != null)
                Marshal.ReleaseComObject(iStreamObj);
        }
        private void ReadSVNHeaderStream()
        {
            IStream iStreamObj = null;
            if (!m_storage.OpenStream(out iStreamObj, "SVHeader", m_readFlags))
                throw new IOException("Could not 3D surface SVN header stream");

            System.Runtime.InteropServices.ComTypes.STATSTG iStat;
            iStreamObj.Stat(out iStat, 0);
            long streamSize = iStat.cbSize;
            byte[] tmpBuffer = new byte[streamSize];
            iStreamObj.Read(tmpBuffer, (int) streamSize, IntPtr.Zero);

            MemoryStream memStream = new MemoryStream(tmpBuffer);
            BinaryReader binRead = new BinaryReader(memStream);
            // Bytes 0 and 1 are skipped and bytes 2 and 3 are tested. If both are zero, the stream
            // opens with a little-endian UInt32 revision number, since a small revision such as 3
            // is stored as 03 00 00 00. Otherwise the stream starts directly with the strings.
            binRead.ReadSByte();
            binRead.ReadSByte();
            SByte sbyte0 = binRead.ReadSByte();
            SByte sbyte1 = binRead.ReadSByte();
            bool isNewAttrHeader = !(sbyte0 == 0x00 && sbyte1 == 0x00);
            // Rewinding lets a second reader parse from byte 0. The first reader is left unclosed,
            // because closing it would also close the shared MemoryStream.
            memStream.Seek(0, SeekOrigin.Begin);
            BinaryReader binRead2 = new BinaryReader(memStream);
            m_attrHeader = new AttributeHeader3D();
            if (isNewAttrHeader)
            {
                // The strings are length-prefixed in the form BinaryReader.ReadString expects.
                m_attrHeader.Prefix = binRead2.ReadString();
                m_attrHeader.Name = binRead2.ReadString();
                m_attrHeader.Window = binRead2.ReadString();
            }
            else
            {
                UInt32 revNum = binRead2.ReadUInt32();
                m_attrHeader.Prefix = binRead2.ReadString();
                m_attrHeader.Name = binRead2.ReadString();
                m_attrHeader.Window = binRead2.ReadString();
                // Revision 2 and higher also store a Z range, which is skipped here, and an
                // I-first grid geometry that replaces the one read from the Header stream.
                if (revNum > 1)
                {
                    binRead2.ReadDouble();  // Zmin
                    binRead2.ReadDouble();  // Zmax
                    int numI = binRead2.ReadInt32();
                    int numJ = binRead2.ReadInt32();
                    int startI = binRead2.ReadInt32();
                    int startJ = binRead2.ReadInt32();
                    Double xMin = binRead2.ReadDouble();
                    Double yMin = binRead2.ReadDouble();
                    Double angle = binRead2.ReadDouble();

                    m_geometry = new GridGeometry(numI, numJ, startI, startJ, xMin, yMin, angle);
                }
                // Revision 3 and higher add analysis fields. The MinValue and MaxValue set here
                // are overwritten by ReadNodeStream during LoadAll but kept by LoadHeaders.
                if (revNum > 2)
                {
                    m_attrHeader.AnalysisType = binRead2.ReadInt32();
                    m_attrHeader.HorizonName1 = binRead2.ReadString();
                    m_attrHeader.HorizonName2 = binRead2.ReadString();
                    m_attrHeader.Time1 = binRead2.ReadSingle();
                    m_attrHeader.Time2 = binRead2.ReadSingle();
                    m_attrHeader.MinValue = (float) binRead2.ReadDouble();
                    m_attrHeader.MaxValue = (float) binRead2.ReadDouble();
                    m_attrHeader.SurveyName = binRead2.ReadString();
                }
            }
            if (iStreamObj != null)
                Marshal.ReleaseComObject(iStreamObj);
            iStreamObj = null;
        }
        private unsafe void ReadNodeStream()
        {
            IStream iStreamObj = null;
            if (!m_storage.OpenStream(out iStreamObj, "Nodes", m_readFlags))
                throw new IOException("Could not 3D surface data stream");

            // The geometry must already be loaded, which is why this read follows the header
            // reads.
            int totalNumI = m_geometry.NumI;
            int totalNumJ = m_geometry.NumJ;

            int numSamps = 0;
            // A six-byte prefix holds an Int16 version and an Int32 sample count.
            byte[] buffLen = new byte[6];
            iStreamObj.Read(buffLen, buffLen.Length, IntPtr.Zero);
            BinaryReader binRead = new BinaryReader(new MemoryStream(buffLen));
            binRead.ReadInt16();  // Version ID
            numSamps = binRead.ReadInt32();

            // The counts are multiplied as long so a large grid cannot wrap. The sample count must
            // equal NumI × NumJ and be at most int.MaxValue / 8, so the 8-bytes-per-sample buffer
            // size fits in an int. Example: a 1000 × 2000 grid has 2,000,000 samples, 16,000,000
            // data bytes and 4,000,000 flag bytes.
            long numNodes = (long) totalNumI * (long) totalNumJ;
            if (totalNumI < 0 || totalNumJ < 0 || numSamps < 0 ||
                numSamps != numNodes || numSamps > int.MaxValue / 8)
            {
                Marshal.ReleaseComObject(iStreamObj);
                throw new ArgumentOutOfRangeException("Buffer/GridNode size mismatch");
            }

            // After the prefix the stream holds one double per node, then four bytes that are
            // skipped by reading them into buffLen, then one UInt16 flag per node.
            byte[] data = new byte[8 * numSamps];
            iStreamObj.Read(data, data.Length, IntPtr.Zero);
            iStreamObj.Read(buffLen, 4, IntPtr.Zero);

            byte[] flags = new byte[2 * numSamps];
            iStreamObj.Read(flags, flags.Length, IntPtr.Zero);

            m_values = callerel.generics.arrays.JaggedArray.Allocate<float>(totalNumI, totalNumJ);
            // Pinning keeps both buffers fixed in memory, so the raw double and ushort pointers
            // stay valid through the loop; the handles are freed after it.
            GCHandle dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            IntPtr pdata = dataHandle.AddrOfPinnedObject();
            GCHandle flagHandle = GCHandle.Alloc(flags, GCHandleType.Pinned);
            IntPtr pflags = flagHandle.AddrOfPinnedObject();
            double* valuePtr = (double*) pdata.ToPointer();
            ushort* flagPtr = (ushort*) pflags.ToPointer();

            float minZ = float.MaxValue;
            float maxZ = -minZ;
            float val;
            int index = 0;
            // Nodes are stored with i varying fastest, so index = j × NumI + i. With NumI 3, index
            // 4 is i 1, j 1.
            for (int j = 0; j < totalNumJ; j++)
            {
                for (int i = 0; i < totalNumI; i++)
                {
                    // Bit 0x100 marks a node that has a value; other nodes become NaN and are left
                    // out of the min and max.
                    if (0 != (flagPtr[index] & 0x100))
                    {
                        val = (float) valuePtr[index];
                        maxZ = Math.Max(maxZ, val);
                        minZ = Math.Min(minZ, val);
                        m_values[i][j] = val;
                    }
                    else
                    {
                        m_values[i][j] = float.NaN;
                    }
                    index++;
                }
            }
            // If no node had a value, minZ is still float.MaxValue and both limits become NaN.
            m_attrHeader.MinValue = (minZ == float.MaxValue) ? float.NaN : minZ;
            m_attrHeader.MaxValue = (minZ == float.MaxValue) ? float.NaN : maxZ;

            flagHandle.Free();
            dataHandle.Free();

            if (iStreamObj != null)
                Marshal.ReleaseComObject(iStreamObj);
        }
        public void Close()
        {
            // Repeat calls do nothing once m_storage is null.
            if (m_storage != null)
                m_storage.Close();
            m_storage = null;
        }


        #endregion

   

    }

}
