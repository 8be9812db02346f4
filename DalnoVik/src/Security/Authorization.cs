using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Principal;
using System.ComponentModel;

namespace DalnoVik.Security
{
	/// <summary>
	/// Class containing methods for authorization of users
	/// </summary>
	public class Authorization
	{
		private const int bufferToSmallError = 122;

		#region Win32 functions
		private class Win32
		{
			[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
			public static extern bool LogonUser(string pszUsername, string pszDomain, string pszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);	
		}
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		static extern uint GetLengthSid(IntPtr pSid);
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		static extern bool ConvertStringSidToSid(string stringSid, ref IntPtr pSid);
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		extern static bool LookupAccountSid(string lpSystemName, IntPtr sid, [Out] StringBuilder name, ref int cbName, [Out] StringBuilder referencedDomainName, ref int cbReferencedDomainName, out int peUse); 
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		extern static bool LookupAccountSid(string lpSystemName, byte[] sid, [Out] StringBuilder name, ref int cbName, [Out] StringBuilder referencedDomainName, ref int cbReferencedDomainName, out int peUse); 
		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		extern static int ConvertStringSecurityDescriptorToSecurityDescriptor(string securityDesc, int sdRevision, ref IntPtr sd, out Int64 size);
		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		extern static int SetFileSecurity(string fileName, int securityInfo, IntPtr sd);
		[DllImport("Advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		extern static int ConvertSidToStringSid(byte[] pSid, out string sidString);

		private const int SDDL_REVISION_1 = 1;
		private const int DACL_SECURITY_INFORMATION = 0x00000004;


		private struct SECURITY_DESCRIPTOR 
		{ 
			public byte		Revision; 
			public byte		Sbz1; 
			public ushort	Control; 
			public uint		Owner; 
			public uint		Group; 
			public uint		Sacl; 
			public uint		Dacl;
			public byte[]	data;
		}
		#endregion

		#region Private constructor
		/// <summary>
		/// Private constructor, use the static methods.
		/// </summary>
		private Authorization()
		{}
		#endregion
	
		#region GetAccountNameFromSid
		/// <summary>
		/// Get the account name by well known sid.
		/// </summary>
		/// <param name="wellKnownSid">Well known sid</param>
		/// <returns>Account name</returns>
		public static string GetAccountNameFromSid(WellKnownSids wellKnownSid)
		{
			string WellKnownSid = GetWellKnowSid(wellKnownSid);
			return GetAccountNameFromSid(WellKnownSid);
		}

		/// <summary>
		/// Get the sid in string form for a well known sid
		/// </summary>
		/// <param name="wellKnownSid">Well known sid</param>
		/// <returns>The sid in string form, empty if unknown</returns>
		public static string GetWellKnowSid(WellKnownSids wellKnownSid)
		{
			string sid = "";
			switch (wellKnownSid)
			{
				case WellKnownSids.Everyone:					// 1,1,0
					sid = "S-1-1-0";
					break;
				case WellKnownSids.NetworkUsers:				// 1,5,2
					sid = "S-1-5-2";
					break;
				case WellKnownSids.Interactive:				// 1,5,4
					sid = "S-1-5-4";
					break;
				case WellKnownSids.Anonymous:					// 1,5,7
					sid = "S-1-5-7";
					break;
				case WellKnownSids.AuthenticatedUsers:		// 1,5,11
					sid = "S-1-5-11";
					break;
				case WellKnownSids.LocalSystem: 				// 1,5,18
					sid = "S-1-5-18";
					break;
				case WellKnownSids.LocalService:				// 1,5,19
					sid = "S-1-5-19";
					break;
				case WellKnownSids.NetworkService:			// 1,5,20
					sid = "S-1-5-20";
					break;
				case WellKnownSids.Administrators:			// 1,5,32,544
					sid = "S-1-5-32-544";
					break;
				case WellKnownSids.Users:						// 1,5,32,545
					sid = "S-1-5-32-545";
					break;
				case WellKnownSids.Guests:					// 1,5,32,546
					sid = "S-1-5-32-546";
					break;
				case WellKnownSids.PowerUsers:				// 1,5,32,547
					sid = "S-1-5-32-547";
					break;
				case WellKnownSids.AccountOperators:			// 1,5,32,548
					sid = "S-1-5-32-548";
					break;
				case WellKnownSids.ServerOperators:			// 1,5,32,549
					sid = "S-1-5-32-549";
					break;
				case WellKnownSids.PrintOperators:			// 1,5,32,550
					sid = "S-1-5-32-550";
					break;
				case WellKnownSids.BackupOperators:			// 1,5,32,551
					sid = "S-1-5-32-551";
					break;
				case WellKnownSids.Replicators:				// 1,5,32,552
					sid = "S-1-5-32-552";
					break;
			}
			return sid;
		}
		#endregion

		#region LogonUser
		/// <summary>
		/// Logon a User
		/// </summary>
		/// <param name="domainName">Domain controller name</param>
		/// <param name="userName">Account name</param>
		/// <param name="password">User password</param>
		/// <returns>Token</returns>
		public static IntPtr LogonUser(string domainName, string userName, string password)
		{
			Diagnostics.Tracer.LogEntrance();
			// Using first domain or local computer.
			IntPtr tokenHandle = IntPtr.Zero;

			if (domainName == null)
			{
				domainName = System.Environment.MachineName;
			}

			if (Diagnostics.Tracer.Enabled)
			{
				Diagnostics.Tracer.Log("Logging on user '{0}' from domain '{1}'.", userName, domainName);
			}

			// See MSDN documentation for description of LogonType and LogonProvider
			bool bRetVal = Win32.LogonUser(userName, domainName, password, 2, 0, ref tokenHandle);
			if (!bRetVal) 
			{ 
				int nErrorCode = Marshal.GetLastWin32Error(); 

				if (Diagnostics.Tracer.Enabled)
				{
					Diagnostics.Tracer.Log("An error occurred when logging on the user, error code is '{0}'.", nErrorCode);
				}

				throw new Win32Exception(nErrorCode);
			}

			if (Diagnostics.Tracer.Enabled)
			{
				Diagnostics.Tracer.Log("User successfully logged on, token value is '{0}'.", tokenHandle);
			}

			Diagnostics.Tracer.LogExit();
			return tokenHandle;
		}
		#endregion

		#region GetAccountNameFromSid
		/// <summary>
		/// Get the account name from a sid
		/// </summary>
		/// <param name="sid">The Sid in string form</param>
		/// <returns>The Account name</returns>
		public static string GetAccountNameFromSid(string sid)
		{
			if (sid == null || sid == "")
				throw new ArgumentNullException("sid", "sid cannot be null or empty");

			string domain = "";
			IntPtr pSid = IntPtr.Zero;
			bool b = ConvertStringSidToSid(sid, ref pSid);
			if (b) 
			{
				try
				{
				int n = 0;
				int m = 0;
				int d;
				// will fail to populate name and domain
				// can not find out how to get this to work using marshaling
				LookupAccountSid(null, pSid, null, ref n, null, ref m, out d);   
				int error = Marshal.GetLastWin32Error();
				if (error != bufferToSmallError) // 122
				{
					throw new Win32Exception(error);
				}				
				StringBuilder name = new StringBuilder(n);
				StringBuilder dom = new StringBuilder(m);
				b = LookupAccountSid(null, pSid, name, ref n, dom, ref m, out d);
				if (!b)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}

				domain = name.ToString();
				}
				finally
				{
					Marshal.FreeHGlobal(pSid);
				}
			}
			return domain;
		}

		/// <summary>
		/// Get the account name from a sid
		/// </summary>
		/// <param name="sid">The sid in byte form</param>
		/// <returns>Account name</returns>
		public static string GetAccountNameFromSid(byte[] sid)
		{
			if (sid == null)
				throw new ArgumentNullException("sid", "sid cannot be null");
			string domain = "";
			int n = 0;
			int m = 0;
			int d;
			// will fail to populate name and domain
			// can not find out how to get this to work using marshaling
			LookupAccountSid(null, sid, null, ref n, null, ref m, out d);   
			int error = Marshal.GetLastWin32Error();
			if (error != bufferToSmallError) // 122
			{
				throw new Win32Exception(error);
			}				
			StringBuilder name = new StringBuilder(n);
			StringBuilder dom = new StringBuilder(m);
			bool b = LookupAccountSid(null, sid, name, ref n, dom, ref m, out d);
			if (!b)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}

			domain = name.ToString();

			return domain;
		}
		#endregion

