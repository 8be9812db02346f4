/*
 * Forwards packet files from one directory to a server on a background thread. Start creates a
 * manual-reset stop event and the thread. The thread wakes every pollIntervalInSecs seconds, sends
 * each matching file with the base class's SendPackage, and deletes it after the send returns.
 * Stop signals the event, waits up to 30 seconds for the thread, and aborts it if it is still
 * running. Start must precede Stop, and each Start creates a fresh event and thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml.XPath;

using DalnoVik.Diagnostics;

using DalnoVik.Net.ActiveDirectory;

namespace DalnoVik.Net.Ifp2
{
	public class IfpServerRouting : IfpBase
	{
		// ====================================================================
		// FIELDS
		// ====================================================================
		private string directory;
		private string filter;
		private string server;
		/// <summary>
		/// A file written just after a poll waits about 10 seconds, plus the 500 ms pause, before
		/// it is sent.
		/// </summary>
		private int pollIntervalInSecs = 10;
		private string schedule;

		/// <summary>
		/// Manual reset keeps the event signalled once Stop sets it, so both the wait between polls
		/// and the check between files see it.
		/// </summary>
		private EventWaitHandle waitStop;
		private Thread workerThread;

		// ====================================================================
		// CONSTRUCTORS
		// ====================================================================
		/// <exception cref="System.ArgumentNullException">
		/// Throws a ArgumentNullException if a null reference is assigned
		/// </exception>
		public IfpServerRouting(string directory, string filter, string server)
		{
			if (directory == null)
				throw new ArgumentNullException("directory");

			if (filter == null)
				throw new ArgumentNullException("filter");

			if (server == null)
				throw new ArgumentNullException("server");

			Tracer.LogEntrance("{0}, {1}, {2}", directory, filter, server);

			this.directory = directory;
			this.server = server;
			this.filter = filter;

			Tracer.LogExit();
		}

		/// <exception cref="System.ArgumentNullException">
		/// Throws a ArgumentNullException if a null reference is assigned
		/// </exception>
		public IfpServerRouting(string directory, string filter, string server, string schedule):
			this(directory, filter, server)
		{
			// When this check runs, the chained constructor has already validated and stored the
			// other three arguments.
			if (schedule == null)
				throw new ArgumentNullException("schedule");

			Tracer.LogEntrance("{0}", schedule);

			this.schedule = schedule;

			Tracer.LogExit();
		}

		// ====================================================================
		// METHODS
		// ====================================================================
		//Start the thread that checks /out for packages to forward
		public void Start()
		{
			Tracer.LogEntrance();

			waitStop = new EventWaitHandle(false, EventResetMode.ManualReset);

			workerThread = new Thread(new ThreadStart(WorkerThread));
			workerThread.Start();

			Tracer.LogExit();
		}

		//Stop thread
		public void Stop()
		{
			Tracer.LogEntrance();

			//Signal waitStop to wake up or cause thread to shut down
			waitStop.Set();

			// A send in progress can hold the thread beyond the 30000 ms wait, and in that case
			// the thread is aborted.
			bool joinRes = workerThread.Join(30000);
			if (!joinRes)
				workerThread.Abort();

			// The event is closed only after the thread has ended or been aborted, so the thread
			// no longer waits on it.
			waitStop.Close();

			Tracer.LogExit();
		}

		// ====================================================================
		// PRIVATE METHODS
		// ====================================================================
		private void WorkerThread()
		{
			Tracer.LogEntrance();

			try {
				TimeSpan waitTime = new TimeSpan(0,0,pollIntervalInSecs);

				while (true) {

					// Returns true only after Stop has signalled; a timeout returns false and
					// starts a poll.
					bool waitRes = waitStop.WaitOne(waitTime, false);
					if (waitRes) {
						if (Tracer.Enabled)
							Tracer.Log("Time to stop routing files!");

						break;
					}

					try {
						String[] files =
							Directory.GetFiles(directory, filter,
							SearchOption.TopDirectoryOnly);

						// The pause gives writers time to finish files that were listed while
						// still being copied.
						if (files.GetLength(0) > 0) {
							//Sleep to make sure all files are copied.
							Thread.Sleep(500);

							if (Tracer.Enabled)
								Tracer.Log("Route {0} files", files.GetLength(0));

							foreach (string file in files) {
								// A zero timeout checks for a stop request without waiting; files
								// not yet sent stay in the directory for a later run.
								waitRes = waitStop.WaitOne(0, false);
								if (waitRes)
									break;

								//route the package to the next step
								SendPackage(server, file);

								//delete processed packet
								if (Tracer.Enabled)
									Tracer.Log("Delete file {0} from Out directory", file);

								// Reached only after SendPackage returned, so a failed send leaves
								// its file in place. That exception skips the rest of the batch,
								// is logged below, and the file is retried on the next poll.
								File.Delete(file);
							}

							if (Tracer.Enabled)
								Tracer.Log("All files processed");
						}
					}
					catch (Exception ex) {
						// Logging and continuing keeps the thread polling after failures such as a
						// server that cannot be reached.
						Logger.LogExceptionToEventLog(ex);
					}
				}
			}
			catch (ThreadAbortException ex) {
				// An abort from Stop lands here and is logged. The runtime re-raises
				// ThreadAbortException after the catch, so the LogExit below is skipped in that
				// case.
				Logger.LogExceptionToEventLog(ex);
			}
			catch (Exception ex) {
				Logger.LogExceptionToEventLog(ex);
			}

			Tracer.LogExit();
		}
	}
}
