/*
 * Scans one grid row on its own thread. It asks a property scanner built for the row's object for
 * each property column's value, writes the values into the row, and sets the row's final state.
 * Its finally block releases the semaphore slot and reports completion unless the row was aborted.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using DalnoVik.Threading;
using Semaphore = DalnoVik.Threading.Semaphore;

using DalnoVik.Net;
using DalnoVik.Net.ActiveDirectory;
using Xceed.Grid;
using Xceed.Utils.Data;
using DalnoVik;
using DalnoVik.Security;
using DalnoVik.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{	
	/// <summary>
	/// Summary description for ScanRunner.
	/// </summary>
	internal class ScanRunner
	{
		#region local variables
		private const int SCAN_IMAGE_SCANNING = 3;
		private const int SCAN_IMAGE_ABORTED = 5;
		private const int SCAN_IMAGE_ONLINE = 0;
		private const int SCAN_IMAGE_UNKNOWN = 1;
		
		private ScanObjectRow row;
		private Semaphore semaphore;
		private ComputerCompleted onComputerCompleted;
		private PropertyScannerBase propertyScanner;
		private bool connectToOfflineComputers;
		private ScanGrid grid;
		#endregion

		private ScanRunner()
		{
		}

		public ScanRunner(ScanGrid grid, ScanObjectRow row, Semaphore semaphore, ComputerCompleted onComputerCompleted, bool connectToOfflineComputers)
		{
			this.grid = grid;
			this.row = row;
			this.semaphore = semaphore;
			this.onComputerCompleted = onComputerCompleted;
			this.connectToOfflineComputers = connectToOfflineComputers;
			// One property scanner is created per runner, for this row's object, using the
			// configured DC retry count.
			this.propertyScanner = Program.CurrentScanOperation.CreatePropertyScanner(this.row.ScanObject, SettingsManager.DcRetryCount);	
		}

		public void GetComputerInfo()
		{
			try
			{
				row.State = ScanningState.Scanning;
				ScanProperty prop;				

				string state = "";
				object val = null;
				
				
				foreach(ScanPropertyColumn col in this.grid.Columns)
				{
					prop = col.Property;

					// Optional properties will be ignored if the user chose not to scan them
					if(prop.Optional)	
					{
						try
						{
							// Only properties whose Optional flag is true are invoked. A failure
							// on one property is recorded and the loop moves on, so later
							// properties still fill in; state keeps only the last failure's
							// message.
							val = prop.InvokeProperty(this.propertyScanner);
							row.SetCellValue(col.FieldName,val);
						}
						catch(Exception e)
						{
							state = e.Message;							
						}
					}					

				}

				if(state != "")	// Some exception was caught so set the state to error
				{
					row.State = ScanningState.Error;
					row.SetCellValue("State", state);
					
				}
				else
				{
					// With no failures, the scanner's Online flag decides between Done and
					// DoneOffline.
					if(this.propertyScanner.Online)
						row.State = ScanningState.Done;
                    else
						row.State = ScanningState.DoneOffline;
				}				

			}
			catch(ThreadAbortException)
			{
				row.State = ScanningState.Aborted;
			}
			catch(Exception exc)
			{								
				row.State = ScanningState.Error;
				
				try
				{
					row.SetCellValue("State", "Error: " + exc.Message);
					Tracer.Log("[EXCPETION}: " + exc.ToString());
				}
				catch
				{
				}				
			}
			finally
			{
				// Releasing first frees the slot for the scan thread's next row. An aborted row
				// skips the callback, so it is not counted as completed.
				this.semaphore.release();
				if(row.State != ScanningState.Aborted)
					this.onComputerCompleted(row);
			}
		}
	}
}
