namespace DalnoVik.GroupPolicy.Targets
{
	using System;
	using System.Runtime.InteropServices;
	using System.Security.Principal;
	using System.Xml;
	using System.Windows.Forms;
	using DalnoVik.Diagnostics;
	using DalnoVik.Setup;


	/// <summary>
	/// Use this item to create a target criterion
	/// </summary>
	public class SoftwareProductTargetCriterionItem : TargetCriterionItemBase
	{
		/// <summary>
		/// The software product GUID
		/// </summary>
		public string SoftwareProductId;
		/// <summary>
		/// The software product name
		/// </summary>
		public string SoftwareProductName;
		/// <summary>
		/// The operator to use when comparing the name
		/// Valid values are:
		///  - equals
		///  - not equals
		///  - starts_with
		///  - contains
		///  - not_contains
		/// </summary>
		public string SoftwareProductNameOperator;
		/// <summary>
		/// The software product version
		/// </summary>
		public string SoftwareProductVersion;
		/// <summary>
		/// The operator to use when comparing the version
		/// Valid values are:
		/// - Less
		/// - LessOrEqual
		/// - Equal
		/// - GreaterOrEqual
		/// - greater
		/// </summary>
		public string SoftwareProductVersionoperator;

		///<summary>
		///Use this method to evaluate if the user should see the GP
		/// </summary>
		/// <param name="user">The current user sent by the infrastructure</param>
		/// <returns>Returns true if a matching product is installed on the computer</returns>
		public override bool IsSatisfied(
			WindowsIdentity user) 
		{
			Tracer.LogEntrance();
			//must be set to false by default
			bool returnBool = false;
			// Impersonate the sid of the user
			WindowsImpersonationContext impersonateContext = ImpersonateUser(user);
			try 
			{
				if(this.SoftwareProductId != null) 
				{
					if(Tracer.Enabled) 
					{
						Tracer.Log("Software product ID match required, ID to match is '{0}'", 
							this.SoftwareProductId);
					}
					WindowsInstallerProduct prod;
					prod = new WindowsInstallerProduct(new Guid(this.SoftwareProductId));
					if(prod.IsInstalled()) 
					{
						if(Tracer.Enabled) 
						{
							Tracer.Log("The product is installed, check the version to see if it should be compared.");
						}
						if(SoftwareProductVersion != null && SoftwareProductVersion.Trim() != "") 
						{
							if(Tracer.Enabled) 
							{
								Tracer.Log("A specific version required '{0}', this will be compared to the current version '{1}' using the operator '{2}'.",
									SoftwareProductVersion, prod.ProductVersion, this.SoftwareProductVersionoperator);
							}
							if(CheckIfValueMatch(this.SoftwareProductVersionoperator, 
								prod.ProductVersion, this.SoftwareProductVersion, true)) 
							{
								if(Tracer.Enabled) 
								{
									Tracer.Log("All criteria match.");
								}
								returnBool = true;
							}
							else 
							{
								if(Tracer.Enabled) 
								{
									Tracer.Log("The product GUID is correct but it does not match the local version.");
								}
								returnBool = false;
							}
						}
						else 
						{
							if(Tracer.Enabled) 
							{
								Tracer.Log("No specific version required, since the prodcut is installed this will evaluate to true.");
							}
							returnBool = true;
						}
					}
					else 
					{
						if(Tracer.Enabled) 
						{
							Tracer.Log("The product is NOT installed");
						}
						returnBool = false;
					}
				}
				else 
				{
					if(Tracer.Enabled) 
					{
						Tracer.Log("No specific product GUID is required, checking if this is a Name/Version target type.");
					}
					if(SoftwareProductName != null) 
					{
						if(Tracer.Enabled) 
						{
							Tracer.Log("Checking if the software product name matches '{0}' and the operator '{1}'.",
								SoftwareProductName, this.SoftwareProductNameOperator);
						}
						WindowsInstallerProduct prod = null;
						foreach(String s in WindowsInstallerProduct.GetAllInstalledApplications()) 
						{
							prod = new WindowsInstallerProduct(new Guid(s));
							if(CheckIfValueMatch(this.SoftwareProductNameOperator, 
								prod.ProductName, SoftwareProductName, true)) 
							{
								if(Tracer.Enabled) 
								{
									Tracer.Log("The product is installed on the computer");
								}
								if(SoftwareProductVersion != null) 
								{
									if(Tracer.Enabled) 
									{
										Tracer.Log("Checking if the software product version matches '{0}' and the operator '{1}'.",
											SoftwareProductVersion, this.SoftwareProductVersionoperator);
									}
									if(!CheckIfValueMatch(this.SoftwareProductVersionoperator, 
										prod.ProductVersion, this.SoftwareProductVersion, true)) 
									{
										continue;
									}
									else 
									{
										if(Tracer.Enabled) 
										{
											Tracer.Log("Both nama and version matches.");
										}
										returnBool = true;
										break;
									}
								}
								else 
								{
									if(Tracer.Enabled) 
									{
										Tracer.Log("All versions match.");
									}
									returnBool = true;
									break;
								}
							}
						}
					}
					else 
					{
						if(Tracer.Enabled) 
						{
							Tracer.Log("No specific product Name/Version combination is required.");
						}
						returnBool = true;
					}
				}
			}
			finally 
			{
				// Revoke the impersonification
				RevokeImpersonification(impersonateContext);
			}
			Tracer.LogExit();
			return returnBool;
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
			Tracer.LogEntrance();
			if(xmlTargetCriterionItem.Attributes["SoftwareProductId"] != null) 
			{
				this.SoftwareProductId = xmlTargetCriterionItem.GetAttribute("SoftwareProductId");
				if(Tracer.Enabled) 
				{
					Tracer.Log("SoftwareProductId is '{0}'.", 
						this.SoftwareProductId);
				}
			}
			else 
			{
				this.SoftwareProductId = null;
				if(Tracer.Enabled) 
				{
					Tracer.Log("No value set for SoftwareProductId, it will be null");
				}
			}

			if(xmlTargetCriterionItem.Attributes["SoftwareProductName"] != null) 
			{
				this.SoftwareProductName = xmlTargetCriterionItem.GetAttribute("SoftwareProductName");
				if(Tracer.Enabled) 
				{
					Tracer.Log("SoftwareProductName is '{0}'.", 
						this.SoftwareProductName);
				}
			}
			else 
			{
				this.SoftwareProductName = null;
				if(Tracer.Enabled) 
				{
					Tracer.Log("No value set for SoftwareProductName, it will be null");
				}
			}

			if(xmlTargetCriterionItem.Attributes["SoftwareProductNameOperator"] != null) 
			{
				this.SoftwareProductNameOperator = xmlTargetCriterionItem.GetAttribute("SoftwareProductNameOperator");
				if(Tracer.Enabled) 
				{
					Tracer.Log("SoftwareProductNameOperator is '{0}'.", 
						this.SoftwareProductNameOperator);
				}
			}
			else 
			{
				this.SoftwareProductNameOperator = null;
				if(Tracer.Enabled) 
				{
					Tracer.Log("No value set for SoftwareProductNameOperator, it will be null");
				}
			}


			if(xmlTargetCriterionItem.Attributes["SoftwareProductVersion"] != null) 
			{
				this.SoftwareProductVersion = xmlTargetCriterionItem.GetAttribute("SoftwareProductVersion");
				if(Tracer.Enabled) 
				{
					Tracer.Log("SoftwareProductVersion is '{0}'.", 
						this.SoftwareProductVersion);
				}
				this.SoftwareProductVersionoperator = xmlTargetCriterionItem.GetAttribute("SoftwareProductVersionoperator");
				if(Tracer.Enabled) 
				{
					Tracer.Log("SoftwareProductVersionoperator is '{0}'.", 
						this.SoftwareProductVersionoperator);
				}
			}
			else 
			{
				this.SoftwareProductVersion = null;
				this.SoftwareProductVersionoperator = null;
				if(Tracer.Enabled) 
				{
					Tracer.Log("No value set for SoftwareProductVersion and SoftwareProductVersionoperator, they will be null");
				}
			}
			Tracer.LogExit();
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
		/// Use this element in order to set attributes: SetAttribute("MyAttr", "foobar");
		/// </param>
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem) 
		{
			Tracer.LogEntrance();
			if(this.SoftwareProductId != null) 
			{
				xmlTargetCriterionItem.SetAttribute("SoftwareProductId", this.SoftwareProductId);
			}
			if(this.SoftwareProductName != null) 
			{
				xmlTargetCriterionItem.SetAttribute("SoftwareProductName", this.SoftwareProductName);
			}
			if(this.SoftwareProductNameOperator != null) 
			{
				xmlTargetCriterionItem.SetAttribute("SoftwareProductNameOperator", this.SoftwareProductNameOperator);
			}
			if(this.SoftwareProductVersion != null) 
			{
				xmlTargetCriterionItem.SetAttribute("SoftwareProductVersion", this.SoftwareProductVersion);
			}
			if(this.SoftwareProductVersionoperator != null) 
			{
				xmlTargetCriterionItem.SetAttribute("SoftwareProductVersionoperator", this.SoftwareProductVersionoperator);
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// Returns a description of the product criterion, either the product name and GUID or
		/// the name and version with their operators.
		/// </summary>
		/// <returns>
		/// Returns a description of the product criterion
		/// </returns>
		public override string ToString() 
		{
			Tracer.LogEntrance();
			string s = "";
			if(this.SoftwareProductId != null) 
			{
				s = this.SoftwareProductName + " -  " + this.SoftwareProductId;
			}
			else if(this.SoftwareProductName != null) 
			{
				s = this.SoftwareProductNameOperator + " " + this.SoftwareProductName;
				if(this.SoftwareProductVersion != null) 
				{
					s = s + ", " + this.SoftwareProductVersionoperator + " " +
						this.SoftwareProductVersion;
				}
			}
			Tracer.LogExit();
			return s;
		}
	}
}
