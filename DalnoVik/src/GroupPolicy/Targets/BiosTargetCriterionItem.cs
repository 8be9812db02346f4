/*
 * Decides whether the machine's BIOS meets up to two conditions, one on the version and one on the
 * name. Each is read from the Win32_Bios WMI class and tested with the operator stored beside it.
 * Both conditions must hold, and a condition whose value is null counts as met. LoadFromXml and
 * SaveToXml move the four fields to and from XML attributes, writing only non-null ones, so an
 * absent attribute reads back as null.
 */
using System;
using System.Xml;
using System.Security.Principal;
using System.Management;
using DalnoVik.Diagnostics;

namespace DalnoVik.GroupPolicy.Targets
{
	public class BiosTargetCriterionItem: TargetCriterionItemBase
	{
		/// <summary>
		/// Null when no name condition applies; LoadFromXml sets or clears it together with
		/// BiosNameOperator.
		/// </summary>
		public string BiosName;
		public string BiosNameOperator;
		/// <summary>
		/// Null when no version condition applies; LoadFromXml sets or clears it together with
		/// BiosVersionOperator.
		/// </summary>
		public string BiosVersion;
		public string BiosVersionOperator;

		/// <summary>
		/// Determines wether the item is satisfied.
		/// </summary>
		/// <param name="user">For user based criteria, the WindowsIdentity of the user, for system based critera, this will be a null reference.</param>
		/// <returns>Bolean indicating if the item is true.</returns>
		public override bool IsSatisfied(WindowsIdentity user)
		{
			Tracer.LogEntrance();
			bool	isSatisfied = false
				,	biosNameIsSatisfied = false;

			// A null version skips the WMI query and counts as a match, so only the name test
			// decides the result.
			if (BiosVersion == null)
			{
				if (Tracer.Enabled)
					Tracer.Log("BIOS Version is not set, it will match");
				isSatisfied = true;
			}
			else
			{
				// One matching SMBIOSBIOSVersion value is enough, and the loop stops at the first
				// hit; with no results the version test stays false.
				string[] results = this.CheckWmiQueryForResults("Win32_Bios", "SMBIOSBIOSVersion", null);
				foreach(string result in results)
				{
					if (Tracer.Enabled)
						Tracer.Log("BIOS version value found is '{0}', pattern to search for is '{1}', operator is '{2}'.", result, BiosVersion, BiosVersionOperator);
					if (CheckIfValueMatch(BiosVersionOperator, result, BiosVersion, true))
					{
						if (Tracer.Enabled)
							Tracer.Log("The BIOS Version value matches");
						isSatisfied = true;
						break;
					}
				}
			}

			if (BiosName == null)
			{
				if (Tracer.Enabled)
					Tracer.Log("BIOS Name is not set, it will match");
				biosNameIsSatisfied = true;
			}
			else
			{
				// The name pattern is tested against the Caption property, again stopping at the
				// first match.
				string[] results = this.CheckWmiQueryForResults("Win32_Bios", "Caption", null);
				foreach(string result in results)
				{
					if (Tracer.Enabled)
						Tracer.Log("BIOS name value found is '{0}', pattern to search for is '{1}', operator is '{2}'.", result, this.BiosName, this.BiosNameOperator);
					if (CheckIfValueMatch(this.BiosNameOperator, result, this.BiosName, true))
					{
						if (Tracer.Enabled)
							Tracer.Log("The BIOS Name value matches");
						biosNameIsSatisfied = true;
						break;
					}
				}
			}


			// Example: the version matches but the name is set and not found, so true && false
			// gives false.
			isSatisfied = (isSatisfied && biosNameIsSatisfied);

			if (Tracer.Enabled)
				Tracer.Log("Status of the criterion item is '{0}'", isSatisfied);
			Tracer.LogExit();

			return isSatisfied;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			Tracer.LogEntrance();
			// The BiosName attribute decides the whole pair: its operator is read only when the
			// name exists, so a null name never keeps an old operator.
			if (xmlTargetCriterionItem.Attributes["BiosName"] != null)
			{
				this.BiosName = xmlTargetCriterionItem.GetAttribute("BiosName");
				this.BiosNameOperator = xmlTargetCriterionItem.GetAttribute("BiosNameOperator");
				if (Tracer.Enabled)
					Tracer.Log("BiosName is '{0}' and BiosNameOperator is '{1}'.", this.BiosName, this.BiosNameOperator);
			}
			else
			{
				if (Tracer.Enabled)
					Tracer.Log("No value was found in the BIOS name part of the criterion Item, values will be Null");
				this.BiosName = null;
				this.BiosNameOperator = null;
			}
			if (xmlTargetCriterionItem.Attributes["BiosVersion"] != null)
			{
				this.BiosVersion = xmlTargetCriterionItem.GetAttribute("BiosVersion");
				this.BiosVersionOperator = xmlTargetCriterionItem.GetAttribute("BiosVersionOperator");
				if (Tracer.Enabled)
					Tracer.Log("BiosVersion is '{0}' and BiosVersionOperator is '{1}'.", this.BiosVersion, this.BiosVersionOperator);
			}
			else
			{
				if (Tracer.Enabled)
					Tracer.Log("No value was found in the BiosVersion name part of the criterion Item, values will be Null");
				this.BiosVersion = null;
				this.BiosVersionOperator = null;
			}
			Tracer.LogExit();
		}
    
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			Tracer.LogEntrance();

			// Null fields are left out, so LoadFromXml, which tests for each attribute, reads them
			// back as null.
			if (this.BiosNameOperator != null)
				xmlTargetCriterionItem.SetAttribute("BiosNameOperator", this.BiosNameOperator);
			if (this.BiosName != null)
				xmlTargetCriterionItem.SetAttribute("BiosName", this.BiosName);
			if (this.BiosVersionOperator != null)
				xmlTargetCriterionItem.SetAttribute("BiosVersionOperator", this.BiosVersionOperator);
			if (this.BiosVersion != null)
				xmlTargetCriterionItem.SetAttribute("BiosVersion", this.BiosVersion);

			Tracer.LogExit();
		}

		public override string ToString()
		{
			// With only a version set, the text is its operator, a space and the version; with
			// both set, the name part comes first, then a comma and the version part.
			if (this.BiosName == null)
				return this.BiosVersionOperator +" "+ this.BiosVersion;

			if (this.BiosVersion == null)
				return this.BiosNameOperator +" "+ this.BiosName;

			return this.BiosNameOperator +" "+ this.BiosName +", "+ this.BiosVersionOperator +" "+ this.BiosVersion;
		}
	}
}
