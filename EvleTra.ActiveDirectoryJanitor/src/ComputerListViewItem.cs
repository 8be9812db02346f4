/*
 * A list-view item that carries the AdObjectName it displays plus a slot for a worker thread; the
 * constructor stores the object and leaves the thread null until a caller assigns one through
 * WorkerThread.
 */
using System.Windows.Forms;
using System.Threading;
using System.DirectoryServices;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Summary description for ComputerListViewItem.
	/// </summary>
	internal class ComputerListViewItem : ListViewItem
	{
		private AdObjectName comp;
		private Thread workerThread;
		
		public ComputerListViewItem(string text, int imageIndex, AdObjectName comp) : base(text, imageIndex)
		{
			this.comp = comp;
			this.workerThread = null;
		}

		public AdObjectName Comp
		{
			get
			{
				return comp;
			}
			set
			{
				comp = value;
			}
		}		

		public Thread WorkerThread
		{
			get
			{
				return workerThread;
			}
			set
			{
				workerThread = value;
			}
		}
	}
}
