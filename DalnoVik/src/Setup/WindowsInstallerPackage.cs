namespace DalnoVik.Setup
{
	using System;
	using System.Text;
	using System.Threading;
	using System.Security.Principal;
	using System.Runtime.InteropServices;
	using System.ComponentModel;
    using DalnoVik.Diagnostics;
    using Microsoft.Win32;

	/// <summary>
	/// Provides facilities for managing Windows Installer Packages.
	/// </summary>
	public class WindowsInstallerPackage
	{
        private const string windowsInstallerExecutionMutex="caltafenDeployWindowsInstallerMutex";

		private string pathToPackage;
		private string lastErrorMessage;
		
		/// <summary>
		/// Initializes a WindowsInstallerPackage object
		/// </summary>
		/// <param name="pathToPackage">The path to the Windows Installer Package this class will use.</param>
		public WindowsInstallerPackage(string pathToPackage)
		{
			this.pathToPackage = pathToPackage;
		}

		/// <summary>
		/// Creates an advertise script that can be used in scripting or as an option for <see cref="DalnoVik.Setup.WindowsInstallerPackage.AdvertiseWithScript"/>. This provides the ability to apply transforms to an database prior to the script being publish.
		/// </summary>
		/// <remarks>
		/// This defaults the language to English and the user interface settings to quiet.
		/// </remarks>
		/// <overloads>Two overloads are provided, see the overloads for a description of the default values used. The default value is English and user interface is None.</overloads>
		/// <param name="pathToAdvertiseScript">Path to where the Advertisement Script will be created.</param>
		/// <param name="transformsToApply">A string array of paths to the transforms that will be applied.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="WindowsInstallerAdvertisementScriptCreationFailed">Thrown when the script could not be created.</exception>
		public void CreateAdvertisementScript(string pathToAdvertiseScript,string[] transformsToApply, UserInterfaceLevels userInterfaceLevel)
		{
			Tracer.LogEntrance();

            CreateAdvertisementScript(pathToAdvertiseScript, transformsToApply, userInterfaceLevel, 0);
			
            Tracer.LogExit();
		}

		/// <summary>
		/// Creates an advertise script that can be used in scripting or as an option for <see cref="DalnoVik.Setup.WindowsInstallerPackage.AdvertiseWithScript"/>. This provides the ability to apply transforms to an database prior to the script being publish.
		/// </summary>
		/// <param name="pathToAdvertiseScript">Path to where the Advertisement Script will be created.</param>
		/// <param name="transformsToApply">A string array of paths to the transforms that will be applied.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <param name="defaultLanguageId">Sets the default language for the package. The default is English, use 1033</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="WindowsInstallerAdvertisementScriptCreationFailed">Thrown when the script could not be created.</exception>
		public void CreateAdvertisementScript(string pathToAdvertiseScript,string[] transformsToApply, UserInterfaceLevels userInterfaceLevel, int defaultLanguageId)
		{
			Tracer.LogEntrance();

			if (WindowsInstaller.IsEngineVersion2OrLater())
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Settings user interface level to '{0}'",userInterfaceLevel.ToString());
				}

				nint parentWindow=IntPtr.Zero;
				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);
				
				int iReturn=0;

                string transforms = CreateTransformsString(transformsToApply);

				iReturn=Win32.MsiAdvertiseProduct(this.pathToPackage,pathToAdvertiseScript,transforms,defaultLanguageId);

				if (iReturn!=0)
				{
					if(Tracer.Enabled)
					{
						Tracer.Log("Failed to create the Advertise Script");
					}

					throw new Win32Exception(iReturn);
				}

				if (!System.IO.File.Exists(pathToAdvertiseScript))
				{
					if(Tracer.Enabled)
					{
						Tracer.Log("The advertisement file '{0}' was not created successfully.",pathToAdvertiseScript);
					}

					throw new WindowsInstallerAdvertisementScriptCreationFailed(string.Format("The advertisement file '{0}' was not created successfully.",pathToAdvertiseScript));
				}
			}
			else
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("The Windows Installer Engine installed on this computer is not supported.");
				}

				throw new WindowsInstallerEngineNotSupportedException("Windows 2.0 or later is required to process this package");
			}

			Tracer.LogExit();
		}

		/// <summary>
		/// Advertises a Windows Installer package on the local computer using an Advertising Script previously created using <see cref="DalnoVik.Setup.WindowsInstallerPackage.CreateAdvertisementScript"/>.
		/// </summary>
		/// <remarks>
		/// This method uses no user interface and advertises the product to the local computer.
		/// </remarks>
		/// <overloads>
		/// The overloads provide different abilities for the user to determine how the advertisement script will be published. All overloads throw the following exceptions when there is a problem publishing the script.
		/// </overloads>
		/// <param name="pathToAdvertiseScript">The path to the Advertise Script.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void AdvertiseWithScript(string pathToAdvertiseScript)
		{
			Tracer.LogEntrance();

			this.AdvertiseWithScript(pathToAdvertiseScript,null,UserInterfaceLevels.None);

			Tracer.LogExit();
		}

		/// <summary>
		/// Advertises a Windows Installer package on the local computer using an Advertising Script previously created using <see cref="DalnoVik.Setup.WindowsInstallerPackage.CreateAdvertisementScript"/> with specific user interface.
		/// </summary>
		/// <param name="pathToAdvertiseScript">The path to the Advertise Script.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void AdvertiseWithScript(string pathToAdvertiseScript,UserInterfaceLevels userInterfaceLevel)
		{
			Tracer.LogEntrance();

			this.AdvertiseWithScript(pathToAdvertiseScript,null,userInterfaceLevel);

			Tracer.LogExit();
		}

		/// <summary>
		/// Advertises a Windows Installer package on the local computer using an Advertising Script previously created using <see cref="DalnoVik.Setup.WindowsInstallerPackage.CreateAdvertisementScript"/> to a specific user.
		/// </summary>
		/// <param name="pathToAdvertiseScript">The path to the Advertise Script.</param>
		/// <param name="targetUser">The target user to advertise the package.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void AdvertiseWithScript(string pathToAdvertiseScript,WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();

			this.AdvertiseWithScript(pathToAdvertiseScript,targetUser,UserInterfaceLevels.None);

			Tracer.LogExit();
		}

		/// <summary>
		/// Advertises a Windows Installer package on the local computer using an Advertising Script previously created using <see cref="DalnoVik.Setup.WindowsInstallerPackage.CreateAdvertisementScript"/> to a specific user with a user interface for the specified user.
		/// </summary>
		/// <param name="pathToAdvertiseScript">The path to the Advertise Script.</param>
		/// <param name="targetUser">The target user to advertise the package.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void AdvertiseWithScript(string pathToAdvertiseScript,WindowsIdentity targetUser,UserInterfaceLevels userInterfaceLevel)
		{
			this.AdvertiseWithScript(pathToAdvertiseScript,targetUser,userInterfaceLevel,IntPtr.Zero,true);
		}


		/// <summary>
		/// Advertises a Windows Installer package on the local computer using an Advertising Script previously created using <see cref="DalnoVik.Setup.WindowsInstallerPackage.CreateAdvertisementScript"/> to a specific user with a user interface for the specified user.
		/// </summary>
		/// <param name="pathToAdvertiseScript">The path to the Advertise Script.</param>
		/// <param name="targetUser">The target user to advertise the package.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <param name="parentWindow">A handle to the parent window for the dialogs if specified.</param>
		/// <param name="addShortcuts">When true the shortcuts to the application will be added for the the published item. This allows the user to click on the items to install the software silently.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void AdvertiseWithScript(string pathToAdvertiseScript,WindowsIdentity targetUser,UserInterfaceLevels userInterfaceLevel,nint parentWindow, bool addShortcuts)
		{
			Tracer.LogEntrance();

			if (!WindowsInstaller.IsEngineVersion2OrLater())
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("The Windows Installer Engine installed on this computer is not supported.");
				}

				throw new WindowsInstallerEngineNotSupportedException("Windows 2.0 or later is required to process this package");
			}

			if ( targetUser == null )
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Advertising to computer");
				}
			}
			else if(Tracer.Enabled)
			{
				Tracer.Log("Advertising to user");
			}

			if(Tracer.Enabled)
			{
				Tracer.Log("Create the Windows Installer execution mutex");
			}

            Mutex executionMutex = new Mutex(false, windowsInstallerExecutionMutex);

			try
			{
				executionMutex.WaitOne();

				if(Tracer.Enabled)
				{
					Tracer.Log("Settings user interface level to '{0}'",userInterfaceLevel.ToString());
				}

				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);

				if(Tracer.Enabled)
				{
					Tracer.Log("Advertising the product '{0}' using the Advertisement Script '{1}''.",this.pathToPackage,pathToAdvertiseScript);
				}

				int result=0;

				AdvertiseScriptFlags options=AdvertiseScriptFlags.CacheInfo | AdvertiseScriptFlags.RegistryConfigurationInfo |  AdvertiseScriptFlags.RegistryClassInfo | AdvertiseScriptFlags.RegistryExtensionInfo;

				if ( addShortcuts )
				{
					if(Tracer.Enabled)
					{
						Tracer.Log("Add the the shortcuts that the user can click on to install the software.");
					}

					options = options | AdvertiseScriptFlags.ShortCuts;
				}

				if ( targetUser == null ) // if we are advertising to all users we need to tell Windows Installer that
				{
					options = options | AdvertiseScriptFlags.MachineAssign;
				}

				if(Tracer.Enabled)
				{
					Tracer.Log("Running script with the following flags '{0}' with the value {1}",options,((uint)options).ToString());
				}
				
				Win32.MsiInstallUiHandler previousHandle = null;
				Win32.MsiInstallUiHandler externalUIHandler=new Win32.MsiInstallUiHandler(this.OnExternalUi);
				
				try
				{
					try
					{ 
						previousHandle= Win32.MsiSetExternalUI(externalUIHandler,Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error,IntPtr.Zero);
					
						if(Tracer.Enabled)
						{
							Tracer.Log("Windows Installer messages will be intercepted");
						}
					}
					catch
					{
						if(Tracer.Enabled)
						{
							Tracer.Log("Could not create the callback");
						}
					}
	

					WindowsImpersonationContext impersonationContext=null;

					if ( targetUser != null )
					{
						if(Tracer.Enabled)
						{
							Tracer.Log("Impersonating the user '{0}'",targetUser.Name);
						}

						impersonationContext=WindowsIdentity.Impersonate(targetUser.Token);

						if(Tracer.Enabled)
						{
							Tracer.Log("User impersonated.");
						}
					}

					try
					{
						this.LastErrorMessage=null;

						result=Win32.MsiAdvertiseScript(pathToAdvertiseScript,(uint)options,IntPtr.Zero,false);
					}
					finally
					{
						if ( impersonationContext != null )
						{
							impersonationContext.Undo();
			
						}

						if(Tracer.Enabled)
						{
							Tracer.Log("Impersonification revoked.");
						}
					}
				}
				finally
				{
					if(Tracer.Enabled)
					{
						Tracer.Log("Reset to the previous UI handler");
					}

					if ( previousHandle != null )
					{
						Win32.MsiSetExternalUI(previousHandle,Win32.MsiInstallLogMode.None,IntPtr.Zero);	
					}
					else
					{
						Win32.MsiSetExternalUI(null,Win32.MsiInstallLogMode.None,IntPtr.Zero);
					}
					GC.KeepAlive(externalUIHandler);
				}

				if(Tracer.Enabled)
				{
					Tracer.Log("The script has been advertised, return value is {0}.",result);
				}

				if ( result!=0)
				{
					if(Tracer.Enabled)
					{
						Tracer.Log("An error occured with the following error code "+result);
					}

					if ( this.LastErrorMessage == null)
					{
						throw new Win32Exception(result);
					}

					throw new Win32Exception(result,this.lastErrorMessage);
				}
			
			}
			finally
			{
				if (executionMutex!=null)
			    {
					executionMutex.ReleaseMutex(); 
					executionMutex.Close();
				}
			}
			
            Tracer.LogExit();
		}

		/// <summary>
		/// Advertises the Windows Installer package to all computers progammaticly.
		/// </summary>
		/// <remarks>
		/// This method advertises the product with no user interface and English language support.
		/// </remarks>
		/// <overloads>
		/// The overloads provide different abilities for the user to determine how the advertisement script will be published. All overloads throw the following exceptions when there is a problem publishing the script.
		/// </overloads>
		/// <param name="transformsToApply">A string array of transforms to be applied to the Windows Installer Database.</param>
		/// <param name="allUsers">Whether to assign to all users or the current user.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void Advertise(string[] transformsToApply,bool allUsers)
		{
			Tracer.LogEntrance();
			
			this.Advertise(transformsToApply,allUsers,UserInterfaceLevels.None,0);
			
			Tracer.LogExit();
		}

		/// <summary>
		/// Advertises the Windows Installer package to all computers progammaticly.
		/// </summary>
		/// <remarks>
		/// This method advertises the product English language support.
		/// </remarks>
		/// <param name="transformsToApply">A string array of transforms to be applied to the Windows Installer Database.</param>
		/// <param name="allUsers">Whether to assign to all users or the current user.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void Advertise(string[] transformsToApply, bool allUsers, UserInterfaceLevels userInterfaceLevel)
		{
			Tracer.LogEntrance();

			this.Advertise(transformsToApply,allUsers,userInterfaceLevel,0);

			Tracer.LogExit();
		}

		/// <summary>
		/// Advertises the Windows Installer package to all computers progammaticly.
		/// </summary>
		/// <remarks>
		/// This method advertises the product with no user interface.
		/// </remarks>
		/// <param name="transformsToApply">A string array of transforms to be applied to the Windows Installer Database.</param>
		/// <param name="allUsers">Whether to assign to all users or the current user.</param>
		/// <param name="defaultLanguageId">The default language, use 1033 for English</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void Advertise(string[] transformsToApply, bool allUsers, int defaultLanguageId)
		{
			Tracer.LogEntrance();

			this.Advertise(transformsToApply,allUsers,UserInterfaceLevels.None,defaultLanguageId);
			
			Tracer.LogExit();
		}

		/// <summary>
		/// Advertises the Windows Installer package to all computers progammaticly.
		/// </summary>
		/// <param name="transformsToApply">A string array of transforms to be applied to the Windows Installer Database.</param>
		/// <param name="allUsers">Whether to assign to all users or the current user.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <param name="defaultLanguageId">The default language, use 1033 for English</param>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error happend during the advertising.</exception>
		/// <exception cref="WindowsInstallerEngineNotSupportedException">Thrown when the Windows Installer Engine on the computer is to old to support package.</exception>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required to add the additional registration information requried.</exception>
		public void Advertise(string[] transformsToApply, bool allUsers, UserInterfaceLevels userInterfaceLevel, int defaultLanguageId)
		{
			Tracer.LogEntrance();

			if (!WindowsInstaller.IsEngineVersion2OrLater())
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("The Windows Installer Engine installed on this computer is not supported.");
				}

				throw new WindowsInstallerEngineNotSupportedException("Windows 2.0 or later is required to process this package");
			}

			if(Tracer.Enabled)
			{
				Tracer.Log("Get Windows Installer execution mutex");
			}

            Mutex executionMutex = new Mutex(false, windowsInstallerExecutionMutex);

			try
			{
				executionMutex.WaitOne();

				if(Tracer.Enabled)
				{
					Tracer.Log("Setting user interface to be quiet.");
				}

				nint parentWindow=IntPtr.Zero;

				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);

				int result;

                string transformString = this.CreateTransformsString(transformsToApply);

                int allUsersValue;

                if (allUsers == true)
                {
                    allUsersValue = Win32.USERNONE;
                }
                else
                    {
                        allUsersValue = Win32.USERCURRENT;
                    }

				result=Win32.MsiAdvertiseProduct(this.pathToPackage,allUsersValue,transformString,defaultLanguageId);

				if ( result!=0)
				{
					if(Tracer.Enabled)
					{
						Tracer.Log("Failed to advertise the package");
					}

					throw new Win32Exception(result);
				}
			}
			finally
			{
				if (executionMutex!=null)
				{
					executionMutex.ReleaseMutex();
					executionMutex.Close();
				}
			}

			Tracer.LogExit();
		}

		/// <summary>
		/// Installs the current product using the specified command line.
		/// </summary>
		/// <overloads>
		/// The overloads indicate the different abilities to determine who to impersonate to perform the setup or the user interface level to display. All overloads will throw the following exceptions.
		/// </overloads>
		/// <param name="commandLine">The command line you wish to provide to msiexec to install the application.</param>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error occures during setup.</exception>
		public void Install(string commandLine)
		{
			Tracer.LogEntrance();

			this.Install(commandLine,null,UserInterfaceLevels.None);

			Tracer.LogExit();
		}

		/// <summary>
		/// Installs the current product using the specified command line.
		/// </summary>
		/// <param name="commandLine">The command line you wish to provide to msiexec to install the application.</param>
		/// <param name="userInterfaceLevel">The level of user interface that will be displayed to the user when installing. Use <see cref="DalnoVik.Setup.UserInterfaceLevels"/> to determine the level.</param>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error occures during setup.</exception>
		public void Install(string commandLine, UserInterfaceLevels userInterfaceLevel)
		{
			Tracer.LogEntrance();

			this.Install(commandLine,null,userInterfaceLevel);

			Tracer.LogExit();
		}

		/// <summary>
		/// Installs the current product using the specified command line.
		/// </summary>
		/// <param name="commandLine">The command line you wish to provide to msiexec to install the application.</param>
		/// <param name="targetUser">The user to install the software as.</param>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error occures during setup.</exception>
		public void Install(string commandLine, WindowsIdentity targetUser)
		{
			Tracer.LogEntrance();

			this.Install(commandLine,targetUser, UserInterfaceLevels.None);

			Tracer.LogExit();
		}

		/// <summary>
		/// Installs the current product using the specified command line.
		/// </summary>
		/// <param name="commandLine">The command line you wish to provide to msiexec to install the application.</param>
		/// <param name="targetUser">The user to install the software as.</param>
		/// <param name="userInterfaceLevel">The user interface level to display to the user.</param>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error occures during setup.</exception>
		public void Install(string commandLine, WindowsIdentity targetUser,UserInterfaceLevels userInterfaceLevel)
		{
			Install(commandLine,targetUser,userInterfaceLevel,IntPtr.Zero);
		}

		/// <summary>
		/// Installs the current product using the specified command line.
		/// </summary>
		/// <param name="commandLine">The command line you wish to provide to msiexec to install the application.</param>
		/// <param name="targetUser">The user to install the software as.</param>
		/// <param name="userInterfaceLevel">The user interface level to display to the user.</param>
		/// <param name="parentWindow">A handle to the parent window that the users dialogs will be displayed from if the user interface level allows a user interface.</param>
		/// <exception cref="RebootRequiredException">Thrown when a reboot is required.</exception>
		/// <exception cref="System.ComponentModel.Win32Exception">Thrown when a known error occures during setup.</exception>
		public void Install(string commandLine, WindowsIdentity targetUser,UserInterfaceLevels userInterfaceLevel, nint parentWindow)
		{
			Tracer.LogEntrance();

			if(Tracer.Enabled)
			{
				Tracer.Log("Create Windows Installer execution mutex");
			}

            Mutex executionMutex = new Mutex(false, windowsInstallerExecutionMutex);

			try
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Mutex created");
				}

				executionMutex.WaitOne();
				
				if(Tracer.Enabled)
				{
					Tracer.Log("Mutex grabbed");
				}

				int installReturn=0;

				if(Tracer.Enabled)
				{
					Tracer.Log("UI set to {0}, parent Window is {1}.",userInterfaceLevel,parentWindow.ToString());
				}

				Win32.MsiSetInternalUI(userInterfaceLevel, ref parentWindow);
	
				Win32.MsiInstallUiHandler previousHandle = null;
				Win32.MsiInstallUiHandler externalUIHandler=new Win32.MsiInstallUiHandler(this.OnExternalUi);
				

				try
				{
				
					try
					{
						previousHandle=Win32.MsiSetExternalUI(externalUIHandler,Win32.MsiInstallLogMode.FatalExit | Win32.MsiInstallLogMode.Error,IntPtr.Zero);

						if(Tracer.Enabled)
						{
							Tracer.Log("Windows Installer messages will be intercepted");
						}
					}
					catch
					{
						if(Tracer.Enabled)
						{
							Tracer.Log("Could not create the callback");
						}
					}
	
					WindowsImpersonationContext impersonationContext=null;

					if(Tracer.Enabled)
					{
						Tracer.Log("Package to install is '{0}', command line is '{1}'.",this.pathToPackage,commandLine);
					}

					if ( targetUser!=null)
					{
						if(Tracer.Enabled)
						{
							Tracer.Log("Impersonating user '{0}'",targetUser.Name);
						}

						impersonationContext=targetUser.Impersonate();
					}
				
					try
					{
						this.LastErrorMessage=null;

						installReturn=Win32.MsiInstallProduct(this.pathToPackage,commandLine);
					}
					finally
					{
						if ( impersonationContext!=null)
						{
							impersonationContext.Undo();
							if(Tracer.Enabled)
							{
								Tracer.Log("Impersonation revoked");
							}
						}
						else
						{
							if(Tracer.Enabled)
							{
								Tracer.Log("Impersonation never succeeded");
							}
						}
					}
				}
				finally
				{
					try
					{
						if ( previousHandle != null )
						{
							Win32.MsiSetExternalUI(previousHandle,Win32.MsiInstallLogMode.None,IntPtr.Zero);	
						}
						else
						{
							Win32.MsiSetExternalUI(null,Win32.MsiInstallLogMode.None,IntPtr.Zero);
						}
						GC.KeepAlive(externalUIHandler);
					}
					catch
					{
						if( Tracer.Enabled)
						{
							Tracer.Log("Could not revert the callback to the original callback.");
						}
					}
				}

				if ( Tracer.Enabled ) 
				{
					Tracer.Log("Installation finished with code {0}",installReturn);
				}

				if ( installReturn == 1641 ||
					installReturn == 3010 )
				{
					if ( Tracer.Enabled )
					{
						Tracer.Log("The setup requested a reboot to complete");
					}

					throw new RebootRequiredException("The installation requested a reboot");
				}

				if ( installReturn != 0 )
				{
					if ( Tracer.Enabled)
					{
						Tracer.Log("An error occurred during installation");
					}

					if ( this.LastErrorMessage == null )
					{
						throw new Win32Exception(installReturn);
					}

					throw new Win32Exception(installReturn,this.lastErrorMessage);
				}
				
			}
			finally
			{
				if (executionMutex!=null)
			    {
					executionMutex.ReleaseMutex(); 
					executionMutex.Close();
				}
			}
						
			Tracer.LogExit();
		}

		/// <summary>
		/// Gets or sets the last error message that the Windows Installer Engine has reported.
		/// </summary>
		public string LastErrorMessage
		{
			get
			{
				return this.lastErrorMessage;
			}
			set
			{
				lock(this)
				{
					this.lastErrorMessage=value;
				}
			}
		}

		/// <summary>
		/// Gets the language used to create the current package.
		/// </summary>
		public int LanguageId 
		{
			get
			{
				nint parentWindow=IntPtr.Zero;
				Win32.MsiSetInternalUI(UserInterfaceLevels.None, ref parentWindow);

				nint phPackage=GetPackageHandle();
				int returnValue=0;
				returnValue=Win32.MsiGetLanguage(phPackage);
				ClosePackageHandle(phPackage);
				return returnValue;
			}
		}

		/// <summary>
		/// Gets the manufacturer of the Windows Installer package
		/// </summary>
		public string Manufacturer
		{
			get
			{
				return this.GetPackageProperty("Manufacturer");
			}
		}

		/// <summary>
		/// Gets the internal product name for the Windows Installer package.
		/// </summary>
		public string ProductName
		{
			get
			{
				return this.GetPackageProperty("ProductName");
			}
		}

		/// <summary>
		/// Gets the version of the current package.
		/// </summary>
		public string ProductVersion 
		{
			get 
			{
				return this.GetPackageProperty("ProductVersion");
			}
		}

		/// <summary>
		/// Gets the product code of the current package.
		/// </summary>
		public string ProductCode 
		{ 
			get 
			{
				return this.GetPackageProperty("ProductCode");
			}
		}

		private int OnExternalUi(IntPtr context, uint messageType,[MarshalAs(UnmanagedType.LPTStr)]string message)
		{
			Win32.MsiInstallMessage MessageType=(Win32.MsiInstallMessage) ( 0xFF000000 & messageType);

			if ( Tracer.Enabled )
			{
				Tracer.Log("Windows Installer message {0}",MessageType);
			}

			try
			{
				switch (MessageType)
				{
					case Win32.MsiInstallMessage.FatalExit:
						if ( Tracer.Enabled )
						{
							Tracer.Log("An fatal error message was recieved with text '{0}'.",message);
						}

						this.LastErrorMessage=message;
					
						break;
					case Win32.MsiInstallMessage.Error:
						if ( Tracer.Enabled )
						{
							Tracer.Log("An error message was recieved with text '{0}'.",message);
						}

						this.LastErrorMessage=message;
						
						break;
				}
			}
			catch(Exception exp)
			{
				if ( Tracer.Enabled )
				{
					Tracer.Log("An exception occurred when processing Windows Installer Messages, exception is {0}.",exp.Message);
				}
			}

			return 0;
		}

        private string CreateTransformsString(string[] transforms)
        {
            Tracer.LogEntrance();

            string transformString = null;

            if (transforms != null)
            {
                if (Tracer.Enabled)
                {
                    Tracer.Log("The transforms contains values");
                }

                foreach (string transform in transforms)
                {
                    if (Tracer.Enabled)
                    {
                        Tracer.Log("Adding transform '{0}'.", transform);
                    }

                    transformString = transformString + transform + ";";
                }
            }

            if (Tracer.Enabled)
            {
                Tracer.Log("Returning '{0}'.", transformString);
            }

            Tracer.LogExit();

            return transformString;
        }

		private string GetPackageProperty(string propertyName) 
		{

			nint parentWindow=IntPtr.Zero;
			Win32.MsiSetInternalUI(UserInterfaceLevels.None, ref parentWindow);

			int pacSize=255;
			StringBuilder PackageValue=new StringBuilder(pacSize);
			nint phPackage=GetPackageHandle();
			try
			{
				Win32.MsiGetProperty(phPackage,propertyName,PackageValue,ref pacSize);
			}
			finally
			{
				ClosePackageHandle(phPackage);
			}

			return PackageValue.ToString();
		}

		private nint GetPackageHandle()
		{
			Tracer.LogEntrance();
			nint phProduct=new IntPtr(0);
			int iReturnValue;

			if (WindowsInstaller.IsEngineVersion2OrLater())
			{
				iReturnValue = Win32.MsiOpenPackageEx(pathToPackage,(int)OpenPackageFlags.IgnoreMachinState,out phProduct);
			}
			else
			{
				iReturnValue = Win32.MsiOpenPackage(pathToPackage,out phProduct);
			}

			if ( Tracer.Enabled )
			{
				Tracer.Log("Return code from MsiOpenPackage is {0}",iReturnValue);
			}
            
			if (iReturnValue!=0)
			{
				throw new Win32Exception(iReturnValue);
			}
			Tracer.LogExit();

			return phProduct;
		}

		private nint GetPackageDatabaseHandle()
		{
			nint dbHandle;

			int returnValue=Win32.MsiOpenDatabase(this.pathToPackage,null,out dbHandle);

			if (returnValue!=0)
			{
				throw new Win32Exception(returnValue);
			}
			return dbHandle;
		}

		private void ClosePackageHandle(nint packageHandleToClose)
		{
			Win32.MsiCloseHandle(packageHandleToClose);
		}

		class Win32
		{
			/// <summary>
			/// Installs an application package.  To install a product, it is not necessary that the product be advertised.
			/// </summary>
			/// <param name="szPackagePath">Specifies the full path for the installation package.</param>
			/// <param name="szCommandLine">String specifying command-line properties. Read Command-line Options for syntax and usage. The string can be NULL.</param>
			/// <returns>Returns ERROR_SUCCESS if the function succeeds and a nonzero error code if there is an error</returns>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiInstallProduct(string szPackagePath, string szCommandLine );

			/// <summary>
			/// Installs, uninstalls, or reconfigures an application package entirely from the source version of an application or singly by feature.
			/// </summary>
			/// <param name="szProduct">Specifies the ProductCode GUID for the desired product.</param>
			/// <param name="installLevel">Specifies the level of installation to use when installing.</param>
			/// <param name="installState">State of feature installation.</param>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiConfigureProduct(string szProduct, InstallLevel installLevel, InstallState installState);

			/// <summary>
			/// Gets the language used to create the current package.
			/// </summary>
			/// <param name="MSIHANDLE">Handle to an installation package. This handle is passed to the installation package when the package is loaded in msi.dll.</param>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiGetLanguage(nint MSIHANDLE);

			/// <summary>
			/// Obtains a handle to an open installation package. The package to access can be the currently installing product or any uninstalled product.
			/// </summary>
			/// <param name="szPackagePath">Full path of an installation package.</param>
			/// <param name="hProduct">Pointer to a product or package handle of an installation package. An MSIHANDLE must be released by MsiCloseHandle when the handle is no longer needed.</param>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiOpenPackage(string szPackagePath, out nint hProduct);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiCloseHandle(nint hAny);

			/// <summary>
			/// Provides a handle that can access the core Installer engine and installation database allowing object models part of Installer to be used. The package session is the most commonly used session type.
			/// </summary>
			/// <param name="szPackagePath">Full path of an installation package, or product code of a installed or installing product.</param>
			/// <param name="dwOptions">Flags which determine what should be searched.  </param>
			/// <param name="hProduct">Pointer to a product or package handle of an installation package.</param>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiOpenPackageEx(string szPackagePath,int dwOptions,out nint hProduct);

			/// <summary>
			/// Opens an installation package (.msi database) and returns a handle for use in other installation functions.
			/// </summary>
			/// <param name="szDatabasePath">Full path of an installation package.</param>
			/// <param name="szPersist">Flags that indicate database open mode.</param>
			/// <param name="phDatabase">Receives handle to the opened database.</param>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiOpenDatabase(string szDatabasePath, string szPersist, out nint phDatabase);

			/// <summary>
			/// Gets a property from the property table of an installation package.
			/// </summary>
			/// <param name="hInstall">Installation package handle. This handle is created by MsiOpenPackage.</param>
			/// <param name="szName">Specifies a case-sensitive property name.</param>
			/// <param name="szValueBuf">Pointer to the buffer that receives the null-terminated property string if the function returns ERROR_SUCCESS</param>
			/// <param name="pchValueBuf">Number of characters in szValueBuf, not including the null character. If szValueBuf is not large enough, the function returns ERROR_SUCCESS and stores the actual number of characters of the requested information to the variable pointed to by pchValueBuf, not including the NULL terminating character. On input, this parameter can contain the size (in characters) of the buffer named in szValueBuf; the count returned does not include the terminating null character.</param>
			/// <returns>Return Values: 
			///ERROR_INVALID_HANDLE
			///The hInstall handle is not valid.
			/// ERROR_INVALID_PARAMETER
			/// 
			/// Invalid parameter.
			/// 
			/// ERROR_INVALID_DATA
			/// 
			/// No data available, the specified property is not set in this installation package.
			/// 
			/// ERROR_MORE_DATA
			/// 
			/// More data is available than fits in a buffer of this size, the value was truncated. The buffer has been filled with the requested amount of data.
			/// 
			/// ERROR_SUCCESS
			/// 
			/// Success. </returns>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiGetProperty(
				nint hInstall,
				string szName,
				[MarshalAs( UnmanagedType.LPTStr)]StringBuilder szValueBuf,
				ref int pchValueBuf);

			/// <summary>
			/// Specifies the value used to set the default user interface level and to set window handler of installer parent windows.
			/// </summary>
			/// <param name="userInterfaceLevel">Specifies the desired user interface level.</param>
			/// <param name="phWnd">Value of the handle to the top-level installer window is stored at the passed address if the method is successful.</param>
			/// <returns>Specifies the previous user interface. This is the value the most recent time the internal user interface was set. If the internal user interface has never been set, INSTALLUILEVEL_NOCHANGE will be returned.</returns>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern UserInterfaceLevels MsiSetInternalUI(UserInterfaceLevels userInterfaceLevel,ref nint phWnd);
			
			/// <param name="handler">Points to the external UI message handler function. If 0, all external UI handling and logging is disabled. If NULL, no function is set but the  installMessageMask enables logging to be performed.</param>
			/// <param name="filter"> Specifies the message types that the external UI handler is to receive.</param>
			/// <param name="context">Application-specific information to pass to the handler function.</param>
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern Win32.MsiInstallUiHandler MsiSetExternalUI(
				[MarshalAs(UnmanagedType.FunctionPtr)]Win32.MsiInstallUiHandler handler,
				Win32.MsiInstallLogMode filter, 
				nint context);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiGetProductInfo(string szProduct, string szProperty, StringBuilder lpValueBuf, ref int pcchValueBuf);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiReinstallProduct(string szProduct, RepairTypes dwReinstallMode);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiAdvertiseProduct(string szPackagePath, int szScriptfilePath, string szTransforms, int lgidLanguage);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiAdvertiseProduct( string szPackagePath, string szScriptfilePath, string szTransforms, int lgidLanguage);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiAdvertiseScript( string szScriptFile, uint dwFlags, nint phRegData, [MarshalAs( UnmanagedType.Bool)]bool fRemoveItems);
			
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiProcessAdvertiseScript( string szScriptFile, string szIconFolder, nint phRegData, [MarshalAs( UnmanagedType.Bool)]bool fShortcuts, [MarshalAs(UnmanagedType.Bool)] bool fRemoveItems);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiIsProductElevated(string szProductCode, [MarshalAs( UnmanagedType.Bool)] out bool pfElevated);
	
			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiSourceListClearAll(string szProduct, string szUserName, uint dwFlags);

			[DllImport("msi.dll", CharSet=CharSet.Unicode, SetLastError=true)]
			public static extern int MsiSourceListAddSource(
				[MarshalAs( UnmanagedType.LPTStr)] string szProduct, 
				[MarshalAs( UnmanagedType.LPTStr)] string szUserName, 
				int dwFlags,
				[MarshalAs( UnmanagedType.LPTStr)] string szSource);

			public const int USERNONE = 0;
			public const int USERCURRENT = 1;

			/// <summary>
			/// MsiInstallMessage
			/// </summary>
			public enum MsiInstallMessage : long
			{
				/// <summary>
				/// FatalExit
				/// </summary>
				FatalExit = 0x00000000L,
				/// <summary>
				/// Error
				/// </summary>
				Error = 0x01000000L,
				/// <summary>
				/// Warning
				/// </summary>
				Warning = 0x02000000L,
				/// <summary>
				/// User
				/// </summary>
				User = 0x03000000L,
				/// <summary>
				/// Info
				/// </summary>
				Info = 0x04000000L,
				/// <summary>
				/// FilesInUse
				/// </summary>
				FilesInUse = 0x05000000L,
				/// <summary>
				/// ResolveSource
				/// </summary>
				ResolveSource = 0x06000000L,
				/// <summary>
				/// OutOfDiskSpace
				/// </summary>
				OutOfDiskSpace = 0x07000000L,
				/// <summary>
				/// ActionStart
				/// </summary>
				ActionStart = 0x08000000L,
				/// <summary>
				/// ActionData
				/// </summary>
				ActionData = 0x09000000L,
				/// <summary>
				/// Progress
				/// </summary>
				Progress = 0x0A000000L,
				/// <summary>
				/// CommonData
				/// </summary>
				CommonData = 0x0B000000L,
				/// <summary>
				/// Initialize
				/// </summary>
				Initialize = 0x0C000000L,
				/// <summary>
				/// Terminate
				/// </summary>
				Terminate = 0x0D000000L,
				/// <summary>
				/// ShowDialog
				/// </summary>
				ShowDialog = 0x0E000000L
			}

			/// <summary>
			/// MsiInstallLogMode
			/// </summary>
			[Flags]
			internal enum MsiInstallLogMode : uint
			{
				None              = 0,  
				/// <summary>
				/// FatalExit
				/// </summary>
				FatalExit         = ( 1 << ((int) MsiInstallMessage.FatalExit >> 24) ),
				/// <summary>
				/// Error
				/// </summary>
				Error             = ( 1 << ((int) MsiInstallMessage.Error >> 24) ),
				/// <summary>
				/// Warning
				/// </summary>
				Warning           = ( 1 << ((int) MsiInstallMessage.Warning >> 24) ),
				/// <summary>
				/// User
				/// </summary>
				User              = ( 1 << ((int) MsiInstallMessage.User >> 24) ),
				/// <summary>
				/// Info
				/// </summary>
				Info              = ( 1 << ((int) MsiInstallMessage.Info >> 24) ),
				/// <summary>
				/// ResolveSource
				/// </summary>
				ResolveSource     = ( 1 << ((int) MsiInstallMessage.ResolveSource >> 24) ),
				/// <summary>
				/// OutOfDiskSpace
				/// </summary>
				OutOfDiskSpace    = ( 1 << ((int) MsiInstallMessage.OutOfDiskSpace >> 24) ),
				/// <summary>
				/// ActionStart
				/// </summary>
				ActionStart       = ( 1 << ((int) MsiInstallMessage.ActionStart >> 24) ),
				/// <summary>
				/// ActionData
				/// </summary>
				ActionData        = ( 1 << ((int) MsiInstallMessage.ActionData >> 24) ),
				/// <summary>
				/// CommonData
				/// </summary>
				CommonData        = ( 1 << ((int) MsiInstallMessage.CommonData >> 24) ),
				/// <summary>
				/// PropertyDump
				/// </summary>
				PropertyDump      = ( 1 << ((int) MsiInstallMessage.Progress >> 24) ),
				/// <summary>
				/// Verbose
				/// </summary>
				Verbose           = ( 1 << ((int) MsiInstallMessage.Initialize >> 24) ),
				/// <summary>
				/// ExtraDebug
				/// </summary>
				ExtraDebug        = ( 1 << ((int) MsiInstallMessage.Terminate >> 24) ),
				/// <summary>
				/// Progress
				/// </summary>
				Progress          = ( 1 << ((int) MsiInstallMessage.Progress >> 24) ),
				/// <summary>
				/// Initialize
				/// </summary>
				Initialize        = ( 1 << ((int) MsiInstallMessage.Initialize >> 24) ),
				/// <summary>
				/// Terminate
				/// </summary>
				Terminate         = ( 1 << ((int) MsiInstallMessage.Terminate >> 24) ),
				/// <summary>
				/// ShowDialog
				/// </summary>
				ShowDialog        = ( 1 << ((int) MsiInstallMessage.ShowDialog >> 24) ),
				/// <summary>
				/// ExternalUI
				/// </summary>
				ExternalUI        = FatalExit | Error | Warning | User | ActionStart | ActionData  | Progress | CommonData | ShowDialog,
			}

			/// <summary>
			/// A callback function used by the Windows Installer to intercept messages.
			/// </summary>
			public delegate int MsiInstallUiHandler(nint context,uint messageType,[MarshalAs(UnmanagedType.LPTStr)]string message);

			private Win32()
			{
			}
		}


		private enum OpenPackageFlags
		{
			IgnoreMachinState=1
		}
	}
}
