using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;


namespace DalnoVik.Setup
{
	/// <summary>
	/// A class to handle Windows Installer. Used for removing patches from installed applications.
	/// </summary>
	public class WindowsInstallerPatch
	{
		#region Win32 functions
		private class Win32
		{
			[DllImport("msi.dll",CharSet=CharSet.Unicode)]
			public static extern UserInterfaceLevels MsiSetInternalUI(UserInterfaceLevels userInterfaceLevel, ref IntPtr phWnd);
			[DllImport("msi.dll", CharSet=CharSet.Unicode)]
			public static extern int MsiGetPatchInfo(string szPatch, string szAttribute, StringBuilder lpValueBuf, ref int pcchValueBuf);
			[DllImport("msi.dll", CharSet=CharSet.Unicode)]
			public static extern int MsiGetPatchInfoEx(string szPatchCode, string szProductCode, string szUserSid, InstallContexts dwContext, string szProperty, StringBuilder lpValue, ref int pcchValue);
			[DllImport("msi.dll", CharSet=CharSet.Unicode)]
			public static extern int MsiRemovePatches
				([MarshalAs(UnmanagedType.LPTStr)]string szPatchList
				,[MarshalAs(UnmanagedType.LPTStr)]string szProductCode
				,Win32.InstallTypes eUninstallType
				,[MarshalAs(UnmanagedType.LPTStr)]string szPropertyList);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern MsiInstallUiHandler MsiSetExternalUI([MarshalAs(UnmanagedType.FunctionPtr)] MsiInstallUiHandler handler, MsiInstallLogMode filter, IntPtr context);

			private Win32()
			{}

			public enum InstallTypes : int
			{
				Default = 0x00000000,
				NetworkImage = 0x00000001,
				SingleInstance = 0x00000002
			}

			[FlagsAttribute()]
			public enum MsiInstallContexts : int
			{
				FirstVisible = 0x00000000,		// Search per-user managed and unmanaged, then all per-machine installs.
				None = 0x00000000,				
				UserManaged = 0x00000001,		// Per-user installs that were managed.
				UserUnmanaged = 0x00000002,		// Per-user installs that were not managed.
				Machine = 0x00000004,			// Per-machine install.
				All = 0x00000007,				// All data. Bitwise OR of constants 1+2+4 defined above
				AllUserManaged = 0x00000008		// Used to enumerate for all users (only valid for the szUserSid parameter).
			} // end enum

			public enum MsiInstallMessage : long
			{
				FatalExit = 0x00000000,  // Premature termination, possibly fatal OOM
				Error = 0x01000000,  // Formatted error message
				Warning = 0x02000000,  // Formatted warning message
				User = 0x03000000,  // User request message
				Info = 0x04000000,  // Informative message for log
				FilesInUse = 0x05000000,  // List of files in use that need to be replaced
				ResolveSource = 0x06000000,  // Request to determine a valid source location
				OutOfDiskSpace = 0x07000000,  // Insufficient disk space message
				ActionStart = 0x08000000,  // Start of action: action name & description
				ActionData = 0x09000000,  // Formatted data associated with individual action item
				Progress = 0x0A000000,  // Progress gauge info sent to external UI
				CommonData = 0x0B000000,	// Information about data requried by UI
				Initialize = 0x0C000000,  // Sent prior to UI initialization, no string data
				Terminate = 0x0D000000,	// Sent after UI termination, no string data
				ShowDialog = 0x0E000000,  // Sent prior to display or authored dialog or wizard
			}

