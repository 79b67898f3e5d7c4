using System;
using System.IO;
using System.Text;

namespace callerel.cstring
{
    /// <summary>
    /// Reads an interpretation's metadata file: numbers little-endian as BinaryReader reads them,
    /// and strings as MFC's CArchive writes a CString. A string is its length, then its
    /// characters: the length is one byte below 0xFF, else 0xFF and a UInt16 below 0xFFFF, else
    /// 0xFFFF and a UInt32 below 0xFFFFFFFF, else 0xFFFFFFFF and a UInt64. Single-byte characters
    /// are Latin-1; Unicode text is marked by the prefix FF FE FF and its characters are UTF-16LE.
    /// </summary>
    public class MetaStringReader : BinaryReader
    {
        private static readonly Encoding s_ansi = Encoding.GetEncoding(28591);

        private byte[] m_buffer;

        /// <summary>
        /// bufferSize is the initial size of the buffer strings are decoded from; it grows for a
        /// longer string.
        /// </summary>
        public MetaStringReader(Stream input, int bufferSize)
            : base(input)
        {
            m_buffer = new byte[Math.Max(bufferSize, 16)];
        }

        /// <summary>
        /// Reads one CString. A length that runs past the end of the stream throws
        /// EndOfStreamException.
        /// </summary>
        public override string ReadString()
        {
            bool unicode = false;
            long length = ReadStringLength();
            if (length == -2)
            {
                unicode = true;
                length = ReadStringLength();
                if (length < 0)
                    throw new InvalidDataException("Invalid string length prefix in metadata");
            }

            long byteCount = unicode ? length * 2 : length;
            long left = BaseStream.CanSeek ? BaseStream.Length - BaseStream.Position : long.MaxValue;
            if (byteCount > left || byteCount > int.MaxValue)
                throw new EndOfStreamException("String of " + length + " characters runs past the end of the metadata");

            int n = (int)byteCount;
            if (n > m_buffer.Length)
                m_buffer = new byte[n];
            int read = 0;
            while (read < n)
            {
                int got = Read(m_buffer, read, n - read);
                if (got == 0)
                    throw new EndOfStreamException("String runs past the end of the metadata");
                read += got;
            }
            return unicode ? Encoding.Unicode.GetString(m_buffer, 0, n) : s_ansi.GetString(m_buffer, 0, n);
        }

        /// <summary>
        /// Reads a CString length prefix; -2 stands for the Unicode marker (0xFF then 0xFFFE).
        /// </summary>
        private long ReadStringLength()
        {
            byte b = ReadByte();
            if (b < 0xFF)
                return b;

            ushort w = ReadUInt16();
            if (w == 0xFFFE)
                return -2;
            if (w < 0xFFFF)
                return w;

            uint d = ReadUInt32();
            if (d < 0xFFFFFFFF)
                return d;

            ulong q = ReadUInt64();
            if (q > long.MaxValue)
                throw new InvalidDataException("Invalid string length in metadata");
            return (long)q;
        }
    }
}
