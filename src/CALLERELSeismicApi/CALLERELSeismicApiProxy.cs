/*
 * Typed WCF client proxies for two service contracts. Each class derives from ClientBase over its
 * contract and also implements that contract, so callers can use it as the interface while every
 * member forwards straight to Channel. The binding and endpoint address come from ServiceConfig
 * when the proxy is constructed.
 */
using System.ServiceModel;


using System.IO;

using callerel.datatypes.geometry;
using System.Drawing;

using callerel.datatypes.seismicApi;

using callerel.datatypes.seismic;
using callerel.datatypes.seismic3D;


namespace callerel.CALLERELSeismicApi
{
    /// <summary>
    /// Talks to the seismic conversion service at ServiceConfig._address over the binding from
    /// GetBinding. Each call waits for the service's reply and returns its bool result unchanged.
    /// </summary>
    public class CALLERELSeismicApiProxy : ClientBase<IGGXSeismicApiAccess>, IGGXSeismicApiAccess
    {

        public CALLERELSeismicApiProxy()
            : base(ServiceConfig.GetBinding(),
                   new EndpointAddress(ServiceConfig._address))
        { }
        public bool ConvertSeismic3D(string fileName)
        {
            return Channel.ConvertSeismic3D(fileName);
        }
        public bool ConvertSeismic2D(string fileName)
        {
            return Channel.ConvertSeismic2D(fileName);
        }
        public bool Create3DSeismicFile(string fileName, VolumeGeometry geom, SeismicHeader header, CALLERELSeismic3DBrickInfo brickInfo, CALLERELSeismicHeaderEx headerEx)
        {
            return Channel.Create3DSeismicFile(fileName, geom, header, brickInfo, headerEx);
        }
    }

    /// <summary>
    /// Talks to the layer service at ServiceConfig._addressGALayer. It uses the binding from
    /// GetBindingForMaxMsgSize, which carries the bitmap and stream results.
    /// </summary>
    public class GALayerProxy : ClientBase<IGALayer>, IGALayer
    {

		public GALayerProxy()
			: base(ServiceConfig.GetBindingForMaxMsgSize(),
				   new EndpointAddress(ServiceConfig._addressGALayer))
        {
		}

        public void SetMapExtents(double west, double south, double east, double north) 
        {
            Channel.SetMapExtents(west, south, east, north);
        }        

        public MemoryStream TestRawBytes(int numBytes)
        {
            return Channel.TestRawBytes(numBytes);
        }

        public int SendRawBytes(MemoryStream ms)
        {
            return Channel.SendRawBytes(ms);
        }

        /// <summary>
        /// Each get or set is a separate service call. The value is kept on the service side, not
        /// in this proxy.
        /// </summary>
        public int Example
        {
            set { Channel.Example = value; }
            get { return Channel.Example; }
        }
        public bool InitMapControl()
        {
            return Channel.InitMapControl();
        }

        public void SetLayers(string[] layerNames)
        {
            Channel.SetLayers(layerNames);
        }

        public string[] GetLayers()
        {
            return Channel.GetLayers();
        }
        public void SelectLayers()
        {
            Channel.SelectLayers();
        }

        public Bitmap DrawLayers(int left, int top, int right, int bottom)
        {
            return Channel.DrawLayers(left, top, right, bottom);
        }

        public MemoryStream DrawLayersAsStream(int left, int top, int right, int bottom)
        {
            return Channel.DrawLayersAsStream(left, top, right, bottom);
        }

    }
}
