using System;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Security.Principal;
using System.Runtime.InteropServices;
using DalnoVik.Diagnostics;

namespace DalnoVik.GroupPolicy.Targets
{
    /// <summary>
    /// This class handles all the data and methods for a 'ComputerList' target criterion item.
    /// </summary>
    public class ComputerListTargetCriterionItem : TargetCriterionItemBase
    {
        /// <summary>
        /// Overriding the base IsSatisfied to fit this type of target criterion.
        /// The only value we will look at in this case is the ComputerName attribute value
        /// which we compare against the names of the current computer.
        /// </summary>
        /// <returns>If the current computer has the name specified by the ComputerName then true, otherwise false</returns>
        public override bool IsSatisfied(WindowsIdentity user)
        {

            Tracer.LogEntrance();

            // Will contain our result of the check operation
            bool bSatisfied = false;

            // Get our fqdn name
            string strFQDNComputerName = GetFqdnComputerName().ToLower();

            // Get our sam/netbios name
            string strSamComputerName = GetSamComputerName().ToLower();

            if (Tracer.Enabled)
                Tracer.Log("Computer FQDN name is '{0}', NetBIOS name is '{1}'.", strFQDNComputerName, strSamComputerName);

            // Check if the name of the computer match the name of the computer specified in the criterion item
            // where we compare against fqdn name and sam name
            bSatisfied = ((String.Compare(ComputerName, strFQDNComputerName, true) == 0) || (String.Compare(ComputerName, strSamComputerName, true) == 0));

            if (Tracer.Enabled)
                Tracer.Log("Computer name satisfied '{0}'", bSatisfied);

            Tracer.LogExit();

            // Return our flag
            return bSatisfied;
        }

        /// <summary>
        /// This routine will read and set our values from a xml element that stems from our root element
        /// for all item objects that stems from this criterion.
        /// </summary>
        /// <param name="xmlTargetCriterionItem">The xml element representing this target criterion item</param>
        public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
        {
            // Save the ComputerName attribute stored in our xml element
            ComputerName = xmlTargetCriterionItem.GetAttribute("ComputerName");
        }


        /// <summary>
        /// This routine will save our object attributes into a xml element that is a part of our root element.
        /// </summary>
        /// <param name="xmlDocument">The instance of the xml document that contains the root element.</param>
        /// <param name="xmlTargetCriterionItem">The node that represent us in the xml document.</param>
        public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
        {
            // Save the ComputerName to the attribute 'ComputerName' of our xml element
            xmlTargetCriterionItem.SetAttribute("ComputerName", ComputerName);
        }


        /// <summary>
        /// Overriding the base ToString to fit this type of target criterion.
        /// </summary>
        /// <returns>A string representing the Name of the computer that we use.</returns>
        public override string ToString()
        {
            return ComputerName;
        }


        /// <summary>
        /// Retrieves the sam account name (netbios name) for the computer running this code.
        /// </summary>
        /// <returns>The local computer Sam Name in the format 'ComputerName'</returns>
        private static string GetSamComputerName()
        {
            Tracer.LogEntrance();

            // Get a Computer Sam name
            int nLength = 512;
            StringBuilder sb = new StringBuilder(nLength);
            int nResult = GetComputerNameEx((int)ComputerNameFormat.ComputerNameNetBIOS, sb, ref nLength);
            if (nResult == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            Tracer.LogExit();

            return sb.ToString();
        }


        /// <summary>
        /// Retrieves the an fqdn name for the computer running this code.
        /// </summary>
        /// <returns>The local computer FQDN in the format 'ComputerName.domain.com'</returns>
        private static string GetFqdnComputerName()
        {
            Tracer.LogEntrance();

            // Get an fqdn computer name
            int nLength = 512;
            StringBuilder sb = new StringBuilder(nLength);
            int nResult = GetComputerNameEx((int)ComputerNameFormat.ComputerNameDnsFullyQualified, sb, ref nLength);
            if (nResult == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            Tracer.LogExit();

            return sb.ToString();
        }

        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetComputerNameEx(int nameType, StringBuilder buffer, ref int size);

        /// <summary>
        /// Name of the computer.
        /// </summary>
        public string ComputerName;
    }
}
