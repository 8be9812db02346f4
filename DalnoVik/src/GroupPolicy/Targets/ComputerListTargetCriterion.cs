using System.Security.Principal;
using System.Xml;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// <p>This class represent a target criterion that can limit the target group policy
	/// element to a list of computers.</p>
	/// </summary>
	public class ComputerListTargetCriterion : TargetCriterionBase
	{
		/// <summary>
		/// This constructor is called when we request to load an existing target criterion.
		/// </summary>
		/// <param name="xmlTargetCriterionRoot">This is the root element within all items that makes up the criterion.</param>
		public ComputerListTargetCriterion(XmlElement xmlTargetCriterionRoot) : base(xmlTargetCriterionRoot)
		{
		}

		/// <summary>
		/// This constructor is called when we request to create a new target criterion.
		/// </summary>
		/// <param name="type">The type of the criterion specified as an attribute to the root element.</param>
		public ComputerListTargetCriterion(string type) : base(type)
		{
		}


		public override int MetaDataVersion
		{
			get
			{
				return 1;
			}
		}


		protected override string XmlNodeName
		{
			get
			{
				return "Computer";
			}
		}


		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			// Create and return a new instance of our ComputerListTargetCriterionItem method
			return new ComputerListTargetCriterionItem();
		}
	}
}
