using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp
{
	/// <summary>
	/// An IFP package with a specified destination is decorated with a WS-Routing header so that it can be transferred to 
	/// the relay server. At the server side in each site, intermediate servers might be encountered between clients and destination using 
	/// routings signals. These intermediate servers will forward the package to the closest ICP server.
	/// 
	/// GET THE NEXT RELAY SERVER
	/// - Anchor target computername to closest ICP
	/// - Routing table is used to lookup computers and sites, used to find a routing computer close to the client
	/// - If the computer specified is not found in a routing list, the next hop could still be targeted to a Site list.
	/// - If neither the destination nor its site is found in the routing table, an exception is thrown
	/// </summary>
	class RoutingLayerClient : RoutingLayer
	{
		/// <summary>
		/// Create new RoutingLayerClient
		/// </summary>
		internal RoutingLayerClient() : base(){}

		/// <summary>
		/// Build WS-Routing header for packages without target, from source targeting the destination
		/// </summary>
		/// <param name="ifpPackage"></param>
		internal void HandlePackage(IfpPackage ifpPackage)
		{
			Tracer.LogEntrance();

			// Get next hop to be targeted
			ifpPackage.TargetComputer = GetFirstRoutingServer(ifpPackage.Receiver);
		
			Tracer.LogExit();
		}

		
		/// <summary>
		/// Find next hop routing server to be used for routing relayed packages
		/// </summary>
		/// <param name="destination"></param>
		/// <returns></returns>
		private string GetFirstRoutingServer(string destination)
		{
			Tracer.LogEntrance(string.Format("{0}", destination));

			destination = destination.ToUpper();
			string firstRoutingServer = "";

			if (dnsName == destination)
			{
				// Destination is this server
				firstRoutingServer = destination;
				if (Tracer.Enabled)
					Tracer.Log(string.Format("This server is the destination ({0})", firstRoutingServer));
			}
			else if (routingTable == null)
			{
				firstRoutingServer = destination;

				if (Tracer.Enabled)
					Tracer.Log(string.Format("No routing table available ({0})", firstRoutingServer));
			}
			else
			{
				// [1] - find a routing server in this site for the destination
				firstRoutingServer = routingTable.FindServerInSite(destination, siteName);

				// [2] - If no server was found, for this computer or sitename, 
				if (firstRoutingServer.Length == 0)
				{
					// [3] - find a routing server for this site
					firstRoutingServer = routingTable.FindSiteServer(siteName);

					if (firstRoutingServer.Length == 0)
					{
						// [4] - find a routing server for the destination
						firstRoutingServer = routingTable.FindServer(destination);
						if (firstRoutingServer.Length == 0)
						{
							// [5] - no routing server found
							throw new System.Exception("There is no CaltaFen server with ICP installed");
						}
					}
				}
			}

			Tracer.LogExit(string.Format("{0}", firstRoutingServer));
			return firstRoutingServer;
		}
	}
}
