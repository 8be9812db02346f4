/*
 * Makes environment-variable rules one kind of targeting criterion. It is built from XML or a type
 * string, reports metadata version 1, and creates EnvironmentVariableTargetCriterionItem objects
 * as its items.
 */
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	public class EnvironmentVariableTargetCriterion : TargetCriterionBase
	{
		public EnvironmentVariableTargetCriterion(XmlElement xmlTargetCriterionRoot) : base(xmlTargetCriterionRoot)
		{
		}

		public EnvironmentVariableTargetCriterion(string type) : base(type)
		{
		}

		public override int MetaDataVersion
		{
			get { return 1; }
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new EnvironmentVariableTargetCriterionItem();
		}
	}
}
