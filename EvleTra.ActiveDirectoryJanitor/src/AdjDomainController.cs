using System.Threading;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// A domain controller, whether it is used when scanning, and how many of its reads in the
	/// current scan succeeded or failed (counted from many scan threads at once).
	/// </summary>
	public class AdjDomainController
	{
		private string name;
		private bool active = true;
		private bool activeNewValue = true;
		private int successes;
		private int failures;

		public AdjDomainController(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get { return name; }
		}

		public bool Active
		{
			get { return active; }
			set { active = value; }
		}

		public bool ActiveNewValue
		{
			get { return activeNewValue; }
			set { activeNewValue = value; }
		}

		public int Successes
		{
			get { return successes; }
			set { successes = value; }
		}

		public int Failures
		{
			get { return failures; }
			set { failures = value; }
		}

		public void IncrementSuccess()
		{
			Interlocked.Increment(ref successes);
		}

		public void IncrementFailure()
		{
			Interlocked.Increment(ref failures);
		}
	}
}
