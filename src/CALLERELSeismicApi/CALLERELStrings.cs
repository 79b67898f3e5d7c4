using System;
using System.IO;
using System.Reflection;

namespace callerel.cstring
{
	/// <summary>
	/// Paths of the product's installation.
	/// </summary>
	public static class CALLERELStrings
	{
		/// <summary>
		/// Environment variable that names the system folder when the programs are not installed
		/// beside the library.
		/// </summary>
		public const string kSystemPathVariable = "CALLEREL_SYSTEM_PATH";

		/// <summary>
		/// The folder that holds the product's system programs (the seismic service among them):
		/// the folder named by CALLEREL_SYSTEM_PATH when it is set, otherwise the folder this
		/// library was loaded from. The library's code base is used, not its location, so that a
		/// shadow-copied library still points at its own folder.
		/// </summary>
		public static string CALLERELSystemPath()
		{
			string path = Environment.GetEnvironmentVariable(kSystemPathVariable);
			if (!string.IsNullOrEmpty(path))
				return path;
			Assembly lib = typeof(CALLERELStrings).Assembly;
			string libFile = lib.Location;
			try
			{
				Uri codeBase = new Uri(lib.CodeBase);
				if (codeBase.IsFile)
					libFile = codeBase.LocalPath;
			}
			catch (UriFormatException)
			{
				// A code base that is no URI leaves the location.
			}
			return Path.GetDirectoryName(libFile);
		}
	}
}
