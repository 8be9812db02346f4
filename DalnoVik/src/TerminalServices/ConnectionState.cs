/*
 * Session connection states numbered 0 to 9, marshaled directly from WtsSessionInfo.State.
 */
namespace DalnoVik.TerminalServices {
	public enum ConnectionState : int {
		Active = 0,
		Connected = 1,
		ConnectQuery = 2,
		Shadow = 3,
		Disconnected = 4,
		Idle = 5,
		Listen = 6,
		Reset = 7,
		Down = 8,
		Init = 9
	}
}
