// Tests for DalnoVik's MenuManager (Gui/DalnoVik.Gui.MenuManager.cs) and ThemeManager (Gui/DalnoVik.Gui.ThemeManager.cs).
// They need an X display (run under xvfb-run); LockWindowUpdate reaches the stand-in libwinapi.so. Settings go under Software\DalnoVikTests.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DalnoVik.Gui;
using Microsoft.Win32;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// Each test initializes GuiPersistance at the test key in the constructor. Dispose clears
	/// ThemeManager's private currentTheme field, resets the persistence root and deletes the key.
	/// xUnit creates a new instance for each test, so every test starts without a theme or saved
	/// menu state.
	/// </summary>
	public class LibraryGuiTests : IDisposable
	{
		const string Key = @"Software\DalnoVikTests";
		static readonly FieldInfo currentTheme = typeof(ThemeManager).GetField("currentTheme", BindingFlags.NonPublic | BindingFlags.Static);

		public LibraryGuiTests()
		{
			GuiPersistance.InitializeGuiPersistance(Key);
		}

		public void Dispose()
		{
			currentTheme.SetValue(null, null);
			GuiPersistance.InitializeGuiPersistance("");
			Registry.CurrentUser.DeleteSubKeyTree(Key, false);
		}

		/// <summary>
		/// Collects MenuItemImageLink controls at any depth under the control, walking every child
		/// recursively.
		/// </summary>
		static List<MenuItemImageLink> Links(Control control)
		{
			List<MenuItemImageLink> links = new List<MenuItemImageLink>();
			foreach (Control child in control.Controls)
			{
				if (child is MenuItemImageLink)
				{
					links.Add((MenuItemImageLink)child);
				}
				links.AddRange(Links(child));
			}
			return links;
		}

		[Fact]
		public void CollapsedBoxStaysCollapsedInTheNextMenu()
		{
			using (Form form = new Form())
			{
				MenuManager first = new MenuManager("Main", form, delegate { }, null);
				first.AddMenuBox("Tasks", true).Collapse();

				MenuManager second = new MenuManager("Main", form, delegate { }, null);
				second.AddMenuBox("Tasks", true).AddMenuItem("scan", "Scan computers", "");
				second.Refresh();

				Assert.Equal(0, Registry.CurrentUser.OpenSubKey(Key + @"\Menues").GetValue("Main_Tasks_MenuExpanded"));
				Assert.Empty(Links(form));
			}
		}

		[Fact]
		public void ChosenThemeIsAnnouncedSavedAndRestored()
		{
			// Windows of other tests stay subscribed (FormMain never unsubscribes); only this test's handler listens here.
			FieldInfo handlers = typeof(ThemeManager).GetField("ThemeChangedEventHandler", BindingFlags.NonPublic | BindingFlags.Static);
			object others = handlers.GetValue(null);
			List<Theme> announced = new List<Theme>();
			// Replaces the static event delegate with this test's list only; finally puts the
			// earlier subscribers back.
			handlers.SetValue(null, (ThemeChangedDelegate)announced.Add);
			try
			{
				// Setting the theme announces it once. Clearing the field and calling Initialize
				// reloads the saved "Steel" and announces it again, which makes two entries.
				ThemeManager.CurrentTheme = ThemeManager.GetThemeByName("Steel");
				currentTheme.SetValue(null, null);
				ThemeManager.Initialize();
			}
			finally
			{
				handlers.SetValue(null, others);
			}

			Assert.Equal(new[] { "Steel", "Steel" }, announced.ConvertAll(t => t.Name));
			Assert.Equal("Steel", ThemeManager.CurrentTheme.Name);
		}

		[Fact]
		public void NextAndPreviousThemeWrapAround()
		{
			List<Theme> themes = ThemeManager.Themes;

			Assert.Same(themes[0], ThemeManager.GetNextTheme(themes[themes.Count - 1]));
			Assert.Same(themes[themes.Count - 1], ThemeManager.GetPreviousTheme(themes[0]));
			Assert.Same(themes[2], ThemeManager.GetNextTheme(themes[1]));
		}
	}
}
