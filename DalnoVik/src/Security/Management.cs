/*
 * Creates local groups on a computer by calling NetLocalGroupAdd from Netapi32 with a Unicode
 * LOCALGROUP_INFO_1 record holding the group's name and comment. CreateGroup is the only entry
 * point, and the private constructor keeps the class from being instantiated.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DalnoVik.Security {
	#region Management

	public class Management {
		private Management() { }

		#region Win32 functions (Kernel32 and netapi32)

		static class Win32 {

			#region Win32 Structures

			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
			public struct LOCALGROUP_INFO_1 {
				[MarshalAs(UnmanagedType.LPWStr)]
				public string lgrpi1_name;

				[MarshalAs(UnmanagedType.LPWStr)]
				public string lgrpi1_comment;
			}

			#endregion

			#region Win32 API functions

			[DllImport("Netapi32.dll")]
			public static extern int
					NetLocalGroupAdd(
						[MarshalAs(UnmanagedType.LPWStr)]
                    string servername,
						int level,
					ref LOCALGROUP_INFO_1 buf,
					ref int parm_err
					);
			#endregion
		}

		#endregion

		static public void CreateGroup(string computer, string groupName, string groupComment) {
			int parm_err = 0;
			Win32.LOCALGROUP_INFO_1 groupInfo = new Win32.LOCALGROUP_INFO_1();

			groupInfo.lgrpi1_name = groupName;
			groupInfo.lgrpi1_comment = groupComment;

			// Level 1 tells the API to read the record as LOCALGROUP_INFO_1. A nonzero status is a
			// Win32 error code and is thrown as Win32Exception.
			int ret = Management.Win32.NetLocalGroupAdd(computer, 1, ref groupInfo, ref parm_err);

			if (ret != 0) {
				throw new Win32Exception(ret);
			}
		}
	}
	#endregion
}
