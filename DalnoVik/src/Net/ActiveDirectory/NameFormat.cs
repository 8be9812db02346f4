namespace DalnoVik.Net.ActiveDirectory
{
	/// <summary>
	/// The name forms TranslateName converts between (Win32 EXTENDED_NAME_FORMAT values).
	/// </summary>
	public enum NameFormat
	{
		NameFullyQualifiedDN = 1,
		NameSamCompatible = 2,
		NameCanonical = 7
	}
}
