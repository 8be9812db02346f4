/*
 * Adds user-account attributes to the base scanner: lockout and password state, mail address,
 * group membership and a computed risk score. Attributes that each domain controller keeps for
 * itself are gathered lazily. The first read of LastLogon, LastLogonServer, BadPasswordTime,
 * BadPasswordCount or LogonCount calls LoadDistributedValues, which binds the user on each active
 * controller, keeps the latest timestamps and sums the counters. Failures are stored as message
 * strings, and those getters rethrow them as exceptions. Group SIDs come from the tokenGroups
 * attribute, read once and cached for IsAdmin, IsPowerUser and Groups.
 */
using System;
using System.DirectoryServices;
using System.Management;
using System.Security;
using System.Security.Principal;
using System.Web.Services.Protocols;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Security;

namespace EvleTra.ActiveDirectoryJanitor
{
    class UserPropertyScanner : PropertyScannerBase
    {
		DateTime lastLogon;
		DateTime badPasswordTime;
		int badPasswordCount;
		int logonCount;
        private byte[][] groupSids = null;
		private string lastLogonServer;

		/// <summary>
		/// Set by LoadDistributedValues once a controller has been processed; later reads reuse the
		/// stored values or errors without loading again.
		/// </summary>
		private bool distributedValuesLoaded = false;
        /// <summary>
        /// distributedError records a controller that could not be bound and blocks all distributed
        /// values; the per-field errors block only their own value.
        /// </summary>
        private string distributedError = "";
        private string distributedErrorLastLogon = "";
        private string distributedErrorBadPasswordTime = "";
        private string distributedErrorLogonCount = "";
        private string distributedErrorBadPasswordCount = "";

		public UserPropertyScanner(AdObjectName scanObject, int dcRetryCount) : base(scanObject, dcRetryCount) {}

		public DateTime AccountExpires
		{
			get {
				if (DirectoryEntry.Properties.Contains("accountExpires")) {
					return ConvertAdLargeIntPropertyToDateTime(DirectoryEntry.Properties["accountExpires"]);
				}
				else {
					return DateTime.MinValue;
				}
			}
		}

		public bool AccountLockedOut
		{
			get {
				// The account counts as locked while lockoutTime plus the domain's lockout
				// duration lies in the future. For example, locked at 10:00 UTC with a 30-minute
				// duration reads as locked until 10:30 UTC. The userAccountControl lockout bit is
				// not consulted.
				return (LockOutTime != DateTime.MinValue && LockOutTime + Domain.LockOutDuration > DateTime.UtcNow);
			}
		}


		public bool PasswordExpired
		{
			get {
				// Reads the password-expired bit of userAccountControl, separately from the
				// pwdLastSet test in PasswordMustBeChanged.
				int val = Convert.ToInt32(DirectoryEntry.Properties["userAccountControl"].Value);
				int k = (val & AccountBits_PasswordExpired);
				return (k == AccountBits_PasswordExpired);
			}
		}

		public bool PasswordMustBeChanged
		{
			get {
				// True when pwdLastSet is absent or zero, zero being the value that forces a
				// change at next logon.
				return this.PasswordLastSet == DateTime.MinValue;
			}
		}

		public bool PasswordNeverExpires
		{
			get {
				int val = Convert.ToInt32(DirectoryEntry.Properties["userAccountControl"].Value);
				int k = (val & AccountBits_PasswordNeverExpires);
				return (k == AccountBits_PasswordNeverExpires);
			}
		}


        public int BadPasswordCount
        {
            get
            {
                // Each distributed getter follows the same order: load on first use, then throw
                // the controller-wide error before the value's own error.
                if (!distributedValuesLoaded)
                {
                    LoadDistributedValues();
                }
                if (distributedError != "")
                {
                    throw new Exception(distributedError);
                }
                if (distributedErrorBadPasswordCount != "")
                {
                    throw new Exception(distributedErrorBadPasswordCount);
                }
                return badPasswordCount;
            }
        }
		
		public DateTime LockOutTime
		{
			get {
				if (DirectoryEntry.Properties.Contains("lockOutTime")) {
					return ConvertAdLargeIntPropertyToDateTime(DirectoryEntry.Properties["lockOutTime"]);
				}
				else {
					return DateTime.MinValue;
				}
			}
		}

