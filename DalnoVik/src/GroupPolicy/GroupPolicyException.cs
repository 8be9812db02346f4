namespace DalnoVik.GroupPolicy
{
	using System;


	/// <summary>
	/// Simple class for general Group Policy Exceptions
	/// </summary>
	public class GroupPolicyException : System.ApplicationException
	{
		public GroupPolicyException():base()
		{}
		public GroupPolicyException(string message):base(message)
		{}
	}
}
