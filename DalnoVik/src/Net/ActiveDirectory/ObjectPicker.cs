/*
 * Shows the Windows directory object picker as a modal dialog and turns what the administrator
 * selects into AdObject entries. Each public Pick method creates a new picker COM object and fills
 * a one-scope DSOP_INIT_INFO through an Initialize helper; the helpers differ only in their filter
 * flags. It then calls InvokeDialog and passes the returned data object to ProcessSelections.
 * ProcessSelections asks that object for the selection list in global memory, walks the native
 * array while the block is locked, and replaces the display name of computers and users with
 * values read from the directory. Nothing is shared between calls, and the private structs and
 * constants mirror native layouts the picker reads and writes.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// Provides utility methods that show a dialog box to allow users to ppick users and groups.
	/// </summary>
	public partial class ObjectPicker
	{
		#region Clipboard format constants
		/// <summary>
		/// Holds the registered clipboard format name under which the picker's data object
		/// publishes its selection list; ProcessSelections turns this name into a numeric format id
		/// before calling GetData.
		/// </summary>
		private class CLIPBOARD_FORMAT 
		{
			//Strings to specify the format for user, group, and computer selections in CFSTR_DSOP_DS_SELECTION_LIST constructed clipboard formats.
			public const string CFSTR_DSOP_DS_SELECTION_LIST = "CFSTR_DSOP_DS_SELECTION_LIST"; 
		}
		#endregion
		#region HRESULT constants
		/// <summary>
		/// Only S_OK is read here, to fill the scope record's hr field before the record is copied
		/// to unmanaged memory.
		/// </summary>
		private class HRESULT 
		{
			public const int S_OK    = 0x00000000;
			public const int S_FALSE = 0x00000001;
			public const int E_NOTIMPL = unchecked((Int32)0x80004001);
		}
		#endregion
		#region DSOP_DOWNLEVEL_FLAGS
		/*<remarks>
			In IDsObjectPicker (native) we would normaly use the enumeration, however to allow for sums of the enumeration to be used in eg. SOPScopeInitInfo initialization we want to allow usage of undefined values -> use consts.
			 
			Example: DSOP_DOWNLEVEL_FILTER_USERS Or DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS Or DSOP_DOWNLEVEL_FILTER_COMPUTERS
		</remarks>*/
		private class DSOP_DOWNLEVEL_FLAGS 
		{
			/// <summary>
			/// Every downlevel value has the same high bit plus one distinct low bit, so OR-ing
			/// values keeps the high bit: USERS | ALL_WELLKNOWN_SIDS gives 0x80020001, the value
			/// InitializeForUsers stores in flDownlevel.
			/// </summary>
			public const uint DSOP_DOWNLEVEL_FILTER_USERS               = 0x80000001;
			public const uint DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS        = 0x80000002;
			public const uint DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS       = 0x80000004;
			public const uint DSOP_DOWNLEVEL_FILTER_COMPUTERS           = 0x80000008;
			public const uint DSOP_DOWNLEVEL_FILTER_WORLD               = 0x80000010;
			public const uint DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER  = 0x80000020;
			public const uint DSOP_DOWNLEVEL_FILTER_ANONYMOUS           = 0x80000040;
			public const uint DSOP_DOWNLEVEL_FILTER_BATCH               = 0x80000080;
			public const uint DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER       = 0x80000100;
			public const uint DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP       = 0x80000200;
			public const uint DSOP_DOWNLEVEL_FILTER_DIALUP              = 0x80000400;
			public const uint DSOP_DOWNLEVEL_FILTER_INTERACTIVE         = 0x80000800;
			public const uint DSOP_DOWNLEVEL_FILTER_NETWORK             = 0x80001000;
			public const uint DSOP_DOWNLEVEL_FILTER_SERVICE             = 0x80002000;
			public const uint DSOP_DOWNLEVEL_FILTER_SYSTEM              = 0x80004000;
			public const uint DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS = 0x80008000;
			public const uint DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER     = 0x80010000;
			public const uint DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS  = 0x80020000;
			public const uint DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE       = 0x80040000;
			public const uint DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE     = 0x80080000;
			public const uint DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON        = 0x80100000;
		}
		#endregion
		#region DSOP_FILTER_FLAGS_FLAGS
		/// <summary>
		/// Uplevel filter bits that the Initialize methods OR into FilterFlags.Uplevel.flBothModes,
		/// so the chosen object types apply whichever mode the domain runs in.
		/// </summary>
		private class DSOP_FILTER_FLAGS_FLAGS
		{
			public const uint DSOP_FILTER_INCLUDE_ADVANCED_VIEW                = 0x00000001;
			public const uint DSOP_FILTER_USERS                                = 0x00000002;
			public const uint DSOP_FILTER_BUILTIN_GROUPS                       = 0x00000004;
			public const uint DSOP_FILTER_WELL_KNOWN_PRINCIPALS                = 0x00000008;
			public const uint DSOP_FILTER_UNIVERSAL_GROUPS_DL                  = 0x00000010;
			public const uint DSOP_FILTER_UNIVERSAL_GROUPS_SE                  = 0x00000020;
			public const uint DSOP_FILTER_GLOBAL_GROUPS_DL                     = 0x00000040;
			public const uint DSOP_FILTER_GLOBAL_GROUPS_SE                     = 0x00000080;
			public const uint DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL               = 0x00000100;
			public const uint DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE               = 0x00000200;
			public const uint DSOP_FILTER_CONTACTS                             = 0x00000400;
			public const uint DSOP_FILTER_COMPUTERS                            = 0x00000800;
		}
		#endregion
		#region DSOP_INIT_INFO_FLAGS
		private class DSOP_INIT_INFO_FLAGS 
		{
			/// <summary>
			/// MULTISELECT lets the dialog return several items, which is why ProcessSelections
			/// reads a count and loops over an array.
			/// </summary>
			public const uint DSOP_FLAG_MULTISELECT                                  = 0x00000001;
			public const uint DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK                = 0x00000002;
		}
		#endregion
		#region DSOP_SCOPE_INIT_INFO_FLAGS
		private class DSOP_SCOPE_INIT_INFO_FLAGS
		{
			public const uint DSOP_SCOPE_FLAG_STARTING_SCOPE                   = 0x00000001;
			public const uint DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT              = 0x00000002;
			public const uint DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP               = 0x00000004;
			public const uint DSOP_SCOPE_FLAG_WANT_PROVIDER_GC                 = 0x00000008;
			public const uint DSOP_SCOPE_FLAG_WANT_SID_PATH                    = 0x00000010;
			public const uint DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH      = 0x00000020;
			public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS             = 0x00000040;
			public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS            = 0x00000080;
			public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS         = 0x00000100;
			public const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS          = 0x00000200;
		}
		#endregion
		#region DSOP_FILTER_FLAGS (structure)
		/// <summary>
		/// Embedded by value inside DSOP_SCOPE_INIT_INFO, so its field order and sizes feed
		/// straight into that record's marshaled layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DSOP_FILTER_FLAGS
		{
			public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
			public uint flDownlevel;
		}
		#endregion
		#region DSOP_INIT_INFO (structure)
		/// <summary>
		/// Passed by ref to Initialize. cbSize must hold the marshaled size of this struct.
		/// aDsScopeInfos points to unmanaged memory holding cDsScopeInfos scope records.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DSOP_INIT_INFO
		{
			public uint cbSize;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzTargetComputer;
			public uint cDsScopeInfos;
			public IntPtr aDsScopeInfos;
			public uint flOptions;
			public uint cAttributesToFetch;
			public IntPtr apwzAttributeNames;
		}
		#endregion
		#region DSOP_SCOPE_INIT_INFO (structure)
		/*<remarks>
			Comments from platform sdk for DSOP_SCOPE_INIT_INFO
			DSOP_SCOPE_FLAG_STARTING_SCOPE
			Indicates that the object picker dialog box should initially display this scope.
			DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT 
			Indicates that the object picker dialog box should use the Windows NT provider to communicate with a downlevel account scope
			DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP 
			Indicates that the object picker dialog box should use the LDAP provider to communicate with an uplevel account scope or the global catalog.
			DSOP_SCOPE_FLAG_WANT_PROVIDER_GC
			Indicates that the object picker dialog box should use the GC provider to communicate with a global catalog.
			DSOP_SCOPE_FLAG_WANT_SID_PATH  
			Indicates that the ADsPath returned for objects found in this scope should be of the form "LDAP://<SID=xx-...>".
			DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH
			Windows NT 4.0, Windows 2000: For objects found in this account scope, the ADsPath should be WinNT://BUILTIN/cn. If this flag is not set, the ADsPath would be WinNT://MACHINE/cn.
			DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS 
			On a Microsoft® Platform SDK on Windows Server™ 2003: If using a downlevel filter, indicates that the dialog's Object Types button should default to displaying User objects for objects found in this account scope.
			DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS
			On a Microsoft® Platform SDK on Windows Server™ 2003: If using a downlevel filter, indicates that the dialog's Object Types button should default to displaying group objects for objects found in this account scope.
			DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS
			On a Microsoft® Platform SDK on Windows Server™ 2003: If using a downlevel filter, indicates that the dialog's Object Types button should default to displaying computer objects for objects found in this account scope.
			DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS
			On a Microsoft® Platform SDK on Windows Server™ 2003: If using a downlevel filter, indicates that the dialog's Object Types button should default to displaying contact objects for objects found in this account scope.
			
			Description of members:
			pwzADsPath
			Address of a null terminated Unicode string that specifies the path to use to initialize this account scope. For uplevel account scopes this is an LDAP path. For downlevel account scopes this is a WinNT path. The path must specify a NetBIOS domain name or a DNS domain name to differentiate it from the path specified in pwzDcName.
			pwzDCName
			Address of a null terminated Unicode string that specifies the name of the domain controller to use when instantiating an ADSI provider for the path specfied in pwzADsPath. This parameter may be NULL.
		
		</remarks>*/
		[Serializable] 
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DSOP_SCOPE_INIT_INFO
		{
			public uint cbSize;
			public uint flType;
			public uint flScope;
			[MarshalAs(UnmanagedType.Struct)] public DSOP_FILTER_FLAGS FilterFlags;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzDcName;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzADsPath;
			/// <summary>
			/// Declared uint but assigned the int constant S_OK, which converts implicitly because
			/// its value is 0.
			/// </summary>
			public uint hr;
		}
		#endregion
		#region DSOP_SCOPE_TYPE_FLAGS
		private class DSOP_SCOPE_TYPE_FLAGS
		{
			/// <summary>
			/// Only ENTERPRISE_DOMAIN is used by the Initialize methods, each of which configures
			/// exactly one scope of that type.
			/// </summary>
			public const uint DSOP_SCOPE_TYPE_TARGET_COMPUTER              = 0x00000001;
			public const uint DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN        = 0x00000002;
			public const uint DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN      = 0x00000004;
			public const uint DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN            = 0x00000008;
			public const uint DSOP_SCOPE_TYPE_GLOBAL_CATALOG               = 0x00000010;
			public const uint DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN      = 0x00000020;
			public const uint DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN    = 0x00000040;
			public const uint DSOP_SCOPE_TYPE_WORKGROUP                    = 0x00000080;
			public const uint DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE   = 0x00000100;
			public const uint DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200;
		}
		#endregion
		#region DSOP_UPLEVEL_FILTER_FLAGS (structure)
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DSOP_UPLEVEL_FILTER_FLAGS
		{
			/// <summary>
			/// flBothModes is the only member the Initialize methods set; the other two stay zero
			/// from the array's default initialization.
			/// </summary>
			public uint flBothModes;
			public uint flMixedModeOnly;
			public uint flNativeModeOnly;
		}
		#endregion
		#region DS_SELECTION_LIST (structure)
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DS_SELECTION_LIST
		{
			public uint cItems;
			public uint cFetchedAttributes;
			public DS_SELECTION[] aDsSelection;
		}
		#endregion
		#region DS_SELECTION (structure)
		/// <summary>
		/// One record of the native selection array. ProcessSelections copies each record out with
		/// PtrToStructure and steps by Marshal.SizeOf of this type, so field order and sizes set
		/// the stride. In a 64-bit process that is 48 bytes: four string pointers, one IntPtr, a
		/// uint and four bytes of padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DS_SELECTION
		{
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzName;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzADsPath;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzClass;
			[MarshalAs(UnmanagedType.LPWStr)] public string pwzUPN;
			public IntPtr pvarFetchedAttributes;
			public uint flScopeType;   
		}
		#endregion
		#region IDataObject (Interface)
		/// <summary>
		/// Methods are declared in vtable order; because the interface is ComImport, reordering
		/// them would call the wrong native slots. Only GetData is called here, and its HRESULT is
		/// returned rather than thrown.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0000010e-0000-0000-C000-000000000046")]
		private interface IDataObject
		{
			[PreserveSig] int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM b);
			void GetDataHere(ref  FORMATETC pFormatEtc, ref STGMEDIUM b);
			[PreserveSig] int QueryGetData(IntPtr a);
			[PreserveSig] int GetCanonicalFormatEtc(IntPtr a, IntPtr b);
			[PreserveSig] int SetData(IntPtr a, IntPtr b, int c);
			[PreserveSig] int EnumFormatEtc(uint a, IntPtr b);
			[PreserveSig] int DAdvise(IntPtr a, uint b, IntPtr c, ref uint d);
			[PreserveSig] int DUnadvise(uint a);
			[PreserveSig] int EnumDAdvise(IntPtr a);
		}
		#endregion
		#region IDsObjectPicker (Interface)
		/// <summary>
		/// InvokeDialog has no PreserveSig, so a failing HRESULT becomes an exception. A success
		/// code with no data object leaves lpDataObject null, which ProcessSelections answers with
		/// null.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")]
		private interface IdsObjectPicker
		{
			void Initialize([In] ref DSOP_INIT_INFO pInitInfo);
			void InvokeDialog([In] IntPtr HWND,[Out] out IDataObject lpDataObject);
		}
		#endregion
		#region FORMATETC (structure)
		/// <summary>
		/// Describes the data wanted from GetData. ProcessSelections fills it for the
		/// selection-list format, the content aspect, all indexes and an HGLOBAL medium.
		/// </summary>
		private struct FORMATETC
		{
			public Int32 cfFormat;
			public IntPtr ptd;
			public uint dwAspect;
			public int lindex;
			public uint tymed;
		}
		#endregion
		#region STGMEDIUM (structure)
		/// <summary>
		/// Receives the storage medium from GetData; hGlobal is the handle ProcessSelections locks
		/// to read the selection list.
		/// </summary>
		private struct STGMEDIUM
		{
			public uint tymed;
			public IntPtr hGlobal;
			public object pUnkForRelease;
		}
		#endregion

		#region Flags enums
		/// <summary>
		/// Values mirror the COM storage-medium bits; only TYMED_HGLOBAL is used, in both the
		/// request and the medium.
		/// </summary>
		private enum TYMED: int
		{
			TYMED_HGLOBAL = 1,
			TYMED_FILE    = 2,
			TYMED_ISTREAM = 4,
			TYMED_ISTORAGE    = 8,
			TYMED_GDI     = 16,
			TYMED_MFPICT  = 32,
			TYMED_ENHMF   = 64,
			TYMED_NULL    = 0
		}
		/// <summary>
		/// Only DVASPECT_CONTENT is used, to ask for the data itself rather than an icon or
		/// thumbnail rendering.
		/// </summary>
		private enum DVASPECT: int
		{
			DVASPECT_CONTENT      = 1,
			DVASPECT_THUMBNAIL    = 2,
			DVASPECT_ICON         = 4,
			DVASPECT_DOCPRINT     = 8
		}
		#endregion

		/// <summary>
		/// GlobalLock turns the HGLOBAL filled by GetData into a readable address; each lock is
		/// paired with the GlobalUnlock in ProcessSelections' finally block.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint="GlobalLock")] private static extern IntPtr GlobalLock(IntPtr hMem);
		[DllImport("Kernel32.dll", EntryPoint="GlobalUnlock")] private static extern bool GlobalUnlock(IntPtr hMem);
		[DllImport("ole32.dll", EntryPoint="ReleaseStgMedium")] private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

		private ObjectPicker() {} // sealed from instantiation
		/// <summary>
		/// Opens the Caltafen Picker dialog and returns an array of <see cref="AdObject" /> objects representing the selected objects in the Caltafen Picker dialog.
		/// </summary>
		/// <remarks>
		/// The Caltafen Picker dialog allows selecting user and/or computer and/or groups (depending on called method).
		/// </remarks>
		/// <param name="parentWindowHandle">Handle to the window that owns the dialog.</param>
		/// <returns>An array of <see cref="AdObject" /> objects representing the selected objects in the Caltafen Picker dialog box.</returns>
		#region PickGroups
		public static AdObject[] PickGroups(IntPtr parentWindowHandle) 
		{
			// Stays null when the dialog returns no data object, which ProcessSelections turns
			// into a null result.
			IDataObject dataObj = null;
			// Each call builds and initializes a new picker, so no state carries over between
			// calls. InvokeDialog then blocks until the dialog closes, with parentWindowHandle as
			// its owner.
			IdsObjectPicker dsObjectPicker = ObjectPicker.InitializeForGroups();
			dsObjectPicker.InvokeDialog(parentWindowHandle, out dataObj); 
			return ProcessSelections(dataObj);
		}
		#endregion

		#region PickUsers
		/// <summary>
		/// Same sequence as PickGroups, with the picker filtered to users and well-known
		/// principals; returns null on cancel or when nothing is selected.
		/// </summary>
		public static AdObject[] PickUsers(IntPtr parentWindowHandle) 
		{
			IDataObject dataObj = null;
			IdsObjectPicker dsObjectPicker = ObjectPicker.InitializeForUsers();
			dsObjectPicker.InvokeDialog(parentWindowHandle, out dataObj); 
			return ProcessSelections(dataObj);
		}
		#endregion

		#region PickComputers
		/// <summary>
		/// Same sequence as PickGroups, with the picker filtered to computers; ProcessSelections
		/// later replaces each computer's display name with its host name where one is stored.
		/// </summary>
		public static AdObject[] PickComputers(IntPtr parentWindowHandle) 
		{
			IDataObject dataObj = null;
			IdsObjectPicker dsObjectPicker = ObjectPicker.InitializeForComputers();
			dsObjectPicker.InvokeDialog(parentWindowHandle, out dataObj); 
			return ProcessSelections(dataObj);
		}
		#endregion

		#region InitializeForComputers
		/// <summary>
		/// Initializes the XD_DSObjectPicker CoClass to prepare for calling IdsObjectPicker.InvokeDialog
		/// </summary>
		/// <returns>A valid Caltafen Picker object that can subsequently be used to invoke the dropdown.</returns>
		private static IdsObjectPicker InitializeForComputers()
		{
			// Creates the picker COM object; the cast makes the runtime query it for the
			// IdsObjectPicker interface and fails if that is not supported.
			IdsObjectPicker dsObjectPicker = (IdsObjectPicker)new DsObjectPicker();

			// Only one scope is configured, so a one-element array is built and just element 0 is
			// copied to unmanaged memory below.
			DSOP_SCOPE_INIT_INFO[] aDsScopeInit = new DSOP_SCOPE_INIT_INFO[1];
			aDsScopeInit[0].cbSize  = (uint) Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
			aDsScopeInit[0].flType  =  DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN;
			aDsScopeInit[0].flScope =  DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS;
			// Computers are the only object type offered, both for uplevel scopes here and,
			// through flDownlevel, for downlevel ones.
			aDsScopeInit[0].FilterFlags.Uplevel.flBothModes = DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_COMPUTERS;
			aDsScopeInit[0].FilterFlags.flDownlevel = DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_COMPUTERS;
			aDsScopeInit[0].pwzADsPath = null;		// Use null for joined domain
			aDsScopeInit[0].pwzDcName  = null;
			aDsScopeInit[0].hr      = HRESULT.S_OK; // Not used.
							
			// Initialize reads scope records through a raw pointer, so the struct is copied into
			// unmanaged memory sized by Marshal.SizeOf, with its string fields marshaled as
			// LPWStr.
			IntPtr pScopeInitInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)));
			Marshal.StructureToPtr(aDsScopeInit[0], pScopeInitInfo, false);
			DSOP_INIT_INFO dsInit = new DSOP_INIT_INFO();
			// cbSize is the marshaled size of DSOP_INIT_INFO, which differs between 32-bit and
			// 64-bit processes because of its pointer fields.
			dsInit.cbSize = (uint) Marshal.SizeOf(dsInit);
			dsInit.pwzTargetComputer = null;	// Meaning local machine
			dsInit.cDsScopeInfos = 1; // number of initialization structs
			dsInit.aDsScopeInfos = pScopeInitInfo; // pointer to initialization structs array
			dsInit.flOptions = DSOP_INIT_INFO_FLAGS.DSOP_FLAG_MULTISELECT
				| DSOP_INIT_INFO_FLAGS.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK;		// ignore dc server check error (local service not running etc.)
			dsInit.cAttributesToFetch = 0;
			dsInit.apwzAttributeNames = IntPtr.Zero;

			// Initialize must run before InvokeDialog; the returned interface is ready to show the
			// dialog with the settings above.
			dsObjectPicker.Initialize(ref dsInit);
			Marshal.DestroyStructure(pScopeInitInfo, typeof(DSOP_SCOPE_INIT_INFO));
			Marshal.FreeHGlobal(pScopeInitInfo);
			return dsObjectPicker;

		}
		#endregion

		#region InitializeForUsers
		/// <summary>
		/// Initializes the XD_DSObjectPicker CoClass to prepare for calling IdsObjectPicker.InvokeDialog
		/// </summary>
		/// <returns>A valid Caltafen Picker object that can subsequently be used to invoke the dropdown.</returns>
		private static IdsObjectPicker InitializeForUsers()
		{
			// Same construction as InitializeForComputers; only the uplevel and downlevel filters
			// differ.
			IdsObjectPicker dsObjectPicker = (IdsObjectPicker)new DsObjectPicker();

			DSOP_SCOPE_INIT_INFO[] aDsScopeInit = new DSOP_SCOPE_INIT_INFO[1];
			aDsScopeInit[0].cbSize  = (uint) Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
			aDsScopeInit[0].flType  =  DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN;
			aDsScopeInit[0].flScope =  DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS;
			// Offers users plus well-known principals for uplevel scopes, and the downlevel filter
			// offers users plus all well-known SIDs.
			aDsScopeInit[0].FilterFlags.Uplevel.flBothModes = DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_USERS
				| DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_WELL_KNOWN_PRINCIPALS;
			aDsScopeInit[0].FilterFlags.flDownlevel = DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_USERS
				| DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS;
			aDsScopeInit[0].pwzADsPath = null;		// Use null for joined domain
			aDsScopeInit[0].pwzDcName  = null;
			aDsScopeInit[0].hr      = HRESULT.S_OK; // Not used.
							
			// The record is copied to unmanaged memory because DSOP_INIT_INFO carries only its
			// address in aDsScopeInfos, with a count of 1.
			IntPtr pScopeInitInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)));
			Marshal.StructureToPtr(aDsScopeInit[0], pScopeInitInfo, false);
			DSOP_INIT_INFO dsInit = new DSOP_INIT_INFO();
			dsInit.cbSize = (uint) Marshal.SizeOf(dsInit);
			dsInit.pwzTargetComputer = null;	// Meaning local machine
			dsInit.cDsScopeInfos = 1; // number of initialization structs
			dsInit.aDsScopeInfos = pScopeInitInfo; // pointer to initialization structs array
			dsInit.flOptions = DSOP_INIT_INFO_FLAGS.DSOP_FLAG_MULTISELECT
				| DSOP_INIT_INFO_FLAGS.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK;		// ignore dc server check error (local service not running etc.)
			dsInit.cAttributesToFetch = 0;
			dsInit.apwzAttributeNames = IntPtr.Zero;

			// Initialize reads dsInit and the scope record it points to; after it returns, the
			// picker is ready for InvokeDialog.
			dsObjectPicker.Initialize(ref dsInit);
			Marshal.DestroyStructure(pScopeInitInfo, typeof(DSOP_SCOPE_INIT_INFO));
			Marshal.FreeHGlobal(pScopeInitInfo);
			return dsObjectPicker;

		}
		#endregion

		#region InitializeForGroups
		/// <summary>
		/// Initializes the XD_DSObjectPicker CoClass to prepare for calling IdsObjectPicker.InvokeDialog
		/// </summary>
		/// <returns>A valid Caltafen Picker object that can subsequently be used to invoke the dropdown.</returns>
		private static IdsObjectPicker InitializeForGroups()
		{
			// Same construction as the other Initialize methods; only the filters below differ.
			IdsObjectPicker dsObjectPicker = (IdsObjectPicker)new DsObjectPicker();

			DSOP_SCOPE_INIT_INFO[] aDsScopeInit = new DSOP_SCOPE_INIT_INFO[1];
			aDsScopeInit[0].cbSize  = (uint) Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
			aDsScopeInit[0].flType  =  DSOP_SCOPE_TYPE_FLAGS.DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN;
			aDsScopeInit[0].flScope =  DSOP_SCOPE_INIT_INFO_FLAGS.DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS;
			// Every uplevel group kind is offered: builtin groups, plus universal, global and
			// domain local groups, each as distribution (_DL) and security (_SE) groups.
			aDsScopeInit[0].FilterFlags.Uplevel.flBothModes = DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_BUILTIN_GROUPS
				| DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_UNIVERSAL_GROUPS_DL
				| DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_UNIVERSAL_GROUPS_SE
				| DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_GLOBAL_GROUPS_DL
				| DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_GLOBAL_GROUPS_SE
				| DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL
				| DSOP_FILTER_FLAGS_FLAGS.DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE;
			// The downlevel filter adds global and local groups, keeping the shared high bit, so
			// the combined value is 0x80000006.
			aDsScopeInit[0].FilterFlags.flDownlevel = DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS
				| DSOP_DOWNLEVEL_FLAGS.DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS;
			aDsScopeInit[0].pwzADsPath = null;		// Use null for joined domain
			aDsScopeInit[0].pwzDcName  = null;
			aDsScopeInit[0].hr      = HRESULT.S_OK; // Not used.
							
			IntPtr pScopeInitInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO)));
			Marshal.StructureToPtr(aDsScopeInit[0], pScopeInitInfo, false);
			DSOP_INIT_INFO dsInit = new DSOP_INIT_INFO();
			dsInit.cbSize = (uint) Marshal.SizeOf(dsInit);
			dsInit.pwzTargetComputer = null;	// Meaning local machine
			dsInit.cDsScopeInfos = 1; // number of initialization structs
			dsInit.aDsScopeInfos = pScopeInitInfo; // pointer to initialization structs array
			dsInit.flOptions = DSOP_INIT_INFO_FLAGS.DSOP_FLAG_MULTISELECT
				| DSOP_INIT_INFO_FLAGS.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK;		// ignore dc server check error (local service not running etc.)
			dsInit.cAttributesToFetch = 0;
			dsInit.apwzAttributeNames = IntPtr.Zero;
			// Initialize configures the picker from dsInit; the caller then invokes the dialog on
			// the returned interface.
			dsObjectPicker.Initialize(ref dsInit);
			Marshal.DestroyStructure(pScopeInitInfo, typeof(DSOP_SCOPE_INIT_INFO));
			Marshal.FreeHGlobal(pScopeInitInfo);
			return dsObjectPicker;
		}
		#endregion

		#region ProcessSelections
		/// <summary>
		/// Translates the IDataObject passed as argument to <see cref="AdObject" /> objects.
		/// </summary>
		/// <param name="dataObj">IDataObject to translate</param>
		/// <returns>Array of <see cref="AdObject" /> objects, one for each object selected in the Picker dialog or null if resulted in a cancel.</returns>
		private static AdObject[] ProcessSelections(IDataObject dataObj)
		{
			// A null data object means the dialog produced no selection, so null is returned
			// rather than an empty array.
			if (dataObj==null)
			{
				return null;
			}
			// Stays null when the list holds zero items, so callers see null both for cancel and
			// for an empty selection.
			AdObject[] translatedSelections = null;                   

			STGMEDIUM stg = new STGMEDIUM();
			// Asks for the data in a global memory handle, the only medium the code below can
			// read.
			stg.tymed = (uint)TYMED.TYMED_HGLOBAL;
			stg.hGlobal = new IntPtr(0);
			stg.pUnkForRelease = null; // don't need to free this object 
			FORMATETC fmt = new FORMATETC();
			// GetFormat registers the named format if needed and yields its numeric id, which the
			// data object matches against the list it publishes.
			fmt.cfFormat = 
				DataFormats.GetFormat(CLIPBOARD_FORMAT.CFSTR_DSOP_DS_SELECTION_LIST).Id; 
			fmt.ptd    = new IntPtr(0);
			fmt.dwAspect = (uint) DVASPECT.DVASPECT_CONTENT; // note: int 1
			// -1 asks for all of the data rather than one indexed piece of it.
			fmt.lindex   = -1;
			fmt.tymed    = (uint) TYMED.TYMED_HGLOBAL;
			/*
				We need the return dataObject so we can use
				the Marshal class to read the structures "out".
				THIS IS IMPORTANT because Marshal.PtrToStructure assumes
				that the memory that you are copying "out" from
				is UNMANAGED. If the memory you are copying from
				is NOT UNMANAGED and the CLR GC moves it about,
				the copy will "break"
			*/
			dataObj.GetData(ref fmt, ref stg);
			// The selection list lives in the HGLOBAL that GetData filled. Locking yields its
			// address, and the finally block unlocks it even if a directory lookup below throws.
			IntPtr pSelectionList = GlobalLock(stg.hGlobal);
			try
			{
				// The block starts with the 32-bit item count, followed by the 32-bit
				// fetched-attribute count and then the DS_SELECTION array.
				Int32 numItemsSelected =  Marshal.ReadInt32(pSelectionList);
                // A count of zero or less skips the loop and leaves the result null.
                if (numItemsSelected>0) 
				{
					// One AdObject per selected item, kept in the order the picker returns them.
					translatedSelections = new AdObject[numItemsSelected];
					// increment to move to array aspect
					pSelectionList = IntPtr.Add(pSelectionList,
						Marshal.SizeOf(typeof(UInt32)) * 2);
					// The array starts 8 bytes in, past the two 32-bit counts, and each pass
					// advances by the record size. With 48-byte records, items sit at offsets 8,
					// 56, 104 and so on.
					for(int i = 0; i < numItemsSelected; i++)
					{
						// Copies the record's strings into managed strings; the pointer advance
						// must come after this copy, because it leaves this record.
						DS_SELECTION obj = (DS_SELECTION)Marshal.PtrToStructure(pSelectionList, 
							typeof(DS_SELECTION));
						pSelectionList = IntPtr.Add(pSelectionList, Marshal.SizeOf(typeof(DS_SELECTION)));
						translatedSelections[i] = new AdObject();
						translatedSelections[i].Name = obj.pwzName;
						// Upn receives the ADsPath of the selection, not the pwzUPN value, which
						// is used only for the user case below.
						translatedSelections[i].Upn = obj.pwzADsPath;
						// Lower-casing lets the class checks below compare against lower-case
						// literals whatever casing the picker returns.
						translatedSelections[i].ClassName = obj.pwzClass.ToLower();
						// set NetBIOS name
						if (translatedSelections[i].ClassName=="computer")
						{
							// Binds to the object by its ADsPath. The name prefers dNSHostName,
							// falls back to sAMAccountName, and otherwise keeps the picker's
							// display name.
							using (DirectoryEntry de = new DirectoryEntry(obj.pwzADsPath))
							{
								if (de.Properties.Contains("dNSHostName")==true)
								{
									translatedSelections[i].Name = de.Properties["dNSHostName"][0].ToString();
								}
								else if (de.Properties.Contains("sAMAccountName")==true)
								{
									// For NT4 domains
									translatedSelections[i].Name = de.Properties["sAMAccountName"][0].ToString();
								}
							}
						}
						// Set sAMAccountName format name for users
						else if (translatedSelections[i].ClassName=="user")
						{
							// Binds to the user object to read sAMAccountName, which becomes the
							// account part of the returned name.
							using (DirectoryEntry de = new DirectoryEntry(obj.pwzADsPath))
							{
								// Look for an "@" sign in UPN
								int atIndex = obj.pwzUPN.IndexOf("@");
								// With no @ in the UPN no translation happens, and the name is the
								// bare sAMAccountName.
								string domain = "";
								if (atIndex>-1)
								{
									// NameCanonical format requires trailing forward
									// slash to indicate format.
									string toTrans = obj.pwzUPN.Substring(atIndex+1) + "/" ;
									// Translation can throw Win32Exception, which leaves this method
									// after the finally block unlocks, discarding the items built so
									// far.
									domain  = NameTranslate.Translate(toTrans , NameFormat.NameCanonical, NameFormat.NameSamCompatible);
								}
								// The translated domain is joined to the account name with no
								// separator added here, so any separator must come from the
								// translation result.
								translatedSelections[i].Name = domain + de.Properties["sAMAccountName"][0].ToString() ;
							}
						}
					}
				}
			}
			finally 
			{
				// Runs on every path after the lock, including exceptions from directory lookups
				// or name translation, so the block never stays locked.
				GlobalUnlock(stg.hGlobal);
				ReleaseStgMedium(ref stg);
			}
			// Null, or an array with exactly as many entries as the count read at the start of the
			// block.
			return translatedSelections;
		}
		#endregion
	}
}
