using System;
using Microsoft.Win32;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// The scan settings edited on Panel6Options. Each one is an HKCU value under
	/// Program.ADJRegistryRoot, read on every get and written on every set.
	/// </summary>
	internal static class SettingsManager
	{
		/// <summary>
		/// How many objects are scanned at the same time (the scan semaphore's size).
		/// </summary>
		public static int ThreadCount
		{
			get { return GetValue("ThreadCount", 10); }
			set { SetValue("ThreadCount", value); }
		}

		/// <summary>
		/// How often a DC is tried before it counts as failed. It is at least 1, because the retry
		/// loop in PropertyScannerBase.OpenObjectInAd never ends otherwise.
		/// </summary>
		public static int DcRetryCount
		{
			get { return Math.Max(GetValue("DcRetryCount", 3), 1); }
			set { SetValue("DcRetryCount", Math.Max(value, 1)); }
		}

		public static bool ConnectToOfflineComputers
		{
			get { return GetValue("ConnectToOfflineComputers", 0) != 0; }
			set { SetValue("ConnectToOfflineComputers", value ? 1 : 0); }
		}

		/// <summary>
		/// The "Logging" value Program.LoggingActivated reads at start-up. It is stored as the
		/// string "1" or "0", so a change takes effect at the next start.
		/// </summary>
		public static bool Logging
		{
			get { return Program.LoggingActivated; }
			set { SetValue("Logging", value ? "1" : "0"); }
		}

		/// <summary>
		/// A missing key, a missing value or a value that is not a number gives the default.
		/// </summary>
		private static int GetValue(string name, int defaultValue)
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(Program.ADJRegistryRoot);
			if (key == null)
			{
				return defaultValue;
			}
			try
			{
				return int.Parse(key.GetValue(name, defaultValue).ToString().Trim());
			}
			catch
			{
				return defaultValue;
			}
			finally
			{
				key.Close();
			}
		}

		private static void SetValue(string name, object value)
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(Program.ADJRegistryRoot);
			try
			{
				key.SetValue(name, value);
			}
			finally
			{
				key.Close();
			}
		}
	}
}
