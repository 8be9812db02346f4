/*
 * Moves a received IfpPackage into a local message queue. The payload is decompressed if flagged
 * and wrapped in a recoverable Message with matching priority, the sender as ASCII bytes and the
 * recipient type as label. It is then sent to the private queue named after that recipient type.
 */
using System;
using System.Text;
using System.Messaging;

using DalnoVik.Diagnostics;

namespace DalnoVik.Net.Ifp {
	class ApplicationLayerServer : ApplicationLayer	{
		
		internal ApplicationLayerServer()
		{
		}
		//sends data to the server queue
		internal void ReportToServer(IfpPackage ifpPackage) {
			if (Tracer.Enabled)
				Tracer.LogEntrance();

			string content;

			if (ifpPackage.IsCompressed) {
				content = Decompress(ifpPackage.Data);	
			} else {
				content = ifpPackage.Data;
			}

			if (Tracer.Enabled)
				Tracer.Log(string.Format("Message from {0} with id {1} received (created at {2})", ifpPackage.Sender, ifpPackage.Guid, ifpPackage.CreatedTime));

			Message m = new Message();

			// Any priority outside these five leaves the Message at its default priority.
			switch (ifpPackage.Priority) {
				case PackagePriority.Lowest : 
					m.Priority = MessagePriority.Lowest;
					break;
				case PackagePriority.Low : 
					m.Priority = MessagePriority.Low;
					break;
				case PackagePriority.Normal : 
					m.Priority = MessagePriority.Normal;
					break;
				case PackagePriority.High : 
					m.Priority = MessagePriority.High;
					break;
				case PackagePriority.Highest : 
					m.Priority = MessagePriority.Highest;
					break;
				default : break;
			}
			
			m.Extension = Encoding.ASCII.GetBytes(ifpPackage.Sender);
			m.Label = ifpPackage.RecipientType.ToString();
			m.Formatter = new BinaryMessageFormatter();
			
			m.Body = content;
			
			m.Recoverable = true;
			
			// The whole path is uppercased; e.g. recipient type Inventory gives
			// .\PRIVATE$\INVENTORY.
			string queuepath = string.Format(@".\Private$\{0}", ifpPackage.RecipientType).ToUpper();
			MessageQueue queue = MqHelper.OpenQueue(queuepath, true);
			try {
				queue.Send(m);
			} finally {
				// Closed in finally so the queue handle is released even when Send throws.
				queue.Close();
			}
			
			if (Tracer.Enabled) 
				Tracer.Log(string.Format("Message with id {0} moved to server queue", ifpPackage.Guid));
			
			if (Tracer.Enabled) 
				Tracer.LogExit();

		}
	}
}
