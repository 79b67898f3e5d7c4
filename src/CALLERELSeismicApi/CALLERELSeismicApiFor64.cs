using System;
using System.ServiceModel;

using System.IO;
using callerel.datatypes.seismicApi;
using callerel.cstring;

using System.Diagnostics;

namespace callerel.CALLERELSeismicApi
{
	/// <summary>
	/// This is the client object for the service. Like all WCF services, all clients must have access to the service interface 
	/// in order to use it. 
	/// 
	/// This class implements a proxy client object so we can wrap the class in a 'using' statement.
	/// This implements the IDisposable interface 
	/// </summary>
	public class CALLERELSeismicApiFor64 : IDisposable
	{
		#region private data

		private CALLERELSeismicApiProxy m_proxy;

		#endregion

		/// <summary>
		/// This is the only way to get at the service proxy.
		/// By returning it as a return value, it cannot be modified by the client.
		/// </summary>
		public CALLERELSeismicApiProxy SeismicApiProxy
		{ 
			get {return m_proxy;} 
		}

		private static Object m_lock = new Object();

		/// <summary>
		/// The first use of the type starts the service if it is absent.
		/// </summary>
		static CALLERELSeismicApiFor64()
		{
            LoadServiceIfNeeded();
		}

		private static void LoadServiceIfNeeded()
		{

			Process serviceProcess = null;
			// The check and the start are made under one lock, so two threads cannot both find
			// the service absent and start it twice.
			lock (m_lock)
			{
				// Is the service running on this machine?
				Process[] serviceProcesses = Process.GetProcessesByName(callerel.datatypes.seismicApi.ServiceConfig._serviceExeName);
				// The service is detected only by process name.
				if (serviceProcesses == null || serviceProcesses.Length == 0)
				{
					serviceProcess = new Process();
					string servicename = callerel.datatypes.seismicApi.ServiceConfig._serviceExeName + ".exe";
					string systemDir = CALLERELStrings.CALLERELSystemPath();
					string servicePath = Path.Combine(systemDir, servicename);
					serviceProcess.StartInfo.FileName = servicePath;
					serviceProcess.StartInfo.UseShellExecute = false;  // Required to allow the window to not display
					serviceProcess.StartInfo.CreateNoWindow = true;    // Just to be sure...

					serviceProcess.Start();
					// A fixed 3 s wait gives the service time to open its endpoint before a proxy
					// calls it.
					System.Threading.Thread.Sleep(3000);
					// Releases the handle only; the service keeps running.
					serviceProcess.Dispose();
				}
				else
				{
					foreach (Process p in serviceProcesses)
						p.Dispose();
				}
			}



		}


	

		private static void proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
		{
		}


		#region constructors

		public CALLERELSeismicApiFor64()
		{
            // Checked again per instance, since the service may have exited after the type was
            // loaded.
            LoadServiceIfNeeded();
			m_proxy = new CALLERELSeismicApiProxy();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Implements the IDisposable interface.
		/// Closes the connection if it is not closed.
		/// </summary>
		public void Dispose()
		{
			if (m_proxy != null && m_proxy.State != CommunicationState.Closed)
			{
				// A faulted WCF channel throws on Close, so it is aborted instead.
				if (m_proxy.State == CommunicationState.Faulted)
					m_proxy.Abort();
				else
					m_proxy.Close();
			}
		}
		#endregion
	}
}
