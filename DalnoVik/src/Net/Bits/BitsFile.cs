/*
 * Wraps one BITS IBackgroundCopyFile and exposes its local name, remote name and transfer progress
 * as read-only properties. Each property queries the COM object again, so the values are current
 * rather than cached.
 */
using BackgroundCopy;

namespace DalnoVik.Net.Bits
{
	/// <summary>
	/// Abstraction for BITS file transfer
	/// </summary>
	public class BitsFile
	{
		private IBackgroundCopyFile backgroundCopyFile;
			
		internal BitsFile(IBackgroundCopyFile backgroundCopyFile)
		{
			this.backgroundCopyFile = backgroundCopyFile;
		}

		public string LocalFileName
		{
			get
			{
				string filename;
				backgroundCopyFile.GetLocalName(out filename);
				return filename;
			}
		}

		public string RemoteFileName
		{
			get
			{
				string filename;
				backgroundCopyFile.GetRemoteName(out filename);
				return filename;
			}
		}

		public long BytesTotal
		{
			get
			{
				FileProgress progress;
				backgroundCopyFile.GetProgress(out progress);
				// When BITS reports the total size as unknown (all bits set), this cast gives -1.
				return (long)progress.BytesTotal;
			}
		}

		public long BytesTransferred
		{
			get
			{
				FileProgress progress;
				backgroundCopyFile.GetProgress(out progress);
				return (long)progress.BytesTransferred;
			}
		}

		public bool Completed
		{
			get
			{
				FileProgress progress;
				backgroundCopyFile.GetProgress(out progress);
				bool completed = false;
				// Any nonzero completion flag counts as complete.
				if(progress.Completed == 0)
				{
					completed = false;
				}
				else
				{
					completed = true;
				}
				return completed;
			}
		}
	}
}
