/*
 * Supplies FileTargetCriterionItem as the item type for the file criterion, reports metadata
 * version 1, and passes both constructors to the base class.
 */
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	public class FileTargetCriterion: TargetCriterionBase
	{
		public FileTargetCriterion(XmlElement xmlTargetCriterionRoot): base(xmlTargetCriterionRoot){}

		public FileTargetCriterion(string type): base(type){}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new FileTargetCriterionItem();
		}

		public override int MetaDataVersion
		{
			get{ return 1; }
		}
	}
}
