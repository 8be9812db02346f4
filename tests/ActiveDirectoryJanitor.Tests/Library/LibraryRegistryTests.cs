// Tests for DalnoVik's registry settings over Mono's registry: RegistryWrapper (Settings/RegistryWrapper.cs) and
// GuiPersistance (Gui/GuiPersistance.cs) with RegistryHelper. They use their own keys under Software\DalnoVikTests and delete them.
using System;
using System.Windows.Forms;
using DalnoVik.Gui;
using DalnoVik.Settings;
using Microsoft.Win32;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// Dispose resets the persistence root and deletes the user, machine and policy keys, so each
	/// theory row starts with none of them. The machine keys need write access to LocalMachine.
	/// </summary>
	public class LibraryRegistryTests : IDisposable
	{
		const string Key = @"Software\DalnoVikTests";

		public void Dispose()
		{
			GuiPersistance.InitializeGuiPersistance("");
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
			Registry.LocalMachine.DeleteSubKeyTree(Key, false);
			Registry.LocalMachine.DeleteSubKeyTree(@"Software\Policies\DalnoVikTests", false);
		}

		/// <summary>
		/// Creates the key even when value is null, so a null row tests a machine key that exists
		/// without a Mode value.
		/// </summary>
		static void SetMachineValue(string keyPath, string value)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
			{
				if (value != null)
				{
					key.SetValue("Mode", value);
				}
			}
		}

		// null: no user key / a machine key without the value.
		[Theory]
		[InlineData("user", "machine", "user")]
		[InlineData(null, "machine", "machine")]
		[InlineData(null, null, "default")]
		public void UserValueWinsOverMachineValueOverDefault(string user, string machine, string expected)
		{
			if (user != null)
			{
				RegistryWrapper.SetUserRegistryValue(Key + @"\Wrapper", "Mode", user);
			}
			SetMachineValue(Key + @"\Wrapper", machine);

			Assert.Equal(expected, RegistryWrapper.GetRegistryValueFromUserOrMachine(Key + @"\Wrapper", "Mode", "default"));
		}

		[Theory]
		[InlineData("policy", "machine", "policy")]
		[InlineData(null, "machine", "machine")]
		[InlineData(null, null, "default")]
		public void PolicyWinsOverMachineValueOverDefault(string policy, string machine, string expected)
		{
			if (policy != null)
			{
				SetMachineValue(@"Software\Policies\DalnoVikTests", policy);
			}
			SetMachineValue(Key, machine);

			Assert.Equal(expected, RegistryWrapper.ReadComputerRegistryPolicy("DalnoVikTests", "Mode", "default"));
		}

		[Fact]
		public void GuiPersistanceStoresValuesUnderItsRootAndSubPath()
		{
			GuiPersistance.InitializeGuiPersistance(Key);

			// "\Menues\" lands in the Menues key under the root, and LoadValue finds it again with
			// "Menues". The missing Height gives back the default 7.
			GuiPersistance.SaveValue(@"\Menues\", "Width", 640);

			Assert.Equal(640, Registry.CurrentUser.OpenSubKey(Key + @"\Menues").GetValue("Width"));
			Assert.Equal(640, GuiPersistance.LoadValue("Menues", "Width", 0));
			Assert.Equal(7, GuiPersistance.LoadValue("Menues", "Height", 7));
		}

		[Fact]
		public void FormStateRestoresTheSavedSize()
		{
			GuiPersistance.InitializeGuiPersistance(Key);
			using (Form form = new Form { Text = "Janitor", Width = 500, Height = 300 })
			{
				// The saved size is 500 by 300; after it is shrunk to 200 by 100, LoadFormState
				// brings back the saved size.
				GuiPersistance.SaveFormState(form);
				form.Width = 200;
				form.Height = 100;

				GuiPersistance.LoadFormState(form);

				Assert.Equal(500, form.Width);
				Assert.Equal(300, form.Height);
			}
		}
	}
}
