/*
 * Tests one registry value. The key at Path under the chosen Hive is opened read-only, the value
 * named Name is read as text, and CheckIfValueMatch compares it with Value using Operator. A
 * missing key or value makes the item false, and an unknown hive raises ArgumentException. For
 * HKEY_CURRENT_USER with a non-system user, that user's profile is loaded so the read reaches the
 * user's own registry, and it is unloaded afterwards. The five fields map one to one onto XML
 * attributes.
 */
using System;
using System.Xml;
using System.Security.Principal;
using DalnoVik.Diagnostics;
using DalnoVik.UserProfiles;

namespace DalnoVik.GroupPolicy.Targets
{
	public class RegistryTargetCriterionItem: TargetCriterionItemBase
	{
		/// <summary>
		/// Must be a full hive name such as HKEY_LOCAL_MACHINE; any other text falls to the default
		/// case and throws.
		/// </summary>
		public string Hive;
		public string Path;
		public string Name; 
		public string Operator;
		public string Value;

		/// <summary>
		/// Determines wether the item is satisfied.
		/// </summary>
		/// <param name="user">For user based criteria, the WindowsIdentity of the user, for system based critera, this will be a null reference.</param>
		/// <returns>Bolean indicating if the item is true.</returns>
		public override bool IsSatisfied(WindowsIdentity user)
		{
			Tracer.LogEntrance();
			bool returnBoolean = false;

			Microsoft.Win32.RegistryKey root = null;
			Microsoft.Win32.RegistryKey readKey = null;
			Profile userProfile = null;
			try
			{
				//  Finds the Hive
				switch (Hive)
				{
					case "HKEY_CLASSES_ROOT":
						root = Microsoft.Win32.Registry.ClassesRoot;
						break;
					case "HKEY_CURRENT_USER":
						// Without the profile load, the read would hit the registry of the account
						// running the process; a null or system identity uses that hive directly.
						if (user != null && user.IsSystem  == false)
						{
							if (Tracer.Enabled)
								Tracer.Log("This is a user Registry Key that is queried, it will be loaded.");
							userProfile = new Profile(user);
							userProfile.Load();
							root = userProfile.HkeyCurrentUserKey;
							if (Tracer.Enabled)
								Tracer.Log("The user profile is loaded.");
						}
						else
						{
							root = Microsoft.Win32.Registry.CurrentUser;
						}
						break;
					case "HKEY_CURRENT_CONFIG":
						root = Microsoft.Win32.Registry.CurrentConfig;
						break;
					case "HKEY_LOCAL_MACHINE":
						root = Microsoft.Win32.Registry.LocalMachine;
						break;
					case "HKEY_USERS":
						root = Microsoft.Win32.Registry.Users;
						break;
					default:
						if (Tracer.Enabled)
							Tracer.Log("An unsupported Hive was sent, hive name is {0}.", Hive);
						throw new System.ArgumentException(string.Format("An unsupported Hive was sent, hive name is {0}.", Hive), "Hive");
				}

				//  Try to access the registry key.
				if (Tracer.Enabled)
					Tracer.Log("Root to be opened is '{0}' with subkey '{1}'.", root.Name, Path);
				// OpenSubKey returns null when the path does not exist, which makes the item
				// false.
				readKey = root.OpenSubKey(Path, false);
				if (readKey != null)
				{
					string tempValue = null;
					if (Tracer.Enabled)
						Tracer.Log("Key opened, reading value '{0}'.", Name);
					try
					{
						// When the value is absent, GetValue returns the null default, so ToString
						// throws and the catch leaves the result false. Non-string data is
						// compared through its ToString text.
						tempValue = readKey.GetValue(Name, null, Microsoft.Win32.RegistryValueOptions.None).ToString();
					}
					catch(NullReferenceException)
					{
						if (Tracer.Enabled)
							Tracer.Log("The Value did not exist.");
						returnBoolean = false;
					}
					if (tempValue != null)
					{
						returnBoolean = CheckIfValueMatch(this.Operator, tempValue, this.Value, true);
					}
				}
				else
				{
					if (Tracer.Enabled)
						Tracer.Log("The Registry key did not exist.");
					returnBoolean = false;
				}
			}
			catch
			{
				// Errors are only traced here and rethrown unchanged; the finally block still
				// releases keys and profile.
				if (Tracer.Enabled)
					Tracer.Log("An error occurred while reading from the Registry, aborting operations.");
				throw;
			}
			finally
			{
				if (root != null)
				{
					root.Close();
				}
				if (readKey != null)
				{
					readKey.Close();
				}
				// The profile is unloaded last, after the keys that may point into its hive are
				// closed.
				if (userProfile != null)
				{
					userProfile.Unload();
				}
			}

			Tracer.LogExit();
			return returnBoolean;
		}

		public override void LoadFromXml(XmlElement xmlTargetCriterionItem)
		{
			// Every attribute is read whether or not it is present, unlike the BIOS item.
			Hive	= xmlTargetCriterionItem.GetAttribute("RegistryHive");
			Path	= xmlTargetCriterionItem.GetAttribute("RegistryKeyPath");
			Name	= xmlTargetCriterionItem.GetAttribute("RegistryKeyName");
			Operator= xmlTargetCriterionItem.GetAttribute("Operator");
			Value	= xmlTargetCriterionItem.GetAttribute("RegistryKeyValue");
		}
    
		public override void SaveToXml(XmlDocument xmlDocument, XmlElement xmlTargetCriterionItem)
		{
			xmlTargetCriterionItem.SetAttribute("RegistryHive", this.Hive);
			xmlTargetCriterionItem.SetAttribute("RegistryKeyPath", this.Path);
			xmlTargetCriterionItem.SetAttribute("RegistryKeyName", this.Name);
			xmlTargetCriterionItem.SetAttribute("Operator", this.Operator);
			xmlTargetCriterionItem.SetAttribute("RegistryKeyValue", this.Value);
		}

		public override string ToString()
		{
			// Example: Name "Build", Operator "op", Value "7" gives "Build op 7".
			return this.Name+" "+this.Operator+" "+this.Value;
		}
  
	}
}
