/*
 * Scan states: running, aborting, finished (possibly offline) or failed.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	public enum ScanningState
	{
		Scanning,
		Aborting,
		Aborted,
		Done,
		DoneOffline,
		Error
	}
}
