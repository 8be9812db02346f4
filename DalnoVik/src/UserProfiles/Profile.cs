using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using DalnoVik.Diagnostics;

namespace DalnoVik.UserProfiles
{
	public class Profile
	{
        /// <summary>
        /// This class is used for all calls to the Win32 API
        /// </summary>
        private class Win32
        {
            /// <summary>
            /// API call to retrieves the type of profile for the current user.
            /// </summary>
            [DllImport("userenv.dll",
                CharSet = CharSet.Unicode,
                SetLastError = true,
                CallingConvention = CallingConvention.StdCall,
                EntryPoint = "GetProfileType")]
            public static extern int GetProfileType([MarshalAs(UnmanagedType.U4)]out ProfileTypes pdwFlags);

            /// <summary>
            /// API call to retrieves the path of the user profile
            /// </summary>
            /// <param name="hToken">User token retrieved from Windows Account</param>
            /// <param name="lpProfileDir">Pointer to string buffer</param>
            /// <param name="intlpcchSize">Pointer to int, length of string buffer / Path</param>
            [DllImport("userenv.dll",
                CharSet = CharSet.Unicode,
                SetLastError = true,
                CallingConvention = CallingConvention.StdCall,
                EntryPoint = "GetUserProfileDirectory")]
            public static extern int GetUserProfileDirectory(IntPtr hToken, StringBuilder lpProfileDir, ref int intlpcchSize);
            
            /// <summary>
            /// API call to force the loading of a specified user's profile 
            /// </summary>
            /// <param name="hToken">Access token of token</param>
            /// <param name="profileInfo">Pointer to a block</param>
            [DllImport("Userenv.dll",
                CharSet = CharSet.Unicode,
                SetLastError = true,
                CallingConvention = CallingConvention.StdCall,
                EntryPoint = "LoadUserProfile")]
            public static extern int LoadUserProfile(IntPtr hToken, ref ProfileInfo profileInfo);

            /// <summary>
            /// API call to unloads a user's profile that was loaded by using LoadUserProfile.
            /// </summary>
            /// <param name="hToken">Access token of token</param>
            /// <param name="hProfile">Handle to profile</param>
            [DllImport("Userenv.dll",
                CharSet = CharSet.Unicode,
                SetLastError = true,
                CallingConvention = CallingConvention.StdCall,
                EntryPoint = "UnloadUserProfile")]
            public static extern int UnloadUserProfile(IntPtr hToken, IntPtr hProfile);

            /// <summary>
            /// API call to retrieves the name of the domain-qualified logon name to the account that was being impersonated when the profile was loaded. 
            /// </summary>
            /// <param name="extendedNameFormat">Format of the name</param>
            /// <param name="lpNameBuffer">Pointer to a buffer to receive the user name</param>
            /// <param name="lpnSize">bytesize of string buffer, receives strlen of retrieved string</param>
            [DllImport("Secur32.dll",
                CharSet = CharSet.Unicode,
                SetLastError = true,
                CallingConvention = CallingConvention.StdCall,
                EntryPoint = "GetUserNameEx")]
            public static extern int GetUserNameEx(ExtendedNameFormat extendedNameFormat, StringBuilder lpNameBuffer, ref int lpnSize);

            /// <summary>
            /// API call to close used handle objects
            /// </summary>
            [DllImport("Kernel32.dll",
                CharSet = CharSet.Unicode,
                SetLastError = false,
                CallingConvention = CallingConvention.StdCall,
                EntryPoint = "CloseHandle")]
            public static extern bool CloseHandle(IntPtr hObject);

            /// <summary>
            /// Profile info structure used in API calls LoadUserProfile / UnloadUserProfile.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct ProfileInfo
            {

                public int dwSize;                                              //Size of ProfileInfo structure              
                public int dwFlags;                                             //Windows 95 : Set to one to prevent the registry from being uploaded. | Windows 2000/2003 / NT4 : Reserved

                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpUserName;                                       //Pointer to the user name.
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpProfilePath;                                    //Roaming Profile | Windows 95 : Location of the roaming user profile.  | Windows 2000/2003 / XP : Location of the roaming user registry or NULL | Windows XP Service pack 2 : Server share path for "full (non-tracking) profile"
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpDefaultPath;                                    //Roaming Profile | Windows 95 : Default roaming user profile path. | Windows 2000/2003 / XP : Must be null
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpServerName;                                     //Name of the domain controller whose netlogon share is to be used for obtaining the user's roaming security policy.
                [MarshalAs(UnmanagedType.LPTStr)]
                public string lpPolicyPath;                                     //Windows 95 : Not supported               | Windows 2000/2003 / XP : Roaming Security Policy or null if not used.
                public IntPtr hProfile;                                         //Profile handle
            }
            
