using System;
using System.IO;

namespace callerel.datatypes.exceptions
{
	/// <summary>
	/// Thrown when the traces or tiles of a 3D volume cannot be read from its file.
	/// </summary>
	[Serializable]
	public class TraceRead3DException : IOException
	{
		public TraceRead3DException()
			: base("Error reading 3D seismic traces")
		{
		}
	}
}
