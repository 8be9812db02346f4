using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DalnoVik.Net.Dfs
{
	public class Dfs {
		#region Public Methods

		/// <summary>
		/// Get the DFS name for the current domain
		/// </summary>
		/// <returns>The DFS name.</returns>
		public static string GetDomainDfs(){
			string domainName = "";
			int domainNameLength = 255;
			StringBuilder buf = new StringBuilder(domainNameLength);
			int err = GetComputerNameEx(2,buf,ref domainNameLength);
			if(err>0){
				domainName = buf.ToString();
				return GetDomainDfs(domainName);
			} else {
				return "";
			}
		}

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
		private struct DFS_INFO_200 {
			[MarshalAs(UnmanagedType.LPWStr)] public string dfsName;
		}

		[DllImport("Kernel32.dll",CharSet=CharSet.Unicode, SetLastError = true)]
		static extern int GetComputerNameEx(
			int nameType,
			System.Text.StringBuilder buffer,
			ref int size);
		
		[DllImport("Netapi32.dll",CharSet = CharSet.Unicode, SetLastError = true)]
		static extern int NetDfsEnum(
			[MarshalAs(UnmanagedType.LPWStr)]string domain,
			// level
			int level,
			// maximum length for returned data, -1=unlimited
			int maxLen, 
			// pointer to the returned data
			out IntPtr buffer,
			// Retrieves the count of elements actually enumerated
			ref int readEntries, 
			// Always 0
			ref int resumeHandle);
		
		[DllImport("NETAPI32.DLL")]
		static extern int NetApiBufferFree(IntPtr buffer);

		/// <summary>
		/// Get the DFS name for a specified domain
		/// </summary>
		/// <param name="domain">Name of the domain</param>
		/// <returns>DFS name for the domain</returns>
		public static string GetDomainDfs(string domain){
			
			IntPtr buffer;
			int maxBufferSize = -1; // unlimited
			int itemsRead = 0;
			int eTag = 0; // always set to 0
			string dfsName = "";
			
			DFS_INFO_200 tempDFS_INFO;
			
			string resultPath=""; 
			int retval;
			
			retval = NetDfsEnum(domain,200,maxBufferSize,out buffer,ref itemsRead,ref eTag);
			
			// 5 - Access denied
			if (retval==0) { // 0 - Success
				// We only care about the DFSName
				tempDFS_INFO = (DFS_INFO_200)Marshal.PtrToStructure(buffer,typeof(DFS_INFO_200));
				dfsName = tempDFS_INFO.dfsName;
				// Release memory pointed to by the DFS_INFO
				NetApiBufferFree(buffer);
				buffer = System.IntPtr.Zero;
				
				resultPath = "\\\\"+domain+"\\"+dfsName;
			}
			return resultPath;
		}
		
		#endregion
		
	}
}
