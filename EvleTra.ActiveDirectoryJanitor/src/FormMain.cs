/*
 * Hosts the main window: a left-hand task menu decides which of several stacked child panels fills
 * the middle area, while the header and footer carry themes, the registration label, an ad banner
 * and update checks. Initialize builds the menu and creates the panels. It links them into a
 * forward chain (welcome, pick, properties, scan) and stacks them hidden in pnlMiddle. It then
 * applies the theme, restores the saved window bounds, checks the stored license and starts worker
 * threads for ads and a silent version check. Every panel switch goes through DisplayPanel, which
 * asks the current panel and OkToChangePanels before swapping visibility. On closing, the window
 * bounds and the current scan settings are written back unless the visible panel refuses to close.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Management;
using System.DirectoryServices;
using System.IO;
using Microsoft.Win32;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class FormMain : System.Windows.Forms.Form
	{
		private DalnoVik.Gui.MenuManager menuManager;
		private VersionManager vMgr;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Panel pnlBottom;

		private Panel1Welcome pnlWelcome;
		private Panel2Pick pnlPick;
		private Panel3Scan pnlScan;
		private Panel4About pnlAbout;
		private Panel5Register pnlRegister;
		private Panel6Options pnlOptions;
		private Panel7Dcs pnlDcs;
		private Panel8Properties pnlProperties;
		/// <summary>
		/// The panel currently shown in pnlMiddle; it stays null until the first DisplayPanel call,
		/// which is why DisplayPanel and FormMain_Closing test it for null.
		/// </summary>
		private ChildPanel selectedPanel;
		private System.Windows.Forms.Panel pnlMiddle;
		private System.Windows.Forms.Panel pnlLeft;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.Label lblTopHeader2;
		private System.Windows.Forms.Label lblCopyright;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Panel pnlBrowser;
		private AxSHDocVw.AxWebBrowser webBrowser;
		private System.Windows.Forms.Label lblUnregistered;
		private System.Random rnd = new Random();

		public FormMain()
		{
			// Construction failures are reported in a message box rather than thrown. Initialize
			// catches its own exceptions, so these handlers mainly see failures from
			// InitializeComponent.
			try
			{
				InitializeComponent();
				Initialize();
			}
			catch(System.Security.SecurityException)
			{
				System.Windows.Forms.MessageBox.Show(
					this,
					"A .NET Framework related problem occurred, this is most likely because the " +
					"application was started from a network share. Install and run AD Janitor locally instead.",
					".NET Framework Security Message!",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}
			catch(Exception e)
			{
				System.Windows.Forms.MessageBox.Show(
					this,
					"An error occurred when initializing AD Janitor. The following text describes the " +
					"error in more detail: '" + e.Message + "'",
					"An error occured!",
					System.Windows.Forms.MessageBoxButtons.OK,
					System.Windows.Forms.MessageBoxIcon.Error);
			}
		}
 
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.pnlTop = new System.Windows.Forms.Panel();
			this.pnlBrowser = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.webBrowser = new AxSHDocVw.AxWebBrowser();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.lblTopHeader2 = new System.Windows.Forms.Label();
			this.pnlBottom = new System.Windows.Forms.Panel();
			this.lblUnregistered = new System.Windows.Forms.Label();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.pnlMiddle = new System.Windows.Forms.Panel();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.pnlTop.SuspendLayout();
			this.pnlBrowser.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.pnlBottom.SuspendLayout();
			this.pnlMiddle.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.webBrowser)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(135)), ((System.Byte)(220)));
			this.pnlTop.Controls.Add(this.pnlBrowser);
			this.pnlTop.Controls.Add(this.pictureBox1);
			this.pnlTop.Controls.Add(this.lblTopHeader2);
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(909, 64);
			this.pnlTop.TabIndex = 3;
			// 
			// pnlBrowser
			// 
			this.pnlBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlBrowser.BackColor = System.Drawing.Color.Black;
			this.pnlBrowser.Controls.Add(this.panel1);
			this.pnlBrowser.Location = new System.Drawing.Point(428, 7);
			this.pnlBrowser.Name = "pnlBrowser";
			this.pnlBrowser.Padding = new System.Windows.Forms.Padding(1, 1, 1, 1);
			this.pnlBrowser.Size = new System.Drawing.Size(474, 50);
			this.pnlBrowser.TabIndex = 6;
			this.pnlBrowser.Visible = false;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.webBrowser);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(1, 1);
			this.panel1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(472, 48);
			this.panel1.TabIndex = 4;
			// 
			// webBrowser
			// 
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.Enabled = true;
			this.webBrowser.Location = new System.Drawing.Point(0, 0);
			this.webBrowser.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("webBrowser.OcxState")));
			this.webBrowser.Size = new System.Drawing.Size(472, 48);
			this.webBrowser.TabIndex = 0;
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 16);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(321, 35);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 5;
			this.pictureBox1.TabStop = false;
			this.pictureBox1.DoubleClick += new System.EventHandler(this.pictureBox1_DoubleClick);
			// 
			// lblTopHeader2
			// 
			this.lblTopHeader2.AutoSize = true;
			this.lblTopHeader2.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTopHeader2.ForeColor = System.Drawing.Color.White;
			this.lblTopHeader2.Location = new System.Drawing.Point(47, 22);
			this.lblTopHeader2.Name = "lblTopHeader2";
			this.lblTopHeader2.Size = new System.Drawing.Size(236, 26);
			this.lblTopHeader2.TabIndex = 1;
			this.lblTopHeader2.Text = "Active Directory Janitor";
			// 
			// pnlBottom
			// 
			this.pnlBottom.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(135)), ((System.Byte)(220)));
			this.pnlBottom.Controls.Add(this.lblUnregistered);
			this.pnlBottom.Controls.Add(this.lblCopyright);
			this.pnlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottom.Location = new System.Drawing.Point(0, 542);
			this.pnlBottom.Name = "pnlBottom";
			this.pnlBottom.Size = new System.Drawing.Size(909, 24);
			this.pnlBottom.TabIndex = 4;
			// 
			// lblUnregistered
			// 
			this.lblUnregistered.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.lblUnregistered.AutoSize = true;
			this.lblUnregistered.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblUnregistered.ForeColor = System.Drawing.Color.Firebrick;
			this.lblUnregistered.Location = new System.Drawing.Point(818, 4);
			this.lblUnregistered.Name = "lblUnregistered";
			this.lblUnregistered.Size = new System.Drawing.Size(98, 16);
			this.lblUnregistered.TabIndex = 5;
			this.lblUnregistered.Text = "Unregistered";
			// 
			// lblCopyright
			// 
			this.lblCopyright.BackColor = System.Drawing.Color.Transparent;
			this.lblCopyright.ForeColor = System.Drawing.Color.White;
			this.lblCopyright.Location = new System.Drawing.Point(8, 6);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(328, 16);
			this.lblCopyright.TabIndex = 0;
			this.lblCopyright.Text = "© 2003-2006 EvleTra Software. All rights reserved.";
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 700;
			// 
			// pnlMiddle
			// 
			this.pnlMiddle.Controls.Add(this.splitter1);
			this.pnlMiddle.Controls.Add(this.pnlLeft);
			this.pnlMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMiddle.Location = new System.Drawing.Point(0, 64);
			this.pnlMiddle.Name = "pnlMiddle";
			this.pnlMiddle.Padding = new System.Windows.Forms.Padding(0, 1, 0, 1);
			this.pnlMiddle.Size = new System.Drawing.Size(909, 478);
			this.pnlMiddle.TabIndex = 5;
			// 
			// splitter1
			// 
			this.splitter1.BackColor = System.Drawing.Color.Navy;
			this.splitter1.Location = new System.Drawing.Point(230, 1);
			this.splitter1.MinExtra = 300;
			this.splitter1.MinSize = 230;
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(1, 476);
			this.splitter1.TabIndex = 17;
			this.splitter1.TabStop = false;
			// 
			// pnlLeft
			// 
			this.pnlLeft.AutoScroll = true;
			this.pnlLeft.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(140)), ((System.Byte)(170)), ((System.Byte)(230)));
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 1);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(230, 476);
			this.pnlLeft.TabIndex = 16;
			this.pnlLeft.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlLeft_Paint);
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(909, 566);
			this.Controls.Add(this.pnlMiddle);
			this.Controls.Add(this.pnlBottom);
			this.Controls.Add(this.pnlTop);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(822, 600);
			this.Name = "FormMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Active Directory Janitor";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FormMain_Closing);
			this.pnlTop.ResumeLayout(false);
			this.pnlTop.PerformLayout();
			this.pnlBrowser.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.pnlBottom.ResumeLayout(false);
			this.pnlBottom.PerformLayout();
			this.pnlMiddle.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.webBrowser)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void Initialize()
		{
			# region Top Menu Buttons
			try
			{
				// Routes theme changes from ThemeManager to this form's Theme setter, so every
				// panel is recoloured together.
				ThemeManager.ThemeChanged += new DalnoVik.Gui.ThemeChangedDelegate(this.ThemeManager_ThemeChanged);
				// These are static settings, so they are set before the MenuManager instance is
				// created.
				MenuManager.OuterMargin = 14;
				MenuManager.HeaderHeight = 22;
				MenuManager.HeaderFontSize = 10;
				menuManager = new MenuManager("MainMenu", pnlLeft, new MenuItemClicked(this.MenuItemClicked), null);

				// The first argument of each AddMenuItem is the key that MenuItemClicked switches
				// on; renaming one means renaming its case too, otherwise the click is silently
				// ignored.
				MenuBox box = menuManager.AddMenuBox("Tasks");
				box.AddMenuItem("Welcome", "Welcome", "");
				box.AddMenuItem("Scan computers", "Scan computers", "");
				box.AddMenuItem("Scan users", "Scan users", "");

				box = menuManager.AddMenuBox("Options");
				box.AddMenuItem("DomainControllers", "Domain controllers", "");
				box.AddMenuItem("Settings", "Settings", "");

				box = menuManager.AddMenuBox("Product Management");
				box.AddMenuItem("Updates", "Check for updates", "", true);
				box.AddMenuItem("Purchase", "Purchase full version", "", true);
				box.AddMenuItem("Register", "Enter license key", "");
				box.AddMenuSplitter();
				box.AddMenuItem("Help", "Help", "", true);
				box.AddMenuItem("About", "About Active Directory Janitor", "");
				#endregion
				
				// Each panel receives the panel it goes back to and the DisplayPanel callback;
				// standalone panels get null. Both Properties and Scan point back to the pick
				// panel, and the NextPanel links below form the forward wizard path.
				OnSelectPanel displayPanel = new OnSelectPanel(this.DisplayPanel);
				pnlWelcome = new Panel1Welcome(null, displayPanel);
				pnlPick = new Panel2Pick(pnlWelcome, displayPanel);
				pnlProperties = new Panel8Properties(pnlPick, displayPanel);
				pnlScan = new Panel3Scan(pnlPick, displayPanel);
				pnlAbout = new Panel4About(null, displayPanel);
				pnlRegister = new Panel5Register(null, displayPanel);
				pnlOptions = new Panel6Options(null, displayPanel);
				pnlDcs = new Panel7Dcs(null, displayPanel);

				pnlWelcome.NextPanel = pnlPick;
				pnlPick.NextPanel = pnlProperties;
				pnlProperties.NextPanel = pnlScan;
				pnlScan.PickPanel = pnlPick;

				// All panels are added hidden; nothing is visible until DisplayPanel(pnlWelcome)
				// runs further down.
				AddChildPanel(pnlWelcome);
				AddChildPanel(pnlPick);
				AddChildPanel(pnlScan);
				AddChildPanel(pnlAbout);
				AddChildPanel(pnlOptions);
				AddChildPanel(pnlDcs);
				AddChildPanel(pnlRegister);
				AddChildPanel(pnlProperties);
				
				// The registration panel calls this back so the footer label updates as soon as a
				// key is entered.
				pnlRegister.OnNotifyRegistration = new NotifyRegistration(this.UpdateRegistrationStatus);

				// The Theme setter touches menuManager and every panel, so it can only run after
				// all of them exist.
				Theme = ThemeManager.DefaultTheme;
				// Restored once the form has loaded, so the form's auto-scaling is not applied again
				// to the saved size.
				Load += delegate { RestoreWindowState(); };

				Licensing.VerifyStoredLicense();
				UpdateRegistrationStatus();

				// Replaces the one-pixel border padding given to the banner host in
				// InitializeComponent.
				pnlBrowser.Padding = new Padding(-5,-5,-5,-14);
				AdManager ad = new AdManager(webBrowser, this);
				// AdManager gets this form so it can call ShowAdPanel or HideAdPanel. The thread
				// is a foreground thread, so an unfinished fetch keeps the process alive after the
				// window closes.
				Thread adThread = new Thread(new ThreadStart(ad.GetAds));
				adThread.Start();
				
				// The first callback handles a new version and the second a free update.
				// CheckForUpdateSilent runs on its own foreground thread, so startup does not wait
				// for it.
				vMgr = new VersionManager(
					new OnNewVersion(this.NewVersionAvailable), 
					new OnNewVersion(this.NewUpdateAvailable));
				Thread t = new Thread(new ThreadStart(vMgr.CheckForUpdateSilent));
				t.Start();

				DomainManager.Initialize();
				DisplayPanel(pnlWelcome);
				// Applied a second time after the welcome panel is shown, so that the controls
				// created during its display also get the current theme.
				Theme = ThemeManager.CurrentTheme;  //Set the correct theme on all controls.
			}
			catch (Exception e)
			{
				ErrorDialog.DisplayError(this, e, "An error occured when initializing the application.");
			}
		}

		/// <summary>
		/// Public so AdManager can reveal the banner, which starts hidden.
		/// </summary>
		public void ShowAdPanel()
		{
			pnlBrowser.Visible = true;
		}

		public void HideAdPanel()
		{
			pnlBrowser.Visible = false;
		}

		internal void MenuItemClicked(string itemName)
		{
			switch (itemName)
			{
				case "Welcome":
					DisplayPanel(pnlWelcome);
					break;
				case "Scan computers":
					// An existing computer scan is reused, so going back to it keeps its
					// selection. Switching from a user scan (or from none) creates a fresh
					// operation with ClearSelection set.
					if (!(Program.CurrentScanOperation is ComputerScanOperation))
					{
						Program.CurrentScanOperation = new ComputerScanOperation(this);
						Program.CurrentScanOperation.ClearSelection = true;
					}
					DisplayPanel(pnlPick);
					break;
				case "Scan users":
					if (!(Program.CurrentScanOperation is UserScanOperation))
					{
						Program.CurrentScanOperation = new UserScanOperation(this);
						Program.CurrentScanOperation.ClearSelection = true;
					}
					DisplayPanel(pnlPick);
					break;
				case "Help":
					DisplayHelp();
					break;
				case "About":
					DisplayPanel(pnlAbout);
					break;
				case "Settings":
					DisplayPanel(pnlOptions);
					break;
				case "DomainControllers":
					DisplayPanel(pnlDcs);
					break;
				case "Updates":
					CheckForNewVersion();
					break;
				case "Purchase":
					DisplayPurchase();
					break;
				case "Register":
					DisplayPanel(pnlRegister);
					break;
			}
		}

		/// <summary>
		/// SetChildIndex(pnl, 0) puts the panel at the front of the z-order. Docking is processed
		/// from the back, so pnlLeft and splitter1 are placed first and the Fill panel takes only
		/// the space that is left.
		/// </summary>
		private void AddChildPanel(ChildPanel pnl)
		{
			pnlMiddle.Controls.Add(pnl);
			pnlMiddle.Controls.SetChildIndex(pnl, 0);
			pnl.Dock = DockStyle.Fill;
			pnl.Visible = false;
		}

		/// <summary>
		/// Write-only. It dereferences menuManager and every panel, so setting it before Initialize
		/// has created them throws NullReferenceException.
		/// </summary>
		private Theme Theme
		{
			set
			{
				pnlTop.BackColor = value.HeaderLight;
				pnlBottom.BackColor = value.HeaderLight;
				pnlLeft.BackColor = value.Header;
				lblCopyright.ForeColor = value.Dark;
				splitter1.BackColor = value.Dark;
				pnlMiddle.BackColor = value.Dark;

				menuManager.Theme = value;
				pnlWelcome.Theme = value;
				pnlPick.Theme = value;
				pnlScan.Theme = value;
				pnlAbout.Theme = value;
				pnlProperties.Theme = value;
				pnlDcs.Theme = value;
				pnlOptions.Theme = value;
				pnlRegister.Theme = value;
			}
		}

		private void UpdateRegistrationStatus()
		{
			// Shown exactly when the license check fails; called at startup and from the
			// registration panel.
			lblUnregistered.Visible = !Licensing.LicenseIsOk;
		}

		/// <summary>
		/// Public and also called from FormMain_Closing. Opens the key for writing and creates it
		/// on first run.
		/// </summary>
		public void SaveWindowState()
		{
			RegistryKey hive = Registry.CurrentUser;
			RegistryKey key = hive.OpenSubKey("Software\\DalnoVik\\Active Directory Janitor", true);
			try
			{
				if (key == null)
				{
					key = hive.CreateSubKey("Software\\DalnoVik\\Active Directory Janitor");
				}
				// Restoring to Normal first makes Left, Top, Width and Height the normal bounds
				// rather than those of a maximized or minimized window.
				WindowState = FormWindowState.Normal;
				// Negative positions are stored as 0; a window at Left -1280 on a monitor to the
				// left of the primary is saved as Left 0.
				key.SetValue("Left", Math.Max(Left, 0));
				key.SetValue("Top", Math.Max(Top, 0));
				key.SetValue("Width", Width);
				key.SetValue("Height", Height);
			}
			finally
			{
				key.Close();
			}
		}


		/// <summary>
		/// Any missing or non-numeric value throws into the empty catch. Bounds already assigned
		/// are kept and the rest stay at the designer defaults.
		/// </summary>
		private void RestoreWindowState()
		{
			RegistryKey hive = Registry.CurrentUser;
			RegistryKey key = null;
			key = hive.OpenSubKey("Software\\DalnoVik\\Active Directory Janitor");
			if (key != null)
			{
				try
				{
					Left = int.Parse(key.GetValue("Left").ToString());
					Top = int.Parse(key.GetValue("Top").ToString());
					Width = int.Parse(key.GetValue("Width").ToString());
					Height = int.Parse(key.GetValue("Height").ToString());

					Rectangle r = Screen.PrimaryScreen.Bounds;
					// Keeps at least 200 pixels of the window on the primary screen. On a
					// 1920-wide screen, a stored Left of 1850 becomes min(1850, 1720) = 1720, and
					// a negative value becomes 0.
					Left = Math.Max(Math.Min(Left, r.Width - 200), 0);
					Top = Math.Max(Math.Min(Top, r.Height - 200), 0);
				}
				catch 
				{
				}
				finally
				{
					key.Close();
				}
			}
		}
		
		/// <summary>
		/// Errors are shown only for manual checks. A manual check that finds nothing reports "up
		/// to date", and a silent check skips versions the user chose to ignore. DoNotAsk is saved
		/// whichever button was pressed.
		/// </summary>
		private void NewVersionAvailable(VersionInfo newVersion, bool silent, Exception e)
		{
			if (e != null && !silent)
			{
				ErrorDialog.DisplayError(this, e, "An error occured when retreiving version information from the Active Directory Janitor web service.");
				return;
			}
			if (newVersion == null)
			{
				if (!silent)
				{
                    System.Windows.Forms.MessageBox.Show(this, "There are currently no new versions or updates available for downloading.",
						"Version up to date", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				return;
			}

			if (silent && vMgr.IgnoreVersion(newVersion.ToString()))
				return;

			FormNewVersion form = new FormNewVersion();
			if (form.ShowDialog(this, newVersion, silent) == DialogResult.Yes)
			{
				Process.Start(newVersion.downloadURL);
			}
			if (form.DoNotAsk)
			{
				vMgr.SaveVersionIgnore(newVersion.ToString());
			}
		}

		/// <summary>
		/// Unlike NewVersionAvailable, there is no "up to date" message and no ignore list; a null
		/// update simply returns.
		/// </summary>
		private void NewUpdateAvailable(VersionInfo newUpdate, bool silent, Exception e)
		{
			if (e != null && !silent)
			{
				ErrorDialog.DisplayError(this, e, "An error occured when retreiving version information from the Active Directory Janitor web service.");
				return;
			}
			if (newUpdate == null)
			{
				return;
			}
			FormNewUpdate frm = new FormNewUpdate();
			if (frm.ShowDialog(this, newUpdate) == DialogResult.Yes)
			{
				Process.Start(newUpdate.downloadURL);
			}
		}

		private void DownloadUpdate()
		{
			if (System.Windows.Forms.MessageBox.Show(this, "A new free update of Active Directory Janitor is available. " +
				"Would you like to download it now?",
				"Update", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
			{
				string url = "";
				Cursor = Cursors.WaitCursor;
				try
				{
					url = "";
				}
				finally
				{
					Cursor = Cursors.Default;
				}
				if (url != "")
					Process.Start(url);
			}
		}

		/// <summary>
		/// Returns true as soon as the user answers Yes, whether or not a URL came back. The ignore
		/// choice is saved only when the answer is not Yes.
		/// </summary>
		private bool DownloadNewVersion(string version)
		{
			FormNewVersion f = new FormNewVersion();
			if (f.ShowDialog(this) == DialogResult.Yes)
			{
				string url = "";
				Cursor = Cursors.WaitCursor;
				try
				{
					url = vMgr.GetPurchaseVersionURL();
				}
				finally
				{
					Cursor = Cursors.Default;
				}
				if (url != "")
					Process.Start(url);
				return true;
			}
			else
			{
				if (f.DoNotAsk)
				{
					vMgr.SaveVersionIgnore(version);
				}
			}
			return false;
		}

		/// <summary>
		/// Guards only moves away from the scan panel to the listed panels; moving to the
		/// properties panel, or staying on scan, passes without a prompt. A running scan blocks the
		/// move, and otherwise the user must confirm the discard, with No as the default button.
		/// </summary>
		private bool OkToChangePanels(ChildPanel pnl)
		{
			bool retval = true;
			if (selectedPanel is Panel3Scan)
			{
				if (pnl is Panel1Welcome || pnl is Panel2Pick || pnl is Panel6Options || pnl is Panel4About ||
					pnl is Panel5Register || pnl is Panel7Dcs)
				{
					if (pnlScan.IsScanning)
					{
						System.Windows.Forms.MessageBox.Show(
							this,
							"Please stop the current scanning operation before moving on.",
							"Stop Scanning",
							MessageBoxButtons.OK,
							MessageBoxIcon.Information);
						retval = false;
					}
					else
					{
						if (System.Windows.Forms.MessageBox.Show(
							this,
							"The current scan result will now be discarded. Are you sure that you wish to continue?",
							"Discard scan result",
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Exclamation,
							MessageBoxDefaultButton.Button2) == DialogResult.No)
						{
							return false;
						}
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// The current panel's OkToClose is asked before OkToChangePanels. The visibility swap runs
		/// inside SuspendLayout so pnlMiddle lays out once, and the new panel's Initialize runs
		/// after layout resumes. Exceptions are logged to the event log, shown to the user, and
		/// give false.
		/// </summary>
		private bool DisplayPanel(ChildPanel pnl)
		{
			try
			{
				if (selectedPanel == null || selectedPanel.OkToClose())
				{
					if (this.OkToChangePanels(pnl))
					{
						pnlMiddle.SuspendLayout();
						try
						{
							if (selectedPanel != null) selectedPanel.Visible = false;
							pnl.Visible = true;
							selectedPanel = pnl;
							pnl.Focus();
						}
						finally
						{
							pnlMiddle.ResumeLayout();
						}
						pnl.Initialize();
					}
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				Logger.LogExceptionToEventLog(e);
				ErrorDialog.DisplayError(this, e, "An error occured when displaying the panel.");
				return false;
			}
		}

		private void mainLink_Click(object sender, System.EventArgs e)
		{
			if (sender is ImageLink)
			{
				ImageLink link = (ImageLink)sender;
				if (link.Tag is ChildPanel)
				{
					DisplayPanel((ChildPanel)link.Tag);
				}
			}
		}

		/// <summary>
		/// A panel that refuses OkToClose cancels the close. Otherwise the window bounds and the
		/// current scan operation's settings are persisted.
		/// </summary>
		private void FormMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				if ((selectedPanel != null) && !selectedPanel.OkToClose())
				{
					e.Cancel = true;
				}
				else
				{
					SaveWindowState();
					if (Program.CurrentScanOperation != null)
					{
						Program.CurrentScanOperation.WriteSettingsToRegistry();
					}
				}
			}
			catch (Exception ex)
			{
				ErrorDialog.DisplayError(this, ex, "An error occured when closing the application.");
			}
		}

		private void DisplayPurchase()
		{
			Tracer.LogEntrance();

			// An empty URL from the version manager means nothing is opened. If the lookup throws,
			// a fixed shop address is used instead.
			string url = "";
			Cursor = Cursors.WaitCursor;
			try
			{
				url = vMgr.GetPurchaseVersionURL();
			}
			catch
			{
				url = "http://www.vendor-shop.example/products/adjanitor";
			}
			finally
			{
				Cursor = Cursors.Default;
			}
			if (url != "")
				Process.Start(url);

			Tracer.LogExit();
		}

		private void DisplayHelp()
		{
			Tracer.LogEntrance();
			// Opens the fixed help page in the default browser.
			Process.Start("http://www.product-help.example/support/default.asp");
			Tracer.LogExit();
		}

		private void CheckForNewVersion()
		{
			Tracer.LogEntrance();
			vMgr.CheckForUpdate();
			Tracer.LogExit();
		}

		private Color GetRandomColor()
		{
			int r = rnd.Next(0, 255);
			int g = rnd.Next(0, 255);
			int b = rnd.Next(0, 255);
			return Color.FromArgb(r,g,b);
		}

		private void pictureBox1_DoubleClick(object sender, EventArgs e)
		{
			// Double-clicking the logo cycles to the next theme.
			ThemeManager.CurrentTheme = ThemeManager.GetNextTheme(ThemeManager.CurrentTheme);
		}

		private void pnlLeft_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The gradient is redrawn on every paint from the current theme, so a theme change
			// shows on the next repaint.
			DalnoVik.Gui.Gradient.DrawOnControl(pnlLeft, ThemeManager.CurrentTheme.Header, ThemeManager.CurrentTheme.HeaderLight, 0, e.Graphics);
		}

		private void ThemeManager_ThemeChanged(Theme newTheme)
		{
			// Applies the new theme through the same setter that Initialize uses.
			this.Theme = newTheme;
		}
	}
}
