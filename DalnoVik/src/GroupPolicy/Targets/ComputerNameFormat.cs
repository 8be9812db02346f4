namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// The Win32 COMPUTER_NAME_FORMAT values passed to GetComputerNameEx.
	/// </summary>
	internal enum ComputerNameFormat
	{
		ComputerNameNetBIOS = 0,
		ComputerNameDnsFullyQualified = 3
	}
}
