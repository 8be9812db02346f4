namespace DalnoVik.GroupPolicy.Targets
{
	using System.Security.Principal;
	using System.Xml;
	using System.Windows.Forms;
	using DalnoVik.Diagnostics;

	/// <summary>
	/// Use this criterion to set a group policy for users that have the product, or a specific version
	/// of the product, installed.
	/// </summary>
	public class SoftwareProductTargetCriterion : TargetCriterionBase
	{
		# region Constructors
		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="xmlTargetCriterionRoot">
		/// A XmlElement representing the current target criterion within the XML target criteria 
		/// collection
		/// </param>
		public SoftwareProductTargetCriterion(XmlElement xmlTargetCriterionRoot) : base(xmlTargetCriterionRoot) { }


		/// <summary>
		/// Creates a new instance, this is used when creating a new TargetCriterion from scratch
		/// </summary>
		/// <param name="type">
		/// Equals the value of the type attribute of the current target criterion item. This value can be 
		/// any predefined value or a value specific for you business logic. Must not be null or empty
		/// </param>
		public SoftwareProductTargetCriterion(string type) : base(type) { }

		#endregion

		#region Public properties
		/// <summary>
		/// Gets the meta data version. The policy is stored as an extensible XML document, 
		/// use this value in order to be sure that the XML document contains a correct XML version. 
		/// If the XML setup is changed in a new version the version attribute is incremented with 1. 
		/// This property evalutes to a constant value
		/// </summary>
		public override int MetaDataVersion 
		{ 
			get 
			{
				return 1;
			}
		}

		#endregion

		#region Proteced methods
		/// <summary>
		/// Returns an implementation of TargetCriterionItemBase
		/// </summary>
		/// <returns>Returns a new SoftwareProductTargetCriterionItem</returns>
		protected override TargetCriterionItemBase GetNewTargetCriterionItem() 
		{
			return new SoftwareProductTargetCriterionItem();
		}
		#endregion
	}
}
