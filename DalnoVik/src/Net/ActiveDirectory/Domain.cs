using System;
using System.DirectoryServices;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using DalnoVik.Diagnostics;

namespace DalnoVik.Net.ActiveDirectory {
    /// <summary>
    /// The domain object class.
    /// Was migrated from a C++ project, so most API function calls are done C++ style (we've kept the syntax).
    /// </summary>
    public class Domain : ADContainer {
        #region Constructors, Dcstructors
        /// <summary>
        /// Cache for ShortName. The empty string marks a value not yet computed, so it is filled on
        /// first read and reused afterwards.
        /// </summary>
        private string shortName = "";
        /// <summary>
        /// Name is the DNS-style domain name. Every factory method here passes the same value that
        /// was used to build the LDAP path.
        /// </summary>
        public Domain(string ldapPath, string name)
            : base(ldapPath, name, "Domain", null) {
        }

        #endregion

        /// <summary>
        /// A domain is its own root domain.
        /// </summary>
        public override Domain RootDomain {
            get {
                return this;
            }
        }

        #region Static methods

        /// <summary>
        /// Process-wide cache of trusted domains. It stays null until an enumeration succeeds and
        /// is reset to null on failure, so a later call retries instead of returning a half-built
        /// list.
        /// </summary>
        private static ArrayList Domains = null;

        /// <summary>
        /// After the first success, each call returns the same ArrayList instance without
        /// contacting the directory, so any change a caller makes to the list is seen by every
        /// later caller.
        /// </summary>
        public static ArrayList GetAllTrustedDomains() {
            Tracer.LogEntrance();
            if (Domains == null) {
                Domains = new ArrayList();
                try {
                    IntPtr pDTArray = IntPtr.Zero;
                    uint cDomains;
                    // The flags combine to 0x01 | 0x02 | 0x08 | 0x20 = 0x2B (43): domains in the
                    // forest, domains trusted directly in either direction, and the primary
                    // domain.
                    int d = (int)(DomainTrustType.InForest | DomainTrustType.DirectOutbound | DomainTrustType.Primary | DomainTrustType.DirectInbound);

                    // A null computer name queries the local machine. The call allocates one
                    // contiguous native array of cDomains DS_DOMAIN_TRUSTS records and returns its
                    // start in pDTArray.
                    int dwResult = DsEnumerateDomainTrusts(null, (uint)d, out pDTArray, out cDomains);

                    // The return value is itself the Win32 error code. Throwing here sends control
                    // to the outer catch, which clears the cache and rethrows.
                    if (dwResult != 0) {
                        throw new Win32Exception(dwResult, "Error Enumerating Trusts");
                    }

                    // pDTArray is moved forward record by record below, so the original start is
                    // kept here. The buffer must be freed through this pointer, not the moved one.
                    IntPtr bufferStart = pDTArray;
                    try {
                        DS_DOMAIN_TRUSTS domainTrust = new DS_DOMAIN_TRUSTS();
                        string LDAPPath;
                        string domainName;

                        // Byte size of one native record, used as the stride for stepping from one
                        // array element to the next.
                        int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(DS_DOMAIN_TRUSTS));
                        for (int tr = 0; tr <= cDomains - 1; tr++) {
                            // Read data into structure
                            try {
                                // Copies the record at the current position into the managed
                                // struct, turning its string pointers into managed strings.
                                domainTrust = (DS_DOMAIN_TRUSTS)Marshal.PtrToStructure(pDTArray, 
                                                        typeof(DS_DOMAIN_TRUSTS));

                                // Always prefer DNS style name
                                if (domainTrust.DnsDomainName != null) {
                                    domainName = domainTrust.DnsDomainName;
                                    if (Tracer.Enabled) {
                                        Tracer.Log("DnsDomainName is '{0}'", domainName);
                                    }
                                } else {
                                    if (Tracer.Enabled) {
                                        Tracer.Log("DnsDomainName is null, NetBIOS name is '{0}' it will be converted.", 
                                                    domainTrust.NetbiosDomainName);
                                    }
                                    // When the trust has no DNS name, the NetBIOS name is
                                    // translated so that an LDAP path can still be built for the
                                    // domain.
                                    domainName = ConvertNetBiosToFqdnDomainName(domainTrust.NetbiosDomainName);
                                    if (Tracer.Enabled) {
                                        Tracer.Log("DnsDomainName is '{0}'", domainName);
                                    }
                                }

                                LDAPPath = "LDAP://" + domainName + "/DC=" + domainName.Replace(".", ",DC=");
                                Domains.Add(new Domain(LDAPPath, domainName));
                            } catch (Exception e) {
                                // A failure on one record only skips that domain. The pointer is
                                // still advanced after this catch, so the following records are
                                // read from the right place.
                                if (Tracer.Enabled) {
                                    Tracer.Log("Could not enumerate domain {0}, this is most likely a NT 4 domain. Exception is '{1}'", 
                                                tr, e.Message);
                                }
                            }
                            // Move ptr
                            pDTArray = new IntPtr(pDTArray.ToInt64() + size);
                        }
                    } finally {
                        // Runs whether the loop finished or threw, and before the outer catch, so
                        // the native buffer is released exactly once in either case.
                        if (bufferStart != IntPtr.Zero) {
                            NetApiBufferFree(bufferStart);
                        }
                        pDTArray = IntPtr.Zero;
                    }
                } catch (Exception e) {
                    // Clearing the cache on any error makes the next call enumerate again rather
                    // than reuse a partial list.
                    Domains = null;
                    Logger.LogExceptionToEventLog(e);
                    Tracer.LogExit("Rethrowing exception");
                    throw;
                }
            }

