// STAND-IN: not the product's GA layer (map) service. A plain stand-in written for this project:
// it keeps what the map calls set (extents, layers, the selection, Example), draws blank bitmaps of
// the asked size, and sends and counts raw bytes. No map renderer is rebuilt here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.ServiceModel;

using callerel.datatypes.seismicApi;

namespace callerel.SeismicService
{
	/// <summary>
	/// One map control per client session.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
	public class GALayerStandIn : IGALayer
	{
		private bool m_mapControlReady;
		private double m_west, m_south, m_east, m_north;
		private bool m_extentsSet;
		private List<string> m_layers = new List<string>();
		private List<string> m_selectedLayers = new List<string>();
		private int m_example;

		public int Example
		{
			get { return m_example; }
			set { m_example = value; }
		}

		/// <summary>
		/// Creates the map control: no layers, no selection, no extents yet.
		/// </summary>
		public bool InitMapControl()
		{
			m_layers.Clear();
			m_selectedLayers.Clear();
			m_extentsSet = false;
			m_mapControlReady = true;
			return m_mapControlReady;
		}

		public void SetMapExtents(double west, double south, double east, double north)
		{
			CheckMapControl();
			m_west = west;
			m_south = south;
			m_east = east;
			m_north = north;
			m_extentsSet = true;
		}

		/// <summary>
		/// Replaces the layers; the previous selection no longer applies.
		/// </summary>
		public void SetLayers(string[] layerNames)
		{
			CheckMapControl();
			m_layers = new List<string>(layerNames);
			m_selectedLayers.Clear();
		}

		public string[] GetLayers()
		{
			CheckMapControl();
			return m_layers.ToArray();
		}

		/// <summary>
		/// Every layer that is set is drawn.
		/// </summary>
		public void SelectLayers()
		{
			CheckMapControl();
			m_selectedLayers = new List<string>(m_layers);
		}

		/// <summary>
		/// A white bitmap of (right - left) by (bottom - top) pixels: nothing is rendered.
		/// </summary>
		public Bitmap DrawLayers(int left, int top, int right, int bottom)
		{
			CheckMapControl();
			if (!m_extentsSet)
				throw new InvalidOperationException("The map extents are not set");
			int width = right - left;
			int height = bottom - top;
			if (width <= 0 || height <= 0)
				throw new ArgumentException(string.Format("Empty drawing rectangle {0},{1} - {2},{3}", left, top, right, bottom));
			Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.White);
			}
			return bitmap;
		}

		/// <summary>
		/// DrawLayers' bitmap as PNG, positioned at its start.
		/// </summary>
		public MemoryStream DrawLayersAsStream(int left, int top, int right, int bottom)
		{
			MemoryStream ms = new MemoryStream();
			using (Bitmap bitmap = DrawLayers(left, top, right, bottom))
			{
				bitmap.Save(ms, ImageFormat.Png);
			}
			ms.Position = 0;
			return ms;
		}

		/// <summary>
		/// numBytes bytes counting up from 0 (modulo 256).
		/// </summary>
		public MemoryStream TestRawBytes(int numBytes)
		{
			byte[] bytes = new byte[numBytes];
			for (int i = 0; i < numBytes; i++)
				bytes[i] = (byte)i;
			return new MemoryStream(bytes);
		}

		/// <summary>
		/// The number of bytes the stream holds.
		/// </summary>
		public int SendRawBytes(MemoryStream ms)
		{
			return (int)ms.Length;
		}

		private void CheckMapControl()
		{
			if (!m_mapControlReady)
				throw new InvalidOperationException("InitMapControl has not been called");
		}
	}
}
