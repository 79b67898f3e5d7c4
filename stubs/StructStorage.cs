// Stand-in for nsStructStorage.StructStorage, the product's thin wrapper over OLE32 structured storage
// (StgOpenStorageEx, IStorage::OpenStream). It is not served here, and OLE32 does not exist under Mono,
// so this one reads and writes the compound files through the OpenMcdf 3.3.0 package instead.
//
// The callers release the streams they get with Marshal.ReleaseComObject, as they must with OLE32's,
// so OpenStream hands out a real COM object: a managed ComTypes.IStream over the OpenMcdf stream
// (ManagedCfbStream), exposed as a COM callable wrapper and wrapped back into a runtime callable
// wrapper of class ComStreamObject.
//
// Modes follow the STGM bits: the access bits (STGM_READ 0, STGM_WRITE 1, STGM_READWRITE 2) decide
// read-only or read-write; STGM_TRANSACTED (0x10000) on the storage keeps writes pending until a
// stream's Commit, and closing without a commit drops them, as OLE32 does. Sharing bits are ignored.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using OpenMcdf;

using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace nsStructStorage
{
	/// <summary>
	/// One compound file opened for reading or for reading and writing; hands out its streams as COM IStreams.
	/// </summary>
	public class StructStorage
	{
		/// <summary>STGM access bits.</summary>
		private const uint STGM_ACCESS_MASK = 0x3;
		private const uint STGM_WRITE = 0x1;
		private const uint STGM_READWRITE = 0x2;
		private const uint STGM_TRANSACTED = 0x10000;

		/// <summary>HRESULTs returned by OpenStorageEx, as OLE32 returns them.</summary>
		private const uint S_OK = 0;
		private const uint STG_E_FILENOTFOUND = 0x80030002;
		private const uint STG_E_ACCESSDENIED = 0x80030005;
		private const uint STG_E_FILEALREADYEXISTS = 0x80030050;
		private const uint STG_E_SHAREVIOLATION = 0x80030020;

		private RootStorage m_root;
		private bool m_transacted;

		/// <summary>
		/// Opens an existing compound file, like StgOpenStorageEx. Returns 0 on success or the STG_E code of
		/// the failure. stgfmt, grfAttrs and options are accepted for the call's shape; only compound files
		/// (STGFMT_STORAGE / STGFMT_ANY, the 0 the callers pass) are known.
		/// </summary>
		public uint OpenStorageEx(string path, uint grfMode, uint stgfmt, uint grfAttrs, IntPtr options)
		{
			Close();
			if (!File.Exists(path))
				return STG_E_FILENOTFOUND;

			uint access = grfMode & STGM_ACCESS_MASK;
			bool writable = access == STGM_WRITE || access == STGM_READWRITE;
			m_transacted = writable && (grfMode & STGM_TRANSACTED) != 0;
			try
			{
				m_root = RootStorage.Open(path, FileMode.Open, writable ? FileAccess.ReadWrite : FileAccess.Read,
					m_transacted ? StorageModeFlags.Transacted : StorageModeFlags.None);
			}
			catch (UnauthorizedAccessException)
			{
				return STG_E_ACCESSDENIED;
			}
			catch (FileFormatException)
			{
				return STG_E_FILEALREADYEXISTS; // OLE32's answer for a file that is not a compound file
			}
			catch (IOException)
			{
				return STG_E_SHAREVIOLATION;
			}
			return S_OK;
		}

		/// <summary>
		/// Opens the named stream of the root storage as a COM IStream; false when the stream is absent.
		/// grfMode is accepted for the call's shape: the stream is writable when the storage is.
		/// </summary>
		public bool OpenStream(out IStream stream, string name, uint grfMode)
		{
			stream = null;
			CfbStream cfb;
			if (!m_root.TryOpenStream(name, out cfb))
				return false;
			stream = WrapAsComObject(new ManagedCfbStream(this, cfb, name));
			return true;
		}

		/// <summary>
		/// Releases the storage. In transacted mode, writes not committed through a stream are dropped.
		/// </summary>
		public void Close()
		{
			if (m_root != null)
			{
				if (m_transacted)
					m_root.Revert();
				m_root.Dispose();
				m_root = null;
			}
		}

		/// <summary>
		/// Makes the writes so far last in the file: commits the transaction, or flushes a direct-mode file.
		/// </summary>
		internal void CommitRoot()
		{
			if (m_transacted)
				m_root.Commit();
			else
				m_root.Flush(false);
		}

		/// <summary>
		/// Drops the uncommitted writes of a transacted storage; no effect in direct mode.
		/// </summary>
		internal void RevertRoot()
		{
			if (m_transacted)
				m_root.Revert();
		}

		/// <summary>
		/// Turns a managed IStream into a runtime callable wrapper over its COM callable wrapper, so that
		/// Marshal.ReleaseComObject accepts it.
		/// </summary>
		internal static IStream WrapAsComObject(IStream managed)
		{
			IntPtr pStream = Marshal.GetComInterfaceForObject(managed, typeof(IStream));
			try
			{
				return (IStream)Marshal.GetTypedObjectForIUnknown(pStream, typeof(ComStreamObject));
			}
			finally
			{
				Marshal.Release(pStream);
			}
		}
	}

	/// <summary>
	/// The COM class an IStream pointer is wrapped into (IStream's interface id).
	/// </summary>
	[ComImport]
	[Guid("0000000c-0000-0000-C000-000000000046")]
	internal class ComStreamObject
	{
	}

	/// <summary>
	/// ComTypes.IStream over one OpenMcdf stream. Each instance keeps its own seek position (so a Clone
	/// reads independently); out-pointers are written only when non-zero.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class ManagedCfbStream : IStream
	{
		private const int STG_E_INVALIDFUNCTION = unchecked((int)0x80030001);

		private readonly StructStorage m_owner;
		private readonly CfbStream m_stream;
		private readonly string m_name;
		private long m_position;

		internal ManagedCfbStream(StructStorage owner, CfbStream stream, string name)
		{
			m_owner = owner;
			m_stream = stream;
			m_name = name;
		}

		public void Read(byte[] pv, int cb, IntPtr pcbRead)
		{
			int count = Math.Min(cb, pv.Length);
			int total = 0;
			m_stream.Seek(m_position, SeekOrigin.Begin);
			while (total < count)
			{
				int n = m_stream.Read(pv, total, count - total);
				if (n <= 0)
					break;
				total += n;
			}
			m_position += total;
			if (pcbRead != IntPtr.Zero)
				Marshal.WriteInt32(pcbRead, total);
		}

		public void Write(byte[] pv, int cb, IntPtr pcbWritten)
		{
			int count = Math.Min(cb, pv.Length);
			m_stream.Seek(m_position, SeekOrigin.Begin);
			m_stream.Write(pv, 0, count);
			m_position += count;
			if (pcbWritten != IntPtr.Zero)
				Marshal.WriteInt32(pcbWritten, count);
		}

		public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			// dwOrigin: 0 STREAM_SEEK_SET, 1 STREAM_SEEK_CUR, 2 STREAM_SEEK_END.
			long basePos = dwOrigin == 0 ? 0 : dwOrigin == 1 ? m_position : m_stream.Length;
			m_position = basePos + dlibMove;
			if (plibNewPosition != IntPtr.Zero)
				Marshal.WriteInt64(plibNewPosition, m_position);
		}

		public void SetSize(long libNewSize)
		{
			m_stream.SetLength(libNewSize);
		}

		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			byte[] buffer = new byte[4096];
			long done = 0;
			IntPtr pRead = Marshal.AllocHGlobal(sizeof(int));
			try
			{
				while (done < cb)
				{
					int want = (int)Math.Min(buffer.Length, cb - done);
					Read(buffer, want, pRead);
					int got = Marshal.ReadInt32(pRead);
					if (got <= 0)
						break;
					pstm.Write(buffer, got, IntPtr.Zero);
					done += got;
				}
			}
			finally
			{
				Marshal.FreeHGlobal(pRead);
			}
			if (pcbRead != IntPtr.Zero)
				Marshal.WriteInt64(pcbRead, done);
			if (pcbWritten != IntPtr.Zero)
				Marshal.WriteInt64(pcbWritten, done);
		}

		/// <summary>
		/// Makes the writes so far last in the file (commits the storage's transaction in transacted mode).
		/// </summary>
		public void Commit(int grfCommitFlags)
		{
			m_stream.Flush();
			m_owner.CommitRoot();
		}

		/// <summary>
		/// Drops the writes since the last commit in transacted mode; no effect in direct mode.
		/// </summary>
		public void Revert()
		{
			m_owner.RevertRoot();
		}

		/// <summary>
		/// Compound-file streams do not support region locks (OLE32 answers STG_E_INVALIDFUNCTION too).
		/// </summary>
		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new COMException("Region locking is not supported by compound file streams", STG_E_INVALIDFUNCTION);
		}

		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new COMException("Region locking is not supported by compound file streams", STG_E_INVALIDFUNCTION);
		}

		public void Stat(out STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = new STATSTG();
			pstatstg.pwcsName = m_name;
			pstatstg.type = 2; // STGTY_STREAM
			pstatstg.cbSize = m_stream.Length;
		}

		/// <summary>
		/// A second IStream on the same data with its own seek position, starting at this one's.
		/// </summary>
		public void Clone(out IStream ppstm)
		{
			ManagedCfbStream copy = new ManagedCfbStream(m_owner, m_stream, m_name);
			copy.m_position = m_position;
			ppstm = StructStorage.WrapAsComObject(copy);
		}
	}
}
