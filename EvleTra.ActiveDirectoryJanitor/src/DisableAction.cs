/*
 * An action that passes each checked object's LDAP path to PropertyScannerBase.DisbleAccount,
 * after ActionBase's Yes/No confirmation.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	internal class DisableAction : ActionBase
	{
		public DisableAction() : base("Disable accounts", "Are you sure you want to disable the checked accounts?")
		{
		}

		public override void Execute(string ldapPath)
		{
			PropertyScannerBase.DisbleAccount(ldapPath);
		}
	}
}
