using System;
using System.Collections.Generic;
using callerel.datatypes.geometry;
using callerel.datatypes.surface;

namespace callerel.datatypes.seismic3D
{
	/// <summary>
	/// Tile-aware and block reading of a 3D seismic volume: the tile layout, surface slices,
	/// whole sub-volumes and blocks of traces.
	/// </summary>
	public interface ISeismic3DReadAdv
	{
		IndexRange GetTileRange(int inlineTileIndex, int crosslineTileIndex);
		IndexRect GetTileRect(int inlineTileIndex, int crosslineTileIndex);
		void GetTileIndices(int iline, int xline, out int iTileDex, out int xTileDex);

		void GetSurfaceSlice(IndexRange range, float[][] inSurface, float shift, float[][] slice);
		void GetVolume(IndexRange range, float[][][] vol);

		IEnumerator<TraceBlockBase> GetTraceBlockEnumerator(IndexRange range, TraceBlockControl blockInfo, BitKernel overlapWindow);
		/// <summary>
		/// Fills the traces of a block hatched by a trace block enumerator.
		/// </summary>
		void GetTraceBlock(TraceBlockBase block);
	}
}
