/*
 * Supplies BiosTargetCriterionItem as the item type for the BIOS criterion through
 * GetNewTargetCriterionItem, reports metadata version 1, and passes both constructors to the base
 * class.
 */
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	public class BiosTargetCriterion: TargetCriterionBase
	{
		public BiosTargetCriterion(XmlElement xmlTargetCriterionRoot): base(xmlTargetCriterionRoot){}

		public BiosTargetCriterion(string type): base(type){}

		public override int MetaDataVersion
		{
			get{ return 1; }
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new BiosTargetCriterionItem();
		}
	}
}
