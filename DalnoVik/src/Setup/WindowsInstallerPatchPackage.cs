using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using System.Threading;

using System.ComponentModel;
using System.Runtime.InteropServices;

namespace DalnoVik.Setup
{
    public class WindowsInstallerPatchPackage
    {
        /// <summary>
        /// This is used as a mutex to prevent multiple instances of Caltafen Deploy
        /// from calling the Windows Installer COM interfaces at the same time
        /// </summary>
        private const string windowsInstallerExecutionMutex = "dalnoVikWindowsInstallerMutex";

        private string pathToPatchPackage;
        private string patchGuid;
        private string productGuid;

        private class Win32
        {
            [DllImport("msi.dll")]
            public static extern UserInterfaceLevels MsiSetInternalUI(UserInterfaceLevels userInterfaceLevel, ref IntPtr phWnd);

            [DllImport("msi.dll", CharSet = CharSet.Auto)]
            public static extern int MsiGetPatchInfo(string szPatch, string szAttribute, StringBuilder lpValueBuf, ref Int32 pcchValueBuf);

            [DllImport("msi.dll", CharSet = CharSet.Auto)]
            public static extern int MsiGetPatchInfoEx(string szPatchCode, string szProductCode, string szUserSid, InstallContexts dwContext, string szProperty, StringBuilder lpValue, ref Int32 pcchValue);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiSourceListAddSource([MarshalAs(UnmanagedType.LPTStr)]string szProduct, [MarshalAs(UnmanagedType.LPTStr)] string szUserName, Int32 dwFlags, [MarshalAs(UnmanagedType.LPTStr)] string szSource);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiSourceListAddSourceEx([MarshalAs(UnmanagedType.LPTStr)]string szProductCodeOrPatchCode, [MarshalAs(UnmanagedType.LPTStr)] string szUserSid, MsiInstallContexts dwContext, UInt32 dwOptions, [MarshalAs(UnmanagedType.LPTStr)] string szSource, Int32 dwIndex);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiGetSummaryInformation(int msihandle, string szDatabasePath, int uiUpdateCount, ref IntPtr SummaryInfo);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiSummaryInfoGetPropertyCount(IntPtr SummaryInfo, ref int PropertyCount);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiSummaryInfoPersist(IntPtr SummaryInfo);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern Int32 MsiSummaryInfoGetProperty(IntPtr hSummaryInfo, int uiProperty, out int puiDataType, out int piValue, out System.Runtime.InteropServices.ComTypes.FILETIME pftValue, StringBuilder szValueBuf, ref Int32 pcchValueBuf);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern Int32 MsiInstallProduct(string szPackagePath, string szCommandLine);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiConfigureProduct(string szProduct, InstallLevel installLevel, InstallState installState);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiConfigureProductEx(string szProduct, InstallLevel installLevel, InstallState installState, string szCommandLine);

            [DllImport("msi.dll", CharSet = CharSet.Auto)]
            public static extern InstallState MsiQueryProductState(string szProduct);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiGetLanguage(IntPtr MSIHANDLE);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiOpenPackage(string szPackagePath, out IntPtr hProduct);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiCloseHandle(IntPtr hAny);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiOpenPackageEx(string szPackagePath, Int32 dwOptions, out IntPtr hProduct);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern int MsiOpenDatabase(string szDatabasePath, string szPersist, out IntPtr phDatabase);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern Int32 MsiGetProperty(IntPtr hInstall, string szName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder szValueBuf, ref Int32 pchValueBuf);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern MsiInstallUiHandler MsiSetExternalUI([MarshalAs(UnmanagedType.FunctionPtr)] MsiInstallUiHandler handler, MsiInstallLogMode filter, IntPtr context);

