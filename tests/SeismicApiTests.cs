/*
 * Exercises the seismic API end to end from a 64-bit test process: it creates 3D volume files
 * through the API, reads their geometry, headers, brick layout and samples back with
 * CALLERELSeismic3DFile64, and checks the metadata offset held in each file's 24-byte footer. One
 * test goes through the factory's proxy to the service program. One builds a version-18 layout
 * in-process and writes traces into its padded tiles. One drives GALayerProxy over the wire,
 * including a payload larger than the default message size. Each test instance gets its own
 * temporary directory, which the constructor creates and Dispose removes.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

using callerel.CALLERELSeismicApi;
using callerel.datatypes.coordsys;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;
using callerel.datatypes.seismicApi;

namespace callerel.tests
{
    /// <summary>
    /// The seismic API reached through the service program a 64-bit process starts, and the GA
    /// layer service over the wire.
    /// </summary>
    public class SeismicApiTests : IDisposable
    {
        // A 5 x 7 x 20 volume in tiles of 4 x 4 traces by 8 samples: 2 x 2 x 3 tiles.
        private const int NumI = 5, NumJ = 7, NumK = 20, IStart = 101, JStart = 2001;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh, uniquely named
        /// directory and its files cannot collide with another test's.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "api_" + Guid.NewGuid().ToString("N"));

        public SeismicApiTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so every volume a test wrote goes with the directory.
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// The geometry uses non-default origin, spacing, angle, datum and coordinate-system
        /// strings so the round-trip asserts can tell each field apart. The argument order matches
        /// the property order asserted in the first test: NumI, NumJ, IStart, JStart, X, Y,
        /// XInterval, YInterval, Angle, Datum, then NumK, GeoZStart and ZInterval.
        /// </summary>
        private static VolumeGeometry Geom()
        {
            var grid = new GridGeometry(NumI, NumJ, IStart, JStart, 5000.0, 7000.0, 12.5, 25.0, 30.0, 50.0,
                new CTCoordSysStrings("proj", "geog", "xform"), new StockLengthUnit(StockLengthUnit.StockLenUnits.Meters));
            return new VolumeGeometry(grid, NumK, 200.0, 4.0, new SeismicZUnit(SeismicZUnit.ZUnit.TWT,
                new StockLengthUnit(StockLengthUnit.StockLenUnits.Feet), new SeismicTimeUnit(SeismicTimeUnit.TimeUnit.milliseconds)));
        }

        /// <summary>
        /// Only the sample format varies between callers; the other header fields are fixed values
        /// that the reads compare against.
        /// </summary>
        private static SeismicHeader Header(SeismicEnums.SampleFormatType format)
        {
            return new SeismicHeader
            {
                m_datasetMaxValue = 9.5, m_datasetMinValue = -8.5, m_datasetName = "vol A", m_datasetRMSValue = 2.25,
                m_procDescription = "migrated", m_sampleFormat = format, m_version = "3.0"
            };
        }

        private static CALLERELSeismic3DBrickInfo Brick(int xy, int z)
        {
            var brick = new CALLERELSeismic3DBrickInfo();
            brick.m_brickDims.m_xyTileSize = xy;
            brick.m_brickDims.m_zTileSize = z;
            // A non-zero start sample lets the read-back tell the stored value from a default of
            // 0.
            brick.m_svStartSample = 3;
            return brick;
        }

        /// <summary>
        /// The version picks the file layout: 19 gives the 3000-byte info area counted in the first
        /// test, and 18 gives the 1000-byte one.
        /// </summary>
        private static CALLERELSeismicHeaderEx HeaderEx(int version)
        {
            return new CALLERELSeismicHeaderEx
            {
                m_version = version, m_customerName = "cust", m_customerID = 42, m_locationName = "loc", m_ownerName = "own"
            };
        }

        /// <summary>The metadata offset that the file's 24-byte footer holds.</summary>
        private static long MetadataOffset(string path)
        {
            using (var br = new BinaryReader(File.OpenRead(path)))
            {
                // The footer is the last 24 bytes of the file: an 8-byte metadata offset followed
                // by a 16-byte GUID.
                br.BaseStream.Seek(-24, SeekOrigin.End);
                long offset = br.ReadInt64();
                // A file whose last 16 bytes are not this exact GUID fails here, so the returned
                // offset always comes from a recognised footer.
                Assert.Equal(new Guid("19D3192C-FEB5-4860-98C2-53CB479006CA"), new Guid(br.ReadBytes(16)));
                return offset;
            }
        }

        [Fact]
        public void GetSeismicApiAccess_In64BitProcess_CreatesAndChecksFilesThroughTheService()
        {
            // The factory's choice of the proxy depends on the process bitness, so the test only
            // runs as a 64-bit process.
            Assert.True(Environment.Is64BitProcess);
            IGGXSeismicApiAccess api = CALLERELSeismicApiFactory.GetSeismicApiAccess();
            Assert.IsType<CALLERELSeismicApiProxy>(api);

            string path = Path.Combine(m_dir, "new.3dv");
            // 5 x 7 x 20 in 4 x 4 x 8 tiles gives 2 x 2 x 3 = 12 tiles of 128 samples; at 2 bytes
            // per short that is 256 bytes a tile, or 3072 bytes in all.
            Assert.True(api.Create3DSeismicFile(path, Geom(), Header(SeismicEnums.SampleFormatType.Short), Brick(4, 8), HeaderEx(19)));
            // info 3000 + 12 tiles of 4*4*8 shorts (3072) + 35 live bits in 2 uints (8) + 35 float maxima (140)
            Assert.Equal(6220L, MetadataOffset(path));

            var vol = new CALLERELSeismic3DFile64();
            vol.OpenVolume(path);
            try
            {
                // Every value Geom set must come back unchanged from the file's metadata. Doubles
                // are compared exactly, so no rounding may happen on the way through.
                GridGeometry g = vol.VolumeGeom.GridGeom;
                Assert.Equal(new object[] { NumI, NumJ, IStart, JStart, 5000.0, 7000.0, 12.5, 25.0, 30.0, 50.0, NumK, 200.0, 4.0 },
                    new object[] { g.NumI, g.NumJ, g.IStart, g.JStart, g.X, g.Y, g.XInterval, g.YInterval, g.Angle, g.Datum,
                        vol.VolumeGeom.NumK, vol.VolumeGeom.GeoZStart, vol.VolumeGeom.ZInterval });
                string s1 = null, s2 = null, s3 = null;
                // The three coordinate-system strings come back through ref parameters in the
                // order they were passed to CTCoordSysStrings.
                g.CoordSys.CTransJrInitStrings(ref s1, ref s2, ref s3);
                Assert.Equal(new[] { "proj", "geog", "xform" }, new[] { s1, s2, s3 });
                SeismicHeader h = vol.CommonHeader;
                Assert.Equal(new object[] { 9.5, "vol A", "migrated", SeismicEnums.SampleFormatType.Short, "3.0" },
                    new object[] { h.m_datasetMaxValue, h.m_datasetName, h.m_procDescription, h.m_sampleFormat, h.m_version });
                CALLERELSeismic3DBrickInfo b = vol.CALLEREL3DBrickInfo;
                Assert.Equal(new[] { 4, 8, 3 }, new[] { b.m_brickDims.m_xyTileSize, b.m_brickDims.m_zTileSize, b.m_svStartSample });
                CALLERELSeismicHeaderEx hx = vol.CALLERELHeader;
                Assert.Equal(new object[] { 19, "cust", 42, "loc", "own" },
                    new object[] { hx.m_version, hx.m_customerName, hx.m_customerID, hx.m_locationName, hx.m_ownerName });
                // A new volume holds no live trace.
                Assert.False(vol.IsTraceLive(IStart + 2, JStart + 3));
                // A sample of a dead trace reads as NaN, not 0.
                Assert.True(float.IsNaN(vol.GetSample(IStart + 2, JStart + 3, 5)));
            }
            finally
            {
                // Close runs in finally so a failed assert does not leave the file open when
                // Dispose deletes the directory.
                vol.Close();
            }

            // The file already carries the 64-bit metadata; as a 2D line it does not.
            Assert.True(api.ConvertSeismic3D(path));
            Assert.False(api.ConvertSeismic2D(path));
        }

        /// <summary>
        /// The layout of a version before 19 (1000-byte info area) must hold the traces SeisFile
        /// writes, padded tiles included, without the header blocks running into the metadata.
        /// </summary>
        [Fact]
        public void Create3DSeismicFile_OldVersionLayoutTakesTracesAndKeepsMetadata()
        {
            const int version = 18;
            // The same counts as the version-19 file, with a 1000-byte info area in place of 3000:
            // 1000 + 3072 + 8 + 140 = 4220.
            const long offset = 1000 + 3072 + 8 + 140;
            string path = Path.Combine(m_dir, "v" + version + ".3dv");
            // The version-18 layout is built in-process by CALLERELSeismicApiAccess rather than
            // through the service proxy.
            Assert.True(new CALLERELSeismicApiAccess().Create3DSeismicFile(path, Geom(), Header(SeismicEnums.SampleFormatType.Short), Brick(4, 8), HeaderEx(version)));
            Assert.Equal(offset, MetadataOffset(path));

            // The far corner lies in the padded tiles; the origin trace is written last.
            var far = new float[NumK];
            var near = new float[NumK];
            for (int k = 0; k < NumK; k++)
            {
                // The far trace's samples cycle through -3..3, so its maximum absolute value is 3,
                // as checked below.
                far[k] = (k % 7) - 3;
                near[k] = 1.5f;
            }
            var vol = new CALLERELSeismic3DFile64();
            vol.OpenVolumeForWrite(path);
            // The far corner (105, 2007) sits at row 4 and column 6 of the volume. Those fall in
            // the second tile of each axis, which covers rows 4..7 and columns 4..7, so the 3
            // padded rows beyond the 5-trace grid share its tile. Clones are passed so far and
            // near stay intact for the later comparison.
            vol.SetTrace(IStart + NumI - 1, JStart + NumJ - 1, 0, NumK - 1, true, (float[])far.Clone());
            vol.SetTrace(IStart, JStart, 0, NumK - 1, true, (float[])near.Clone());
            vol.Close();
            // Writing traces, padded tile included, must not move the metadata: the footer still
            // points at 4220.
            Assert.Equal(offset, MetadataOffset(path));

            vol = new CALLERELSeismic3DFile64();
            vol.OpenVolume(path);
            try
            {
                Assert.Equal(version, vol.CALLERELHeader.m_version);
                // Both written traces are live after reopening; the other 33 were never written.
                Assert.True(vol.IsTraceLive(IStart + NumI - 1, JStart + NumJ - 1));
                Assert.True(vol.IsTraceLive(IStart, JStart));
                double max = 0;
                // The stored trace maximum of the far trace is 3, compared to 3 decimal places.
                vol.GetTraceMax(IStart + NumI - 1, JStart + NumJ - 1, ref max);
                Assert.Equal(3.0, max, 3);
                var read = new float[NumK];
                vol.GetTrace(IStart + NumI - 1, JStart + NumJ - 1, 0, NumK - 1, read, 0);
                for (int k = 0; k < NumK; k++)
                    Assert.Equal(far[k], read[k], 3);
            }
            finally
            {
                vol.Close();
            }
        }

        [Fact]
        public void GALayerProxy_AnswersOverTheWire()
        {
            // Starts the service program if it is not running.
            CALLERELSeismicApiFactory.GetSeismicApiAccess();
            // The proxy is disposed at the end of the block.
            using (var layer = new GALayerProxy())
            {
                Assert.True(layer.InitMapControl());
                layer.Example = 17;
                Assert.Equal(17, layer.Example);
                layer.SetLayers(new[] { "faults", "horizon A", "wells" });
                Assert.Equal(new[] { "faults", "horizon A", "wells" }, layer.GetLayers());
                layer.SelectLayers();
                layer.SetMapExtents(1000.0, 2000.0, 1500.0, 2400.0);

                // The four arguments are left, top, right and bottom, so the bitmap is 74 - 10 =
                // 64 wide and 68 - 20 = 48 high.
                using (Bitmap bmp = layer.DrawLayers(10, 20, 74, 68))
                {
                    Assert.Equal(new[] { 64, 48 }, new[] { bmp.Width, bmp.Height });
                    // (63, 47) is the bottom-right pixel, which must come back white.
                    Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(63, 47).ToArgb());
                }
                // The stream holds an encoded image that Bitmap decodes back to the requested 32 x
                // 16.
                using (MemoryStream png = layer.DrawLayersAsStream(0, 0, 32, 16))
                using (var bmp = new Bitmap(png))
                    Assert.Equal(new[] { 32, 16 }, new[] { bmp.Width, bmp.Height });

                // More than the default 64 KB message size.
                byte[] raw = layer.TestRawBytes(200000).ToArray();
                Assert.Equal(200000, raw.Length);
                // Byte n holds n mod 256, so the last byte, 199999, must be 199999 mod 256 = 63.
                Assert.Equal((byte)(199999 % 256), raw[199999]);
                // The same 200000 bytes go back the other way, and the service reports how many it
                // received.
                Assert.Equal(200000, layer.SendRawBytes(new MemoryStream(raw)));
            }
        }
    }
}
