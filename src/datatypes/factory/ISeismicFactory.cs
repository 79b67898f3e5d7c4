using System;
using callerel.datatypes.surveys;
using callerel.datatypes.horizons;
using callerel.datatypes.seismic;

namespace callerel.datatypes.factory
{
	/// <summary>
	/// Makes the seismic objects of one file format for an interpretation: volume readers and
	/// writers, new volumes, the string that opens a survey version, and the horizon picks manager.
	/// </summary>
	public interface ISeismicFactory
	{
		/// <summary>an unopened volume reader</summary>
		ISeismic3DRead GetVolumeReader();
		/// <summary>an unopened volume reader-writer</summary>
		ISeismic3D GetVolumeReadWriter();
		/// <summary>creates the volume file and returns it opened for write</summary>
		ISeismic3D CreateVolume(VolumeCreateInfoBase info);
		/// <summary>the string to pass to OpenVolume for a version of a survey</summary>
		string BuildOpenVolumeStr(ISeismicSurvey3D iSurv3D, VersionRecord vRec);
		IHorizonPicksMgr GetHorizonPicksMgr();
	}
}
