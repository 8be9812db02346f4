using System.Security.Principal;
using System.Xml;
using DalnoVik.GroupPolicy.Targets;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// <p>This class represent a target criterion that can limit the target group policy
	/// element to a computer by model.</p>
	/// </summary>
	public class ComputerModelTargetCriterion : TargetCriterionBase
	{
		/// <summary>
		/// This constructor is called when we request to load an existing target criterion.
		/// </summary>
		/// <param name="xmlTargetCriterionRoot">This is the root element within all items that makes up the criterion.</param>
		public ComputerModelTargetCriterion(XmlElement xmlTargetCriterionRoot) : base(xmlTargetCriterionRoot)
		{
		}

		/// <summary>
		/// This constructor is called when we request to create a new target criterion.
		/// </summary>
		/// <param name="type">The type of the criterion specified as an attribute to the root element.</param>
		public ComputerModelTargetCriterion(string type) : base(type)
		{
		}


		public override int MetaDataVersion
		{
			get
			{
				return 1;
			}
		}

		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			return new ComputerModelTargetCriterionItem();
		}
	}
}
