using System;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// Enumerations shared by the seismic file formats, with the sample size helper. The numeric
	/// values are stored in the 64-bit metadata block, so they must not change.
	/// </summary>
	public static class SeismicEnums
	{
		/// <summary>
		/// How the samples of a volume are stored. Three families of names are in use for the same
		/// formats: Byte/Short/Float, kFormatUnscaled/kFormatInt/kFormatFloat and the sf* names of
		/// the wavelet files; they are aliases of one another.
		/// </summary>
		public enum SampleFormatType
		{
			kFormatCompressed = 0,
			kFormatUnscaled = 1,
			kFormatInt = 2,
			kFormatFloat = 4,

			Byte = kFormatUnscaled,
			Short = kFormatInt,
			Float = kFormatFloat,

			sfSVByteFormat = kFormatUnscaled,
			sfFloat32Format = kFormatFloat
		}

		/// <summary>
		/// Kind of data held by a volume; only stored and read back. The default value is named,
		/// because a data contract sends enum values by name.
		/// </summary>
		public enum SeisDataType
		{
			sdtUnspecified = 0
		}

		/// <summary>
		/// The access pattern a volume's tiling was chosen for.
		/// </summary>
		public enum OptimizationType
		{
			otTimeSlices = 0
		}

		/// <summary>
		/// Bytes per stored sample: 1 for byte, 2 for short and 4 for float samples. Compressed
		/// samples have no fixed size, so asking for it throws.
		/// </summary>
		public static int NumBytes(SampleFormatType format)
		{
			switch (format)
			{
				case SampleFormatType.kFormatUnscaled:
					return 1;
				case SampleFormatType.kFormatInt:
					return 2;
				case SampleFormatType.kFormatFloat:
					return 4;
				default:
					throw new ArgumentOutOfRangeException("format", format, "The sample format has no fixed sample size");
			}
		}
	}
}
