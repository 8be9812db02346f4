/*
 * Supplies WqlTargetCriterionItem as the item type for the WQL criterion, reports metadata version
 * 1, and passes both constructors to the base class.
 */
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	public class WqlTargetCriterion: TargetCriterionBase
	{
		public WqlTargetCriterion(XmlElement xmlTargetCriterionRoot): base(xmlTargetCriterionRoot){}

		public WqlTargetCriterion(string type): base(type){}

		public override int MetaDataVersion
		{
			get{ return 1; }
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new WqlTargetCriterionItem();
		}
	}
}
