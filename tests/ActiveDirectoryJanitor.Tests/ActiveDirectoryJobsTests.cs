// The Active Directory jobs against the domain controller stand-in (stubs/ad, started by ./build.sh test).
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// UI-level tests that drive the program's panels through ProgramWindow. They set controls and
	/// call event handlers by name, then check the lists, grid rows, dialogs and registry keys that
	/// result. The expected names and values are what the test directory holds. Several tests
	/// change shared state: DomainManager's loadedDomains, SettingsManager.DcRetryCount and keys
	/// under Program.ADJRegistryRoot. They put it back in finally blocks so later tests start from
	/// the same ground.
	/// </summary>
	public class ActiveDirectoryJobsTests
	{
		/// <summary>
		/// Reads the text of every item in the pick panel's lsvSelectedComputers list and sorts it.
		/// Assertions can then compare against a fixed ordered array whatever order the items were
		/// added in. Callers wrap it in w.Run because it reads the list view.
		/// </summary>
		private static List<string> Picked(Panel2Pick pick)
		{
			List<string> names = new List<string>();
			foreach (ListViewItem item in ((ListView)ProgramWindow.Get(pick, "lsvSelectedComputers")).Items)
			{
				names.Add(item.Text);
			}
			names.Sort();
			return names;
		}

		/// <summary>
		/// Takes whichever panel is visible after the menu click as the pick panel; the cast throws
		/// InvalidCastException if the menu showed another panel.
		/// </summary>
		private static Panel2Pick OpenPick(ProgramWindow w, string menu)
		{
			w.ClickMenu(menu);
			return (Panel2Pick)w.VisiblePanel;
		}

		[Fact]
		public void PickByNameAddsMatchesAndSaysWhenNothingMatches()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				Panel2Pick pick = OpenPick(w, "Scan computers");
				w.Run(delegate
				{
					((TextBox)ProgramWindow.Get(pick, "txtComputerName")).Text = "ab*";
					// Handlers are invoked by name with a null sender and null event args instead
					// of through a real click.
					ProgramWindow.Call(pick, "btnAddComputerManually_Click", null, null);
				});
				Assert.Equal(new[] { "abc-pc01", "abd-laptop" }, w.Run(() => Picked(pick)));
				Assert.Contains("2 accounts were added.", w.LastDialog);

				ComboBox domains = (ComboBox)ProgramWindow.Get(pick, "domainsBox");
				w.Run(delegate { ProgramWindow.Call(pick, "domainsBox_DropDown", null, null); });
				Assert.Equal(1, w.Run(() => domains.Items.Count));
				Assert.Same(DomainManager.LocalDomain, w.Run(() => domains.SelectedItem));
				Assert.Same(DomainManager.LocalDomain, Program.CurrentScanOperation.CurrentDomain);

				// Selecting the first of the two picked entries and removing it leaves one entry.
				w.Run(delegate
				{
					((ListView)ProgramWindow.Get(pick, "lsvSelectedComputers")).Items[0].Selected = true;
					ProgramWindow.Call(pick, "btnRemoveComputerFromSelection_Click", null, null);
				});
				Assert.Equal(1, w.Run(() => Picked(pick).Count));

				// A name that matches no further account adds nothing, and a dialog reports it.
				w.Run(delegate
				{
					((TextBox)ProgramWindow.Get(pick, "txtComputerName")).Text = "nomatch";
					ProgramWindow.Call(pick, "btnAddComputerManually_Click", null, null);
				});
				Assert.Contains("does not match any additional account names", w.LastDialog);

				w.Run(delegate { ProgramWindow.Call(pick, "btnClear_Click", null, null); });
				Assert.Empty(w.Run(() => Picked(pick)));
			}
		}

		[Fact]
		public void PickFromTheTreeAddsAnOuWithOrWithoutItsSubOus()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				Panel2Pick pick = OpenPick(w, "Scan computers");
				w.Run(delegate
				{
					((Panel)ProgramWindow.Get(pick, "pnlPick2")).Visible = true;
					TreeView tree = (TreeView)ProgramWindow.Get(ProgramWindow.Get(pick, "ouBrowser"), "treAd");
					tree.Nodes[0].Expand();
					// Sales is searched among the root's children after the root is expanded;
					// sales stays null if no child has that text.
					TreeNode sales = null;
					foreach (TreeNode node in tree.Nodes[0].Nodes)
					{
						sales = node.Text == "Sales" ? node : sales;
					}
					tree.SelectedNode = sales;
					ProgramWindow.Call(pick, "btnAddFromAD_Click", null, null);
				});
				Assert.Equal(new[] { "sales-pc02.example.test" }, w.Run(() => Picked(pick)));
				Assert.Contains("1 computers were added from Sales", w.LastDialog);

				w.Run(delegate
				{
					((CheckBox)ProgramWindow.Get(pick, "chkRecursive")).Checked = true;
					ProgramWindow.Call(pick, "btnAddFromAD_Click", null, null);
				});
				Assert.Equal(new[] { "abd-laptop.example.test", "sales-lt03.example.test", "sales-pc02.example.test" }, w.Run(() => Picked(pick)));
			}
		}

		[Fact]
		public void PickFromFileSkipsTheHeaderAndCountsUnknownNames()
		{
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, new[] { "Computer name", "abc-pc01", "SALES-PC02;Sales office", "no-such-pc" });
			try
			{
				using (ProgramWindow w = new ProgramWindow())
				{
					Panel2Pick pick = OpenPick(w, "Scan computers");
					w.Run(delegate
					{
						((TextBox)ProgramWindow.Get(pick, "txtFileName")).Text = file;
						((CheckBox)ProgramWindow.Get(pick, "chkExcludeFirstLine")).Checked = true;
						ProgramWindow.Call(pick, "btnAddFromFile_Click", null, null);
					});
					// WaitFor polls until the add-from-file button is enabled again, and only then
					// is the list read.
					Assert.True(w.WaitFor(() => ((Button)ProgramWindow.Get(pick, "btnAddFromFile")).Enabled));
					Assert.Equal(new[] { "abc-pc01", "sales-pc02" }, w.Run(() => Picked(pick)));
					Assert.Contains("2 computers were added. 1 computer could not be added", w.LastDialog);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>Picks by name, opens the scan panel, runs a scan and returns the rows by account name.</summary>
		internal static Dictionary<string, ScanObjectRow> Scan(ProgramWindow w, string menu, string name)
		{
			Panel2Pick pick = OpenPick(w, menu);
			w.Run(delegate
			{
				((TextBox)ProgramWindow.Get(pick, "txtComputerName")).Text = name;
				ProgramWindow.Call(pick, "btnAddComputerManually_Click", null, null);
				ProgramWindow.Call(pick, "lnkScan_Click", null, null);
			});
			Panel3Scan scan = (Panel3Scan)w.VisiblePanel;
			// Counts the Scan Completed dialogs before the click so the wait ends only on a dialog
			// raised by this scan, not on an earlier one in the same window.
			int completed = CompletedScans(w);
			// Toolbar item 0 starts the scan.
			w.Run(delegate { ToolBarItem(scan, 0).PerformClick(); });
			Assert.True(w.WaitFor(() => CompletedScans(w) > completed));
			// Rows are keyed by ScanObject.Name; a later row with the same name would overwrite an
			// earlier one.
			Dictionary<string, ScanObjectRow> rows = new Dictionary<string, ScanObjectRow>();
			foreach (ScanObjectRow row in ((ScanGrid)ProgramWindow.Get(scan, "grid")).DataRows)
			{
				rows[row.ScanObject.Name] = row;
			}
			return rows;
		}

		/// <summary>
		/// Counts every captured dialog whose text starts with "Scan Completed".
		/// </summary>
		private static int CompletedScans(ProgramWindow w)
		{
			return w.Dialogs.FindAll(d => d.StartsWith("Scan Completed")).Count;
		}

		/// <summary>
		/// Returns the item at index on the first ToolStrip among the scan panel's direct child
		/// controls, or null if there is no ToolStrip. An index past the end throws. The tests use
		/// 0 for start/stop scanning, 2 for a drop-down of actions and 4 for export.
		/// </summary>
		internal static ToolStripItem ToolBarItem(Panel3Scan scan, int index)
		{
			foreach (Control control in scan.Controls)
			{
				if (control is ToolStrip)
				{
					return ((ToolStrip)control).Items[index];
				}
			}
			return null;
		}

		private static object Value(ScanObjectRow row, string field)
		{
			return row.Cells[field].Value;
		}

		[Fact]
		public void ComputerScanShowsTheSeedValues()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				Dictionary<string, ScanObjectRow> rows = Scan(w, "Scan computers", "ab*");
				ScanObjectRow pc = rows["abc-pc01"];
				Assert.Equal(ScanningState.Done, pc.State);
				Assert.Equal("(Register to see name)", Value(pc, "Name"));
				Assert.Equal("example.test", Value(pc, "OU"));
				Assert.Equal("Reception desk", Value(pc, "Description"));
				Assert.Equal("Windows XP Professional", Value(pc, "OsVersion"));
				Assert.Equal("Service Pack 3", Value(pc, "OsSP"));
				Assert.Equal(false, Value(pc, "AccountDisabled"));
				Assert.Equal(new System.DateTime(2008, 3, 12, 9, 45, 12), Value(pc, "CreatedTime"));
				// Both domain controllers are the one stand-in, so its 57 logons are counted twice.
				Assert.Equal(114, Value(pc, "LogonCount"));
				Assert.Equal("dc1.example.test", Value(pc, "LastLogonServer"));
				Assert.Equal("(Register to see IP Address)", Value(pc, "DNSIPAdresses"));
				Assert.Equal("example.test, Sales, Laptops", Value(rows["abd-laptop"], "OU"));
				Assert.Contains("Scan Completed", w.LastDialog);
			}
		}

		[Fact]
		public void UserScanShowsTheSeedValues()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				Dictionary<string, ScanObjectRow> rows = Scan(w, "Scan users", "*");
				ScanObjectRow anna = rows["aberg"];
				Assert.Equal(466, Value(anna, "LogonCount"));
				Assert.Equal(2, Value(anna, "BadPasswordCount"));
				Assert.Equal(new System.DateTime(2006, 5, 2, 9, 15, 0), Value(anna, "CreatedTime"));
				Assert.Equal("CN=Administrator,CN=Users,DC=example,DC=test", Value(anna, "Manager"));
				Assert.Equal("(Not available in unregistered version)", Value(anna, "Description"));
				Assert.Equal(false, Value(anna, "AccountLockedOut"));
				Assert.Equal(true, Value(rows["elind"], "AccountLockedOut"));
				Assert.Equal(true, Value(rows["cdahl"], "AccountDisabled"));
				Assert.Equal(true, Value(rows["svc-backup"], "PasswordNeverExpires"));
			}
		}

		/// <summary>
		/// Linear search of the current scan operation's properties by Name; returns null if none
		/// matches.
		/// </summary>
		private static ScanProperty Property(string name)
		{
			foreach (ScanProperty property in Program.CurrentScanOperation.ScanProperties)
			{
				if (property.Name == name)
				{
					return property;
				}
			}
			return null;
		}

		[Fact]
		public void UncheckedPropertyIsSavedAndLeftOutOfTheScan()
		{
			try
			{
				using (ProgramWindow w = new ProgramWindow())
				{
					Panel2Pick pick = OpenPick(w, "Scan computers");
					// On the pick panel this handler opens the property list. The handler of the
					// same name on the property panel goes on to the scan panel.
					w.Run(delegate { ProgramWindow.Call(pick, "mainLinkScan2_Click", null, null); });
					ChildPanel properties = w.VisiblePanel;
					w.Run(delegate
					{
						CheckedListBox list = (CheckedListBox)ProgramWindow.Get(properties, "chkBoxAD");
						// The checked list holds the ScanProperty objects themselves, so IndexOf
						// finds Description by reference. A null from Property gives -1, and
						// SetItemChecked then throws.
						list.SetItemChecked(list.Items.IndexOf(Property("Description")), false);
						ProgramWindow.Call(properties, "mainLinkScan2_Click", null, null);
					});
					Panel3Scan scan = (Panel3Scan)w.VisiblePanel;
					List<string> fields = w.Run(delegate
					{
						List<string> names = new List<string>();
						foreach (Xceed.Grid.Column column in ((ScanGrid)ProgramWindow.Get(scan, "grid")).Columns)
						{
							names.Add(column.FieldName);
						}
						return names;
					});
					Assert.Contains("OU", fields);
					Assert.DoesNotContain("Description", fields);
				}
				using (ProgramWindow w = new ProgramWindow())
				{
					w.ClickMenu("Scan computers");
					Assert.False(Property("Description").Enabled);
				}
			}
			finally
			{
				Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Program.ADJRegistryRoot + @"\ComputerColumns", false);
			}
		}

		[Fact]
		public void ExportWritesTheCheckedRowsAndActionsNeedARegisteredVersion()
		{
			// Only a new unique name is made here; no file is created in advance, so the export
			// creates the file itself.
			string file = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".txt");
			try
			{
				using (ProgramWindow w = new ProgramWindow())
				{
					Dictionary<string, ScanObjectRow> rows = Scan(w, "Scan computers", "ab*");
					Panel3Scan scan = (Panel3Scan)w.VisiblePanel;
					w.Run(delegate
					{
						rows["abd-laptop"].Checked = true;
						((SaveFileDialog)ProgramWindow.Get(scan, "dlgSave")).FileName = file;
						ToolBarItem(scan, 4).PerformClick();
					});
					string[] lines = File.ReadAllLines(file, System.Text.Encoding.Unicode);
					Assert.Equal(2, lines.Length);
					Assert.StartsWith("\"Name\"\t\"State\"\t\"Ping\"\t\"OU\"\t\"Logons\"", lines[0]);
					Assert.Contains("\"example.test, Sales, Laptops\"", lines[1]);
					Assert.DoesNotContain("Reception desk", lines[1]);

					w.Run(delegate
					{
						((SaveFileDialog)ProgramWindow.Get(scan, "dlgSave")).FileName = Path.Combine(file, "no-such-folder.txt");
						ToolBarItem(scan, 4).PerformClick();
					});
					Assert.StartsWith("Error: An error has occurred.", w.LastDialog);

					// The first entry of the toolbar's action drop-down is refused in the
					// unregistered version.
					w.Run(delegate { ((ToolStripDropDownItem)ToolBarItem(scan, 2)).DropDownItems[0].PerformClick(); });
					Assert.Equal("Please Register: This feature is not available in the unregistered version.", w.LastDialog);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>
		/// Runs an LDAP client tool with a simple bind against the local directory and feeds the
		/// LDIF text on standard input. Closing standard input ends the input, and the method waits
		/// for the tool to exit.
		/// </summary>
		private static void Ldap(string tool, string ldif)
		{
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(tool, "-x -H ldap://127.0.0.1/");
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(start))
			{
				p.StandardInput.Write(ldif);
				p.StandardInput.Close();
				p.WaitForExit();
			}
		}

		/// <summary>
		/// Opens the domain controller panel, sets the domainTreeHasBeenSelected field and selects
		/// the first domain node. It then checks every listed controller except the inactive names
		/// and applies.
		/// </summary>
		private static void ChooseDcs(ProgramWindow w, params string[] inactive)
		{
			w.ClickMenu("Domain controllers");
			Panel7Dcs dcs = (Panel7Dcs)w.VisiblePanel;
			w.Run(delegate
			{
				TreeView tree = (TreeView)ProgramWindow.Get(dcs, "domainTree");
				ProgramWindow.Set(dcs, "domainTreeHasBeenSelected", true);
				tree.SelectedNode = tree.Nodes[0];
				foreach (ListViewItem item in ((ListView)ProgramWindow.Get(dcs, "dcList")).Items)
				{
					// IndexOf returns -1 for a name not in inactive, so that controller stays
					// checked.
					item.Checked = System.Array.IndexOf(inactive, item.Text) < 0;
				}
				ProgramWindow.Call(dcs, "btnApply_Click", null, null);
			});
		}

		[Fact]
		public void DeclinedDcChangesAreNotSavedByALaterApply()
		{
			((System.Collections.Hashtable)ProgramWindow.Get(typeof(DomainManager), "loadedDomains")).Clear();
			try
			{
				using (ProgramWindow w = new ProgramWindow())
				{
					w.ClickMenu("Domain controllers");
					w.Run(delegate
					{
						// Here the panel is read from the form's selectedPanel field.
						Panel7Dcs dcs = (Panel7Dcs)ProgramWindow.Get(w.Form, "selectedPanel");
						ProgramWindow.Set(dcs, "domainTreeHasBeenSelected", true);
						((TreeView)ProgramWindow.Get(dcs, "domainTree")).SelectedNode = ((TreeView)ProgramWindow.Get(dcs, "domainTree")).Nodes[0];
						((ListView)ProgramWindow.Get(dcs, "dcList")).Items[0].Checked = false;
					});
					// Gives the reply to the next question dialog. Leaving the panel after
					// unchecking a controller asks "Apply Changes", and the answer is No.
					w.Answer = DialogResult.No;
					w.ClickMenu("Scan computers");
					Assert.StartsWith("Apply Changes", w.LastDialog);
					w.ClickMenu("Domain controllers");
					// Applying later must not save the declined change, so no example.test key may
					// exist under DomainControllers.
					w.Run(delegate { ProgramWindow.Call(w.VisiblePanel, "btnApply_Click", null, null); });
					Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Program.ADJRegistryRoot + @"\DomainControllers\example.test"));
				}
			}
			finally
			{
				Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Program.ADJRegistryRoot + @"\DomainControllers", false);
				((System.Collections.Hashtable)ProgramWindow.Get(typeof(DomainManager), "loadedDomains")).Clear();
			}
		}

		[Fact]
		public void DomainControllerChoiceIsSavedAndUsedAndAnUnansweringDcIsReported()
		{
			const string dc9 = "CN=DC9,OU=Domain Controllers,DC=example,DC=test";
			Ldap("ldapadd", "dn: " + dc9 + "\nobjectClass: computer\nobjectClass: adTop\ncn: DC9\nname: DC9\ndistinguishedName: " + dc9 +
				"\nobjectCategory: computer\nuserAccountControl: 532480\ndNSHostName: dc9.example.test\n");
			((System.Collections.Hashtable)ProgramWindow.Get(typeof(DomainManager), "loadedDomains")).Clear();
			int retries = SettingsManager.DcRetryCount;
			SettingsManager.DcRetryCount = 1;
			try
			{
				using (ProgramWindow w = new ProgramWindow())
				{
					// With dc1 unchecked, its choice is stored as "0". The scan then asks dc2 and
					// dc9, and dc9 puts the row in the Error state with the message below.
					ChooseDcs(w, "dc1.example.test");
					Assert.Equal("0", Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Program.ADJRegistryRoot + @"\DomainControllers\example.test").GetValue("dc1.example.test"));
					ScanObjectRow pc = Scan(w, "Scan computers", "abc-pc01")["abc-pc01"];
					Assert.Equal(ScanningState.Error, pc.State);
					Assert.StartsWith("DC dc9.example.test Error, distributed values not displayed.", (string)Value(pc, "State"));

					// Retried with pauses, the unanswering DC keeps the scan running long enough to stop it.
					SettingsManager.DcRetryCount = 3;
					Panel3Scan scan = (Panel3Scan)w.VisiblePanel;
					int completed = CompletedScans(w);
					w.Run(delegate { ToolBarItem(scan, 0).PerformClick(); });
					// The button text changes to "Stop &Scanning" while the scan runs; a second
					// click stops it, and every row ends Aborted.
					Assert.Equal("Stop &Scanning", w.Run(() => ToolBarItem(scan, 0).Text));
					w.Run(delegate { ToolBarItem(scan, 0).PerformClick(); });
					Assert.True(w.WaitFor(() => CompletedScans(w) > completed));
					foreach (ScanObjectRow row in ((ScanGrid)ProgramWindow.Get(scan, "grid")).DataRows)
					{
						Assert.Equal(ScanningState.Aborted, row.State);
					}
					SettingsManager.DcRetryCount = 1;

					// With dc1 and dc9 both off, only dc2 is asked. LogonCount is then the 57 of
					// one controller, not the 114 summed from two, and the last logon server is
					// dc2.
					ChooseDcs(w, "dc1.example.test", "dc9.example.test");
					pc = Scan(w, "Scan computers", "abc-pc01")["abc-pc01"];
					Assert.Equal(57, Value(pc, "LogonCount"));
					Assert.Equal("dc2.example.test", Value(pc, "LastLogonServer"));
				}
			}
			finally
			{
				Ldap("ldapdelete", dc9 + "\n");
				Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Program.ADJRegistryRoot + @"\DomainControllers", false);
				((System.Collections.Hashtable)ProgramWindow.Get(typeof(DomainManager), "loadedDomains")).Clear();
				SettingsManager.DcRetryCount = retries;
			}
		}
	}
}
