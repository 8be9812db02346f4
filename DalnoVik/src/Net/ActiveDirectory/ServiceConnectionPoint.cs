using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.DirectoryServices;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// Is used to register/unregister a service connection point in AD.
	/// </summary>
	public class ServiceConnectionPoint
	{
		private enum UpdateOperation
		{
			Register = 0,	// Register or Add
			Unregister		// Unregister or Remove
		}

		// The object type written in ldap things that can be found in AD.
		private const string className = "serviceConnectionPoint";
		
		// The common name of this service connection point.
		// When creating an object this name is used as follows if a service connection 
		// point was created using this constructor: cn=[name you supply].
		// If you pass null to this parameter while searching for a service connection 
		// point it returns all serviceconnectionpoint objects.
		private string name;

		// Is used to sort objects and filter applications in domains
		// The list of service names (for example Exchange, FAX, 'HP Color LaserJet')
		// All matching keywords are returned by the search filter
		private string[] keywords;

		// Only used when the same object is used for multiple services (for example software deployment)
		private string[] serviceBindingInformation;

		// Fill this property with the name of the machine the service is located on.
		// When saving this object, it will be updated to the machine hosting the 
		// service that is connecting to AD.
		private string dnsName;

		// The time the object was created.
		private DateTime createdTime;

		// The property used for setting and receiving proxy address
		private string proxyAddress;
	
		// The property used for setting and receiving flags
		private int flags;
                // The property used for setting and receiving Url
                private string url;

                [DllImport("NETAPI32.DLL",CharSet=CharSet.Unicode,SetLastError=true)]
		private static extern int DsGetSiteName([MarshalAs(UnmanagedType.LPWStr)] string computer,
												out IntPtr buffer);

		[DllImport("NETAPI32.DLL")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		/// <summary>
		/// Constructor to use when registering a service in AD.
		/// </summary>
		/// <remarks>Name of service is needed. The server name 
		/// is retrieved from the machine.</remarks>
		/// <param name="name">Mandatory. Name of service.</param>
		/// <param name="keywords">Optional. Additional keywords.</param>
		/// <param name="serviceBindingInformation">Optional. Additional service binding information.</param>
		public ServiceConnectionPoint(string name, string[] keywords, string[] serviceBindingInformation)
		{
			if (name == null || name.Length == 0)
				throw new ArgumentException("Mandatory value missing in argument", "name");

			this.name = name;

			if (keywords != null && keywords.Length > 0)
			{
				this.keywords = new string[keywords.Length];
				keywords.CopyTo(this.keywords, 0);
			}
			if (serviceBindingInformation != null && serviceBindingInformation.Length > 0)
			{
				this.serviceBindingInformation = new string[serviceBindingInformation.Length];
				serviceBindingInformation.CopyTo(this.serviceBindingInformation, 0);
			}
		}

		/// <summary>
		/// For internal use, shouldn't be used by users
		/// </summary>
		/// <param name="scpDirEntry"></param>
		public ServiceConnectionPoint(DirectoryEntry scpDirEntry)
		{
			name = scpDirEntry.Name;
			if (scpDirEntry.Properties["keywords"].Count > 0)
			{
				keywords = new string[scpDirEntry.Properties["keywords"].Count];
				scpDirEntry.Properties["keywords"].CopyTo(keywords, 0);					
			}
			if (scpDirEntry.Properties["serviceBindingInformation"].Count > 0)
			{
				serviceBindingInformation = new string[scpDirEntry.Properties["serviceBindingInformation"].Count];
				scpDirEntry.Properties["serviceBindingInformation"].CopyTo(serviceBindingInformation, 0);					
			}
			dnsName = (string)scpDirEntry.Properties["serviceDNSName"][0];
			createdTime = (DateTime)scpDirEntry.Properties["whenCreated"].Value;
		}

		/// <summary>
		/// Gets the name of the AD site the computer hosting the service belongs to.
		/// </summary>
		/// <returns>The site name, or an empty string if it could not be retrieved</returns>
		public string GetSiteName()
		{
			Tracer.LogEntrance();

			IntPtr buffer;
			string siteName = "";
			int result = DsGetSiteName(dnsName, out buffer);

			if (result == 0)
			{
				siteName = Marshal.PtrToStringUni(buffer);
				NetApiBufferFree(buffer);
				buffer = IntPtr.Zero;
				if (Tracer.Enabled)
				{
				    Tracer.Log("Local site name is '{0}'.", siteName);
				}
			}
			else if (Tracer.Enabled)
			{
			    Tracer.Log("Error code from DsGetSiteName is '{0}'.", result.ToString());
			}

			Tracer.LogExit();
			return siteName;
		}

		/// <summary>
		/// Returns a hash code based on the name, keywords and service binding information
		/// </summary>
		public override int GetHashCode()
		{
			string hashSource = Name;
			if (keywords != null && keywords.Length > 0)
			{
				foreach (string keyword in keywords)
					hashSource += keyword;
			}
			if (serviceBindingInformation != null && serviceBindingInformation.Length > 0)
			{
				foreach (string sbi in serviceBindingInformation)
					hashSource += sbi;
			}
			return hashSource.GetHashCode();
		}

		/// <summary>
		/// Name of the class used in AD
		/// </summary>
		public string ClassName
		{
			get { return className; }
		}

		/// <summary>
		/// Name of the service as specified when creating the service in AD
		/// </summary>
		public string Name
		{
			get { return name; }
		}
		
		/// <summary>
		///	Optional keywords in the AD object
		/// </summary>
		public string[] Keywords
		{
			get { return keywords; }
		}
		
		/// <summary>
		/// Optional service binding info in the AD object
		/// </summary>
		public string[] ServiceBindingInformation
		{
			get { return serviceBindingInformation; }
		}

		/// <summary>
		/// Get the name of the computer the service is located on
		/// </summary>
		public string DnsName
		{
			get { return dnsName == null ? null : dnsName.ToUpper(); }
		}

		/// <summary>
		/// Get the creation time of the object in AD
		/// </summary>
		public DateTime CreatedTime
		{
			get { return createdTime; }
		}

		/// <summary>
		/// Get or set the proxy address for a node.
		/// </summary>
		public string ProxyAddress
		{
			get { return proxyAddress; }
			set { proxyAddress = value; }
		}

		/// <summary>
		/// Get or set the flags for a node.
		/// </summary>
		public int Flags
		{
			get { return flags; }
			set { flags = value; }
		}

        /// <summary>
        /// Get or set the Url for a node.
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

		/// <summary>
		/// This will connect to the local AD and add a service connection point for this service and server.
		/// </summary>
		/// <param name="name">Mandatory. The name of the service.</param>
		/// <param name="keywords">Optiona. Additional keywords.</param>
		public static string RegisterService(string name, string[] keywords, string[] serviceBindingInformation)
		{
			Tracer.LogEntrance();

			if (name == null || name.Length == 0)
				throw new ArgumentException("Mandatory value missing in argument", "name");
			
			string servicePath = "";
			DirectoryEntry diskEntry;

			try
			{
                
				servicePath = GetDistinguishedName(System.Environment.MachineName);
				
				if (Tracer.Enabled)
				{
				    Tracer.Log("Distinguished Name of the computer is '{0}'", servicePath);
				}

				diskEntry = new DirectoryEntry(servicePath);

				if (Tracer.Enabled)
				{
				    Tracer.Log("Created a new LDAP object with path '{0}'", diskEntry.Path);
				}

                //For using Win2003 or higher with Schema modifications for Windows XP computers.		
                    DirectoryEntry serviceEntry = null;
                    try
                    {
                        serviceEntry = diskEntry.Children.Find("cn=" + name, className);
                    }
                    catch
                    {
                    }

                    if (serviceEntry == null)
                    {
                        if (Tracer.Enabled)
                        {

                            Tracer.Log("No existing object found, it will be created.");
                        }
                        serviceEntry = diskEntry.Children.Add("cn=" + name, className);
                        serviceEntry.CommitChanges();
                        if (Tracer.Enabled)
				{
				    Tracer.Log ("New object saved");
				}
		}

                    UpdateDirectoryEntry(serviceEntry, keywords, serviceBindingInformation, ServiceConnectionPoint.UpdateOperation.Register);
                    Tracer.LogExit();
				return serviceEntry.NativeGuid;
            }
			catch(COMException comException)
			{
				throw new Exception(MessageFromCOMException(comException));
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		/// This will connect to the local AD and add a service connection point for this service and server using a GUID instead of name.
		/// </summary>
		/// <param name="guid">Mandatory. The GUID of the service connection point.</param>
		/// <param name="keywords">Optiona. Additional keywords.</param>
		public static void RegisterService(Guid guid, string[] keywords, string[] serviceBindingInformation)
		{
			try
			{
				string servicePath = "LDAP://<GUID=" + guid.ToString("N") + ">";
				if (Tracer.Enabled)
				{
				    Tracer.Log("GUID LDAP path is '{0}'", servicePath);
				}

				if (!DirectoryEntry.Exists(servicePath))
					throw new Exception(string.Format("Service connection point object with guid {0} does not exist", guid.ToString("N")));

				DirectoryEntry diskEntry = new DirectoryEntry(servicePath);
				if (Tracer.Enabled)
				{
				    Tracer.Log("Directory entry created using GUID syntax.");
				}

				//Getting the DN and moving the operation to a DN directory entry is necessary for now, because of the COMException 
				//thrown when trying to get the properties of the GUID directory entry object. 

				servicePath = "";
				servicePath = "LDAP://"+diskEntry.Properties["distinguishedName"].Value.ToString();
				if (Tracer.Enabled)
				{
				    Tracer.Log("DN LDAP path is '{0}'", servicePath);
				}

				diskEntry = new DirectoryEntry(servicePath);
				if (Tracer.Enabled)
				{
				    Tracer.Log("Directory entry created using DN syntax.");
				}
				UpdateDirectoryEntry(diskEntry, keywords, serviceBindingInformation, ServiceConnectionPoint.UpdateOperation.Register);
			}
			catch(COMException comException)
			{
				throw new Exception(MessageFromCOMException(comException));
			}
		}



		/// <summary>
		/// Removes a service connection point.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="keywords"></param>
		public static void UnregisterService(string name, string[] keywords, string[] serviceBindingInformation)
		{
			if (name == null || name.Length == 0)
				throw new ArgumentException("Mandatory value missing in argument", "name");

			string servicePath = "";
			DirectoryEntry diskEntry;

			try
			{


				servicePath = GetDistinguishedName(System.Environment.MachineName);
				diskEntry = new DirectoryEntry(servicePath);
				DirectoryEntry serviceEntry = diskEntry.Children.Find("cn=" + name, className);

				UnregisterService(new Guid(serviceEntry.NativeGuid), keywords, serviceBindingInformation);
			}
			catch(COMException comException)
			{
				throw new Exception(MessageFromCOMException(comException));
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Removes keywords and service binding info from a service connection point and deletes it when none remain
		/// </summary>
		/// <param name="guid"></param>
		public static void UnregisterService(Guid guid, string[] keywords, string[] serviceBindingInformation)
		{
			try
			{
				string servicePath = "LDAP://<GUID=" + guid.ToString("N") + ">";

				if (!DirectoryEntry.Exists(servicePath))
					throw new Exception(string.Format("Service connection point object with guid {0} does not exist", guid));

				DirectoryEntry diskEntry = new DirectoryEntry(servicePath);
				// As in RegisterService, the properties are read and changed on the DN directory entry.
				diskEntry = new DirectoryEntry("LDAP://" + diskEntry.Properties["distinguishedName"].Value.ToString());
				UpdateDirectoryEntry(diskEntry, keywords, serviceBindingInformation, ServiceConnectionPoint.UpdateOperation.Unregister);

				// Only delete the service if all keywords and service binding information has been removed
				if (diskEntry.Properties["keywords"].Count == 0 && diskEntry.Properties["serviceBindingInformation"].Count == 0)
				{
					diskEntry.DeleteTree();
				}
			}
			catch(COMException comException)
			{
				throw new Exception(MessageFromCOMException(comException));
			}
		}

		/// <summary>
		/// Returns an array of this class for each service found based on the search filter
		/// </summary>
		/// <param name="name">Specify service name, * works</param>
		/// <param name="keywords">Specify zero or more keywords for the services</param>
		/// <returns></returns>
		public static ServiceConnectionPoint[] Find(string name, string[] keywords, string[] serviceBindingInformation)
		{
			string searchName = "";
			string searchKeywords = "";
			string searchServiceBindings = "";

			DirectorySearcher searcher = new DirectorySearcher("GC:");
			SearchResultCollection result = null;
			try
			{

			if (name != null && name.Length > 0)
				searchName = "(cn=" + EscapeFilterValue(name) + ")";

			if (keywords != null && keywords.Length > 0)
			{
				foreach (string keyword in keywords)
					searchKeywords = searchKeywords + "(keywords=" + EscapeFilterValue(keyword) + ")";
			}

			if (serviceBindingInformation != null && serviceBindingInformation.Length > 0)
			{
				foreach (string sbi in serviceBindingInformation)
					searchServiceBindings = searchServiceBindings + "(serviceBindingInformation=" + EscapeFilterValue(sbi) + ")";
			}

			// The search attribute is case insensitive
			searcher.Filter = "(&(objectCategory=serviceConnectionPoint)" + searchName + searchKeywords + searchServiceBindings + ")";

			result = searcher.FindAll();

			if (result.Count > 0)
			{
				ArrayList returnCollection = new ArrayList();
				for (int i = 0; i < result.Count; i++)
				{
					try
					{
						using (DirectoryEntry entry = result[i].GetDirectoryEntry())
							returnCollection.Add(new ServiceConnectionPoint(entry));
					}
					catch {}
				}
				if (returnCollection.Count > 0)
					return (ServiceConnectionPoint[])returnCollection.ToArray(typeof(ServiceConnectionPoint));
				else
					throw new Exception(string.Format("No computers with service {0} found", name));
			}
			else
			{
				throw new Exception(string.Format("No computers with service {0} found", name));
			}
			}
			finally
			{
				if (result != null)
					result.Dispose();
				searcher.Dispose();
			}
		}

		/// <summary>
		/// Escapes the characters that would change the structure of an LDAP filter; the * wildcard is kept.
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			if (value == null)
				return value;
			return value.Replace("\\", "\\5c").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
		}

		
		/// <summary>
		/// Returns the object class name of a service connection point.
		/// </summary>
		public static string ScpSchemaClassName
		{
			get { return className; }
		}

		
		/// <summary>
		/// Updates the directory entry with the necessary properties
		/// </summary>
		/// <param name="scpDirEntry"></param>
		/// <param name="keywords"></param>
		/// <param name="serviceBindingInformation"></param>
		/// <param name="opType">Register adds missing values, Unregister removes existing values</param>
		private static void UpdateDirectoryEntry(DirectoryEntry scpDirEntry, string[] keywords, string[] serviceBindingInformation, UpdateOperation opType)
		{
			Tracer.LogEntrance();

			int i = 0;

			if (Tracer.Enabled)
			{
			    Tracer.Log("Path to the SCP of object is '{0}'.", scpDirEntry.Path);
			}
			
			// Add service connection point properties as necessary
			if (keywords != null)
			{
				for (i = 0; i < keywords.Length; i++)
				{
					if (opType == UpdateOperation.Register)
					{
						if (!scpDirEntry.Properties["keywords"].Contains(keywords[i]))
						{
							scpDirEntry.Properties["keywords"].Add(keywords[i]);
							scpDirEntry.CommitChanges();
						}
					}
					else
					{
						if (scpDirEntry.Properties["keywords"].Contains(keywords[i]))
						{
							scpDirEntry.Properties["keywords"].Remove(keywords[i]);
							scpDirEntry.CommitChanges();
						}
					}
				}
			}
			if (serviceBindingInformation != null)
			{
				for (i = 0; i < serviceBindingInformation.Length; i++)
				{
					if (opType == UpdateOperation.Register)
					{
						if (!scpDirEntry.Properties["serviceBindingInformation"].Contains(serviceBindingInformation[i]))
						{
							scpDirEntry.Properties["serviceBindingInformation"].Add(serviceBindingInformation[i]);
							scpDirEntry.CommitChanges();
						}
					}
					else
					{
						if (scpDirEntry.Properties["serviceBindingInformation"].Contains(serviceBindingInformation[i]))
						{
							scpDirEntry.Properties["serviceBindingInformation"].Remove(serviceBindingInformation[i]);
							scpDirEntry.CommitChanges();
						}
					}
				}
			}

            //For using Win2003 or higher with Schema modifications for Windows XP computers.
            scpDirEntry.Properties["serviceDNSName"].Clear();
            scpDirEntry.CommitChanges();

            string hostName = (string)scpDirEntry.Parent.Properties["dNSHostName"].Value;
            if (Tracer.Enabled)
            {
                Tracer.Log("Host name for the server is'{0}'.", hostName);
            }
            scpDirEntry.Properties["serviceDNSName"].Add(hostName);
            scpDirEntry.Properties["serviceDNSNameType"].Clear();
            scpDirEntry.CommitChanges();
            scpDirEntry.Properties["serviceDNSNameType"].Add("A");
            scpDirEntry.CommitChanges();

			scpDirEntry.Close();
			Tracer.LogExit();
		}

		/// <summary>
		/// Gets the distingished name of a computer by looking it up in the global catalog based on domain DN
		/// </summary>
		/// <param name="computer">The computer to look for</param>
		/// <returns>The LDAP path to the entry for the computer</returns>
		private static string GetDistinguishedName(string computer)
		{
			Tracer.LogEntrance();

			string domainDistinguishedName = GetDomainDistinguishedName();

			if (Tracer.Enabled)
			{
			    Tracer.Log("Domain DN name is '{0}'", domainDistinguishedName);
			}

			DirectorySearcher searcher = new DirectorySearcher(domainDistinguishedName);
			//No GC search! Watch out for latency! Requires that machine is part of domain.

			string searchString = string.Format("(&(objectCategory=computer)(cn={0}))", computer);

			if (Tracer.Enabled)
			{
			    Tracer.Log("Search string to use is '{0}'", searchString);
			}

			searcher.Filter = searchString;

			SearchResult result;
			try
			{
				result = searcher.FindOne();
			}
			finally
			{
				searcher.Dispose();
			}

			if (result != null)
			{
				if (Tracer.Enabled)
				{
				    Tracer.Log("Found a computer with the path '{0}'.", result.Path);
				}
				Tracer.LogExit();
				return result.Path;
			}
			else
			{
				if (Tracer.Enabled)
				{
				    Tracer.Log("No computer with name '{0}' was found in the domain '{1}'.", 
						computer.ToUpper(), domainDistinguishedName);
				}
				Tracer.LogExit();
				throw new Exception(string.Format("Computer {0} not found in {1}", 
					computer.ToUpper(), domainDistinguishedName));
			}
		}
		
		/// <summary>
		/// Gets the DN of the domain currently active
		/// </summary>
		/// <returns>The LDAP path to the domain</returns>
		private static string GetDomainDistinguishedName()
		{
			string domainPath;
			using (DirectoryEntry rootDSE = new DirectoryEntry("LDAP://RootDSE"))
			{
				// Requires that machine is part of and connected to domain

				domainPath = "LDAP://"  + rootDSE.Properties["defaultNamingContext"].Value;
			}
			return domainPath.ToUpper();
		}


		private static string MessageFromCOMException(COMException exception)
		{
			string strMessage = string.Format("{0} ({1})", exception.Message, exception.ErrorCode.ToString("X8"));
			strMessage = strMessage.Replace("\n", "");
			strMessage = strMessage.Replace("\r", "");
			return strMessage;
		}
	}
}
