/*
 * Decides whether a user belongs to a group identified by a string SID, as a targeting criterion
 * whose Sid and Name are read from and written to XML attributes. IsSatisfied impersonates the
 * user and asks Windows whether the thread's token contains the group SID. If the token check says
 * no and the impersonated identity is SYSTEM, it binds to the computer's Active Directory object
 * and compares the group SID with each SID in its TokenGroups attribute. Impersonation is revoked
 * in a finally block, so it ends even when a lookup throws.
 */
using System;
using System.Xml;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;

using DalnoVik.Diagnostics;
using DalnoVik.GroupPolicy;
using Microsoft.Win32;

namespace DalnoVik.GroupPolicy.Targets
{
	public class GroupTargetCriterionItem: TargetCriterionItemBase
	{
		#region Members
		/// <summary>
		/// Group SID in string form; it is converted to a binary SID for the token check and
		/// compared case-insensitively in the directory fallback.
		/// </summary>
		public string Sid;
		public string Name;
		#endregion

		#region Constructors
		public GroupTargetCriterionItem() 
		{}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns true as soon as either check confirms membership. Win32 failures from the token
		/// check or the name lookups propagate to the caller after impersonation is revoked.
		/// </summary>
		public override bool IsSatisfied(WindowsIdentity user)
		{
			Tracer.LogEntrance();

			bool isSatisfied = false;

			WindowsImpersonationContext impersonatedUserCtx = ImpersonateUser(user);
			try
			{
				string userName = GetUserName();
				if (Tracer.Enabled)
				{
					Tracer.Log("Checking group '{0}' for membership for user '{1}'.", Name, userName);
				}

				if (IsCurrentUserMemberOf(Sid))
				{
					if (Tracer.Enabled)
					{
						Tracer.Log("'{0}' is a member of '{1}', verified through Token lookup.", userName, Name);
					}
					isSatisfied = true;
				}
				else
				{
					if (Tracer.Enabled)
					{
						Tracer.Log(userName + " could NOT be verified as a member of " + Name + " through the Access Token");
					}
					bool isSystem;
					// GetCurrent runs while impersonating, so IsSystem describes the impersonated
					// user; the directory fallback is used only when that user is the computer
					// account.
					using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent()) isSystem = currentUser.IsSystem;
					if (isSystem)
					{
						if (Tracer.Enabled)
						{
							Tracer.Log("This is the Computer account that is searched, a lookup will be performed on the computers AD object.");
						}
						if (GroupSidÍsInComputerObject(Sid))
						{
							if (Tracer.Enabled)
							{
								Tracer.Log("'{0}' is a member of '{1}', verified through AD lookup.", userName, Name);
							}
							isSatisfied = true;
						}
					}
				}
			}
			finally
			{
				RevokeImpersonification(impersonatedUserCtx);
			}

