using System;
using System.Collections;
using System.DirectoryServices;
using Microsoft.Win32;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// A domain with the domain controllers the "all DCs" properties are read from. Which DCs are
	/// active is stored per domain under Program.ADJRegistryRoot\DomainControllers\<domain>.
	/// </summary>
	public class AdjDomain : Domain
	{
		private ArrayList domainControllers;
		private bool resetNewDcValues = true;

		public AdjDomain(string ldapPath, string name) : base(ldapPath, name)
		{
		}

		private string RegistryPath
		{
			get { return Program.ADJRegistryRoot + @"\DomainControllers\" + Name; }
		}

		public bool DcsLoaded
		{
			get { return domainControllers != null; }
		}

		public bool ResetNewDcValues
		{
			get { return resetNewDcValues; }
			set { resetNewDcValues = value; }
		}

		public IEnumerable DomainControllers
		{
			get
			{
				if (domainControllers == null)
				{
					ArrayList dcs = new ArrayList();
					RegistryKey rk = Registry.CurrentUser.OpenSubKey(RegistryPath);
					foreach (string name in GetDCPaths())
					{
						AdjDomainController dc = new AdjDomainController(name);
						if (rk != null)
						{
							dc.Active = Convert.ToString(rk.GetValue(name, "1")) == "1";
						}
						dcs.Add(dc);
					}
					if (rk != null)
					{
						rk.Close();
					}
					domainControllers = dcs;
				}
				return domainControllers;
			}
		}

		public IEnumerable ActiveDomainControllers
		{
			get
			{
				ArrayList active = new ArrayList();
				foreach (AdjDomainController dc in DomainControllers)
				{
					if (dc.Active)
					{
						active.Add(dc);
					}
				}
				return active;
			}
		}

		public void Save()
		{
			RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegistryPath);
			try
			{
				foreach (AdjDomainController dc in DomainControllers)
				{
					rk.SetValue(dc.Name, dc.Active ? "1" : "0");
				}
			}
			finally
			{
				rk.Close();
			}
		}

		/// <summary>
		/// How long an account stays locked out (the domain's lockoutDuration). "Forever" is
		/// clamped to a hundred years so that adding it to a lockout time does not overflow.
		/// </summary>
		public TimeSpan LockOutDuration
		{
			get
			{
				DirectoryEntry de = new DirectoryEntry(LDAPPath);
				long duration = PropertyScannerBase.ConvertAdLargeIntPropertyToInt64(de.Properties["lockoutDuration"]);
				if (duration == long.MinValue || -duration > TimeSpan.FromDays(36500).Ticks)
				{
					return TimeSpan.FromDays(36500);
				}
				return TimeSpan.FromTicks(-duration);
			}
		}
	}
}
