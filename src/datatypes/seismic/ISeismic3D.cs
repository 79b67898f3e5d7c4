using System;

namespace callerel.datatypes.seismic
{
	/// <summary>
	/// Reading and writing a 3D seismic volume: a volume opened for write takes traces.
	/// </summary>
	public interface ISeismic3D : ISeismic3DRead
	{
		void OpenVolumeForWrite(string fileName);
		void SetTrace(int iline, int xline, int k1, int k2, bool isLive, float[] trace);
	}
}
