namespace DalnoVik.Threading
{
	/// <summary>
	/// A counting semaphore: take blocks until one of count places is free, release frees one.
	/// The name only identifies it in traces; it is not shared with other processes.
	/// </summary>
	public class Semaphore
	{
		private System.Threading.Semaphore semaphore;

		public Semaphore(string name, int count)
		{
			semaphore = new System.Threading.Semaphore(count, count);
		}

		public void take()
		{
			semaphore.WaitOne();
		}

		public void release()
		{
			semaphore.Release();
		}

		public void close()
		{
			semaphore.Close();
		}
	}
}
