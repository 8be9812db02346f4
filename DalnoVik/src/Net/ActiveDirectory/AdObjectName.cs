/*
 * Holds an Active Directory object's name, LDAP path, domain and optional DNS name, all set at
 * construction; only the name can change afterwards, and ToString returns it.
 */
using System;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// Name, LDAP path and domain of an Active Directory object.
	/// </summary>
	public class AdObjectName
	{
		private string name;
		private string ldapPath;
		private Domain myDomain;
		/// <summary>
		/// Stays empty unless the four-argument constructor supplies a DNS name.
		/// </summary>
		private string dnsName = "";

		public AdObjectName(string name, string ldapPath, Domain myDomain)
		{
			this.name = name.ToLower();
			this.ldapPath = ldapPath;
			this.myDomain = myDomain;
		}

		public AdObjectName(string name, string ldapPath, Domain myDomain, string dnsName)
		{
			this.name = name.ToLower();
			this.ldapPath = ldapPath;
			this.myDomain = myDomain;
			this.dnsName = dnsName;
		}
		public Domain MyDomain { get { return myDomain; } }

		public string DnsName { get { return dnsName; } }

		public string Name { 
			get { return name; }
			// Unlike the constructors, the setter stores the value as given, without lowercasing
			// it.
			set { name = value; }
		}

		public string LdapPath { get { return ldapPath; } }

		public override string ToString()
		{
			return Name;
		}
	}
}
