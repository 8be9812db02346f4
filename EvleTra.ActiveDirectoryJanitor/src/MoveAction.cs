using System.DirectoryServices;
using System.Windows.Forms;
using DalnoVik.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Moves the objects to an OU of the local domain, picked in DalnoVik's BrowseAd dialog.
	/// </summary>
	internal class MoveAction : ActionBase
	{
		private string targetPath;

		public MoveAction() : base("Move to OU...", null)
		{
		}

		/// <summary>
		/// Cancelling the dialog, or closing it with no OU selected, cancels the action.
		/// </summary>
		public override bool Initialize(IWin32Window owner)
		{
			using (BrowseAd dialog = new BrowseAd())
			{
				if (dialog.ShowDialog(owner, DomainManager.LocalDomain) != DialogResult.OK || dialog.SelectedOu == null)
				{
					return false;
				}
				targetPath = dialog.SelectedOu.LDAPPath;
			}
			return true;
		}

		public override void Execute(string ldapPath)
		{
			DirectoryEntry entry = new DirectoryEntry(ldapPath);
			entry.MoveTo(new DirectoryEntry(targetPath));
		}
	}
}
