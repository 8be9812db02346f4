/*
 * Runs a scan over every row of the scan grid in the background. StartScanning launches a scan
 * thread that resets domain-controller counters, creates a counting semaphore sized by the
 * thread-count setting, and starts one ScanRunner thread per row, taking a semaphore slot before
 * each start. Each runner releases its slot and reports back through onComputerCompleted, which
 * counts finished rows under a lock and fires the scan-completed callback when the count reaches
 * the row total. StopScanning aborts the scan thread and all live workers, then does that
 * completion bookkeeping itself.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Threading;
using DalnoVik.Threading;
using Semaphore = DalnoVik.Threading.Semaphore;

using DalnoVik.Net;
using DalnoVik.Net.ActiveDirectory;
using Xceed.Grid;
using Xceed.Utils.Data;
using DalnoVik.Gui;
using DalnoVik.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class ScanManager
	{
		private IWin32Window owner;
		private bool isScanning;
		private Semaphore semaphore;
		/// <summary>
		/// Set by the scan thread once the counters and the semaphore are ready, so other threads
		/// can wait until the scan has been initialized.
		/// </summary>
		private ManualResetEvent waitHandle = new ManualResetEvent(false);
		/// <summary>
		/// Set once a scan starts; the next StartScanning then rebuilds the grid from the current
		/// rows, which clears the earlier results.
		/// </summary>
		private bool listNeedsToBeCleared;
		private TimeSpan scanTime;
		private DateTime scanStartTime;
		private ComputerCompleted onComputerCompletedForm;
		private Notification onScanCompletedForm;
		private int computerCount;
		private int currentComputerCount;
		/// <summary>
		/// Counts completions since the last forced garbage collection; it is reset to 0 each time
		/// it reaches 1000.
		/// </summary>
		private int computerCountSinceLastGcCollect;
		private ScanGrid grid;
		private Thread scanThread;
		

		private ScanManager()
		{
		}

		public ScanManager(IWin32Window owner, ScanGrid grid, ComputerCompleted onComputerCompleted, Notification onScanCompleted)
		{
			this.onComputerCompletedForm = onComputerCompleted;
			this.onScanCompletedForm = onScanCompleted;
			this.grid = grid;
			this.owner = owner;
		}
				
		

		public void AddComputersToList(ArrayList computers)
		{
			// While a scan runs this call does nothing, because the running ScanRunners still hold
			// the existing rows.
			if(!IsScanning)
			{
				grid.DataRows.Clear();
				grid.InitializePropertyColumns(Program.CurrentScanOperation.ScanProperties);
				this.listNeedsToBeCleared = false;

				if(computers != null)
				{
					ScanObjectRow row;
					string name;
					foreach (AdObjectName comp in computers)
					{
						// Without a valid license each row shows a placeholder instead of the
						// name, but the real object is still stored as ScanObject, so the scan
						// itself works on it.
						if(Licensing.LicenseIsOk)
						{
							name = comp.Name;
						}
						else
						{
							name = "(Register to see name)";
						}

						row = (ScanObjectRow)this.grid.DataRows.AddNew();
						row.ScanObject = comp;
						row.Cells["Check"].Value = false;
						row.Cells["Name"].Value = name;
						row.EndEdit();

					}
				}
			}
		}

		private void onComputerCompleted(ScanObjectRow row)
		{
			bool complete = false;
			bool mustRunGc = false;
			
			// Worker threads finish concurrently, so the counters and the form callback are
			// serialized under this lock; the two flags are computed inside it and acted on
			// afterwards.
			lock(this)
			{
				this.currentComputerCount++;
				this.computerCountSinceLastGcCollect++;
				// Example: with 3 rows, the third completion makes currentComputerCount 3 and sets
				// complete.
				complete = this.currentComputerCount == this.computerCount;
				// True on every 1000th completion: with 2500 rows it fires at the 1000th and
				// 2000th, and the collection at 2500 comes from the completion branch.
				mustRunGc = this.computerCountSinceLastGcCollect == 1000;

				this.onComputerCompletedForm.Invoke(row);

				
			}

			Tracer.Log(String.Format("{0} completed, {1} / {2}", row.ScanObject.Name, this.currentComputerCount, computerCount));

			if(complete)
			{
				Tracer.Log("Scanning completed");
				this.isScanning = false;
				// Aborted runners never call back here, so this branch is reached only when the
				// completed count equals the row total; on the stop path AbortScanThread closes
				// the semaphore instead.
				this.semaphore.close();
				this.semaphore = null;
				this.scanTime = DateTime.Now - this.scanStartTime;
				
				Tracer.Log("Performing GC.Collect()");
				GC.Collect();

				this.onScanCompletedForm.Invoke();
				
			}
			
			if(mustRunGc)
			{
				Tracer.Log("Performing GC.Collect()");
				this.computerCountSinceLastGcCollect = 0;
				GC.Collect();
			}

		}

		public bool IsScanning
		{
			get
			{
				return isScanning;
			}
			set
			{
				isScanning = value;
			}
		}

		private void AbortScanThread()
		{
			// The scan thread is aborted and joined first so it cannot start further workers while
			// the existing ones are being aborted.
			this.scanThread.Abort();
			this.scanThread.Join();

			//abort all the workerthreads
			ArrayList threadsToJoin = new ArrayList();
			foreach(ScanObjectRow row in this.grid.DataRows)
			{
				// Only live workers are aborted and joined; rows never started or already finished
				// are left as they are. If Abort throws, the exception is swallowed and that
				// thread is not joined.
				if(row.WorkerThread != null && row.WorkerThread.IsAlive)
				{
					row.SetCellValue("State","Aborting...");
					try
					{
						row.WorkerThread.Abort();						
						threadsToJoin.Add(row.WorkerThread);
					}
					catch
					{
					}
				}
			}

			foreach(Thread threadToJoin in threadsToJoin)
				threadToJoin.Join();				


			// The semaphore may already have been closed and nulled by onComputerCompleted if the
			// last row finished before the stop.
			if(this.semaphore != null)
			{
				this.semaphore.close();
				this.semaphore = null;
			}
			this.isScanning = false;
			this.scanTime = DateTime.Now - this.scanStartTime;
			// Aborted runners skip onComputerCompleted, so the scan-completed notification has to
			// be raised here.
			this.onScanCompletedForm.Invoke();
		}

		public void StopScanning()
		{
			// The aborts and joins run on a separate thread so StopScanning returns without
			// waiting for the workers to end.
			Thread t = new Thread(new ThreadStart(AbortScanThread));
			t.Start();
		}

		public TimeSpan ScanTime
		{
			get
			{
				return scanTime;
			}
		}

		public ManualResetEvent WaitHandle
		{
			get
			{
				return waitHandle;
			}
			set
			{
				waitHandle = value;
			}
		}

		public void StartScanning()
		{
			// From the second scan onward the rows are rebuilt from their own ScanObjects, which
			// clears the previous cell values and re-creates the property columns.
			if(this.listNeedsToBeCleared)
			{		
				ArrayList computers = new ArrayList(this.grid.DataRows.Count);
				foreach(ScanObjectRow row in this.grid.DataRows)
				{
					computers.Add(row.ScanObject);
				}
				this.AddComputersToList(computers);
			}
			
			this.listNeedsToBeCleared = true;

			scanThread = new Thread(new ThreadStart(this.InnerStartScanning));
			scanThread.Name = "Scanning";
			scanThread.Start();
		}

		private void InnerStartScanning()
		{
			try
			{
				

				this.scanStartTime = DateTime.Now;

				// Start scanning

				//	Pre-Scanning:
				foreach(AdjDomain dom in DomainManager.LoadedDomains)
				{
					if(dom.DcsLoaded)
					{
						foreach(AdjDomainController dc in dom.DomainControllers)
						{
							dc.Successes = 0;
							dc.Failures = 0;
						}
					}
				}

				this.computerCount = this.grid.DataRows.Count;
				this.currentComputerCount = 0;
				this.computerCountSinceLastGcCollect = 0;

				this.isScanning = true;

				// The semaphore is created with SettingsManager.ThreadCount slots and is named
				// after this scan thread's managed id.
				semaphore = new Semaphore("_AdjScanThreads" + Thread.CurrentThread.ManagedThreadId.ToString(), SettingsManager.ThreadCount);
				this.WaitHandle.Set();

				foreach(ScanObjectRow row in this.grid.DataRows)
				{			
					string activeDirectoryIdentifier = row.ScanObject.LdapPath;
					if(activeDirectoryIdentifier == "")
					{
						activeDirectoryIdentifier = ComputerPropertyScanner.FQDNToLDAP(row.ScanObject.Name);
					}
					
					// Blocks while all slots are in use, until a running ScanRunner releases its
					// slot in its finally block; this caps how many rows are scanned at once.
					semaphore.take();
					
					
					ScanRunner runner = new ScanRunner(this.grid, row, semaphore,new ComputerCompleted(this.onComputerCompleted),SettingsManager.ConnectToOfflineComputers);
					
					Thread t = new Thread(new ThreadStart(runner.GetComputerInfo));
					t.Name = "Computer: " + row.ScanObject.Name;
					
					// The thread is stored on the row before it starts so AbortScanThread can find
					// it and abort it.
					row.WorkerThread = t;
					t.Start();
				}
			}
			catch(ThreadAbortException)
			{
			}
			catch (Exception exc)
			{
				// A ThreadAbortException caused by StopScanning ends this thread quietly; any
				// other failure during setup is shown in an error dialog.
				ErrorDialog.DisplayError(owner,exc, "An error occured when initializing the scanning process.");
			}
		}

		private void ScanManager_Click(object sender, EventArgs e)
		{
			if(sender is Cell)
			{
				Cell cell = (Cell)sender;
				cell.Value = !(bool)cell.Value;
				this.grid.OnCheckedChanged();	
			}
		}
		
	}
}
