namespace DalnoVik.Diagnostics
{
	/// <summary>
	/// The Win32 EXTENDED_NAME_FORMAT values passed to secur32.
	/// </summary>
	public enum ExtendedNameFormat
	{
		NameUnknown = 0,
		NameFullyQualifiedDN = 1,
		NameSamCompatible = 2,
		NameDisplay = 3,
		NameUniqueId = 6,
		NameCanonical = 7,
		NameUserPrincipal = 8,
		NameCanonicalEx = 9,
		NameServicePrincipal = 10,
		NameDnsDomain = 12
	}
}
