// The main window's jobs: start, menu, settings, welcome panel, registration.
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// Each test builds its own ProgramWindow in a using block, so its form is closed before the
	/// next test starts on the same shared UI thread.
	/// </summary>
	public class MainWindowTests
	{
		[Fact]
		public void WindowStartsWithMenuAndEachMenuItemShowsItsPanel()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				Assert.IsType<Panel1Welcome>(w.VisiblePanel);
				// The label is found by its visible text and read through Run, because the control
				// belongs to the UI thread.
				Assert.Equal("Unregistered", w.Run(() => ProgramWindow.Find(w.Form, "Unregistered").Text));

				w.ClickMenu("Scan users");
				Assert.IsType<Panel2Pick>(w.VisiblePanel);
				// Choosing Scan users also sets Program.CurrentScanOperation, which the
				// ProgramWindow constructor resets to null, so this type comes from this click.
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
				// AnswerDialogs records every visible modal form it sees, so an empty list means
				// none of these menu clicks opened one.
				Assert.Empty(w.Dialogs);
			}
		}

		[Fact]
		public void WelcomePanelStartsAUserScan()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				// Calls the panel's private click handler by name, with null sender and event
				// arguments, on the UI thread.
				w.Run(delegate { ProgramWindow.Call(w.VisiblePanel, "btnScanUsers_Click", null, null); });
				Assert.IsType<Panel2Pick>(w.VisiblePanel);
				Assert.IsType<UserScanOperation>(Program.CurrentScanOperation);
				Assert.Same(w.Form, Program.CurrentScanOperation.Owner);
			}
		}

		[Fact]
		public void ChangedSettingsAreAppliedOnLeavingAndReadBack()
		{
			// SettingsManager values outlive the window, so they are saved here for the finally
			// block.
			int threads = SettingsManager.ThreadCount, retries = SettingsManager.DcRetryCount;
			try
			{
				using (ProgramWindow w = new ProgramWindow())
				{
					w.ClickMenu("Settings");
					ChildPanel options = w.VisiblePanel;
					w.Run(delegate
					{
						((NumericUpDown)ProgramWindow.Get(options, "numThreads")).Value = 4;
						((NumericUpDown)ProgramWindow.Get(options, "numDcRetries")).Value = 2;
						((CheckBox)ProgramWindow.Get(options, "chkLogging")).Checked = true;
					});
					// Leaving the changed Settings panel asks a question; Yes is the answer
					// AnswerDialogs gives, so the changes are applied.
					w.Answer = DialogResult.Yes;
					w.ClickMenu("Welcome");
					Assert.Contains("Do you wish to apply the changes?", w.LastDialog);
				}
				// Checked after the using block has closed the window.
				Assert.Equal(4, SettingsManager.ThreadCount);
				Assert.Equal(2, SettingsManager.DcRetryCount);
				// Passing the Type makes Get read the static member of Program.
				Assert.True((bool)ProgramWindow.Get(typeof(Program), "LoggingActivated"));
			}
			finally
			{
				SettingsManager.ThreadCount = threads;
				SettingsManager.DcRetryCount = retries;
				// Logging is set back to false rather than to a saved value.
				SettingsManager.Logging = false;
			}
		}

		[Fact]
		public void WindowReopensWithTheSizeItClosedWith()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				// The second window opens after this one is closed, so the expected size can only
				// come from what the first stored.
				w.Run(delegate { w.Form.Size = new System.Drawing.Size(1000, 700); });
			}
			using (ProgramWindow w = new ProgramWindow())
			{
				Assert.Equal(new System.Drawing.Size(1000, 700), w.Run(() => w.Form.Size));
			}
		}
	}
}
