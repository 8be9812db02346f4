namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// Whether a target applies to computers or to users.
	/// </summary>
	public enum TargetTypes
	{
		Computer,
		User
	}
}
