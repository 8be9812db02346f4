using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Security.Principal;
using System.ComponentModel;
using DalnoVik.Diagnostics;

namespace DalnoVik.GroupPolicy.Targets
{
    /// <summary>
    /// The OuTargetCriterionItem defines if GPO preferences should be enabled for a specific OU
    /// </summary>
    public class OuTargetCriterionItem : TargetCriterionItemBase
    {
		/// <summary>
		/// Allowed formats for extended names 
		/// </summary>
		private enum ExtendedNameFormat
		{
			NameUnknown = 0,
			NameFullyQualifiedDN = 1,
			NameSamCompatible = 2,
			NameDisplay = 3,
			NameUniqueId = 6,
			NameCanonical = 7,
			NameUserPrincipal = 8,
			NameCanonicalEx = 9,
			NameServicePrincipal = 10,
			NameDnsDomain = 12
		}
       

        /// <summary>
        /// Fully qualified domain name to the OU
        /// </summary>
        public string FullyQualifiedDnToOu;
        /// <summary>
        /// Flag is sub-ous should be allowed too.
        /// </summary>
        public bool Recursive;

        /// <summary>
        /// Returns true if the object is a domain in stead of an OU
        /// </summary>
        private bool IsDomain { get { return (this.FullyQualifiedDnToOu.IndexOf("OU=") == -1) && (FullyQualifiedDnToOu.IndexOf("CN=") == -1) && (FullyQualifiedDnToOu.IndexOf("DC=") != -1); } }

