using System;

namespace callerel.datatypes.factory
{
	/// <summary>
	/// Makes the seismic objects of one file format for an interpretation. Callers use the
	/// factory class itself, so nothing is called through this interface.
	/// </summary>
	public interface ISeismicFactory
	{
	}
}
