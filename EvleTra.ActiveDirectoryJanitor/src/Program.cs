/*
 * Starts the application by setting up logging, registry-backed GUI persistence and a trace file
 * under local application data, then runs FormMain until it closes. Tracing is switched on only
 * when the current user's Logging registry value is "1". CurrentScanOperation holds one shared
 * scan operation for the whole process.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class Program
	{
		public const string ADJRegistryRoot = @"Software\DalnoVik\Active Directory Janitor";
		private static ScanOperationBase scanOperation;
		public static string TraceFile;

		[STAThread]
		static void Main()
		{
			Logger.InitializeLogging("Active Directory Janitor");

			GuiPersistance.InitializeGuiPersistance(ADJRegistryRoot);

			//Create directory for trace-file if it doesn't exist
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\DalnoVik";
			if (!Directory.Exists(folder))
			{
				// The folder must exist before its path is handed to tracing as the log file
				// location.
				Directory.CreateDirectory(folder);
			}

			TraceFile = folder + @"\ActiveDirectoryJanitor.log";

			//Initialize tracing
			Tracer.InitializeTracing(LoggingActivated, TraceFile);
			Tracer.LogEntrance();

			Application.EnableVisualStyles();
            Application.Run(new FormMain());

			Tracer.LogExit();
		}

		public static ScanOperationBase CurrentScanOperation
		{
			get { return scanOperation; }
			set { scanOperation = value; }
		}

		internal static bool LoggingActivated
		{
			get
			{
				bool res = false;
				RegistryKey baseKey = Registry.CurrentUser;
				RegistryKey rk = null;

				//Check if Software\DalnoVik\Active Directory Janitor exists
				rk = baseKey.OpenSubKey(ADJRegistryRoot);
				if (rk != null)
				{
					try
					{
						// A missing Logging value makes GetValue return null, so ToString throws
						// and the empty catch leaves the result false; " 1 " counts as on, "true"
						// does not.
						string s = rk.GetValue("Logging").ToString().Trim();
						res = s == "1";
					}
					catch { }
					finally
					{
						// Closes the key whether or not reading the value succeeded.
						rk.Close();
					}
				}

				return res;
			}
		}
	}
}
