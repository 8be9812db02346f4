using Microsoft.Win32;

namespace DalnoVik.Settings {
	/// <summary>
	/// None of these methods dispose the root hive keys they open.
	/// </summary>
	public static class RegistryWrapper {
		/// <summary>
		/// Sets the currentuser registry to the specified keypath.
		/// </summary>
		/// <param name="keyPath">The key path.</param>
		/// <param name="valueName">Name of the value.</param>
		/// <param name="valueData">The value data.</param>
		public static void SetUserRegistryValue(string keyPath,
											string valueName,
											object valueData) {
			RegistryKey registryKey = Registry.CurrentUser;
			RegistryKey subKey = registryKey.OpenSubKey(keyPath,
														true);
			try {
				if (subKey == null) {
					// CreateSubKey opens the key for writing, so a key it creates can be written
					// at once.
					subKey = registryKey.CreateSubKey(keyPath);
				}
				subKey.SetValue(valueName,
								valueData);
			} finally {
				subKey.Close();
			}
		}

		/// <summary>
		/// This retrieves the value that the current user has first preference,
		/// if no value is set, we then retrieve the default machine value
		/// </summary>
		/// <param name="keyPath">this is the path where we will look for this value</param>
		/// <param name="valueName">this is the name of the value where we store our config</param>
		/// <returns>object representing value - null if not present</returns>
		public static object GetRegistryValueFromUserOrMachine(string keyPath,
																string valueName,
																object defaultValue) {

			object registryValue = null;

			// Look for user value
			RegistryKey registryKey = Registry.CurrentUser;
			RegistryKey subKey = null;
			subKey = registryKey.OpenSubKey(keyPath,
											false);
			if (subKey != null) {
				try {
					// A user value of any type wins, even if it is not the expected type.
					registryValue = subKey.GetValue(valueName);
				} finally {
					subKey.Close();
					subKey = null;
					registryKey.Close();
				}
			}

			// Look for machine value
			if (registryValue == null) {
				registryKey = Registry.LocalMachine;
				subKey = registryKey.OpenSubKey(keyPath);
				if (subKey != null) {
					try {
						try {
							// The machine value falls back to defaultValue, and a read error also
							// leaves the default in place.
							registryValue = subKey.GetValue(valueName,
															defaultValue);
						} catch {
							// Don't want to throw here as then windows startup will be hosed!!
						}
					} finally {
						subKey.Close();
						subKey = null;
						registryKey.Close();
					}
				}
			}

			if (registryValue == null) {
				return defaultValue;
			} else {
				return registryValue;
			}
		}

		public static object GetRegistryValueFromUserOrMachine(string keyPath,
																string valueName) {

			return GetRegistryValueFromUserOrMachine(keyPath,
													valueName,
													null);
		}

		public static object ReadComputerRegistryPolicy(string keyPath,
															string valueName,
															object defaultValue) {

			object value = null;

			// Look for value under the Local Machine -> Software -> Policies key
			
			RegistryKey key = Registry.LocalMachine;
			RegistryKey subkey = null;
			// The policy hive is read first so that Group Policy overrides the plain machine
			// setting.
			subkey = key.OpenSubKey("Software\\Policies\\" + keyPath,
										false);

			if (subkey != null) {
				try {
					value = subkey.GetValue(valueName);
				} finally {
					subkey.Close();
					subkey = null;
					key.Close();
				}
			}

			// If policy doesn't exist under the policies key, try Local Machine -> Software key)
			if (value == null) {
				key = Registry.LocalMachine;
				// The fallback looks under HKLM\Software with the same relative keyPath.
				subkey = key.OpenSubKey("Software\\" + keyPath);

				if (subkey != null) {
					try {
						try {
							value = subkey.GetValue(valueName,
															defaultValue);
						} catch {
							// Don't want to throw here as then Cpad startup will be hosed!!
						}
					} finally {
						subkey.Close();
						subkey = null;
						key.Close();
					}
				}
			}

			if (value == null) {
				return defaultValue;
			} else {
				return value;
			}
		}
	}
}
