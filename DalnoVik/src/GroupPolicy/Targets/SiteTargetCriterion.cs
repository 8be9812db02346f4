using System.Security.Principal;
using System.Xml;


using DalnoVik.Net.ActiveDirectory;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// <p>This class represent a target criterion that can limit the target group policy
	/// element to site.</p>
	/// </summary>
	public class SiteTargetCriterion : TargetCriterionBase
	{
		/// <summary>
		/// This constructor is called when we request to load an existing target criterion.
		/// </summary>
		/// <param name="xmlTargetCriterionRoot">This is the root element within all items that makes up the criterion.</param>
		public SiteTargetCriterion(XmlElement xmlTargetCriterionRoot) : base(xmlTargetCriterionRoot)
		{
		}

		/// <summary>
		/// This constructor is called when we request to create a new target criterion.
		/// </summary>
		/// <param name="type">The type of the criterion specified as an attribute to the root element.</param>
		public SiteTargetCriterion(string type) : base(type)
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
				return "Site";
			}
		}


		protected override TargetCriterionItemBase GetNewTargetCriterionItem()
		{
			// Create and return a new instance of our SiteTargetCriterionItem method
			return new SiteTargetCriterionItem();
		}
	}
}
