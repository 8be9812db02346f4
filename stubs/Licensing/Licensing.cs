// Stand-in for the program's licence component (not the real one): it has no key check and
// refuses every licence, so the program always runs as the unregistered version.
namespace EvleTra.ActiveDirectoryJanitor
{
	public static class Licensing
	{
		public static bool LicenseIsOk
		{
			get { return false; }
		}

		public static void VerifyStoredLicense()
		{
		}

		public static bool VerifyNewLicense(string customerName, string licenseKey)
		{
			return false;
		}
	}
}
