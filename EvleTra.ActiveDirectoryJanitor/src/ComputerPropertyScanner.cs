/*
 * Reads properties of one computer object in the directory and adds checks made over the network.
 * Plain attributes come straight from the inherited DirectoryEntry, giving "" or 0 when an
 * attribute has no value. lastLogon and logonCount are gathered from the active domain controllers
 * by LoadDistributedValues on first access, then cached in fields that the three distributed
 * getters share. Ping resolves the host and echoes its addresses in turn, caches the result and
 * copies the outcome to the inherited Online flag. The MSMQ and CaltaFen checks look for child
 * containers under the computer object, and MSMQServers combines MSMQInstalled, Ping and a remote
 * registry read.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// This class scans computer objects
	/// </summary>
	internal class ComputerPropertyScanner : PropertyScannerBase
	{

		public ComputerPropertyScanner(AdObjectName scanObject, int dcRetryCount) : base(scanObject, dcRetryCount)
		{
		}
    
        #region Non-distributed values
        /// <summary>
        /// The single-valued attributes follow one pattern: the first value of the property, or an
        /// empty string when this object has no value for it, so callers test for "" rather than
        /// null.
        /// </summary>
        public string DNSHostName
        {
            get 
            { 
                if ( this.DirectoryEntry.Properties["dNSHostName"].Count != 0 )
                {  
                    return this.DirectoryEntry.Properties["dNSHostName"][0].ToString();
                }
                return "";
            }
        }

	    public string DNSIPAdresses
	    {
		    get
		    {
			    string ret = "";
			    string hostname = DNSHostName;
			    if (hostname != "")
			    {
				    try
				    {
					    System.Net.IPHostEntry iphe = System.Net.Dns.GetHostByName(hostname);
					    foreach (System.Net.IPAddress ipa in iphe.AddressList)
					    {
						    // The first address is taken bare so the separator appears only
						    // between entries.
						    if (ret == "")
						    {
							    ret = ipa.ToString();
						    }
						    else 
						    {
							    ret += "; " + ipa.ToString();
						    }
					    }
				    }
				    catch
				    {
					    ret = "Not in DNS";
				    }
			    }
			    return ret;
		    }
	    }


        public string SAMAccountName
        {
            get 
            {
                if ( this.DirectoryEntry.Properties["sAMAccountName"].Count != 0 )
                {  
                    return this.DirectoryEntry.Properties["sAMAccountName"][0].ToString();
                }
                return "";
            }
        }
        
        public string OsVersion
        {
	        get 
	        {
		        if ( this.DirectoryEntry.Properties["operatingSystem"].Count != 0 )
		        {  
			        return this.DirectoryEntry.Properties["operatingSystem"][0].ToString();
		        }
		        return "";
	        }
        }

        public string OsSP
        {
            get 
            {
                if ( this.DirectoryEntry.Properties["operatingSystemServicePack"].Count != 0 )
                {  
                    return this.DirectoryEntry.Properties["operatingSystemServicePack"][0].ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Returns the raw flags value converted to int, or 0 when the attribute is absent, so 0
        /// does not tell "no flags set" apart from "attribute missing".
        /// </summary>
        public int UserAccountControl
        {
            get 
            {
                if ( this.DirectoryEntry.Properties["userAccountControl"].Count != 0 )
                {  
                    return Convert.ToInt32(this.DirectoryEntry.Properties["userAccountControl"][0]);
                }
                return 0;
            }
        }
        #endregion

        #region Distributed values
        /// <summary>
        /// Set in the finally block of LoadDistributedValues, so a failed load is not repeated by
        /// later getter calls; it stays false only when no active domain controller is enumerated,
        /// in which case each getter call loads again.
        /// </summary>
        private bool distributedValuesLoaded = false;
        /// <summary>
        /// Holds the message from the last domain controller that could not be opened; any such
        /// failure makes all three distributed getters throw.
        /// </summary>
        private string distributedError = "";
        /// <summary>
        /// These two hold errors from reading one attribute on a DC that did open, and they block
        /// only the getters that depend on that attribute.
        /// </summary>
        private string distributedErrorLastLogon = "";
        private string distributedErrorLogonCount = "";

        /// <summary>
        /// Filled by LoadDistributedValues only when the matching error strings are empty;
        /// otherwise they keep their defaults and the getters throw instead of returning them.
        /// </summary>
        private DateTime lastLogon;
        private int logonCount;
        private string lastLogonServer;

        /// <summary>
        /// Loads on first access, then checks the general DC error before the attribute-specific
        /// one, so when both are set the caller sees the general message.
        /// </summary>
        public DateTime LastLogon
        {
            get
            {
                if ( !distributedValuesLoaded )
                {
                    LoadDistributedValues();
                }
                if ( distributedError != "" )
                {
                    throw new Exception( distributedError );
                }

                if ( distributedErrorLastLogon != "" )
                {
                    throw new Exception( distributedErrorLastLogon );
                }
                return this.lastLogon;
            }
        }

        /// <summary>
        /// Same load-then-check order as LastLogon, but gated on the logonCount error rather than
        /// the lastLogon one.
        /// </summary>
        public int LogonCount
        {
            get
            {
                if ( !distributedValuesLoaded )
                {
                    LoadDistributedValues();
                }
                if ( distributedError != "" )
                {
                    throw new Exception( distributedError );
                }
                if ( distributedErrorLogonCount != "" )
                {
                    throw new Exception( distributedErrorLogonCount );
                }
                return this.logonCount;
            }
        }
        /// <summary>
        /// Shares the lastLogon error check because the server name is recorded in the same step
        /// that finds the newest lastLogon value.
        /// </summary>
        public string LastLogonServer
        {
            get
            {
                if ( !distributedValuesLoaded )
                {
                    LoadDistributedValues();
                }
                if ( distributedError != "" )
                {
                    throw new Exception( distributedError );
                }
                if ( distributedErrorLastLogon != "" )
                {
                    throw new Exception( distributedErrorLastLogon );
                }
                return this.lastLogonServer;
            }
        }

        #endregion
      
        #region Ping
        private bool pingLoaded = false;
        private PingResult ping;
        /// <summary>
        /// Computed once per instance; later reads return the cached PingResult even if the host's
        /// state has changed since.
        /// </summary>
        public PingResult Ping
        {
            get
            {
                if ( pingLoaded == false )
                {
                    ping = new PingResult();
                    string computerName = this.DNSHostName;

                    // Falls back to the common name when no DNS host name is stored; with neither,
                    // the result stays as freshly constructed and no network call is made.
                    if ( computerName == "" )
                        computerName = this.CN;
                
                    if ( computerName != "" )
                    {
	                System.Net.IPHostEntry  iphe = null;
			try
			{                       
				// A lookup failure leaves iphe null, which marks the result offline with "Not in
				// DNS" and skips the echo loop.
				iphe = System.Net.Dns.GetHostByName( computerName );
			}
			catch
			{
				ping.online = false;
				ping.errorMessage = "Not in DNS";
			}

			if ( iphe != null )
			{
		                // Addresses are tried in order and the loop stops at the first echo that
		                // succeeds; when all fail, errorMessage holds the message from the last
		                // address tried.
		                foreach( System.Net.IPAddress ipa in iphe.AddressList)
		                {
		                    try
		                    {
		                        ping.pingTime = DalnoVik.Net.Icmp.Icmp.Echo( ipa, 255, 5000 );
		                        ping.online = true;
		                        break;
		                    }
		                    catch (System.Net.Sockets.SocketException err)
		                    {
		                        // Native socket codes 10013 and 10060 get the short messages
		                        // below; any other socket error keeps the exception's own text.
		                        switch(err.NativeErrorCode)
		                        {
		                            case 10013:
		                                ping.online = false;
		                                ping.errorMessage = "Permission denied";
		                                break;
		                            case 10060:
		                                ping.online = false;
		                                ping.errorMessage = "Timeout";
		                                break;
		                            default:
		                                ping.online = false;
		                                ping.errorMessage = err.Message;
		                                break;
		                        }

                                                
		                    }
		                    catch( Exception err)
		                    {
		                        ping.online = false;
		                        ping.errorMessage = err.Message;
		                    }
		                }
			}
                    }
                
                    // Marked loaded whether or not the host answered, so a failed ping is not
                    // repeated on later reads.
                    pingLoaded = true; 

                    // Copies the outcome to the inherited Online flag, which is therefore updated
                    // only by this first computation.
                    this.Online = ping.online;
                }

                return ping;
            }
        }

        #endregion

        #region MSMQ
        private bool hasMSMQLoaded = false;
        private bool hasMSMQ;

        /// <summary>
        /// Looks for a child named CN=msmq under the computer object and caches the answer. A COM
        /// error with code 80072030 counts as "not present". Any other COM error is rethrown before
        /// the cache flag is set, so the next read tries again.
        /// </summary>
        public bool MSMQInstalled
        {
            get 
            {
                if ( this.hasMSMQLoaded )
                {
                    return hasMSMQ;
                }

                this.hasMSMQ = false;
                System.DirectoryServices.DirectoryEntry infoContainer = null; 
                try
                {
                    infoContainer = DirectoryEntry.Children.Find( "CN=msmq" );
                }
                catch(System.Runtime.InteropServices.COMException err)
                {
                    if ( err.ErrorCode.ToString("X") != "80072030" ) // The object does not exist
                    {
                        throw;
                    }   
                }

                if ( infoContainer != null )
                {
                    this.hasMSMQ = true;
                }

                this.hasMSMQLoaded = true;

                return hasMSMQ;
            }
        }
        
        /// <summary>
        /// Finds the CN=msmq child again and returns its whenCreated value as a string. Returns ""
        /// when MSMQInstalled is false, when the container is not found on this second lookup, or
        /// when whenCreated has no value.
        /// </summary>
        public string MSMQInstalldate
        {
            get
            {
                if ( this.MSMQInstalled )
                {
                    string ret = "";
                    System.DirectoryServices.DirectoryEntry infoContainer = null; 
                    try
                    {
                        infoContainer = DirectoryEntry.Children.Find( "CN=msmq" );
                    }
                    catch(System.Runtime.InteropServices.COMException err)
                    {
                        if ( err.ErrorCode.ToString("X") != "80072030" ) // The object does not exist
                        {
                            throw;
                        }   
                    }
                   
                    if ( infoContainer != null )
                    {
                        if ( infoContainer.Properties.Contains("whenCreated"))
                        {
                            if (infoContainer.Properties["whenCreated"].Count != 0)
                            {
                                ret = infoContainer.Properties["whenCreated"][0].ToString();
                            }
                        }
                    }
                   
                    return ret;
                }
                return "";
            }
        }
        #endregion

        #region SpecOps
        private bool hasSpecOpsLoaded = false;
        private bool hasSpecOps;
        /// <summary>
        /// Needs two levels: the CN=msmq child and, inside it, a CN=SpecOpsC child. A missing level
        /// yields false. The result is cached as in MSMQInstalled, with the same not-found code
        /// handling at each level.
        /// </summary>
        public bool CaltaFenInstalled
        {
            get 
            {
                if ( this.hasSpecOpsLoaded )
                {
                    return hasSpecOps;
                }

                this.hasSpecOps = false;
                

                System.DirectoryServices.DirectoryEntry infoContainer = null;
                try
                {
                    infoContainer = DirectoryEntry.Children.Find( "CN=msmq" );
                }
                catch(System.Runtime.InteropServices.COMException err)
                {
                    if ( err.ErrorCode.ToString("X") != "80072030" ) // The object does not exist
                    {
                        throw;
                    }   
                }

                if ( infoContainer != null )
                {
                    System.DirectoryServices.DirectoryEntry specOpsContainer = null; 
                    try
                    {
                        specOpsContainer = infoContainer.Children.Find( "CN=SpecOpsC" );
                    }
                    catch(System.Runtime.InteropServices.COMException err)
                    {
                        if ( err.ErrorCode.ToString("X") != "80072030" ) // The object does not exist
                        {
                            throw;
                        }   
                    }
                    if ( specOpsContainer != null )
                    {
                        hasSpecOps = true;
                    }
                }

                this.hasSpecOpsLoaded = true;

                return hasSpecOps;
            }
        }
     

        /// <summary>
        /// Repeats the two-level lookup without the not-found handling used in CaltaFenInstalled,
        /// relying on that check having just found both containers; returns whenCreated of the
        /// inner container, or "".
        /// </summary>
        public string CaltaFenInstalledDate
        {
            get
            {
                if ( this.CaltaFenInstalled )
                {
                    string ret = "";
                    System.DirectoryServices.DirectoryEntry infoContainer = DirectoryEntry.Children.Find( "CN=msmq" );
                    if ( infoContainer != null )
                    {

                        System.DirectoryServices.DirectoryEntry specOpsContainer = infoContainer.Children.Find( "CN=SpecOpsC" );
                        if ( specOpsContainer != null && specOpsContainer.Properties["whenCreated"].Count != 0 )
                        {
                            ret = specOpsContainer.Properties["whenCreated"][0].ToString();
                        }
                    }
                    return ret;
                }
                return "";
            }
        }

        /// <summary>
        /// Reads the MQISServer value from the computer's remote registry under the MSMQ
        /// MachineCache key. Returns "" when MSMQ is not installed, when there is no DNS host name
        /// or when the key is missing. Returns "(Offline)" when Ping reports the host down, and "No
        /// values found" when the key exists without the value.
        /// </summary>
        public string MSMQServers
        {
            get
            {
                string ret = "";

                bool isOnline = false;
                // If Ping throws, the host is treated as online so the registry read is still
                // attempted.
                try
                {
                    isOnline = Ping.online;
                }
                catch
                {
                    isOnline = true;
                }

                if ( this.MSMQInstalled )
                {
                    if ( isOnline )
                    {
                        if ( DNSHostName != "")
                        {
                            Microsoft.Win32.RegistryKey key = null;
                            Microsoft.Win32.RegistryKey baseKey = null;
                            try
                            {
                                // Connects by DNSHostName rather than CN, so a computer that has
                                // only a common name gets "" here even though Ping may reach it.
                                baseKey = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, DNSHostName);
                                if ( baseKey != null )
                                {
                                    key = baseKey.OpenSubKey( "Software\\Microsoft\\MSMQ\\Parameters\\MachineCache" );
                                    if ( key != null )
                                    {
                                        ret = key.GetValue("MQISServer", "No values found").ToString();
                                    } 
                                }
                            }
                            catch(System.Security.SecurityException)
                            {
                                // Registry permission failures surface as a plain Exception with a
                                // fixed message; other exceptions from the remote open pass
                                // through unchanged.
                                throw new Exception("Access denied");
                            }
                            finally
                            {
                                // Both handles are closed on every path, including the rethrow
                                // above.
                                if ( baseKey != null )
                                {
                                    baseKey.Close();
                                }
                                if ( key != null ) 
                                { 
                                    key.Close(); 
                                }
                            }
                        } 
                    }
                    else 
                    {
                        ret = "(Offline)";
                    }
                }
                else 
                {
                    ret = "";
                }
                return ret;
            }
        }
        #endregion
    
        /// <summary>
        /// Queries this object on each active domain controller, because lastLogon and logonCount
        /// are kept separately by each DC. The newest lastLogon across DCs wins and logonCount
        /// values are summed. Example: DC A reports lastLogon 100 and logonCount 3, DC B reports
        /// 250 and 5; the result is lastLogon 250 from server B and logonCount 8. Each DC's success
        /// or failure counter is incremented once per pass.
        /// </summary>
        private void LoadDistributedValues()
        {
            Tracer.LogEntrance( "Computer: " + this.LdapPath  );

            long foundLastLogon     = 0;
            int logonCountResult = 0;
            string foundLastLogonServer = "";
          
            distributedError = "";

            // Update last logon time
            string dcName = "";
            bool success = false;
            System.DirectoryServices.DirectoryEntry dcScanEntry = null;
            foreach( AdjDomainController dc in Domain.ActiveDomainControllers )
            {   
                dcName = dc.Name;
                success = true;
                try
                {
                    dcScanEntry = null; 
                    try
                    {
                        // Binds to the same distinguished name through one specific DC so that
                        // DC's own copy of the attributes is read. Both failure paths mark the DC
                        // failed, record the message in distributedError and move on to the next
                        // DC; the finally block still runs for them.
                        dcScanEntry = this.OpenObjectInAd( "LDAP://" + dcName + "/" + DistinguishedName);
                    }
                    catch(System.Runtime.InteropServices.COMException err)
                    {
                        success = false;
                        if ( err.ErrorCode == -2147016646) // Server is not on-line
                        {
                            distributedError = String.Format("DC {0} not responding, distributed values not displayed", dcName);
                            continue;
                        }
                        else
                        {
                            distributedError =  String.Format("DC {0} Error, distributed values not displayed. \"{1}\"", dcName, err.Message);
                            continue;
                        }
                    }
                    catch(System.Exception err)
                    {
                        success = false;
                        distributedError =  String.Format("DC {0} Error, distributed values not displayed. \"{1}\"", dcName, err.Message);
                        continue;
                    }
            
                    if ( success )
                    { 
                        try
                        {
                            // Replaces the running maximum only when the new value is strictly
                            // greater, so on a tie the DC found first keeps the server name, and a
                            // DC without lastLogon is skipped. If no DC has a value, the server
                            // stays "" and lastLogon is converted from 0.
                            if ( dcScanEntry.Properties.Contains("lastLogon") && foundLastLogon < ConvertAdLargeIntPropertyToInt64(dcScanEntry.Properties["lastLogon"]))
                            {
                                foundLastLogonServer = dcName;
                                foundLastLogon = ConvertAdLargeIntPropertyToInt64(dcScanEntry.Properties["lastLogon"]);
                            }
                        }
                        catch(System.Exception err)
                        {
                            distributedErrorLastLogon =  String.Format("DC Error {0} \"{1}\")", dcName, err.Message); 
                        }
                        try
                        {
                            if ( dcScanEntry.Properties.Contains("logonCount"))
                            {
                                // Adds this DC's count; a conversion failure records an attribute
                                // error but keeps what other DCs added.
                                logonCountResult += Convert.ToInt32(dcScanEntry.Properties["logonCount"].Value);
                            }
                        }
                        catch(System.Exception err)
                        {
                            distributedErrorLogonCount =  String.Format("DC Error {0} \"{1}\")", dcName, err.Message); 
                        }
                    }
                }
                catch(System.Runtime.InteropServices.COMException err)
                { 
                    success = false;
                    if ( err.ErrorCode == -2147016646) // Server is not on-line
                    {
                        distributedError = String.Format("UNKNOWN (DC {0} not responding)", dcName);
                        continue;
                    }
                    else
                    {
                        distributedError =  String.Format("DC Error {0} \"{1}\")", dcName, err.Message);
                        continue;
                    }
                }
                catch(Exception err)
                {
                    success = false;
                    distributedError = String.Format("DC Error {0} \"{1}\")", dcName, err.Message); 
                    continue;
                }
                finally
                {
                    // Runs for every DC, including those left through continue, so the load counts
                    // as done after the first DC; each DC's entry is disposed and its outcome
                    // tallied exactly once.
                    this.distributedValuesLoaded = true;

                    if ( dcScanEntry != null )
                        dcScanEntry.Dispose();

                    if ( success )
                        dc.IncrementSuccess();
                    else
                        dc.IncrementFailure();
                }
            }

            // Results are published only when every DC opened; otherwise the fields keep their
            // defaults and the getters throw distributedError.
            if ( distributedError == "" )
            {
                if ( distributedErrorLogonCount == "" )
                    this.logonCount = logonCountResult;

                if ( distributedErrorLastLogon == "" )
                {
                    this.lastLogonServer = foundLastLogonServer;
                    this.lastLogon = ConvertLongToDateTime( foundLastLogon );
                }
            }
            
            Tracer.LogExit();
        }

        /// <summary>
        /// Searches for a computer whose dNSHostName equals the given name and returns its path, or
        /// "" when none matches; no SearchRoot is set, so the searcher uses its default root.
        /// </summary>
        public static string FQDNToLDAP(string fqdn)
        {
            System.DirectoryServices.DirectorySearcher searcher = new System.DirectoryServices.DirectorySearcher();
            searcher.Filter = "(&(objectCategory=computer)(dNSHostName=" + EscapeLdapFilterValue(fqdn) + "))";

            System.DirectoryServices.SearchResult result = searcher.FindOne();
            if ( result == null )
                return "";

            return result.Path;
        }

        private static string EscapeLdapFilterValue(string value)
        {
            if ( value == null )
                return "";

            // Backslash is replaced first so the backslashes added by the later replacements are
            // not escaped again; e.g. "a*b" becomes "a\2ab" and "(x)" becomes "\28x\29". A null
            // value becomes "".
            return value.Replace("\\", "\\5c")
                        .Replace("*", "\\2a")
                        .Replace("(", "\\28")
                        .Replace(")", "\\29")
                        .Replace("\0", "\\00");
        }

        /// <summary>
        /// Returns the Domain property of the first Win32_ComputerSystem instance reported by WMI,
        /// or "" when the query returns none; the loop body returns on its first pass.
        /// </summary>
        public static string GetLocalComputerDomain()
        {
            System.Management.ManagementClass computerSystem = new System.Management.ManagementClass("Win32_ComputerSystem");

            System.Management.ManagementObjectCollection computerSystemCollection = computerSystem.GetInstances();

            foreach( System.Management.ManagementObject computer in computerSystemCollection)
            {
                return computer["Domain"].ToString();
            }
            return "";
        }
    }
}
