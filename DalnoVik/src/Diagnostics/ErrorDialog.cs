using System;
using System.Windows.Forms;

namespace DalnoVik.Diagnostics
{
	/// <summary>
	/// Shows an error message together with the exception that caused it.
	/// </summary>
	public sealed class ErrorDialog
	{
		private ErrorDialog()
		{
		}

		public static void DisplayError(IWin32Window owner, Exception exception)
		{
			DisplayError(owner, exception, "An error has occurred.");
		}

		public static void DisplayError(IWin32Window owner, Exception exception, string message)
		{
			MessageBox.Show(owner, message + "\n\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