			/// <summary>
			/// Allowed formats for extended names 
			/// </summary>
			public enum ExtendedNameFormat
			{
				NameUnknown = 0,
				NameFullyQualifiedDN = 1,
				NameSamCompatible = 2,
				NameDisplay = 3,
				NameUniqueId = 6,
				NameCanonical = 7,
				NameUserPrincipal = 8,
				NameCanonicalEx = 9,
				NameServicePrincipal = 10,
				NameDnsDomain = 12
			}
             
        }

        [Flags]
		/// <summary>
		/// Profile types
		/// </summary>
		public enum ProfileTypes : uint
		{
			/// <summary>
			/// User has no roaming user profile.
			/// </summary>
			Local = 0x00000000,
			/// <summary>
			/// User received a temporary profile either because user's roaming profile was locked or because pre-caching failed on Windows NT/2000 systems.
			/// </summary>
			Temporary = 0x00000001,
			/// <summary>
			/// User has a roaming profile.
			/// </summary>
			Roaming = 0x00000002,
			/// <summary>
			/// User has a mandatory profile used.
			/// </summary>
			Mandatory = 0x00000004
		}

        private WindowsIdentity userAccount = null;
        private IntPtr hProfile = IntPtr.Zero;
        private RegistryKey hkcuRegistryKey = null;

        /// <summary>
        /// Create a new instance of ProfileManager using the current account as default
        /// </summary>
        public Profile() : this(null) { }

        /// <summary>
        /// Create a new instance of Profile manager using 
        /// </summary>
        public Profile(WindowsIdentity userAccount)
        {
            Tracer.LogEntrance();
            if (userAccount == null)
            {
                if (Tracer.Enabled) Tracer.Log("Using the current account.");
                this.userAccount = null;
            }
            else
            {
                this.userAccount = userAccount;
                if (Tracer.Enabled) Tracer.Log("User name of account is '{0}'.", this.userAccount.Name);
            }
            Tracer.LogExit();
        }

        /// <summary>
        /// Unloads the profile if needed.
        /// </summary>
        ~Profile()
        {
            try
            {
                if (this.hProfile != IntPtr.Zero)
                {
                    if (this.hkcuRegistryKey != null) this.hkcuRegistryKey.Close();
                    this.Unload();
                }
            }
            catch { }
        }

        /// <summary>
        /// Loads a user Profile.
        /// </summary>
        public void Load()
        {
            Tracer.LogEntrance();
            int retVal = 0;
            Win32.ProfileInfo pProfileInfo = new Win32.ProfileInfo();
            pProfileInfo.dwSize = Marshal.SizeOf(pProfileInfo);
            pProfileInfo.lpUserName = this.GetShortUserName();
            
            //Check if the user has a roaming profile.
            if ((this.ProfileType & ProfileTypes.Roaming) == ProfileTypes.Roaming) pProfileInfo.lpProfilePath = this.GetUserRoamingProfilePath();

            retVal = 0;
            retVal = Win32.LoadUserProfile(this.GetUserToken(), ref pProfileInfo);
            
            if (Tracer.Enabled) Tracer.Log("Return code from LoadUserProfile is '{0}'", retVal);

            if (retVal == 0) throw new Win32Exception(Marshal.GetLastWin32Error());
            if (Tracer.Enabled) Tracer.Log("User Profile loaded.");
            this.hProfile = pProfileInfo.hProfile;
            if (Tracer.Enabled) Tracer.Log("Handle for the user is '{0}'", this.hProfile);
            Tracer.LogExit();
        }

        /// <summary>
        /// Unloads a user Profile.
        /// </summary>
        public void Unload()
        {
            Tracer.LogEntrance();
            if (this.hProfile != IntPtr.Zero)
            {
                int retVal = 0;
                    
                retVal = Win32.UnloadUserProfile(GetUserToken(), hProfile);
                
                if (retVal == 0)
                {
                    int err = Marshal.GetLastWin32Error();
                    if (Tracer.Enabled) Tracer.Log("An error occurred when unloading the user profile, error code is '{0}'.", err);
                    throw new Win32Exception(err);
                }
            }
            else
            {
                if (Tracer.Enabled) Tracer.Log("The Profile is not loaded so no unload action will take place.");
            }
            this.hProfile = IntPtr.Zero;
            this.hkcuRegistryKey = null;
            Tracer.LogExit();
        }

