/*
 * Outcome of one ping: reachability, time and error text.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	internal struct PingResult
	{
		public bool online;
		public int pingTime;
		public string errorMessage;
	}
}
