using System.Drawing;
using System.IO;
using System.ServiceModel;

namespace callerel.datatypes.seismicApi
{
	/// <summary>
	/// The map-layer (GA layer) service's contract: a map control that is given layers and map
	/// extents and draws them into bitmaps. Bitmaps and raw byte streams can be large, so its
	/// clients use ServiceConfig.GetBindingForMaxMsgSize().
	/// </summary>
	[ServiceContract]
	public interface IGALayer
	{
		/// <summary>
		/// Sets the area of the map to draw, in map coordinates.
		/// </summary>
		[OperationContract]
		void SetMapExtents(double west, double south, double east, double north);

		/// <summary>
		/// Returns a stream of numBytes bytes, to measure what the wire carries.
		/// </summary>
		[OperationContract]
		MemoryStream TestRawBytes(int numBytes);

		/// <summary>
		/// Sends a stream to the service; returns the number of bytes it received.
		/// </summary>
		[OperationContract]
		int SendRawBytes(MemoryStream ms);

		/// <summary>
		/// A value kept by the service. An operation cannot be a property, so get and set are
		/// separate operations.
		/// </summary>
		int Example
		{
			[OperationContract]
			get;
			[OperationContract]
			set;
		}

		/// <summary>
		/// Creates the map control; the other map calls need it. true when it is ready.
		/// </summary>
		[OperationContract]
		bool InitMapControl();

		/// <summary>
		/// Replaces the map's layers by the named ones.
		/// </summary>
		[OperationContract]
		void SetLayers(string[] layerNames);

		/// <summary>
		/// The names of the map's layers, in the order they were set.
		/// </summary>
		[OperationContract]
		string[] GetLayers();

		/// <summary>
		/// Selects the map's layers for drawing.
		/// </summary>
		[OperationContract]
		void SelectLayers();

		/// <summary>
		/// Draws the selected layers into a bitmap of (right - left) by (bottom - top) pixels.
		/// </summary>
		[OperationContract]
		Bitmap DrawLayers(int left, int top, int right, int bottom);

		/// <summary>
		/// As DrawLayers, with the bitmap returned as a PNG stream.
		/// </summary>
		[OperationContract]
		MemoryStream DrawLayersAsStream(int left, int top, int right, int bottom);
	}
}
