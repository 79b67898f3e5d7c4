// STAND-IN: not the product's seismic service program. It is a small program written for this
// project from the library's callers: it hosts the library's own CALLERELSeismicApiAccess and a
// plain GA layer stand-in (GALayerStandIn.cs) over WCF, the way CALLERELSeismicApiFor64 and
// GALayerProxy expect to find them (name and endpoints from ServiceConfig, localhost, NetTcpBinding).
using System;
using System.Collections.ObjectModel;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

using callerel.CALLERELSeismicApi;
using callerel.datatypes.seismicApi;

namespace callerel.SeismicService
{
	/// <summary>
	/// The service program. It serves until no request has come for a while, then exits by itself.
	/// Clients find it only by process name, which Mono does not show, so they may start a second
	/// copy while one is serving: that copy finds the ports taken, makes one call to the running
	/// copy (which keeps it serving for the client that started it) and exits quietly.
	/// </summary>
	public static class SeismicServiceProgram
	{
		/// <summary>
		/// Seconds without a request before the service exits.
		/// </summary>
		private const int kIdleSeconds = 60;
		/// <summary>
		/// Attempts to open the endpoints while a running copy may be closing its own.
		/// </summary>
		private const int kOpenAttempts = 5;
		/// <summary>
		/// Clients keep their sessions open for as long as their process runs (the library never
		/// closes the proxies it hands out), so far more than WCF's default of 10 are let in. Under
		/// Mono each open session also holds a pool thread, so as many are started up front.
		/// </summary>
		private const int kMaxSessions = 200;

		public static int Main()
		{
			int workers, ports;
			ThreadPool.GetMinThreads(out workers, out ports);
			ThreadPool.SetMinThreads(Math.Max(workers, kMaxSessions), Math.Max(ports, kMaxSessions));
			ActivityMonitor activity = new ActivityMonitor();
			for (int attempt = 0; attempt < kOpenAttempts; attempt++)
			{
				ServiceHost apiHost = null, layerHost = null;
				try
				{
					apiHost = CreateHost(typeof(CALLERELSeismicApiAccess), typeof(IGGXSeismicApiAccess),
						ServiceConfig.GetBinding(), ServiceConfig._address, activity);
					layerHost = CreateHost(typeof(GALayerStandIn), typeof(IGALayer),
						ServiceConfig.GetBindingForMaxMsgSize(), ServiceConfig._addressGALayer, activity);
					apiHost.Open();
					layerHost.Open();
				}
				catch (Exception e) when (e is CommunicationException || e is SocketException)
				{
					// A port in use: AddressAlreadyInUseException, or under Mono the socket's own.
					CloseHost(apiHost);
					CloseHost(layerHost);
					// Another copy is serving: keep it awake for our client and leave it the work.
					if (PingRunningService())
						return 0;
					Console.Error.WriteLine("{0}: {1}", ServiceConfig._serviceExeName, e.Message);
					Thread.Sleep(500);
					continue;
				}
				activity.WaitUntilIdle(TimeSpan.FromSeconds(kIdleSeconds));
				CloseHost(layerHost);
				CloseHost(apiHost);
				return 0;
			}
			return 1;
		}

		private static ServiceHost CreateHost(Type serviceType, Type contract, Binding binding, string address, ActivityMonitor activity)
		{
			ServiceHost host = new ServiceHost(serviceType);
			host.AddServiceEndpoint(contract, binding, address);
			host.Description.Behaviors.Add(activity);
			ServiceThrottlingBehavior throttle = new ServiceThrottlingBehavior();
			throttle.MaxConcurrentSessions = kMaxSessions;
			throttle.MaxConcurrentInstances = kMaxSessions;
			throttle.MaxConcurrentCalls = kMaxSessions;
			host.Description.Behaviors.Add(throttle);
			return host;
		}

		private static void CloseHost(ServiceHost host)
		{
			if (host == null)
				return;
			if (host.State == CommunicationState.Opened)
				host.Close();
			else
				host.Abort();
		}

		/// <summary>
		/// One cheap call to the copy that holds the endpoints; true when it answered.
		/// </summary>
		private static bool PingRunningService()
		{
			ChannelFactory<IGALayer> factory = new ChannelFactory<IGALayer>(ServiceConfig.GetBindingForMaxMsgSize(),
				new EndpointAddress(ServiceConfig._addressGALayer));
			try
			{
				IGALayer layer = factory.CreateChannel();
				int example = layer.Example;
				((IClientChannel)layer).Close();
				factory.Close();
				return true;
			}
			catch (Exception)
			{
				factory.Abort();
				return false;
			}
		}
	}

	/// <summary>
	/// Notes the time of the last request or reply of every endpoint it is added to. Closing the
	/// hosts afterwards lets a request still being served finish.
	/// </summary>
	internal class ActivityMonitor : IServiceBehavior, IDispatchMessageInspector
	{
		private readonly object m_lock = new object();
		private DateTime m_lastActivity = DateTime.UtcNow;

		/// <summary>
		/// Returns once no request has come and no reply has gone for idleTime.
		/// </summary>
		public void WaitUntilIdle(TimeSpan idleTime)
		{
			while (true)
			{
				TimeSpan wait;
				lock (m_lock)
				{
					wait = m_lastActivity + idleTime - DateTime.UtcNow;
				}
				if (wait <= TimeSpan.Zero)
					return;
				Thread.Sleep(wait < TimeSpan.FromSeconds(1) ? wait : TimeSpan.FromSeconds(1));
			}
		}

		public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
		{
			Touch();
			return null;
		}

		public void BeforeSendReply(ref Message reply, object correlationState)
		{
			Touch();
		}

		private void Touch()
		{
			lock (m_lock)
			{
				m_lastActivity = DateTime.UtcNow;
			}
		}

		public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
			foreach (ChannelDispatcherBase channelDispatcher in serviceHostBase.ChannelDispatchers)
			{
				ChannelDispatcher dispatcher = channelDispatcher as ChannelDispatcher;
				if (dispatcher == null)
					continue;
				foreach (EndpointDispatcher endpoint in dispatcher.Endpoints)
					endpoint.DispatchRuntime.MessageInspectors.Add(this);
			}
		}

		public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
			Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
		{
		}

		public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
		{
		}
	}
}
