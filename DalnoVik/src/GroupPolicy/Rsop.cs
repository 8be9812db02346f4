using System;
using System.Xml;
using System.Management;

namespace DalnoVik.GroupPolicy
{
	/// <summary>
	/// Logs policy settings as instances of a class in an RSoP WMI namespace.
	/// </summary>
	public class Rsop
	{
		private const string baseClass = "RSOP_PolicySetting";
		private const string baseSOGPClass = "RSOP_SOGPSetting";
		private ManagementClass wmiClass;

		/// <summary>
		/// Initiates the Rsop class
		/// </summary>
		/// <param name="rsopNameSpace">The name of NameSpace to be used (typically "Root\\Rsop\\user" or "Root\\Rsop\\Computer")</param>
		/// <param name="className">The name of the new WMI class</param>
		/// <param name="classDescription">The description of the new WMI class</param>
		public Rsop(string rsopNameSpace, string className, string classDescription)
		{
			// Check if class already exists
			while(true)
			{
				try
				{
					wmiClass=new ManagementClass(rsopNameSpace, className, null);
					// The ManagementClass.Get method was chose over wmiClass.ClassPath.IsClass because of problems 
					// in Environment with special chars in Namespace path (% and '-').
					wmiClass.Get();
					break;
				}
				catch(ManagementException wmie)
				{
					if(wmie.ErrorCode!= ManagementStatus.NotFound)
						throw;
				}
				CreateClass(rsopNameSpace, className, classDescription);
			}
		}

		/// <summary>
		/// Logs a GPO setting in the WMI Class instance
		/// </summary>
		/// <param name="gpoNode">String representation of GPO precedence as XmlNode</param>
		/// <param name="precedence">Precedence level of GPO</param>
		/// <param name="setting">A description of the GPO setting</param>
		public void Log(XmlNode gpoNode, int precedence, string setting)
		{
			if(wmiClass!=null)
			{
				ManagementObject rsopInstance=wmiClass.CreateInstance();
				rsopInstance.SetPropertyValue("GpoInfo", gpoNode.OuterXml);
				rsopInstance.SetPropertyValue("Setting", setting);
	
				// Set key values
				string guid="{"+Guid.NewGuid().ToString()+"}";
				rsopInstance.SetPropertyValue("id",guid);
				rsopInstance.SetPropertyValue("precedence",precedence);
	
				// Setting GPOID and SOMID
				string gpoID=gpoNode.Attributes.GetNamedItem("DSPath").Value.ToLower();
				rsopInstance.SetPropertyValue("GPOID", gpoID.Replace("ldap://cn=machine,",""));
				string somID=gpoNode.Attributes.GetNamedItem("Link").Value.ToLower();
				rsopInstance.SetPropertyValue("SOMID", somID.Replace("ldap://",""));
	
				// Setting creationTime
				string timestamp=ManagementDateTimeConverter.ToDmtfDateTime(System.DateTime.Now);
				rsopInstance.SetPropertyValue("creationTime",timestamp);
	
				// Save new instance to WMI database
				PutOptions pOptions=new PutOptions();
				pOptions.Type=PutType.CreateOnly;
				rsopInstance.Put(pOptions);
			}
		}

		/// <summary>
		/// Get all instances of Class from NameSpace
		/// </summary>
		/// <param name="rsopNameSpace">The name of NameSpace (typically "Root\\Rsop\\user" or "Root\\Rsop\\Computer")</param>
		/// <param name="className">The name of WMI class</param>
		/// <returns></returns>
		public static ManagementObjectCollection GetInstances(string rsopNameSpace, string className)
		{
			string strQuery = "SELECT * FROM " + className;
			ManagementObjectSearcher Searcher = new ManagementObjectSearcher(rsopNameSpace, strQuery);
			return Searcher.Get();			
		}

		private void CreateClass(string rsopNameSpace, string className, string classDescription)
		{
			// Create new class for registry settings							
			PutOptions options=new PutOptions();
			options.Type=PutType.UpdateOrCreate;

			ManagementClass baseWmiClass=new ManagementClass(rsopNameSpace, baseClass, null);
			ManagementClass baseSOGPWmiClass=baseWmiClass.Derive(baseSOGPClass);
			baseSOGPWmiClass.Properties.Add("GpoInfo", null, CimType.String);
			baseSOGPWmiClass.Properties.Add("Setting", null, CimType.String);
			baseSOGPWmiClass.Put(options);

			ManagementClass newClass=baseSOGPWmiClass.Derive(className);
			// Add new Properties
			newClass.Properties.Add("name", classDescription, CimType.String);
			newClass.Properties.Add("id", null, CimType.String);
			newClass.Properties.Add("precedence", null, CimType.UInt32);
		
			// Add key Qualifiers
			bool isKey=true;
			newClass.Properties["id"].Qualifiers.Add("Key", isKey);
			newClass.Properties["precedence"].Qualifiers.Add("Key", isKey);
			
			// Save new class definition to WMI database
			newClass.Put(options);

		}
	}
}
