namespace DalnoVik.GroupPolicy.Targets
{
	using DalnoVik.Diagnostics;
	using System.Security.Principal;
	using System.Xml;


	/// <summary>
	/// Represents a user list target criterion. Use this criterion to have a group policy targeted for 
	/// one or more users. All users in the list must be domain users.
	/// </summary>
	public class UserListTargetCriterion : TargetCriterionBase
	{
		# region Constructors
		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="xmlTargetCriterionRoot">
		/// A XmlElement representing the current target criterion within the XML target criteria 
		/// collection
		/// </param>
		public UserListTargetCriterion(XmlElement xmlTargetCriterionRoot) : base(xmlTargetCriterionRoot) { }


		/// <summary>
		/// Creates a new instance, this is used when creating a new TargetCriterion from scratch
		/// </summary>
		/// <param name="type">
		/// Equals the value of the type attribute of the current target criterion item. This value can be 
		/// any predefined value or a value specific for you business logic. Must not be null or empty
		/// </param>
		public UserListTargetCriterion(string type) : base(type) { }

		#endregion

		# region Public properties

		/// <summary>
		/// Gets the meta data version. The policy is stored as an extensible XML document, use this value in order
		/// to be sure that the XML document contains a correct XML version. If the XML setup is changed in a new 
		/// version the version attribute is incremented with 1. This property evalutes to a constant value
		/// </summary>
		public override int MetaDataVersion 
		{ 
			get 
			{
				return 1;
			}
		}

		/// <summary>
		/// Gets the XML representation of the TargetCriteriaItem
		/// </summary>
		protected override string XmlNodeName { get { return "User"; } }

		#endregion
		# region Protected methods

		/// <summary>
		/// Returns an implementation of TargetCriterionItemBase. This instance should be an instance of
		/// a class you have created.
		/// </summary>
		/// <returns>Returns a new UserListTargetCriterionItem</returns>
		protected override TargetCriterionItemBase GetNewTargetCriterionItem() 
		{
			return new UserListTargetCriterionItem();
		}

		#endregion
	}
}