            Tracer.LogExit();
            return Domains;
        }

        public static Domain GetCurrentUsersDomain() {
            string domainName = "";

            // Capacity in characters. GetUserNameEx reads it as the buffer size and writes back
            // either the length written or the length it needs.
            int buffSize = 255;
            StringBuilder buff = new StringBuilder(buffSize);

            if (GetUserNameEx(ExtendedNameFormat.NameDnsDomain, buff, ref buffSize) == 0) {
                // Error 234 means the buffer was too small, and buffSize then holds the required
                // size, so the call is made once more. Any other error, or a second failure, is
                // thrown as Win32Exception carrying the last error code.
                if (Marshal.GetLastWin32Error() == 234) {
                    // The size of the buffer is too small.
                    if (GetUserNameEx(ExtendedNameFormat.NameDnsDomain, buff, ref buffSize) == 0) {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                } else {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }

            // The name of the domain
            domainName = buff.ToString();
            // A string with no backslash has no domain part and is reported as an error rather
            // than guessed at.
            int index = domainName.IndexOf('\\');
            if (index == -1) {
                throw new Exception("No Domain could be found for the current user, the User Name string is '" +
                                    domainName + "'.");
            }

            domainName = domainName.Substring(0, index);

            string path = DomainDnsNameToLdapPath(domainName);
            Tracer.Log("Path to user's domain is " + path);

            return new Domain(path, domainName);
        }
        private static string DomainDnsNameToLdapPath(string domainName) {
            string[] ss = domainName.Split(".".ToCharArray());

            StringBuilder tempPath = new StringBuilder("LDAP://" + domainName + "/");
            foreach (string s in ss) {
                tempPath.AppendFormat("DC={0},", s);
            }

            // Split returns at least one element and each appended component ends with a comma, so
            // the last character here is always a comma.
            tempPath.Remove(tempPath.Length - 1, 1);

            return tempPath.ToString();
        }

        /// <summary>
        /// Queries the system and builds a new Domain on every call. Nothing is cached.
        /// </summary>
        public static string GetLocalDomainName() {
            return GetCurrentUsersDomain().Name;
        }

        /// <summary>
        /// Uses the same retry-on-234 pattern as GetCurrentUsersDomain. The result is the plain DNS
        /// domain with no user part, so nothing needs to be split off.
        /// </summary>
        public static Domain GetCurrentComputersDomain() {
            int bufferSize = 255;
            StringBuilder nameBuffer = new StringBuilder(bufferSize);

            if (GetComputerNameEx(ComputerNameFormats.ComputerNameDnsDomain, nameBuffer, ref bufferSize) == 0) {
                if (Marshal.GetLastWin32Error() == 234) {
                    // The size of the buffer is too small.
                    if (GetComputerNameEx(ComputerNameFormats.ComputerNameDnsDomain, nameBuffer, ref bufferSize) == 0) {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                } else {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }

            // The name of the domain
            string domainName = nameBuffer.ToString();
            string path = DomainDnsNameToLdapPath(domainName);

            Tracer.Log("Path to computer's domain is " + path);

            return new Domain(path, domainName);
        }

        /// <summary>
        /// Appending a backslash forms a Sam-compatible "DOMAIN\" name with an empty user part,
        /// which is then translated into canonical form.
        /// </summary>
        private static string ConvertNetBiosToFqdnDomainName(string netBiosName) {
            Tracer.LogEntrance();
            if (Tracer.Enabled) {
                Tracer.Log("Converting domain name '{0}'.", netBiosName);
            }
            string FqdnName = NameTranslate.Translate(netBiosName + "\\", NameFormat.NameSamCompatible, NameFormat.NameCanonical);
            if (Tracer.Enabled) {
                Tracer.Log("DNS style name is '{0}'.", FqdnName);
            }
            // A canonical domain name such as "eu.corp.local/" ends with a slash. The slash is cut
            // off so the name can be split into DC components like a DNS name.
            if (FqdnName.EndsWith("/")) {
                FqdnName = FqdnName.Substring(0, FqdnName.Length - 1);
                if (Tracer.Enabled) {
                    Tracer.Log("Trailing slash removed, domain name is now '{0}'.", FqdnName);
                }
            }
            Tracer.LogExit();

            return FqdnName;
        }

        /// <summary>
        /// Escapes a value so that it can be used literally inside an LDAP search filter.
        /// </summary>
        private static string EscapeLdapFilterValue(string value) {
            // Replaces each character that has meaning in a search filter with a backslash and two
            // hex digits, so input cannot add wildcards or close the filter early: "a*(b)" becomes
            // "a\2a\28b\29". The backslash itself is escaped too, so escape sequences in the input
            // are not passed through. All other characters are copied unchanged.
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value) {
                switch (ch) {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }
        #endregion

        #region Function Declarations

        #region GetUserNameEx
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after a zero return,
        /// which the buffer-size retry depends on.
        /// </summary>
        [DllImport("Secur32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int GetUserNameEx(ExtendedNameFormat extendedNameFormat,
                        StringBuilder lpNameBuffer, ref int lpnSize);

        /// <summary>
        /// The values mirror the native numbering, so the gaps must be kept and members must not be
        /// renumbered.
        /// </summary>
        private enum ExtendedNameFormat {
            NameUnknown = 0,
            NameFullyQualifiedDN = 1,
            NameSamCompatible = 2,
            NameDisplay = 3,
            NameUniqueId = 6,
            NameCanonical = 7,
            NameUserPrincipal = 8,
            NameCanonicalEx = 9,
            NameServicePrincipal = 10,
            NameDnsDomain = 12,
        }
        #endregion

        #region GetComputerNameEx
        // Define C# enum that has values corresponding to the flag values in COMPUTER_NAME_FORMAT enum
        [DllImport("kernel32", SetLastError = true)]
        private static extern int GetComputerNameEx(ComputerNameFormats computerNameFormat, StringBuilder lpNameBuffer, ref int len);

        /// <summary>
        /// No explicit values are given, so each member's position is its native value:
        /// ComputerNameDnsDomain is 2. Reordering the members would change what GetComputerNameEx
        /// is asked for.
        /// </summary>
        private enum ComputerNameFormats {
            ComputerNameNetBIOS,
            ComputerNameDnsHostname,
            ComputerNameDnsDomain,
            ComputerNameDnsFullyQualified,
            ComputerNamePhysicalNetBIOS,
            ComputerNamePhysicalDnsHostname,
            ComputerNamePhysicalDnsDomain,
            ComputerNamePhysicalDnsFullyQualified,
            ComputerNameMax
        };
        #endregion

        #region DsGetDcName
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        static extern int DsGetDcName(
                       [MarshalAs(UnmanagedType.LPTStr)]
                            string ComputerName,
                       [MarshalAs(UnmanagedType.LPTStr)]
                            string DomainName,
                       [MarshalAs(UnmanagedType.Struct)]
                        ref System.Guid DomainGuid,
                       [MarshalAs(UnmanagedType.LPTStr)]
                            string SiteName,
                       uint Flags,
                       out IntPtr pBuf);

        #endregion

        #region DsEnumerateDomainTrusts
        /// <summary>
        /// The error code is returned directly instead of through SetLastError, which is why the
        /// caller checks the return value itself.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int DsEnumerateDomainTrusts(
                        [MarshalAs(UnmanagedType.LPTStr)]
                            string ComputerName,
                        [MarshalAs(UnmanagedType.U4)]
                            uint Flags,
                        out IntPtr pBuf,
                        out uint dwItems);

        #endregion

        #region NetBoiosBuffer

        // Free memory....
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetApiBufferFree(IntPtr buf);

        #endregion

        #region ConvertSidToStringSid

        /// <summary>
        /// ConvertSidToStringSid allocates the string it returns, and the caller must release it
        /// with LocalFree.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int ConvertSidToStringSid(IntPtr pSID, out IntPtr strSID);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int ConvertSidToStringSid(byte[] pSID, out IntPtr strSID);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int ConvertStringSidToSid(string strSID, out IntPtr pSID);

        [DllImport("kernel32.dll")]
        private static extern int LocalFree(IntPtr pHandle);

        [DllImport("advapi32.dll")]
        private static extern int GetLengthSid(IntPtr pSid);

        #endregion

        #endregion

        #region Constants

        // Domain structure constants
        private enum DomainTrustType {

            /// <summary>
            /// Each value is a single bit, so the members can be OR-ed together into the Flags
            /// argument of DsEnumerateDomainTrusts.
            /// </summary>
            InForest = 0x00000001,
            DirectOutbound = 0x00000002,
            TreeRoot = 0x00000004,
            Primary = 0x00000008,
            NativeMode = 0x00000010,
            DirectInbound = 0x00000020,
        }

        #endregion

        #region DomainModes

        /// <summary>
        /// DomainMode yields Unknown for any behavior version other than 0, 1 or 2.
        /// </summary>
        public enum DomainModes {
            Windows2000Mixed,
            Windows2000Native,
            Windows2003Interim,
            Windows2003Native,
            Unknown
        }

        /// <summary>
        /// Reads the functional level on every access. It binds to rootDSE to find the default
        /// naming context, then reads msDS-Behavior-Version from the domain object there.
        /// </summary>
        public DomainModes DomainMode {
            get {
                DomainModes retVal = DomainModes.Unknown;

                DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + Name + "/rootDSE");
                DirectoryEntry domain = new DirectoryEntry("LDAP://" + Name + "/" + (string)rootDSE.Properties["defaultNamingContext"].Value);
                int domainMode;
                try {
                    // When the attribute is absent, indexing its empty value collection throws.
                    // The level is then treated as 0, which leads into the Windows 2000 branch.
                    domainMode = (int)domain.Properties["msDS-Behavior-Version"][0];
                } catch {
                    domainMode = 0;
                }

                switch (domainMode) {
                    // For level 0, nTMixedDomain decides the mode: 0 means native, and any other
                    // value means mixed.
                    case 0:
                        // Check if it's Mixed or Native
                        if ((int)domain.Properties["nTMixedDomain"][0] == 0) {
                            retVal = DomainModes.Windows2000Native;
                        } else {
                            retVal = DomainModes.Windows2000Mixed;
                        }
                        break;
                    case 1: retVal = DomainModes.Windows2003Interim; break;
                    case 2: retVal = DomainModes.Windows2003Native; break;
                    default: retVal = DomainModes.Unknown; break;
                }

                return retVal;
            }
        }

        #endregion

        #region Domain root

        /// <summary>
        /// The sequential layout must mirror the native record field for field. PtrToStructure
        /// copies by position, and Marshal.SizeOf of this struct is the stride used to walk the
        /// array, so adding, removing or reordering fields breaks enumeration.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        private struct DS_DOMAIN_TRUSTS {
            // Name of the domain
            [MarshalAs(UnmanagedType.LPWStr)]
            public string NetbiosDomainName;

            // This can be null if the domain is running in mixed mode
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string DnsDomainName;

            [MarshalAs(UnmanagedType.U4)]
            internal uint Flags;
            [MarshalAs(UnmanagedType.U4)]
            internal uint ParentIndex;
            [MarshalAs(UnmanagedType.U4)]
            internal uint TrustType;
            [MarshalAs(UnmanagedType.U4)]
            internal uint TrustAttributes;

            internal IntPtr DomainSid;

            [MarshalAs(UnmanagedType.Struct)]
            internal System.Guid DomainGuid;

            internal string SDDLSID {
                get {
                    // A zero pointer means no SID came back with the trust, and null is returned
                    // instead of attempting a conversion.
                    if (DomainSid.ToInt32() > 0) {
                        // Convert SID to string format
                        int result;
                        IntPtr sid;
                        string strSid;

                        result = ConvertSidToStringSid(this.DomainSid, out sid);
                        if (result > 0) {
                            // The string is copied into managed memory first, and only then does
                            // LocalFree release the native copy, so these two lines must stay in
                            // this order.
                            strSid = Marshal.PtrToStringAuto(sid);
                            LocalFree(sid);
                            return strSid;
                        } else {
                            return null;
                        }
                        // sample SID is S-1-5-15-843534735-3500748477-507814394-1107
                    } else {
                        return null;
                    }
                }
            }

        }

        #endregion

        #region LDAPPath methods

        /// <summary>
        /// Counts enabled user objects across the whole subtree. The filter uses the bitwise-AND
        /// matching rule to leave out accounts whose userAccountControl has the disabled bit (2)
        /// set.
        /// </summary>
        public int GetNumberOfEnabledUsers() {
            Tracer.LogEntrance();
            DirectoryEntry de = new DirectoryEntry(LDAPPath);
            DirectorySearcher ds = new DirectorySearcher();
            // Setting a page size makes the search paged, so the count is not cut off at the
            // server's per-query result limit.
            ds.PageSize = 2000;
            ds.SearchRoot = de;
            ds.SearchScope = SearchScope.Subtree;
            ds.Filter = "(&(objectCategory=user)(!(userAccountControl:1.2.840.113556.1.4.803:=2)))";
            SearchResultCollection src = ds.FindAll();
            int numberOfUsers = src.Count;
            // The results, searcher and entry hold directory resources, so they are disposed
            // explicitly once the count has been taken.
            src.Dispose();
            ds.Dispose();
            de.Dispose();
            Tracer.Log("Search finished, number of users found is '{0}'.", numberOfUsers.ToString());
            Tracer.LogExit();
            return numberOfUsers;
        }

        #endregion

        #region Domain controller methods

        /// <summary>
        /// Name of the domain's PDC Emulator.
        /// </summary>
        public string PdcEmulatorName {
            // Binds three times: to rootDSE for the default naming context, to the domain object
            // for its fsmoRoleOwner, and to that owner. fsmoRoleOwner names the NTDS Settings
            // object of the role holder, whose parent is the server object that carries
            // dNSHostName.
            get {
                DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + Name + "/rootDSE");
                DirectoryEntry domain =
                    new DirectoryEntry("LDAP://" + Name + "/" + (string)rootDSE.Properties["defaultNamingContext"].Value);

                domain = new DirectoryEntry("LDAP://" + Name + "/" + (string)domain.Properties["fsmoRoleOwner"].Value);
                string val = (string)domain.Parent.Properties["dNSHostName"][0];

                return val;
            }
        }

        /// <summary>
        /// Name of the domain's RID Master.
        /// </summary>
        public string RidMaster {
            // Same three-step lookup as PdcEmulatorName, except that fsmoRoleOwner is read from
            // the RID Manager$ object under CN=System.
            get {
                DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + Name + "/rootDSE");
                DirectoryEntry rid =
                    new DirectoryEntry("LDAP://" + Name + "/CN=RID Manager$, CN=System," + (string)rootDSE.Properties["defaultNamingContext"].Value);

                rid = new DirectoryEntry("LDAP://" + Name + "/" + (string)rid.Properties["fsmoRoleOwner"].Value);
                string val = (string)rid.Parent.Properties["dNSHostName"][0];

                return val;
            }
        }

        /// <summary>
        /// Name of the domain's Infrastructure Master.
        /// </summary>
        public string InfrastructureMaster {
            // Same three-step lookup, reading fsmoRoleOwner from the CN=Infrastructure object in
            // the domain partition.
            get {
                DirectoryEntry rootDSE = new DirectoryEntry("LDAP://" + Name + "/rootDSE");
                DirectoryEntry infrastructure =
                    new DirectoryEntry("LDAP://" + Name + "/CN=Infrastructure, " +
                        (string)rootDSE.Properties["defaultNamingContext"].Value);

                infrastructure = new DirectoryEntry("LDAP://" + Name + "/" + (string)infrastructure.Properties["fsmoRoleOwner"].Value);
                string val = (string)infrastructure.Parent.Properties["dNSHostName"][0];

                return val;
            }
        }

        /// <summary>
        /// NetBIOS name of the domain.
        /// </summary>
        public string NetBiosName {
            get {
                // Reverses ConvertNetBiosToFqdnDomainName: the added slash turns the DNS name into
                // a canonical domain name, which is then translated to Sam-compatible form.
                return NameTranslate.Translate(Name + "/", NameFormat.NameCanonical, NameFormat.NameSamCompatible);
            }
        }

        /// <summary>
        /// Returns all domain controllers in the domain.
        /// </summary>
        /// <returns></returns>
        public string[] GetDCPaths() {
            // Returns DNS host names, not LDAP paths. Domain controllers are found as computer
            // accounts with the server trust bit (8192) set in userAccountControl. Any that lack
            // dNSHostName are skipped and only traced.
            string path = LDAPPath;
            DirectoryEntry de = new DirectoryEntry(path);
            DirectorySearcher ds = new DirectorySearcher(de);

            ArrayList results = new ArrayList();

            // SERVER_TRUST_ACCOUNT = 8192
            ds.Filter = "(&(objectCategory=computer)(userAccountControl:1.2.840.113556.1.4.803:=8192))";
            ds.PageSize = 2000;
            ds.SearchScope = SearchScope.Subtree;
            ds.PropertiesToLoad.Add("dNSHostName");

            SearchResultCollection src = ds.FindAll();

            string host = "";
            foreach (SearchResult sr in src) {
                if (ADUtils.ADPropertyExists(sr, "dNSHostName")) {
                    host = sr.Properties["dNSHostName"][0].ToString();
                    results.Add(host);
                } else if (Tracer.Enabled)
                    Tracer.Log("No FQDN found for DC " + sr.Path.ToString());
            }

            src.Dispose();
            ds.Dispose();
            de.Dispose();

            // Copies the collected names into a typed array in search order. When nothing matches,
            // an empty array is returned, not null.
            string[] retVal = new string[results.Count];

            int i = 0;
            foreach (string s in results) {
                retVal[i] = s;
                i++;
            }

            return retVal;
        }

        #endregion

        #region Name get properties

        /// <summary>
        /// Every factory method here sets Name to the DNS domain name, so a Domain converts to text
        /// such as "eu.corp.local".
        /// </summary>
        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Searches computers by prefix on the first label of a host name. Example:
        /// "pc01.eu.corp.local" gives "pc01" and "pc01$", producing
        /// "(&amp;(objectCategory=computer)(|(name=pc01*)(sAMAccountName=pc01$*)))". Returns null,
        /// not an empty array, when nothing matches.
        /// </summary>
        public AdObjectName[] GetComputerNamesFromFQDN(string fqdn) {
            DirectoryEntry de = new DirectoryEntry(LDAPPath);
            DirectorySearcher ds = new DirectorySearcher(de);

            ds.PropertiesToLoad.Add("Name");
            ds.PropertiesToLoad.Add("sAMAccountName");

            // Clean up the supplied fqdn and create a
            // an alternative name ending with $ for
            // Win2k/WinNT PCs.
            fqdn = fqdn.Replace("*", "").Trim();

            // Only a dot after position 0 shortens the name, so ".x" is kept whole. Input made
            // only of asterisks and spaces leaves an empty matchName, and both clauses then become
            // bare wildcards that match any computer carrying those attributes.
            string matchName = fqdn;
            int pos = matchName.IndexOf(".");
            if (pos > 0) {
                matchName = matchName.Substring(0, pos);
            }

            string altMatchName = matchName;
            // The length check keeps an empty name away from Substring. A name that already ends
            // in "$" is not given a second one.
            if (matchName.Length > 0 && matchName.Substring(matchName.Length - 1, 1) != "$") {
                altMatchName += "$";
            }

            ds.Filter = "(&(objectCategory=computer)(|(name=" + EscapeLdapFilterValue(matchName) + "*)" +
                "(sAMAccountName=" + EscapeLdapFilterValue(altMatchName) + "*)" +
                "))";

            // The using block disposes the results both on the return inside it and on the
            // fall-through to null.
            using (SearchResultCollection scr = ds.FindAll()) {

            if (scr.Count > 0) {
                AdObjectName[] names = new AdObjectName[scr.Count];
        
                pos = 0;
                foreach (SearchResult sr in scr) {
                    // Find name of object
                    fqdn = "";
                    if (ADUtils.ADPropertyExists(sr, "Name")) {
                        fqdn = sr.Properties["Name"][0].ToString();
                    } else if (ADUtils.ADPropertyExists(sr, "sAMAccountName")) {
                        fqdn = sr.Properties["sAMAccountName"][0].ToString();
                    }

                    AdObjectName obj = new AdObjectName(fqdn, sr.Path, this);
                    names[pos] = obj;
                    pos++;
                }
                return names;
            }
            }
            return null;
        }

        /// <summary>
        /// Searches users by prefix over name, sAMAccountName and displayName, all with the same
        /// cleaned value. Input reduced to nothing matches every user that has one of those
        /// attributes. Returns null when nothing is found.
        /// </summary>
        public AdObjectName[] GetUsersFromName(string name) {
            DirectoryEntry de = new DirectoryEntry(LDAPPath);
            DirectorySearcher ds = new DirectorySearcher(de);

            ds.PropertiesToLoad.Add("name");
            ds.PropertiesToLoad.Add("sAMAccountName");
            ds.PropertiesToLoad.Add("displayName");

            // Clean up the supplied name.
            name = name.Replace("*", "").Trim();

            ds.Filter = "(&(objectCategory=user)(|(name=" + EscapeLdapFilterValue(name) + "*)" +
                "(sAMAccountName=" + EscapeLdapFilterValue(name) + "*)" +
                "(displayName=" + EscapeLdapFilterValue(name) + "*)" +
                "))";

            using (SearchResultCollection scr = ds.FindAll()) {

            if (scr.Count > 0) {
                AdObjectName[] names = new AdObjectName[scr.Count];
                int pos = 0;
                foreach (SearchResult sr in scr) {
                    // Find name of object
                    name = "";
                    if (ADUtils.ADPropertyExists(sr, "sAMAccountName")) {
                        name = sr.Properties["sAMAccountName"][0].ToString();
                    } else if (ADUtils.ADPropertyExists(sr, "DisplayName")) {
                        name = sr.Properties["DisplayName"][0].ToString();
                    }

                    AdObjectName obj = new AdObjectName(name, sr.Path, this);
                    names[pos] = obj;
                    pos++;
                }
                return names;
            }
            }
            return null;
        }

        /// <summary>
        /// Looks up one computer by exact match, either on the first label or on the account name
        /// with "$". The returned object keeps fqdn exactly as given, plus the dNSHostName when the
        /// directory has one. fqdn must not be empty, because its last character is read to decide
        /// on the "$" suffix.
        /// </summary>
        public AdObjectName GetComputerNameFromFQDN(string fqdn) {
            Tracer.LogEntrance("Computer: " + fqdn);
            DirectoryEntry de = new DirectoryEntry(LDAPPath);
            DirectorySearcher ds = new DirectorySearcher(de);

            ds.PropertiesToLoad.Add("Name");
            ds.PropertiesToLoad.Add("sAMAccountName");
            ds.PropertiesToLoad.Add("dNSHostName");

            string matchName = fqdn;
            int pos = matchName.IndexOf(".");
            if (pos > 0) {
                matchName = matchName.Substring(0, pos);
            }

            string altMatchName = matchName;
            if (matchName.Substring(matchName.Length - 1, 1) != "$") {
                altMatchName += "$";
            }

            // Cannot search for mechine names like due to syntax
            // (&(objectCategory=computer)(|(name=abc)(sAMAccountName=def)(dNSHostName=ghi)))
            ds.Filter = "(&(objectCategory=computer)(|(name=" + EscapeLdapFilterValue(matchName) +
                ")(sAMAccountName=" + EscapeLdapFilterValue(altMatchName) +
                ")))";

            // FindOne gives only the first match, or null when no computer matches, which is
            // passed on to the caller as null.
            SearchResult sr = ds.FindOne();

            string dnsName = "";
            if (sr != null) {
                // An absent dNSHostName makes the indexer throw. The DNS name is then left empty
                // and the lookup still succeeds.
                try {
                    dnsName = sr.Properties["dNSHostName"][0].ToString();
                }
                catch{ }
                AdObjectName obj = new AdObjectName(fqdn, sr.Path, this, dnsName);
                Tracer.LogExit("Found: " + fqdn);
                return obj;
            }

            Tracer.LogExit("Not found: " + fqdn);
            return null;
        }

        /// <summary>
        /// Matches the exact value against any of three attributes. If several users share it, the
        /// first result found is returned. Returns null when none match.
        /// </summary>
        public AdObjectName GetUserNameFromName(string name) {
            Tracer.LogEntrance("User: " + name);
            DirectoryEntry de = new DirectoryEntry(LDAPPath);
            DirectorySearcher ds = new DirectorySearcher(de);

            ds.PropertiesToLoad.Add("name");
            ds.PropertiesToLoad.Add("sAMAccountName");
            ds.PropertiesToLoad.Add("displayName");

            ds.Filter = "(&(objectCategory=user)(|(name=" + EscapeLdapFilterValue(name) +
                ")(sAMAccountName=" + EscapeLdapFilterValue(name) +
                ")(displayName=" + EscapeLdapFilterValue(name) +
                ")))";

            SearchResult sr = ds.FindOne();

            if (sr != null) {
                // On a hit, the input is overwritten with the name that was found, preferring
                // sAMAccountName over DisplayName, so the exit trace logs the found name.
                name = "";
                if (ADUtils.ADPropertyExists(sr, "sAMAccountName")) {
                    name = sr.Properties["sAMAccountName"][0].ToString();
                } else if (ADUtils.ADPropertyExists(sr, "DisplayName")) {
                    name = sr.Properties["DisplayName"][0].ToString();
                }

                AdObjectName obj = new AdObjectName(name, sr.Path, this);
                Tracer.LogExit("Found: " + name);
                return obj;
            }

            // name still holds the search value here, because it is replaced only when a result is
            // found.
            Tracer.LogExit("Not found: " + name);
            return null;
        }

        /// <summary>
        /// Short name of the domain.
        /// </summary>
        private string ShortName {
            // The first label of Name, computed once and cached: "eu.corp.local" gives "eu". A
            // name with no dot, or one that starts with a dot, is used whole.
            get {
                if (shortName == "") {
                    int pos = Name.IndexOf(".");
                    if (pos > 0) {
                        shortName = Name.Substring(0, pos);
                    } else {
                        shortName = Name;
                    }
                }
                return shortName;
            }
        }

        #endregion
    }
}
