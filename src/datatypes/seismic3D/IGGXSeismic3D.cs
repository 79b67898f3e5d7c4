using System;
using callerel.datatypes.geometry;
using callerel.datatypes.seismic;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// An open 3D volume file as seen by the helpers that index into it (surface slicing, trace
	/// blocks): its geometry and brick layout.
	/// </summary>
	public interface IGGXSeismic3D
	{
		VolumeGeometry VolumeGeom { get; }
		CALLERELSeismic3DBrickInfo CALLEREL3DBrickInfo { get; }
	}
}
