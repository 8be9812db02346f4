/*
 * An action that passes each checked object's LDAP path to PropertyScannerBase.EnableAccount,
 * after ActionBase's Yes/No confirmation.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	internal class EnableAction : ActionBase
	{
		public EnableAction() : base("Enable accounts", "Are you sure you want to enable the checked accounts?")
		{
		}

		public override void Execute(string ldapPath)
		{
			PropertyScannerBase.EnableAccount(ldapPath);
		}
	}
}
