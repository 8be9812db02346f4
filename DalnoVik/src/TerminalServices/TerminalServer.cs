/*
 * Wraps Terminal Services calls from Wtsapi32 and kernel32 to find the active console session, get
 * a user token for a session, and list the sessions on a server. GetSessions opens a server handle
 * and has WTSEnumerateSessions fill a native array of session records. It copies each record into
 * a managed TerminalServerSession, then frees the array, and the finally block closes the handle.
 * Native failures surface as Win32Exception built from the last Win32 error, and Tracer logs
 * entry, exit and each session's fields when it is enabled.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using DalnoVik.Diagnostics;

namespace DalnoVik.TerminalServices {

	#region TerminalServer

	public class TerminalServer {

		#region Win32 functions

		class Win32 {
            #region Win32 Structures

			/// <summary>
			/// The layout mirrors one native session record, and its marshaled size is the stride
			/// GetSessions uses to step through the array.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			public struct WtsSessionInfo {
				[MarshalAs(UnmanagedType.U4)]
				public uint SessionId;

				[MarshalAs(UnmanagedType.LPTStr)]
				public string pWinStationName;

				public ConnectionState State;
			};
			#endregion

			#region Win32 API functions

			[DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int
				WTSQueryUserToken([MarshalAs(UnmanagedType.U4)]
					int SessionId, out IntPtr phToken);

			[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int
				WTSGetActiveConsoleSessionId();

			[DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern IntPtr
				WTSOpenServer(
                    [MarshalAs(UnmanagedType.LPWStr)]		
					string pServerName);
            
			[DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern void
				WTSCloseServer(IntPtr hServer);

			[DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern int
				WTSEnumerateSessions(
				IntPtr hServer,
				[MarshalAs(UnmanagedType.U4)]
					int Reserved,
				[MarshalAs(UnmanagedType.U4)]
					int Version,
				ref IntPtr ppSessionInfo,
				[MarshalAs(UnmanagedType.U4)]
					out int pCount);

			[DllImport("Wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern void
				WTSFreeMemory(IntPtr pMemory);

			#endregion

		}
		#endregion

		public static int GetConsoleSessionId() {
			return Win32.WTSGetActiveConsoleSessionId();
		}

		/// <summary>
		/// Returns a raw token handle that the caller then owns; a zero return from
		/// WTSQueryUserToken becomes a Win32Exception carrying the last error.
		/// </summary>
		public static IntPtr GetSessionToken(int sessionId) {
			Tracer.LogEntrance();
			IntPtr hToken = IntPtr.Zero;

			int retval = Win32.WTSQueryUserToken(sessionId, out hToken);
			if (retval == 0) {
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			if (Tracer.Enabled) {
				Tracer.Log("User Token is '{0}'", hToken.ToString());
			}
			Tracer.LogExit();
			return hToken;
		}

		public static List<TerminalServerSession> GetSessions() {
			return GetSessions(null);
		}

		public static List<TerminalServerSession> GetSessions(string serverName) {
			Tracer.LogEntrance();
			IntPtr serverHandle = IntPtr.Zero;
			List<TerminalServerSession> results = new List<TerminalServerSession>();
			try {
				serverHandle = Win32.WTSOpenServer(serverName);
				if (Tracer.Enabled) {
					Tracer.Log("Server is opened, handle is '{0}'", serverHandle.ToString());
				}

				IntPtr sessionInfoPtr = IntPtr.Zero;
				int sessionCount = 0;

				// Reserved must be 0 and Version 1. On success, sessionInfoPtr points at
				// sessionCount consecutive records allocated by the API.
				int retval = Win32.WTSEnumerateSessions(serverHandle, 0, 1, ref sessionInfoPtr,
					out sessionCount);
				if (retval == 0) {
					if (Tracer.Enabled) {
						Tracer.Log("Failed to enumerate the sessions, error code is '{0}'.", 
							Marshal.GetLastWin32Error());
					}
					throw new Win32Exception(Marshal.GetLastWin32Error());
				}

				int dataSize = Marshal.SizeOf(typeof(Win32.WtsSessionInfo));
				// The address is held as a 64-bit integer so the stepping arithmetic works for
				// both 32-bit and 64-bit pointers.
				long currentSession = sessionInfoPtr.ToInt64();

				if (retval != 0) {
					if (Tracer.Enabled) {
						Tracer.Log("Total number of sessions is '{0}'.", sessionCount);
					}

					for (int i = 0; i < sessionCount; i++) {
						// PtrToStructure copies the current record, including the station name as
						// a managed string, and the cursor then moves dataSize bytes to the next
						// record.
						Win32.WtsSessionInfo si =
						(Win32.WtsSessionInfo)Marshal.PtrToStructure(
							(System.IntPtr)currentSession, typeof(Win32.WtsSessionInfo));
						currentSession += dataSize;

						TerminalServerSession ss = new TerminalServerSession();
						ss.SessionId = (int)si.SessionId;
						if (Tracer.Enabled) {
							Tracer.Log("Session ID is '{0}'.", ss.SessionId.ToString());
						}
						ss.State = si.State;
						if (Tracer.Enabled) {
							Tracer.Log("Session State is '{0}'", ss.State.ToString());
						}
						ss.WindowsStationName = si.pWinStationName;
						if (Tracer.Enabled) {
							Tracer.Log("Windows station name is '{0}'", ss.WindowsStationName);
						}
						results.Add(ss);
					}

					// The native array can be freed here because every record and string has
					// already been copied into managed memory.
					Win32.WTSFreeMemory(sessionInfoPtr);
				}
			} finally {
				Win32.WTSCloseServer(serverHandle);
			}
			Tracer.LogExit();
			return results;
		}
	}
	#endregion

}
