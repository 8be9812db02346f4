using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;


namespace DalnoVik.Setup
{
	public class WindowsInstaller
	{
		private WindowsInstaller()
		{
		}
		
		/// <summary>
		/// Gets the engine version.
		/// </summary>
		/// <value>The engine version</value>
		public static string EngineVersion {
			get {
				string retString = null;
				if (engineVersion == null) {
					int sizeInoutParamForGettingMsiEngineVersion = 255;
					StringBuilder pathString = new StringBuilder(sizeInoutParamForGettingMsiEngineVersion);
					int msiReturn;
					IntPtr ptrToMsiSetInternalUIParams = System.IntPtr.Zero;
					//MsiSetInternalUI
					Win32.MsiSetInternalUI(UserInterfaceLevels.None, ref ptrToMsiSetInternalUIParams);
					
					//open a empty package
					IntPtr emptypackageptr = new IntPtr(0);
					msiReturn = Win32.MsiOpenPackage("", out emptypackageptr);
					try {
						if (msiReturn != 0) {
							throw new Win32Exception(msiReturn);
						}
						
						//get the property (current engine version)
						msiReturn = Win32.MsiGetProperty(emptypackageptr, "VersionMsi", pathString, ref sizeInoutParamForGettingMsiEngineVersion);
						retString = pathString.ToString();
					}
					finally {
						Win32.MsiCloseHandle(emptypackageptr);
					}
				} else {
					retString = engineVersion;
				}
				return retString;
			}
		}

        /// <summary>
        /// Determines this System.Version instances version is greater then Major=2. 
        /// </summary>
        /// <returns>true if version is at least 2 else false.</returns>
        public static bool IsEngineVersion2OrLater() {
            bool flag = false;
            int x = int.Parse(WindowsInstaller.EngineVersion[0].ToString());
            if (x >= 2) {
                flag = true;
            }
            else {
                flag = false;
            }
            return flag;
        }

        public static bool IsEngineVersion3OrLater()
		{
			return (new Version(WindowsInstaller.EngineVersion).Major >= 3);
		}

        private class Win32
		{
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiInstallProduct(string szPackagePath, string szCommandLine);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiConfigureProduct(string szProduct, InstallLevel installLevel, InstallState installState);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiGetLanguage(IntPtr MSIHANDLE);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiOpenPackage(string szPackagePath, out IntPtr hProduct);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiCloseHandle(IntPtr hAny);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiOpenPackageEx(string szPackagePath, int dwOptions, out IntPtr hProduct);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiOpenDatabase(string szDatabasePath, string szPersist, out IntPtr phDatabase);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiGetProperty(System.IntPtr hInstall, string szName, [MarshalAs(UnmanagedType.LPTStr)] System.Text.StringBuilder szValueBuf, ref System.Int32 pchValueBuf);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern UserInterfaceLevels MsiSetInternalUI(UserInterfaceLevels userInterfaceLevel, ref IntPtr phWnd);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern MsiInstallUiHandler MsiSetExternalUI([MarshalAs(UnmanagedType.FunctionPtr)] MsiInstallUiHandler handler, MsiInstallLogMode filter, IntPtr context);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiReinstallProduct(string szProduct, RepairTypes dwReinstallMode);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiAdvertiseProduct(string szPackagePath, string szScriptfilePath, string szTransforms, uint lgidLanguage);
			