            public delegate int MsiInstallUiHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPTStr)] string message);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiReinstallProduct(string szProduct, RepairTypes dwReinstallMode);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiAdvertiseProduct(string szPackagePath, string szScriptfilePath, string szTransforms, UInt32 lgidLanguage);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiAdvertiseScript(string szScriptFile, UInt32 dwFlags, IntPtr phRegData, bool fRemoveItems);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern UInt32 MsiProcessAdvertiseScript(string szScriptFile, string szIconFolder, IntPtr phRegData, bool fShortcuts, bool fRemoveItems);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiIsProductElevated(string szProductCode, out bool pfElevated);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiSourceListClearAll(string szProduct, string szUserName, UInt32 dwFlags);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiEnumProducts(Int32 iProductIndex, StringBuilder lpProductBuf);

            /// <summary>
            /// This function is used to enumerate the patches of a product in the order in which the patches were applied.
            /// </summary>
            /// <param name="szProduct">Specifies the product code to be enumerated. Cannot be NULL.</param>
            /// <param name="iPatchIndex">Specifies the index of the table being enumerated. This value should start with 0 for the first patch.</param>
            /// <param name="lpPatchBuf">Receive the patch GUIDs. It is recommended that this buffer be of size [MAX_GUID_CHARS]+1.</param>
            /// <param name="lpTransformsBuf">Receive the absolute path name of the transforms applied to the patch. To determine greater sizes need for this parameter, call this method with NULL. The method will update <paramref name="pcchTransformsBuf"/> with the minimum size required. </param>
            /// <param name="pcchTransformsBuf">Pass in the size of <paramref name="lpTransformsBuf"/> buffer in characters. </param>
            /// <returns>the absolute path name of the transforms applied to the patch</returns>
            /// <see cref="http://msdn.microsoft.com/en-us/library/aa370668.aspx"/>
            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiEnumPatches(string szProduct, UInt32 iPatchIndex, StringBuilder lpPatchBuf, StringBuilder lpTransformsBuf, ref Int32 pcchTransformsBuf);

            /// <summary>
            /// This function installs multiple patch packages (sequence patching).
            /// </summary>
            /// <param name="szPatchPackages">Semicolon separated list of patch packages names with absolute paths</param>
            /// <param name="szProductCode">product code to patch (or null)</param>
            /// <param name="szPropertiesList">public properties (or null). </param>
            /// <returns>ERROR_SUCCESS or an error code defined in winerror.h</returns>
            /// <seealso cref="http://msdn.microsoft.com/en-us/library/aa370596.aspx"/>
            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern Int32 MsiApplyMultiplePatches([MarshalAs(UnmanagedType.LPTStr)] string szPatchPackages, [MarshalAs(UnmanagedType.LPTStr)] string szProductCode, [MarshalAs(UnmanagedType.LPTStr)] string szPropertiesList);

            [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int MsiSourceListSetInfo([MarshalAs(UnmanagedType.LPTStr)] string szProductCodeOrPatchCode, [MarshalAs(UnmanagedType.LPTStr)] string szUserSid, MsiInstallContexts dwContext, Int32 dwOptions, [MarshalAs(UnmanagedType.LPTStr)] string szProperty, [MarshalAs(UnmanagedType.LPTStr)] string szValue);

            private Win32()
            {
            }

            /// <summary>
            /// Context, in which an installation is performed
            /// </summary>
            [Flags]
            public enum MsiInstallContexts : int
            {
                FirstVisible = 0,
                None = 0,
                UserManaged = 1,
                UserUnmanaged = 2,
                Machine = 4,
                All = UserManaged | UserUnmanaged | Machine
                , AllUserManaged = 8
            }

            /// <summary>
            /// This enumeration defines the type of messages received in external UI hander
            /// </summary>
            public enum MsiInstallMessage : long
            {
                /// <summary>
                /// Premature termination, possibly fatal out of memory.
                /// </summary>
                FatalExit = 0,

                /// <summary>
                /// Formatted error message, user will be asked for abort/cancel/ignore
                /// If no UI handler is present, the return value indicates the action taken
                ///   0 - IDABORT, 2 - IDIGNORE, 3 - IDCANCEL.
                /// </summary>
                Error = 0x01000000,

                /// <summary>
                /// Formatted warning message, user will be asked cancel/ignore.
                /// If no UI handler is present, the return value indicates the action taken
                ///   2 - IDIGNORE, 3 - IDCANCEL.
                /// </summary>
                Warning = 0x02000000,

                /// <summary>
                /// User request message, reserved for parameters not covered by
                /// other messages
                /// </summary>
                User = 0x03000000,

                /// <summary>
                /// Informative message for log files, not a dialog box.
                /// </summary>
                Info = 0x04000000,

                /// <summary>
                /// List of files in use that need to be replaced
                /// </summary>
                FilesInUse = 0x05000000,

                /// <summary>
                /// Request to determine a valid source location. The UI and logging attributes of the request are only valid once
                /// the source has been resolved.
                /// </summary>
                ResolveSource = 0x06000000,

                /// <summary>
                /// Insufficient disk space, the error dialog is displayed if the user interface has been selected.
                /// Return 1 for "No", 0 to "Exit"
                /// </summary>
                OutOfDiskSpace = 0x07000000,

                /// <summary>
                /// Start of action with progress is the number of ticks of the progress gauge for one action
                /// </summary>
                ActionStart = 0x08000000,

                /// <summary>
                /// Contains name of the action followed by details about the action
                /// </summary>
                ActionData = 0x09000000,

                /// <summary>
                /// Control progress gauge and install states in GUI, third parameter is the Message enum
                /// </summary>
                Progress = 0x0A000000,

                /// <summary>
                /// Enabel Cancel button, return 1 to allow cancel, 0 to disable cancel
                /// </summary>
                CommonData = 0x0B000000,

                /// <summary>
                /// Called when a valid user interface handler has been installed. No return value.
                /// </summary>
                /// <remarks>
                /// Since the value returned from the callback in response to normal messages is a return code that has no
                /// effect on the installer, the installer does not have any way of detecting whether a user interface handler the
                /// previous level is installed. The installer uses this message to determine whether a user interface handler is
                /// installed.
                ///
                /// This message is also sent to the callback installed using MsiSetExternalUI when that routine is
                /// called to set an external handler that is enabled. The NULL value in the szMessage parameter can be used to
                /// determine handlers that will receive progress messages.
                /// </remarks>
                Initialize = 0x0C000000,

                /// <summary>
                /// Called when the validUI handler is no longer used.
                /// </summary>
                Terminate = 0x0D000000,

                /// <summary>
                /// called by installer to show a user intrface dialog box.
                /// </summary>
                /// <remarks>
                /// When this message is received, the callback function should call the WinMain function. WinMain creates
                /// the dialog box, gets results back from the dialog box, then cleans up the resources. WinMain should pass the
                /// following information to Installer with the MsiProcessMessage function
                ///
                /// The window handle of the main installer dialog box. Dialog boxes opened in response to the
                /// INSTALLMESSAGE_SETDESTFOLDER message should be a child of this window. The window handle is stored in the
                /// HWND property as a decimal number.
                ///
                /// The code for the button that closes the dialog box. The code identifies which button was clicked. Common return
                /// codes defined in WINUSER.H are:
                /// IDOK for Next
                /// IDCANCEL for Cancel
                /// IDYES for Yes
                /// IDNO for No
                /// IDRETRY for Retry
                /// </remarks>
                ShowDialog = 0x0E000000
            }

            /// <summary>
            /// Specifies UI levels to be used in external ui handler
            /// </summary>
            [Flags]
            internal enum MsiInstallLogMode : uint
            {
                None = 0,
                FatalExit = 1,
                Error = 2,
                Warning = 1 << 2,
                User = 1 << 3,
                Info = 1 << 4,
                ResolveSource = 1 << 6,
                OutOfDiskSpace = 1 << 7,
                ActionStart = 1 << 8,
                ActionData = 1 << 9,
                CommonData = 1 << 11,
                PropertyDump = 1 << 10,
                Verbose = 1 << 12,
                ExtraDebug = 1 << 13,
                Progress = 1 << 10, //Log progress info (from "progress" messages)
                Initialize = 1 << 12, //Log initial UI parameters (from "initialize" messages)
                Terminate = 1 << 13, //Log termination UI parameters (from "terminate" messages)
                ShowDialog = 1 << 14, //Log the parameters for entry into a modal dialog (from "showdialog" messages)
                ExternalUI = FatalExit | Error | Warning | User | ActionStart | ActionData | Progress | CommonData | ShowDialog
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pathToPatchPackage">Path to the patch package</param>
        /// <param name="patchGuid">GUID of the patch</param>
        public WindowsInstallerPatchPackage(string pathToPatchPackage, Guid patchGuid)
            : this(pathToPatchPackage,patchGuid,Guid.Empty)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pathToPatchPackage">Path to the patch package</param>
        /// <param name="patchGuid">GUID of the patch</param>
        /// <param name="productGuid">The only product that should be patched</param>
        public WindowsInstallerPatchPackage(string pathToPatchPackage, Guid patchGuid, Guid productGuid)
        {
            Diagnostics.Tracer.LogEntrance();
            this.pathToPatchPackage = pathToPatchPackage;
            this.patchGuid = patchGuid.ToString("B");
            if (productGuid == Guid.Empty)
            {
                this.productGuid = null;
            }
            else
            {
                this.productGuid = productGuid.ToString("B");
            }
            Diagnostics.Tracer.LogExit();
        }

        /// <summary>
        /// This method extracts the PackageCode from the patch package through string parsing
        /// </summary>
        /// <param name="pathToPatchPackage">Path to the patch package</param>
        /// <returns>PackageCode of the patch package</returns>
        public static Guid GetPatchGuid(string pathToPatchPackage)
        {
            Diagnostics.Tracer.LogEntrance();

            //Open patch database
            IntPtr summaryInfoHandle = IntPtr.Zero;

            //Retrieve length of string containing product guids
            int dataType;
            int value;
            System.Runtime.InteropServices.ComTypes.FILETIME fileTime;
            int length = 0;
            int returnCode = 0;
            returnCode = Win32.MsiGetSummaryInformation(0, pathToPatchPackage,0,ref summaryInfoHandle);
            if (returnCode != 0)
            {
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("An error occurred when calling MsiGetSummaryInformation, error code is '{0}'.", returnCode);
                }
                //Error ocurred, throw exception
                throw new System.ComponentModel.Win32Exception(returnCode);
            }
            try
            {
            returnCode = 0;
            returnCode = Win32.MsiSummaryInfoGetProperty(summaryInfoHandle, 9/*PID_REVNUMBER*/, out dataType, out value, out fileTime, null,ref length);
            if (returnCode != 0)
            {
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("An error occurred when calling MsiSummaryInfoGetProperty to retrieve property length, error code is '{0}'.", returnCode);
                }
                //Error ocurred, throw exception
                throw new System.ComponentModel.Win32Exception(returnCode);
            }
            else
            {
                //Call API again to retrieve the property
                dataType = 0;
                value = 0;
                returnCode = 0;

                //Increase length of buffer with one. 
                //From MSDN: http://msdn.microsoft.com/en-us/library/aa368974(VS.85).aspx
                // "When first called, the function expects pcchValueBuf to include the terminating null character.""
                length = length + 2;

                StringBuilder productGuids = new StringBuilder(length);
                returnCode = Win32.MsiSummaryInfoGetProperty(summaryInfoHandle, 9/*PID_REVNUMBER*/, out dataType, out value, out fileTime, productGuids, ref length);
                if (returnCode != 0)
                {
                    if (Diagnostics.Tracer.Enabled)
                    {
                        Diagnostics.Tracer.Log("An error occurred when calling MsiSummaryInfoGetProperty to retrieve property, error code is '{0}'.", returnCode);
                    }
                    //Error ocurred, throw exception
                    throw new System.ComponentModel.Win32Exception(returnCode);
                }
                else
                {
                    //A string of product guids has now been retrieved          
                    string productGuidsString = productGuids.ToString();

                    if (Diagnostics.Tracer.Enabled)
                    {
                        Diagnostics.Tracer.Log("The following GUIDs was found in the patch: '{0}'", productGuidsString);
                    }

                    //The first GUID (starting at index 0 and ending at the first }) is the Patch GUID
                    string patchGUID = productGuidsString.Substring(0, productGuidsString.IndexOf('}') + 1);

                    if (Diagnostics.Tracer.Enabled)
                    {
                        Diagnostics.Tracer.Log("The first GUID, representing the patch GUID, is '{0}'", patchGUID);
                    }
                    Diagnostics.Tracer.LogExit();
                    return new Guid(patchGUID);
                }
            }
            }
            finally
            {
                Win32.MsiCloseHandle(summaryInfoHandle);
            }
        }

        /// <summary>
        /// Adds a source location for the patch package.
        /// </summary>
        /// <remarks>
        /// This method calls MsiSourceListAddSourceEx to add a new source for a patch. The source list is per machine, if adding a source 
        /// for an user, the MsiApplyMultiplePatches method must be called with impersonation or running directly as the user.
        /// The package will be added both for install and uninstall
        /// </remarks>
        /// <param name="pathToAdd">Path to add</param>        
        public void AddSource(string pathToAdd)
        {
            AddSource(pathToAdd, null);
        }

        /// <summary>
        /// Adds a source location for the patch package.
        /// </summary>
        /// <remarks>
        /// This method calls MsiSourceListAddSourceEx to add a new source for a patch.
        /// The package will be added both for install and uninstall.
        /// The source list is stored at different locations depending on the targetUser parameter
        /// </remarks>
        /// <param name="pathToAdd">Path to add</param>
        /// <param name="user">The user to whom the source list will be transferred if this is a user managed install. If null,
        /// the source is added for the computer</param>
        public void AddSource(string pathToAdd, WindowsIdentity user)
        {
            Diagnostics.Tracer.LogEntrance();

            string targetSid;
            Win32.MsiInstallContexts targetContext;
            if (user == null)
            {
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("The source '{0}' will be added for the computer.", pathToAdd);
                }
                targetSid = null;
                targetContext = Win32.MsiInstallContexts.Machine;
            }
            else
            {
                targetSid = user.User.Value;
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("The source '{0}' will be added for the the user with the SID '{1}'.", pathToAdd, targetSid);
                }
                targetContext = Win32.MsiInstallContexts.UserManaged;
            }

            //Add the source
            //Flags; 
            //0x1						The source is a network location.
            //0x40000000				The code passed is a patch code.
            int returnCode = 0;
            returnCode = Win32.MsiSourceListAddSourceEx(patchGuid, targetSid, targetContext, 0x1 | (0x40000000), pathToAdd, 0);
            if (returnCode != 0)
            {
                //Error adding source, throw exception
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("An exception occurred when adding the new source for the patch, error code is '{0}'.", returnCode);
                }
                throw new System.ComponentModel.Win32Exception(returnCode);
            }
            if (Diagnostics.Tracer.Enabled)
            {
                Diagnostics.Tracer.Log("Source successfully added");
            }

            //Get the path to the patch package
            string fileName = System.IO.Path.GetFileName(pathToPatchPackage);

            if (Diagnostics.Tracer.Enabled)
            {
                Diagnostics.Tracer.Log("The Patch package file name is '{0}'.", fileName);
            }

            returnCode = 0;
            returnCode = Win32.MsiSourceListSetInfo(patchGuid, targetSid, targetContext, 0x40000000, "PackageName", fileName);
            if (returnCode != 0)
            {
                //Error adding source, throw exception
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("An exception occurred when adding the package Name for the patch, error code is '{0}'.", returnCode);
                }
                throw new System.ComponentModel.Win32Exception(returnCode);
            }

            Diagnostics.Tracer.LogExit();
        }

        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <remarks>
        /// Caltafen Deploy MSP packages should not be applied using this method as they have custom actions that may fail when no messages are consumed
        /// </remarks>
        public void ApplyPatch()
        {
            ApplyPatch(null, UserInterfaceLevels.None, null, Guid.Empty);
        }

        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <remarks>
        /// Caltafen Deploy MSP packages should not be applied using this method as they have custom actions that may fail when no messages are consumed
        /// </remarks>
        /// <param name="userInterfaceLevel">UI level to use when applying the patch</param>
        public void ApplyPatch(UserInterfaceLevels userInterfaceLevel)
        {
            ApplyPatch(null, userInterfaceLevel, null, Guid.Empty);
        }

        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <remarks>
        /// This method apply the patch with no UI, the calling process is impersonated throughout the operation.
        /// </remarks>
        /// <param name="properties">A list containing additional properties which can affect the patch installation</param>
        public void ApplyPatch(string properties)
        {
            ApplyPatch(null, UserInterfaceLevels.None, properties, Guid.Empty);
        }

        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <remarks>
        /// This method applies a patch with no UI, the targetUser is impersonated throughout the operation.
        /// </remarks>
        /// <param name="targetUser">The user who should receive the package</param>
        public void ApplyPatch(WindowsIdentity targetUser)
        {
            ApplyPatch(targetUser, UserInterfaceLevels.None, null, Guid.Empty);
        }

        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <remarks>
        /// This method applies a patch, the targetUser is impersonated throughout the operation.
        /// </remarks>
        /// <param name="targetUser">The user who should receive the package</param>
        /// <param name="userInterfaceLevel">UI level to use when applying the component</param>
        public void ApplyPatch(WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel)
        {
            ApplyPatch(targetUser, userInterfaceLevel, null, Guid.Empty);
        }

        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <remarks>
        /// This method applies a patch, the targetUser is impersonated throughout the operation.
        /// </remarks>
        /// <param name="targetUser">The user who should receive the package</param>
        /// <param name="userInterfaceLevel">UI level to use when applying the component</param>
        /// <param name="properties">A list containing aditional properties which can affect the patch installation</param>
        /// <param name="windowsInstallerProductToPatch">Windows Installer product to patch, if set to guid.Empty all products which the patch is valid for will be patched</param>
        public void ApplyPatch(WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel, string properties, Guid windowsInstallerProductToPatch)
        {
            ApplyPatch(targetUser, userInterfaceLevel, properties, windowsInstallerProductToPatch, IntPtr.Zero);
        }
        /// <summary>
        /// Applies the patch.
        /// </summary>
        /// <remarks>
        /// This method applies a patch, the targetUser is impersonated throughout the operation.
        /// </remarks>
        /// <param name="targetUser">The user who should receive the package</param>
        /// <param name="userInterfaceLevel">UI level to use when applying the component</param>
        /// <param name="windowsInstallerProductToPatch">Windows Installer product to patch, if set to guid.Empty all products which the patch is valid for will be patched</param>
        /// <param name="properties">A list containing aditional properties which can affect the patch installation</param>
        /// <param name="parentWindow">The handle of a parent window to be utilized by the UI</param>
        public void ApplyPatch(WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel, string properties, Guid windowsInstallerProductToPatch, IntPtr parentWindow)
        {
            Diagnostics.Tracer.LogEntrance();

            if (!WindowsInstaller.IsEngineVersion3OrLater())
            {
                throw new WindowsInstallerEngineNotSupportedException(string.Format("Applying patches requires Windows Installer 3.0 or later on the computer, current version is '{0}'.", WindowsInstaller.EngineVersion));
            }

            #region ** Windows Installer Mutex **
            //Create the Windows Installer mutex
            if (Diagnostics.Tracer.Enabled)
            {
                Diagnostics.Tracer.Log("Get Windows Installer execution mutex");
            }
            System.Threading.Mutex windowsInstallerMutex = new Mutex(false, windowsInstallerExecutionMutex);
            try
            {
                //Get Ownership of the mutex (wait until you do)
                windowsInstallerMutex.WaitOne();
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("Mutex grabbed");
                }
                #endregion ** Windows Installer Mutex **

                string targetProduct;
                if (windowsInstallerProductToPatch == Guid.Empty)
                {
                    if (Diagnostics.Tracer.Enabled)
                    {
                        Diagnostics.Tracer.Log("All products will be patched");
                    }
                    targetProduct = null;
                }
                else
                {
                    targetProduct = windowsInstallerProductToPatch.ToString("B");
                    if (Diagnostics.Tracer.Enabled)
                    {
                        Diagnostics.Tracer.Log("Only the Windows Installer product '{0}' will be patched.", targetProduct);
                    }
                }

                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("Settings user interface level to '{0}'", userInterfaceLevel);
                }
                Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);

                int messageResult = 0;
                lastErrorMessage = null;
                Win32.MsiInstallUiHandler messageHandler = null;

                //setup the hooking

                Win32.MsiInstallUiHandler callback = new Win32.MsiInstallUiHandler(OnExternalUi);
                try
                {
                    try
                    {
                        messageHandler = Win32.MsiSetExternalUI(callback, Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error, IntPtr.Zero);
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
                    }


                    WindowsImpersonationContext impersonationContext = null;
                    if (targetUser != null)
                    {
                        if (Diagnostics.Tracer.Enabled)
                        {
                            Diagnostics.Tracer.Log("Impersonating user '{0}'", targetUser.Name);
                        }
                        impersonationContext = targetUser.Impersonate();
                    }

                    try
                    {
                        //Apply the MSP package
                        messageResult = (int)Win32.MsiApplyMultiplePatches(pathToPatchPackage, targetProduct, properties);
                        if (Diagnostics.Tracer.Enabled)
                        {
                            Diagnostics.Tracer.Log("Return code from MsiApplyMultiplePatches is '{0}'", messageResult);
                        }
                    }
                    finally
                    {
                        if (impersonationContext != null)
                        {
                            impersonationContext.Undo();
                            if (Diagnostics.Tracer.Enabled)
                            {
                                Diagnostics.Tracer.Log("Impersonation revoked");
                            }
                        }
                    }
                }
                //This will unhook the external UI
                finally
                {
                    if (messageHandler != null)
                    {
                        //unhook
                        Win32.MsiSetExternalUI(messageHandler, Win32.MsiInstallLogMode.None, IntPtr.Zero);
                    }
                    else
                    {
                        //unhook
                        Win32.MsiSetExternalUI(null, Win32.MsiInstallLogMode.None, IntPtr.Zero);
                    }
                    //http://msdn2.microsoft.com/en-us/library/system.gc.keepalive.aspx
                    GC.KeepAlive(callback);
                }

                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("Result from MsiApplyMultiplePatches is '{0}'.", messageResult);
                }
                if (messageResult != 0)
                {
                    switch (messageResult)
                    {
                        #region ** the installation requested a reboot **
                        case 3010:
                        case 1641: /* ERROR_SUCCESS_REBOOT_INITIATED:*/
                            {
                                if (Diagnostics.Tracer.Enabled)
                                {
                                    Diagnostics.Tracer.Log("The setup requested a reboot to complete");
                                }
                                throw new RebootRequiredException("The installation requested a reboot");
                            }
                        #endregion ** the installation requested a reboot
                        #region ** Error when no installation could be patched
                        case 1642:
                            {
                                if (Diagnostics.Tracer.Enabled)
                                {
                                    Diagnostics.Tracer.Log("There were no installation that could be patched.");
                                }
                                throw new System.ComponentModel.Win32Exception(1642, "Caltafen Deploy could not find any installed Windows Installer product to patch.");
                            }
                        #endregion ** Error when no installation could be patched
                        default:
                            {
                                if (Diagnostics.Tracer.Enabled)
                                {
                                    Diagnostics.Tracer.Log("An error occured with the following error code " + messageResult.ToString());
                                }
                                if (lastErrorMessage == null)
                                {
                                    throw new System.ComponentModel.Win32Exception(messageResult);
                                }
                                else
                                {
                                    throw new System.ComponentModel.Win32Exception(messageResult, lastErrorMessage);
                                }
                            }
                    }
                }
            }
            finally
            {
                //Free ownership of the mutex
                if (windowsInstallerMutex != null)
                {
                    windowsInstallerMutex.ReleaseMutex();
                    windowsInstallerMutex.Close();
                }
            }

            Diagnostics.Tracer.LogExit();
        }

        private string _lastErrorMessage;
        private string lastErrorMessage
        {
            get
            {
                lock (this)
                {
                    return this._lastErrorMessage;
                }
            }
            set
            {
                lock (this)
                {
                    this._lastErrorMessage = value;
                }
            }
        }

        /// <summary>
        /// The path the the patch package that is cached on the local machine
        /// </summary>
        public string LocalPackagePath
        {
            get
            {
                return GetPatchProperty("LocalPackage");
            }
        }

        /// <summary>
        /// Retrieves the value of a given property.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve</param>
        /// <returns>The value of the property or null if the property could not be found</returns>
        private string GetPatchProperty(string propertyName)
        {
            IntPtr nothing = IntPtr.Zero;
            Win32.MsiSetInternalUI(UserInterfaceLevels.None, ref nothing);

            StringBuilder value = null;
            int bufferSize = 50;
            int returnCode;
            //If error 234 , larger buffer required, so retry (will probably only execute once)
            do
            {
                bufferSize *= 2;
                Int32 temp = bufferSize;
                value = new StringBuilder(temp);
                returnCode = Win32.MsiGetPatchInfo(patchGuid, propertyName, value, ref temp);

            } while (returnCode == 234);//ERROR_MORE_DATA

            if (returnCode == 1608)
            {
                //ERROR_UNKNOWN_PROPERTY
                return null;
            }

            if (returnCode != 0)
            {
                //Error ocurred, throw exception
                throw new Win32Exception(returnCode);
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// External UI handler for Windows Installer messages
        /// </summary>
        /// <param name="context">context passed in from Win32 api call</param>
        /// <param name="messageType">Type and severity of message</param>
        /// <param name="message">Actual message including property list</param>
        /// <returns>Always 0</returns>
        private int OnExternalUi(IntPtr context, uint messageType, string message)
        {
            Win32.MsiInstallMessage messageValue = (Win32.MsiInstallMessage)((ulong)(messageType & 0xff000000));

            if (Diagnostics.Tracer.Enabled)
            {
                Diagnostics.Tracer.Log("Windows Installer message {0}", messageValue);
            }

            try
            {
                switch (messageValue)
                {
                    case Win32.MsiInstallMessage.FatalExit:
                        {
                            if (Diagnostics.Tracer.Enabled)
                            {
                                Diagnostics.Tracer.Log("An fatal error message was recieved with text '{0}'.", message);
                            }
                            lastErrorMessage = message;
                        }
                        break;
                    case Win32.MsiInstallMessage.Error:
                        {
                            if (Diagnostics.Tracer.Enabled)
                            {
                                Diagnostics.Tracer.Log("An error message was recieved with text '{0}'.", message);
                            }
                            lastErrorMessage = message;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                if (Diagnostics.Tracer.Enabled)
                {
                    Diagnostics.Tracer.Log("An exception occurred when processing Windows Installer Messages, exception is {0}.", ex.Message);
                }
            }

            //Continue
            return 0;
        }
    }
}
