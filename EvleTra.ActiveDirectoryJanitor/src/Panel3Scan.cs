/*
 * Loads the accounts picked on the previous panel into a grid and starts or stops a scan of them
 * from the toolbar. The ScanManager reports each finished row and the end of the scan through
 * callbacks. These callbacks use Invoke to move onto the UI thread, where they advance the
 * progress bar, re-enable the controls and show a summary. The Actions and Export buttons are
 * enabled only while rows are checked and no scan runs. Actions need a valid license and run over
 * the checked rows in a progress form, and export writes those rows as quoted, tab-separated
 * Unicode text. Initialize must run each time the panel is shown, to rebuild the action menus and
 * reload a changed selection.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Text;
using Xceed.Grid;
using Xceed.SmartUI;
using Xceed.SmartUI.Controls.MenuBar;
using Xceed.SmartUI.Controls.ToolBar;
using Xceed.Utils.Collections;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using System.Security.Cryptography;
using System.DirectoryServices;




namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Summary description for Panel3Scan.
	/// </summary>
	internal class Panel3Scan : ChildPanel
	{
		/// <summary>
		/// Created last in the constructor; it reports finished rows to onComputerCompleted and the
		/// end of the scan to onScanCompleted.
		/// </summary>
		private ScanManager			scanManager;
		private Panel2Pick			pickPanel;
		private ScanGrid			grid;

		private System.Windows.Forms.ImageList images;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblProgress;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.SaveFileDialog dlgSave;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label lblSelection;
		private System.Windows.Forms.Panel pnlMiddle;
		private System.Windows.Forms.ContextMenu mnuMain;
		private Xceed.SmartUI.Controls.ToolBar.SeparatorTool separatorTool1;
		private Xceed.SmartUI.Controls.ToolBar.SeparatorTool separatorTool2;
		private Xceed.SmartUI.Controls.ToolBar.Tool toolScan;
		private Xceed.SmartUI.Controls.ToolBar.MenuTool toolActions;
		private Xceed.SmartUI.Controls.ToolBar.Tool toolExport;
		private Xceed.SmartUI.Controls.ToolBar.SmartToolBar toolBar;
		private DalnoVik.Gui.ImageLink imageLink1;
		private System.Windows.Forms.ImageList menuImages;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		public Panel3Scan(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base (previousPanel, onSelectPanel)
		{
			// Both license keys are set before InitializeComponent creates the toolbar and
			// InitializeGrid creates the grid.
			Xceed.Grid.Licenser.LicenseKey = "YOUR-XCEED-GRID-LICENSE-KEY";
			Xceed.SmartUI.Licenser.LicenseKey = "YOUR-XCEED-SMARTUI-LICENSE-KEY";

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// x must exist before the scan manager can report a row, because onComputerCompleted
			// invokes it.
			this.x = new UpdateProgressCallBack(UpdateProgress);
			toolScan.ToolTipText = "Start the scanning operation of all\nthe accounts currently in the list.";
			this.toolExport.ToolTipText = "Export the selected (checked) account names to a file. This file can be used to import the same accounts later.";
			this.InitializeGrid();

			// Built after InitializeGrid because it takes the grid that method creates.
			this.scanManager = new ScanManager(this, this.grid, new ComputerCompleted(this.onComputerCompleted), new DalnoVik.Gui.Notification(this.onScanCompleted));
		}

		/// <summary>
		/// Depends on mnuMain and pnlMiddle from InitializeComponent. The grid fills the middle
		/// panel and shares the context menu that Initialize fills with actions.
		/// </summary>
		private void InitializeGrid()
		{
			this.grid = new ScanGrid();

			this.grid.ContextMenu = this.mnuMain;
			this.grid.Dock = DockStyle.Fill;
			this.pnlMiddle.Controls.Add(this.grid);
			this.grid.CheckedChanged += new DalnoVik.Gui.Notification(this.grid_CheckedChanged);
		}

		#region Action handling and regions

		/// <summary>
		/// Handler for the grid's context menu; senders that are not ActionMenuItem are ignored.
		/// </summary>
		private void actionMenuItemClicked(object sender, System.EventArgs e)
		{
			if (sender is ActionMenuItem)
			{
				this.DoAction(((ActionMenuItem)sender).Action);
			}
		}


		/// <summary>
		/// Shared by the context menu and the toolbar Actions menu. Unlicensed use ends at a
		/// message box. If action.Initialize returns false, nothing runs. Otherwise the progress
		/// form runs the action over the checked rows and the button state is refreshed.
		/// </summary>
		private void DoAction(ActionBase action)
		{

			// Make sure we are licensed to do the operations

			if (Licensing.LicenseIsOk == false)
			{
				MessageBox.Show(this, "This feature is not available in the unregistered version.", "Please Register", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			// Initialize
			if (action.Initialize(this))
			{
				FormComputerProgress form = new FormComputerProgress();
				form.Show(this, this.grid.CheckedRows, action);
				this.UpdateOperationButtonsState();
			}
		}

		#endregion


		#region Properties

		/// <summary>
		/// Must be set before Initialize, which rebuilds nothing and loads no accounts while this
		/// is null.
		/// </summary>
		public Panel2Pick PickPanel
		{
			get
			{
				return this.pickPanel;
			}

			set
			{
				this.pickPanel = value;
			}
		}

		#endregion

		#region ChildPanel Members

		/// <summary>
		/// pnlMiddle has a one-pixel dock padding, so its Header colour shows as a thin frame
		/// around the grid.
		/// </summary>
		public override DalnoVik.Gui.Theme Theme
		{
			get
			{
				return base.Theme;
			}
			set
			{
				base.Theme = value;

				this.BackColor = value.BackGround;
				this.pnlMiddle.BackColor = value.Header;

				this.toolBar.BackColor = value.BackGround;
				imageLink1.LinkColor = value.Dark;
			}
		}


		/// <summary>
		/// Both menus are cleared first, so showing the panel again does not duplicate entries.
		/// Accounts are reloaded only when the pick panel flags a changed selection, and the flag
		/// is then reset so that returning without new picks skips the reload.
		/// </summary>
		public override void Initialize()
		{
			if (this.pickPanel != null)
			{

				this.mnuMain.MenuItems.Clear();
				this.toolActions.Items.Clear();

				// Get a list of actions that we depend upon being given a list of computers.
				Xceed.SmartUI.Controls.MenuBar.MenuItem actionItem;
				EventHandler clickHandler = new EventHandler(this.actionMenuItemClicked);
				Xceed.SmartUI.SmartItemClickEventHandler toolItemHandler = new SmartItemClickEventHandler(this.menuItem_Click);
				// Each action gets two entries: a toolbar item that carries the action in Tag for
				// menuItem_Click, and an ActionMenuItem for the grid's context menu.
				foreach (ActionBase action in Program.CurrentScanOperation.Actions)
				{
					actionItem = new Xceed.SmartUI.Controls.MenuBar.MenuItem(action.Name);
					actionItem.Tag = action;
					actionItem.Click += toolItemHandler;
					this.toolActions.Items.Add(actionItem);
					this.mnuMain.MenuItems.Add(new ActionMenuItem(action, clickHandler));
				}

				// Add the computers picked in the previous panel if the selection has changed.
				if (this.pickPanel.SelectionIsDirty)
				{
					this.AddComputersToList(pickPanel.SelectedComputers);
					this.pickPanel.SelectionIsDirty = false;
				}
			}

			this.toolBar.Focus();
		}
		#endregion

		private void menuItem_Click(object sender, SmartItemClickEventArgs e)
		{
			if (sender is Xceed.SmartUI.Controls.MenuBar.MenuItem)
			{
				Xceed.SmartUI.Controls.MenuBar.MenuItem tool = (Xceed.SmartUI.Controls.MenuBar.MenuItem)sender;
				// Reads back the action that Initialize stored in Tag.
				ActionBase action = (ActionBase)tool.Tag;
				
				this.DoAction(action);
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Panel3Scan));
			this.images = new System.Windows.Forms.ImageList(this.components);
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label1 = new System.Windows.Forms.Label();
			this.lblProgress = new System.Windows.Forms.Label();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.dlgSave = new System.Windows.Forms.SaveFileDialog();
			this.label2 = new System.Windows.Forms.Label();
			this.lblSelection = new System.Windows.Forms.Label();
			this.pnlMiddle = new System.Windows.Forms.Panel();
			this.mnuMain = new System.Windows.Forms.ContextMenu();
			this.toolBar = new Xceed.SmartUI.Controls.ToolBar.SmartToolBar(this.components);
			this.toolScan = new Xceed.SmartUI.Controls.ToolBar.Tool("Start scanning", 0);
			this.separatorTool1 = new Xceed.SmartUI.Controls.ToolBar.SeparatorTool();
			this.toolActions = new Xceed.SmartUI.Controls.ToolBar.MenuTool("Actions");
			this.separatorTool2 = new Xceed.SmartUI.Controls.ToolBar.SeparatorTool();
			this.toolExport = new Xceed.SmartUI.Controls.ToolBar.Tool("Export selected");
			this.menuImages = new System.Windows.Forms.ImageList(this.components);
			this.imageLink1 = new DalnoVik.Gui.ImageLink();
			((System.ComponentModel.ISupportInitialize)(this.toolBar)).BeginInit();
			this.SuspendLayout();
			// 
			// images
			// 
			this.images.ImageSize = new System.Drawing.Size(16, 16);
			this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("images.ImageStream")));
			this.images.TransparentColor = System.Drawing.Color.Teal;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(152, 450);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(184, 16);
			this.progressBar1.TabIndex = 8;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 450);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 9;
			this.label1.Text = "Progress:";
			// 
			// lblProgress
			// 
			this.lblProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblProgress.Location = new System.Drawing.Point(67, 450);
			this.lblProgress.Name = "lblProgress";
			this.lblProgress.Size = new System.Drawing.Size(88, 16);
			this.lblProgress.TabIndex = 10;
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 2000;
			// 
			// dlgSave
			// 
			this.dlgSave.DefaultExt = "txt";
			this.dlgSave.Filter = "Tab separated text files (*.txt)|*.txt|All Files (*.*)|*.*";
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(345, 450);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(51, 16);
			this.label2.TabIndex = 11;
			this.label2.Text = "Selected:";
			// 
			// lblSelection
			// 
			this.lblSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lblSelection.Location = new System.Drawing.Point(393, 450);
			this.lblSelection.Name = "lblSelection";
			this.lblSelection.Size = new System.Drawing.Size(80, 16);
			this.lblSelection.TabIndex = 12;
			// 
			// pnlMiddle
			// 
			this.pnlMiddle.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pnlMiddle.DockPadding.All = 1;
			this.pnlMiddle.Location = new System.Drawing.Point(8, 32);
			this.pnlMiddle.Name = "pnlMiddle";
			this.pnlMiddle.Size = new System.Drawing.Size(536, 408);
			this.pnlMiddle.TabIndex = 13;
			// 
			// toolBar
			// 
			this.toolBar.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolBar.Items.AddRange(new object[] {
														 this.toolScan,
														 this.separatorTool1,
														 this.toolActions,
														 this.separatorTool2,
														 this.toolExport});
			this.toolBar.ItemsImageList = this.menuImages;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new System.Drawing.Size(557, 26);
			this.toolBar.TabIndex = 14;
			this.toolBar.Text = "toolBar";
			// 
			// toolScan
			// 
			this.toolScan.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.toolScan.ImageIndex = 0;
			this.toolScan.Text = "Start scanning";
			this.toolScan.Click += new Xceed.SmartUI.SmartItemClickEventHandler(this.toolScan_Click);
			// 
			// toolActions
			// 
			this.toolActions.Text = "Actions";
			// 
			// toolExport
			// 
			this.toolExport.Text = "Export selected";
			this.toolExport.Click += new Xceed.SmartUI.SmartItemClickEventHandler(this.toolExport_Click);
			// 
			// menuImages
			// 
			this.menuImages.ImageSize = new System.Drawing.Size(16, 16);
			this.menuImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("menuImages.ImageStream")));
			this.menuImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// imageLink1
			// 
			this.imageLink1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.imageLink1.Image1 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image1")));
			this.imageLink1.Image2 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image2")));
			this.imageLink1.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(255)));
			this.imageLink1.Location = new System.Drawing.Point(477, 444);
			this.imageLink1.Name = "imageLink1";
			this.imageLink1.Size = new System.Drawing.Size(92, 27);
			this.imageLink1.TabIndex = 49;
			this.imageLink1.Text = "Back";
			this.imageLink1.Click += new System.EventHandler(this.imageLink1_Click);
			// 
			// Panel3Scan
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.imageLink1);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.pnlMiddle);
			this.Controls.Add(this.lblSelection);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lblProgress);
			this.Controls.Add(this.label1);
			this.Name = "Panel3Scan";
			this.Size = new System.Drawing.Size(557, 474);
			((System.ComponentModel.ISupportInitialize)(this.toolBar)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Scanning


		/// <summary>
		/// All buttons are disabled while the manager loads the rows. Afterwards only scanning is
		/// re-enabled, and only if rows exist, so Actions and Export wait for a checked row through
		/// grid_CheckedChanged. For example, 12 loaded accounts show 0/12.
		/// </summary>
		public void AddComputersToList(ArrayList computers)
		{
			this.toolScan.Enabled = false;
			this.toolActions.Enabled = false;
			this.toolExport.Enabled = false;

			this.scanManager.AddComputersToList(computers);
			this.toolScan.Enabled = this.grid.DataRows.Count > 0;
			this.lblProgress.Text = "0/" + this.grid.DataRows.Count;
			this.UpdateSelectionInformation();
		}

		/// <summary>
		/// Invoke blocks until UpdateProgress has run on the UI thread, and the lock makes callers
		/// wait for each other, so each finished row moves the bar by exactly one step.
		/// </summary>
		private void onComputerCompleted(ScanObjectRow row)
		{
			// Invoke the event in this objects GUI thread

			lock(this)
			{
				this.Invoke(this.x);
			}
		}

		delegate void UpdateProgressCallBack();

		/// <summary>
		/// One cached delegate for UpdateProgress, reused by every row callback.
		/// </summary>
		UpdateProgressCallBack x;


		/// <summary>
		/// Maximum was set to the row count when the scan started, so after 3 of 12 rows the label
		/// reads 3/12.
		/// </summary>
		private void UpdateProgress()
		{
			// Increment the progress bar
			progressBar1.Increment(1);
			// Update the lbl showing number of finished computers.
			this.lblProgress.Text = String.Format("{0}/{1}", progressBar1.Value, progressBar1.Maximum);
		}

		/// <summary>
		/// Runs on the UI thread. It turns the Stop button back into Start and re-enables the
		/// sorting and the Back link that toolScan_Click disabled. It then shows the summary
		/// modally with the manager's scan time.
		/// </summary>
		private void ScanCompleted()
		{
			DalnoVik.Diagnostics.Tracer.LogEntrance();
			DalnoVik.Diagnostics.Tracer.Log("Clearing progress bar");
			// Reset progress bar
			progressBar1.Value = 0;


			DalnoVik.Diagnostics.Tracer.Log("Updating scan button");

			// Enable stat again
			this.EnableScanStart();

			// Update the gui to reflect state

			DalnoVik.Diagnostics.Tracer.Log("Creating ScanSummaryDialog");
			ScanSummaryDialog form = new ScanSummaryDialog(this.scanManager.ScanTime);

			DalnoVik.Diagnostics.Tracer.Log("Display ScanSummaryDialog");
			form.ShowDialog(this);
			DalnoVik.Diagnostics.Tracer.LogExit();
		}

		/// <summary>
		/// Invoke returns only after ScanCompleted, including the modal summary dialog, has
		/// finished.
		/// </summary>
		private void onScanCompleted()
		{
			DalnoVik.Diagnostics.Tracer.LogEntrance();
			
			// Make sure that the updating of the GUI is done in the correct thread
			this.Invoke(new ScanCompletedDelegate(this.ScanCompleted));
			
			DalnoVik.Diagnostics.Tracer.LogExit();
		}


		private void toolScan_Click(object sender, System.EventArgs e)
		{
		}

		public bool IsScanning
		{
			get
			{
				return scanManager.IsScanning;
			}
		}



		/// <summary>
		/// A count of zero checked rows or a running scan disables both buttons together.
		/// </summary>
		private void UpdateOperationButtonsState()
		{
			// Disabled until at least one computer is checked or during scanning
			int checkedRows = this.grid.CheckedRows.Count;
			this.toolActions.Enabled = (checkedRows > 0) && !this.IsScanning;
			this.toolExport.Enabled = (checkedRows > 0) && !this.IsScanning;
		}


		#endregion

		#region IComputerActionHandler Members

		/// <summary>
		/// Closing is always allowed, even while a scan runs.
		/// </summary>
		public override bool OkToClose()
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Any existing file is deleted and then opened for append, so each export starts from an
		/// empty file. Columns 0 and 1 are left out of both the header and the rows. Errors while
		/// writing, deleting or opening are shown in a dialog, and the writer is closed if it was
		/// opened.
		/// </summary>
		private void ExportCheckedObjects()
		{
			if (this.dlgSave.ShowDialog(this) == DialogResult.OK)
			{
				this.Cursor = Cursors.WaitCursor;
				StreamWriter sw = null;
				try
				{
					File.Delete(this.dlgSave.FileName);
					sw = new StreamWriter(this.dlgSave.FileName, true, Encoding.Unicode);
					StringBuilder line = new StringBuilder();


					foreach (Column column in this.grid.Columns)
					{
						if (column.Index > 1)
						{
							// Inner quotes are doubled, so the title Say "hi" is written as "Say
							// ""hi""" followed by a tab.
							line.AppendFormat("\"{0}\"\t", column.Title.Replace("\"", "\"\""));
						}
					}
					// Drops the tab after the last title; titles A and B give "A"<tab>"B".
					line.Remove(line.Length - 1, 1);


					sw.WriteLine(line.ToString());

					if (this.grid.CheckedRows.Count != 0)
					{
						string value;
						foreach (ScanObjectRow target in this.grid.CheckedRows)
						{
							// Empties the builder so the header or the previous row does not carry
							// into this row.
							line.Remove(0,line.Length);
							foreach (Cell cell in target.Cells)
							{
								if (cell.ParentColumn.Index > 1)
								{
									value = PropertyValueToString(cell.Value);
									
									line.AppendFormat("\"{0}\"\t", value);
								}					
							}
							line.Remove(line.Length - 1, 1);
							sw.WriteLine(line.ToString());
						}
					}
				}
				catch (Exception err)
				{
					ErrorDialog.DisplayError(this, err);
				}
				finally
				{
					if (sw != null)
					{
						sw.Close();
					}
					this.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Values that look empty export as blank fields: null, DateTime.MinValue, false and
		/// integer 0 all give an empty string. True gives Yes, 5 gives 5, and anything else uses
		/// ToString. Quotes are doubled here because the caller wraps the result without escaping
		/// it.
		/// </summary>
		private string PropertyValueToString(object value)
		{
			string propValue = "";
			if (value == null)
			{
				propValue = "";
			}
			else if (value is System.DateTime)
			{
				if ((DateTime)value != DateTime.MinValue)
				{
					propValue = value.ToString();
				}

			}
			else if (value is System.Boolean)
			{
				if ((bool)value)
				{
					propValue = "Yes";
				}

			}
			else if (value is System.Int32)
			{
				if (((int)value) != 0)
				{
					propValue = value.ToString();
				}

			}
			else
			{
				propValue = value.ToString();
			}
			return propValue.Replace("\"", "\"\"");

		}


		private void UpdateSelectionInformation()
		{
			// Shows checked rows over total rows, for example 3/12.
			lblSelection.Text = this.grid.CheckedRows.Count.ToString() + "/" + this.grid.DataRows.Count.ToString();
		}

		private void grid_CheckedChanged()
		{
			UpdateSelectionInformation();
			UpdateOperationButtonsState();
		}

		/// <summary>
		/// One button both starts and stops the scan. Stopping shows Aborting and leaves the button
		/// disabled until ScanCompleted re-enables it. Starting locks Actions, Export, Back,
		/// sorting and the button itself. It then blocks the UI thread on the wait handle until the
		/// manager signals, so the Stop label appears only once scanning is under way.
		/// </summary>
		private void toolScan_Click(object sender, SmartItemClickEventArgs e)
		{
			try
			{
				if (scanManager.IsScanning)
				{
					// Change the text
					toolScan.Text = "Aborting...";
					toolScan.ImageIndex = 2;
					// Disable the button
					toolScan.Enabled = false;

					scanManager.StopScanning();
				}
				else
				{
					// Valid grid pointer
					progressBar1.Maximum = this.grid.DataRows.Count;
					progressBar1.Value = 0;
					this.lblProgress.Text = "0 / " + progressBar1.Maximum;
					this.toolActions.Enabled = false;
					this.toolExport.Enabled = false;
					this.imageLink1.Enabled = false;
					this.grid.Sortable = false;
					this.toolScan.Enabled = false;

					// Reset must come before StartScanning; otherwise a handle still signalled
					// from an earlier scan would let WaitOne return at once.
					scanManager.WaitHandle.Reset();

					// Start the scan
					scanManager.StartScanning();

					// Wait until all threads have started up before continuing.
					scanManager.WaitHandle.WaitOne();

					// Change the text
					toolScan.Text = "Stop &Scanning";
					toolScan.ImageIndex = 1;
					toolScan.Enabled = true;

				}
			}
			catch (Exception err)
			{
				ErrorDialog.DisplayError(this, err, "An error occured when starting or stopping the scanning operations.");
				if (!scanManager.IsScanning)
				{
					this.EnableScanStart();
				}
			}
		}

		/// <summary>
		/// Turns the Stop button back into Start and re-enables what toolScan_Click disabled.
		/// </summary>
		private void EnableScanStart()
		{
			toolScan.Text = "Start &Scanning";
			toolScan.ImageIndex = 0;
			toolScan.Enabled = true;
			this.grid.Sortable = true;
			this.imageLink1.Enabled = true;
			this.UpdateOperationButtonsState();
		}

		private void toolExport_Click(object sender, SmartItemClickEventArgs e)
		{
			// With nothing checked, no save dialog opens.
			if (this.grid.CheckedRows.Count > 0)
			{
				this.ExportCheckedObjects();
			}
		}

		/// <summary>
		/// Back link; disabled by toolScan_Click during a scan and re-enabled in ScanCompleted.
		/// </summary>
		private void imageLink1_Click(object sender, System.EventArgs e)
		{
			this.ShowPreviousPanel();
		}

	}
	#region ActionMenuItem

	/// <summary>
	/// A context-menu entry labelled with its action's name that keeps the action, so
	/// actionMenuItemClicked can read it back from the sender.
	/// </summary>
	internal class ActionMenuItem : System.Windows.Forms.MenuItem
	{
		private ActionBase action;

		public ActionMenuItem(ActionBase action, System.EventHandler handler) : base(action.Name, handler)
		{
			this.action = action;
		}

		public ActionBase Action
		{
			get
			{
				return this.action;
			}
		}
	}

	#endregion
}
