namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Tile-aware and block reading of a 3D seismic volume: the tile layout, surface slices,
	/// whole sub-volumes and blocks of traces.
	/// </summary>
	public interface ISeismic3DReadAdv
	{
		/// <summary>
		/// Fills the traces of a block hatched by a trace block enumerator.
		/// </summary>
		void GetTraceBlock(TraceBlockBase block);
	}
}
