/*
 * Builds a small volume from end to end with a fixed order of steps. The interpretation gets its
 * folder first and only then goes to the factory. The factory creates the volume from the grid,
 * sample axis, header and brick settings. Every trace is written, and the volume is closed before
 * a reader from the same factory opens the path. The reader fills a caller-allocated array with
 * one slice, which is printed row by row.
 */
using System;
using System.IO;

using callerel.datatypes.coordsys;
using callerel.datatypes.factory;
using callerel.datatypes.geometry;
using callerel.datatypes.interpretation;
using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;

namespace callerel.example
{
    /// <summary>
    /// Creates a 6 x 5 trace volume of 10 float samples through the factory (the seismic service
    /// creates the file), writes every trace, then reopens the volume and prints time slice 3.
    /// </summary>
    public static class Example
    {
        public static void Main()
        {
            string folder = Path.Combine(Path.GetTempPath(), "callerel_example");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "example.cube");

            SVNSeismicInterpretation interp = new SVNSeismicInterpretation();
            SVNInterpInfo info = new SVNInterpInfo();
            // InterpName is set to the folder that holds the cube before the interpretation is
            // handed to the factory.
            info.InterpName = folder;
            interp.InterpInfo = info;
            CALLERELSeismicFactory factory = new CALLERELSeismicFactory(interp);

            // 6 inlines from 100 and 5 crosslines from 200, origin (1000, 2000), 25 m spacing and
            // no rotation; the loops below cover exactly these numbers.
            GridGeometry grid = new GridGeometry(6, 5, 100, 200, 1000.0, 2000.0, 25.0, 25.0, 0.0, 0.0,
                new CTCoordSysStrings("", "", ""), new StockLengthUnit(StockLengthUnit.StockLenUnits.Meters));
            // 10 samples starting at 0 with a 4 ms interval.
            VolumeGeometry geom = new VolumeGeometry(grid, 10, 0.0, 4.0,
                new SeismicZUnit(SeismicZUnit.ZUnit.TIME, null, new SeismicTimeUnit(SeismicTimeUnit.TimeUnit.milliseconds)));
            SeismicHeader header = new SeismicHeader();
            header.m_sampleFormat = SeismicEnums.SampleFormatType.Float;
            header.m_datasetName = "example";
            CALLERELSeismic3DBrickInfo brick = new CALLERELSeismic3DBrickInfo();
            brick.m_brickDims.m_xyTileSize = 4;
            brick.m_brickDims.m_zTileSize = 8;

            ISeismic3D volume = factory.CreateVolume(new CALLERELVolumeCreateInfo(path, geom, header, brick, new CALLERELSeismicHeaderEx()));
            float[] trace = new float[10];
            for (int i = 100; i < 106; i++)
            {
                for (int j = 200; j < 205; j++)
                {
                    for (int k = 0; k < 10; k++)
                        trace[k] = (i - 100) * 10 + (j - 200) + k * 0.1f;
                    // Samples 0 through 9 cover the whole trace.
                    volume.SetTrace(i, j, 0, 9, true, trace);
                }
            }
            // Writing must end here, before the same path is opened for reading.
            volume.Close();

            ISeismic3DRead reader = factory.GetVolumeReader();
            reader.OpenVolume(path);
            // The array has one row per inline and one column per crossline, 6 x 5 to match the
            // grid.
            float[][] slice = new float[6][];
            for (int i = 0; i < 6; i++)
                slice[i] = new float[5];
            reader.GetSlice(3, slice);
            reader.Close();

            Console.WriteLine("Time slice 3 of " + path + " (inlines 100-105 down, crosslines 200-204 across):");
            foreach (float[] row in slice)
                Console.WriteLine(string.Join(" ", Array.ConvertAll(row, v => v.ToString("F1").PadLeft(6))));
        }
    }
}
