using System;
using System.Text;
using System.ComponentModel;
using System.Collections;
using System.Threading;
using DalnoVik.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace DalnoVik.Setup
{
	/// <summary>
	/// Provides information on a product installed by the Windows Installer (MSI).
	/// </summary>
	public class WindowsInstallerProduct
	{
		/// <summary>
		/// Name of the mutex used to serialize Windows Installer executions.
		/// </summary>
		private const string windowsInstallerExecutionMutex = "dalnoVikWindowsInstallerMutex";

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="productGuid">The product-id (GUID) of the installed product</param>
		public WindowsInstallerProduct(Guid productGuid)
		{
			if (Tracer.Enabled)
				Tracer.Log("Creating a new WindowsInstallerProduct with GUID '{0}'", productGuid.ToString("B"));

			this.productGuid = productGuid.ToString("B");
		}

		/// <summary>
		/// Contains the last error message.
		/// </summary>
		string _lastErrorMessage = null;

		/// <summary>
		/// Provides threadsafe execution of the lastErrorMessage property setter.
		/// </summary>
		private string lastErrorMessage
		{
			get
			{
				lock(this)
				{
					return this._lastErrorMessage;
				}
			}
			set
			{
				lock(this)
				{
					this._lastErrorMessage = value;
				}
			}
		}

		/// <summary>
		/// The product-id (GUID) of the product.
		/// </summary>
		string productGuid;
		
		/// <summary>
		/// Retrieves the name of the product described by this instance.
		/// </summary>
		public string ProductName
		{
			get
			{
				Tracer.LogEntrance();

				int bufferSize = 255;
				StringBuilder productNameBuffer = new StringBuilder(bufferSize);
				int returnCode = 0;

				returnCode = Win32.MsiGetProductInfo(productGuid, "InstalledProductName", productNameBuffer, ref bufferSize);

				if(Tracer.Enabled)
					Tracer.Log(String.Format("Return code from MsiGetProductInfo is {0}.", returnCode));

				if (returnCode != 0)
					throw new Win32Exception(returnCode);

				if(Tracer.Enabled)
					Tracer.Log(String.Format("Name of the product is '{0}'", productNameBuffer.ToString()));

				Tracer.LogExit();

				return productNameBuffer.ToString();
			}
		}

		/// <summary>
		/// Retrieves the manufacturer of this product.
		/// </summary>
		public string Manufacturer
		{
			get
			{
				Tracer.LogEntrance();
				int bufferSize = 255;

				StringBuilder manufacturerNameBuffer = new StringBuilder(bufferSize);
				int returnCode = 0;

				returnCode = Win32.MsiGetProductInfo(productGuid, "Publisher", manufacturerNameBuffer, ref bufferSize);

				if(Tracer.Enabled)
					Tracer.Log(String.Format("Return code from MsiGetProductInfo is {0}.", returnCode));

				if (returnCode != 0)
					throw new Win32Exception(returnCode);

				if(Tracer.Enabled)
					Tracer.Log(String.Format("Manufacturer of the product is '{0}'", manufacturerNameBuffer.ToString()));

				Tracer.LogExit();

				return manufacturerNameBuffer.ToString();
			}
		}

		/// <summary>
		/// Retrieves the version of this product.
		/// </summary>
		public string ProductVersion
		{
			get
			{
				Tracer.LogEntrance();
				
				int bufferSize = 255;

				StringBuilder version = new StringBuilder(bufferSize);
				int returnCode = 0;

				returnCode = Win32.MsiGetProductInfo(productGuid, "VersionString", version, ref bufferSize);

				if(Tracer.Enabled)
					Tracer.Log(String.Format("Return code from MsiGetProductInfo is {0}.", returnCode));

				if (returnCode != 0)
					throw new Win32Exception(returnCode);

				if(Tracer.Enabled)
					Tracer.Log(String.Format("Product version is '{0}'", version.ToString()));

				Tracer.LogExit();

				return version.ToString();
			}
		}

		/// <summary>
		/// Retrieves the date and time the product was installed.
		/// </summary>
		public string InstallDate
		{
			get
			{
				Tracer.LogEntrance();
				int bufferSize = 50;

				StringBuilder installedDate = new StringBuilder(bufferSize);
				int returnCode = 0;

				returnCode = Win32.MsiGetProductInfo(productGuid, "InstallDate", installedDate, ref bufferSize);

				if (returnCode != 0)
					throw new Win32Exception(returnCode);

				Tracer.LogExit();
				return installedDate.ToString();
			}
		}

		/// <summary>
		/// Retrieves the list of applied transforms for this product.
		/// </summary>
		public string Transforms
		{
			get
			{
				Tracer.LogEntrance();
				int bufferLength = 0;
				Win32.MsiGetProductInfo(productGuid, "Transforms", null, ref bufferLength);

				StringBuilder transforms = new StringBuilder(++bufferLength);

				int returnCode = Win32.MsiGetProductInfo(productGuid, "Transforms", transforms, ref bufferLength);
				
				if(returnCode == Win32.ERROR_UNKNOWN_PROPERTY)
				{
					Tracer.LogExit();
					return null;
				}

				if (returnCode != 0)
					throw new Win32Exception(returnCode);

				Tracer.LogExit();

				return transforms.ToString();
			}
		}

		/// <summary>
		/// Retrieves the list of products installed using Windows Installer (MSI).
		/// </summary>
		/// <returns></returns>
		public static string[] GetAllInstalledApplications()
		{
			Tracer.LogEntrance();

			// Create new array.
			ArrayList productList = new ArrayList();

			// Keep track of the enumeration index on the list of installed products.
			int productEnumeratorValue = 0;

			// The result of the MsiEnumProduct call.
			int productNameResult = 0;

			// Buffer for the MsiEnumProduct call.
			StringBuilder productName = new StringBuilder(39);

			if(Tracer.Enabled)
				Tracer.Log("Enumerating installed Windows Installer applications");

			while(true)
			{
				// Get next element in the list of installed products.
				productNameResult = Win32.MsiEnumProducts(productEnumeratorValue, productName);

				if(Tracer.Enabled)
					Tracer.Log("Result from MsiEnumProducts is {0}", productNameResult);

				// If the call failed due to that there are no more products, end the loop.
				if (productNameResult == (int)Win32.ERROR_NO_MORE_ITEMS)
					break;
				else if (productNameResult != 0)
				{
					// If something went wrong, throw a Win32Exception
					if(Tracer.Enabled)
						Tracer.Log("An error occurred when enumerating the Windows Installer products, error code is {0}", productNameResult);

					throw new Win32Exception(productNameResult);
				}
				else
				{
					if(Tracer.Enabled)
						Tracer.Log("Found product with name {0}, enumerator value is {1}", productName.ToString(), productEnumeratorValue);

					// Add product to list
					productList.Add(productName.ToString());
				}

				// Jump to next product
				productEnumeratorValue++;
			}

			if(Tracer.Enabled)
				Tracer.Log("Finshed enumerating products.");
			Tracer.LogExit();
			return (string[])productList.ToArray(typeof(System.String));
		}

		/// <summary>
		/// Retrieves a list of the applications installed for the specified user using Windows Installer (MSI).
		/// </summary>
		/// <param name="user">The user to get information about, or null if the machine-wide settings shall be used.</param>
		/// <returns></returns>
		public static string[] GetAllInstalledApplications(WindowsIdentity user)
		{
			Tracer.LogEntrance();

			// Create new array.
			ArrayList productList = new ArrayList();

			Win32.MsiInstallContexts installContext;
			string userSidString;
			if(user == null)
			{
				installContext = Win32.MsiInstallContexts.Machine;
				userSidString = null;
				// Set the correct context

				if(Tracer.Enabled)
					Tracer.Log("This is a enumeration for the computer.");
			}
			else
			{
				userSidString = user.User.Value;
				installContext = Win32.MsiInstallContexts.UserManaged;
				if(Tracer.Enabled)
					Tracer.Log("This is a enumeration for the user with the SID '{0}'.", user.User.Value);
			}
			// Keep track of the enumeration index on the list of installed products.
			int productEnumeratorValue = 0;

			StringBuilder productName = new StringBuilder(100);

			int productNameResult = 0;

			Win32.MsiInstallContexts instContext;
			while(true)
			{
				productNameResult = Win32.MsiEnumProductsEx(null, userSidString, installContext, productEnumeratorValue, productName, out instContext, null, 0);

				if(Tracer.Enabled)
					Tracer.Log("Result from MsiEnumProductsEx is {0}", productNameResult);

				// If the call failed due to that there are no more products, end the loop.
				if (productNameResult == (int)Win32.ERROR_NO_MORE_ITEMS)
				{
					break;
				}
				else if (productNameResult != 0)
				{
					// If something went wrong, throw a Win32Exception
					if(Tracer.Enabled)
						Tracer.Log("An error occurred when enumerating the Windows Installer products, error code is {0}", productNameResult);

					throw new Win32Exception(productNameResult);
				}
				else
				{
					if(Tracer.Enabled)
						Tracer.Log("Found product with name {0}, enumerator value is {1}", productName.ToString(), productEnumeratorValue);

					// Add product to list
					productList.Add(productName.ToString());
				}
				productNameResult = 0;
				productEnumeratorValue++;
			}

			Tracer.LogExit();

			return (string[])productList.ToArray(typeof(System.String));
		}

		/// <summary>
		/// Checks if the MSI patch specified is applied to the specified user for this product.
		/// </summary>
		/// <param name="patchGuid">The product code of the Windows Installer patch to check</param>
		/// <param name="user">The user to check for, or null for a machine-wide check.</param>
		/// <returns>True if the patch is applied; otherwise, false.</returns>
		public bool PatchIsApplied(Guid  patchGuid, WindowsIdentity user)
		{
			Tracer.LogEntrance();

			string patchCode = patchGuid.ToString("B");
			string userSidString;
			Win32.MsiInstallContexts installContext;

			// Prepare the parameters to the WIN API call.
			if(user == null)
			{
				userSidString = null;
				installContext = Win32.MsiInstallContexts.Machine;
			}
			else
			{
				userSidString = user.User.Value;
				installContext = Win32.MsiInstallContexts.UserManaged;
			}

			int patchValueLength = 0;

			if(Tracer.Enabled)
				Tracer.Log("Checking patch '{0}', in the context of '{1}'.", patchCode, installContext.ToString());

			// Check if the patch is applied
			int patchInfoResult = Win32.MsiGetPatchInfoEx(patchCode, productGuid, userSidString, installContext, "State", null, ref patchValueLength);

			if(Tracer.Enabled)
				Tracer.Log("Result from MsiGetPatchInfoEx is '{0}'", patchInfoResult);

			bool patchIsApplied = false;

			if (patchInfoResult == 0)
				patchIsApplied = true;

			Tracer.LogExit();

			return patchIsApplied;
		}

		/// <summary>
		/// Retrieves the list of installed patches installed for this product.
		/// </summary>
		/// <returns></returns>
		public string[] GetAllAppliedPatches()
		{
			Tracer.LogEntrance();

			// Create new array.
			ArrayList patchList = new ArrayList();

			if(Tracer.Enabled)
				Tracer.Log("Enumerating patches of product " + productGuid);

			// Size of the transform property
			int bufferPathLength = 100;

			// Buffer for the transforms
			StringBuilder buffer = new StringBuilder(bufferPathLength);

			// Buffer for the patch names
			StringBuilder patchNameBuffer = new StringBuilder(39);

			// Enumerator for the patches
			uint enumValue = 0;

			// Get the first patch
			int nextPatchResult = Win32.MsiEnumPatches(productGuid, enumValue++, patchNameBuffer, buffer, ref bufferPathLength);

			// Iterate all patches
			while (nextPatchResult == Win32.ERROR_SUCCESS || nextPatchResult == Win32.ERROR_MORE_DATA)
			{
				// Add the patch to the list
				patchList.Add(patchNameBuffer.ToString());

				if(Tracer.Enabled)
					Tracer.Log("Found patch " + patchNameBuffer.ToString());

				// Create new buffers
				patchNameBuffer = new StringBuilder(39);

				// Get next patch
				nextPatchResult = Win32.MsiEnumPatches(productGuid, enumValue++, patchNameBuffer, buffer, ref bufferPathLength);
			}

			// If error, throw exception
			if (nextPatchResult != Win32.ERROR_NO_MORE_ITEMS)
			{
				if(Tracer.Enabled)
					Tracer.Log("An error occurred when enumerating the Windows Installer patches, error code is {0}", nextPatchResult);

				throw new Win32Exception(nextPatchResult);
			}

			Tracer.LogExit();

			return (string[])patchList.ToArray(typeof(System.String));
		}

		/// <summary>
		/// Uninstalls the product.
		/// </summary>
		public void Uninstall()
		{
			Tracer.LogEntrance();
			this.Uninstall(null, UserInterfaceLevels.None);
			Tracer.LogExit();
		}

		/// <summary>
		/// Uninstalls the product.
		/// </summary>
		/// <param name="userInterfaceLevel">The display level to be used in the setup.</param>
		public void Uninstall(UserInterfaceLevels userInterfaceLevel)
		{
			Tracer.LogEntrance();
			this.Uninstall(null, userInterfaceLevel);
			Tracer.LogExit();
		}

		/// <summary>
		/// Uninstalls the product.
		/// </summary>
		/// <param name="targetUser">User to remove the product for.</param>
		public void Uninstall(WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();
			this.Uninstall(targetUser, UserInterfaceLevels.None);
			Tracer.LogExit();
		}

		/// <summary>
		/// Uninstalls the product.
		/// </summary>
		/// <param name="targetUser">The user who wants to uninstall the product. Set to null to uninstall for all users.</param>
		/// <param name="userInterfaceLevel">The display level to be used in the setup.</param>
		public void Uninstall(WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel)
		{
			this.Uninstall(targetUser, userInterfaceLevel, IntPtr.Zero, null);
		}

		/// <summary>
		/// Uninstalls the product.
		/// </summary>
		/// <param name="targetUser">The user who wants to uninstall the product. Set to null to uninstall for all users.</param>
		/// <param name="userInterfaceLevel">The display level to be used in the setup.</param>
		/// <param name="parentWindow">A handle to the parent window of the user interface.</param>
		/// <param name="commandLine">Arbitrary command line to ask the Windows Installer to rollback, set this to null to perform the uninstallation normally.</param>
		public void Uninstall(WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel, IntPtr parentWindow, string commandLine)
		{
			Tracer.LogEntrance();

			if(Tracer.Enabled)
				Tracer.Log("Get Windows Installer execution mutex");

			Mutex windowsInstallerMutex = new Mutex(false, WindowsInstallerProduct.windowsInstallerExecutionMutex);

			try
			{
				windowsInstallerMutex.WaitOne();
				if(Tracer.Enabled)
					Tracer.Log("Uninstalling product '" + this.productGuid + "'");
				// Tell Windows Installer how to display messages
				if(Tracer.Enabled)
					Tracer.Log("Settings user interface level to '{0}', parent Windows is '{1}'", userInterfaceLevel.ToString(), parentWindow.ToString());
				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);

				// Was there any kind of error?
				int returnValue = 0;
				this.lastErrorMessage = null;

				// This will be the object for the callback.
				Win32.MsiInstallUiHandler userBox = null;

				// A delegate to be used to the callback
				Win32.MsiInstallUiHandler callback = new Win32.MsiInstallUiHandler(OnExternalUi);

				try
				{
					try
					{
						// Set the recipient of the Windows Installer messages
						userBox = Win32.MsiSetExternalUI(callback, Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error, IntPtr.Zero);

						if(Tracer.Enabled)
							Tracer.Log("Windows Installer messages will be intercepted");
					}
					catch
					{
						if(Tracer.Enabled)
							Tracer.Log("Could not create the callback");
					}

					// Impersonate the user if required
					WindowsImpersonationContext impersonation = null;
					if(targetUser != null)
					{
						if(Tracer.Enabled)
							Tracer.Log("Impersonating user '{0}'", targetUser.Name);

						impersonation = targetUser.Impersonate();

						if(Tracer.Enabled)
							Tracer.Log("User impersonated");
					}
					try
					{
						// Begin uninstallation.
						if(commandLine == null)
							commandLine = "";
						if(Tracer.Enabled)
							Tracer.Log("Uninstalling using the command line '{0}'", commandLine);

                        returnValue = Win32.MsiConfigureProductEx(productGuid, InstallLevel.Minimum, InstallState.Absent, commandLine);
					}
					finally
					{
						// If a user was impersonated, revoke the impersonification.
						if(impersonation != null)
						{
							impersonation.Undo();
							if(Tracer.Enabled)
								Tracer.Log("Impersonification revoked");
						}
					}
				}
				finally
				{
					Win32.MsiSetExternalUI(userBox, Win32.MsiInstallLogMode.None, IntPtr.Zero);
					GC.KeepAlive(callback);
				}

				if(Tracer.Enabled)
					Tracer.Log("Result from MsiConfigureProduct is {0}", returnValue);
		
				// Check result code of function call.
				switch(returnValue)
				{
					case (int)Win32.ERROR_SUCCESS: 
					case (int)Win32.ERROR_UNKNOWN_PRODUCT: 
					{
						if(Tracer.Enabled)
							Tracer.Log("Uninstallation succeeded.");

						break;
					}
					case (int)Win32.ERROR_SUCCESS_REBOOT_REQUIRED:
					case (int)Win32.ERROR_SUCCESS_REBOOT_INITIATED:
					{
						if(Tracer.Enabled)
							Tracer.Log("The uninstallation requested a reboot");

						throw new RebootRequiredException("The uninstallation requested a reboot");
					}
					default:
					{
						// Something failed.
						if(Tracer.Enabled)
							Tracer.Log("An error occured with the following error code " + returnValue);

						if(this.lastErrorMessage == null)
							throw new Win32Exception(returnValue);
						else
							throw new Win32Exception(returnValue, this.lastErrorMessage);
					}
				} // SWITCH
			
				if(Tracer.Enabled)
					Tracer.Log("Product uninstalled");
			}
			finally
			{
				if(windowsInstallerMutex != null)
				{
					windowsInstallerMutex.ReleaseMutex();
					windowsInstallerMutex.Close();
				}
			}
			Tracer.LogExit();
		}

        /// <summary>
        /// Performs an unadvertised installation .
        /// </summary>
        /// <param name="targetUser">The user who wants to install the product. Set to null to install the application for all users.</param>
        /// <param name="userInterfaceLevel">The display level to be used in the setup.</param>
        /// <param name="parentWindow">A handle to the parent window of the user interface.</param>
        /// <param name="commandLine">The command line properties used in the installation.</param>
        public void Install(WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel, IntPtr parentWindow, string commandLine)
        {
            Tracer.LogEntrance();

            if (Tracer.Enabled)
                Tracer.Log("Get Windows Installer execution mutex");

            Mutex windowsInstallerMutex = new Mutex(false, WindowsInstallerProduct.windowsInstallerExecutionMutex);

            try
            {
                windowsInstallerMutex.WaitOne();
                if (Tracer.Enabled)
                    Tracer.Log("Installing product '" + this.productGuid + "'");
                // Tell Windows Installer how to display messages
                if (Tracer.Enabled)
                    Tracer.Log("Settings user interface level to '{0}', parent Windows is '{1}'", userInterfaceLevel.ToString(), parentWindow.ToString());
                Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);

                // Was there any kind of error?
                int returnValue = 0;
                this.lastErrorMessage = null;

                // This will be the object for the callback.
                Win32.MsiInstallUiHandler userBox = null;

                // A delegate to be used to the callback
                Win32.MsiInstallUiHandler callback = new Win32.MsiInstallUiHandler(OnExternalUi);

                try
                {
                    try
                    {
                        // Set the recipient of the Windows Installer messages
                        userBox = Win32.MsiSetExternalUI(callback, Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error, IntPtr.Zero);

                        if (Tracer.Enabled)
                            Tracer.Log("Windows Installer messages will be intercepted");
                    }
                    catch
                    {
                        if (Tracer.Enabled)
                            Tracer.Log("Could not create the callback");
                    }

                    // Impersonate the user if required
                    WindowsImpersonationContext impersonation = null;
                    if (targetUser != null)
                    {
                        if (Tracer.Enabled)
                            Tracer.Log("Impersonating user '{0}'", targetUser.Name);

                        impersonation = targetUser.Impersonate();

                        if (Tracer.Enabled)
                            Tracer.Log("User impersonated");
                    }
                    try
                    {
                        // Begin installation.
                        if (commandLine == null)
                            commandLine = "";
                        if (Tracer.Enabled)
                            Tracer.Log("Uninstalling using the command line '{0}'", commandLine);

                        returnValue = Win32.MsiConfigureProductEx(productGuid, InstallLevel.Maximum, DalnoVik.Setup.InstallState.Local, commandLine);
                    }
                    finally
                    {
                        // If a user was impersonated, revoke the impersonification.
                        if (impersonation != null)
                        {
                            impersonation.Undo();
                            if (Tracer.Enabled)
                                Tracer.Log("Impersonification revoked");
                        }
                    }
                }
                finally
                {
                    Win32.MsiSetExternalUI(userBox, Win32.MsiInstallLogMode.None, IntPtr.Zero);
                    GC.KeepAlive(callback);
                }

                if (Tracer.Enabled)
                    Tracer.Log("Result from MsiConfigureProduct is {0}", returnValue);

                // Check result code of function call.
                switch (returnValue)
                {
                    case (int)Win32.ERROR_SUCCESS:
                        {
                            if (Tracer.Enabled)
                                Tracer.Log("Uninstallation succeeded.");

                            break;
                        }
                    case (int)Win32.ERROR_SUCCESS_REBOOT_REQUIRED:
                    case (int)Win32.ERROR_SUCCESS_REBOOT_INITIATED:
                        {
                            if (Tracer.Enabled)
                                Tracer.Log("The uninstallation requested a reboot");

                            throw new RebootRequiredException("The uninstallation requested a reboot");
                        }
                    default:
                        {
                            // Something failed.
                            if (Tracer.Enabled)
                                Tracer.Log("An error occured with the following error code " + returnValue);

                            if (this.lastErrorMessage == null)
                                throw new Win32Exception(returnValue);
                            else
                                throw new Win32Exception(returnValue, this.lastErrorMessage);
                        }
                } // SWITCH

                if (Tracer.Enabled)
                    Tracer.Log("Product uninstalled");
            }
            finally
            {
                if (windowsInstallerMutex != null)
                {
                    windowsInstallerMutex.ReleaseMutex();
                    windowsInstallerMutex.Close();
                }
            }
            Tracer.LogExit();
        }


        /// <summary>
		/// Reinstalls the application.
		/// </summary>
		/// <param name="repairType">Specifies which type of verification and repair is to be performed.</param>
		public void Reinstall(RepairTypes repairType)
		{
			Tracer.LogEntrance();
			this.Reinstall(repairType, null, UserInterfaceLevels.None);
			Tracer.LogExit();
		}

		/// <summary>
		/// Reinstalls the application.
		/// </summary>
		/// <param name="repairType">Specifies which type of verification and repair is to be performed.</param>
		/// <param name="userInterfaceLevel">The display level to be used in the setup.</param>
		public void Reinstall(RepairTypes repairType, UserInterfaceLevels userInterfaceLevel)
		{
			Tracer.LogEntrance();
			this.Reinstall(repairType, null, userInterfaceLevel);
			Tracer.LogExit();
		}

		/// <summary>
		/// Reinstalls the application.
		/// </summary>
		/// <param name="repairType">Specifies which type of verification and repair is to be performed.</param>
		/// <param name="targetUser">User to reinstall the product for.</param>
		public void Reinstall(RepairTypes repairType, WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();
			this.Reinstall(repairType, targetUser, UserInterfaceLevels.None);
			Tracer.LogExit();
		}

		/// <summary>
		/// Reinstalls the application.
		/// </summary>
		/// <param name="repairType">Specifies which type of verification and repair is to be performed.</param>
		/// <param name="targetUser">User to reinstall the product for.</param>
		/// <param name="userInterfaceLevel">The display level to be used in the setup.</param>
		public void Reinstall(RepairTypes repairType, WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel)
		{
			this.Reinstall(repairType, targetUser, userInterfaceLevel, IntPtr.Zero);
		}

		/// <summary>
		/// Reinstalls the application. 
		/// </summary>
		/// <param name="repairType">Specifies which type of verification and repair is to be performed.</param>
		/// <param name="targetUser">User to reinstall the product for.</param>
		/// <param name="userInterfaceLevel">The display level to be used in the setup.</param>
		/// <param name="parentWindow">A handle to the parent window of the user interface.</param>
		public void Reinstall(RepairTypes repairType, WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel, IntPtr parentWindow)
		{
			Tracer.LogEntrance();

			if(Tracer.Enabled)
				Tracer.Log("Get Windows Installer execution mutex");

			Mutex windowsInstallerMutex = new Mutex(false, WindowsInstallerProduct.windowsInstallerExecutionMutex);

			try
			{
				windowsInstallerMutex.WaitOne();

				if(Tracer.Enabled)
					Tracer.Log("Mutex grabbed");

				// Tell Windows Installer how to display messages
				if(Tracer.Enabled)
					Tracer.Log("Settings user interface level to '{0}', parent Window is '{1}'", userInterfaceLevel.ToString(), parentWindow.ToString());

				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);
		
				// Was there any kind of error?
				int returnValue = 0;
				this.lastErrorMessage = null;

				// This will be the object for the callback.
				Win32.MsiInstallUiHandler userBox = null;

				// A delegate to be used to the callback
				Win32.MsiInstallUiHandler callback = new Win32.MsiInstallUiHandler(OnExternalUi);
			
				try
				{
					try
					{
						// Set the recipient of the Windows Installer messages
						userBox = Win32.MsiSetExternalUI(callback, Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error, IntPtr.Zero);
						
						if(Tracer.Enabled)
							Tracer.Log("Windows Installer messages will be intercepted");
					}
					catch
					{
						if(Tracer.Enabled)
							Tracer.Log("Could not create the callback");
					}

					// Impersonate the user if required
					WindowsImpersonationContext impersonation = null;

					if(targetUser != null)
					{
						// Impersonate user
						if(Tracer.Enabled)
							Tracer.Log("Impersonating user '{0}'", targetUser.Name);

						impersonation = targetUser.Impersonate();
					}

					try
					{
						// Do the actual repair
						returnValue = Win32.MsiReinstallProduct(this.productGuid, repairType);
					}
					finally
					{
						// If a user was impersonated, revoke the impersonification.
						if(impersonation != null)
						{
							impersonation.Undo();
							if(Tracer.Enabled)
								Tracer.Log("Impersonation revoked");
						}
					}
				}
				finally
				{
					Win32.MsiSetExternalUI(userBox, Win32.MsiInstallLogMode.None, IntPtr.Zero);
					GC.KeepAlive(callback);
				}

				if(Tracer.Enabled)
					Tracer.Log("Result from MsiReinstallProduct is {0}", returnValue);

				// Take action depending on error code
				switch(returnValue)
				{
					// Everything worked. 
					case (int)Win32.ERROR_SUCCESS:
					{
						break;
					}
					// A reboot is needed to complete the repair of the product.
					case (int)Win32.ERROR_SUCCESS_REBOOT_REQUIRED:
					case (int)Win32.ERROR_SUCCESS_REBOOT_INITIATED:
					{
						if(Tracer.Enabled)
							Tracer.Log("The setup requested a reboot to complete");

						throw new RebootRequiredException("The repair requested a reboot");
					}
					default:
					{
						// An error occured
						if(Tracer.Enabled)
							Tracer.Log("An error occurred during installation with the error code '{0}'", returnValue.ToString());

						if(this.lastErrorMessage == null)
							throw new Win32Exception(returnValue);
						else
							throw new Win32Exception(returnValue, this.lastErrorMessage);
					}
				}
			}
			finally
			{
				if(windowsInstallerMutex != null)
				{
					windowsInstallerMutex.ReleaseMutex();
					windowsInstallerMutex.Close();
				}
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// Retrieves the managment information for this product, machine-wide.
		/// </summary>
		/// <returns></returns>
		public bool IsManaged()
		{
			return this.IsManaged(null);
		}

		/// <summary>
		/// Retrieves the managment information for this product.
		/// </summary>
		/// <param name="targetUser">User the check is performed on; null for a machine-wide check.</param>
		/// <returns></returns>
		public bool IsManaged(WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();

			bool isManagedProduct;
			WindowsImpersonationContext impersonation = null;
			int returnValue = 0;

			try
			{
				// Check if a user should be impersonated
				if(targetUser != null)
				{
					if(Tracer.Enabled)
						Tracer.Log("User '{0}' will be impersonated", targetUser.Name);

					impersonation = targetUser.Impersonate();
				}
				returnValue = Win32.MsiIsProductElevated(productGuid, out isManagedProduct);
			}
			finally
			{
				// Revert impersonification if user was impersonated
				if(impersonation != null)
				{
					impersonation.Undo();
					if(Tracer.Enabled)
						Tracer.Log("Impersonation revoked");
				}
			}

			if(Tracer.Enabled)
				Tracer.Log("Return value from MsiIsProductElevated is {0}. Product is managed: {1}.", returnValue, isManagedProduct.ToString());

			if(!(returnValue == (int)Win32.ERROR_SUCCESS) && !(returnValue == (int)Win32.ERROR_UNKNOWN_PRODUCT))
				throw new Win32Exception(returnValue);

			Tracer.LogExit();

			return isManagedProduct;
		}

		/// <summary>
		/// Clears all sources in the source list for a product for a user.
		/// </summary>
		public void ClearSourceList()
		{
			Tracer.LogEntrance();
			this.ClearSourceList(null);
			Tracer.LogExit();
		}

		/// <summary>
		/// Clears all sources in the source list for a product for a user.
		/// </summary>
		/// <param name="targetUser">User to clear the information for; null for machine-wide information.</param>
		public void ClearSourceList(WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();
			string userName = "";
			if(targetUser == null)
				userName = "";
			else
			{
				if(Tracer.Enabled)
					Tracer.Log("Clearing the information for the user '{0}'", targetUser.Name);

				userName = targetUser.Name;
			}

			int returnValue = Win32.MsiSourceListClearAll(productGuid, userName, 0);
			if(!(returnValue == (int)Win32.ERROR_SUCCESS) && !(returnValue == (int)Win32.ERROR_UNKNOWN_PRODUCT))
			{
				if(Tracer.Enabled)
					Tracer.Log("Clearing the source list failed with error " + returnValue);

				throw new Win32Exception(returnValue);
			}

			Tracer.LogExit();
		}
		
		/// <summary>
		/// Adds a source to the source list.
		/// </summary>
		/// <param name="sourceToAdd">The source to add to the server list.</param>
		public void AddSource(string sourceToAdd)
		{
			Tracer.LogEntrance();
			this.AddSource(sourceToAdd, null);
			Tracer.LogExit();
		}

		/// <summary>
		/// Adds a source to the source list for the specified user.
		/// </summary>
		/// <param name="sourceToAdd">The source to add to the server list.</param>
		/// <param name="targetUser">The user to add the source for, or null for a machine-wide change.</param>
		public void AddSource(string sourceToAdd, WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();

			string userName = "";
			if(targetUser == null)
				userName = "";
			else
				userName = targetUser.Name;

			int returnValue = Win32.MsiSourceListAddSource(productGuid, userName, 0, sourceToAdd);
			if(!(returnValue == (int)Win32.ERROR_SUCCESS) && !(returnValue == (int)Win32.ERROR_UNKNOWN_PRODUCT))
			{
				if(Tracer.Enabled)
					Tracer.Log("Adding the source failed with error " + returnValue);

				throw new Win32Exception(returnValue);
			}

			Tracer.LogExit();
		}

		/// <summary>
		/// Retrieves the current installation status of the product for machine-wide settings.
		/// </summary>
		public InstallState InstallState
		{
			get
			{
				return Win32.MsiQueryProductState(this.productGuid);
			}
		}

		/// <summary>
		/// Checks the installation status of this product for machine-wide settings.
		/// </summary>
		/// <returns>True if the product is installation, otherwise false.</returns>
		public bool IsInstalled()
		{
			return this.IsInstalled(null);
		}

		/// <summary>
		/// Checks the installation status of this product for the specified user.
		/// </summary>
		/// <param name="targetUser">The user to check for, or null for machine-wide settings.</param>
		/// <returns>True if the product is installed otherwise false.</returns>
		public bool  IsInstalled(WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();
			bool isInstalled = false;

			// Used for the product information request
			int bufferSize = 255;
			StringBuilder productNameBuffer = new StringBuilder(bufferSize);
			int retVal = 0;

			// Used to revert impersonification at the end of the procedure
			WindowsImpersonationContext impersonation = null;
			try
			{
				if(targetUser != null)
				{
					if(Tracer.Enabled)
						Tracer.Log("User '{0}' will be impersonated", targetUser.Name);

					impersonation = targetUser.Impersonate();
				}

				// Request product information
				retVal = Win32.MsiGetProductInfo(productGuid, "InstalledProductName", productNameBuffer, ref bufferSize);
			}
			finally
			{
				// Revert the impersonification
				if(impersonation != null)
				{
					impersonation.Undo();
					if(Tracer.Enabled)
						Tracer.Log("Impersonation revoked");
				}
			}
			switch(retVal)
			{
				case (int)Win32.ERROR_UNKNOWN_PRODUCT:
				case (int)Win32.ERROR_UNKNOWN_PROPERTY:
				{
					if(Tracer.Enabled)
						Tracer.Log("The product is not installed");

					isInstalled = false;
					break;
				}
				case (int)Win32.ERROR_SUCCESS:
				{
					// The product is installed
					if(Tracer.Enabled)
						Tracer.Log("The product is installed");

					isInstalled = true;
					break;
				}
				default:
				{
					if(Tracer.Enabled)
						Tracer.Log("An error occurred when retrieving the product information with error code {0}", retVal);

					throw new Win32Exception(retVal);
				}
			} // SWITCH

			Tracer.LogExit();
			return isInstalled;
		}

		/// <summary>
		/// Applies a patch to the product.
		/// </summary>
		/// <param name="pathToPatchPackage">UNC path to the patch.</param>
		public void ApplyPatch(string pathToPatchPackage)
		{
			this.ApplyPatch(pathToPatchPackage, null, UserInterfaceLevels.None, null);
		}

		/// <summary>
		/// Applies a patch to the product.
		/// </summary>
		/// <param name="pathToPatchPackage">UNC path to the patch.</param>
		/// <param name="userInterfaceLevel">The display level to be used by the patching.</param>
		public void ApplyPatch(string pathToPatchPackage, UserInterfaceLevels userInterfaceLevel)
		{
			this.ApplyPatch(pathToPatchPackage, null, userInterfaceLevel, null);
		}

		/// <summary>
		/// Applies a patch to the product.
		/// </summary>
		/// <param name="pathToPatchPackage">UNC path to the patch.</param>
		/// <param name="properties">Properties to use in the patching.</param>
		public void ApplyPatch(string pathToPatchPackage, string properties)
		{
			this.ApplyPatch(pathToPatchPackage, null, UserInterfaceLevels.None, properties);
		}

		/// <summary>
		/// Applies a patch to the product.
		/// </summary>
		/// <param name="pathToPatchPackage">UNC path to the patch.</param>
		/// <param name="targetUser">Performs the patching for the user, or null for machine-wide settings.</param>
		public void ApplyPatch(string pathToPatchPackage, WindowsIdentity targetUser)
		{
			this.ApplyPatch(pathToPatchPackage, targetUser, UserInterfaceLevels.None, null);
		}

		/// <summary>
		/// Applies a patch to the product.
		/// </summary>
		/// <param name="pathToPatchPackage">UNC path to the patch.</param>
		/// <param name="targetUser">Performs the patching for the user, or null for machine-wide settings.</param>
		/// <param name="userInterfaceLevel">The display level to be used by the patching.</param>
		public void ApplyPatch(string pathToPatchPackage, WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel)
		{
			this.ApplyPatch(pathToPatchPackage, targetUser, userInterfaceLevel, null);
		}

		/// <summary>
		/// Applies a patch to the product.
		/// </summary>
		/// <param name="pathToPatchPackage">UNC path to the patch.</param>
		/// <param name="targetUser">Performs the patching for the user, or null for machine-wide settings.</param>
		/// <param name="userInterfaceLevel">The display level to be used by the patching.</param>
		/// <param name="properties">Properties to use in the patching.</param>
		public void ApplyPatch(string pathToPatchPackage, WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel, string properties)
		{
			this.ApplyPatch(pathToPatchPackage, targetUser, userInterfaceLevel, properties, IntPtr.Zero);
		}

		/// <summary>
		/// Applies a patch to the product.
		/// </summary>
		/// <param name="pathToPatchPackage">UNC path to the patch.</param>
		/// <param name="targetUser">Performs the patching for the user, or null for machine-wide settings.</param>
		/// <param name="userInterfaceLevel">The display level to be used by the patching.</param>
		/// <param name="properties">Properties to use in the patching.</param>
		/// <param name="parentWindow">A handle to the parent window of the user interface.</param>
		public void ApplyPatch(string pathToPatchPackage, WindowsIdentity targetUser, UserInterfaceLevels userInterfaceLevel, string properties, IntPtr parentWindow)
		{
			Tracer.LogEntrance();

			// Check version of MSI engine
			if (!WindowsInstaller.IsEngineVersion3OrLater())
            {
				throw new WindowsInstallerEngineNotSupportedException(String.Format("Applying patches requires Windows Installer 3.0 or later on the computer, current version is '{0}'.", WindowsInstaller.EngineVersion));
            }

			if(Tracer.Enabled)
				Tracer.Log("Get Windows Installer execution mutex");

			Mutex windowsInstallerMutex = new Mutex(false, WindowsInstallerProduct.windowsInstallerExecutionMutex);

			try
			{
				windowsInstallerMutex.WaitOne();
				if(Tracer.Enabled)
					Tracer.Log("Mutex grabbed");

				// Tell Windows Installer how to display messages
				if(Tracer.Enabled)
					Tracer.Log("Settings user interface level to '{0}'", userInterfaceLevel.ToString());
				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);
		
				// The return value from MsiApplyMultiplePatches. 0 means success.
				int returnValue = 0;
				this.lastErrorMessage = null;

				// This will be the object for the callback.
				Win32.MsiInstallUiHandler userBox = null;

				// A delegate to be used to the callback
				Win32.MsiInstallUiHandler callback = new Win32.MsiInstallUiHandler(OnExternalUi);

				try
				{
					try
					{
						// Set the recipient of the Windows Installer messages
						userBox = Win32.MsiSetExternalUI(callback, Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error, IntPtr.Zero);

						if(Tracer.Enabled)
							Tracer.Log("Windows Installer messages will be intercepted");
					}
					catch
					{
						if(Tracer.Enabled)
							Tracer.Log("Could not create the callback");
					}

					// Impersonate the user if required
					WindowsImpersonationContext impersonation = null;
					if(targetUser != null)
					{
						if(Tracer.Enabled)
							Tracer.Log("Impersonating user '{0}'", targetUser.Name);
						impersonation = targetUser.Impersonate();
					}
					try
					{
						// Do the patching.
						returnValue = Win32.MsiApplyMultiplePatches(pathToPatchPackage, productGuid, properties);
						
						if(Tracer.Enabled)
							Tracer.Log("Return code from MsiApplyMultiplePatches is '{0}'", returnValue);
					}
					finally
					{
						// If a user was impersonated, revoke the impersonification.
						if(impersonation != null)
						{
							impersonation.Undo();
							if(Tracer.Enabled)
								Tracer.Log("Impersonation revoked");
						}
					}
				}
				finally
				{
					Win32.MsiSetExternalUI(userBox, Win32.MsiInstallLogMode.None, IntPtr.Zero);
					GC.KeepAlive(callback);
				}
				if(Tracer.Enabled)
					Tracer.Log("Result from MsiReinstallProduct is {0}", returnValue);

				if(returnValue != 0)
				{
					// An error occurred.
					if(Tracer.Enabled)
						Tracer.Log("An error occured with the following error code " + returnValue);

					if(this.lastErrorMessage == null)
						throw new Win32Exception(returnValue);
					else
						throw new Win32Exception(returnValue, this.lastErrorMessage);
				}
			}
			finally
			{
				if(windowsInstallerMutex != null)
				{
					windowsInstallerMutex.ReleaseMutex();
					windowsInstallerMutex.Close();
				}
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// Callback function used by the external UI messages.
		/// </summary>
		/// <param name="context">Sent as context to MsiSetExternalUI.</param>
		/// <param name="messageType">Type of Windows Installer Message.</param>
		/// <param name="message">Message string from Windows Installer.</param>
		/// <returns></returns>
		private int OnExternalUi(IntPtr context, uint messageType, string message)
		{
			// Take the message type
			Win32.MsiInstallMessage windowsInstallerMessage = (Win32.MsiInstallMessage)(messageType & 0xFF000000);
			if(Tracer.Enabled)
				Tracer.Log("Windows Installer message {0}", windowsInstallerMessage);
			try	
			{
				switch (windowsInstallerMessage)
				{
					case Win32.MsiInstallMessage.FatalExit:
					{
						if(Tracer.Enabled)
							Tracer.Log("An fatal error message was recieved with text '{0}'.", message);
					
						this.lastErrorMessage = message;
						break;
					}
					case Win32.MsiInstallMessage.Error:
					{			
						if(Tracer.Enabled)
							Tracer.Log("An error message was recieved with text '{0}'.", message);
						this.lastErrorMessage = message;
						break;
					}
				}
			}
			catch(Exception e)
			{
				if(Tracer.Enabled)
					Tracer.Log("An exception occurred when processing Windows Installer Messages, exception is {0}.", e.Message);
				
			}
			return (int)Win32.ERROR_SUCCESS;
		}

		#region Different necessary native methods and constants

		/// <summary>
		/// Encapsulates the native methods and constants used by this class.
		/// </summary>
		private class Win32
		{
			private Win32()
			{
			}

			#region MSI API methods

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiInstallProduct(string szPackagePath, string szCommandLine);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiConfigureProduct(string szProduct, InstallLevel installLevel, InstallState installState);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiConfigureProductEx(string szProduct, InstallLevel installLevel, InstallState installState, string szCommandLine);

            [DllImport("msi.dll", CharSet=CharSet.Auto)]
            public static extern InstallState MsiQueryProductState(string szProduct);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiGetLanguage(IntPtr MSIHANDLE);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiOpenPackage(string szPackagePath, out IntPtr hProduct);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiCloseHandle(IntPtr hAny);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiOpenPackageEx(string szPackagePath, int dwOptions, out IntPtr hProduct);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiOpenDatabase(string szDatabasePath, string szPersist, out IntPtr phDatabase);

            [DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiGetProperty(IntPtr hInstall, string szName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder szValueBuf, ref int pchValueBuf);
            
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern UserInterfaceLevels MsiSetInternalUI(UserInterfaceLevels userInterfaceLevel, ref IntPtr phWnd);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern MsiInstallUiHandler MsiSetExternalUI([MarshalAs(UnmanagedType.FunctionPtr)] MsiInstallUiHandler handler, MsiInstallLogMode filter, IntPtr context);
            
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);
            
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiReinstallProduct(string szProduct, RepairTypes dwReinstallMode);
            
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiAdvertiseProduct(string szPackagePath, string szScriptfilePath, string szTransforms, uint lgidLanguage);
            
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiAdvertiseScript(string szScriptFile, uint dwFlags, IntPtr phRegData, bool fRemoveItems);
		
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern uint MsiProcessAdvertiseScript(string szScriptFile, string szIconFolder, IntPtr phRegData, bool fShortcuts, bool fRemoveItems);
		
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiIsProductElevated(string szProductCode, out bool pfElevated);
            
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiSourceListClearAll(string szProduct, string szUserName, uint dwFlags);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiSourceListAddSource([MarshalAs(UnmanagedType.LPTStr)] string szProduct, [MarshalAs(UnmanagedType.LPTStr)] string szUserName, int dwFlags, [MarshalAs(UnmanagedType.LPTStr)] string szSource);
            
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiEnumProducts(int iProductIndex, StringBuilder lpProductBuf);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiEnumPatches(string szProduct, uint iPatchIndex, StringBuilder lpPatchBuf, StringBuilder lpTransformsBuf, ref int pcchTransformsBuf);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiApplyMultiplePatches([MarshalAs(UnmanagedType.LPTStr)] string szPatchPackages, [MarshalAs(UnmanagedType.LPTStr)] string szProductCode, [MarshalAs(UnmanagedType.LPTStr)] string szPropertiesList);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
            public static extern int MsiEnumProductsEx(
				[MarshalAs(UnmanagedType.LPTStr)] string szProductCode, 
				[MarshalAs(UnmanagedType.LPTStr)] string szUserSid, 
				MsiInstallContexts dwContext, 
				int dwIndex, 
				[MarshalAs(UnmanagedType.LPTStr)] StringBuilder szInstalledProductCode, 
				out MsiInstallContexts pdwInstalledContext, 
				[MarshalAs(UnmanagedType.LPTStr)] StringBuilder szSid, 
				int pcchSid);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiGetPatchInfoEx(
				[MarshalAs(UnmanagedType.LPTStr)] string szPatchCode, 
				[MarshalAs(UnmanagedType.LPTStr)] string szProductCode,
				[MarshalAs(UnmanagedType.LPTStr)] string szUserSid, 
				MsiInstallContexts dwContext, 
				[MarshalAs(UnmanagedType.LPTStr)] string szProperty, 
				[MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpValue,
				ref int pcchValue);
				
			#endregion

			#region Windows Installer Enumerations
			
			/// <summary>
			/// Defines the position of the product within its specified context.
			/// </summary>
			[Flags]
			public enum MsiInstallContexts
			{
				/// <summary>
				/// Returns only products installed in the first user instance found.
				/// </summary>
				FirstVisible = 0x00,
				/// <summary>
				/// Returns only per-user unmanaged products for the specified <br></br>
				/// user SID, or the current user. To enumerate per-user managed <br></br>
				/// products, OR dwContext with MSIINSTALLCONTEXT_USERMANAGED.<br></br>       
				/// </summary>
				None = 0x00,
				/// <summary>
				/// Returns only per-user managed products for the specified user. This must <br></br>
				/// be ORed with dwContext=MSIINSTALLCONTEXT_USERUNMANAGED|MSIINSTALLCONTEXT_MACHINE<br></br>
				/// or a user SID of null.<br></br>       
				/// </summary>
				UserManaged = 0x01,
				/// <summary>
				/// Returns only per-user unmanaged products for the specified user.<br></br>
				/// </summary>
				UserUnmanaged = 0x02,
				/// <summary>
				/// Returns only machine-installed products.<br></br>  
				/// </summary>
				Machine = 0x04,
				/// <summary>
				/// Combines all the user and machine contexts. This cannot be used with<br></br>
				/// any other installation contexts.<br></br>     
				/// </summary>
				All = UserManaged | UserUnmanaged | Machine,
				/// <summary>
				/// Returns only per-user managed products for all users. This must be ORed with <br></br>
				/// dwContext=MSIINSTALLCONTEXT_USERUNMANAGED|MSIINSTALLCONTEXT_MACHINE and a <br></br>
				/// user SID of null.<br></br>       
				/// </summary>
				AllUserManaged = 0x08,
			}

			/// <summary>
			/// Flags to install messages.
			/// </summary>
			[Flags]
			internal enum MsiInstallLogMode : uint
			{
				/// <summary>
				/// Do not log any messages
				/// </summary>
				None = 0x0,
				/// <summary>
				/// Log fatal error conditions.
				/// </summary>
				FatalExit = 0x00000001,
				/// <summary>
				/// Log all error messages.
				/// </summary>
				Error = 0x00000002,
				/// <summary>
				/// Log warnings.
				/// </summary>
				Warning = 0x00000004,
				/// <summary>
				/// Log critical user messages.
				/// </summary>
				User = 0x00000008,
				/// <summary>
				/// Log informational non-error messages.
				/// </summary>
				Info = 0x00000010,
				/// <summary>
				/// Request resolution of the source location.
				/// </summary>
				ResolveSource = 0x00000040,
				/// <summary>
				/// Log insufficient disk space.
				/// </summary>
				OutOfDiskSpace = 0x00000080,
				/// <summary>
				/// Log the start of installation actions.
				/// </summary>
				ActionStart = 0x00000100,
				/// <summary>
				/// Log the action start and duration.
				/// </summary>
				ActionData = 0x00000200,
				/// <summary>
				/// Log values for the parameters to primary sequence tables.
				/// </summary>
				CommonData = 0x00000800,
				/// <summary>
				/// Log the property values at termination.
				/// </summary>
				PropertyDump = 0x00000400,
				/// <summary>
				/// Log the installation version in the logfile.
				/// </summary>
				Verbose = 0x00001000,
				/// <summary>
				/// Log arbitrary debugging information, such as performance timers.
				/// </summary>
				ExtraDebug = 0x00002000,
				/// <summary>
				/// Sent after ACTIONSTART messages. Log field 2 specifies the estimated total number of ticks to be used by the caller for the progress bar.
				/// </summary>
				Progress=0x00000400,
				/// <summary>
				/// Outputs the name of an action to be done.
				/// </summary>
				Initialize=0x00001000,
				/// <summary>
				/// Terminates the installation.
				/// </summary>
				Terminate = 0x00002000,
				/// <summary>
				/// Shows an installation dialog.
				/// </summary>
				ShowDialog = 0x00004000,
				/// <summary>
				/// Directs all messages to the external UI callback specified in the call to MsiSetExternalUI. 
				/// </summary>
				ExternalUI = 0x00004F0F,
			}

            /// <summary>
            /// Message types, used in communication between Windows Installer and client application.
            /// </summary>
            public enum MsiInstallMessage : long
            {
                /// <summary>
                /// Error message.
                /// </summary>
                FatalExit = 0x00000000,
                /// <summary>
                /// Displayed Error message.
                /// </summary>
                Error = 0x01000000,
                /// <summary>
                /// Warning message.
                /// </summary>
                Warning = 0x02000000,
                /// <summary>
                /// User request message.
                /// </summary>
                User = 0x03000000,
                /// <summary>
                /// Informative message for log.
                /// </summary>
                Info = 0x04000000,
                /// <summary>
                /// List of files in use that need to be replaced.
                /// </summary>
                FilesInUse = 0x05000000,
                /// <summary>
                /// Request to determine a valid source location.
                /// </summary>
                ResolveSource = 0x06000000,
                /// <summary>
                /// Insufficient disk space message.
                /// </summary>
                OutOfDiskSpace = 0x07000000,
                /// <summary>
                /// Start of action: action name & description.
                /// </summary>
                ActionStart = 0x08000000,
                /// <summary>
                /// Formatted data associated with individual action item.
                /// </summary>
                ActionData = 0x09000000,
                /// <summary>
                /// Progress gauge info: units so far, total.
                /// </summary>
                Progress = 0x0A000000,
                /// <summary>
                /// Product info for dialog: language Id, dialog caption.
                /// </summary>
                CommonData = 0x0B000000,
                /// <summary>
                /// Sent prior to UI initialization, no string data.
                /// </summary>
                Initialize = 0x0C000000,
                /// <summary>
                /// Sent after UI termination, no string data.
                /// </summary>
                Terminate = 0x0D000000,
                /// <summary>
                /// Sent prior to display or authored dialog or wizard.
                /// </summary>
                ShowDialog = 0x0E000000,

            };

			/// <summary>
			/// Callback function used to handle user request messages. 
			/// </summary>
			public delegate int MsiInstallUiHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPTStr)] string message);

			#endregion

			#region Error codes for Windows Installer

			/// <summary>
			/// The action completed successfully.
			/// </summary>
			public const long ERROR_SUCCESS = 0L;
			/// <summary>
			/// All pertinent messages have been retrieved.
			/// </summary>
			public const long ERROR_NO_MORE_ITEMS = 259L;
			/// <summary>
			/// Return value for patch info functions, means some data ignored.<br></br>
			/// Occurs only if MSIPATCHSTATE_APPLIED enumeration requested.<br></br>
			/// </summary>
			public const long ERROR_MORE_DATA = 234L;
			/// <summary>
			/// Product code not registered.<br></br>
			/// This error is not returned by MsiGetProductInfo unless the product code <br></br>
			/// is valid but the product is not advertised or installed in the requested <br></br>
			/// context.<br></br>
			/// </summary>
			public const long ERROR_UNKNOWN_PRODUCT = 1605L;
			/// <summary>
			/// The requested property is unknown.
			/// </summary>
			public const long ERROR_UNKNOWN_PROPERTY = 1608L;

			/// <summary>
			/// Successful uninstall, but a reboot is required. The installation is not complete until the <br></br>
			/// user reboots the computer using the standard Windows system message box. Note that a reboot <br></br>
			/// cannot be initiated by the installation program itself. This message is only returned when the <br></br>
			/// installation engine is in unattended or silent mode. If the <br></br>
			/// UI level is set to INSTALLUILEVEL_FULL or one of the INSTALLUILEVEL_RMASSENT variants, the <br></br>
			/// message box is generated by the installer and the user's selection is returned through the <br></br>
			/// installation engine. If the user chooses to reboot, the uninstall returns ERROR_SUCCESS. <br></br>If the user postpones the reboot, the uninstall returns ERROR_SUCCESS_REBOOT_REQUIRED.
			/// </summary>
			public const long ERROR_SUCCESS_REBOOT_REQUIRED = 3010L;

			/// <summary>
			/// Successful uninstall, but a reboot is required. The installation is not complete until the user <br></br>
			/// reboots the computer. This prompt is never generated internally by the installation engine, and <br></br>
			/// can only be returned by an external user interface or by custom action. In either of these cases, <br></br>
			/// the external user interface or custom action prompts the user to restart the computer. If the <br></br>
			/// user restarts the computer, the uninstall returns ERROR_SUCCESS_REBOOT_INITIATED. <br></br>If the user postpones the restart, <br></br>the uninstall returns ERROR_SUCCESS_REBOOT_REQUIRED.
			/// </summary>
			public const long ERROR_SUCCESS_REBOOT_INITIATED = 1641L;

			#endregion
		}

		#endregion


		/// <summary>
		/// Specifies the type of installation, used to control the type of UI to display.
		/// </summary>
		private enum InstallTypes
		{
			/// <summary>
			/// Normal installation
			/// </summary>
			Default = 0,
			/// <summary>
			/// The package is being installed from the administrative image.
			/// </summary>
			NetworkImage,
			/// <summary>
			/// The package is being installed into an existing administrative image.
			/// </summary>
			SingleInstance
		}
	}
}