			/// <summary>
			/// MsiInstallLogMode, Determines what messages will be sent to the external UI (Undocumented in msi.h).
			/// </summary>
			[Flags()]
			internal enum MsiInstallLogMode : uint
			{
				None						= 0x00000000,  
				FatalExit                   = 0x00000001,  // same as legacy INSTALLLOGMODE_FATALEXIT ,
				Error                       = 0x00000002,  // same as legacy INSTALLLOGMODE_ERROR ,
				Warning                     = 0x00000004,  // same as legacy INSTALLLOGMODE_WARNING ,
				User                        = 0x00000008,  // same as legacy INSTALLLOGMODE_USER ,
				Info                        = 0x00000010,  // same as legacy INSTALLLOGMODE_INFO ,
				ResolveSource               = 0x00000040,  // same as legacy INSTALLLOGMODE_RESOLVESOURCE ,
				OutOfDiskSpace              = 0x00000080,  // same as legacy INSTALLLOGMODE_OUTOFDISKSPACE ,
				ActionStart                 = 0x00000100,  // same as legacy INSTALLLOGMODE_ACTIONSTART ,
				ActionData                  = 0x00000200,  // same as legacy INSTALLLOGMODE_ACTIONDATA ,
				CommonData					= 0x00000800,
				PropertyDump                = 0x00000400,  // same as legacy INSTALLLOGMODE_PROGRESS "," verbose log only,
				Verbose	                    = 0x00001000,  // same as legacy INSTALLLOGMODE_VERBOSE ,
				ExtraDebug                  = 0x00002000,  // same as legacy INSTALLLOGMODE_EXTRADEBUG , not supported,,
				Progress                    = 0x00000400,	// same as legacy INSTALLLOGMODE_PROGRESS, not supported,,
				Initialize                  = 0x00001000,  // same as legacy INSTALLLOGMODE_INITIALIZE,,
				Terminate                   = 0x00002000,  // same as legacy INSTALLLOGMODE_TERMINATE , not supported,,
				ShowDialog                  = 0x00004000,  // same as legacy INSTALLLOGMODE_SHOWDIALOG , not supported,,
				ExternalUI                  = 0x00004F0F	// Default to a suitable value.
			}


			public delegate int MsiInstallUiHandler(IntPtr context, uint messageType,[MarshalAs(UnmanagedType.LPTStr)] string message);
		}
		#endregion

		private const string windowsInstallerExecutionMutex = "dalnoVikWindowsInstallerMutex";
		string patchGuid;
		string productGuid;
		string lastErrorMessage = "";

		#region Constructors
		/// <summary>
		/// Create a new instance of a windows installer patch
		/// </summary>
		/// <param name="patchGuid">GUID of a patch to manipulate</param>
		public WindowsInstallerPatch(Guid patchGuid)
		{
			this.patchGuid = patchGuid.ToString("B");
			this.productGuid = Guid.Empty.ToString("B");
		}

		/// <summary>
		/// Create a new instance of a windows installer patch
		/// </summary>
		/// <param name="patchGuid">GUID of a patch to manipulate</param>
		/// <param name="productGuid">GUID of a application to manipulate</param>
		public WindowsInstallerPatch(string patchGuid, string productGuid)
		{
			this.patchGuid = patchGuid;
			this.productGuid = productGuid;
		}

		/// <summary>
		/// Create a new instance of a windows installer patch
		/// </summary>
		/// <param name="patchGuid">GUID of a patch to manipulate</param>
		/// <param name="productGuid">GUID of a application to manipulate</param>
		public WindowsInstallerPatch(Guid patchGuid, Guid productGuid)
		{
			this.patchGuid = patchGuid.ToString("B");
			this.productGuid = productGuid.ToString("B");
		}
		#endregion

		#region Remove()
		/// <summary>
		/// Remove the patch from all applications on the computer.
		/// </summary>
		public void Remove()
		{
			this.Remove(Guid.Empty, UserInterfaceLevels.None, null);
		}

		/// <summary>
		/// Remove the patch from the specified productGuid on the computer.
		/// </summary>
		/// <param name="windowsInstallerProduct">the product to remove the patch from, use Guid.Empty if it should be removed from all products.</param>
		/// <param name="userInterfaceLevel">the userinterfacelevel to use when removing the patch.</param> 
		public void Remove(Guid windowsInstallerProduct, UserInterfaceLevels userInterfaceLevel)
		{
			this.Remove(windowsInstallerProduct, userInterfaceLevel, null);
		}

