/*
 * Supplies OsTargetCriterionItem as the item type for the operating system criterion, overrides
 * XmlNodeName with "OperatingSystem", reports metadata version 1, and passes both constructors to
 * the base class.
 */
using System;
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	public class OsTargetCriterion: TargetCriterionBase
	{
		public OsTargetCriterion(XmlElement xmlTargetCriterionRoot): base(xmlTargetCriterionRoot){}

		public OsTargetCriterion(string type): base(type){}

		public override int MetaDataVersion
		{
			get{ return 1; }
		}

		protected override string XmlNodeName
		{
			get
			{
				return "OperatingSystem";
			}
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new OsTargetCriterionItem();
		}
	}
}
