namespace DalnoVik.GroupPolicy.Targets
{
	using DalnoVik.Diagnostics;
	using System;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.Text;
	using System.Xml;
	using System.Windows.Forms;

	/// <summary>
	/// Use this item to create a target criterion
	/// </summary>
	public  class UserListTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// The user name
		/// </summary>
		public string UserName;

		/// <summary>
		/// Returns true if the user name is the same as the one in the target criterion item setup
		/// </summary>
		/// <param name="user">The current user</param>
		/// <returns>Returns true if the UserName attribute is the same as the users UserName</returns>
		public override bool IsSatisfied(WindowsIdentity user) 
		{
			Tracer.LogEntrance();
			// Impersonate the sid of the user
			WindowsImpersonationContext impersonateContext = ImpersonateUser(user);
			bool b = false;
			try 
			{
				b = (String.Compare(UserName, GetUserName(), true) == 0);
			}
			finally 
			{
				// Revoke the impersonification
				RevokeImpersonification(impersonateContext);
			}
			return b;
		}

		/// <summary>
		/// Do not call this method, it is only called by the infrastructure. 
		/// It loads the content from the XML and initializes the item
		/// </summary>
		/// <param name="xmlTargetCriterionItem">
		/// A XmlElement that is the root node representing the item node in the XML.
		/// </param>
		public override void LoadFromXml(XmlElement xmlTargetCriterionItem) 
		{
			this.UserName = xmlTargetCriterionItem.GetAttribute("UserName");
		}


		/// <summary>
		/// Do not call this method, it is only called by the infrastructure. 
		/// It saves the values of properties to a XmlDocument, the root node is sent for easier manipulation
		/// </summary>
		/// <param name="xmlDocument">
		/// A reference to the xml document this item belongs to
		/// </param>
		/// <param name="xmlTargetCriterionItem">
		/// A XmlElement that is the root node representing the item node in the XML.
		/// Use this element in order to set attributes: SetAttribute("UserName", "foobar");
		/// </param>
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem) 
		{
			xmlTargetCriterionItem.SetAttribute("UserName", this.UserName);
		}



		/// <summary>
		/// Returns the UserName.
		/// </summary>
		/// <returns>
		/// Returns the UserName value
		/// </returns>
		public override string ToString() 
		{
			return UserName;
		}


		/// <summary>
		/// Returns the name of the current user in the SAM compatible (DOMAIN\user) format.
		/// </summary>
		/// <returns>
		/// Returns the name of the current user in the SAM compatible (DOMAIN\user) format.
		/// </returns>
		private static string GetUserName() 
		{
			Tracer.LogEntrance();
			// The maximum size of UserName string.
			int nSize = 512;  
			StringBuilder buffer = new StringBuilder(nSize);
			int result = GetUserNameEx(2, buffer, ref nSize);
			if(result == 0) 
			{
				//the name could not be found.
				//throw a win 32 exception that hold all information about the error.
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			Tracer.LogExit();
			//return the qualified Name Sam Account Name
			return buffer.ToString();
		}


		/// <summary>
		/// The GetUserNameEx function retrieves the current user name from the operating system.
		/// </summary> 
		/// <param name="extendedNameFormat">The format of the user name.</param>
		/// <param name="lpNameBuffer">The buffer that receives the user name</param>
		/// <param name="lpnSize">The size of the buffer in characters</param>
		/// <returns>Returns zero if the call fails</returns>
		[DllImport("Secur32.dll", CharSet = CharSet.Unicode,SetLastError=true)]
		private static extern int GetUserNameEx(int extendedNameFormat, StringBuilder lpNameBuffer, 
			ref int lpnSize);

	}
}
