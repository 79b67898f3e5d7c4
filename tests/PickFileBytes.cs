using System;
using System.IO;
using OpenMcdf;

namespace callerel.tests
{
    /// <summary>
    /// Writes 3D horizon pick files the way the reader expects them (a compound file with one
    /// tiled stream per surface type) and reads raw pick words back, independently of the library.
    /// </summary>
    internal class PickFileBytes
    {
        public const int Multiplier = 10000;
        public int StartI, StartJ, NumI, NumJ;
        /// <summary>Tile extent along I (the reader's column dimension) and along J (row dimension).</summary>
        public int TileI, TileJ;

        public PickFileBytes(int startI, int startJ, int numI, int numJ, int tileI, int tileJ)
        {
            StartI = startI; StartJ = startJ; NumI = numI; NumJ = numJ; TileI = tileI; TileJ = tileJ;
        }

        public int TilesPerRow { get { return (NumJ + TileJ - 1) / TileJ; } }
        public int TilesPerColumn { get { return (NumI + TileI - 1) / TileI; } }

        /// <summary>Word: bit 31 set, bit 30 auto-picked, bit 29 negative, bits 0-26 |value| * multiplier.</summary>
        public static uint Encode(float v, bool auto)
        {
            if (float.IsNaN(v)) return 0;
            uint w = 0x80000000;
            if (v < 0) { w |= 0x20000000; v = -v; }
            w |= (uint)(0.5 + v * Multiplier) & 0x07FFFFFF;
            if (auto) w |= 0x40000000;
            return w;
        }

        public static float Decode(uint w)
        {
            if ((w & 0x80000000) == 0) return float.NaN;
            float v = (float)(w & 0x07FFFFFF) / Multiplier;
            return (w & 0x20000000) != 0 ? -v : v;
        }

        public int Offset(int i, int j)
        {
            int di = i - StartI, dj = j - StartJ;
            int tile = (di / TileI) * TilesPerRow + dj / TileJ;
            return 400 + tile * TileI * TileJ * 4 + ((di % TileI) * TileJ + dj % TileJ) * 4;
        }

        /// <summary>The stream: the 400-byte header, then every tile, with value(i, j) and auto(i, j) at each grid point.</summary>
        public byte[] Build(Func<int, int, float> value, Func<int, int, bool> auto)
        {
            byte[] data = new byte[400 + TilesPerRow * TilesPerColumn * TileI * TileJ * 4];
            using (BinaryWriter bw = new BinaryWriter(new MemoryStream(data)))
            {
                bw.Write(3); bw.Write("test picks");
                bw.Write(TilesPerRow); bw.Write(TilesPerColumn); bw.Write(TilesPerRow * TilesPerColumn);
                bw.Write(StartI); bw.Write(StartJ); bw.Write(StartI + NumI - 1); bw.Write(StartJ + NumJ - 1);
                bw.Write(Multiplier); bw.Write(TileJ); bw.Write(TileI);
                bw.Write(0); bw.Write(0); bw.Write(0); bw.Write(0.0); bw.Write(0);
                for (int i = StartI; i < StartI + NumI; i++)
                    for (int j = StartJ; j < StartJ + NumJ; j++)
                    {
                        bw.Seek(Offset(i, j), SeekOrigin.Begin);
                        bw.Write(Encode(value(i, j), auto(i, j)));
                    }
            }
            return data;
        }

        /// <summary>A compound file holding the given stream under the given name.</summary>
        public static void WriteCompoundFile(string path, string streamName, byte[] data)
        {
            using (RootStorage root = RootStorage.Create(path))
            using (CfbStream s = root.CreateStream(streamName))
            {
                s.Write(data, 0, data.Length);
            }
        }

        /// <summary>The raw word at (i, j) in the named stream of the file.</summary>
        public uint ReadWord(string path, string streamName, int i, int j)
        {
            using (RootStorage root = RootStorage.OpenRead(path))
            using (CfbStream s = root.OpenStream(streamName))
            {
                byte[] b = new byte[4];
                s.Seek(Offset(i, j), SeekOrigin.Begin);
                s.Read(b, 0, 4);
                return BitConverter.ToUInt32(b, 0);
            }
        }
    }
}
