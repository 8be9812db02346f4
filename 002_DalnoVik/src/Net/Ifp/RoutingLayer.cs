using Microsoft.Win32;
using DalnoVik;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using DalnoVik.GroupPolicy;
using DalnoVik.GroupPolicy.Targets;
using DalnoVik.Net;
using DalnoVik.Net.ActiveDirectory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Messaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DalnoVik.Net.Ifp
{
	abstract class RoutingLayer
	{
		protected const string scpName = "IFP";
		[DllImport("NETAPI32.DLL", SetLastError=true, CharSet=CharSet.Unicode)]
		static extern int DsGetSiteName(string computer, out IntPtr buffer);
		[DllImport("NETAPI32.DLL")]
		private static extern int NetApiBufferFree(IntPtr buffer);
		protected string dnsName;
		protected string siteName;
		protected RoutingTable routingTable;
		/// <summary>
		/// Initializes new instance
		/// </summary>
		protected RoutingLayer()
		{
			Tracer.LogEntrance();
			dnsName= System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName.ToUpper();
			siteName = GetSiteName();
			routingTable = null;
			if(Tracer.Enabled)
			{
				Tracer.Log("DnsName = " + dnsName + ", SiteName = " + siteName);
			}
			ServiceConnectionPoint[] entries = ServiceConnectionPoint.Find(scpName, null, null);
			if(Tracer.Enabled)
			{
				Tracer.Log("Found " + entries.Length + " service connection point entries for " + scpName + " service");
			}
			if(entries.Length > 0)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Creating routing table");
				}
				routingTable = new RoutingTable(entries.Length);
				foreach(ServiceConnectionPoint entry in entries)
				{
					routingTable.Add(entry.DnsName.ToUpper(), entry.GetSiteName().ToUpper());
				}
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("No routing table created");
				}
				routingTable = null;
			}
			Tracer.LogExit();
		}
		protected string GetLongDateTime()
		{
			System.DateTime now = System.DateTime.Now;
			return now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();
		}
		/// <summary>
		/// Reterives the curren site name from the Active Directory
		/// </summary>
		private string GetSiteName()
		{
			Tracer.LogEntrance();
			IntPtr buffer;
			string result = "";
			int rtnCode = DsGetSiteName(Environment.MachineName, out buffer);
			if (rtnCode == 0)
			{
				result = Marshal.PtrToStringUni(buffer);
				NetApiBufferFree(buffer);
				buffer = IntPtr.Zero;
				if(Tracer.Enabled)
				{
					Tracer.Log("Site name is '{0}'.", result);
				}
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Error code from DsGetSiteName is '{0}'.", rtnCode.ToString());
				}
			}

			Tracer.LogExit();
			return result.ToUpper();
		}

		protected class RoutingTable
		{
			private int ind;
			private string[,] routingTable;
			public RoutingTable(int serverCount)
			{
				routingTable = new string[serverCount, 2];
			}
			public void Add(string server, string site)
			{
				routingTable[ind,0] = server;
				routingTable[ind,1] = site;
				ind++;
			}
			public string FindServerInSite(string server, string site)
			{
				for(int i = 0; i < routingTable.Length/routingTable.Rank; i++)
				{
					if(routingTable[i,0] == server && routingTable[i,1] == site)
					{
						return routingTable[i,0];
					}
				}
				return "";
			}
			public string FindSiteServer(string site)
			{
				for(int i = 0; i < routingTable.Length/routingTable.Rank; i++)
				{
					if(routingTable[i,1] == site)
					{
						return routingTable[i,0];
					}
				}
				return "";
			}
			public string FindServer(string server)
			{
				for(int i = 0; i < routingTable.Length/routingTable.Rank; i++)
				{
					if(routingTable[i,0] == server)
					{
						return routingTable[i,0];
					}
				}
				return "";
			}
		}
	}

}
