/*
 * Symbolic names numbered 0 to 16 in declaration order; the enum holds no SID strings.
 */
namespace DalnoVik.Security
{
	public enum WellKnownSids
	{
		Everyone,
		NetworkUsers,
		Interactive,
		Anonymous,
		AuthenticatedUsers,
		LocalSystem,
		LocalService,
		NetworkService,
		Administrators,
		Users,
		Guests,
		PowerUsers,
		AccountOperators,
		ServerOperators,
		PrintOperators,
		BackupOperators,
		Replicators
	}
}
