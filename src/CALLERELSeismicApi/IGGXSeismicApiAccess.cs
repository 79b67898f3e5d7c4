using System.ServiceModel;

using callerel.datatypes.geometry;
using callerel.datatypes.seismic;

namespace callerel.datatypes.seismicApi
{
	/// <summary>
	/// The seismic API service's contract: creating a new 3D volume file and making legacy 3D and
	/// 2D files readable natively in 64-bit. The 64-bit process reaches it through
	/// CALLERELSeismicApiProxy, a 32-bit process calls CALLERELSeismicApiAccess in place.
	/// Everything that crosses here must be a data contract (or serializable).
	/// </summary>
	[ServiceContract]
	public interface IGGXSeismicApiAccess
	{
		/// <summary>
		/// Gives a 3D file the 64-bit metadata footer that SeisFile reads; true when the file can
		/// then be opened natively, and the caller opens it again.
		/// </summary>
		[OperationContract]
		bool ConvertSeismic3D(string fileName);

		/// <summary>
		/// The same for a 2D line (SeisFile2D layout).
		/// </summary>
		[OperationContract]
		bool ConvertSeismic2D(string fileName);

		/// <summary>
		/// Lays out a new, empty 3D volume file (info area, data area, live-flag and trace-max
		/// blocks, 64-bit metadata) so that it can be opened for write.
		/// </summary>
		[OperationContract]
		bool Create3DSeismicFile(string fileName, VolumeGeometry geom, SeismicHeader header, CALLERELSeismic3DBrickInfo brickInfo, CALLERELSeismicHeaderEx headerEx);
	}
}
