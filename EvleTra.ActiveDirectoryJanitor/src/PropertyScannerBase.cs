/*
 * Reads and edits one Active Directory object through an ADSI DirectoryEntry created from the
 * object's LDAP path, and exposes common attributes as typed properties. Most string and date
 * getters return an empty string or DateTime.MinValue when the attribute is absent. Large-integer
 * time attributes pass through ConvertAdLargeIntPropertyToInt64 and then ConvertLongToDateTime.
 * OpenObjectInAd gives subclasses a retrying bind to any path. The static helpers disable, enable
 * or delete an object by path without needing a scanner instance.
 */
using System;
using System.DirectoryServices;
using System.Diagnostics;
using System.Management;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Web.Services.Protocols;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Security;

namespace EvleTra.ActiveDirectoryJanitor
{
    class PropertyScannerBase
    {
        /// <summary>
        /// Bit masks within userAccountControl; a flag counts as set when the masked value equals
        /// the mask.
        /// </summary>
        protected const int AccountBits_AccountDisabled = 0x00000002;
		protected const int AccountBits_AccountLockedOut = 0x00000010;
		protected const int AccountBits_PasswordExpired = 0x00800000;
		protected const int AccountBits_PasswordNeverExpires = 0x00010000;

		DirectoryEntry directoryEntry;
		AdjDomain domain;
		string ldapPath;
		int dcRetryCount;

		private bool online;

		public PropertyScannerBase(AdObjectName scanObject, int dcRetryCount) {
			this.ldapPath = scanObject.LdapPath;
			this.dcRetryCount = dcRetryCount;

			// The entry is only created here; ADSI binds lazily on first property access, so a bad
			// path surfaces later in a getter.
			directoryEntry = new DirectoryEntry(ldapPath);
			domain = (AdjDomain)scanObject.MyDomain;
			this.online = true;
		}

		/// <summary>
		/// Reading Name forces the bind, because constructing a DirectoryEntry does not contact the
		/// server. Each failure sleeps a random 1 to 5 seconds, and the failure that brings
		/// retryCount up to SettingsManager.DcRetryCount is rethrown, so a setting of 3 gives three
		/// attempts and two sleeps. The limit comes from that setting, not from the dcRetryCount
		/// field.
		/// </summary>
		protected DirectoryEntry OpenObjectInAd(string ldapPath) {
			Random rnd = new Random();
			int maxRetryCount = SettingsManager.DcRetryCount;
			int retryCount = 0;
			while (true) {
				try {
					DirectoryEntry deTest = new DirectoryEntry(ldapPath);

					string name = deTest.Name;
					return deTest;
				}
				catch(Exception e) {
					retryCount++;
					if (retryCount == maxRetryCount) {
						throw e;
					}

					Thread.Sleep(rnd.Next(1000, 5000));
				}
			}
		}

		/// <summary>
		/// Large integers arrive either as strings or as IADsLargeInteger COM objects split into
		/// signed 32-bit halves. LowPart is cast to uint before the OR so a negative low half
		/// cannot sign-extend over the high bits: HighPart 1 with LowPart -1 gives 0x1FFFFFFFF,
		/// whereas without the cast the result would be -1.
		/// </summary>
		public static long ConvertAdLargeIntPropertyToInt64(PropertyValueCollection property)
		{
			if (property.Value is string) {
				return Convert.ToInt64(property.Value);
			}
			ActiveDs.IADsLargeInteger li = (ActiveDs.IADsLargeInteger)property.Value;
			long l = li.HighPart;
			l = l << 32;
			l |= (uint)li.LowPart;

			return l;
		}

		//M‚ste omvandlas till DateTime
		public DateTime ConvertLongToDateTime(long longValue) {
			// The value counts 100-nanosecond ticks from the epoch used below, the Windows file
			// time base. Zero, negative values and long.MaxValue, which AD uses for never or
			// unset, all return DateTime.MinValue.
			if (longValue > 0 && longValue < long.MaxValue) {
				return new DateTime(1601,1,1,0,0,0).AddTicks(longValue);
			}
			else {
				return DateTime.MinValue;
			}
		}

		public DateTime ConvertAdLargeIntPropertyToDateTime(PropertyValueCollection property) {
			long l = ConvertAdLargeIntPropertyToInt64(property);
			return ConvertLongToDateTime(l);
		}


		public bool Online {
			get { return online; }
			set { online = value; }
		}


		//Protected properties
		protected AdjDomain Domain
		{
			get { return domain; }
		}

		protected string LdapPath
		{
			get { return ldapPath; }
		}

		protected int DcRetryCount
		{
			get { return dcRetryCount; }
		}

		protected DirectoryEntry DirectoryEntry
		{
			get { return directoryEntry; }
		}

		//Public properties
		public string CN
		{
			get {
				if(DirectoryEntry.Properties["cn"].Count > 0) {
					return DirectoryEntry.Properties["cn"][0].ToString();
				}
				else {
					return "";
				}
			}
		}

		public string Description
		{
			get
			{
				if (DirectoryEntry.Properties["description"].Count > 0)
				{
					return DirectoryEntry.Properties["description"][0].ToString();
				}
				else
				{
					return "";
				}
			}
		}

