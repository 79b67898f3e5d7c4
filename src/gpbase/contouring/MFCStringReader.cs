using System;
using System.IO;
using System.Text;

namespace callerel.cstring
{
    /// <summary>
    /// Reads an MFC CArchive stream: numbers little-endian as BinaryReader does, strings as
    /// CArchive CStrings (single-byte or Unicode) and array counts as CArchive counts.
    /// </summary>
    public class MFCStringReader : BinaryReader
    {
        /// <summary>
        /// Single-byte CString text is taken as Latin-1, which maps every byte to one character.
        /// </summary>
        private static Encoding s_ansi = Encoding.GetEncoding(28591);

        public MFCStringReader(Stream input)
            : base(input)
        {
        }

        /// <summary>
        /// A CString: the FF FE FF marker, if present, switches to UTF-16LE characters; then the
        /// length in characters and the characters.
        /// </summary>
        public override string ReadString()
        {
            bool isUnicode;
            long length = ReadStringLength(out isUnicode);
            int numBytes = checked((int)(isUnicode ? length * 2 : length));
            byte[] bytes = ReadBytes(numBytes);
            if (bytes.Length != numBytes) {
                throw new EndOfStreamException("The archive ends inside a string");
            }
            return isUnicode ? Encoding.Unicode.GetString(bytes) : s_ansi.GetString(bytes);
        }

        private long ReadStringLength(out bool isUnicode)
        {
            isUnicode = false;
            byte bLen = ReadByte();
            if (bLen < 0xFF) {
                return bLen;
            }
            ushort wLen = ReadUInt16();
            if (wLen == 0xFFFE) {
                isUnicode = true;
                bLen = ReadByte();
                if (bLen < 0xFF) {
                    return bLen;
                }
                wLen = ReadUInt16();
            }
            if (wLen < 0xFFFF) {
                return wLen;
            }
            uint dwLen = ReadUInt32();
            if (dwLen < 0xFFFFFFFF) {
                return dwLen;
            }
            ulong qwLen = ReadUInt64();
            if (qwLen > int.MaxValue) {
                throw new InvalidDataException("String length in archive is too large");
            }
            return (long)qwLen;
        }

        /// <summary>
        /// A CArchive element count: a UInt16, or after 0xFFFF a UInt32, or after 0xFFFFFFFF a
        /// UInt64 as 64-bit MFC writes it. Counts above int.MaxValue are rejected.
        /// </summary>
        public int ReadCArchiveArrayLen()
        {
            ushort wCount = ReadUInt16();
            if (wCount != 0xFFFF) {
                return wCount;
            }
            ulong count = ReadUInt32();
            if (count == 0xFFFFFFFF) {
                count = ReadUInt64();
            }
            if (count > int.MaxValue) {
                throw new InvalidDataException("Array count in archive is too large");
            }
            return (int)count;
        }
    }
}
