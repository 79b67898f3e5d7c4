using System;
using System.IO;

namespace callerel.datatypes.exceptions
{
	/// <summary>
	/// Thrown when a seismic file does not carry the 64-bit metadata footer, i.e. it has not yet
	/// been converted to run native 64-bit. Openers catch it, ask the seismic API to convert the
	/// file and try again.
	/// </summary>
	[Serializable]
	public class Meta64ConversionException : IOException
	{
		public Meta64ConversionException(string message)
			: base(message)
		{
		}
	}
}
