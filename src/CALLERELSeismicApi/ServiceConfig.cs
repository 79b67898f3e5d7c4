using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace callerel.datatypes.seismicApi
{
	/// <summary>
	/// Settings shared by the clients and the seismic service program: its name, its endpoints
	/// and the bindings both sides must build alike. The service listens on this machine only.
	/// </summary>
	public static class ServiceConfig
	{
		/// <summary>
		/// Name of the service program, without ".exe"; it is started from
		/// CALLERELStrings.CALLERELSystemPath().
		/// </summary>
		public static string _serviceExeName = "CALLERELSeismicService";

		/// <summary>
		/// Endpoint of IGGXSeismicApiAccess.
		/// </summary>
		public static string _address = "net.tcp://localhost:48761/CALLERELSeismicApi";

		/// <summary>
		/// Endpoint of IGALayer; a port of its own, since each host listens on its own port.
		/// </summary>
		public static string _addressGALayer = "net.tcp://localhost:48762/GALayer";

		/// <summary>
		/// Binding of IGGXSeismicApiAccess: TCP without message security (local calls only).
		/// </summary>
		public static Binding GetBinding()
		{
			return new NetTcpBinding(SecurityMode.None);
		}

		/// <summary>
		/// As GetBinding, with the message, buffer and reader limits raised to their maximum, for
		/// the bitmaps and byte streams of IGALayer.
		/// </summary>
		public static Binding GetBindingForMaxMsgSize()
		{
			NetTcpBinding binding = (NetTcpBinding)GetBinding();
			binding.MaxReceivedMessageSize = int.MaxValue;
			binding.MaxBufferSize = int.MaxValue;
			binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
			return binding;
		}
	}
}
