using System;
using System.Text;
using System.Net;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections;
using System.Security.Principal;

namespace DalnoVik.Net.Dhcp
{
	/// <summary>
	/// Exposes methods for querying a DHCP server for its version,
	/// its subnets and the leases of its clients.
	/// </summary>
	public class DhcpServer
	{
		private string serverIpAddress;

		#region PInvoke and unmanaged structures etc...

		// WINAPI function import from DLL
		[DllImport( "dhcpsapi.dll", CharSet = CharSet.Unicode, SetLastError = true )]
		private static extern int DhcpGetVersion([MarshalAs(UnmanagedType.LPWStr)] string ServerIpAddress, out int MajorVersion, out int MinorVersion);

		// WINAPI structure for receiving subnet IP addresses
		[StructLayout(LayoutKind.Sequential, Size=8)]
		public class DhcpIpArray
		{
			public int NumElements;
			public IntPtr Elements;
		};

		// WINAPI function import from DLL
		[DllImport( "dhcpsapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int DhcpEnumSubnets([MarshalAs(UnmanagedType.LPWStr)] string ServerIpAddress, ref int ResumeHandle, int PreferredMaximum, out DhcpIpArray EnumInfo, out int ElementsRead, out int ElementsTotal);

		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		internal class DhcpHostInfo
		{
			internal int IpAddress;
			[MarshalAs( UnmanagedType.LPWStr )]
			internal string NetBiosName;
			[MarshalAs( UnmanagedType.LPWStr )]
			internal string HostName;
		}

		[StructLayout( LayoutKind.Sequential )]
		internal class DhcpDateTime
		{
			internal uint dwLowDateTime;
			internal uint dwHighDateTime;
		}

		[StructLayout( LayoutKind.Sequential )]
		internal class DhcpBinaryData
		{
			internal int DataLength = 0;
			internal IntPtr Data = IntPtr.Zero;
		}

		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		internal class NativeDhcpClientInfo
		{
			internal int ClientIpAddress;
			internal int SubnetMask;
			internal DhcpBinaryData ClientHardwareAddress;
			[MarshalAs( UnmanagedType.LPWStr )]
			internal string ClientName;
			[MarshalAs( UnmanagedType.LPWStr )]
			internal string ClientComment;
			internal DhcpDateTime ClientLeaseExpires;
			internal DhcpHostInfo OwnerHost;
		}

		public enum DhcpClientSearchTypes
		{
			DhcpClientIpAddress,
			DhcpClientHardwareAddress,
			DhcpClientName,
		}

		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
		public class DhcpSearchInfo
		{
			public DhcpClientSearchTypes SearchType;
			public string ClientName;
		}

		// WINAPI function import from DLL
		[DllImport( "dhcpsapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int DhcpGetClientInfo([MarshalAs(UnmanagedType.LPWStr)] string ServerIpAddress, DhcpSearchInfo SearchInfo, ref NativeDhcpClientInfo ClientInfo);

		// WINAPI function import from DLL
		[DllImport( "dhcpsapi.dll", SetLastError = true)]
		private static extern void DhcpRpcFreeMemory(IntPtr BufferPointer);

		#endregion

		public DhcpServer(string serverIpAddress)
		{
			this.serverIpAddress = serverIpAddress;
		}

		/// <summary>
		/// Finding the registered DHCP servers is not supported.
		/// </summary>
		/// <returns>Always null.</returns>
		public IPAddress[] FindAllRegisteredDHCPServers()
		{
			return null;
		}

		/// <summary>
		/// Returns the version of the current DHCP server.
		/// The version is given in the form MAJOR.minor, for
		/// example "5.2".
		/// </summary>
		public string ServerVersion
		{
			get
			{
				int majorVersion, minorVersion;
				int result = DhcpGetVersion(this.serverIpAddress, out majorVersion, out minorVersion);
				if(result != 0)
				{
					throw new Win32Exception(result);
				}
				return majorVersion + "." + minorVersion;
			}
		}

		/// <summary>
		/// Gets the ip address of the server as entered into the constructor.
		/// </summary>
		public string ServerIpAddress
		{
			get
			{
				return this.serverIpAddress;
			}
		}

		/// <summary>
		/// Finds all subnets serviced by the DHCP server represented
		/// by this class.
		/// </summary>
		public IPAddress[] ServerSubNets
		{
			get
			{
				int ResumeHandle = 0;
				DhcpIpArray EnumInfo;
				int ElementsRead;
				int ElementsTotal;
				
				ArrayList returnValues = new ArrayList();

				int MAX_PREFERRED_LENGTH = 100;

				int Result = 0;

				while(true)
				{
					Result = DhcpEnumSubnets(this.serverIpAddress, ref ResumeHandle, MAX_PREFERRED_LENGTH, out EnumInfo, out ElementsRead, out ElementsTotal);

					if ((Result == 0) || (Result == 259))
					{
						if (Result == 259)
							break;

						for (int i = 0; i < EnumInfo.NumElements; ++i)
						{
							int ip = Marshal.ReadInt32(EnumInfo.Elements, (i * 4));
							returnValues.Add(ConvertInt32ToIpAddress(ip));
						}

						if (EnumInfo.Elements != IntPtr.Zero)
							DhcpRpcFreeMemory(EnumInfo.Elements);

						if (ElementsRead >= ElementsTotal)
							break;
					}
					else
						throw new Win32Exception(Result);
				}

				return (IPAddress[])returnValues.ToArray(typeof(IPAddress));
			}
		}

		/// <summary>
		/// Gets the DHCP lease for a particular computer.
		/// </summary>
		/// <param name="computerName">Computer name to search for</param>
		/// <returns>The description and IP address of the computer being searched for</returns>
		public DhcpClientInformation FindComputerInformationByName(string computerName)
		{
			DhcpSearchInfo searchInfo = new DhcpSearchInfo();
			searchInfo.ClientName = computerName;
			searchInfo.SearchType = DhcpClientSearchTypes.DhcpClientName;

			NativeDhcpClientInfo nativeClientInfo = new NativeDhcpClientInfo();

			int result = DhcpGetClientInfo(this.serverIpAddress, searchInfo, ref nativeClientInfo);

			if (result != 0 && result != 20013)
				throw new Win32Exception(result);

			DhcpClientInformation clientInfo = ConvertNativeClientInfoToManagedInfo(nativeClientInfo);

			if (nativeClientInfo.ClientHardwareAddress.Data != IntPtr.Zero)
				DhcpRpcFreeMemory(nativeClientInfo.ClientHardwareAddress.Data);

			return clientInfo;
		}

		/// <summary>
		/// Takes the native client info structure, and converts all data into
		/// C# compliant formats.
		/// </summary>
		/// <param name="nativeClientInfo">C++ structure reflecting the client</param>
		/// <returns>C# structure reflecting the client</returns>
		private DhcpClientInformation ConvertNativeClientInfoToManagedInfo(NativeDhcpClientInfo nativeClientInfo)
		{
			DhcpClientInformation returnValue = new DhcpClientInformation();

			returnValue.clientIpAddress = ConvertInt32ToIpAddress(nativeClientInfo.ClientIpAddress);
			returnValue.subnetMask = ConvertInt32ToIpAddress(nativeClientInfo.SubnetMask);
			returnValue.clientComment = (nativeClientInfo.ClientComment == null ? "" : nativeClientInfo.ClientComment);
			returnValue.clientHardwareAddress = ConvertDhcpBinaryDataToMacAddress(nativeClientInfo.ClientHardwareAddress);
			returnValue.clientLeaseExpires = ConvertNativeTimeToDateTime(nativeClientInfo.ClientLeaseExpires);
			returnValue.clientName = (nativeClientInfo.ClientName == null ? "" : nativeClientInfo.ClientName);

			return returnValue;
		}

		/// <summary>
		/// Takes an int representing an IP address and converts it into a .NET IP address.
		/// </summary>
		/// <param name="int32IpAddressValue">int representing an IP address</param>
		/// <returns>.NET IP address</returns>
		private IPAddress ConvertInt32ToIpAddress(int int32IpAddressValue)
		{
			byte[] bytes = BitConverter.GetBytes(int32IpAddressValue);
			Array.Reverse(bytes);
			int32IpAddressValue = BitConverter.ToInt32(bytes, 0);
			return new IPAddress((uint)int32IpAddressValue);

		}

		/// <summary>
		/// Creates a MAC (HEX) address from a binary data structure.
		/// </summary>
		/// <param name="binaryData">Binary data structure as defined by the API</param>
		/// <returns>The bytes as two-digit hex values without separators</returns>
		private string ConvertDhcpBinaryDataToMacAddress(DhcpBinaryData binaryData)
		{
			string returnValue = "";
			for (int i = 0; binaryData.DataLength > i; i++)
			{
				returnValue += String.Format("{0:X2}", Marshal.ReadByte(binaryData.Data, i));
			}

			return returnValue;
		}

		/// <summary>
		/// Converts a native datetime structure into a C# DateTime object.
		/// </summary>
		/// <param name="nativeDateTime">Native DateTime structure</param>
		/// <returns>DateTime equivalent</returns>
		/// <remarks>WINAPI defines times as the number of 100-nanosecond intervals
		/// that have elapsed since 12:00 A.M. January 1, 1601</remarks>
		private DateTime ConvertNativeTimeToDateTime(DhcpDateTime nativeDateTime)
		{
			long complete = (((long)(nativeDateTime.dwHighDateTime)) << 32) | (uint)(nativeDateTime.dwLowDateTime);
			if (complete >= DateTime.MaxValue.ToFileTimeUtc())
				return DateTime.MaxValue;
			return DateTime.FromFileTime(complete);
		}

		public struct DhcpClientInformation
		{
			public IPAddress clientIpAddress;
			public IPAddress subnetMask;
			public string clientHardwareAddress;
			public string clientName;
			public string clientComment;
			public DateTime clientLeaseExpires;
		}
	}
}