        public DateTime BadPasswordTime
        {
            get
            {
                if (!distributedValuesLoaded)
                {
                    LoadDistributedValues();
                }
                if (distributedError != "")
                {
                    throw new Exception(distributedError);
                }
                if (distributedErrorBadPasswordTime != "")
                {
                    throw new Exception(distributedErrorBadPasswordTime);
                }
                return badPasswordTime;
            }
        }

        public int LogonCount
        {
            get
            {
                if (!distributedValuesLoaded)
                {
                    LoadDistributedValues();
                }
                if (distributedError != "")
                {
                    throw new Exception(distributedError);
                }
                if (distributedErrorLogonCount != "")
                {
                    throw new Exception(distributedErrorLogonCount);
                }
                return logonCount;
            }
        }

		public string HomeDirectory
		{
			get {
				if (DirectoryEntry.Properties["homeDirectory"].Count > 0) {
					return DirectoryEntry.Properties["homeDirectory"][0].ToString();
				}
				else {
					return "";
				}
			}
		}

		public string ProfilePath
		{
			get {
				if (DirectoryEntry.Properties["profilePath"].Count > 0) {
					return DirectoryEntry.Properties["profilePath"][0].ToString();
				}
				else {
					return "";
				}
			}
		}

		public string Addresses
		{
			get {
				string mail = "";
				if (DirectoryEntry.Properties["proxyAddresses"].Count > 0) {
					// The comparison is case-sensitive, so only entries that begin with uppercase
					// 'SMTP' match. When several match, the last one wins, and with no match the
					// result is empty.
					foreach (string str in DirectoryEntry.Properties["proxyAddresses"]) {
						if (str.Substring(0, 4) == "SMTP") {
							mail = str.Replace("SMTP:", "");
						}
					}
				}
				return mail;
			}
		}

		public string PrincipalName
		{
			get {
				if (DirectoryEntry.Properties["userPrincipalName"].Count > 0) {
					return DirectoryEntry.Properties["userPrincipalName"][0].ToString();
				}
				else {
					return "";
				}
			}
		}

		public bool IsAdmin
		{
			get
			{
			    return IsMemberOfGroup(Authorization.GetWellKnowSid(WellKnownSids.Administrators));
            }
		}

