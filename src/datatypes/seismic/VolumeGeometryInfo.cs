using System;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// Volume description taken by the Create methods of the 3D file classes. Those methods do not
	/// create files (volumes are created through the seismic API with a VolumeGeometry), so it
	/// carries nothing yet.
	/// </summary>
	public class VolumeGeometryInfo
	{
	}
}
