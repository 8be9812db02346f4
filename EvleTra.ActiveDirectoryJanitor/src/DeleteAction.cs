namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Deletes the objects from AD. RemoveComputerFromAD deletes any object with its subtree, so
	/// it serves users too.
	/// </summary>
	internal class DeleteAction : ActionBase
	{
		public DeleteAction() : base("Delete from Active Directory", "Are you sure you want to delete the checked objects from Active Directory? This cannot be undone.")
		{
		}

		public override void Execute(string ldapPath)
		{
			PropertyScannerBase.RemoveComputerFromAD(ldapPath);
		}
	}
}