        /// <summary>
        /// Retrieves the current user handle associated with this instance
        /// </summary>
        public IntPtr HkeyCurrentUserHandle
        {
            get
            {
                if (hProfile != IntPtr.Zero) return this.hProfile;
                throw new Win32Exception(6, "The user profile must be loaded before the user Registry key can be accessed.");
            }
        }

        /// <summary>
        /// Returns the HKEY_CURRENT_USER registry key
        /// </summary>
        public RegistryKey HkeyCurrentUserKey
        {
            get
            {
                if (hProfile != IntPtr.Zero)
                {
                    if (this.hkcuRegistryKey == null) this.hkcuRegistryKey = GetRegistryKeyFromHandle(this.hProfile);
                    return this.hkcuRegistryKey;
                }
                throw new Win32Exception(6, "The user profile must be loaded before the user Registry key can be accessed.");
            }
        }

        /// <summary>
        /// Gets the path to the users profile
        /// </summary>
        public string PathToProfile
        {
            get
            {
                Tracer.LogEntrance();
                int bufferSize = 260;
                StringBuilder profilePath = new StringBuilder(bufferSize);
                int retVal = Win32.GetUserProfileDirectory(GetUserToken(), profilePath, ref bufferSize);
                if (retVal != 0)
                {
                    if (Tracer.Enabled) Tracer.Log("User profile path retrieved, path is '{0}'.", profilePath.ToString());
                }
                else
                {
                    int err = Marshal.GetLastWin32Error();
                    if (Tracer.Enabled) Tracer.Log("Could not retrieve the user profile path, error code is '{0}'.", err);
                    throw new Win32Exception(err);
                }
                Tracer.LogExit();
                return profilePath.ToString();
            }
        }

        /// <summary>
        /// Returns the number of time this profile is loaded
        /// </summary>
        public int NumberOfProfileReferences
        {
            get
            {
                int refCount = 0;
                Tracer.LogEntrance();
                string ProfListLocation = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + GetUserIdentity().User.Value;
                RegistryKey key = Registry.LocalMachine.OpenSubKey(ProfListLocation);

                if (key != null)
                {
                    if (Tracer.Enabled) Tracer.Log("The Registry key '{0}' has been loaded.", ProfListLocation);
                    refCount = (int)key.GetValue("RefCount", 0);
                    key.Close();
                }
                else
                {
                    if (Tracer.Enabled) Tracer.Log("The user has never logged in to this computer, count is therefore zero.");
                    refCount = 0;
                }
                Tracer.LogExit();
                return refCount;
            }
        }

        /// <summary>
        /// Returns the profile type for the user
        /// </summary>
        public ProfileTypes ProfileType
        {
            get
            {
                Tracer.LogEntrance();
                ProfileTypes profileType;
                WindowsImpersonationContext impersonation =  null;
                try
                {
                    if (this.userAccount != null)
                    {
                        if (Tracer.Enabled) Tracer.Log("Impersonating the user to retreive the profile type.");
                        impersonation = userAccount.Impersonate();
                    }

                    int retVal = Win32.GetProfileType(out profileType);
            
                    if (retVal == 0)
                    {
                        int err = Marshal.GetLastWin32Error();
                        if (Tracer.Enabled) Tracer.Log("An error occurred when retrieving the profile type, error code is '{0}'", err);
                        throw new Win32Exception(err);
                    }

                    if (Tracer.Enabled) Tracer.Log("The type of profile is '{0}'", profileType.ToString());

                }
                finally
                {
                    if (null != impersonation)
                    {
                        impersonation.Undo();
                        if (Tracer.Enabled) Tracer.Log("Impersonification revoked.");
                    }
                }
                Tracer.LogExit();
                return profileType;
            }
        }

        /// <summary>
        /// Returns the current token for the user to profile
        /// </summary>
        private IntPtr GetUserToken()
        {
            Tracer.LogEntrance();
            IntPtr token;
            if (this.userAccount == null)
            {
                token = System.Security.Principal.WindowsIdentity.GetCurrent().Token;
            }
            else
            {
                token = this.userAccount.Token;
            }
            if (Tracer.Enabled) Tracer.Log("User token is '{0}'.", token.ToString());
            Tracer.LogExit();
            return token;
        }

