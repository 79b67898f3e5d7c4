using System;
using callerel.datatypes.geometry;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// What a seismic factory needs to create a volume: where, with which geometry and header.
	/// Each file format derives its own description with the extra parts it needs.
	/// </summary>
	public abstract class VolumeCreateInfoBase
	{
		private readonly string m_volumePath;
		private readonly VolumeGeometry m_volGeom;
		private readonly SeismicHeader m_header;

		protected VolumeCreateInfoBase(string volumePath, VolumeGeometry volGeom, SeismicHeader header)
		{
			m_volumePath = volumePath;
			m_volGeom = volGeom;
			m_header = header;
		}

		/// <summary>path of the volume file to create</summary>
		public string VolumePath
		{
			get { return m_volumePath; }
		}

		public VolumeGeometry VolumeGeom
		{
			get { return m_volGeom; }
		}

		public SeismicHeader Header
		{
			get { return m_header; }
		}
	}
}
