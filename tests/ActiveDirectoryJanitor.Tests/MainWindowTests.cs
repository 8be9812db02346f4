// The main window's jobs: start, menu, settings, welcome panel, registration.
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	public class MainWindowTests
	{
		[Fact]
		public void WindowStartsWithMenuAndEachMenuItemShowsItsPanel()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				Assert.IsType<Panel1Welcome>(w.VisiblePanel);
				Assert.Equal("Unregistered", w.Run(() => ProgramWindow.Find(w.Form, "Unregistered").Text));

				w.ClickMenu("Scan users");
				Assert.IsType<Panel2Pick>(w.VisiblePanel);
				Assert.IsType<UserScanOperation>(Program.CurrentScanOperation);
				w.ClickMenu("Domain controllers");
				Assert.IsType<Panel7Dcs>(w.VisiblePanel);
				w.ClickMenu("Settings");
				Assert.IsType<Panel6Options>(w.VisiblePanel);
				w.ClickMenu("Enter license key");
				Assert.IsType<Panel5Register>(w.VisiblePanel);
				w.ClickMenu("About Active Directory Janitor");
				Assert.IsType<Panel4About>(w.VisiblePanel);
				w.ClickMenu("Welcome");
				Assert.IsType<Panel1Welcome>(w.VisiblePanel);
				Assert.Empty(w.Dialogs);
			}
		}
	}
}