        /// <summary>
        /// Returns the identity of either the current logged on user or the user provided to the ProfileManager
        /// </summary>
        private WindowsIdentity GetUserIdentity()
        {
            Tracer.LogEntrance();
            WindowsIdentity ident;
            if (userAccount == null) 
            {
                ident = WindowsIdentity.GetCurrent();
            }
            else 
            {
                ident = userAccount;
            }
            Tracer.LogExit();
            return ident;
        }

        /// <summary>
        /// Gets the roaming profile path for a user, impersonating the user while querying the directory
        /// </summary>
        private string GetUserRoamingProfilePath()
        {
            Tracer.LogEntrance();
            int buffSize = 512;
            StringBuilder lpBuffer = new StringBuilder(buffSize);
            int retVal = 0;
            WindowsImpersonationContext impersonation = null;

            if (this.userAccount != null) impersonation = userAccount.Impersonate();

            try
            {
                retVal = Win32.GetUserNameEx(Win32.ExtendedNameFormat.NameFullyQualifiedDN, lpBuffer, ref buffSize);
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.Undo();
                    impersonation = null;
                }

            }
            if (retVal == 0)
            {
                int err = Marshal.GetLastWin32Error();
                if (Tracer.Enabled) Tracer.Log("An error occurred when retrieving the LDAP path to the user object in AD, error code is {0}.", err);
                throw new Win32Exception(err);
            }

            string ldapRoamingProfilePath = lpBuffer.ToString();

            if (Tracer.Enabled) Tracer.Log("Path to user object is '{0}'.", ldapRoamingProfilePath);
 
            if (!ldapRoamingProfilePath.ToUpper().StartsWith("LDAP://"))
            {
                if (Tracer.Enabled) Tracer.Log("Adding LDAP:// to path");
                ldapRoamingProfilePath = @"LDAP://" + ldapRoamingProfilePath;
            }
            string profilePath = null;
            if (this.userAccount != null) impersonation = userAccount.Impersonate();
            try
            {
                using (DirectoryEntry de = new DirectoryEntry(ldapRoamingProfilePath))
                {
                    profilePath = de.Properties["profilePath"][0].ToString();
                }
            }
            finally
            {
                if (impersonation != null)
                {
                    impersonation.Undo();
                    impersonation = null;
                }
            }
            Tracer.LogExit();
            return profilePath;
        }


        /// <summary>
        /// Returns the short user name (without the domain prefix)
        /// </summary>
        private string GetShortUserName()
        {
            Tracer.LogEntrance();
            string userName = this.GetUserIdentity().Name;
            if (Tracer.Enabled) Tracer.Log("User name with prefix is '{0}'.", userName);
            userName = userName.Substring(userName.IndexOf('\\') + 1);
            if (Tracer.Enabled) Tracer.Log("User name without prefix is '{0}'.", userName);
            Tracer.LogExit();
            return userName;
        }

        /// <summary>
        /// Converts an registry handle to a RegistryKey
        /// </summary>
        private RegistryKey GetRegistryKeyFromHandle(IntPtr hKey)
        {
            Tracer.LogEntrance();
            Type safeRegHandletype = Type.GetType("Microsoft.Win32.SafeHandles.SafeRegistryHandle");
            Type[] paramTypes = new Type[] { typeof(IntPtr), typeof(bool) };
            ConstructorInfo safeRegHandleInfo = safeRegHandletype.GetConstructor(BindingFlags.CreateInstance | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, paramTypes, null);
            object[] arguments = new object[2] { hKey, false };
            SafeHandle safeRegHandle = (SafeHandle)safeRegHandleInfo.Invoke(arguments);

            Type[] parameterTypes = new Type[2] { safeRegHandletype, typeof(bool) };
            Type regkeyType = typeof(RegistryKey);
            ConstructorInfo con = regkeyType.GetConstructor(BindingFlags.CreateInstance | BindingFlags.NonPublic | BindingFlags.Instance, Type.DefaultBinder, parameterTypes, null);
            object[] regKeyArguments = new object[2] { safeRegHandle, true };
            RegistryKey rk = (RegistryKey)con.Invoke(regKeyArguments);
            Tracer.LogExit();
            return rk;
        }
    }
}
