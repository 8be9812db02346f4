/*
 * Supplies RegistryTargetCriterionItem as the item type for the registry criterion, reports
 * metadata version 1, and passes both constructors to the base class.
 */
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	public class RegistryTargetCriterion: TargetCriterionBase
	{
		public RegistryTargetCriterion(XmlElement xmlTargetCriterionRoot): base(xmlTargetCriterionRoot){}

		public RegistryTargetCriterion(string type): base(type){}

		public override int MetaDataVersion
		{
			get{ return 1; }
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new RegistryTargetCriterionItem();
		}
	}
}
