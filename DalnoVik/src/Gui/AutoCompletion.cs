/*
 * Turns the Windows shell's suggest-and-append completion on or off for a Windows Forms TextBox by
 * passing a combined flag mask to SHAutoComplete. Each static method reads the box's Handle, which
 * creates the native edit control if it does not exist yet, and the private constructor keeps the
 * class from being instantiated. Each enable method and its disable partner pass the same source
 * bits and differ only in the FORCE_ON or FORCE_OFF bits.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DalnoVik.Gui
{
	/// <summary>
	/// This class enables autocompetion in text boxes.
	/// </summary>
	public class AutoCompletion
	{
		#region [Autocompletion Enumerations and Function Used]

		private const UInt32 SHACF_DEFAULT = 0x00000000;
		private const UInt32 SHACF_USETAB = 0x00000008;
		private const UInt32 SHACF_AUTOSUGGEST_FORCE_OFF = 0x20000000;
		private const UInt32 SHACF_FILESYS_ONLY = 0x00000010;
		/// <summary>
		/// Together with the suggest-off bit, this builds the disable masks: for example, the URL
		/// variant gives 0x6 | 0x20000000 | 0x80000000 = 0xA0000006.
		/// </summary>
		private const UInt32 SHACF_AUTOAPPEND_FORCE_OFF = 0x80000000;
		/// <summary>
		/// Only the file-system variants add this source bit on top of the URL sources.
		/// </summary>
		private const UInt32 SHACF_FILESYSTEM = 0x00000001;
		private const UInt32 SHACF_URLHISTORY = 0x00000002;
		private const UInt32 SHACF_URLMRU = 0x00000004;
		/// <summary>
		/// Both URL sources together: 0x2 | 0x4 gives 0x6, which all four methods include.
		/// </summary>
		private const UInt32 SHACF_URLALL = (SHACF_URLHISTORY | SHACF_URLMRU);
		/// <summary>
		/// Together with the append bit below, this builds the enable masks: for example, 0x1 | 0x6
		/// | 0x10000000 | 0x40000000 gives 0x50000007 for the file-system variant.
		/// </summary>
		private const UInt32 SHACF_AUTOSUGGEST_FORCE_ON = 0x10000000;
		private const UInt32 SHACF_AUTOAPPEND_FORCE_ON = 0x40000000;

		/// <summary>
		/// The hwndEdit argument must be an edit control's window handle, which TextBox.Handle
		/// supplies.
		/// </summary>
		[DllImport("Shlwapi.dll", EntryPoint = "SHAutoComplete")]
		private static extern int SHAutoComplete(IntPtr hwndEdit, UInt32 dwFlags);

		#endregion

		//Private constructor.
		private AutoCompletion()
		{
		}

		#region [Methods]

		/// <summary>
		/// This function enable auto suggest and auto append for that is for TextBox.
		/// 	1:	Use the SHAutoComplete function to enable autocomplete functionality in CEdit.
		/// </summary>
		/// <param name="textBox">This the TextBox for enable auto complete function.</param>
		public static void EnableFileSystemAutoCompletion(TextBox textBox)
		{
			//AutoCompletion function.
			SHAutoComplete(textBox.Handle, (UInt32)(SHACF_FILESYSTEM | SHACF_URLALL | SHACF_AUTOSUGGEST_FORCE_ON | SHACF_AUTOAPPEND_FORCE_ON));
		}

		/// <summary>
		/// This function enable auto suggest and auto append for that is url.
		/// 	1:	Use the SHAutoComplete function to enable autocomplete functionality in CEdit.
		/// </summary>
		/// <param name="textBox">This the TextBox for enable auto complete function.</param>
		public static void EnableUrlAutoCompletion(TextBox textBox)
		{
			//AutoComplete function.
			SHAutoComplete(textBox.Handle, (UInt32)(SHACF_URLALL | SHACF_AUTOSUGGEST_FORCE_ON | SHACF_AUTOAPPEND_FORCE_ON));
		}

		/// <summary>
		/// This function disable auto suggest and auto append for that is for TextBox.
		/// 	1:	Use the SHAutoComplete function to disable autocomplete functionality in CEdit.
		/// </summary>
		/// <param name="textBox">This the TextBox for disable auto complete function.</param>
		public static void DisableFileSystemAutoCompletion(TextBox textBox)
		{
			//AutoCompletion function.
			SHAutoComplete(textBox.Handle, (UInt32)(SHACF_FILESYSTEM | SHACF_URLALL | SHACF_AUTOSUGGEST_FORCE_OFF | SHACF_AUTOAPPEND_FORCE_OFF));
		}

		/// <summary>
		/// This function disable auto suggest and auto append for that is url.
		/// 	1:	Use the SHAutoComplete function to disable autocomplete functionality in CEdit.
		/// </summary>
		/// <param name="textBox">This the TextBox for disable auto complete function.</param>
		public static void DisableUrlAutoCompletion(TextBox textBox)
		{
			//AutoComplete function.
			SHAutoComplete(textBox.Handle, (UInt32)(SHACF_URLALL | SHACF_AUTOSUGGEST_FORCE_OFF | SHACF_AUTOAPPEND_FORCE_OFF));
		}

		#endregion
	}
}
