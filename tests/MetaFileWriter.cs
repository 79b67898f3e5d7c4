using System.IO;
using System.Text;

namespace callerel.tests
{
    /// <summary>
    /// Test helper: writes interpretation .meta bytes the way the readers read them. Numbers are
    /// little-endian (BinaryWriter); strings are MFC CArchive CStrings: Latin-1 text behind a
    /// 1-byte length (0xFF + UInt16 from 255 characters on), and text with a character above 0xFF
    /// behind the Unicode marker FF FE FF, then the length, then UTF-16LE.
    /// </summary>
    public class MetaFileWriter : BinaryWriter
    {
        public MetaFileWriter(Stream output) : base(output) { }

        public override void Write(string s)
        {
            bool unicode = false;
            foreach (char c in s)
                if (c > 0xFF) unicode = true;
            if (unicode)
            {
                Write((byte)0xFF);
                Write((ushort)0xFFFE);
            }
            if (s.Length < 0xFF)
                Write((byte)s.Length);
            else
            {
                Write((byte)0xFF);
                Write((ushort)s.Length);
            }
            Write(unicode ? Encoding.Unicode.GetBytes(s) : Encoding.GetEncoding(28591).GetBytes(s));
        }

        /// <summary>A validity flag, then the value (read back as NaN when the flag is off).</summary>
        public void WriteOptional(bool valid, float value)
        {
            Write(valid);
            Write(value);
        }

        /// <summary>Four ints and five doubles: numI, numJ, startI, startJ, x, y, xInterval, yInterval, angle.</summary>
        public void WriteGrid(int numI, int numJ, int startI, int startJ, double x, double y, double dx, double dy, double angle)
        {
            Write(numI); Write(numJ); Write(startI); Write(startJ);
            Write(x); Write(y); Write(dx); Write(dy); Write(angle);
        }

        /// <summary>One version record: three strings before format version 2, four from it on.</summary>
        public void WriteVersion(int fileVersion, string name, string file, string comment, string hsfID)
        {
            Write(name); Write(file); Write(comment);
            if (fileVersion >= 2) Write(hsfID);
        }
    }
}
