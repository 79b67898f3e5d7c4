using System;

namespace callerel.datatypes.exceptions
{
	/// <summary>
	/// Thrown when a seismic file object is asked for data before a volume, line or gather file
	/// has been opened on it.
	/// </summary>
	[Serializable]
	public class SeismicFileNotOpenedException : InvalidOperationException
	{
		public SeismicFileNotOpenedException()
			: base("The seismic file has not been opened")
		{
		}
	}
}
