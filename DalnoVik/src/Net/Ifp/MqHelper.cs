using System;
using System.Messaging;

namespace DalnoVik.Net.Ifp
{
	/// <summary>
	/// Helper for working with MS MSMQ queues.
	/// </summary>
	internal sealed class MqHelper
	{

		private MqHelper()
		{
		}

		#region MqHelper.OpenQueue(string QueueName, bool Create)
		/// <summary>
		/// Opens a queue, creates if needed and configured so
		/// </summary>
		/// <param name="queueName">Path to the queue</param>
		/// <param name="create">create queue if requested, throws otherwise</param>
		public static MessageQueue OpenQueue (string queueName, bool create)
		{
			DalnoVik.Diagnostics.Tracer.LogEntrance(string.Format("{0}", queueName));
			MessageQueue mqReturnQueue = null;

			if (! MessageQueue.Exists (queueName))
			{
				if (! create)
				{
					throw new Exception( string.Format("Queue {0} not found on this computer", queueName));
				}

				else
				{
					mqReturnQueue = MessageQueue.Create (queueName);
					if (Diagnostics.Tracer.Enabled) Diagnostics.Tracer.Log(string.Format("Created queue {0}", queueName));
				}
			}
			else
			{
				mqReturnQueue = new MessageQueue (queueName);

				if (Diagnostics.Tracer.Enabled) Diagnostics.Tracer.Log(string.Format("Opened queue {0}", queueName));
			}
			Diagnostics.Tracer.LogExit();
			return mqReturnQueue;
		}
		#endregion
	}
}
