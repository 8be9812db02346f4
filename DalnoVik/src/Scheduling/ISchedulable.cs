/*
 * Contract for named actions run on a weekly recurrence, with reloadable data.
 */
namespace DalnoVik.Scheduling {
	public interface ISchedulable {
		void PerformScheduledAction();
		WeeklyRecurrence Schedule { get; }
		string Name { get; }
		void ReloadActionData();
	}
}
