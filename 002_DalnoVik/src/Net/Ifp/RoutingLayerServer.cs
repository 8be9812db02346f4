using Microsoft.Win32;
using DalnoVik;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using DalnoVik.GroupPolicy;
using DalnoVik.GroupPolicy.Targets;
using DalnoVik.Net;
using DalnoVik.Net.ActiveDirectory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Messaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DalnoVik.Net.Ifp
{
	class RoutingLayerServer : RoutingLayer
	{
		private MessageQueue queueRouting;
		private ManualResetEvent eventStop;
		private Thread threadRouting;
		public RoutingLayerServer()
		{
		}
		public RoutingLayerServer(string queueName)
		{
			Tracer.LogEntrance("Queue=" + queueName);
			queueRouting = MqHelper.OpenQueue(queueName, true);
			eventStop = new ManualResetEvent(false);
			Tracer.LogExit();
		}
		public void RoutePacket(IfpPackage ifpPackage)
		{
			Tracer.LogEntrance();
			if(Tracer.Enabled)
			{
				Tracer.Log("Message from {0} created at {1} going to {2} is beeing processed", ifpPackage.Sender, ifpPackage.CreatedTime, ifpPackage.Receiver);
			}
			ifpPackage.TargetComputer = ifpPackage.Receiver;
			System.Messaging.Message message = new System.Messaging.Message();
			message.Formatter = new BinaryMessageFormatter();
			message.Priority = (MessagePriority)ifpPackage.Priority;
			message.Label = ifpPackage.TargetComputer;
			message.Recoverable = true;
			message.Body = ifpPackage.Serialize();
			queueRouting.Send(message);
			queueRouting.Close();
			
			Tracer.LogExit();
		}
		public void Start()
		{
			Tracer.LogEntrance();
			if(queueRouting != null)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Start queue parser thread");
				}
				eventStop.Reset();
				threadRouting = new Thread(new ThreadStart(ThreadQueueParser));
				threadRouting.Start();
			}
			Tracer.LogExit();
		}
		public void Stop()
		{
			Tracer.LogEntrance();
			if(queueRouting != null)
			{
				if(Tracer.Enabled)
				{
					Tracer.Log("Stop queue parser thread");
				}
				eventStop.Set();
				bool done = threadRouting.Join(30000);
				if(!done)
				{
					threadRouting.Abort();
				}
			}
			Tracer.LogExit();
		}
		private void ThreadQueueParser()
		{
			Tracer.LogEntrance();
			TransportLayerClient transport = new TransportLayerClient();
			System.Messaging.Message message;

			bool eoq;
			do
			{
				eoq = false;
				while(!eoq)
				{
					try
					{
						message = queueRouting.Peek(new TimeSpan(0));
						if(Tracer.Enabled)
						{
							Tracer.Log("Found message in queue, time to do some routing");
						}
						message.Formatter = new BinaryMessageFormatter();
						transport.SendPackage(new IfpPackage((byte[])message.Body));
						queueRouting.ReceiveById(message.Id);
						queueRouting.Close();
						if(Tracer.Enabled)
						{
							Tracer.Log("Message routed to next server");
						}
					}
					catch(MessageQueueException ex)
					{
						if(ex.MessageQueueErrorCode == MessageQueueErrorCode.IOTimeout)
						{
							eoq = true;
						}
						else
						{
							throw;
						}
					}
				}
			}
			while(!eventStop.WaitOne(5000, false));

			if(Tracer.Enabled)
			{
				Tracer.Log("Stop event signaled");
			}
			Tracer.LogExit();
		}
	}
}
