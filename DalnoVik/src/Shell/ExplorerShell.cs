using System;
using System.Text;
using Microsoft.Win32;
using System.Security.Principal;
using System.Runtime.InteropServices;
using DalnoVik.Diagnostics;



namespace DalnoVik.Shell
{
	/// <summary>
	/// Provides access to the locations of the shell's special folders.
	/// </summary>
	public class ExplorerShell
	{
		private class Win32Api
		{
			public const int MAX_PATH = 260;

			[DllImport("shell32.dll")]
			public static extern void SHGetFolderPath(
				IntPtr hwndOwner,
				ExplorerShell.SpecialFolder nFolder,
				IntPtr hToken,
				ExplorerShell.SHGFP_TYPE dwFlags, 
				System.Text.StringBuilder pszPath
				);

			
			[DllImport("shell32.dll", EntryPoint="#232", CharSet=CharSet.Unicode)]
			public static extern int SHSetFolderPath( 
				[MarshalAs(UnmanagedType.U4)] DalnoVik.Shell.ExplorerShell.SpecialFolder nFolder,
				IntPtr hToken,
				uint dwFlags,
				[MarshalAs(UnmanagedType.LPTStr)] 
				string pszPath
				);


		}

		public ExplorerShell()
		{
		}

		
		[Flags]
		public enum SpecialFolder
		{
			PersonalApplicationData = CSIDL_APPDATA,
			PersonalDocuments = CSIDL_PERSONAL,
			PersonalMusic = CSIDL_MYMUSIC,
			PersonalStartup = 0x001d,
			PersonalDesktop = CSIDL_DESKTOPDIRECTORY,
			PersonalAdminTools = 0x0030,

			PersonalRecycleBin = 0x000a,


			CSIDL_APPDATA = 0x001a,         // USERS\username\Application Data
			CSIDL_CDBURN_AREA = 0x003b,     // USERS\username\Local Settings\Application Data\Microsoft\CD Burning] (Win XP)
			CSIDL_COMMON_ADMINTOOLS = 0x002f,   // All Users\Start Menu\Programs\Administrative Tools
			CSIDL_COMMON_ALTSTARTUP = 0x001e,   // non localized startup
			CSIDL_COMMON_APPDATA = 0x0023,      // All Users\Application Data
			CSIDL_COMMON_DESKTOPDIRECTORY = 0x0019, // All Users\Desktop
			CSIDL_COMMON_DOCUMENTS = 0x002e,    // All Users\Documents
			CSIDL_COMMON_FAVORITES = 0x001f,	
			CSIDL_COMMON_MUSIC = 0x0035,        // All Users\My Music
			CSIDL_COMMON_PICTURES = 0x0036,     // All Users\My Pictures
			CSIDL_COMMON_PROGRAMS = 0x0017,     // All Users\Start Menu\Programs
			CSIDL_COMMON_STARTMENU = 0x0016,    // All Users\Start Menu
			CSIDL_COMMON_STARTUP = 0x0018,      // All Users\Startup
			CSIDL_COMMON_TEMPLATES = 0x002d,    // All Users\Templates
			CSIDL_COMMON_VIDEO = 0x0037,		// All Users\My Video
			CSIDL_CONTROLS = 0x0003,            // My Computer\Control Panel
			CSIDL_COOKIES = 0x0021,				//USERS\username\Cookies
			CSIDL_DESKTOP = 0x0000,             // <desktop>
			CSIDL_DESKTOPDIRECTORY = 0x0010,    // USERS\username\Desktop
			CSIDL_DRIVES = 0x0011,              // My Computer
			CSIDL_FAVORITES = 0x0006,           // USERS\username\Favorites
			CSIDL_FONTS = 0x0014,               // windows\fonts
			CSIDL_HISTORY = 0x0022,				//USERS\username\Local Settings\History
			CSIDL_INTERNET = 0x0001,            // Internet Explorer (icon on desktop)
			CSIDL_INTERNET_CACHE = 0x0020,		//USERS\username\Local Settings\Temporary Internet Files
			CSIDL_LOCAL_APPDATA = 0x001c,      // USERS\username\Local Settings\Applicaiton Data (non roaming)
			CSIDL_MYDOCUMENTS = 0x000c,         // logical "My Documents" desktop icon
			CSIDL_MYMUSIC = 0x000d,             // USERS\username\My Documents\My Music
			CSIDL_MYPICTURES = 0x0027,          // USERS\username\My Documents\My Pictures
			CSIDL_MYVIDEO = 0x000e,             // USERS\username\My Documents\My Videos
			CSIDL_NETHOOD = 0x0013,             // USERS\username\nethood
			CSIDL_NETWORK = 0x0012,             // Network Neighborhood (My Network Places)
			CSIDL_PERSONAL = 0x0005,            // USERS\username\My Documents
			CSIDL_PRINTERS = 0x0004,            // My Computer\Printers
			CSIDL_PRINTHOOD = 0x001b,           // USERS\username\PrintHood
			CSIDL_PROFILE = 0x0028,				// USERS\username (nonlocalized)
			CSIDL_PROFILES = 0x003e,            // USERS (nonlocalized)
			CSIDL_PROGRAM_FILES = 0x0026,       // c:\program files
			CSIDL_PROGRAM_FILES_COMMON = 0x002b,    // c:\program files\common
			CSIDL_PROGRAMS = 0x0002,            // USERS\username\Start Menu\Programs
			CSIDL_RECENT = 0x0008,              // USERS\username\Recent
			CSIDL_SENDTO = 0x0009,              // USERS\username\SendTo
			CSIDL_STARTMENU = 0x000b,           // USERS\username\Start Menu
			CSIDL_STARTUP = 0x0007,             // USERS\username\Start Menu\Programs\Startup
			CSIDL_SYSTEM = 0x0025,				// Windows System folder
			CSIDL_TEMPLATES = 0x0015,
			CSIDL_WINDOWS = 0x0024,				// Windows directory

