/*
 * Writes to the Windows event log under a source name kept in AppDomain data. InitializeLogging
 * stores that name, and every write reads it back through ApplicationEventSource, which falls back
 * to the AppDomain's friendly name. The plain LogToEventLog overloads let failures reach the
 * caller. The exception overloads also send the text to the Tracer internal log, tagged with the
 * calling assembly's name, and swallow any failure.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Management;

namespace DalnoVik.Diagnostics
{
	/// <summary>
	/// Provides static methods to log both to Event Log and the IfpClient trace file.
	/// </summary>
	public class Logger
	{
		/// <summary>
		/// Key under which the source name is stored in the current AppDomain's data, so it is
		/// visible to all code running in that domain.
		/// </summary>
		private const string PropertyNameEventLogSource = "DalnoVikEventLogSource";

		private Logger()
		{
		}

		/// <summary>
		/// Initializes logging to the IfpClient trace file and the Windows Application Event Log.
		/// </summary>
		/// <param name="eventLogSource">The source of events recorded in the Event Log.</param>
		public static void InitializeLogging(string eventLogSource)
		{
			AppDomain.CurrentDomain.SetData(PropertyNameEventLogSource, eventLogSource);
		}


		/// <summary>
		/// Logs a message and an event type to the Windows Event Log.
		/// </summary>
		public static void LogToEventLog(string message, EventLogEntryType type)
		{
			// There is no try block here, unlike the exception overloads, so an event-log failure
			// propagates to the caller.
			EventLog.WriteEntry(ApplicationEventSource, message, type);
		}

		/// <summary>
		/// Logs a message with an event type and event id to the Windows Event Log.
		/// </summary>
		public static void LogToEventLog(string message, EventLogEntryType type, int eventId)
		{
			EventLog.WriteEntry(ApplicationEventSource, message, type, eventId);
		}

		/// <summary>
		/// Log an exception to the Windows Event Log. The Exception type EventLogEntryType.Error and the
		/// message is the exceptions ToString value.
		/// </summary>

		public static void LogExceptionToEventLog(Exception e)
		{
			try {
				string errMessage = e.ToString();
				// The trace line is written before the event log entry, so a failing WriteEntry
				// still leaves the exception in the trace.
				Tracer.InternalLog("[EXCEPTION]: " + errMessage, Tracer.GetAssemblyName(Assembly.GetCallingAssembly()));
				EventLog.WriteEntry(ApplicationEventSource, errMessage, EventLogEntryType.Error);
			}
			catch {
				//if an error happens while we are tryin to recordd the event log then ingore and don't record it.
			}
		}


		/// <summary>
		/// Log an exception to the Windows Event Log. The Exception type EventLogEntryType.Error and the
		/// message is the exceptions ToString value prepended with the additional information string.
		/// </summary>
		/// <param name="e">The exception to log.</param>
		/// <param name="additionalInformation">Additional text to log with the exception.</param>

		public static void LogExceptionToEventLog(Exception e, string additionalInformation)
		{
			try {
				// The extra text comes first, then a blank line, then the exception's ToString
				// output.
				string errMessage = additionalInformation + "\n\n" + e.ToString();
				Tracer.InternalLog("[EXCEPTION]: " + errMessage, Tracer.GetAssemblyName(Assembly.GetCallingAssembly()));
				EventLog.WriteEntry(ApplicationEventSource, errMessage, EventLogEntryType.Error);
			}
			catch {
				//if an error happens while we are tryin to recordd the event log then ingore and don't record it.
			}
		}

		/// <summary>
		/// Log an exception to the Windows Event Log. The Exception type EventLogEntryType.Error and the
		/// message is the exceptions ToString value prepended with the additional information string.
		/// </summary>
		/// <param name="e">The exception to log.</param>
		/// <param name="additionalInformation">Additional text to log with the exception.</param>
		/// <param name="errorCode">An error code that is added to the log entry.</param>

		public static void LogExceptionToEventLog(Exception e, string additionalInformation, int errorCode)
		{
			try {
				string errMessage = additionalInformation + "\n\n" + e.ToString();
				Tracer.InternalLog("[EXCEPTION]: " + errMessage, Tracer.GetAssemblyName(Assembly.GetCallingAssembly()));
				// errorCode is passed as the event id; if WriteEntry rejects it, the catch below
				// swallows the failure and only the trace line remains.
				EventLog.WriteEntry(ApplicationEventSource, errMessage, EventLogEntryType.Error, errorCode);
			}
			catch {
				//if an error happens while we are tryin to recordd the event log then ingore and don't record it.
			}
		}

		/// <summary>
		/// Gets the event source name that is used to write to the Windows Event Log.
		/// </summary>
		private static string ApplicationEventSource
		{
			get
			{
				// Resolves the source name: the stored value if it is non-empty, else the
				// AppDomain friendly name, else "-", so the name is never empty.
				object eventSourceObject = null;
				string eventLogSource = "";

				eventSourceObject = AppDomain.CurrentDomain.GetData(PropertyNameEventLogSource);

				if (eventSourceObject != null) {
					eventLogSource = eventSourceObject.ToString();
				}

				if (eventLogSource == "") {
					// Derive it from the AppDomain friendly name
					eventLogSource = AppDomain.CurrentDomain.FriendlyName;
				}

				if (eventLogSource == "") {
					eventLogSource = "-";
				}

				return eventLogSource;
			}
		}
	}
}