			Tracer.LogExit();
			return isSatisfied;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			// GetAttribute returns an empty string for a missing attribute, and an empty Sid makes
			// the SID conversion fail, so IsSatisfied then throws.
			this.Sid = xmlTargetCriterionItem.GetAttribute("Sid");
			this.Name = xmlTargetCriterionItem.GetAttribute("Name");
		}

		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			xmlTargetCriterionItem.SetAttribute("Sid", Sid);
			xmlTargetCriterionItem.SetAttribute("Name", Name);
		}

		public override string ToString()
		{
			return this.Name;
		}
		#endregion

		#region Private Methods
		private bool IsCurrentUserMemberOf(string stringSid)
		{
			// Starts as zero and is set by the conversion call; it is freed only in the success
			// branch, where a SID was allocated.
			IntPtr pSid = new IntPtr(0);
			bool isMember = false;


			if (Tracer.Enabled)
			{
				Tracer.Log("pSid is '{0}' before conversion.", pSid.ToString());
			}
			// A nonzero return means the string SID was parsed into an unmanaged SID that must be
			// freed afterwards.
			if (ConvertStringSidToSid(stringSid, out pSid) != 0)
			{
				WindowsIdentity currentUser = WindowsIdentity.GetCurrent();
				try
				{

				if (Tracer.Enabled)
				{
					Tracer.Log("Name of the user to verify is '{0}', token is '{1}', string SID is '{2}', isMember is '{3}', pSid is {4}.",
						currentUser.Name, currentUser.Token, stringSid, isMember.ToString(), pSid.ToString());
				}

				// Checks the token of the current (impersonated) identity; a zero return means the
				// call failed, and only then is isMember's value not trusted.
				int cthResult = CheckTokenMembership(currentUser.Token, pSid, ref isMember);

				if (cthResult == 0) 
				{
					int lastError = Marshal.GetLastWin32Error();

					if (Tracer.Enabled)
					{
						Tracer.Log("Result from CheckTokenMembership is {0}", lastError);
					}
					// This error code is treated as "not a member" rather than a failure, so
					// IsSatisfied can go on to the directory lookup.
					if (lastError == 1309)
					{
						// This is a computer account that have custom groups added, which is not a member of the token
						if (Tracer.Enabled)
						{
							Tracer.Log("The token could not be verified, this is a computer token with custom groups");
						}
						isMember = false;
					}
					else
					{
						Win32Exception w32e = new Win32Exception(lastError);
						throw w32e;
					}
				}

				if (Tracer.Enabled)
				{
					Tracer.Log("Result from CheckTokenMembership is '{0}', isMember is '{1}'.", cthResult.ToString(), isMember.ToString());
				}

				}
				finally
				{
					// Runs whether or not the check throws, so the identity handle and SID buffer
					// are released on every path.
					currentUser.Dispose();
					Marshal.FreeHGlobal(pSid);
				}
			}
			else
			{
				if (Tracer.Enabled)
				{
					Tracer.Log("ConvertStringSidToSid failed for sid '" + stringSid + "' with error code: " + Marshal.GetLastWin32Error());
				}
				
				// This branch always throws, so a SID that cannot be parsed never yields false.
				int lastError = Marshal.GetLastWin32Error();

				if (Tracer.Enabled)
				{
					Tracer.Log("Result from ConvertStringSidToSid is {0}", lastError);
				}

				Win32Exception w32e = new Win32Exception(lastError);
				throw w32e;			
			}

			return isMember;
		}
	
		private bool GroupSidÍsInComputerObject(string stringSid)
		{
			Tracer.LogEntrance();

			bool foundGroup = false;

			if (Tracer.Enabled)
			{
				Tracer.Log("SID to search for is {0}.", stringSid);
			}
			string objectPath = GetComputerObjectPath();
			if (Tracer.Enabled)
			{
				Tracer.Log("Binding to the computer object '{0}'.", objectPath);
			}

			// The path is the computer's directory name from GetComputerObjectPath, prefixed to
			// form an LDAP URL.
			System.DirectoryServices.DirectoryEntry computerObject = new System.DirectoryServices.DirectoryEntry("LDAP://" + objectPath);
			try
			{

			// TokenGroups is a constructed attribute, so it is loaded by naming it explicitly in
			// RefreshCache.
			string[] propertiesToRefresh = new string[] {"TokenGroups"};
			computerObject.RefreshCache(propertiesToRefresh);

			if (Tracer.Enabled)
			{
				Tracer.Log("Number of groups found is {0}.", computerObject.Properties["TokenGroups"].Count);
			}

			for (int i = 0; i < computerObject.Properties["TokenGroups"].Count; i++)
			{
				string tokenGroup;
				// Each entry is a binary SID converted back to string form so it can be compared
				// with Sid.
				ConvertSidToStringSid((byte[])computerObject.Properties["TokenGroups"][i], out tokenGroup);
				if (Tracer.Enabled)
				{
					Tracer.Log("SID string is {0}.", tokenGroup);
				}
				// Lower-casing both sides lets "S-1-5-..." match "s-1-5-..."; the loop stops at
				// the first match.
				if (tokenGroup.ToLower() == stringSid.ToLower())
				{
					if (Tracer.Enabled)
					{
						Tracer.Log("Group is found in AD Computer object");
					}

					foundGroup = true;
					break;
				}
			}
			}
			finally
			{
				computerObject.Dispose();
			}
			Tracer.LogExit();
			return foundGroup;
		}
		#endregion

		#region P/Invokes 

		[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		private static extern int ConvertStringSidToSid(
			[In, MarshalAs(UnmanagedType.LPTStr)] string StringSid,
			out IntPtr pSid);
			
		// If the function succeeds, the return value is nonzero.
		[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		private static extern int CheckTokenMembership(
			IntPtr tokenHandle,
			IntPtr sidToCheck,
			ref bool IsMember);

		//		When this function succeeds, the return value is true. 
		//		If the function fails, the return value is false. 
		//		To get extended error information, use the GetLastError function.
		[DllImport("Secur32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		[return : MarshalAs(UnmanagedType.U1)]
		private static extern bool GetUserNameEx(
			int extendedNameFormat,
			StringBuilder lpNameBuffer,
			ref int lpnSize);

		//		When this function succeeds, the return value is true. 
		//		If the function fails, the return value is false. 
		//		To get extended error information, use the GetLastError function.
		[DllImport("Secur32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		[return : MarshalAs(UnmanagedType.U1)]
		private static extern bool GetComputerObjectName(
			int nameFormat,
			StringBuilder lpNameBuffer,
			ref int lpnSize);
			
		[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		private static extern int ConvertSidToStringSid(
			byte[] pSid,
			out string sidString);
		#endregion

		#region HelperMethods
		private string GetUserName()
		{
			Tracer.LogEntrance();
			// Capacity in characters; the same variable is passed by reference as the buffer size.
			int nameLength = 512;
			StringBuilder name = new StringBuilder( nameLength );

			// A false return throws with the Win32 error instead of returning a partial name.
			if (!GetUserNameEx(2, name, ref nameLength))
				throw new Win32Exception(Marshal.GetLastWin32Error());

			Tracer.LogExit();
			return name.ToString();
		}

		private string GetComputerObjectPath()
		{
			Tracer.LogEntrance();
			int nameLength = 512;
			StringBuilder name = new StringBuilder( nameLength );

			// The returned name becomes the LDAP bind path, so a failure here stops the directory
			// fallback with an exception.
			if (!GetComputerObjectName(1, name, ref nameLength))
				throw new Win32Exception(Marshal.GetLastWin32Error());

			Tracer.LogExit();
			return name.ToString();
		}
		#endregion
	}
}
