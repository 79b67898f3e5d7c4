using System;
using System.IO;

namespace callerel.datatypes.exceptions
{
	/// <summary>
	/// Thrown when a compound (structured storage) file or one of its streams cannot be opened or
	/// read.
	/// </summary>
	[Serializable]
	public class StructuredStorageException : IOException
	{
		public StructuredStorageException(string message)
			: base(message)
		{
		}
	}
}
