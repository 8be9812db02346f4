/*
 * Holds the settings of one service connection point, either given directly or read from a
 * DirectoryEntry. When read from the directory, version, service and sites come from keyword
 * strings with numbered prefixes, and binding information and DNS name from their own properties.
 * Equality compares name, version, service, binding information and the site set without regard to
 * order.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.DirectoryServices;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// The ServiceConnectionPointSettings class is used for communicatiing service connection point information to and from
	/// the ServiceConnectionPointHelper class.
	/// </summary>
	public class ServiceConnectionPointSettings
	{
		private string name;
		private string version;
		private string service;
		private string[] sites;
		private string bindingInformation;
		/// <summary>
		/// Only the DirectoryEntry constructor sets this, so objects built from plain values return
		/// null from DnsName.
		/// </summary>
		private string dnsName;	//the dnsName is an Out only property of the object
		private readonly string className = "serviceConnectionPoint";

		public ServiceConnectionPointSettings(string name, string version, string service, string bindingInformation,
												 string[] sites)
		{
			this.name = name;
			this.version = version;
			this.service = service;
			this. bindingInformation = bindingInformation;
			this.sites = sites;
		}

		public ServiceConnectionPointSettings(DirectoryEntry scpDirEntry)
		{
			this.name = scpDirEntry.Name;

			ArrayList siteList = new ArrayList();
			
			//retrieve SCP Keywords from Active Directory
			foreach(string keyword in scpDirEntry.Properties["keywords"]) {
				// The first two characters select the field: "2:Sales" sets service to "Sales",
				// and "3:" values collect into sites; keywords with other prefixes are ignored.
				switch(keyword.Substring(0, 2)) {
					case "1:":
						this.version = keyword.Substring(2);
						break;
					case "2:":
						this.service = keyword.Substring(2);
						break;
					case "3:":
						siteList.Add(keyword.Substring(2));
						break;
				}
			}

			// Having no "3:" keywords gives null rather than an empty array, which Equals treats
			// differently.
			if (siteList.Count > 0)
				this.sites = (string[])siteList.ToArray(typeof(string));
			else
				this.sites = null;

			this.bindingInformation = (string)scpDirEntry.Properties["serviceBindingInformation"][0];
			// Both properties are read at index 0, so the entry must carry a value for each.
			this.dnsName = (string)scpDirEntry.Properties["serviceDNSName"][0];
		}

		public override bool Equals(object obj)
		{
			if ( obj == null || GetType() != obj.GetType() ) {
				return false;
			}

			ServiceConnectionPointSettings rhs = (ServiceConnectionPointSettings)obj;

			if ( rhs.Name == this.Name &&
				rhs.Version == this.Version &&
				rhs.Service == this.Service &&
				rhs.BindingInformation == this.BindingInformation ) {
				
				// When either site list is null, the objects are equal only if both are null.
				if ( rhs.Sites == null || this.sites == null ) {
					return rhs.Sites == this.sites;
				}

				// Lists of the same length count as equal when every left site matches its own
				// site on the right, so {"A","B"} equals {"B","A"}.
				if ( rhs.Sites.Length == this.sites.Length ) {
					StringCollection leftSiteCollection = new StringCollection();
					leftSiteCollection.AddRange(this.Sites);
					StringCollection rightSiteCollection = new StringCollection();
					rightSiteCollection.AddRange(rhs.Sites);
				
					foreach(string site in leftSiteCollection) {
						if ( ! rightSiteCollection.Contains(site))
							return false;
						rightSiteCollection.Remove(site);
					}
					return true;
				}
				else {
					return false;
				}
			}
			else {
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Uses only fields that Equals also compares, so equal objects give equal hash codes;
			// sites and DnsName do not affect it.
			string idString = Name + Version + Service + BindingInformation;
			return(idString.GetHashCode());
		}

		public string Name
		{
			get { return name; }
		}

		public string Version
		{
			get { return version; }
		}

		public string Service
		{
			get { return service; }
		}

		public string BindingInformation
		{
			get { return bindingInformation; }
		}

		public string DnsName
		{
			get { return dnsName; }
		}

		public string ClassName
		{
			get { return className; }
		}

		private string[] Sites
		{
			get { return sites; }
		}

	}
}