		#region SetSecurityWithSDDL
		/// <summary>
		/// Sets the security on a folder with a specified Security Descriptor (probably with aclpp)
		/// </summary>
		/// <param name="directory">The folder</param>
		/// <param name="sddl">The security descriptor</param>
		public static void SetSecurityWithSDDL(string directory, string sddl)
		{
			IntPtr valueSd = IntPtr.Zero;
			long _SIZE;
			int rc = ConvertStringSecurityDescriptorToSecurityDescriptor(sddl, SDDL_REVISION_1, ref valueSd, out _SIZE);
			if (rc > 0)
			{
				try
				{
				rc = SetFileSecurity(directory, DACL_SECURITY_INFORMATION , valueSd);
				if (rc == 0)
				{
					throw new Win32Exception(Marshal.GetLastWin32Error());  
				}
				}
				finally
				{
					Marshal.FreeHGlobal(valueSd);
				}
			}
			else
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());  
			}
		}
		#endregion

		#region ConvertSidToString
		/// <summary>
		/// Convert a Sid in byte form to a string
		/// </summary>
		/// <param name="sid">The sid in byte form</param>
		/// <returns>The sid in string Form</returns>
		public static string ConvertSidToString(byte[] sid)
		{
			string ss;
			// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/secauthz/security/convertsidtostringsid.asp
			if (ConvertSidToStringSid(sid, out ss) == 0)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			return ss;
		}
		#endregion

		#region ConvertStringSidToSid
		/// <summary>
		/// Converts a string sid to a byte sid
		/// </summary>
		/// <param name="stringSid">The String sid to convert</param>
		/// <returns>The Byte array represenated sid</returns>
		public static byte[] ConvertStringSidToSid(string stringSid)
		{
			IntPtr p = IntPtr.Zero;
			bool converted;
			int n = 0;
			converted = ConvertStringSidToSid(stringSid, ref p);
			if (!converted)
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			else
			{
				n = (int)GetLengthSid(p);
			}
			byte[] sid = new byte[n];  
			Marshal.Copy(p, sid, 0, n); 
			Marshal.FreeHGlobal(p);

			return sid;
		}
		#endregion
	}
}
