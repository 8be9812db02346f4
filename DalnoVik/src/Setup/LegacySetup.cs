using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using DalnoVik.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace DalnoVik.Setup
{
	public class LegacySetup
	{
		public LegacySetup()
		{

		}

		public int Install	( string pathToPackage, string commandLine, System.TimeSpan maximumTimeAllowed )
		{
			return Install(pathToPackage, commandLine, maximumTimeAllowed, false);
		}

		public int Install	( string pathToPackage, string commandLine, System.TimeSpan maximumTimeAllowed, bool accessDesktop )
		{
			Tracer.LogEntrance();
			int retVal = RunExecutable(pathToPackage, commandLine, maximumTimeAllowed, accessDesktop);
			Tracer.LogExit();
			return retVal;
		}

		public int Uninstall	( string pathToPackage, string commandLine, System.TimeSpan maximumTimeAllowed )
		{
			return Uninstall(pathToPackage, commandLine, maximumTimeAllowed, false);
		}

		public int Uninstall	( string pathToPackage, string commandLine, System.TimeSpan maximumTimeAllowed, bool accessDesktop )
		{
			Tracer.LogEntrance();
			int retVal = RunExecutable(pathToPackage, commandLine, maximumTimeAllowed, accessDesktop);
			Tracer.LogExit();
			return retVal;
		}

		/// <summary>
		/// Runs the executable specified by pathToPackage and waits for the process to finish.
		/// </summary>
		/// <param name="pathToPackage">The path to the executable to run</param>
		/// <param name="commandLine">The commands passed to the executable</param>
		/// <param name="maximumTimeAllowedToRun">The maximum time to wait for the process to finish.</param>
		/// <returns>The exit code of the executable.</returns>
		private int RunProcess(string pathToPackage, string commandLine, TimeSpan maximumTimeAllowedToRun)
		{
			/*
			 * Why bother with this if there's a .WaitForExit(Timespan) method in Process?
			 * 
			 * Setup packages (like isi.exe) are typically executed in a context where no one will interact with the screen (like the logon screen). Innosetup is an example
			 * of a package that will not allow it's UI to be visible/accessible. The bad thing about this is that the setup process will hang forever, unless someone
			 * makes an attempt to interact with it (first thought: do they call Focus()? OnKeyPress()? IsVisible()?). Because of this, we cannot use .WaitForExit(Timespan) because
			 * it extensively hogs the processor. Instead, we use this workaround to it by polling the process to see if it has exited. If the maximum time has been used and the 
			 * process has not yet exited, we conclude that the process should have finished but didn't. Normally we would just kill the process at that point, but since the
			 * process might be capable of producing a reasonable exit code, I've recluded from doing so and instead just throw an exception, which other methods of this
			 * assembly can handle appropriately.
			*/

			Tracer.LogEntrance();
	
			if (!File.Exists(pathToPackage))
			{
				if (Tracer.Enabled)
				{
					Tracer.Log("Unable to find the file");
				}
				throw new Exception("Unable to find the file '" + pathToPackage + "'");
			}

			Process process = new Process();
			process.StartInfo = new ProcessStartInfo(pathToPackage, commandLine);
			process.StartInfo.UseShellExecute = false;
			process.StartInfo.ErrorDialog = false;
			DirectoryInfo parent = new FileInfo(pathToPackage).Directory;
			process.StartInfo.WorkingDirectory = parent.FullName;
			if (Tracer.Enabled)
			{
				Tracer.Log("Working directory is '{0}'.", process.StartInfo.WorkingDirectory);
			}
			parent = null;

			DateTime startTime = DateTime.Now;
			if (Tracer.Enabled)
			{
				Tracer.Log("Starting Process '" + pathToPackage + "'");
			}
			bool success = process.Start();
			if (!success)
			{
				if (Tracer.Enabled)
				{
					Tracer.Log("Unable to start the process");
				}
				throw new Exception("Unable to start the process '" + pathToPackage + "' with the parameters '" + commandLine + "'");
			}

			TimeSpan timeSpentWaitingForProcessToFinish = new TimeSpan();
			while(true)
			{
				if (process.HasExited == true)
				{
					if (Tracer.Enabled)
					{
						Tracer.Log("The Process has finished");
					}
					break;
				}
				else
				{
					if (Tracer.Enabled)
					{
						Tracer.Log("Waiting for process to finish");
					}
				}
				System.Threading.Thread.Sleep(5000);   // 5 sec 
				timeSpentWaitingForProcessToFinish = (DateTime.Now - startTime);
				if (Tracer.Enabled)
				{
					Tracer.Log("Process has been running for " + timeSpentWaitingForProcessToFinish.Minutes.ToString() + " minutes");
				}

				if (timeSpentWaitingForProcessToFinish >= maximumTimeAllowedToRun)
				{
					break;
				}
			}

			if (process.HasExited == false)
			{
				if (Tracer.Enabled)
				{
					Tracer.Log("The process did not finish in time, an exception will be thrown");
				}
				throw new Win32Exception(1604,string.Format("The setup process did not finished within the {0} minutes time limit.", ((long)maximumTimeAllowedToRun.TotalMinutes).ToString()));
			}
			if (Tracer.Enabled)
			{
				Tracer.Log("Process finished.");
			}
			int retval = process.ExitCode;
			if (Tracer.Enabled)
			{
				Tracer.Log("Exit code is " + retval.ToString());
			}
			Tracer.LogExit();
			return retval;
		}
		
		/// <summary>
		/// Runs the executable specified by pathToExecutable and waits for the process to finish.
		/// </summary>
		/// <param name="pathToExecutable">The path to the executable to run</param>
		/// <param name="commandLine">The commands passed to the executable</param>
		/// <param name="maximumTimeAllowedToRun">The maximum time to wait for the process to finish.</param>
		/// <param name="accessDesktop">Whether the process is started on the interactive desktop.</param>
		/// <returns>The exit code of the executable.</returns>
		private int RunExecutable(string pathToExecutable, string commandLine, TimeSpan maximumTimeAllowedToRun, bool accessDesktop)
		{
			Tracer.LogEntrance();
			pathToExecutable = Environment.ExpandEnvironmentVariables(pathToExecutable);

			if (!File.Exists(pathToExecutable))
			{
				if (Tracer.Enabled)
				{
					Tracer.Log("Unable to find the file");
				}
				throw new FileNotFoundException(String.Format("Unable to find the file '{0}", pathToExecutable));
			}

			DirectoryInfo parent = new FileInfo(pathToExecutable).Directory;
			string workingDirectory = parent.FullName;
			if (Tracer.Enabled)
			{
				Tracer.Log("Working directory is '{0}'.", workingDirectory);
			}
			parent = null;

			commandLine = Environment.ExpandEnvironmentVariables(commandLine);

			Win32.ProcessInformation  procInfo =  new Win32.ProcessInformation();
			Win32.StartUpInfo startUpInfo = new Win32.StartUpInfo();
			startUpInfo.cb = Marshal.SizeOf(startUpInfo);
			if (Tracer.Enabled)
			{
				Tracer.Log("Access desktop is set to '{0}'", accessDesktop.ToString());
			}
			if (accessDesktop == true)
            {
                startUpInfo.lpDesktop = "winsta0\\default";
            }
			else
            {
                startUpInfo.lpDesktop = null;
			}
            startUpInfo.dwFlags = (uint)0x00000081;
			startUpInfo.wShowWindow = 1;

			int success = 0;
			//Need to quote the executable before appending the command line, to avoid problems with whitespaces in the path to the executable.
			success = Win32.CreateProcess(null, String.Format("\"{0}\" {1}", pathToExecutable, commandLine)
				, (IntPtr)0
				, (IntPtr)0
				, false
				, 0
				, (IntPtr)0
				, workingDirectory
				, ref startUpInfo
				, ref procInfo);

			int exitCode = 0;
			if (success == 0)
			{
				exitCode = Marshal.GetLastWin32Error();
			}
			else
			{
				try
				{
					success = Win32.WaitForSingleObject(procInfo.hProcess, (uint)maximumTimeAllowedToRun.TotalMilliseconds);
					if (success == 258)
					{
						if (Tracer.Enabled)
						{
							Tracer.Log("The wait timed out, before the process was finished.");
						}
						throw new Win32Exception(1604,string.Format("The setup process did not finished within the {0} minutes time limit.", ((long)maximumTimeAllowedToRun.TotalMinutes).ToString()));
					}
					Win32.GetExitCodeProcess(procInfo.hProcess, out exitCode);
				}
				finally
				{
					Win32.CloseHandle(procInfo.hThread);
					Win32.CloseHandle(procInfo.hProcess);
				}
			}
			if (Tracer.Enabled)
			{
				Tracer.Log("Exit code is '{0}'", exitCode);
			}
			Tracer.LogExit();
			return exitCode;
		}
		private class Win32
		{
			private Win32 () {}
			[StructLayout(LayoutKind.Sequential)] 
			public struct ProcessInformation 
			{
				public IntPtr hProcess; 
				public IntPtr hThread;
				public UInt32 dwProcessId;
				public UInt32 dwThreadId;
			} 
	
			[StructLayout(LayoutKind.Sequential)]
			public struct StartUpInfo 
			{ 
				public Int32 cb; 
				[MarshalAs(UnmanagedType.LPTStr)] 
				public String lpReserved; 
				[MarshalAs(UnmanagedType.LPTStr)] 
				public String lpDesktop; 
				[MarshalAs(UnmanagedType.LPTStr)]
				public String lpTitle; 
				public UInt32 dwX; 
				public UInt32 dwY; 
				public UInt32 dwXSize; 
				public UInt32 dwYSize; 
				public UInt32 dwXCountChars; 
				public UInt32 dwYCountChars; 
				public UInt32 dwFillAttribute; 
				public UInt32 dwFlags; 
				public Int16 wShowWindow; 
				public Int16 cbReserved2; 
				public IntPtr lpReserved2; 
				public IntPtr hStdInput; 
				public IntPtr hStdOutput; 
				public IntPtr hStdError;
			}
			private const int NORMAL_PRIORITY_CLASS = 0x00000020;
	
			[DllImport("kernel32.dll", CharSet=CharSet.Unicode, SetLastError=true) ]  
			public static extern int CreateProcess ( 
				[MarshalAs(UnmanagedType.LPTStr)] string lpApplicationName, 
				[MarshalAs(UnmanagedType.LPTStr)] string lpCommandLine, 
				IntPtr lpProcessAttributes, 
				IntPtr lpThreadAttributes, 
				[MarshalAs(UnmanagedType.Bool)] bool bInheritHandles, 
				[MarshalAs(UnmanagedType.U4)] int dwCreationFlags, 
				IntPtr lpEnvironment, 
				[MarshalAs(UnmanagedType.LPTStr)] string lpCurrentDirectory, 
				ref StartUpInfo lpStartUpInfo, ref ProcessInformation lpProcessInformation);
	
							
			[DllImport("kernel32.dll",CharSet=CharSet.Unicode, SetLastError=true)]  
			public static extern int WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);
					

			[DllImport("kernel32.dll",CharSet=CharSet.Unicode, SetLastError=true)]  
			public static extern int CloseHandle(IntPtr hObject);
	
			[DllImport("kernel32.dll",CharSet=CharSet.Unicode, SetLastError=true)]  
			public static extern int GetExitCodeProcess(IntPtr hProcess, out int lpExitCode);
		}
	}
}