		/// <summary>
		/// Remove the patch from the specified productGuid on the computer.
		/// </summary>
		/// <param name="windowsInstallerProduct">the product to remove the patch from, use Guid.Empty if it should be removed from all products.</param>
		/// <param name="userInterfaceLevel">the userinterfacelevel to use when removing the patch.</param> 
		/// <param name="windowsInstallerParameters">String containing the optional recognized Windows Installer Parameters.</param>
		public void Remove(Guid windowsInstallerProduct, UserInterfaceLevels userInterfaceLevel, string windowsInstallerParameters)
		{
			this.Remove(windowsInstallerProduct, userInterfaceLevel, windowsInstallerParameters, IntPtr.Zero);
		}

		/// <summary>
		/// Remove the patch from the specified productGuid on the computer.
		/// </summary>
		/// <param name="windowsInstallerProduct">the product to remove the patch from, use Guid.Empty if it should be removed from all products.</param>
		/// <param name="userInterfaceLevel">the userinterfacelevel to use when removing the patch.</param> 
		/// <param name="windowsInstallerParameters">String containing the optional recognized Windows Installer Parameters.</param>
		/// <param name="parentWindow">handle to the parent window used for displaying error messages to the user.</param>
		public void Remove(Guid windowsInstallerProduct, UserInterfaceLevels userInterfaceLevel, string windowsInstallerParameters, IntPtr parentWindow)
		{
			Diagnostics.Tracer.LogEntrance();

			if (!WindowsInstaller.IsEngineVersion3OrLater())
			{
				throw new WindowsInstallerEngineNotSupportedException(string.Format("Removing patches requires Windows Installer 3.0 or later on the computer, current version is '{0}'.", WindowsInstaller.EngineVersion));
			}

			if (Diagnostics.Tracer.Enabled)
			{
				Diagnostics.Tracer.Log("Get Windows Installer execution mutex");
			}

			Mutex mutex = new Mutex(false, windowsInstallerExecutionMutex);
			try
			{
				mutex.WaitOne();
				// we have the mutex

				if (Diagnostics.Tracer.Enabled)
				{
					Diagnostics.Tracer.Log("Mutex grabbed");
				}

				if (Diagnostics.Tracer.Enabled)
				{
					Diagnostics.Tracer.Log("Settings user interface level to '{0}'", userInterfaceLevel.ToString());
				}

				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);
				int returnValue = 0;
				this.lastErrorMessage = null;

				Win32.MsiInstallUiHandler returnValueFromPreviousCall = null;
				bool externalUiSet = false;
				// Set external UIHandler so that we can control error reporting and get the last message
				Win32.MsiInstallUiHandler uiHandler = new Win32.MsiInstallUiHandler(OnExternalUi);
				try
				{
					try
					{
						returnValueFromPreviousCall = Win32.MsiSetExternalUI(uiHandler, Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error, IntPtr.Zero);
						externalUiSet = true;
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("Windows Installer messages will be intercepted");
						}
					}
					catch
					{
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("Could not create the callback");
						}
						// no problem, just go on this callback feature is optional
					}

					returnValue = 0;
					if (windowsInstallerProduct == Guid.Empty)
					{
						// remove the patch from all packages on the computer
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("Remove the patch from all packages on the computer.");
						}
						string[] installedApplications = WindowsInstallerProduct.GetAllInstalledApplications(null);
						foreach (string appGuid in installedApplications)
						{
							WindowsInstallerProduct wiProduct = new WindowsInstallerProduct(new Guid(appGuid));
							bool applied = wiProduct.PatchIsApplied(new Guid(this.patchGuid), null);
							if (Diagnostics.Tracer.Enabled)
							{
								Diagnostics.Tracer.Log("Patch is applied to '{0}': '{1}', it will now be removed.", wiProduct.ProductName, applied);
							}

							if (applied)
							{
								returnValue = Win32.MsiRemovePatches(this.patchGuid, appGuid,
									Win32.InstallTypes.SingleInstance, windowsInstallerParameters);
								if (returnValue != 0)
								{
									break;
								}
							}
						}
					}
					else
					{
						// remove the patch from one specific package on the computer
						WindowsInstallerProduct wiProduct = new WindowsInstallerProduct(windowsInstallerProduct);
						bool applied = wiProduct.PatchIsApplied(new Guid(this.patchGuid), null);
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("Patch is applied to '{0}': '{1}'.", wiProduct.ProductName, applied);
						}

