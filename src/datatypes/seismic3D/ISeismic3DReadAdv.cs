namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Block reading of a 3D seismic volume: a trace block enumerator fills its blocks through it.
	/// </summary>
	public interface ISeismic3DReadAdv
	{
		/// <summary>
		/// Fills the traces of a block hatched by a trace block enumerator.
		/// </summary>
		void GetTraceBlock(TraceBlockBase block);
	}
}
