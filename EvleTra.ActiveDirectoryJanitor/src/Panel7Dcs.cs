/*
 * Lets the user choose, per domain, which domain controllers are active. The tree lists
 * DomainManager's domains, selecting one fills the checked list with its controllers, and ticks
 * record pending choices in each controller's ActiveNewValue. UpdateSettings, from Apply or from
 * the OkToClose prompt, copies those pending values into Active and saves the domain. Each
 * domain's ResetNewDcValues flag links the steps: Initialize sets it, the domain's first display
 * reloads pending values from Active and clears it, and only domains with it cleared are saved.
 */
using System;
using System.ComponentModel;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
    class Panel7Dcs : ChildPanel
    {
        /// <summary>
        /// Set by a tick in the list. Cleared by Initialize, UpdateSettings and whenever the panel
        /// becomes visible. Write it through Dirty so the Apply button follows.
        /// </summary>
        private bool dirty;

        private Label           lblWelcome;
        private TextBox     txtHelp;
        private Button btnApply;
        private ToolTip toolTip1;
        private Label label1;
        private Label label2;
        private ImageList imageList1;
        private ColumnHeader columnHeader1;
        private ListView dcList;
        private TreeView domainTree;
        private Panel pnlPick1;
        private Panel panel5;
        private Label label3;
        private IContainer components;

        public Panel7Dcs(ChildPanel previousPanel, OnSelectPanel onSelectPanel)
            : base(previousPanel, onSelectPanel)
        {
            this.InitializeComponent();

            this.txtHelp.ReadOnly  = true;
            this.txtHelp.BackColor = this.txtHelp.Parent.BackColor;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private bool Dirty
        {
            get { return this.dirty; }
            set 
            {
                this.dirty = value; 
                this.btnApply.Enabled = this.dirty; 
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Panel7Dcs));
            this.txtHelp = new System.Windows.Forms.TextBox();
            this.lblWelcome = new System.Windows.Forms.Label();
            this.btnApply = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip( this.components );
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.dcList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList( this.components );
            this.domainTree = new System.Windows.Forms.TreeView();
            this.pnlPick1 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.pnlPick1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtHelp
            // 
            this.txtHelp.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.txtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtHelp.Location = new System.Drawing.Point( 24, 55 );
            this.txtHelp.Multiline = true;
            this.txtHelp.Name = "txtHelp";
            this.txtHelp.Size = new System.Drawing.Size( 520, 89 );
            this.txtHelp.TabIndex = 40;
            this.txtHelp.TabStop = false;
            this.txtHelp.Text = "For the non-replicated account properties (The \"From All DCs\"-category of the Scan Properties Panel) all domain controllers will be contacted and the most recent value will be used. This requires that all the domain controllers are online and working.\r\n\r" +
                "\nIf one or more DC is not working or should not be used for some reason it can be unchecked in the list of domain controllers in the list below. This can be done for each domain.";
            // 
            // lblWelcome
            // 
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.Font = new System.Drawing.Font( "Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 100 ) ) ) ), ( (int)( ( (byte)( 135 ) ) ) ), ( (int)( ( (byte)( 220 ) ) ) ) );
            this.lblWelcome.Location = new System.Drawing.Point( 16, 16 );
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size( 174, 25 );
            this.lblWelcome.TabIndex = 39;
            this.lblWelcome.Text = "Domain Controllers";
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnApply.Location = new System.Drawing.Point( 467, 440 );
            this.btnApply.Name = "btnApply";
            this.btnApply.TabIndex = 8;
            this.btnApply.Text = "&Apply";
            this.btnApply.Click += new System.EventHandler( this.btnApply_Click );
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 1500;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label1.Location = new System.Drawing.Point( 16, 16 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 96, 16 );
            this.label1.TabIndex = 41;
            this.label1.Text = "Domains:";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label2.Location = new System.Drawing.Point( 266, 16 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 152, 16 );
            this.label2.TabIndex = 44;
            this.label2.Text = "Domain Controllers:";
            // 
            // dcList
            // 
            this.dcList.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left ) ) );
            this.dcList.CheckBoxes = true;
            this.dcList.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1} );
            this.dcList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.dcList.Location = new System.Drawing.Point( 266, 32 );
            this.dcList.Name = "dcList";
            this.dcList.Size = new System.Drawing.Size( 232, 208 );
            this.dcList.SmallImageList = this.imageList1;
            this.dcList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.dcList.TabIndex = 45;
            this.dcList.View = System.Windows.Forms.View.Details;
            this.dcList.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler( this.dcList_ItemCheck );
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "DC";
            this.columnHeader1.Width = 183;
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size( 16, 16 );
            this.imageList1.ImageStream = ( (System.Windows.Forms.ImageListStreamer)( resources.GetObject( "imageList1.ImageStream" ) ) );
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // domainTree
            // 
            this.domainTree.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left ) ) );
            this.domainTree.HideSelection = false;
            this.domainTree.ImageList = this.imageList1;
            this.domainTree.Location = new System.Drawing.Point( 16, 32 );
            this.domainTree.Name = "domainTree";
            this.domainTree.ShowRootLines = false;
            this.domainTree.Size = new System.Drawing.Size( 232, 208 );
            this.domainTree.Sorted = true;
            this.domainTree.TabIndex = 46;
            this.domainTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.treeView1_AfterSelect );
            this.domainTree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler( this.domainTree_BeforeSelect );
            this.domainTree.Enter += new System.EventHandler( this.domainTree_Enter );
            // 
            // pnlPick1
            // 
            this.pnlPick1.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left ) ) );
            this.pnlPick1.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 210 ) ) ) ), ( (int)( ( (byte)( 228 ) ) ) ), ( (int)( ( (byte)( 219 ) ) ) ) );
            this.pnlPick1.Controls.Add( this.panel5 );
            this.pnlPick1.DockPadding.All = 1;
            this.pnlPick1.Location = new System.Drawing.Point( 24, 170 );
            this.pnlPick1.Name = "pnlPick1";
            this.pnlPick1.Size = new System.Drawing.Size( 517, 256 );
            this.pnlPick1.TabIndex = 47;
            this.pnlPick1.TabStop = true;
            // 
            // panel5
            // 
            this.panel5.AutoScroll = true;
            this.panel5.BackColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 240 ) ) ) ), ( (int)( ( (byte)( 244 ) ) ) ), ( (int)( ( (byte)( 242 ) ) ) ) );
            this.panel5.Controls.Add( this.dcList );
            this.panel5.Controls.Add( this.label2 );
            this.panel5.Controls.Add( this.label1 );
            this.panel5.Controls.Add( this.domainTree );
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point( 1, 1 );
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size( 515, 254 );
            this.panel5.TabIndex = 0;
            this.panel5.TabStop = true;
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.label3.Location = new System.Drawing.Point( 24, 152 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 240, 16 );
            this.label3.TabIndex = 48;
            this.label3.Text = "Select Domain Controllers:";
            // 
            // Panel7Dcs
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.pnlPick1 );
            this.Controls.Add( this.btnApply );
            this.Controls.Add( this.txtHelp );
            this.Controls.Add( this.lblWelcome );
            this.Name = "Panel7Dcs";
            this.Size = new System.Drawing.Size( 557, 474 );
            this.VisibleChanged += new System.EventHandler( this.Panel7Dcs_VisibleChanged );
            this.pnlPick1.ResumeLayout( false );
            this.panel5.ResumeLayout( false );
            this.ResumeLayout( false );

        }
        #endregion

        public override void Initialize()
        {
            this.Refresh();
            this.Cursor = Cursors.WaitCursor;
            try
            {
                domainTree.Nodes.Clear();
                dcList.Items.Clear();

                foreach (AdjDomain domain in DomainManager.Domains)
                {
                    TreeNode node = new TreeNode(domain.Name, 0, 0);
                    node.Tag = domain;
                    domainTree.Nodes.Add(node);

                    // Marks this domain's pending controller choices as stale. The next time it is
                    // displayed, AfterSelect reloads them from Active, and until then
                    // UpdateSettings skips the domain.
                    domain.ResetNewDcValues = true;
                }

                domainTree.SelectedNode = null;
                // Makes treeView1_AfterSelect swallow the next selection: it only sets this flag
                // back and clears the selection, so the list fills from the following selection
                // on.
                domainTreeHasBeenSelected = false;
            }
            catch(Exception err)
            {
                DalnoVik.Diagnostics.ErrorDialog.DisplayError(this, err, "An error occured when enumerating the domains");
            }
            finally
            {
                Cursor = Cursors.Default;
            }

            this.Dirty = false;
        }

        public override bool OkToClose()
        {
            bool legal = true;

            // Yes saves through UpdateSettings, No leaves the pending values unsaved, and only
            // Cancel keeps the panel open.
            if (this.Dirty)
            {
                DialogResult save = MessageBox.Show(this.ParentForm, "The options on this page have been changed. " +
                                                                         "Do you wish to apply the changes?.", "Apply Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (save == DialogResult.Yes)
                {
                    UpdateSettings();
                }
                else if (save == DialogResult.Cancel)
                {
                    legal = false;
                }
            }
            return legal;
        }

        public override DalnoVik.Gui.Theme Theme
        {
            set 
            {
                base.Theme = value;
                this.BackColor       = value.BackGround;
                this.txtHelp.BackColor = value.BackGround;
                this.lblWelcome.ForeColor     = value.Dark;
                pnlPick1.BackColor   = value.Header;
                panel5.BackColor     = value.HeaderLight;
            }
            get
            {
                return base.Theme;
            }
        }

        private void UpdateSettings()
        {
            try
            {
                foreach ( AdjDomain domain in DomainManager.Domains )
                {
                    // A cleared ResetNewDcValues means AfterSelect has shown this domain since
                    // Initialize, so its ActiveNewValue entries hold the user's choices. Other
                    // domains are skipped and keep their saved values.
                    if ( domain.DcsLoaded && !domain.ResetNewDcValues )
                    {
                        foreach (AdjDomainController dc in domain.DomainControllers)
                        {
                            dc.Active = dc.ActiveNewValue;
                        }
                        
                        domain.Save();
                    }
                }
            }
            catch( Exception err)
            {
                // An exception ends the loop, so domains after the failing one are not saved. The
                // error is shown and the flag below is still cleared.
                DalnoVik.Diagnostics.ErrorDialog.DisplayError(this, err, "An error occured when saving the domain controller settings.");
            }

            this.Dirty = false;
        }

        #region Event handlers
        private void btnApply_Click(object sender, System.EventArgs e)
        {
            UpdateSettings();
        }

        private void Panel7Dcs_VisibleChanged(object sender, System.EventArgs e)
        {
            // Apply is disabled each time the panel is shown, while the pending ActiveNewValue
            // choices stay as they were.
            if (this.Visible)
            {
                this.Dirty = false;
            }
        }

        private void treeView1_AfterSelect( object sender, System.Windows.Forms.TreeViewEventArgs e )
        {
            if ( domainTreeHasBeenSelected )
            {
                Cursor = Cursors.WaitCursor;
                try
                {
                    if ( domainTree.SelectedNode != null )
                    {
                        // Detached while the list is rebuilt, so setting Checked below is not
                        // taken as a user tick. The finally block reattaches it even after an
                        // error.
                        dcList.ItemCheck -= new ItemCheckEventHandler(dcList_ItemCheck);
                        dcList.Items.Clear();

                        ListViewItem lvi;
                        AdjDomain domain = (AdjDomain)domainTree.SelectedNode.Tag;
                        foreach (AdjDomainController dc in domain.DomainControllers)
                        {
                            lvi = dcList.Items.Add(dc.Name);
                            lvi.ImageIndex = 1;
                            // On the domain's first display since Initialize, the pending value
                            // starts from the saved Active value. Later displays keep the user's
                            // earlier ticks.
                            if (domain.ResetNewDcValues)
                                dc.ActiveNewValue = dc.Active;
                            lvi.Checked = dc.ActiveNewValue;
                            lvi.Tag = dc;
                        }
                        domain.ResetNewDcValues = false;
                    }
                }
                catch( System.Exception err )
                {
                    DalnoVik.Diagnostics.ErrorDialog.DisplayError(this, err, String.Format( "An error occurred when finding the domain controllers of the domain '{0}'. This domain will not be used when scanning.", domainTree.SelectedNode.Tag.ToString() ) );
                }
                finally
                {
                    dcList.ItemCheck += new ItemCheckEventHandler(dcList_ItemCheck);
                    Cursor = Cursors.Default;
                }
            }
            else
            {
                // This is the first selection after Initialize: it is consumed and cleared instead
                // of filling the list.
                domainTreeHasBeenSelected = true;
                domainTree.SelectedNode = null;
            }

        }

        private void dcList_ItemCheck( object sender, System.Windows.Forms.ItemCheckEventArgs e )
        {
            ListViewItem lvi = dcList.Items[e.Index];
            if ( lvi != null )
            {
                AdjDomainController dc = (AdjDomainController)lvi.Tag;
                // ItemCheck fires before Checked changes, so the new state is the opposite of the
                // current one. For example, ticking an unchecked item (Checked still false) sets
                // ActiveNewValue to true.
                dc.ActiveNewValue = !lvi.Checked;
                Dirty = true;
            }
        }

        private bool domainTreeHasBeenSelected = false;
        private void domainTree_Enter( object sender, System.EventArgs e )
        {
            domainTree.SelectedNode = null;
        }

        private void domainTree_BeforeSelect( object sender, TreeViewCancelEventArgs e )
        {
        }

        #endregion
    }
}