			[DllImport("msi.dll", EntryPoint = "MsiAdvertiseScript", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiAdvertiseScript(string szScriptFile, uint dwFlags, IntPtr phRegData, bool fRemoveItems);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern uint MsiProcessAdvertiseScript(string szScriptFile, string szIconFolder, IntPtr phRegData, bool fShortcuts, bool fRemoveItems);
			
			[DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int MsiIsProductElevated(string szProductCode, out bool pfElevated);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiSourceListClearAll(string szProduct, string szUserName, uint dwFlags);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiSourceListAddSource([MarshalAs(UnmanagedType.LPTStr)] string szProduct, [MarshalAs(UnmanagedType.LPTStr)] string szUserName, int dwFlags, [MarshalAs(UnmanagedType.LPTStr)] string szSource);
			
			public enum MsiInstallMessage : long
			{
				FatalExit = (long)0x00000000,
				Error = (long)0x01000000,
				Warning = (long)0x02000000,
				User = (long)0x03000000,
				Info = (long)0x04000000,
				FilesInUse = (long)0x05000000,
				ResolveSource = (long)0x06000000,
				OutOfDiskSpace = (long)0x07000000,
				ActionStart = (long)0x08000000,
				ActionData = (long)0x09000000,
				Progress = (long)0x0A000000,
				CommonData = (long)0x0B000000,
				Initialize = (long)0x0C000000,
				Terminate = (long)0x0D000000,
				ShowDialog = (long)0x0E000000
			}
			
			/// <summary>
			/// Specifies the types of log messages sent through the external UI handler.
			/// The mode can be set through the MsiEnableLog function or the Log policy and
			/// from the command line.
			/// </summary>
			[FlagsAttribute()]
			public enum MsiInstallLogMode : uint
			{
				/// <summary>
				/// Disables logging.
				/// </summary>
				None = 0x00000000,
				/// <summary>
				/// Enables log entry: "MSI (f) (!!) [Time]: PROGRAM ENCOUNTERED UNEXPECTED ERROR: NT Code = %1"
				/// </summary>
				FatalExit = (1 << 0),
				/// <summary>
				/// Enables log entry: "Error %1. %2"
				/// </summary>
				Error = (1 << 1),
				/// <summary>
				/// Enables log entry: "Warning %1. %2"
				/// </summary>
				Warning = (1 << 2),
				/// <summary>
				/// Enables starting: log entry: "User policy value %1 is %2"
				/// </summary>
				User = (1 << 3),
				/// <summary>
				/// Enables starting: log entry: "Machine policy value %1 is %2"
				/// </summary>
				Info = (1 << 4),
				/// <summary>
				/// Enables log entry: "Verifying package --> %1"
				/// </summary>
				ResolveSource = (1 << 6),
				/// <summary>
				/// Enables information about available disk space: "%1 KB available, %2 KB required"
				/// </summary>
				OutOfDiskSpace = (1 << 7),
				/// <summary>
				/// Provides information about the start of an action:
				/// </summary>
				ActionStart = (1 << 8),
				/// <summary>
				/// Provides information about the actual data of an action.
				/// </summary>
				ActionData = (1 << 9),
				/// <summary>
				/// Provides common data for all actions
				/// </summary>
				CommonData = (1 << 11),
				/// <summary>
				/// Provides information about property being set:
				/// </summary>
				PropertyDump = (1 << 10),
				/// <summary>
				/// Provides status information about the installation.
				/// </summary>
				Verbose = (1 << 12),
				ExtraDebug = (1 << 13),
				/// <summary>
				/// Enables log entry: "%1: %2 of %3 Kbyte %4; elapsed time %5 seconds; remaining time %6 seconds"
				/// </summary>
				Progress = (1 << 10),
				/// <summary>
				/// Enables log entry: "=== Logging started %1 %2 ==="
				/// </summary>
				Initialize = (1 << 12),
				/// <summary>
				/// Enables log entry: "=== Logging stopped %1 %2 ==="
				/// </summary>
				Terminate = (1 << 13),
				/// <summary>
				/// Shows a dialog box in the UI indicating the progress of the installation.
				/// </summary>
				ShowDialog = (1 << 14),
				/// <summary>
				/// Combination of the message types that are sent through the external UI handler.
				/// </summary>
				ExternalUI = FatalExit | Error | Warning | User | ActionStart | ActionData | CommonData | Progress | ShowDialog
			}
			
			public delegate int MsiInstallUiHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPTStr)] string message);
			
			private Win32()
			{
			}
		}

		private static string engineVersion;
	}
	
	public class SetupException : ApplicationException {
		public SetupException(String message) : base(message) {
			
		}
	}

	public class RebootRequiredException : SetupException {
		public RebootRequiredException(String message) : base(message) {
			
		}
	}
	
	public class WindowsInstallerEngineNotSupportedException : SetupException {
		public WindowsInstallerEngineNotSupportedException(String message) : base(message) {
			
		}		
	}

	public class WindowsInstallerAdvertisementScriptCreationFailed : SetupException {
		public WindowsInstallerAdvertisementScriptCreationFailed(String message)
			: base(message) {

		}
	}    
}
