/*
 * Managed copy of one enumerated session: its id, station name and state.
 */
namespace DalnoVik.TerminalServices {
	public struct TerminalServerSession {
		public int SessionId;
		public string WindowsStationName;
		public ConnectionState State;
	}
}
