/*
 * Wraps the server end of a Windows named pipe through the Win32 calls declared below. The
 * constructor builds the full pipe path and creates the pipe straight away in byte-read,
 * message-write mode. WaitForClientToConnect then blocks until a client attaches, and wraps the
 * handle in a FileStream plus a UTF-16 reader and/or writer, chosen by the open mode. Reads and
 * writes work only after that call and only in the directions the open mode allows. ClosePipe,
 * also reached through Dispose, releases the streams and then the handle, and the impersonation
 * calls act on the calling thread through the same handle.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DalnoVik.Diagnostics;
namespace DalnoVik.Net.NamedPipes
{
	/// <summary>
	/// This class provides a server implementation for NamedPipes.
	/// </summary>
	public class NamedPipeServer : IDisposable
	{
		#region Native Methods

		#region Constants and Enums

		/// <summary>
		/// DesiredAccess, ShareMode, CreationDisposition and FlagsAndAttributes are the parameter
		/// types of the CreateFile declaration. CreationDisposition takes a single value; the
		/// others are bit flags that can be combined.
		/// </summary>
		public enum DesiredAccess : uint
		{
			QueryDeviceOnly = 0,
			GENERIC_READ = 0x80000000,
			GENERIC_WRITE = 0x40000000,
			GENERIC_EXECUTE = 0x20000000,
			GENERIC_ALL = 0x10000000,
			DELETE = 0x00010000,
			READ_CONTROL = 0x00020000,
			WRITE_DAC = 0x00040000,
			WRITE_OWNER = 0x00080000,
			SYNCHRONIZE = 0x00100000,
			STANDARD_RIGHTS_REQUIRED = 0x000F0000,
			STANDARD_RIGHTS_READ = 0x00020000,
			STANDARD_RIGHTS_WRITE = 0x00020000,
			STANDARD_RIGHTS_EXECUTE = 0x00020000,
			STANDARD_RIGHTS_ALL = 0x001F0000,
			SPECIFIC_RIGHTS_ALL = 0x0000FFFF,
			ACCESS_SYSTEM_SECURITY = 0x01000000,
			MAXIMUM_ALLOWED = 0x02000000
		}

		public enum ShareMode : int
		{
			NotShared = 0x00000000,
			FILE_SHARE_READ = 0x00000001,
			FILE_SHARE_WRITE = 0x00000002,
			FILE_SHARE_DELETE = 0x00000004
		}

		public enum CreationDisposition : int
		{
			CREATE_NEW = 1,
			CREATE_ALWAYS = 2,
			OPEN_EXISTING = 3,
			OPEN_ALWAYS = 4,
			TRUNCATE_EXISTING = 5
		}

		public enum FlagsAndAttributes : uint
		{
			None = 0,
			FILE_ATTRIBUTE_READONLY = 0x00000001,
			FILE_ATTRIBUTE_HIDDEN = 0x00000002,
			FILE_ATTRIBUTE_SYSTEM = 0x00000004,
			FILE_ATTRIBUTE_ARCHIVE = 0x00000020,
			FILE_ATTRIBUTE_NORMAL = 0x00000080,
			FILE_ATTRIBUTE_TEMPORARY = 0x00000100,
			FILE_ATTRIBUTE_OFFLINE = 0x00001000,
			FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x00002000,
			FILE_ATTRIBUTE_ENCRYPTED = 0x00004000,
			FILE_FLAG_WRITE_THROUGH = 0x80000000,
			FILE_FLAG_OVERLAPPED = 0x40000000,
			FILE_FLAG_NO_BUFFERING = 0x20000000,
			FILE_FLAG_RANDOM_ACCESS = 0x10000000,
			FILE_FLAG_SEQUENTIAL_SCAN = 0x08000000,
			FILE_FLAG_DELETE_ON_CLOSE = 0x04000000,
			FILE_FLAG_BACKUP_SEMANTICS = 0x02000000,
			FILE_FLAG_POSIX_SEMANTICS = 0x01000000,
			FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000,
			FILE_FLAG_OPEN_NO_RECALL = 0x00100000,
			SECURITY_ANONYMOUS = 0,
			SECURITY_IDENTIFICATION = 0x00010000,
			SECURITY_IMPERSONATION = 0x00020000,
			SECURITY_DELEGATION = 0x00030000,
			SECURITY_CONTEXT_TRACKING = 0x00040000,
			SECURITY_EFFECTIVE_ONLY = 0x00080000
		}

		/// <summary>
		/// The pipe's direction decides CreateNamedPipe's open mode. In WaitForClientToConnect it
		/// also decides which FileAccess bits are used and whether a reader, a writer or both are
		/// created. DUPLEX has both bits set.
		/// </summary>
		public enum PipeOpenMode : uint
		{
			PIPE_ACCESS_INBOUND = 0x00000001,
			PIPE_ACCESS_OUTBOUND = 0x00000002,
			PIPE_ACCESS_DUPLEX = 0x00000003
		}
		
		/// <summary>
		/// Passed as the pipe mode to CreateNamedPipe; this server always passes
		/// PIPE_TYPE_READ_BYTE_WRITE_MESSAGE.
		/// </summary>
		public enum PipeMode : uint
		{
			PIPE_TYPE_READ_BYTE_WRITE_BYTE = 0x00000000,
			PIPE_TYPE_READ_BYTE_WRITE_MESSAGE = 0x00000004,
			PIPE_TYPE_READ_MESSAGE_WRITE_BYTE = 0x00000002,
			PIPE_TYPE_READ_MESSAGE_WRITE_MESSAGE = 0x00000004
		}

		public enum PipeEndFlags : uint
		{
			PIPE_CLIENT_END = 0x00000000,
			PIPE_SERVER_END = 0x00000001
		}

		/// <summary>
		/// Passed as nMaxInstances. 255 is the Win32 value that lifts the instance limit, so
		/// several servers may each create an instance of the same pipe name.
		/// </summary>
		public const int PIPE_UNLIMITED_INSTANCES = 255;
		#endregion

		#region Function Pointers/Methods

		//Pipe Methods
		[DllImport("Kernel32.dll", EntryPoint = "CreateFile", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateFile(
			string lpFileName,
			DesiredAccess dwDesiredAccess,
			ShareMode dwShareMode,
			IntPtr NoSecurityAttributes,
			CreationDisposition dwCreationDisposition,
			FlagsAndAttributes dwFlagsAndAttributes,
			IntPtr NoTemplateFile);

		/// <summary>
		/// Returns the new pipe handle, or -1 on failure. Because SetLastError is true, the error
		/// code can then be read with Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "CreateNamedPipe", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern IntPtr CreateNamedPipe(
			string lpName,
			PipeOpenMode dwOpenMode,
			PipeMode dwPipeMode,
			uint nMaxInstances,
			uint nOutBufferSize,
			uint nInBufferSize,
			uint nDefaultTimeOut,
			IntPtr NoSecurityAttributes);

		/// <summary>
		/// Returns nonzero once a client is connected. Zero means failure, except when the last
		/// error is 535, which means a client connected before the call.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "ConnectNamedPipe", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int ConnectNamedPipe(IntPtr hNamedPipe, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool DisconnectNamedPipe(IntPtr hNamedPipe);

		/// <summary>
		/// On a pipe this blocks until the client has read everything written, which is why
		/// ClosePipe calls it before disconnecting.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool FlushFileBuffers(IntPtr hFile);

		[DllImport("Kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("Kernel32.dll", EntryPoint = "SetNamedPipeHandleState", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int SetNamedPipeHandleState(
			IntPtr hNamedPipe,
			PipeMode dwPipeMode,
			IntPtr lpMaxCollectionCount,
			IntPtr lpCollectDataTimeout);

		/// <summary>
		/// Returns zero on failure. On success the calling thread runs under the client's security
		/// context until RevertToSelf is called.
		/// </summary>
		[DllImport("Advapi32.dll", EntryPoint = "ImpersonateNamedPipeClient", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int ImpersonateNamedPipeClient(IntPtr hNamedPipe);

		[DllImport("Advapi32.dll", EntryPoint = "RevertToSelf", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int RevertToSelf();

		[DllImport("Advapi32.dll", EntryPoint = "GetUserName", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int GetUserName( StringBuilder lpBuffer, int size );

		[DllImport("Kernel32.dll", EntryPoint = "ConvertStringSidToSid", SetLastError = true, CharSet = CharSet.Unicode)]
		public static extern int ConvertStringSidToSid( string StringSid, IntPtr Sid );

		

		#endregion

		#endregion

		#region Member Fields

		/// <summary>
		/// Controls only the error traces of the two impersonation methods; all other logging goes
		/// through Tracer.
		/// </summary>
		private static TraceSwitch caltaFenDebugLevel = new TraceSwitch("CaltaFenDebugLevel", "Sets the debug level for EvleTra");

		/// <summary>
		/// Win32 signals a failed handle with -1. ClosePipe also stores this value after closing,
		/// so later calls skip the handle.
		/// </summary>
		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		private PipeOpenMode openMode;
		/// <summary>
		/// Raw pipe handle, shared by the Win32 calls and a FileStream that does not own it. Within
		/// this class only ClosePipe and the creation failure path close it.
		/// </summary>
		private IntPtr handlePipe;
		/// <summary>
		/// Full path in the local \\.\pipe\ namespace, not the short name the caller passed.
		/// </summary>
		private string pipeName;
		
		/// <summary>
		/// The three stream fields stay null until WaitForClientToConnect runs. The reader exists
		/// only in inbound modes and the writer only in outbound ones.
		/// </summary>
		private FileStream pipeFileStream;
		private StreamReader pipeStreamReader;
		private StreamWriter pipeStreamWriter;

		#endregion

		#region Properties

		public IntPtr HandlePipe { get { return this.handlePipe; } }
		public string PipeName { get { return this.pipeName; } }
		public FileStream PipeFileStream { get { return this.pipeFileStream; } }
		public StreamReader PipeStreamReader { get { return this.pipeStreamReader; } }
		public StreamWriter PipeStreamWriter { get { return this.pipeStreamWriter; } }

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor creating a new NamedPipeServer class. 
		/// </summary>
		/// <param name="namedPipeName">Specifies the name of the pipe.</param>
		public NamedPipeServer(string namedPipeName) : this(namedPipeName, PipeOpenMode.PIPE_ACCESS_INBOUND)
		{
		}

		/// <summary>
		/// Constructor creating a new NamedPipeServer class. 
		/// </summary>
		/// <param name="namedPipeName">Specifies the name of the pipe.</param>
		/// <param name="openMode">Specifies the read/write accesibility mode of the pipe</param>
		public NamedPipeServer(string namedPipeName, PipeOpenMode openMode)
		{
			// Must be stored before CreateNamedPipeServerEnd runs, because that call reads it. The
			// fixed arguments give 2,048,000-byte in and out buffers and a 10,000 ms default
			// timeout. The one-argument constructor passes PIPE_ACCESS_INBOUND, so such a server
			// can read but never gets a writer.
			this.openMode = openMode;
			
			//Creates the NamedPipe Server End
			this.CreateNamedPipeServerEnd(namedPipeName, 2048000u, 10000u);
		}

		#endregion

		private void CreateNamedPipeServerEnd(string namedPipeName, uint bufferSize, uint defaultTimeOut)
		{
			Tracer.LogEntrance();

			// For example, a name of "jobs" becomes \\.\pipe\jobs.
			this.pipeName = @"\\.\pipe\" + namedPipeName;
			if(Tracer.Enabled)
				Tracer.Log("The full Pipe name is " + this.pipeName);
				
			try
			{
				if (Tracer.Enabled)
					Tracer.Log("Creating the Named Pipe");

				//Create the named pipe
				this.handlePipe = CreateNamedPipe(   this.pipeName,																					// LPCTSTR lpName
																		this.openMode,																					// DWORD dwOpenMode
																		PipeMode.PIPE_TYPE_READ_BYTE_WRITE_MESSAGE,												  	// DWORD dwPipeMode,
																		NamedPipeServer.PIPE_UNLIMITED_INSTANCES,												// DWORD nMaxInstances
																		bufferSize,																					// DWORD nOutBufferSize
																		bufferSize,																					// DWORD nInBufferSize
																		defaultTimeOut,																			// DWORD nDefaultTimeOut      
																		IntPtr.Zero);																				// LPSECURITY_ATTRIBUTES lpSecurityAttributes

				// Compared with -1 rather than zero because CreateNamedPipe reports failure with
				// INVALID_HANDLE_VALUE.
				if ((System.IntPtr)this.handlePipe == INVALID_HANDLE_VALUE)
				{
					int error = Marshal.GetLastWin32Error();

					if(Tracer.Enabled)
						Tracer.Log("An error occured when creating the pipe '" + this.pipeName + "', the error code is " + error);
					throw new NamedPipeException();

				}
				else
				{
					if(Tracer.Enabled)
						Tracer.Log("Named Pipe created, handle is: '" + this.handlePipe + "'");
				}
			}
			catch
			{
				// Every exception from the try block ends here, including the one thrown just
				// above. The handle is closed and a new NamedPipeException without the Win32 code
				// is thrown, so the constructor fails and the code reaches only the trace.
				NamedPipeServer.CloseHandle(this.handlePipe);
				throw new NamedPipeException();
			}

			Tracer.LogExit();
		}

		/// <summary>
		/// Blocks the calling thread until a client connects, because ConnectNamedPipe is given no
		/// OVERLAPPED structure. Afterwards it builds the streams that match the pipe's direction.
		/// </summary>
		public void WaitForClientToConnect()
		{
			Tracer.LogEntrance();

			int result = NamedPipeServer.ConnectNamedPipe(this.handlePipe, IntPtr.Zero);

			if(result == 0)
			{
				// 535 is ERROR_PIPE_CONNECTED, meaning the client connected between
				// CreateNamedPipe and this call; that counts as success. Any other code throws a
				// Win32Exception carrying that code.
				int connectError = Marshal.GetLastWin32Error();
							
				// From MSDN: "If an overlapped ConnectNamedPipe operation is in progress 
				// and the client then connects, the GetOverlappedResult function returns nonzero 
				// and the GetLastError function returns ERROR_PIPE_CONNECTED."
				/* If, on the other hand, the client then connects and the server calls ConnectNamedPipe, 
					the ConnectNamedPipe function returns zero and the GetLastError function 
					returns ERROR_PIPE_CONNECTED. (Note that the function will not return FALSE in this manner 
					if you attempted to call ConnectNamedPipe again while a client is still connected. 
					You would need to disconnect the client first by calling DisconnectNamedPipe). */

				if(connectError != 535)
				{
					if(Tracer.Enabled)
						Tracer.Log("An error occured when connecting to the pipe '" + this.pipeName + "', the errorcode is " +connectError);
					
					throw new Win32Exception(connectError);
				}
				else
				{
					if(Tracer.Enabled)
						Tracer.Log("A client is already waiting for the pipe on the client side.");
				}
			}
			//else client already connected --> do nothing


			try
			{
				// Extract the appropriate file access mode
				// for pipe handle
				FileAccess openMode = 0;
				// Maps the pipe direction to FileAccess. INBOUND gives Read, OUTBOUND gives Write,
				// and DUPLEX (3) sets both bits, giving ReadWrite.
				if((this.openMode & PipeOpenMode.PIPE_ACCESS_INBOUND) != 0)
				{
					openMode |= FileAccess.Read;
				}
				if((this.openMode & PipeOpenMode.PIPE_ACCESS_OUTBOUND) != 0)
				{
					openMode |= FileAccess.Write;
				}

				//Create the Pipes File Stream
				if(Tracer.Enabled)
					Tracer.Log("Creating the Pipe Filestream");
				
				// ownsHandle is false, so closing this stream leaves the pipe handle open.
				// ClosePipe then releases the handle with its own Win32 calls.
				this.pipeFileStream = new FileStream(this.handlePipe, openMode, false);
				
				if(Tracer.Enabled)
					Tracer.Log("Creating the Stream Reader");

				if((this.openMode & PipeOpenMode.PIPE_ACCESS_INBOUND) != 0)
				{
					// Both directions use UTF-16 little-endian text, so the client must read and
					// write with the same encoding.
					this.pipeStreamReader = new StreamReader(this.pipeFileStream, System.Text.Encoding.Unicode);
					if(Tracer.Enabled)
						Tracer.Log("Created the Stream Reader");
				}
				if((this.openMode & PipeOpenMode.PIPE_ACCESS_OUTBOUND) != 0)
				{
					this.pipeStreamWriter = new StreamWriter(this.pipeFileStream, System.Text.Encoding.Unicode);
					if(Tracer.Enabled)
						Tracer.Log("Created the Stream Writer");
				}
			}
			catch (Exception e)
			{
				// Exceptions here are logged and not rethrown. The method still returns normally,
				// and the reader or writer may still be null.
				if(Tracer.Enabled)
					Tracer.Log("An exception occured with the following message: '" + e.Message + "'");
			}

			Tracer.LogExit();
		}

		/// <summary>
		/// Blocks until a line ending arrives, then returns the text without it. Returns null once
		/// the client closes its end. Needs an inbound mode and a completed WaitForClientToConnect.
		/// </summary>
		public string ReadMessageFromPipe()
		{
			string ret = this.pipeStreamReader.ReadLine();

			return ret;
		}

		public void WriteToPipe(string message)
		{
			// Flush pushes the text out of the StreamWriter buffer so the client receives it at
			// once instead of when the buffer fills.
			this.pipeStreamWriter.Write(message);
			this.pipeStreamWriter.Flush();
		}

		public void WriteToPipeWithLineFeed(string message)
		{
			// The appended \n lets a reader that reads line by line, such as ReadMessageFromPipe,
			// see where each message ends.
			this.pipeStreamWriter.Write(message+"\n");
			this.pipeStreamWriter.Flush();
		}

		
		#region IDisposable Members

		public void Dispose()
		{
			// Delegates to ClosePipe, so a using block releases both the streams and the pipe
			// handle.
			this.ClosePipe();
		}

		#endregion
		
		/// <summary>
		/// Each step clears its field afterwards, so a second call, such as Dispose after
		/// ClosePipe, skips whatever is already released.
		/// </summary>
		public void ClosePipe()
		{
			if(this.pipeStreamWriter != null)
			{
				// The writer is closed first so its buffered text is flushed before the shared
				// FileStream is closed beneath it.
				this.pipeStreamWriter.Close();
				this.pipeStreamWriter = null;
			}
			if(this.pipeStreamReader != null)
			{
				this.pipeStreamReader.Close();
				this.pipeStreamReader = null;
			}
			if(this.pipeFileStream != null)
			{
				this.pipeFileStream.Close();
				this.pipeFileStream = null;
			}

			if((System.IntPtr)this.handlePipe != INVALID_HANDLE_VALUE)
			{
				// Waits until the client has read all written data, so the disconnect that follows
				// does not discard it.
				FlushFileBuffers(this.handlePipe);
				DisconnectNamedPipe(this.handlePipe);
				CloseHandle(this.handlePipe);
				// Marks the handle as released so this block runs only once per pipe.
				this.handlePipe = INVALID_HANDLE_VALUE;
			}
		}

		/// <summary>
		/// Impersonates the security settings of the pipe client, i.e. the security context of the calling thread is set to that of the pipe client.
		/// </summary>
		public void ImpersonateSecurityOfPipeClient()
		{
			Tracer.LogEntrance();

			// Requires a connected client. On success the thread keeps the client's identity until
			// RevertSecurityContextToSelf is called.
			int result = NamedPipeServer.ImpersonateNamedPipeClient(this.handlePipe);

			if(Tracer.Enabled)
				Tracer.Log("Result from ImpersonateNamedPipeClient is {0}", result.ToString());

			if(result == 0)
			{
				int error = Marshal.GetLastWin32Error();
				
				// The Win32 code reaches only this trace, which depends on the switch; the thrown
				// exception carries no code.
				Trace.WriteLineIf(NamedPipeServer.caltaFenDebugLevel.TraceInfo, "An error occured when impersonating the client pipe, the errorcode is " + error);
				throw new NamedPipeException();
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// Reverts the security context of the calling thread to that of the thread before ImpersonateSecurityOfPipeClient was called.
		/// </summary>
		public void RevertSecurityContextToSelf()
		{
			// Ends impersonation on the calling thread. A zero result throws a NamedPipeException,
			// and the error code appears only in the trace.
			int result = NamedPipeServer.RevertToSelf();
			
			if(result == 0)
			{
				int error = Marshal.GetLastWin32Error();

				Trace.WriteLineIf(NamedPipeServer.caltaFenDebugLevel.TraceInfo, "An error occured when connecting to the pipe, the errorcode is " + error);
				throw new NamedPipeException();
			}
		}
	}

	/// <summary>
	/// Represents an exception, which happenend during some named pipe operation.
	/// </summary>
	public class NamedPipeException : ApplicationException
	{
		/// <summary>
		/// Carries no message or inner exception, so callers learn only that a pipe operation
		/// failed.
		/// </summary>
		public NamedPipeException()
		{

		}
	}
}
