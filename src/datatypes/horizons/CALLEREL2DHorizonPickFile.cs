/*
 * Holds the descriptive state of a 2D horizon pick file (survey, horizon, interpreter, geometry,
 * surface type and shift) together with the COM structured storage and data stream it is read
 * through. The ole32 entry points and the IStorage and IEnumSTATSTG interfaces for that storage
 * are declared here. StreamName picks the stream inside the storage by surface type from a fixed
 * table. IsOpen is true only while both the storage and the stream are held, and Close, also
 * reached through Dispose, releases both COM objects.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

using callerel.datatypes.geometry;

namespace callerel.datatypes.horizons
{
    public class CALLEREL2DHorizonPickFile : IHorizonPickFile2D
    {
        public const int CSIDL_LOCAL_APPDATA = 28;
        public const int SHGFP_TYPE_CURRENT = 0;
        public const int MAX_PATH = 256;

        /// <summary>
        /// HRESULT success code. The ole32 calls below return their HRESULT as uint, which also
        /// holds failure codes such as E_POINTER whose top bit is set.
        /// </summary>
        public const int S_OK = 0x0;

        public const uint E_POINTER = 0x80004003;

        /// <summary>
        /// Access-mode flags for the grfMode argument, combined with bitwise OR. For example,
        /// STGM_READWRITE | STGM_SHARE_EXCLUSIVE gives 0x12, and adding STGM_CREATE gives 0x1012.
        /// </summary>
        public const int STGM_SIMPLE = 0x08000000;
        public const int STGM_CREATE = 0x00001000;
        public const int STGM_READ = 0x00000000;
        public const int STGM_READWRITE = 0x00000002;
        public const int STGM_SHARE_EXCLUSIVE = 0x10;
        public const int STGM_SHARE_DENY_WRITE = 0x20;

        /// <summary>
        /// Element kinds reported in the type member of STATSTG when a storage is enumerated.
        /// </summary>
        public const int STGTY_STORAGE = 1;
        public const int STGTY_STREAM = 2;
        public const int STGTY_LOCKBYTES = 3;
        public const int STGTY_PROPERTY = 4;

        /// <summary>
        /// Root storage of the pick file. It contains the data stream below, which Close releases
        /// before it.
        /// </summary>
        private IStorage m_sStorage = null;
        /// <summary>
        /// Stream named by StreamName within m_sStorage, typed with the UCOMIStream interop
        /// interface that IStorage's stream methods also return.
        /// </summary>
        private System.Runtime.InteropServices.UCOMIStream m_dataStream = null;

        /// <summary>
        /// Kept only for callers through AnyValuesSet; no other member here reads or writes it.
        /// </summary>
        private bool m_anyValuesSet = false;

        /// <summary>
        /// StreamName indexes this table by the numeric value of PickSurfaceType, so the order here
        /// must follow that enum. A value outside 0 to 2 throws IndexOutOfRangeException.
        /// </summary>
        static private string[] m_streamNames = new string[]{"2DTimePicks", "2DVelocityPicks", "2DDepthPicks"};

        /// <summary>
        /// Hand-declared COM interface. With InterfaceIsIUnknown the methods map to the native
        /// vtable in declaration order, so they cannot be reordered. Next keeps PreserveSig, so its
        /// HRESULT comes back as the return value instead of becoming an exception.
        /// </summary>
        [ComImport, Guid("0000000d-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IEnumSTATSTG
        {
            // The user needs to allocate an STATSTG array whose size is celt.
            [PreserveSig()]
            uint Next(
                uint celt,
                [MarshalAs(UnmanagedType.LPArray), Out] System.Runtime.InteropServices.STATSTG[] rgelt,
                out uint pceltFetched);
            void Skip(uint celt);
            void Reset();
            [return: MarshalAs(UnmanagedType.Interface)]
            IEnumSTATSTG Clone();
        }

        /// <summary>
        /// Opens an existing compound file. The result is an HRESULT to compare with S_OK, and
        /// ppstgOpen is only usable on success.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        public static extern uint StgOpenStorage(
            [MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            IStorage pstgPriority,
            uint grfMode,
            IntPtr snbExclude,
            uint reserved, 
            out IStorage ppstgOpen);

        /// <summary>
        /// Creates a new compound file using the grfMode flags above and returns an HRESULT in the
        /// same way.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("ole32.dll")]
        public static extern uint StgCreateDocfile(
            [MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
            uint grfMode,
            uint reserved,
            out IStorage ppstgOpen);

        // The IStorage interface declaration.
        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IStorage
        {
            /// <summary>
            /// Declaration order must match the native IStorage vtable, since calls are dispatched
            /// by slot position.
            /// </summary>
            uint CreateStream(string pwcsName, uint grfMode, uint reserved1, uint reserved2, out System.Runtime.InteropServices.UCOMIStream ppstm);
            uint OpenStream(string pwcsName, IntPtr reserved1, uint grfMode, uint reserved2, out System.Runtime.InteropServices.UCOMIStream ppstm);
            uint CreateStorage(string pwcsName, uint grfMode, uint reserved1, uint reserved2, out IStorage ppstg);
            uint OpenStorage(string pwcsName, IStorage pstgPriority, uint grfMode, IntPtr snbExclude, uint reserved, out IStorage ppstg);
            void CopyTo(uint ciidExclude, Guid rgiidExclude, IntPtr snbExclude, IStorage pstgDest);
            void MoveElementTo(string pwcsName, IStorage pstgDest, string pwcsNewName, uint grfFlags);
            void Commit(uint grfCommitFlags);
            void Revert();
            uint EnumElements(uint reserved1, IntPtr reserved2, uint reserved3, out IEnumSTATSTG ppenum);
            void DestroyElement(string pwcsName);
            void RenameElement(string pwcsOldName, string pwcsNewName);
            void SetElementTimes(string pwcsName, System.Runtime.InteropServices.FILETIME pctime, System.Runtime.InteropServices.FILETIME patime, System.Runtime.InteropServices.FILETIME pmtime);
            void SetClass(Guid clsid);
            void SetStateBits(uint grfStateBits, uint grfMask);
            void Stat(out System.Runtime.InteropServices.STATSTG pstatstg, uint grfStatFlag);
        };
    
        public void Create(string fileName, PickSurfaceType surfaceType)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool AnyValuesSet
        {
            get
            {
                return m_anyValuesSet;
            }

            set
            {
                m_anyValuesSet = value;
            }
        }

        /// <summary>
        /// Releases the stream before the storage that contains it, then clears both fields. After
        /// that IsOpen turns false and a second call does nothing.
        /// </summary>
        public void Close()
        {
            if (m_dataStream != null)
                Marshal.ReleaseComObject(m_dataStream);
            if (m_sStorage != null)
                Marshal.ReleaseComObject(m_sStorage);
            m_dataStream = null;
            m_sStorage = null;
        }

        private string m_fullPath = null;
        public string FullPath
        {
            get
            {
                return m_fullPath;
            }

            set
            {
                m_fullPath = value;
            }
        }

        Section2DGeometry m_geometry = null;
        public Section2DGeometry Geometry
        {
            get
            {
                return m_geometry;
            }

            set
            {
                m_geometry = value;
            }
        }

        public void GetAllPicks(IList<float> allPicks)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public float GetPick(int traceIndex)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void GetPicks(int startTraceIndex, int endTraceIndex, IList<float> picks)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private int m_horizonID;
        public int HorizonID
        {
            get
            {
                return m_horizonID;
            }

            set
            {
                m_horizonID = value;
            }
        }

        private string m_horizonName = null;
        public string HorizonName
        {
            get
            {
                return m_horizonName;
            }

            set
            {
                m_horizonName = value;
            }
        }

        private string m_interpreter = null;
        public string Interpreter
        {
            get
            {
                return m_interpreter;
            }

            set
            {
                m_interpreter = value;
            }
        }

        public bool IsOpen
        {
            get
            {
                return (m_sStorage != null && m_dataStream != null);
            }
        }

        private bool m_isReadOnly = false;
        public bool IsReadOnly
        {
            get
            {
                return m_isReadOnly;
            }
        }

        public void Open(string fileName, PickSurfaceType surfType, bool readOnly)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        private int m_surveyID;
        public int SurveyID
        {
            get
            {
                return m_surveyID;
            }

            set
            {
                m_surveyID = value;
            }
        }

        private string m_surveyName = null;
        public string SurveyName
        {
            get
            {
                return m_surveyName;
            }

            set
            {
                m_surveyName = value;
            }
        }

        private float m_shiftValue;
        public float ShiftValue
        {
            get
            {
                return m_shiftValue;
            }

            set
            {
                m_shiftValue = value;
            }
        }

        public string StreamName
        {
            get
            {
                return m_streamNames[(int)m_surfType];
            }
        }

        /// <summary>
        /// Changing the surface type switches StreamName to a different stream; the setter only
        /// stores the value and opens nothing.
        /// </summary>
        private PickSurfaceType m_surfType;
        public PickSurfaceType SurfaceType
        {
            get
            {
                return m_surfType;
            }

            set
            {
                m_surfType = value;
            }
        }

        public void Dispose()
        {
            // Dispose only delegates to Close, so disposing and closing have the same effect.
            Close();
        }

        public void EraseAllPicks()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetAllPicks(IList<float> picks)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetPick(int traceIndex, float pick)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void SetPicks(int startTraceIndex, int endTraceIndex, IList<float> picks)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
