/*
 * Connects to an existing named pipe on the local machine through CreateFile and wraps the raw
 * handle in a FileStream with UTF-16 text writer and reader. The open mode passed to the
 * constructor decides which access rights are requested and whether a writer, a reader or both are
 * made; the default is write-only. Each write is flushed at once, and ClosePipe releases the
 * wrappers before closing the handle itself. The public enums and P/Invoke declarations expose the
 * matching Win32 constants and calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace DalnoVik.Net.NamedPipes {
    public class NamedPipeClient : IDisposable {
		
        public enum CreationDisposition : int { CREATE_NEW = 1, CREATE_ALWAYS = 2, OPEN_EXISTING = 3, OPEN_ALWAYS = 4,TRUNCATE_EXISTING = 5 }
		
        /// <summary>
        /// Access mask bits for CreateFile; the connect code starts from QueryDeviceOnly (zero) and
        /// ORs in GENERIC_READ and GENERIC_WRITE as the open mode requires.
        /// </summary>
        public enum DesiredAccess : uint {
            QueryDeviceOnly=0x00000000,
            GENERIC_READ = 0x80000000,
            GENERIC_WRITE = 0x40000000,
            GENERIC_EXECUTE = 0x20000000,
            GENERIC_ALL = 0x10000000,
            DELETE = 0x10000,
            READ_CONTROL = 0x20000,
            WRITE_DAC = 0x40000,
            WRITE_OWNER = 0x80000,
            SYNCHRONIZE = 0x100000,
            STANDARD_RIGHTS_REQUIRED = 0xF0000,
            STANDARD_RIGHTS_READ = READ_CONTROL,
            STANDARD_RIGHTS_WRITE = READ_CONTROL,
            STANDARD_RIGHTS_EXECUTE = READ_CONTROL,
            STANDARD_RIGHTS_ALL = 0x1F0000,
            SPECIFIC_RIGHTS_ALL = 0xFFFF,
            ACCESS_SYSTEM_SECURITY = 0x1000000,
            MAXIMUM_ALLOWED = 0x2000000,
		}

		/// <summary>
		/// Passed as the flags-and-attributes argument of CreateFile, where the connect code uses
		/// None; the SECURITY_ levels are shifted left 16 bits, for example 2 &lt;&lt; 16 =
		/// 0x20000, placing them above the attribute bits, which reach only 0x4000.
		/// </summary>
		public enum FlagsAndAttributes : uint {
			None = 0,
			FILE_ATTRIBUTE_READONLY = 0x1,
			FILE_ATTRIBUTE_HIDDEN = 0x2,
			FILE_ATTRIBUTE_SYSTEM = 0x4,
			FILE_ATTRIBUTE_ARCHIVE = 0x20,
			FILE_ATTRIBUTE_NORMAL = 0x80,
			FILE_ATTRIBUTE_TEMPORARY = 0x100,
			FILE_ATTRIBUTE_OFFLINE = 0x1000,
			FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 0x2000,
			FILE_ATTRIBUTE_ENCRYPTED = 0x4000,
			FILE_FLAG_WRITE_THROUGH = 0x80000000,
			FILE_FLAG_OVERLAPPED = 0x40000000,
			FILE_FLAG_NO_BUFFERING = 0x20000000,
			FILE_FLAG_RANDOM_ACCESS = 0x10000000,
			FILE_FLAG_SEQUENTIAL_SCAN = 0x8000000,
			FILE_FLAG_DELETE_ON_CLOSE = 0x4000000,
			FILE_FLAG_BACKUP_SEMANTICS = 0x2000000,
			FILE_FLAG_POSIX_SEMANTICS = 0x1000000,
			FILE_FLAG_OPEN_REPARSE_POINT = 0x200000,
			FILE_FLAG_OPEN_NO_RECALL = 0x100000,
			SECURITY_ANONYMOUS = (0 << 16),
			SECURITY_IDENTIFICATION = (1 << 16),
			SECURITY_IMPERSONATION = (2 << 16),
			SECURITY_DELEGATION = (3 << 16),
			SECURITY_CONTEXT_TRACKING = 0x40000,
			SECURITY_EFFECTIVE_ONLY = 0x80000,
        }

        public enum PipeEndFlags : uint {
            PIPE_CLIENT_END = 0x00000000,
            PIPE_SERVER_END = 0x00000001,
        }

        public enum PipeMode : uint {
            PIPE_TYPE_READ_BYTE_WRITE_BYTE = 0x00000000,
            PIPE_TYPE_READ_BYTE_WRITE_MESSAGE = 0x00000004,
            PIPE_TYPE_READ_MESSAGE_WRITE_BYTE = 0x00000002,
            PIPE_TYPE_READ_MESSAGE_WRITE_MESSAGE = 0x00000004,
        }

        /// <summary>
        /// Bit 1 means inbound (read) and bit 2 outbound (write); DUPLEX is 3, both bits, and the
        /// connect code tests each bit separately.
        /// </summary>
        public enum PipeOpenMode : uint {
            PIPE_ACCESS_INBOUND = 0x00000001,
            PIPE_ACCESS_OUTBOUND = 0x00000002,
            PIPE_ACCESS_DUPLEX = 0x00000003,
        }
        public enum ShareMode {
            NotShared = 0x00, FILE_SHARE_READ = 0x01, FILE_SHARE_WRITE = 0x02, FILE_SHARE_DELETE = 0x04
        }
        #region Constants
        /// <summary>
        /// Value passed as nMaxInstances to CreateNamedPipe to allow any number of pipe instances.
        /// </summary>
        public const int PIPE_UNLIMITED_INSTANCES = 255;
        /// <summary>
        /// CreateFile signals failure with -1 rather than zero, so the returned handle is compared
        /// against this value.
        /// </summary>
        static readonly IntPtr INVALID_HANDLE_VALUE = (IntPtr) (-1);
        #endregion
        #region API functions
        /// <summary>
        /// SetLastError is true so Marshal.GetLastWin32Error can read the failure code right after
        /// the call.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint="CreateFile", SetLastError=true)]
        public static extern IntPtr CreateFile(string lpFileName, DesiredAccess dwDesiredAccess, ShareMode dwShareMode, IntPtr NoSecurityAttributes, CreationDisposition dwCreationDisposition,FlagsAndAttributes dwFlagsAndAttributes, IntPtr NoTemplateFile);
        [DllImport("Kernel32.dll", EntryPoint="CreateNamedPipe", SetLastError=true)]
        public static extern IntPtr CreateNamedPipe(string lpName, PipeOpenMode dwOpenMode, PipeMode dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, IntPtr NoSecurityAttributes);

        [DllImport("Kernel32.dll", EntryPoint="ConnectNamedPipe", SetLastError=true)]
        public static extern int ConnectNamedPipe(IntPtr hNamedPipe, IntPtr lpOverlapped);

        [DllImport("Kernel32.dll", EntryPoint="CloseHandle", SetLastError=true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("Kernel32.dll", EntryPoint="WaitNamedPipe", SetLastError=true)]
        private static extern bool WaitNamedPipe(string lpNamedPipeName, uint nTimeOut);

        [DllImport("Kernel32.dll", EntryPoint="SetNamedPipeHandleState", SetLastError=true)]
        public static extern int SetNamedPipeHandleState(IntPtr hNamedPipe, PipeMode dwPipeMode, IntPtr lpMaxCollectionCount, IntPtr lpCollectDataTimeout);

        [DllImport("Advapi32.dll", EntryPoint="ImpersonateNamedPipeClient", SetLastError=true)]
        public static extern int ImpersonateNamedPipeClient(IntPtr hNamedPipe);

        [DllImport("Advapi32.dll", EntryPoint="RevertToSelf", SetLastError=true)]
        public static extern int RevertToSelf();

        [DllImport("Advapi32.dll", EntryPoint="GetUserName", SetLastError=true)]
        public static extern int GetUserName(System.Text.StringBuilder lpBuffer, int size);

        [DllImport("Kernel32.dll", EntryPoint="ConvertStringSidToSid", SetLastError=true)]
        public static extern int ConvertStringSidToSid(string StringSid, IntPtr Sid);
		#endregion

        public IntPtr HandlePipe { get { return handlePipe; } }
        public string PipeName { get { return pipeName; } }
		public FileStream PipeFileStream { get { return pipeFileStream; } }
        public StreamReader PipeReader { get { return pipeReader; } }
        public StreamWriter PipeBinaryWriter { get { return pipeBinaryWriter; } }
		/// <summary>
		/// Write-only connection by default.
		/// </summary>
		public NamedPipeClient(string pipeName) : this(pipeName, PipeOpenMode.PIPE_ACCESS_OUTBOUND ) { }		
		/// <summary>
		/// Connects inside the constructor, so a missing pipe or refused access throws
		/// NamedPipeException and no object is returned.
		/// </summary>
		public NamedPipeClient(string pipeName, PipeOpenMode openMode) {
            this.openMode = openMode;
			ConnectToNamedPipe(pipeName);
		}
		
        #region Privates		
        PipeOpenMode openMode;
        IntPtr handlePipe;
        string pipeName;
		FileStream pipeFileStream;
        StreamReader pipeReader;
        StreamWriter pipeBinaryWriter;
		
        void ConnectToNamedPipe(string namedPipeName) {
			Diagnostics.Tracer.LogEntrance();
            pipeName = namedPipeName;
            // Places the name in the local pipe namespace, so "example" becomes \\.\pipe\example;
            // PipeName therefore returns the full path.
            pipeName = @"\\.\pipe\" + PipeName;
            DesiredAccess desiredAccess = DesiredAccess.QueryDeviceOnly;
            FileAccess fileAccess = 0;
            // Trace: DUPLEX (3) passes both tests, giving GENERIC_READ | GENERIC_WRITE
            // (0xC0000000) and FileAccess.ReadWrite; the default OUTBOUND (2) gives only
            // GENERIC_WRITE and FileAccess.Write.
            if ((openMode & PipeOpenMode.PIPE_ACCESS_OUTBOUND) != 0) {
                desiredAccess |= DesiredAccess.GENERIC_WRITE;
                fileAccess |= FileAccess.Write;
            }
            if ((openMode & PipeOpenMode.PIPE_ACCESS_INBOUND) != 0) {  
                desiredAccess |= DesiredAccess.GENERIC_READ;
                fileAccess |= FileAccess.Read;
            }
			// Connect to named pipe
            handlePipe = CreateFile(pipeName, desiredAccess, 0, IntPtr.Zero,
                                                           CreationDisposition.OPEN_EXISTING,
                                                           FlagsAndAttributes.None, IntPtr.Zero);
            // With share mode 0 and OPEN_EXISTING, CreateFile only opens a pipe a server has
            // already created and fails instead of creating anything; the error code is read
            // straight away and only traced, not carried in the exception.
            if (handlePipe == INVALID_HANDLE_VALUE) {
                int errorCode = Marshal.GetLastWin32Error();
                if (Diagnostics.Tracer.Enabled)
                    Diagnostics.Tracer.Log("An error occured when connecting to the the pipe '" + pipeName + "', the error code is " + errorCode);
                throw new NamedPipeException();
            }
			// The FileStream below is built with ownsHandle false and a 500-byte buffer, so
			// closing it leaves the pipe handle open, and the reader and writer share that one
			// buffered stream.
			if (Diagnostics.Tracer.Enabled)
                Diagnostics.Tracer.Log("Named Pipe connected, handle is: '" + handlePipe + "'");
			// Open a filestream with read/write access
			pipeFileStream = new FileStream(handlePipe, fileAccess, false, 500);
			// Open a streamwriter to help writing to pipe
            if ((openMode & PipeOpenMode.PIPE_ACCESS_OUTBOUND) != 0)
			    pipeBinaryWriter = new StreamWriter(pipeFileStream, new UnicodeEncoding(false, false));
            // Both wrappers use little-endian UTF-16 without a byte-order mark, so each character
            // travels as two bytes; the reader exists only for inbound modes, the writer only for
            // outbound ones.
            if ((openMode & PipeOpenMode.PIPE_ACCESS_INBOUND) != 0)
                pipeReader = new StreamReader(pipeFileStream, new UnicodeEncoding(false, false));
			if (Diagnostics.Tracer.Enabled)
                Diagnostics.Tracer.Log("Binary Writer for Named Pipe connected is created");
			Diagnostics.Tracer.LogExit();
		}
        #endregion
		
        /// <summary>
        /// Needs an outbound mode, since the writer is null otherwise; Flush pushes the text
        /// through the writer and the stream buffer at once rather than leaving it buffered.
        /// </summary>
        public void WriteToPipe(string message) {
            pipeBinaryWriter.Write(message);
            pipeBinaryWriter.Flush();
        }
        /// <summary>
        /// Appends a single "\n", which goes out as two bytes in UTF-16 like every other character.
        /// </summary>
        public void WriteToPipeWithLineFeed(string message) {
            pipeBinaryWriter.Write(message + "\n"); 
            pipeBinaryWriter.Flush();
        }

        /// <summary>
        /// Closes the wrappers first so buffered writer data is flushed, then the stream; either
        /// wrapper may be null depending on the open mode.
        /// </summary>
        public void ClosePipe() {
            if (pipeBinaryWriter != null)
                pipeBinaryWriter.Close();
            if (pipeReader != null)
                pipeReader.Close();
            pipeFileStream.Close();
            // Needed because the FileStream was created without ownership of the handle and does
            // not close it.
            CloseHandle(handlePipe);
        }
        public void Dispose() {
            ClosePipe();
        }
        
        /// <summary>
        /// WaitNamedPipe with a 1 ms timeout returns true only when an instance of the pipe exists
        /// and is free to connect; it returns false when no such pipe exists or every instance
        /// stays busy.
        /// </summary>
        public static bool PipeExists(string pipeName) {
            pipeName = @"\\.\pipe\" + pipeName;
            return WaitNamedPipe(pipeName, 1);
        }

    }
}
