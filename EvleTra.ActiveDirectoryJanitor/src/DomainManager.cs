using System.Collections;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Hands out one AdjDomain per domain, so the domain controller choices made on one panel
	/// reach every scan of that domain.
	/// </summary>
	internal static class DomainManager
	{
		private static Hashtable loadedDomains = new Hashtable();
		private static AdjDomain localDomain;

		public static void Initialize()
		{
			localDomain = GetAdjDomain(Domain.GetCurrentUsersDomain());
		}

		public static AdjDomain LocalDomain
		{
			get { return localDomain; }
		}

		/// <summary>
		/// The local domain and every domain it trusts.
		/// </summary>
		public static IEnumerable Domains
		{
			get
			{
				ArrayList domains = new ArrayList();
				domains.Add(localDomain);
				foreach (Domain domain in Domain.GetAllTrustedDomains())
				{
					AdjDomain adjDomain = GetAdjDomain(domain);
					if (!domains.Contains(adjDomain))
					{
						domains.Add(adjDomain);
					}
				}
				return domains;
			}
		}

		public static IEnumerable LoadedDomains
		{
			get
			{
				lock (loadedDomains)
				{
					return new ArrayList(loadedDomains.Values);
				}
			}
		}

		private static AdjDomain GetAdjDomain(Domain domain)
		{
			string key = domain.LDAPPath.ToLower();
			lock (loadedDomains)
			{
				AdjDomain adjDomain = (AdjDomain)loadedDomains[key];
				if (adjDomain == null)
				{
					adjDomain = new AdjDomain(domain.LDAPPath, domain.Name);
					loadedDomains[key] = adjDomain;
				}
				return adjDomain;
			}
		}
	}
}
