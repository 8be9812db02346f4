/*
 * Language targeting criterion, built from an XML element or a type string, that supplies
 * LanguageTargetCriterionItem as its item type and reports metadata version 1.
 */
using System.Xml;
using System.Security.Principal;
using Microsoft.Win32;
using DalnoVik.UserProfiles;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// Summary description for LanguageTargetCriteria.
	/// </summary>
	public class LanguageTargetCriterion : TargetCriterionBase
	{
		public LanguageTargetCriterion(XmlElement xmlTargetCriterionRoot)
			: base(xmlTargetCriterionRoot)
		{
		}

		public LanguageTargetCriterion(string type)
			: base(type)
		{
		}

		public override int MetaDataVersion
		{
			get {return 1;}
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new LanguageTargetCriterionItem();
		}
	}
}
