/*
 * Tests whether the running Windows edition and service pack equal the values stored in OsVersion
 * and SpVersion. GetOperationSystemName builds the edition name from GetVersionEx data (major and
 * minor version, product type and suite mask), and that name is compared as an exact string. The
 * service pack is compared by its major number only. Both fields move unchanged to and from two
 * XML attributes.
 */
using System;
using System.Xml;
using System.Security.Principal;
using System.Runtime.InteropServices;
using DalnoVik.Diagnostics;

namespace DalnoVik.GroupPolicy.Targets
{
	public class OsTargetCriterionItem: TargetCriterionItemBase
	{
		//  Variables for storing the data
		public string OsVersion;
		public string SpVersion;

		/// <summary>
		/// Determines wether the item is satisfied.
		/// </summary>
		/// <param name="user">For user based criteria, the WindowsIdentity of the user, for system based critera, this will be a null reference.</param>
		/// <returns>Bolean indicating if the item is true.</returns>
		public override bool IsSatisfied(WindowsIdentity user)
		{
			bool	returnBoolean = false;

			// The service pack is checked only after the edition name matches exactly, case
			// included.
			if (OsVersion == GetOperationSystemName())
			{
				if (Tracer.Enabled)
					Tracer.Log("Os match check SP");
				// "(Any)" accepts every service pack; "(None)" is turned into "0" because
				// GetServicePackVersion reports 0 when no pack is installed.
				if (SpVersion == "(Any)")
				{
					returnBoolean = true;
				}
				else
				{
					string osVersionString = SpVersion;
					if (osVersionString == "(None)")
						osVersionString = "0";
					// Only the major number is compared, so SpVersion "2" also matches service
					// pack 2.1, because the minor part is never read.
					if (GetServicePackVersion().ToString() == osVersionString)
						returnBoolean = true;
				}
			}

			return returnBoolean;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			OsVersion = xmlTargetCriterionItem.GetAttribute("OperatingSystemVersion");
			SpVersion = xmlTargetCriterionItem.GetAttribute("ServicePack");
		}

		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			xmlTargetCriterionItem.SetAttribute("OperatingSystemVersion", this.OsVersion);
			xmlTargetCriterionItem.SetAttribute("ServicePack", this.SpVersion);
		}

		public override string ToString()
		{
			return this.OsVersion + " " + this.SpVersion;
		}

		#region WIN32 enums and structs
		/// <summary>
		/// Managed mirror of the structure GetVersionEx fills. szCSDVersion is marshalled inline as
		/// a 128-character buffer, and the fields after it carry the service pack, suite mask and
		/// product type used below.
		/// </summary>
		private struct OSVERSIONINFO
		{
			public int    dwOSVersionInfoSize;
			public int    dwMajorVersion;
			public int    dwMinorVersion;
			public int    dwBuildNumber;
			public int    dwPlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szCSDVersion;
			public short  wServicePackMajor;
			public short  wServicePackMinor;
			public short  wSuiteMask;
			public byte   wProductType;
		}

		/// <summary>
		/// Bit values of the suite mask, tested with &amp; because several can be set at once.
		/// </summary>
		[Flags]
		private enum OperatingSystemTypes : int
		{
			SmallBusiness = 1,
			Enterprise = 2,
			BackOffice = 4,
			Communications = 8,
			TerminalServices = 16,
			SmallBusinessRestricted = 32,
			EmbeddedNt = 64,
			Datacenter = 128,
			SingleUserTs = 256,
			Personal = 512,
			Blade = 1024,
			EmbeddedRestricted = 2048,
			SecurityAppliance = 4096
		}

		private enum OperatingSystemRoles: byte
		{
			Workstation = 1,
			Dc = 2,
			Server = 3
		}

		#endregion

		#region WIN32 methods
		[DllImport("kernel32.Dll", EntryPoint="GetVersionEx")]
		private static extern short GetVersionEx(ref OSVERSIONINFO o); 
		#endregion

		/// <summary>
		/// Gets the name of the operating system, returns an empty string if it is not recognized.
		/// </summary>
		/// <returns>Name of the operating system</returns>
		private string GetOperationSystemName()
		{
			OSVERSIONINFO osVersionInfo = new OSVERSIONINFO();
			// GetVersionEx reads this size field to learn how large a structure it was given, so
			// it must be set before the call.
			osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
			GetVersionEx(ref osVersionInfo);
			OperatingSystemTypes osTypes = (OperatingSystemTypes)osVersionInfo.wSuiteMask;

			// Only major version 5 is mapped; every other major version gives the empty name.
			if (osVersionInfo.dwMajorVersion != 5)
				return "";

			switch (osVersionInfo.dwMinorVersion)
			{
				case 0:
					// Product type 1 marks the workstation edition and is checked before any suite
					// bit.
					if (osVersionInfo.wProductType == 1)
						return "Windows 2000 Professional";
					// Enterprise is tested before Datacenter here, so a mask carrying both (2 +
					// 128 = 130) is named Advanced Server.
					if ((osTypes & OperatingSystemTypes.Enterprise) == OperatingSystemTypes.Enterprise)
						return "Windows 2000 Advanced Server";
					if ((osTypes & OperatingSystemTypes.Datacenter) == OperatingSystemTypes.Datacenter)
						return "Windows 2000 Datacenter Server";
					return "Windows 2000 Server";
				case 1:
					return "Windows XP Professional";
				case 2:
					// Here the order is reversed: a mask of 130 is named Datacenter Edition, and
					// the Blade bit (1024) maps to Web Edition.
					if ((osTypes & OperatingSystemTypes.Datacenter) == OperatingSystemTypes.Datacenter)
						return "Windows Server 2003, Datacenter Edition";
					if ((osTypes & OperatingSystemTypes.Enterprise) == OperatingSystemTypes.Enterprise)
						return "Windows Server 2003, Enterprise Edition";
					if ((osTypes & OperatingSystemTypes.Blade) == OperatingSystemTypes.Blade)
						return "Windows Server 2003, Web Edition";
					return "Windows Server 2003, Standard Edition";
			}
			return "";
		}

		/// <summary>
		/// Gets the Service pack Version number of the System, returns 0 if no Service pack Installed
		/// </summary>
		/// <returns>Major version of the Service pack</returns>
		private static int GetServicePackVersion()
		{
			// Each call queries the system again; nothing is cached between IsSatisfied calls.
			OSVERSIONINFO osVersionInfo = new OSVERSIONINFO();
			osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
			GetVersionEx(ref osVersionInfo);
			return osVersionInfo.wServicePackMajor;
		}
	}
}
