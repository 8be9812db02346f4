using Microsoft.Win32;

namespace DalnoVik.RegistryHelper
{
    public class RegistryHelper
    {
		private RegistryHelper() {}

		public static void SetUserRegistryValue(string keyPath, string valueName, object valueData)
		{
			// We want to open the Hkey current user
			RegistryKey HKCU = Registry.CurrentUser;

			RegistryKey data = HKCU.OpenSubKey(keyPath, true);

			try
			{
				// If the sub key do not exist at the moment, create it...
				if (data == null)
				{
					data = HKCU.CreateSubKey(keyPath);
				}

				data.SetValue(valueName, valueData);
			}
			finally
			{
				data.Close();
			}
		}

		public static object GetRegistryValueFromUserOrMachine(string keyPath, string valueName, object defaultValue)
		{
			// This variable will hold the value returned
			object retVal = null;

			// First we check in the user space of the registry
			RegistryKey HKCU = Registry.CurrentUser;

			RegistryKey data = null;

			data = HKCU.OpenSubKey(keyPath, false);
			if (data != null)
			{
				try
				{
					retVal = data.GetValue(valueName);
				}
				finally
				{
					data.Close();
					data = null;
					HKCU.Close();
				}
			}

			// We return if we got a value...
			if (retVal == null)
			{
				// Here we check the machine configuration if it did not exist in user space

				RegistryKey HKLM = Registry.LocalMachine;

				data = HKLM.OpenSubKey(keyPath);

				if (data != null)
				{
					try
					{
						retVal = data.GetValue(valueName, defaultValue);
					}
					catch
					{
					}
					finally
					{
						data.Close();
						data = null;
						HKLM.Close();
					}
				}
			}

			// That we will return if nothing else was found
			if (retVal == null)
			{
				retVal = defaultValue;
			}

			return retVal;
		}

		public static object GetRegistryValueFromUserOrMachine(string keyPath, string valueName)
		{
			return GetRegistryValueFromUserOrMachine(keyPath, valueName, null);
		}
	}
}
