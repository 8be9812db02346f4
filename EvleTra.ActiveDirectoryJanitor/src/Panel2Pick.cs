/*
 * Wizard page where the user builds the list of accounts to scan, by typing a name, by picking an
 * Active Directory container or by importing a text file. Each way hands lsvSelectedComputers to
 * Program.CurrentScanOperation, which adds or removes the list items itself; this page only reads
 * them back through SelectedComputers. The three ways sit in collapsible panels chained through
 * LinkMenuItem. The domain combo writes CurrentDomain, which the name, container and file pickers
 * all read. A file import runs on a worker thread, and the FileImported callback restores the
 * controls it disabled.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	
	/// <summary>
	/// Wizard page for picking the accounts to scan.
	/// </summary>
	internal class Panel2Pick : ChildPanel
	{
		/// <summary>
		/// Holds the three LinkMenuItem objects so that Panel2Pick_VisibleChanged can collapse
		/// every pick panel in one loop.
		/// </summary>
		private ArrayList pickLinks;
		private ListView lsvSelectedComputers;
		private ColumnHeader columnHeader4;
		private Label label6;
		private Label lblPickComputers;
		private Panel pnlPick1;
		private Panel panel5;
		private Label label8;
		private TextBox txtComputerName;
		private Button btnAddComputerManually;
		private Panel pnlPick3;
		private Panel panel7;
		private Label label9;
		private TextBox txtFileName;
		private Button btnBrowse;
		private Button btnAddFromFile;
		private CheckBox chkExcludeFirstLine;
		private Panel pnlPick2;
		private Panel panel9;
		private Label label10;
		private CheckBox chkRecursive;
		private Button btnAddFromAD;
		private OuBrowser ouBrowser;
		private OpenFileDialog dlgOpen;
		private DalnoVik.Gui.ImageLink lnkPick3;
		private DalnoVik.Gui.ImageLink lnkPick2;
		private DalnoVik.Gui.ImageLink lnkPick1;
		private ImageList images;
		private TextBox txtHelp;
		private ContextMenu mnuContectSelectedComputers;
		private System.Windows.Forms.MenuItem mnuSelectAll;
		private System.Windows.Forms.MenuItem mnuUnselectAll;
		private System.Windows.Forms.MenuItem mnuRemoveSelected;
		private ToolTip toolTip1;
		private ProgressBar progFileImport;
		private Button btnRemoveComputerFromSelection;
		private PictureBox picDomain;
		private ComboBox domainsBox;
		private Label label1;
		private Button btnClear;
		private ImageList imageList1;
		private ImageLink lnkSelectProperties;
		private ImageLink lnkBack;
		private ImageLink lnkScan;
		private IContainer components;

		/// <summary>
		/// InitializeComponent must run before the rest of this constructor, because the remaining
		/// lines use the controls it creates, and txtHelp.Parent is only set once it has been added
		/// to this page.
		/// </summary>
		public Panel2Pick(ChildPanel previousPanel, OnSelectPanel onSelectPanel) : base(previousPanel, onSelectPanel)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			AutoCompletion.EnableFileSystemAutoCompletion(txtFileName);
			txtHelp.ReadOnly = true;
			txtHelp.BackColor = txtHelp.Parent.BackColor;

			// The items are built last to first because each one takes the next item as its final
			// argument; the chain ends with null at the file-import item.
			this.pickLinks = new ArrayList();
			LinkMenuItem linkMenuSelect3 = new LinkMenuItem(lnkPick3, this.pnlPick3, false, null);
			LinkMenuItem linkMenuSelect2 = new LinkMenuItem(lnkPick2, this.pnlPick2, true, linkMenuSelect3);
			LinkMenuItem linkMenuSelect1 = new LinkMenuItem(lnkPick1, this.pnlPick1, false, linkMenuSelect2);
			this.pickLinks.Add(linkMenuSelect1);
			this.pickLinks.Add(linkMenuSelect2);
			this.pickLinks.Add(linkMenuSelect3);

			lnkPick1.ToolTip = "Enter a account name or part of an account name\nto look for in the Active Directory. Use * to find all accounts.";
			this.toolTip1.SetToolTip(this.label8, "Enter an account name or part of an account name\nto look for in the Active Directory. Use * to find all accounts.");
			lnkPick2.ToolTip = "Select a domain or organizational\nunit in the Active Directory.";
			lnkPick3.ToolTip = "Import account names from a file. The file must\ncontain the account names in the leftmost column.";
			this.lnkBack.ToolTip =  "Go back to the welcome screen, to select which type of scan to start.";
			this.lnkScan.ToolTip = "Click here to move on to the Scan page. Then click Start Scanning on the last page to start the scan.";
			this.lnkSelectProperties.ToolTip = "Click here to select which properties to scan, to use the same properties as the last time you scanned\nyou may skip this step and click the Scan link instead.";

			this.toolTip1.SetToolTip(this.chkExcludeFirstLine, "Check this option to ignore a possible\nheader row in the text file.");
			this.toolTip1.SetToolTip(this.chkRecursive, "Check this option to include all the accounts in the\nselected container as well as all sub containers.");
			this.toolTip1.SetToolTip(this.btnRemoveComputerFromSelection, "Removes the selected accounts from the\nlist of currently selected account.");
			this.toolTip1.SetToolTip(this.picDomain, "Click to pick accounts from another domain. This will\naffect all the different ways of picking accounts.");
			this.toolTip1.SetToolTip(this.domainsBox, "Click to pick accounts from another domain. This will\naffect all the different ways of picking accounts.");
		}

		/// <summary>
		/// Passed as the OnFileImportCompleted callback to AddObjectsFromFile; it undoes the
		/// disabling done in btnAddFromFile_Click and resets and hides the progress bar.
		/// </summary>
		private void FileImported()
		{
			this.btnAddFromFile.Enabled = true;
			this.btnBrowse.Enabled = true;
			this.chkExcludeFirstLine.Enabled = true;
			this.progFileImport.Value = 0;
			this.progFileImport.Visible = false;
		}

		#region Methods

		public override DalnoVik.Gui.Theme Theme
		{
			get
			{
				return base.Theme;
			}
			set
			{
				// The base is set first, then the page is recoloured. Each outer pnlPick panel
				// gets Header and its docked inner panel gets HeaderLight; with Padding(1) the
				// outer colour shows as a one-pixel border.
				base.Theme = value;

				BackColor = value.BackGround;
				this.txtHelp.BackColor = value.BackGround;

				this.lblPickComputers.ForeColor = value.Dark;
				this.lnkSelectProperties.LinkColor = value.Dark;
				this.lnkScan.LinkColor = value.Dark;

				this.lnkPick1.LinkColor = value.Dark;
				this.lnkPick2.LinkColor = value.Dark;
				this.lnkPick3.LinkColor = value.Dark;
				this.lnkBack.LinkColor = value.Dark;

				this.panel5.BackColor = value.HeaderLight;
				this.panel9.BackColor = value.HeaderLight;
				this.panel7.BackColor = value.HeaderLight;

				this.pnlPick1.BackColor = value.Header;
				this.pnlPick2.BackColor = value.Header;
				this.pnlPick3.BackColor = value.Header;
			}
		}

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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Panel2Pick));
			this.lsvSelectedComputers = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.mnuContectSelectedComputers = new System.Windows.Forms.ContextMenu();
			this.mnuSelectAll = new System.Windows.Forms.MenuItem();
			this.mnuUnselectAll = new System.Windows.Forms.MenuItem();
			this.mnuRemoveSelected = new System.Windows.Forms.MenuItem();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.images = new System.Windows.Forms.ImageList(this.components);
			this.lnkSelectProperties = new DalnoVik.Gui.ImageLink();
			this.lnkPick3 = new DalnoVik.Gui.ImageLink();
			this.lnkPick2 = new DalnoVik.Gui.ImageLink();
			this.lnkPick1 = new DalnoVik.Gui.ImageLink();
			this.txtHelp = new System.Windows.Forms.TextBox();
			this.btnRemoveComputerFromSelection = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.lblPickComputers = new System.Windows.Forms.Label();
			this.pnlPick1 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.btnAddComputerManually = new System.Windows.Forms.Button();
			this.label8 = new System.Windows.Forms.Label();
			this.txtComputerName = new System.Windows.Forms.TextBox();
			this.pnlPick3 = new System.Windows.Forms.Panel();
			this.panel7 = new System.Windows.Forms.Panel();
			this.progFileImport = new System.Windows.Forms.ProgressBar();
			this.chkExcludeFirstLine = new System.Windows.Forms.CheckBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.label9 = new System.Windows.Forms.Label();
			this.btnAddFromFile = new System.Windows.Forms.Button();
			this.txtFileName = new System.Windows.Forms.TextBox();
			this.pnlPick2 = new System.Windows.Forms.Panel();
			this.panel9 = new System.Windows.Forms.Panel();
			this.chkRecursive = new System.Windows.Forms.CheckBox();
			this.btnAddFromAD = new System.Windows.Forms.Button();
			this.ouBrowser = new EvleTra.ActiveDirectoryJanitor.OuBrowser();
			this.label10 = new System.Windows.Forms.Label();
			this.dlgOpen = new System.Windows.Forms.OpenFileDialog();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.lnkBack = new DalnoVik.Gui.ImageLink();
			this.picDomain = new System.Windows.Forms.PictureBox();
			this.domainsBox = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.btnClear = new System.Windows.Forms.Button();
			this.lnkScan = new DalnoVik.Gui.ImageLink();
			this.pnlPick1.SuspendLayout();
			this.panel5.SuspendLayout();
			this.pnlPick3.SuspendLayout();
			this.panel7.SuspendLayout();
			this.pnlPick2.SuspendLayout();
			this.panel9.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picDomain)).BeginInit();
			this.SuspendLayout();
			// 
			// lsvSelectedComputers
			// 
			this.lsvSelectedComputers.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lsvSelectedComputers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																									this.columnHeader4});
			this.lsvSelectedComputers.ContextMenu = this.mnuContectSelectedComputers;
			this.lsvSelectedComputers.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.lsvSelectedComputers.Location = new System.Drawing.Point(323, 152);
			this.lsvSelectedComputers.Name = "lsvSelectedComputers";
			this.lsvSelectedComputers.Size = new System.Drawing.Size(240, 181);
			this.lsvSelectedComputers.SmallImageList = this.imageList1;
			this.lsvSelectedComputers.TabIndex = 53;
			this.lsvSelectedComputers.UseCompatibleStateImageBehavior = false;
			this.lsvSelectedComputers.View = System.Windows.Forms.View.Details;
			this.lsvSelectedComputers.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lsvSelectedComputers_KeyDown);
			// 
			// columnHeader4
			// 
			this.columnHeader4.Text = "Account";
			this.columnHeader4.Width = 215;
			// 
			// mnuContectSelectedComputers
			// 
			this.mnuContectSelectedComputers.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																										 this.mnuSelectAll,
																										 this.mnuUnselectAll,
																										 this.mnuRemoveSelected});
			// 
			// mnuSelectAll
			// 
			this.mnuSelectAll.Index = 0;
			this.mnuSelectAll.Text = "&Select All";
			this.mnuSelectAll.Click += new System.EventHandler(this.mnuSelectAll_Click);
			// 
			// mnuUnselectAll
			// 
			this.mnuUnselectAll.Index = 1;
			this.mnuUnselectAll.Text = "&Unselect All";
			this.mnuUnselectAll.Click += new System.EventHandler(this.mnuUnselectAll_Click);
			// 
			// mnuRemoveSelected
			// 
			this.mnuRemoveSelected.Index = 2;
			this.mnuRemoveSelected.Text = "&Remove Selected";
			this.mnuRemoveSelected.Click += new System.EventHandler(this.mnuRemoveSelected_Click);
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			// 
			// images
			// 
			this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("images.ImageStream")));
			this.images.TransparentColor = System.Drawing.Color.Teal;
			this.images.Images.SetKeyName(0, "");
			this.images.Images.SetKeyName(1, "");
			this.images.Images.SetKeyName(2, "");
			this.images.Images.SetKeyName(3, "");
			this.images.Images.SetKeyName(4, "");
			this.images.Images.SetKeyName(5, "");
			// 
			// lnkSelectProperties
			// 
			this.lnkSelectProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkSelectProperties.Image1 = ((System.Drawing.Image)(resources.GetObject("lnkSelectProperties.Image1")));
			this.lnkSelectProperties.Image2 = ((System.Drawing.Image)(resources.GetObject("lnkSelectProperties.Image2")));
			this.lnkSelectProperties.LinkColor = System.Drawing.Color.FromArgb(0, 0, 255);
			this.lnkSelectProperties.LinkEnabled = true;
			this.lnkSelectProperties.Location = new System.Drawing.Point(446, 383);
			this.lnkSelectProperties.Name = "lnkSelectProperties";
			this.lnkSelectProperties.Size = new System.Drawing.Size(133, 27);
			this.lnkSelectProperties.TabIndex = 8;
			this.lnkSelectProperties.Text = "Select properties";
			this.lnkSelectProperties.Click += new System.EventHandler(this.mainLinkScan2_Click);
			// 
			// lnkPick3
			// 
			this.lnkPick3.Image1 = ((System.Drawing.Image)(resources.GetObject("lnkPick3.Image1")));
			this.lnkPick3.Image2 = ((System.Drawing.Image)(resources.GetObject("lnkPick3.Image2")));
			this.lnkPick3.LinkColor = System.Drawing.Color.FromArgb(0, 0, 255);
			this.lnkPick3.LinkEnabled = true;
			this.lnkPick3.Location = new System.Drawing.Point(30, 263);
			this.lnkPick3.Name = "lnkPick3";
			this.lnkPick3.Size = new System.Drawing.Size(287, 27);
			this.lnkPick3.TabIndex = 4;
			this.lnkPick3.Text = "Import text file";
			// 
			// lnkPick2
			// 
			this.lnkPick2.Image1 = ((System.Drawing.Image)(resources.GetObject("lnkPick2.Image1")));
			this.lnkPick2.Image2 = ((System.Drawing.Image)(resources.GetObject("lnkPick2.Image2")));
			this.lnkPick2.LinkColor = System.Drawing.Color.FromArgb(0, 0, 255);
			this.lnkPick2.LinkEnabled = true;
			this.lnkPick2.Location = new System.Drawing.Point(30, 231);
			this.lnkPick2.Name = "lnkPick2";
			this.lnkPick2.Size = new System.Drawing.Size(287, 27);
			this.lnkPick2.TabIndex = 2;
			this.lnkPick2.Text = "Pick accounts from Active Directory";
			// 
			// lnkPick1
			// 
			this.lnkPick1.Image1 = ((System.Drawing.Image)(resources.GetObject("lnkPick1.Image1")));
			this.lnkPick1.Image2 = ((System.Drawing.Image)(resources.GetObject("lnkPick1.Image2")));
			this.lnkPick1.LinkColor = System.Drawing.Color.FromArgb(0, 0, 255);
			this.lnkPick1.LinkEnabled = true;
			this.lnkPick1.Location = new System.Drawing.Point(30, 199);
			this.lnkPick1.Name = "lnkPick1";
			this.lnkPick1.Size = new System.Drawing.Size(287, 27);
			this.lnkPick1.TabIndex = 0;
			this.lnkPick1.Text = "Pick accounts manually";
			// 
			// txtHelp
			// 
			this.txtHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtHelp.Location = new System.Drawing.Point(24, 56);
			this.txtHelp.Multiline = true;
			this.txtHelp.Name = "txtHelp";
			this.txtHelp.Size = new System.Drawing.Size(541, 64);
			this.txtHelp.TabIndex = 48;
			this.txtHelp.TabStop = false;
			this.txtHelp.Text = resources.GetString("txtHelp.Text");
			// 
			// btnRemoveComputerFromSelection
			// 
			this.btnRemoveComputerFromSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemoveComputerFromSelection.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnRemoveComputerFromSelection.Location = new System.Drawing.Point(322, 349);
			this.btnRemoveComputerFromSelection.Name = "btnRemoveComputerFromSelection";
			this.btnRemoveComputerFromSelection.Size = new System.Drawing.Size(116, 23);
			this.btnRemoveComputerFromSelection.TabIndex = 7;
			this.btnRemoveComputerFromSelection.Text = "&Remove selected";
			this.btnRemoveComputerFromSelection.Click += new System.EventHandler(this.btnRemoveComputerFromSelection_Click);
			// 
			// label6
			// 
			this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label6.AutoSize = true;
			this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label6.Location = new System.Drawing.Point(321, 136);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(118, 13);
			this.label6.TabIndex = 43;
			this.label6.Text = "Selected Accounts:";
			// 
			// lblPickComputers
			// 
			this.lblPickComputers.AutoSize = true;
			this.lblPickComputers.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblPickComputers.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(135)), ((System.Byte)(220)));
			this.lblPickComputers.Location = new System.Drawing.Point(16, 16);
			this.lblPickComputers.Name = "lblPickComputers";
			this.lblPickComputers.Size = new System.Drawing.Size(191, 24);
			this.lblPickComputers.TabIndex = 42;
			this.lblPickComputers.Text = "Pick accounts to scan";
			// 
			// pnlPick1
			// 
			this.pnlPick1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlPick1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(210)), ((System.Byte)(228)), ((System.Byte)(219)));
			this.pnlPick1.Controls.Add(this.panel5);
			this.pnlPick1.Location = new System.Drawing.Point(54, 232);
			this.pnlPick1.Name = "pnlPick1";
			this.pnlPick1.Padding = new System.Windows.Forms.Padding(1);
			this.pnlPick1.Size = new System.Drawing.Size(253, 88);
			this.pnlPick1.TabIndex = 1;
			this.pnlPick1.TabStop = true;
			this.pnlPick1.Visible = false;
			this.pnlPick1.VisibleChanged += new System.EventHandler(this.pnlPick1_VisibleChanged);
			// 
			// panel5
			// 
			this.panel5.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(244)), ((System.Byte)(242)));
			this.panel5.Controls.Add(this.btnAddComputerManually);
			this.panel5.Controls.Add(this.label8);
			this.panel5.Controls.Add(this.txtComputerName);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Location = new System.Drawing.Point(1, 1);
			this.panel5.Name = "panel5";
			this.panel5.Size = new System.Drawing.Size(251, 86);
			this.panel5.TabIndex = 0;
			this.panel5.TabStop = true;
			// 
			// btnAddComputerManually
			// 
			this.btnAddComputerManually.Enabled = false;
			this.btnAddComputerManually.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAddComputerManually.Location = new System.Drawing.Point(8, 56);
			this.btnAddComputerManually.Name = "btnAddComputerManually";
			this.btnAddComputerManually.Size = new System.Drawing.Size(75, 23);
			this.btnAddComputerManually.TabIndex = 1;
			this.btnAddComputerManually.Text = "&Add";
			this.btnAddComputerManually.Click += new System.EventHandler(this.btnAddComputerManually_Click);
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label8.Location = new System.Drawing.Point(7, 8);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(92, 13);
			this.label8.TabIndex = 28;
			this.label8.Text = "Account name:";
			// 
			// txtComputerName
			// 
			this.txtComputerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtComputerName.Location = new System.Drawing.Point(7, 26);
			this.txtComputerName.Name = "txtComputerName";
			this.txtComputerName.Size = new System.Drawing.Size(237, 20);
			this.txtComputerName.TabIndex = 0;
			this.txtComputerName.TextChanged += new System.EventHandler(this.txtComputerName_TextChanged);
			// 
			// pnlPick3
			// 
			this.pnlPick3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlPick3.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(210)), ((System.Byte)(228)), ((System.Byte)(219)));
			this.pnlPick3.Controls.Add(this.panel7);
			this.pnlPick3.Location = new System.Drawing.Point(54, 296);
			this.pnlPick3.Name = "pnlPick3";
			this.pnlPick3.Padding = new System.Windows.Forms.Padding(1);
			this.pnlPick3.Size = new System.Drawing.Size(253, 126);
			this.pnlPick3.TabIndex = 5;
			this.pnlPick3.TabStop = true;
			this.pnlPick3.Visible = false;
			this.pnlPick3.VisibleChanged += new System.EventHandler(this.pnlPick3_VisibleChanged);
			// 
			// panel7
			// 
			this.panel7.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(244)), ((System.Byte)(242)));
			this.panel7.Controls.Add(this.progFileImport);
			this.panel7.Controls.Add(this.chkExcludeFirstLine);
			this.panel7.Controls.Add(this.btnBrowse);
			this.panel7.Controls.Add(this.label9);
			this.panel7.Controls.Add(this.btnAddFromFile);
			this.panel7.Controls.Add(this.txtFileName);
			this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel7.Location = new System.Drawing.Point(1, 1);
			this.panel7.Name = "panel7";
			this.panel7.Size = new System.Drawing.Size(251, 124);
			this.panel7.TabIndex = 27;
			this.panel7.TabStop = true;
			// 
			// progFileImport
			// 
			this.progFileImport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progFileImport.Location = new System.Drawing.Point(8, 106);
			this.progFileImport.Name = "progFileImport";
			this.progFileImport.Size = new System.Drawing.Size(235, 10);
			this.progFileImport.TabIndex = 30;
			this.progFileImport.Visible = false;
			// 
			// chkExcludeFirstLine
			// 
			this.chkExcludeFirstLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkExcludeFirstLine.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkExcludeFirstLine.Location = new System.Drawing.Point(8, 48);
			this.chkExcludeFirstLine.Name = "chkExcludeFirstLine";
			this.chkExcludeFirstLine.Size = new System.Drawing.Size(235, 24);
			this.chkExcludeFirstLine.TabIndex = 3;
			this.chkExcludeFirstLine.Text = "&Exclude first line in file";
			// 
			// btnBrowse
			// 
			this.btnBrowse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnBrowse.Location = new System.Drawing.Point(7, 77);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(75, 23);
			this.btnBrowse.TabIndex = 1;
			this.btnBrowse.Text = "&Browse...";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label9.Location = new System.Drawing.Point(7, 8);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(65, 13);
			this.label9.TabIndex = 29;
			this.label9.Text = "File name:";
			// 
			// btnAddFromFile
			// 
			this.btnAddFromFile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAddFromFile.Location = new System.Drawing.Point(95, 77);
			this.btnAddFromFile.Name = "btnAddFromFile";
			this.btnAddFromFile.Size = new System.Drawing.Size(75, 23);
			this.btnAddFromFile.TabIndex = 2;
			this.btnAddFromFile.Text = "&Add";
			this.btnAddFromFile.Click += new System.EventHandler(this.btnAddFromFile_Click);
			// 
			// txtFileName
			// 
			this.txtFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtFileName.Location = new System.Drawing.Point(7, 26);
			this.txtFileName.Name = "txtFileName";
			this.txtFileName.Size = new System.Drawing.Size(237, 20);
			this.txtFileName.TabIndex = 0;
			this.txtFileName.TextChanged += new System.EventHandler(this.txtFileName_TextChanged);
			// 
			// pnlPick2
			// 
			this.pnlPick2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.pnlPick2.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(210)), ((System.Byte)(228)), ((System.Byte)(219)));
			this.pnlPick2.Controls.Add(this.panel9);
			this.pnlPick2.ForeColor = System.Drawing.Color.Black;
			this.pnlPick2.Location = new System.Drawing.Point(54, 264);
			this.pnlPick2.Name = "pnlPick2";
			this.pnlPick2.Padding = new System.Windows.Forms.Padding(1);
			this.pnlPick2.Size = new System.Drawing.Size(253, 121);
			this.pnlPick2.TabIndex = 3;
			this.pnlPick2.TabStop = true;
			this.pnlPick2.Visible = false;
			this.pnlPick2.VisibleChanged += new System.EventHandler(this.pnlPick2_VisibleChanged);
			// 
			// panel9
			// 
			this.panel9.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(244)), ((System.Byte)(242)));
			this.panel9.Controls.Add(this.chkRecursive);
			this.panel9.Controls.Add(this.btnAddFromAD);
			this.panel9.Controls.Add(this.ouBrowser);
			this.panel9.Controls.Add(this.label10);
			this.panel9.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel9.Location = new System.Drawing.Point(1, 1);
			this.panel9.Name = "panel9";
			this.panel9.Size = new System.Drawing.Size(251, 119);
			this.panel9.TabIndex = 0;
			this.panel9.TabStop = true;
			// 
			// chkRecursive
			// 
			this.chkRecursive.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.chkRecursive.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkRecursive.Location = new System.Drawing.Point(96, 81);
			this.chkRecursive.Name = "chkRecursive";
			this.chkRecursive.Size = new System.Drawing.Size(149, 32);
			this.chkRecursive.TabIndex = 2;
			this.chkRecursive.Text = "&Include accounts in sub containers";
			// 
			// btnAddFromAD
			// 
			this.btnAddFromAD.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnAddFromAD.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAddFromAD.Location = new System.Drawing.Point(8, 84);
			this.btnAddFromAD.Name = "btnAddFromAD";
			this.btnAddFromAD.Size = new System.Drawing.Size(75, 23);
			this.btnAddFromAD.TabIndex = 1;
			this.btnAddFromAD.Text = "&Add";
			this.btnAddFromAD.Click += new System.EventHandler(this.btnAddFromAD_Click);
			// 
			// ouBrowser
			// 
			this.ouBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ouBrowser.Location = new System.Drawing.Point(7, 32);
			this.ouBrowser.Name = "ouBrowser";
			this.ouBrowser.Size = new System.Drawing.Size(237, 41);
			this.ouBrowser.TabIndex = 0;
			this.ouBrowser.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treAD_AfterSelect);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label10.Location = new System.Drawing.Point(7, 8);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(102, 13);
			this.label10.TabIndex = 29;
			this.label10.Text = "Active Directory:";
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 1000;
			// 
			// lnkBack
			// 
			this.lnkBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkBack.Image1 = ((System.Drawing.Image)(resources.GetObject("lnkBack.Image1")));
			this.lnkBack.Image2 = ((System.Drawing.Image)(resources.GetObject("lnkBack.Image2")));
			this.lnkBack.LinkColor = System.Drawing.Color.FromArgb(0, 0, 255);
			this.lnkBack.LinkEnabled = true;
			this.lnkBack.Location = new System.Drawing.Point(326, 381);
			this.lnkBack.Name = "lnkBack";
			this.lnkBack.Size = new System.Drawing.Size(155, 27);
			this.lnkBack.TabIndex = 65;
			this.lnkBack.Text = "Back";
			this.lnkBack.Click += new System.EventHandler(this.lnkBack_Click);
			// 
			// picDomain
			// 
			this.picDomain.BackColor = System.Drawing.Color.Transparent;
			this.picDomain.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picDomain.Image = ((System.Drawing.Image)(resources.GetObject("picDomain.Image")));
			this.picDomain.Location = new System.Drawing.Point(29, 148);
			this.picDomain.Name = "picDomain";
			this.picDomain.Size = new System.Drawing.Size(24, 24);
			this.picDomain.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picDomain.TabIndex = 61;
			this.picDomain.TabStop = false;
			// 
			// domainsBox
			// 
			this.domainsBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.domainsBox.Location = new System.Drawing.Point(55, 152);
			this.domainsBox.Name = "domainsBox";
			this.domainsBox.Size = new System.Drawing.Size(231, 21);
			this.domainsBox.TabIndex = 60;
			this.domainsBox.SelectedIndexChanged += new System.EventHandler(this.domainsBox_SelectedIndexChanged);
			this.domainsBox.DropDown += new System.EventHandler(this.domainsBox_DropDown);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(52, 136);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(107, 13);
			this.label1.TabIndex = 62;
			this.label1.Text = "Selected Domain:";
			// 
			// btnClear
			// 
			this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClear.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClear.Location = new System.Drawing.Point(446, 349);
			this.btnClear.Name = "btnClear";
			this.btnClear.Size = new System.Drawing.Size(112, 23);
			this.btnClear.TabIndex = 63;
			this.btnClear.Text = "&Remove all";
			this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
			// 
			// lnkScan
			// 
			this.lnkScan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.lnkScan.Image1 = ((System.Drawing.Image)(resources.GetObject("lnkScan.Image1")));
			this.lnkScan.Image2 = ((System.Drawing.Image)(resources.GetObject("lnkScan.Image2")));
			this.lnkScan.LinkColor = System.Drawing.Color.FromArgb(0, 0, 255);
			this.lnkScan.LinkEnabled = true;
			this.lnkScan.Location = new System.Drawing.Point(446, 415);
			this.lnkScan.Name = "lnkScan";
			this.lnkScan.Size = new System.Drawing.Size(140, 27);
			this.lnkScan.TabIndex = 64;
			this.lnkScan.Text = "To scan page";
			this.lnkScan.Click += new System.EventHandler(this.lnkScan_Click);
			// 
			// Panel2Pick
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnRemoveComputerFromSelection);
			this.Controls.Add(this.lnkScan);
			this.Controls.Add(this.btnClear);
			this.Controls.Add(this.pnlPick3);
			this.Controls.Add(this.pnlPick2);
			this.Controls.Add(this.lsvSelectedComputers);
			this.Controls.Add(this.lnkPick3);
			this.Controls.Add(this.lnkPick2);
			this.Controls.Add(this.lnkPick1);
			this.Controls.Add(this.txtHelp);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.lblPickComputers);
			this.Controls.Add(this.pnlPick1);
			this.Controls.Add(this.picDomain);
			this.Controls.Add(this.domainsBox);
			this.Controls.Add(this.lnkSelectProperties);
			this.Controls.Add(this.lnkBack);
			this.Controls.Add(this.label1);
			this.Name = "Panel2Pick";
			this.Size = new System.Drawing.Size(579, 447);
			this.VisibleChanged += new System.EventHandler(this.Panel2Pick_VisibleChanged);
			this.pnlPick1.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel5.PerformLayout();
			this.pnlPick3.ResumeLayout(false);
			this.panel7.ResumeLayout(false);
			this.panel7.PerformLayout();
			this.pnlPick2.ResumeLayout(false);
			this.panel9.ResumeLayout(false);
			this.panel9.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.picDomain)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// VisibleChanged fires on hide as well as on show, so the panels are collapsed only when
		/// the page becomes visible.
		/// </summary>
		private void Panel2Pick_VisibleChanged(object sender, System.EventArgs e)
		{
			// Collapse the panels when going back to this panel
			if (this.Visible)
			{
				foreach(LinkMenuItem pickLink in this.pickLinks)
				{
					pickLink.Collapse();
				}
			}
		}

		public override void Initialize()
		{
			// Refresh paints the page before the wait cursor is set and the caption and domain are
			// loaded.
			this.Refresh();

			this.Cursor = Cursors.WaitCursor;
			lblPickComputers.Text = Program.CurrentScanOperation.GetUserMessage(UserMessages.PickCaption);

			// Should the current selection be cleared?
			if (Program.CurrentScanOperation.ClearSelection)
			{
				ClearSelection();
				Program.CurrentScanOperation.ClearSelection = false;
			}

			try
			{
				// The combo is reset to hold only the current domain; domainsBox_DropDown fills in
				// the rest when it holds at most one item. Setting SelectedIndex raises
				// SelectedIndexChanged, which writes the same domain back to CurrentDomain.
				domainsBox.Items.Clear();
				int itemId = domainsBox.Items.Add(Program.CurrentScanOperation.CurrentDomain);
				domainsBox.SelectedIndex = itemId;
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		private void pnlPick2_VisibleChanged(object sender, System.EventArgs e)
		{
			// On show, Enter triggers the Add button, and the tree is reloaded from CurrentDomain
			// so that it matches the combo.
			if (((Panel)sender).Visible)
			{
				this.ParentForm.AcceptButton = btnAddFromAD;
				this.ouBrowser.LoadDomain(Program.CurrentScanOperation.CurrentDomain);
			}
		}

		private void btnAddFromAD_Click(object sender, System.EventArgs e)
		{
			// Nothing happens when no container is selected. The cursor is changed on three
			// controls and restored in finally, even if the add fails.
			if (ouBrowser.SelectedContainer != null)
			{
				this.pnlPick2.Cursor = Cursors.WaitCursor;
				this.ouBrowser.Cursor = Cursors.WaitCursor;
				this.btnAddFromAD.Cursor = Cursors.WaitCursor;

				try
				{
					Program.CurrentScanOperation.AddObjectsFromAd(ouBrowser.SelectedContainer, chkRecursive.Checked, this.lsvSelectedComputers);
				}
				catch (Exception ex)
				{
					ErrorDialog.DisplayError(this, ex, "An error occured when selecting the accounts");
				}
				finally
				{
					this.pnlPick2.Cursor = Cursors.Default;
					this.ouBrowser.Cursor = Cursors.Default;
					this.btnAddFromAD.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// AddObjectsFromName returns the count of accounts it added. For example 0 shows "No
		/// Accounts Found", while 3 shows "3 accounts were added."
		/// </summary>
		private void btnAddComputerManually_Click(object sender, System.EventArgs e)
		{
			string name = this.txtComputerName.Text;
			this.Cursor = Cursors.WaitCursor;

			try
			{
				int res = Program.CurrentScanOperation.AddObjectsFromName(name, this.lsvSelectedComputers);
				if (res == 0)
				{
					MessageBox.Show(this.ParentForm, "The name " + name + " does not match any additional account names in the Active Directory.", "No Accounts Found", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(this.ParentForm, res.ToString() + " accounts were added.", "Accounts Added", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			}
			catch (Exception ex)
			{
				ErrorDialog.DisplayError(this, ex, "An error occured when searching for the accounts.");
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		
		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			if (this.dlgOpen.ShowDialog(this) == DialogResult.OK)
			{
				this.txtFileName.Text = this.dlgOpen.FileName;
			}
		}
		
		/// <summary>
		/// A blank or whitespace file name is ignored silently; a missing file shows a message and
		/// starts nothing.
		/// </summary>
		private void btnAddFromFile_Click(object sender, System.EventArgs e)
		{
			Tracer.LogEntrance();
			try
			{
				string filename = this.txtFileName.Text.Trim();
				if (filename != "")
				{
					if (File.Exists(filename))
					{
						this.panel7.Cursor = Cursors.WaitCursor;

						// These controls stay disabled until FileImported runs. If the thread
						// cannot be started, the catch below re-enables them at once.
						this.btnAddFromFile.Enabled = false;
						this.btnBrowse.Enabled = false;
						this.chkExcludeFirstLine.Enabled = false;
						this.progFileImport.Visible = true;
						this.Refresh();
						try
						{
							Tracer.Log("Starting AddObjectsFromFile thread.");
							// AddObjectsFromFile may timeout if we access the domain first.
							Thread addComputers = new Thread(new ThreadStart(StartAddObjectsFromFile));
							addComputers.Start();
						}
						catch (Exception ex)
						{
							this.btnAddFromFile.Enabled = true;
							this.btnBrowse.Enabled = true;
							this.chkExcludeFirstLine.Enabled = true;
							this.progFileImport.Visible = false;

							Logger.LogExceptionToEventLog(ex);

							ErrorDialog.DisplayError(this, ex, "An error occured when importing accounts from the file.");
						}
						finally
						{
							// Resets only the cursor on panel7, right after the thread starts, not
							// when the import ends.
							this.panel7.Cursor = Cursors.Default;
						}
					}
					else
					{
						MessageBox.Show(this, "The file " + filename + " does not exist.", "File Missing", MessageBoxButtons.OK, MessageBoxIcon.Stop);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogExceptionToEventLog(ex);
				ErrorDialog.DisplayError(this, ex, "An error occured when adding the accounts.");
			}

			Tracer.LogExit();
		}

		/// <summary>
		/// Runs on the worker thread. The text box and check box are read through Invoke because
		/// Windows Forms controls must be accessed on the thread that created them.
		/// </summary>
		private void StartAddObjectsFromFile()
		{
			string filename = null;
			bool excludeFirstLine = false;
			this.Invoke(new MethodInvoker(delegate
			{
				filename = this.txtFileName.Text.Trim();
				excludeFirstLine = chkExcludeFirstLine.Checked;
			}));
			// The list view and progress bar are handed over, so AddObjectsFromFile fills them
			// while the page stays responsive.
			Program.CurrentScanOperation.AddObjectsFromFile(filename, excludeFirstLine, lsvSelectedComputers, new OnFileImportCompleted(FileImported), progFileImport);
		}

		private void btnRemoveComputerFromSelection_Click(object sender, System.EventArgs e)
		{
			RemoveSelectedComputers();
		}

		/// <summary>
		/// Builds a new ArrayList on every call from the Tag of each list item. A Tag holding
		/// anything other than an AdObjectName makes the cast throw.
		/// </summary>
		public ArrayList SelectedComputers
		{
			get 
			{
				ArrayList res = new ArrayList(lsvSelectedComputers.Items.Count);
				foreach(ListViewItem item in lsvSelectedComputers.Items)
				{
					res.Add((AdObjectName)item.Tag);
				}
				return res;
			}
		}

		#endregion

		#region Eventhandlers

		/// <summary>
		/// Handler for lnkSelectProperties; it moves to the next panel in the chain.
		/// </summary>
		private void mainLinkScan2_Click(object sender, System.EventArgs e)
		{
			ShowNextPanel();
		}

		private void txtComputerName_TextChanged(object sender, System.EventArgs e)
		{
			// Add is enabled only when the text has something other than whitespace.
			btnAddComputerManually.Enabled = (txtComputerName.Text.Trim() != "");
		}

		/// <summary>
		/// Ctrl+A selects every item and Delete removes the selected ones, matching the context
		/// menu.
		/// </summary>
		private void lsvSelectedComputers_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.Control && (e.KeyCode == Keys.A))
			{
				SelectAllComputers();
			}
			else if (e.KeyCode == Keys.Delete)
			{
				RemoveSelectedComputers();
			}
		}

		/// <summary>
		/// Clearing the text raises TextChanged; Add is then disabled explicitly and Enter is bound
		/// to it.
		/// </summary>
		private void pnlPick1_VisibleChanged(object sender, System.EventArgs e)
		{
			if (((Panel)sender).Visible)
			{
				this.txtComputerName.Text = "";
				this.ParentForm.AcceptButton = this.btnAddComputerManually;
				this.btnAddComputerManually.Enabled = false;

				this.txtComputerName.Focus();
			}
		}

		/// <summary>
		/// Same reset as pnlPick1: an empty file name, Add disabled and bound to Enter, and focus
		/// on the text box.
		/// </summary>
		private void pnlPick3_VisibleChanged(object sender, System.EventArgs e)
		{
			if (((Panel)sender).Visible)
			{
				this.txtFileName.Text = "";
				this.ParentForm.AcceptButton = this.btnAddFromFile;
				this.btnAddFromFile.Enabled = false;

				this.txtFileName.Focus();
			}
		}

		private void txtFileName_TextChanged(object sender, System.EventArgs e)
		{
			this.btnAddFromFile.Enabled = (txtFileName.Text.Trim() != "");
		}

		/// <summary>
		/// Add from AD follows whether the browser has a container selected.
		/// </summary>
		private void treAD_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			btnAddFromAD.Enabled = (this.ouBrowser.SelectedContainer != null);
		}

		private void mnuSelectAll_Click(object sender, EventArgs e)
		{
			SelectAllComputers();
		}

		private void SelectAllComputers()
		{
			foreach (ListViewItem item in lsvSelectedComputers.Items)
			{
				item.Selected = true;
			}
		}

		private void UnSelectAllComputers()
		{
			foreach (ListViewItem item in lsvSelectedComputers.Items)
			{
				item.Selected = false;
			}
		}
		/// <summary>
		/// Each selected item goes to RemoveObject, which takes it out of the list view.
		/// </summary>
		private void RemoveSelectedComputers()
		{
			foreach (ListViewItem item in lsvSelectedComputers.SelectedItems)
			{
				Program.CurrentScanOperation.RemoveObject(item);
			}
		}

		/// <summary>
		/// Passes straight through to the scan operation; the page keeps no state of its own for
		/// this.
		/// </summary>
		public bool SelectionIsDirty
		{
			get
			{
				return Program.CurrentScanOperation.SelectionIsDirty;
			}
			set
			{
				Program.CurrentScanOperation.SelectionIsDirty = value;
			}
		}

		private void mnuUnselectAll_Click(object sender, EventArgs e)
		{
			UnSelectAllComputers();
		}

		private void mnuRemoveSelected_Click(object sender, EventArgs e)
		{
			RemoveSelectedComputers();
		}

		private void domainsBox_DropDown(object sender, System.EventArgs e)
		{
			// Domains are enumerated only while the combo holds at most the single entry
			// Initialize put there, so the full list is loaded once per Initialize.
			if (domainsBox.Items.Count <= 1)
			{
				this.Cursor = Cursors.WaitCursor;
				try
				{
					string origName = ((AdjDomain) domainsBox.SelectedItem).LDAPPath.ToLower();

					int item;
					int toSelect = 0;

					// Clearing the items sets SelectedItem to null, and the null check in
					// domainsBox_SelectedIndexChanged skips that event.
					domainsBox.Items.Clear();
					foreach (AdjDomain domain in DomainManager.Domains)
					{
						item = domainsBox.Items.Add(domain);
						if (domain.LDAPPath.ToLower() == origName)
						{
							toSelect = item;
						}
					}
					domainsBox.SelectedIndex = toSelect;
				}
				catch (Exception ex)
				{
					ErrorDialog.DisplayError(this, ex, "An error occured when enumerating the domains");
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		private void domainsBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// SelectedItem is null while the combo is being cleared, so the domain is only changed
			// for a real selection.
			AdjDomain domain = (AdjDomain) domainsBox.SelectedItem;
			if (domain != null)
			{
				// Update selected domain
				Program.CurrentScanOperation.CurrentDomain = domain;

				// Update the AD-treeview if it's visible
				if (this.pnlPick2.Visible)
				{
					this.ouBrowser.LoadDomain(domain);
					this.btnAddFromAD.Enabled = false;
					this.ouBrowser.Focus();
				}
			}
		}

		private void btnClear_Click(object sender, EventArgs e)
		{
			ClearSelection();
		}

		private void ClearSelection()
		{
			// Items are copied into a new ArrayList first, because RemoveObject removes them from
			// the list view while the loop runs.
			foreach (ListViewItem item in new ArrayList(lsvSelectedComputers.Items))
			{
				Program.CurrentScanOperation.RemoveObject(item);
			}
		}

		#endregion

		private void lnkScan_Click(object sender, EventArgs e)
		{
			// Records this page as the previous panel of nextPanel, then jumps past it to the
			// panel after it.
			this.nextPanel.PreviousPanel = this;
			ShowNextNextPanel();
		}

		/// <summary>
		/// Goes back to the panel given as previousPanel.
		/// </summary>
		private void lnkBack_Click(object sender, EventArgs e)
		{
			ShowPreviousPanel();
		}
		
	}
}