						if (applied)
						{
							returnValue = Win32.MsiRemovePatches(this.patchGuid, windowsInstallerProduct.ToString("B"),
								Win32.InstallTypes.SingleInstance, windowsInstallerParameters);
						}
					}
				}
				finally
				{
					if (externalUiSet)
						Win32.MsiSetExternalUI(returnValueFromPreviousCall, Win32.MsiInstallLogMode.None, IntPtr.Zero);

					GC.KeepAlive(uiHandler);
				}

				switch (returnValue)
				{
					case 0:
						// ok
						break;
					case 3010:
					case 1641:
						// reboot required
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("The setup requested a reboot to complete");
						}
						throw new RebootRequiredException("The installation requested a reboot");
					default:
						// some kind of error
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("An error occurred during installation with the error code '{0}'", returnValue.ToString());
						}
						if (this.lastErrorMessage == null || this.lastErrorMessage.Length == 0)
							throw new Win32Exception(returnValue);
						else
							throw new Win32Exception(returnValue, this.lastErrorMessage);
				}
			}
			finally
			{
				if (mutex != null)
				{
					mutex.ReleaseMutex();
					mutex.Close();
				}
			}

			Diagnostics.Tracer.LogExit();
		}
		#endregion

		#region OnExternalUi
		/// <summary>
		/// Callback for MsiSetExternalUI (to intercept error messages and UI that should not be displayed)
		/// </summary>
		private int OnExternalUi(IntPtr context, uint messageType, string message)
		{
			// Mask off the message type from the enumeration.
			Win32.MsiInstallMessage msiMessageType =
				(Win32.MsiInstallMessage)(long)((ulong)(0xff000000 & messageType));

			if (Diagnostics.Tracer.Enabled)
			{
				Diagnostics.Tracer.Log("Windows Installer message {0}", msiMessageType);
			}

			try
			{
				switch (msiMessageType)
				{
					case Win32.MsiInstallMessage.Error:
					{
						// This message type is sent for detailed error info. 
						// Process and log the error message text.
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("An error message was recieved with text '{0}'.", message);
						}
						this.lastErrorMessage = message;
						break;
					}
					case Win32.MsiInstallMessage.FatalExit:
					{
						if (Diagnostics.Tracer.Enabled)
						{
							Diagnostics.Tracer.Log("An fatal error message was recieved with text '{0}'.", message);
						}
						this.lastErrorMessage = message;
						break;
					}
				}
			}
			catch(Exception ex)
			{
				if (Diagnostics.Tracer.Enabled)
				{
					Diagnostics.Tracer.Log("An exception occurred when processing Windows Installer Messages, exception is {0}.", ex.Message);
				}
			}

			// Return zero to indicate default UI processing.
			// This is automated client mode, with no external UI.
			return 0;
		}
		#endregion

		#region LocalPackagePath
		/// <summary>
		/// The path to the local package where the patch is registered.
		/// </summary>
		/// <value>Path to the local package</value>
		public string LocalPackagePath
		{
			get
			{ 
				return this.GetPatchProperty("LocalPackage");
			}
		}

		/// <summary>
		/// Call MsiGetPatchInfo to get a property for the patch.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <returns>String containing the property.</returns>
		private string GetPatchProperty(string propertyName)
		{
			IntPtr handle = IntPtr.Zero;
			Win32.MsiSetInternalUI(UserInterfaceLevels.None, ref handle);

			StringBuilder returnValue = null;
			int dwValueBuf = 50;
			int status;
			do
			{
				dwValueBuf *= 2;
				int dwValueBufTemp = dwValueBuf;
				returnValue = new StringBuilder(dwValueBufTemp);
				status = Win32.MsiGetPatchInfo(this.patchGuid, propertyName, returnValue, ref dwValueBufTemp);

			} while (status == 234); // more data

			if (status == 1608)
				return null; // unknown setting

			if (status != 0)
			{
				throw new Win32Exception(status);
			}
			return returnValue.ToString();

		}
		#endregion
	}
}