        /// <summary>
        /// Compares string SIDs case-insensitively against the user's token groups, which include
        /// nested memberships.
        /// </summary>
        private bool IsMemberOfGroup(string sid)
        {
            foreach (byte[] val in GroupSids)
            {
                string str = Authorization.ConvertSidToString(val);
                if (String.Compare(str, sid, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsPowerUser
        {
            get
            {
                return IsMemberOfGroup(Authorization.GetWellKnowSid(WellKnownSids.PowerUsers));
            }
        }

        public string Groups
        {
            get
            {
                string groups = "";
                string groupName = "";
                // Each name is placed in front of the string built so far, so groups appear in
                // reverse order and the result ends with ', ': SIDs A then B give 'B, A, '. A SID
                // whose name cannot be resolved is shown in its string form.
                foreach (byte[] val in GroupSids)
                {
                    try
                    {
                        groupName = Authorization.GetAccountNameFromSid(val);
                    }
                    catch
                    {
                        groupName = Authorization.ConvertSidToString(val);
                    }
                    groups = groupName + ", " + groups;
                }
                return groups;
            }
        }

        private byte[][] GroupSids
        {
            get
            {
                if (groupSids == null)
                {
                    // tokenGroups is computed by the server and must be requested by name through
                    // RefreshCache; a plain bind does not return it.
                    string[] load = new string[] { "tokenGroups" };
                    // A separate entry: under Mono RefreshCache(names) leaves only those names in the cache.
                    DirectoryEntry tokenEntry = new DirectoryEntry(DirectoryEntry.Path);
                    tokenEntry.RefreshCache(load);
                    if (tokenEntry.Properties.Contains("tokenGroups"))
                    {
                        // The values are copied into a jagged array sized from the attribute's
                        // count. The array is cached in groupSids and not refreshed for the life
                        // of the scanner.
                        groupSids = new byte[tokenEntry.Properties["tokenGroups"].Count][];
                        int i = 0;
                        foreach (byte[] val in tokenEntry.Properties["tokenGroups"])
                        {
                            groupSids[i] = val;
                            i++;
                        }
                    }
                }
                return groupSids;
            }
        }

		public string Manager
		{
			get {
				if (DirectoryEntry.Properties["manager"].Count > 0) {
					return DirectoryEntry.Properties["manager"][0].ToString();
				}
				else {
					return "";
				}
			}
		}

        public DateTime LastLogon
        {
            get
            {
                if (!distributedValuesLoaded)
                {
                    LoadDistributedValues();
                }
                if (distributedError != "")
                {
                    throw new Exception(distributedError);
                }
                if (distributedErrorLastLogon != "")
                {
                    throw new Exception(distributedErrorLastLogon);
                }
                return lastLogon;
            }
        }

		//Räkna upp risken utifrån olika parametrar
		public int SecurityRiskWeight
		{
			// Disabled accounts score 0. Enabled admins get 50, plus 30 if the password never
			// expires, plus up to 20 scaled by password age capped at 365 days. Other enabled
			// users get 20 for a non-expiring password plus up to 10 for age. An admin with a
			// non-expiring password set 182.5 days ago scores 50 + 30 + 10 = 90, and the int cast
			// truncates any fraction.
			get {
				double sum = 0;
				if(this.Enabled) {
					if (IsAdmin) {
						sum = sum + 50;
						if(PasswordNeverExpires) {
							sum = sum + 30;
						}
						DateTime pwdDate = this.PasswordLastSet;
						// A password that was never set falls back to the creation time for its
						// age. If that is also missing, the age exceeds a year and is capped at
						// 365 days.
						if(this.PasswordLastSet == DateTime.MinValue) {
							pwdDate = this.CreatedTime;
						}
						
						double d = Math.Min((DateTime.UtcNow - pwdDate).TotalDays, 365);
						sum = sum + d * 20 / 365;
					}
					else {
						if(PasswordNeverExpires) {
							sum = sum + 20;
						}
						DateTime pwdDate = this.PasswordLastSet;
						if(this.PasswordLastSet == DateTime.MinValue) {
							pwdDate = this.CreatedTime;
						}
						double d = Math.Min((DateTime.UtcNow - pwdDate).TotalDays, 365);
						sum = sum + d * 10 / 365;
					}
				}

				return (int)sum;
			}

		}

		/// <summary>
		/// Shares the last-logon error with LastLogon, since both come from the same comparison.
		/// </summary>
		public string LastLogonServer
		{
			get 
			{
                if (!distributedValuesLoaded)
                {
                    LoadDistributedValues();
                }
                if (distributedError != "")
                {
                    throw new Exception(distributedError);
                }
                if (distributedErrorLastLogon != "")
                {
                    throw new Exception(distributedErrorLastLogon);
                }
				return lastLogonServer;
			}
		}

        #region Help Methods

        /// <summary>
        /// Binds the user's distinguished name on each controller in Domain.ActiveDomainControllers
        /// through a server-specific path, using the retries of OpenObjectInAd. lastLogon and
        /// badPasswordTime keep the largest value seen, and the controller that holds the latest
        /// logon is remembered. badPwdCount and logonCount are added up across controllers. Each
        /// controller's success or failure is recorded on that controller.
        /// </summary>
        private void LoadDistributedValues()
        {
            string distributedLogon = "";
            int distributedBadPwd = 0;
            long distributedLastLogon = 0;
            long distributedBadPwdTime = 0;
            int distributedLogonCount = 0;

            distributedError = "";

            Tracer.LogEntrance("Computer: " + LdapPath);

            foreach (AdjDomainController dc in Domain.ActiveDomainControllers)
            {
                string key = dc.Name;
                bool isOk = true;
                try
                {
                    DirectoryEntry deTest = null;
                    try
                    {
                        // A bind failure on any controller sets distributedError, which stays set
                        // even if later controllers succeed. A later failure overwrites the
                        // message with its own controller name.
                        deTest = OpenObjectInAd("LDAP://" + key + "/" + DistinguishedName);
                    }
                    catch (System.Runtime.InteropServices.COMException e)
                    {
                        isOk = false;
                        // This one COM error code gets a 'not responding' message; other COM
                        // errors include the exception text.
                        if (e.ErrorCode == -2147016646)
                        {
                            distributedError = String.Format("DC {0} not responding, distributed values not displayed", key);
                        }
                        else
                        {
                            distributedError = String.Format("DC {0} Error, distributed values not displayed. \"{1}\"", key, e.Message);
                        }
                    }
                    catch (Exception e)
                    {
                        isOk = false;
                        distributedError = String.Format("DC {0} Error, distributed values not displayed. \"{1}\"", key, e.Message);
                    }

                    if (isOk)
                    {
                        try
                        {
                            // Suppose controller one reports 100 and controller two reports 250.
                            // This leaves distributedLastLogon at 250 and distributedLogon set to
                            // controller two's name. Ties keep the earlier controller because the
                            // test is strictly greater.
                            if ((deTest.Properties.Contains("lastLogon")) && (distributedLastLogon < ConvertAdLargeIntPropertyToInt64(deTest.Properties["lastLogon"])))
                            {
                                distributedLogon = key;
                                distributedLastLogon = ConvertAdLargeIntPropertyToInt64(deTest.Properties["lastLogon"]);
                            }
                        }
                        catch (Exception e)
                        {
                            distributedErrorLastLogon = String.Format("DC Error {0} \"{1}\")", key, e.Message);
                        }

                        try
                        {
                            if ((deTest.Properties.Contains("badPasswordTime")) && (distributedBadPwdTime < ConvertAdLargeIntPropertyToInt64(deTest.Properties["badPasswordTime"])))
                            {
                                distributedBadPwdTime = ConvertAdLargeIntPropertyToInt64(deTest.Properties["badPasswordTime"]);
                            }
                        }
                        catch (Exception e)
                        {
                            distributedErrorBadPasswordTime = String.Format("DC Error {0} \"{1}\")", key, e.Message);
                        }

                        try
                        {
                            if (deTest.Properties.Contains("badPwdCount"))
                            {
                                // Counters are summed: badPwdCount 2 on one controller and 1 on
                                // another gives BadPasswordCount 3.
                                distributedBadPwd = distributedBadPwd + Convert.ToInt32(deTest.Properties["badPwdCount"].Value);
                            }
                        }
                        catch (Exception e)
                        {
                            distributedErrorBadPasswordCount = String.Format("DC Error {0} \"{1}\")", key, e.Message);
                        }

                        try
                        {
                            if (deTest.Properties.Contains("logonCount"))
                            {
                                distributedLogonCount = distributedLogonCount + Convert.ToInt32(deTest.Properties["logonCount"].Value);
                            }
                        }
                        catch (Exception e)
                        {
                            distributedErrorLogonCount = String.Format("DC Error {0} \"{1}\")", key, e.Message);
                        }
                        deTest.Dispose();
                    }
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // Reached when something escapes the inner handlers for this controller; the
                    // controller is counted as failed.
                    isOk = false;
                    if (e.ErrorCode == -2147016646)
                    {
                        distributedError = String.Format("UNKNOWN (DC {0} not responding)", key);
                    }
                    else
                    {
                        distributedError = String.Format("DC Error {0}  \"{1}\")", key, e.Message);
                    }
                }
                catch (Exception e)
                {
                    isOk = false;
                    distributedError = String.Format("DC Error {0}  \"{1}\")", key, e.Message);
                }
                finally
                {
                    // Runs for each controller whether it succeeded or not, so the loaded flag is
                    // set and the controller's tally is updated even after an exception.
                    distributedValuesLoaded = true;
                    if (isOk)
                    {
                        dc.IncrementSuccess();
                    }
                    else
                    {
                        dc.IncrementFailure();
                    }
                }
            }

            // Results are stored only when there is no controller-wide error, and each field only
            // when its own error is empty; otherwise the getters throw instead. If no controller
            // had lastLogon, the stored time stays 0, which ConvertLongToDateTime turns into
            // DateTime.MinValue.
            if (distributedError == "")
            {
                if (distributedErrorLogonCount == "")
                {
                    logonCount = distributedLogonCount;
                }
                if (distributedErrorBadPasswordCount == "")
                {
                    badPasswordCount = distributedBadPwd;
                }
                if (distributedErrorLastLogon == "")
                {
                    lastLogonServer = distributedLogon;
                    lastLogon = ConvertLongToDateTime(distributedLastLogon);
                }
                if (distributedErrorBadPasswordTime == "")
                {
                    badPasswordTime = ConvertLongToDateTime(distributedBadPwdTime);
                }
            }
            Tracer.LogExit();
        }
        #endregion
    }
}
