using System.IO;
using System.Text;

namespace callerel.cstring
{
    /// <summary>
    /// Writes an MFC CArchive stream: numbers little-endian as BinaryWriter does, strings as
    /// CArchive CStrings and array counts as CArchive counts, so the C++ side can read the file.
    /// </summary>
    public class MFCStringWriter : BinaryWriter
    {
        public MFCStringWriter(Stream output)
            : base(output)
        {
        }

        /// <summary>
        /// A CString: the length in characters, then the characters. Text that is all ASCII goes
        /// out as single bytes; other text gets the FF FE FF Unicode marker and UTF-16LE characters.
        /// A null string is written as an empty one.
        /// </summary>
        public override void Write(string value)
        {
            if (value == null) {
                value = string.Empty;
            }
            bool isAscii = true;
            foreach (char c in value) {
                if (c > 0x7F) {
                    isAscii = false;
                    break;
                }
            }
            if (isAscii) {
                WriteStringLength(value.Length);
                base.Write(Encoding.ASCII.GetBytes(value));
            }
            else {
                base.Write((byte)0xFF);
                base.Write((ushort)0xFFFE);
                WriteStringLength(value.Length);
                base.Write(Encoding.Unicode.GetBytes(value));
            }
        }

        /// <summary>
        /// A length below 0xFF is one byte; then FF and a UInt16 below 0xFFFE; then FF FF FF and a
        /// UInt32.
        /// </summary>
        private void WriteStringLength(int length)
        {
            if (length < 0xFF) {
                base.Write((byte)length);
            }
            else {
                base.Write((byte)0xFF);
                if (length < 0xFFFE) {
                    base.Write((ushort)length);
                }
                else {
                    base.Write((ushort)0xFFFF);
                    base.Write((uint)length);
                }
            }
        }

        /// <summary>
        /// A CArchive element count: a UInt16 below 0xFFFF, else 0xFFFF followed by a UInt32.
        /// </summary>
        public void WriteCArchiveArrayLen(int count)
        {
            if (count < 0xFFFF) {
                base.Write((ushort)count);
            }
            else {
                base.Write((ushort)0xFFFF);
                base.Write((uint)count);
            }
        }
    }
}