			CSIDL_FLAG_PER_USER_INIT = 0x0800 ,// combine with CSIDL_ value to force folder initialization
			CSIDL_FLAG_NO_ALIAS = 0x1000,    // combine with CSIDL_ value to insure non-alias versions of the pidl
			CSIDL_FLAG_DONT_VERIFY = 0x4000, // combine with CSIDL_ value to return an unverified folder path
			CSIDL_FLAG_MASK = 0xFF00,       // mask for all possible flag values

			/// This value is not supported on  Windows 2000 or Millennium Edition.  
			/// Applications for these platforms must use the CreateDirectory function.  
			/// Software developers should be aware that when they combine CSIDL_FLAG_CREATE with an nFolder value not currently in use, 
			/// they must also supply the null value for the lpszValue parameter of SHSetFolderPath.
			CSIDL_FLAG_CREATE = 0x8000
		}

		public enum SHGFP_TYPE {
			SHGFP_TYPE_CURRENT	= 0,   // current value for user, verify it exists
			SHGFP_TYPE_DEFAULT	= 1,   // default value, may not exist

		}

		public static string GetFolderPath( SpecialFolder folder)
		{
			DalnoVik.Diagnostics.Tracer.LogEntrance( );
			DalnoVik.Diagnostics.Tracer.LogExit();
			return GetFolderPath(folder, true);
		}

		public static string GetFolderPath( SpecialFolder folder, bool getCurrentFolder)
		{
			DalnoVik.Diagnostics.Tracer.LogEntrance( );

			StringBuilder path = new StringBuilder(Win32Api.MAX_PATH);
			if (getCurrentFolder)
				Win32Api.SHGetFolderPath(	IntPtr.Zero,
													folder,
													IntPtr.Zero,
													// The SHGFP_TYPE_CURRENT value retrieves the user's current folder path.
													SHGFP_TYPE.SHGFP_TYPE_CURRENT,
													path);
			else
				Win32Api.SHGetFolderPath(	IntPtr.Zero,
					folder,
					IntPtr.Zero,
					// The SHGFP_TYPE_DEFAULT value retrieves the default folder path 
					// if it does not exist, it will not be created
					SHGFP_TYPE.SHGFP_TYPE_DEFAULT,
					path);

			Console.WriteLine("Current path is {0}", path.ToString());
			DalnoVik.Diagnostics.Tracer.LogExit();

			return path.ToString();
		}

		public static void SetFolderPath( SpecialFolder folder, string path, RegistryKey registryHkcu )
		{
			DalnoVik.Diagnostics.Tracer.LogEntrance( );

			int res;
			RegistryKey key;
			string valueName;

			Console.WriteLine("Folder is {0} and path is {1}", folder.ToString(), path);


			if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 0 ||
				Environment.OSVersion.Version.Major<5)
			{
				//This is in 2000
				if (Tracer.Enabled)
				{
					Tracer.Log("This is a Windows 2000 box edit the Registry directly");
				}

				key = registryHkcu.OpenSubKey(
					@"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders", 
					true);

				valueName = "";

				switch (folder)
				{
					case SpecialFolder.PersonalApplicationData:
						valueName = "AppData";
						break;
					case SpecialFolder.PersonalDocuments:
						valueName = "Personal";
						break;
					case SpecialFolder.PersonalDesktop:
						valueName = "Desktop";
						break;
					case SpecialFolder.PersonalMusic:
						valueName = "My Music";
						break;
					case SpecialFolder.CSIDL_STARTMENU:
						valueName = "Start Menu";
						break;
				}


				if (Tracer.Enabled)
				{
					Tracer.Log("Current value is '{0}'", key.GetValue(valueName));
				}


				if (valueName.Length > 0)
					key.SetValue(valueName, path);
				key.Flush();
				key.Close();
				key = null;

			}
			else
			{

				if (Tracer.Enabled)
				{
					Tracer.Log("This is a new OS than Windows 2000, use SHSetFolderPath");
				}

				using (WindowsIdentity identity = System.Security.Principal.WindowsIdentity.GetCurrent())
				{
					res = Win32Api.SHSetFolderPath( 
						folder,
						identity.Token,
						0,
						path
						);
				}

				if (Tracer.Enabled)
				{
					Tracer.Log("Return code from SHSetFolderPath is {0}.", res);
				}

				Console.WriteLine(res);
				Marshal.ThrowExceptionForHR(res);
			}

			DalnoVik.Diagnostics.Tracer.LogExit();

		}

	}
}
