using System;
using System.Net;

using DalnoVik.Text;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;

namespace DalnoVik.Net.Ifp
{
	/// <summary>
	/// This class describes the Ifp server, that acts as a server and caching server
	/// When a package is received, the receiving method first determines if this
	/// server is the final destination or not.
	/// 
	/// If bound for this server, the package is given to the
	/// Application layer management, for packaging of arrived content, otherwise
	/// the package is submitted to the routing layer for routing through the 
	/// replication network.
	/// </summary>
	public class Server
	{
		// The scpName used to publish the service in the Connection Points of AD
		private const string scpName = "Ifp";

		// Service is the scpName of the Service, used to identify the Service Type (scpType)
		private const string scpService = "Server";

		// In case we publish more services, their version allows us to differentiate them
		private const string scpVersion = "3.0";

		// The server scans its own Hostname at startup
		private string dnsName;

		// these variables holds the references to the three layers
		// of the protocol, the Transport layer, the Routing Layer and
		// the Application Layer
		private TransportLayerServer transport;
		private RoutingLayerServer routing;
		private ApplicationLayerServer application;

		// The incoming directory
		private string inDirectory;

		// the error directory, to hold bad packages
		private string errorDirectory;

		// the MessageQueue Queue that is used for incoming packages on the
		// routing layer
		private string routingQueue;

		// the guid of the SCP
		private string scpGuid;
		#region Constructor
		public Server(string inDirectory, string errorDirectory, string routingQueue, string scpGuid)
		{
			Tracer.LogEntrance();
			
			// Validate input parameters
			if (inDirectory == null)
				throw new ArgumentNullException("inDirectory");
			if (inDirectory == "")
				throw new ArgumentOutOfRangeException("inDirectory", inDirectory);

			if (errorDirectory == null)
				throw new ArgumentNullException("errorDirectory");
			if (errorDirectory == "")
				throw new ArgumentOutOfRangeException("errorDirectory", errorDirectory);

			if (routingQueue == null)
				throw new ArgumentNullException("routingQueue");
			if (routingQueue == "")
				throw new ArgumentOutOfRangeException("routingQueue", routingQueue);

			// store the directories (in uppercase)
			this.inDirectory = inDirectory.ToUpper();
			this.errorDirectory = errorDirectory.ToUpper();

			// Aquire DNS host name of this machine
			dnsName = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName.ToUpper();

			// Store the routing queue
			this.routingQueue = String.Format(@".\Private$\{0}", routingQueue).ToUpper();

			// Now try register service,
			this.scpGuid = "";

			string[] cpKeyword = {Site.GetSiteName()};
			
			if(scpGuid.Length > 0)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("There is a locally cached SCP guid '{0}', check if it should be updated.", scpGuid);
				}

				try
				{
					// This call basically verifies that the attributes in the scp object
					// is still actual, as service mapping may have restructured.
					ServiceConnectionPoint.RegisterService(new Guid(scpGuid), cpKeyword, null);
					this.scpGuid = scpGuid;
				}
				catch(Exception ex)
				{
					if (Tracer.Enabled)
					{
						Tracer.Log(ex.Message);
					}
				}
			}

			if(this.scpGuid.Length == 0)
			{
				if (Tracer.Enabled)
				{
					Tracer.Log("Create a new service connection point object");
				}

				// No existing SCP registration found, register the service.
				// This happen always the first time this application is run on 
				// a machine, or if the local cached SCP is removed from the registry
				// in case the SCP in AD is unregistred this will be catched in the 
				// try / catch block!
				this.scpGuid = ServiceConnectionPoint.RegisterService(scpName, cpKeyword, null);
			}

			Tracer.LogExit();
		}
		#endregion

		#region Service management

		public void Start()
		{
			Tracer.LogEntrance();
			
			// Create application layer
			application = new ApplicationLayerServer();

			// Create routing layer (and start it)
			routing = new RoutingLayerServer(routingQueue);
			routing.Start();

			transport = new TransportLayerServer(new PackageDelegate(this.ProcessPackage));
			transport.StartListen(inDirectory, errorDirectory);

			if (Tracer.Enabled)
			{
				Tracer.Log("We are up and running ...");
			}

			Tracer.LogExit();

		}

		public void Stop()
		{
			Tracer.LogEntrance();

			// Stop transport layer
			if (Tracer.Enabled)
			{
				Tracer.Log("Stop Transport layer services");
			}
			transport.StopListen();

			// Stop routing layer
			if (Tracer.Enabled)
			{
				Tracer.Log("Stop Routing layer services");
			}
			routing.Stop();
			
			// Release application layer (nothing needed)
			if (Tracer.Enabled)
			{
				Tracer.Log("Service stopped!");
			}

			Tracer.LogExit();

		}

		/// <summary>
		/// Used before uninstall to remove entry from AD
		/// </summary>
		/// <param name="guid">The guid as a string, with or without brackets</param>
		public static void UnregisterServiceConnectionPoint(string guid)
		{
			ServiceConnectionPoint.UnregisterService(new Guid(guid), null, null);
		}

		public string ScpGuid
		{
            get {return scpGuid; }
		}

		#endregion

		#region Private functions (delegates to layers)

		private void ProcessPackage(IfpPackage ifpPackage)
		{
			Tracer.LogEntrance();

			// Determine the final destination of this package !
			if (ifpPackage.Receiver == dnsName)
			{
				application.ReportToServer(ifpPackage);
			}
			else 
			{
				// Now submit to routing layer
				routing.RoutePacket(ifpPackage);
			}

			Tracer.LogExit();
		}

		#endregion
	}
}
