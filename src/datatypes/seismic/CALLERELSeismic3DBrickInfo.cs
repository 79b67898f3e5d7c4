using System;
using System.Runtime.Serialization;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// Tile dimensions of a 3D volume file: traces per tile side (inline and crossline alike) and
	/// samples per tile.
	/// </summary>
	[DataContract]
	public struct BrickDims
	{
		/// <summary>traces per tile side</summary>
		[DataMember] public int m_xyTileSize;
		/// <summary>samples per tile</summary>
		[DataMember] public int m_zTileSize;
	}

	/// <summary>
	/// Affine mapping stored with a volume's bricks: x and y are each a multiplier and an offset.
	/// It is only stored and read back.
	/// </summary>
	[DataContract]
	public struct GridAffineInfo
	{
		[DataMember] public double m_xDirMult;
		[DataMember] public double m_xDirOffset;
		[DataMember] public double m_yDirMult;
		[DataMember] public double m_yDirOffset;
	}

	/// <summary>
	/// How a 3D volume file is bricked: tile sizes, the file sample of the volume's first sample,
	/// the optimization and the affine grid info.
	/// </summary>
	[DataContract]
	public class CALLERELSeismic3DBrickInfo
	{
		/// <summary>
		/// File sample index of the volume's sample 0; every file sample is the volume sample
		/// plus this value.
		/// </summary>
		[DataMember] public int m_svStartSample;
		[DataMember] public SeismicEnums.OptimizationType m_optimizationType;
		[DataMember] public BrickDims m_brickDims;
		[DataMember] public GridAffineInfo m_gridAffine;
	}
}
