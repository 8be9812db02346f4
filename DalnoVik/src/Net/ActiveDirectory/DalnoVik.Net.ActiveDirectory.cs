using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// Displays a dialog for selecting an Active Directory domain.
	/// </summary>
	public partial class DomainTreeBrowser
	{

		/// <summary>
		/// Shows the domain tree browser dialog.
		/// </summary>
		/// <param name="owner">Window owning the dialog.</param>
		/// <param name="flags">Browse flags.</param>
		/// <returns>The path of the selected domain.</returns>
		/// <exception cref="COMException"></exception>
		public static string BrowseDomains(IWin32Window owner, uint flags)
		{
			DsDomainTreeBrowser dsDomainTree = new DsDomainTreeBrowser();
			IDsBrowseDomainTree DsDomainBrowseInterface = (IDsBrowseDomainTree)dsDomainTree;

			string tempString;

			string theReturnString = null;


			DsDomainBrowseInterface.BrowseTo(owner.Handle, out tempString, flags);

			theReturnString = tempString;


			return theReturnString;
		}

		#region COM Interfaces

		[Guid("7cabcf1e-78f5-11d2-960c-00c04fa31a86"),
		 InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
		private interface IDsBrowseDomainTree
		{
			uint BrowseTo(
				IntPtr hwndParent,
				[MarshalAs(UnmanagedType.LPWStr)]
				out String ppszTargetPath,
				uint dwFlags);

			[PreserveSig]
				uint GetDomains(
				IntPtr ppDomainTree,
				uint dwFlags);

			[PreserveSig]
				uint FreeDomains(
				IntPtr ppDomainTree);

			[PreserveSig]
				uint FlushCachedDomains();

			[PreserveSig]
				uint SetComputer(
				[MarshalAs(UnmanagedType.LPWStr)]
				String pszComputerName,
				[MarshalAs(UnmanagedType.LPWStr)]
				String pszUserName,
				[MarshalAs(UnmanagedType.LPWStr)]
				String pszPassword);

		}
		#endregion

		public enum DBDTF : uint
		{
			DBDTF_RETURNFQDN = 0x01,
			DBDTF_RETURNMIXEDDOMAINS = 0x02,
			DBDTF_RETURNEXTERNAL = 0x04,
			DBDTF_RETURNINBOUND = 0x08,
			DBDTF_RETURNINOUTBOUND = 0x10,
		}
	}
}