		public DateTime CreatedTime
		{
			get
			{
				if (DirectoryEntry.Properties["whenCreated"].Count > 0)
				{
					return Convert.ToDateTime(DirectoryEntry.Properties["whenCreated"][0]);
				}
				else
				{
					return DateTime.MinValue;
				}
			}
		}

		public string DisplayName
		{
			get
			{
				if (DirectoryEntry.Properties["displayName"].Count > 0)
				{
					return DirectoryEntry.Properties["displayName"][0].ToString();
				}
				else
				{
					return "";
				}
			}
		}

		public DateTime PasswordLastSet
		{
			get
			{
				// MinValue here means pwdLastSet is missing or zero, and PasswordMustBeChanged in
				// UserPropertyScanner relies on that.
				if (DirectoryEntry.Properties.Contains("pwdLastSet"))
				{
					return ConvertAdLargeIntPropertyToDateTime(DirectoryEntry.Properties["pwdLastSet"]);
				}
				else
				{
					return DateTime.MinValue;
				}
			}
		}

		public string DistinguishedName
		{
			get
			{
				string str = "";
				if (DirectoryEntry.Properties.Contains("distinguishedName"))
				{
					if (DirectoryEntry.Properties["distinguishedName"].Count > 0)
					{
						str = DirectoryEntry.Properties["distinguishedName"][0].ToString();
					}
				}
				return str;
			}
		}

		public string OU
		{
			get
			{
				string OU = "";
				string domName = "";
				string type = "";
				string val = "";
				string[] tmp;

				//Att kolla par som inte finns 
				string parent = DirectoryEntry.Parent.Path;
				parent = parent.Substring(parent.IndexOf('/', 7) + 1);
				parent = parent.Replace("LDAP://", "");

				// DC parts are joined into a dotted domain and OU parts are prepended, which puts
				// them in top-down order: 'OU=Sales,OU=Europe,DC=corp,DC=local' yields
				// 'corp.local, Europe, Sales'. Other types such as CN are ignored.
				string[] parentParts = parent.Split(new Char[] { ',' });
				foreach (string par in parentParts)
				{
					tmp = par.Split(new Char[] { '=' });
					if (tmp.Length == 2)
					{
						type = tmp[0].Trim().ToUpper();
						val = tmp[1].Trim();

						if ((type.CompareTo("DC") == 0))
						{
							if (domName == "")
								domName = val;
							else
								domName = domName + "." + val;
						}
						else if ((type.CompareTo("OU") == 0))
						{
							OU = ", " + val + OU;
						}
					}
				}
				OU = domName + OU;
				return OU;
			}
		}

		public bool Enabled
		{
            get { return !AccountDisabled; }
		}

		public bool AccountDisabled
		{
			get
			{
                // Convert.ToInt32 of a missing value gives 0, so an object without
                // userAccountControl reads as enabled.
                int val = Convert.ToInt32(DirectoryEntry.Properties["userAccountControl"].Value);
				int k = (val & AccountBits_AccountDisabled);
				return (k == AccountBits_AccountDisabled);
			}
			set
			{
				// Each branch changes only the disable bit and commits at once, so 512 becomes 514
				// when disabling and 514 becomes 512 when enabling.
				if (value == true)
				{
					int val = Convert.ToInt32(DirectoryEntry.Properties["userAccountControl"].Value);
					DirectoryEntry.Properties["userAccountControl"].Value = val | AccountBits_AccountDisabled;
					DirectoryEntry.CommitChanges();
				}
				else
				{
					int val = Convert.ToInt32(DirectoryEntry.Properties["userAccountControl"].Value);
					DirectoryEntry.Properties["userAccountControl"].Value = val & ~AccountBits_AccountDisabled;
					DirectoryEntry.CommitChanges();
				}
			}
		}



        public static void RemoveComputerFromAD(string ldapPath)
        {
            Trace.WriteLine("Entering RemoveComputerFromAD.");

            Trace.WriteLine("Creating reference to computer with LDAP Path: '" + ldapPath + "'.");
            DirectoryEntry computer = new DirectoryEntry(ldapPath);
            Trace.WriteLine("Reference created.");

            WindowsIdentity us = WindowsIdentity.GetCurrent();
            Trace.WriteLine("Current user name is: '" + us.Name + "'");
            us = null;

            // Reading Guid binds the entry, so an invalid path fails here before DeleteTree
            // removes the object together with its child objects.
            string guid = computer.Guid.ToString();
            Trace.WriteLine("Computer GUID is '" + guid + "'");

            computer.DeleteTree();

            Trace.WriteLine("Leaving RemoveComputerFromAD.");
        }


		public static void DisbleAccount(string ldapPath) {
			DirectoryEntry de = new DirectoryEntry(ldapPath);
			int val = Convert.ToInt32(de.Properties["userAccountControl"].Value);
			de.Properties["userAccountControl"].Value = val | AccountBits_AccountDisabled;
			de.CommitChanges();
		}




		public static void EnableAccount(string ldapPath) {
			DirectoryEntry de = new DirectoryEntry(ldapPath);
			int val = Convert.ToInt32(de.Properties["userAccountControl"].Value);
			de.Properties["userAccountControl"].Value = val & ~AccountBits_AccountDisabled;
			de.CommitChanges();
		}
	}
}
