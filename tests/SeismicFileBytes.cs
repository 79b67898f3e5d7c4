using System;
using System.IO;
using OpenMcdf;

namespace callerel.tests
{
    /// <summary>
    /// Writes the bytes of the formats that the library only reads: the data part of a 2D line
    /// (8-byte header, then bands of 50 samples holding every trace), .svx and .2dg files, and
    /// the streams of a 3D attribute compound file.
    /// </summary>
    internal static class SeismicFileBytes
    {
        public const int SamplesPerBand = 50;

        /// <summary>raw[trace][sample] as sbyte, short or float; the last band is padded.</summary>
        public static void WriteLineData(string path, double[][] raw, int bytesPerSample)
        {
            int numK = raw[0].Length;
            int numBands = (numK + SamplesPerBand - 1) / SamplesPerBand;
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(0L);
                for (int b = 0; b < numBands; b++)
                    for (int t = 0; t < raw.Length; t++)
                        for (int s = 0; s < SamplesPerBand; s++)
                        {
                            int k = b * SamplesPerBand + s;
                            double v = k < numK ? raw[t][k] : 0.0;
                            if (bytesPerSample == 1) bw.Write((sbyte)v);
                            else if (bytesPerSample == 2) bw.Write((short)v);
                            else bw.Write((float)v);
                        }
            }
        }

        /// <summary>An MFC archive count: 16 bits, or 0xFFFF and 32 bits when wide.</summary>
        public static void WriteCount(BinaryWriter bw, long n, bool wide = false)
        {
            if (!wide && n < 0xffff)
                bw.Write((ushort)n);
            else
            {
                bw.Write((ushort)0xffff);
                bw.Write((uint)n);
            }
        }

        public static void WriteSvx(string path, params string[] files)
        {
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                bw.Write(0x5356);
                bw.Write("interp");
                WriteCount(bw, files.Length);
                foreach (string f in files)
                    bw.Write(f);
            }
        }

        public static BinaryWriter Start2dg(string path)
        {
            var bw = new BinaryWriter(File.Create(path));
            bw.Write(0x32444721);
            bw.Write(7);
            return bw;
        }

        /// <summary>One line record of a .2dg file; numTraces below 0 writes dist's length.</summary>
        public static void Write2dgLine(BinaryWriter bw, double[] xs, double[] ys, double[] traceIdx,
            float[] dist, uint[] ord, int[] trno, float[] z, int numTraces = -1)
        {
            bw.Write(1.5); bw.Write(2.5);   // weights
            WriteCount(bw, xs.Length, true);
            foreach (double x in xs) bw.Write(x);
            WriteCount(bw, ys.Length);
            foreach (double y in ys) bw.Write(y);
            WriteCount(bw, traceIdx.Length);
            foreach (double t in traceIdx) bw.Write(t);
            WriteCount(bw, 2);              // CDP pairs
            for (int i = 0; i < 4; i++) bw.Write(9.0 + i);
            bw.Write(2); bw.Write(11);      // line type, line number
            for (int i = 0; i < 5; i++) bw.Write(100.0 * i);
            bw.Write(numTraces < 0 ? dist.Length : numTraces);
            for (int t = 0; t < dist.Length; t++)
            {
                bw.Write(dist[t]); bw.Write(ord[t]); bw.Write(trno[t]);
            }
            WriteCount(bw, z.Length);
            foreach (float v in z) bw.Write(v);
        }

        /// <summary>
        /// A compound file with the Header, SVHeader and Nodes streams of a 3D attribute file.
        /// Node n (I fastest) holds values[n] and is flagged 0x100 when flagged[n].
        /// </summary>
        public static void WriteAttributeFile(string path, byte[] header, byte[] svHeader, double[] values, bool[] flagged)
        {
            var nodes = new MemoryStream();
            var bw = new BinaryWriter(nodes);
            bw.Write((short)1);
            bw.Write(values.Length);
            foreach (double v in values) bw.Write(v);
            bw.Write(0);
            foreach (bool f in flagged) bw.Write((ushort)(f ? 0x101 : 0x001));
            bw.Flush();

            using (RootStorage root = RootStorage.Create(path, OpenMcdf.Version.V3, StorageModeFlags.None))
            {
                AddStream(root, "Header", header);
                if (svHeader != null)
                    AddStream(root, "SVHeader", svHeader);
                AddStream(root, "Nodes", nodes.ToArray());
                root.Flush();
            }
        }

        private static void AddStream(RootStorage root, string name, byte[] bytes)
        {
            using (CfbStream s = root.CreateStream(name))
                s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Header stream: version, xMin, xMax, yMin, yMax, angle, numI, numJ, startI, startJ, thruI, thruJ.</summary>
        public static byte[] AttributeHeaderStream(double xMin, double xMax, double yMin, double yMax, double angle,
            int numI, int numJ, int startI, int startJ)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            bw.Write((short)2);
            bw.Write(xMin); bw.Write(xMax); bw.Write(yMin); bw.Write(yMax); bw.Write(angle);
            bw.Write(numI); bw.Write(numJ); bw.Write(startI); bw.Write(startJ);
            bw.Write(startI + numI - 1); bw.Write(startJ + numJ - 1);
            bw.Flush();
            return ms.ToArray();
        }
    }
}
