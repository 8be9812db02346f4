using System;
using System.Security.Principal;
using System.Xml;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// This class handles all the data and methods for a 'Site' target criterion item.
	/// </summary>
	public class SiteTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// Overriding the base IsSatisfied to fit this type of target criterion.
		/// The only value we will look at in this case is the SiteName attribute value
		/// which we compare against the site of the current computer.
		/// </summary>
		/// <returns>If we are a member of the site specified by the SiteName then true, otherwise false</returns>
		public override bool IsSatisfied(WindowsIdentity user)
		{
			// Get our site name
			string strCurrentSiteName = Site.GetSiteName();

			if (Tracer.Enabled)
				Tracer.Log("Checking if site '{0}' matches the current site '{1}'.", SiteName, strCurrentSiteName);

			// Check it against the one we have stored in our 'SiteName' attribute
			if (String.Compare(SiteName, strCurrentSiteName, true) == 0)
			{
				if (Tracer.Enabled)
					Tracer.Log("The current site matches the one in the target criterion.");

				// Looks like it match
				return true;
			}

			if (Tracer.Enabled)
				Tracer.Log("The current site does not match the one in the target criterion.");

			// If we are here we are not a member of the specified site.
			return false;
		}

		/// <summary>
		/// This routine will read and set our values from a xml element that stems from our root element
		/// for all item objects that stems from this criterion.
		/// </summary>
		/// <param name="xmlTargetCriterionItem">The xml element representing this target criterion item</param>
		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{

			// Save the SiteName attribute stored in our xml element
			SiteName = xmlTargetCriterionItem.GetAttribute("SiteName");
		}


		/// <summary>
		/// This routine will save our object attributes into a xml element that is a part of our root element.
		/// </summary>
		/// <param name="xmlDocument">The instance of the xml document that contains the root element.</param>
		/// <param name="xmlTargetCriterionItem">The node that represent us in the xml document.</param>
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			// Save the SiteName to the attribute 'SiteName' of our xml element
			xmlTargetCriterionItem.SetAttribute("SiteName", SiteName);
		}


		/// <summary>
		/// Overriding the base ToString to fit this type of target criterion.
		/// </summary>
		/// <returns>A string representing the Name of the site that we use.</returns>
		public override string ToString()
		{
			return SiteName;
		}

        /// <summary>
        /// The Name/ID for the site.
        /// </summary>
		public string SiteName;
	}
}
