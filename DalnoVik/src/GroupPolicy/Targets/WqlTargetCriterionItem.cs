using System;
using System.Xml;
using System.Security.Principal;
using System.Management;
using DalnoVik.Diagnostics;

namespace DalnoVik.GroupPolicy.Targets
{
	public class WqlTargetCriterionItem: TargetCriterionItemBase
	{
		public string Wql;

		/// <summary>
		/// Determines wether the item is satisfied.
		/// </summary>
		/// <param name="user">For user based criteria, the WindowsIdentity of the user, for system based critera, this will be a null reference.</param>
		/// <returns>Bolean indicating if the item is true.</returns>
		public override bool IsSatisfied(WindowsIdentity user)
		{
			Tracer.LogEntrance();
			int numberOfInstances;

			if (Tracer.Enabled)
				Tracer.Log("WQL Query to use is '{0}'.", Wql);

			WindowsImpersonationContext impersonated = ImpersonateUser(user);
			try
			{
				using (ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher(Wql))
				{
					if (Tracer.Enabled)
						Tracer.Log("Query prepared.");
					using (ManagementObjectCollection wmiCollection = wmiSearcher.Get())
					{
						if (Tracer.Enabled)
							Tracer.Log("WMI searched.");
						numberOfInstances = wmiCollection.Count;
					}
				}
				if (Tracer.Enabled)
					Tracer.Log("Number of instances found: '{0}'.", numberOfInstances.ToString());
				Tracer.LogExit();
			}
			finally
			{
				RevokeImpersonification(impersonated);
			}
			
			if (Tracer.Enabled)
				Tracer.Log("Number of instances are '{0}'", numberOfInstances);
			if (numberOfInstances == 0)
				return false;
			else
				return true;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			this.Wql = xmlTargetCriterionItem.GetAttribute("Wql");
		}
    
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			xmlTargetCriterionItem.SetAttribute("Wql", this.Wql);
		}

		public override string ToString()
		{
			return Wql.Replace("\r\n", " ");
		}
	}
}
