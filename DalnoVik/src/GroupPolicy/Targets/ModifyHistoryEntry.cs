using System;

namespace DalnoVik.GroupPolicy.Targets
{
	/// <summary>
	/// Who changed a target, and when.
	/// </summary>
	[Serializable]
	public class ModifyHistoryEntry
	{
		public string userName;
		public DateTime time;
	}
}
