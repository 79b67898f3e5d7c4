using System;
using System.IO;

namespace callerel.cstring
{
	/// <summary>
	/// Paths of the product's installation.
	/// </summary>
	public static class CALLERELStrings
	{
		/// <summary>
		/// The folder that holds the product's system programs (the seismic service among them):
		/// the folder this library was loaded from. The library's code base is used, not its
		/// location, so that a shadow-copied library still points at its own folder.
		/// </summary>
		public static string CALLERELSystemPath()
		{
			return Path.GetDirectoryName(new Uri(typeof(CALLERELStrings).Assembly.CodeBase).LocalPath);
		}
	}
}
