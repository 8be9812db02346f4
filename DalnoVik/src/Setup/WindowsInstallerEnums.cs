using System;

namespace DalnoVik.Setup
{
	// The Windows Installer (msi.dll) constants the installer wrapper passes on.

	public enum UserInterfaceLevels
	{
		None = 2
	}

	public enum InstallLevel
	{
		Minimum = 1,
		Maximum = 0xFFFF
	}

	public enum InstallState
	{
		Absent = 2,
		Local = 3
	}

	[Flags]
	public enum RepairTypes
	{
	}

	[Flags]
	public enum AdvertiseScriptFlags
	{
		CacheInfo = 0x1,
		ShortCuts = 0x4,
		MachineAssign = 0x8,
		RegistryConfigurationInfo = 0x20,
		RegistryClassInfo = 0x80,
		RegistryExtensionInfo = 0x100
	}
}