        /// <summary>
        /// API call to retrieve information about the logged on user
        /// </summary>
		[DllImport("Secur32.dll",
				CharSet = CharSet.Unicode,
				SetLastError = true,
				CallingConvention = CallingConvention.StdCall,
				EntryPoint = "GetUserNameEx")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool GetUserNameEx(ExtendedNameFormat extendedNameFormat,
				StringBuilder lpNameBuffer,
				ref int lpnSize);

        /// <summary>
        /// Checks if a target criterion item is satisfied.
        /// </summary>
        /// <param name="user">User account that should be validated against target criterion</param>
        /// <remarks>
        /// The OU target criterion makes the impersonification of the user and retrieves the path to the OU in which the user or computer account is
        /// located. It then stripts of the object name so only the OU remains, then he compares it to see if the criterion is satisfied.
        /// </remarks>
        /// <returns>True if criterion is satisfied, false otherwise</returns>
        public override bool IsSatisfied(WindowsIdentity user)
        {
            Tracer.LogEntrance();
            
            //Initialize return value
            bool criterionSatisfied = false;

            //Impersonate user to run in user context
            WindowsImpersonationContext impContext = ImpersonateUser(user);
            
            try
            {
                //Get the Object LDAP path
                string ObjectAdPath = GetObjectAdPath();

                //Make sure we got something back
                if (ObjectAdPath.Length < 4 || ObjectAdPath == null)
                {
                    if (Tracer.Enabled) Tracer.Log("An unexpected error occurred when trying to retrieve the user or computer LDAP path, an unexpected network error message will be thrown.");
                    throw new System.ComponentModel.Win32Exception(0x0000003B, "An unexpected error occurred when trying to retrieve the user or computer LDAP path");
                }

                if (Tracer.Enabled) Tracer.Log("The LDAP path to the user or computer is '{0}'.", ObjectAdPath);

                //Cleanup the path
                ObjectAdPath = ObjectAdPath.Trim().ToLower();

                //Get index to , to split the ldap path in ou and user/computer part
                //Skip escaped characters so a comma inside the object name is not taken as the seperator
                int IndexOf_ = -1;
                for (int i = 0; i < ObjectAdPath.Length; i++)
                {
                    if (ObjectAdPath[i] == '\\') i++;
                    else if (ObjectAdPath[i] == ',') { IndexOf_ = i; break; }
                }

                //Make sure we could find the seperator
                if (IndexOf_ == -1)
                {
                    if (Tracer.Enabled) Tracer.Log("An unexpected error occurred when trying to retrieve the user or computer part of the LDAP path, an unexpected network error message will be thrown.");
                    throw new System.ComponentModel.Win32Exception(0x0000003B, "An unexpected error occurred when trying to retrieve the user or computer LDAP path");
                }

                //Strip off user or computer part
                ObjectAdPath = ObjectAdPath.Substring(IndexOf_ + 1);
                
                if (Tracer.Enabled) Tracer.Log("The ou that contain the user or computer is '{0}'.", ObjectAdPath);

                //Cleanup target ou path
                string TargetOuPath = this.FullyQualifiedDnToOu.Trim().ToLower();

                if (TargetOuPath.StartsWith("ldap://")) TargetOuPath = TargetOuPath.Substring(7);

                if (Tracer.Enabled) Tracer.Log("The path to match is '" + TargetOuPath + "'.");

                //Check if the full path matches the ou
                if (TargetOuPath == ObjectAdPath)
                {
                    criterionSatisfied = true;
                }
                //Or if the target shold be Recrusive
                else if (this.Recursive)
                {
                    if (Tracer.Enabled) Tracer.Log("Check if a sub OU matches");
                    if (ObjectAdPath.EndsWith(TargetOuPath))
                    {
                        if (Tracer.Enabled) Tracer.Log("The object matches a sub ou.");
                        criterionSatisfied = true;
                    }
                }

            }
            finally
            {
                //Make sure to revoke impersonification
                RevokeImpersonification(impContext);
            }
            if (Tracer.Enabled) Tracer.Log("The result of the search is '" + criterionSatisfied.ToString() + "'.");
            Tracer.LogExit();

            return criterionSatisfied;
        }

        /// <summary>
        /// Loads target criterion protection data from XML
        /// </summary>
        /// <param name="xmlTargetCriterionItem">xmlDocument xml node that contains the abstract target criterion data</param>
        public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
        {
            this.FullyQualifiedDnToOu = xmlTargetCriterionItem.GetAttribute("OUPath");
            this.Recursive = bool.Parse(xmlTargetCriterionItem.GetAttribute("Recursive"));
        }

        /// <summary>
        /// Saves target criterion item to an XML element
        /// </summary>
        /// <param name="xmlDocument">Parent XMLDocument for the TargetCriterionItem node</param>
        /// <param name="xmlTargetCriterionItem">XMLElement to the root of the abstract target criterion item data</param>
        public override void SaveToXml(System.Xml.XmlDocument xmlDocument, System.Xml.XmlElement xmlTargetCriterionItem)
        {
            xmlTargetCriterionItem.SetAttribute("OUPath", this.FullyQualifiedDnToOu);
            xmlTargetCriterionItem.SetAttribute("Recursive", this.Recursive.ToString());
        }

        
        /// <summary>
        /// Returns the OU value to be displayed to the user
        /// </summary>
        /// <returns>String containing name of target criterion item</returns>
        public override string ToString()
        {
            
            string s = "";
            string p = FullyQualifiedDnToOu;
            string dom = "";
            string Type = "";
            string Value = "";

            p = p.Replace("LDAP://", "");

            foreach (string rdn in p.Split(','))
            {
                string[] ele = rdn.Split('=');

                if (ele.Length == 2)
                {
                    Type = ele[0].Trim().ToUpper();
                    Value = ele[1].Trim();

                    if (Type == "DC")
                    {
                        if (dom == "")

                            dom = Value;
                        else

                            dom += "." + Value;
                    }
                    else if (Type == "OU") s = ", " + Value + s;
                }
            }
            s = dom + s;

            return s;
        }


        /// <summary>
        /// Retrieves the LDAP path to the object.
        /// </summary>
        /// <returns>FQDN</returns>
        private string GetObjectAdPath()
        {
            Tracer.LogEntrance();
            int bufferSize = 0xff;
            StringBuilder nameBuffer = new StringBuilder(bufferSize);

            if (!GetUserNameEx(ExtendedNameFormat.NameFullyQualifiedDN, nameBuffer, ref bufferSize))
            {
                if (Marshal.GetLastWin32Error() == 234)
                {
                    if (Tracer.Enabled) Tracer.Log("The buffer was too small for GetUserNameEx, it is now '{0}' bytes.", bufferSize);
                    nameBuffer = new StringBuilder(bufferSize);

                    if (!GetUserNameEx(ExtendedNameFormat.NameFullyQualifiedDN, nameBuffer, ref bufferSize))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            Tracer.LogExit();
            return nameBuffer.ToString();
        }
    }
}
