using System.Messaging;

namespace DalnoVik.Net.Ifp
{
	/// <summary>
	/// Each value equals the MessagePriority of the same name, which the routing layer casts it to.
	/// </summary>
	public enum PackagePriority
	{
		Lowest = MessagePriority.Lowest,
		Low = MessagePriority.Low,
		Normal = MessagePriority.Normal,
		High = MessagePriority.High,
		Highest = MessagePriority.Highest
	}
}
