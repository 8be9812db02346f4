/*
 * A wizard page that lets the user pick which scan properties to collect, grouped in four checked
 * lists by cost tier. Each time the page becomes visible, the lists are refilled from
 * Program.CurrentScanOperation.ScanProperties, each item checked by its Enabled flag, and Dirty is
 * cleared. Any check change sets Dirty. Leaving through the Back or scan link, the Apply button or
 * OkToClose copies the checks back into each ScanProperty's Enabled in list order, and the links
 * and Apply also persist the settings to the registry. The lists and their labels are laid out in
 * four equal columns whenever the inner panel resizes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using System.Net.NetworkInformation;
using DalnoVik;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Summary description for Panel8.
	/// </summary>
	internal class Panel8Properties : ChildPanel
	{
        // Misc
        private bool dirty;

        // Control stuff
        private System.Windows.Forms.Label lblWelcome;
        private System.Windows.Forms.TextBox txtHelp;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel pnlPick1;
        private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.CheckedListBox chkBoxAD;
		private System.Windows.Forms.CheckedListBox chkBoxDC;
		private System.Windows.Forms.CheckedListBox chkBoxNet;
		private System.Windows.Forms.CheckedListBox chkBoxClient;
		private System.Windows.Forms.Label lblClient;
		private System.Windows.Forms.Label lblNet;
		private System.Windows.Forms.Label lblDC;
		private System.Windows.Forms.Label lblAD;
        private DalnoVik.Gui.ImageLink mainLinkScan2;
        private DalnoVik.Gui.ImageLink imageLink1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public Panel8Properties(ChildPanel previousPanel, OnSelectPanel onSelectPanel) :
            base(previousPanel, onSelectPanel)
		{
			InitializeComponent();

            txtHelp.ReadOnly = true;
            // Matching the parent's colour makes the read-only multiline box read as plain help
            // text.
            txtHelp.BackColor = txtHelp.Parent.BackColor;

            // Set after InitializeComponent, so these texts replace any tooltips the designer gave
            // the same labels.
            toolTip1.SetToolTip(lblAD, "These properties are collected from Active Directory\n" +
                "which means that the closest DC will supply the information.");
            toolTip1.SetToolTip(lblDC, "These properties are not replicated between domain controllers.\n" +
                "To collect these properties Active Directory Janitor queries\n" +
                "all the domain controllers.");
            toolTip1.SetToolTip(lblNet, "These properties are collected by asking the DNS server\n" +
                "and by sending a ping message to the client.");
            toolTip1.SetToolTip(lblClient, "These properties requires than Active Directory searches on the client computers.\n" +
                "This of course requires that the computer is online and that the user that is running\n" +
                "the application has sufficent permissions.");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Setting Dirty also enables or disables the Apply button, keeping it in step with unsaved
        /// changes.
        /// </summary>
        private bool Dirty
        {
            get{ return dirty; }
            set
            {
                dirty = value;
                btnApply.Enabled = dirty;
            }
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Panel8Properties));
            this.txtHelp = new System.Windows.Forms.TextBox();
            this.lblWelcome = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlPick1 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.chkBoxClient = new System.Windows.Forms.CheckedListBox();
            this.chkBoxNet = new System.Windows.Forms.CheckedListBox();
            this.chkBoxDC = new System.Windows.Forms.CheckedListBox();
            this.chkBoxAD = new System.Windows.Forms.CheckedListBox();
            this.lblClient = new System.Windows.Forms.Label();
            this.lblNet = new System.Windows.Forms.Label();
            this.lblDC = new System.Windows.Forms.Label();
            this.lblAD = new System.Windows.Forms.Label();
            this.btnApply = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.mainLinkScan2 = new DalnoVik.Gui.ImageLink();
            this.imageLink1 = new DalnoVik.Gui.ImageLink();
            this.pnlPick1.SuspendLayout();
            this.panel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtHelp
            // 
            this.txtHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.txtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtHelp.Location = new System.Drawing.Point(24, 55);
            this.txtHelp.Multiline = true;
            this.txtHelp.Name = "txtHelp";
            this.txtHelp.Size = new System.Drawing.Size(520, 121);
            this.txtHelp.TabIndex = 40;
            this.txtHelp.TabStop = false;
            this.txtHelp.Text = resources.GetString("txtHelp.Text");
            // 
            // lblWelcome
            // 
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(100)), ((System.Byte)(135)), ((System.Byte)(220)));
            this.lblWelcome.Location = new System.Drawing.Point(16, 16);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size(143, 24);
            this.lblWelcome.TabIndex = 39;
            this.lblWelcome.Text = "Scan Properties";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(24, 192);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(114, 13);
            this.label1.TabIndex = 46;
            this.label1.Text = "Properties to scan:";
            // 
            // pnlPick1
            // 
            this.pnlPick1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlPick1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(210)), ((System.Byte)(228)), ((System.Byte)(219)));
            this.pnlPick1.Controls.Add(this.panel5);
            this.pnlPick1.Location = new System.Drawing.Point(24, 216);
            this.pnlPick1.Name = "pnlPick1";
            this.pnlPick1.Padding = new System.Windows.Forms.Padding(1);
            this.pnlPick1.Size = new System.Drawing.Size(520, 208);
            this.pnlPick1.TabIndex = 2;
            this.pnlPick1.TabStop = true;
            // 
            // panel5
            // 
            this.panel5.AutoScroll = true;
            this.panel5.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(244)), ((System.Byte)(242)));
            this.panel5.Controls.Add(this.chkBoxClient);
            this.panel5.Controls.Add(this.chkBoxNet);
            this.panel5.Controls.Add(this.chkBoxDC);
            this.panel5.Controls.Add(this.chkBoxAD);
            this.panel5.Controls.Add(this.lblClient);
            this.panel5.Controls.Add(this.lblNet);
            this.panel5.Controls.Add(this.lblDC);
            this.panel5.Controls.Add(this.lblAD);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(1, 1);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(518, 206);
            this.panel5.TabIndex = 0;
            this.panel5.TabStop = true;
            this.panel5.Resize += new System.EventHandler(this.panel5_Resize);
            // 
            // chkBoxClient
            // 
            this.chkBoxClient.CheckOnClick = true;
            this.chkBoxClient.Location = new System.Drawing.Point(389, 34);
            this.chkBoxClient.Name = "chkBoxClient";
            this.chkBoxClient.Size = new System.Drawing.Size(117, 139);
            this.chkBoxClient.TabIndex = 4;
            this.chkBoxClient.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
            this.chkBoxClient.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
            // 
            // chkBoxNet
            // 
            this.chkBoxNet.CheckOnClick = true;
            this.chkBoxNet.Location = new System.Drawing.Point(263, 34);
            this.chkBoxNet.Name = "chkBoxNet";
            this.chkBoxNet.Size = new System.Drawing.Size(117, 139);
            this.chkBoxNet.TabIndex = 3;
            this.chkBoxNet.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
            this.chkBoxNet.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
            // 
            // chkBoxDC
            // 
            this.chkBoxDC.CheckOnClick = true;
            this.chkBoxDC.Location = new System.Drawing.Point(137, 34);
            this.chkBoxDC.Name = "chkBoxDC";
            this.chkBoxDC.Size = new System.Drawing.Size(117, 139);
            this.chkBoxDC.TabIndex = 2;
            this.chkBoxDC.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
            this.chkBoxDC.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
            // 
            // chkBoxAD
            // 
            this.chkBoxAD.CheckOnClick = true;
            this.chkBoxAD.Location = new System.Drawing.Point(11, 34);
            this.chkBoxAD.Name = "chkBoxAD";
            this.chkBoxAD.Size = new System.Drawing.Size(117, 139);
            this.chkBoxAD.TabIndex = 1;
            this.chkBoxAD.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
            this.chkBoxAD.MouseMove += new System.Windows.Forms.MouseEventHandler(this.chkBoxAD_MouseMove);
            // 
            // lblClient
            // 
            this.lblClient.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblClient.Location = new System.Drawing.Point(387, 13);
            this.lblClient.Name = "lblClient";
            this.lblClient.Size = new System.Drawing.Size(72, 16);
            this.lblClient.TabIndex = 70;
            this.lblClient.Text = "From Client";
            this.toolTip1.SetToolTip(this.lblClient, resources.GetString("lblClient.ToolTip"));
            // 
            // lblNet
            // 
            this.lblNet.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblNet.Location = new System.Drawing.Point(262, 13);
            this.lblNet.Name = "lblNet";
            this.lblNet.Size = new System.Drawing.Size(91, 16);
            this.lblNet.TabIndex = 67;
            this.lblNet.Text = "From Network";
            this.toolTip1.SetToolTip(this.lblNet, "These properties are collected by asking the DNS server and by sending a ping mess" +
                "age to the client.");
            // 
            // lblDC
            // 
            this.lblDC.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblDC.Location = new System.Drawing.Point(135, 13);
            this.lblDC.Name = "lblDC";
            this.lblDC.Size = new System.Drawing.Size(137, 16);
            this.lblDC.TabIndex = 60;
            this.lblDC.Text = "From All DCs";
            // 
            // lblAD
            // 
            this.lblAD.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblAD.Location = new System.Drawing.Point(8, 13);
            this.lblAD.Name = "lblAD";
            this.lblAD.Size = new System.Drawing.Size(160, 16);
            this.lblAD.TabIndex = 59;
            this.lblAD.Text = "From Active Directory";
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnApply.Location = new System.Drawing.Point(24, 440);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(75, 23);
            this.btnApply.TabIndex = 8;
            this.btnApply.Text = "&Apply";
            this.btnApply.Visible = false;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.AutomaticDelay = 1500;
            // 
            // mainLinkScan2
            // 
            this.mainLinkScan2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.mainLinkScan2.Image1 = ((System.Drawing.Image)(resources.GetObject("mainLinkScan2.Image1")));
            this.mainLinkScan2.Image2 = ((System.Drawing.Image)(resources.GetObject("mainLinkScan2.Image2")));
            this.mainLinkScan2.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(255)));
            this.mainLinkScan2.LinkEnabled = true;
            this.mainLinkScan2.Location = new System.Drawing.Point(438, 440);
            this.mainLinkScan2.Name = "mainLinkScan2";
            this.mainLinkScan2.Size = new System.Drawing.Size(113, 27);
            this.mainLinkScan2.TabIndex = 47;
            this.mainLinkScan2.Text = "To scan page";
            this.mainLinkScan2.Click += new System.EventHandler(this.mainLinkScan2_Click);
            // 
            // imageLink1
            // 
            this.imageLink1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.imageLink1.Image1 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image1")));
            this.imageLink1.Image2 = ((System.Drawing.Image)(resources.GetObject("imageLink1.Image2")));
            this.imageLink1.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(255)));
            this.imageLink1.LinkEnabled = true;
            this.imageLink1.Location = new System.Drawing.Point(363, 440);
            this.imageLink1.Name = "imageLink1";
            this.imageLink1.Size = new System.Drawing.Size(94, 27);
            this.imageLink1.TabIndex = 48;
            this.imageLink1.Text = "Back";
            this.imageLink1.Click += new System.EventHandler(this.imageLink1_Click);
            // 
            // Panel8Properties
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.mainLinkScan2);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.pnlPick1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtHelp);
            this.Controls.Add(this.lblWelcome);
            this.Controls.Add(this.imageLink1);
            this.Name = "Panel8Properties";
            this.Size = new System.Drawing.Size(557, 474);
            this.VisibleChanged += new System.EventHandler(this.Panel8Properties_VisibleChanged);
            this.pnlPick1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        public override void Initialize()
        {
            // Starts the page with no unsaved changes and the first list focused.
            this.Dirty = false;
            this.chkBoxAD.Focus();
        }

        public override bool OkToClose()
        {
            bool ret = true;

            // Yes writes the checks into the ScanProperty objects, No leaves those objects as they
            // were, and Cancel returns false so the caller can stay on this page.
            if (this.Dirty)
            {
                DialogResult res =
                    MessageBox.Show(this.ParentForm, "The options on this page have been changed. Do you " +
                    "wish to apply the changes?.",
                    "Apply Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (res == DialogResult.Yes)
                {
                    UpdateSettings();
                }
                else if (res == DialogResult.Cancel)
                {
                    ret = false;
                }
            }

            return ret;
        }

        public override Theme Theme
        {
            get{ return base.Theme; }
            set
            {
                base.Theme = value;

                this.BackColor = value.BackGround;
                txtHelp.BackColor = value.BackGround;
                lblWelcome.ForeColor = value.Dark;
                pnlPick1.BackColor = value.Header;
                panel5.BackColor = value.HeaderLight;

                this.mainLinkScan2.LinkColor = value.Dark;
                this.imageLink1.LinkColor = value.Dark;
            }
        }

		/// <summary>
		/// Relies on each list's item order matching the running index i, which holds because items
		/// are only added, in order, in VisibleChanged. A property in none of the four cost tiers
		/// keeps its Enabled value untouched.
		/// </summary>
		private void UpdateSettings()
		{
			// Write the selected values back to every single column.
			int i = 0;
			foreach (ScanProperty s in this.chkBoxAD.Items)
			{
				s.Enabled = this.chkBoxAD.GetItemChecked(i);
				i++;
			}
			i = 0;
			foreach (ScanProperty s in this.chkBoxDC.Items)
			{
				s.Enabled = this.chkBoxDC.GetItemChecked(i);
				i++;
			}
			i = 0;
			foreach (ScanProperty s in this.chkBoxNet.Items)
			{
				s.Enabled = this.chkBoxNet.GetItemChecked(i);
				i++;
			}
			i = 0;
			foreach (ScanProperty s in this.chkBoxClient.Items)
			{
				s.Enabled = this.chkBoxClient.GetItemChecked(i);
				i++;
			}

            this.Dirty = false;
		}

        private void chk_CheckedChanged(object sender, EventArgs e)
        {
            this.Dirty = true;
        }

        private void btnApply_Click(object sender, System.EventArgs e)
		{
            UpdateSettings();
            // The registry write comes after UpdateSettings, so it sees the newly set Enabled
            // flags.
            Program.CurrentScanOperation.WriteSettingsToRegistry();
            this.ShowNextPanel();
		}

        private void Panel8Properties_VisibleChanged(object sender, System.EventArgs e)
        {
            if (this.Visible)
            {
                // Clearing first stops items from piling up each time the page is shown again.
                this.chkBoxAD.Items.Clear();
                this.chkBoxDC.Items.Clear();
                this.chkBoxNet.Items.Clear();
                this.chkBoxClient.Items.Clear();

                foreach (ScanProperty p in Program.CurrentScanOperation.ScanProperties)
                {
                    // Cost picks the column; a property with any other cost is not listed and
                    // cannot be changed on this page.
                    switch (p.Cost)
                    {
                        case PropertyCost.AD_Cheap :
                            this.chkBoxAD.Items.Add(p, p.Enabled);
                            break;
                        case PropertyCost.DC_Medium :
                            this.chkBoxDC.Items.Add(p, p.Enabled);
                            break;
                        case PropertyCost.Net_Expensive :
                            this.chkBoxNet.Items.Add(p, p.Enabled);
                            break;
                        case PropertyCost.Client_VeryExpensive :
                            this.chkBoxClient.Items.Add(p, p.Enabled);
                            break;
                    }
                }

                // The freshly loaded lists match the stored settings, so nothing counts as unsaved
                // yet.
                this.Dirty = false;
            }
        }

        private void checkedListBox1_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
        {
            this.Dirty = true;
        }

        // used to show the description of the 'column' that we're currently
        // hovering over.
        private void chkBoxAD_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            CheckedListBox curChkBox = (CheckedListBox)sender;
            if (curChkBox.Items.Count > 0)
            {
                // Maps the pointer's height to an item row. With TopIndex 2, item height 13 and
                // e.Y 30, idx is 2 + 30 / 13 = 4. GetItemHeight(0) is only read when the list has
                // items.
                int idx = curChkBox.TopIndex + e.Y / curChkBox.GetItemHeight(0);

                // Below the last item the tooltip is cleared, so no stale description stays on
                // screen.
                if (idx >= 0 && idx <= curChkBox.Items.Count - 1) 
                {
                    toolTip1.SetToolTip(curChkBox, ((ScanProperty)curChkBox.Items[idx]).Tip);
                }
                else
                {
                    toolTip1.SetToolTip(curChkBox, "");
                }
            }
        }

        private void panel5_Resize(object sender, System.EventArgs e)
        {
            int boxWidth;
            int boxHeight;
            Rectangle r = this.panel5.ClientRectangle;

            // Five 9-pixel gaps (left, three between, right) are taken off before the width is
            // split four ways. A 518-pixel client area gives (518 - 45) / 4 = 118 per box, placing
            // the boxes at 9, 136, 263 and 390. The height keeps 40 pixels for the labels above
            // and never goes below zero.
            boxWidth = (r.Width - 45) / 4;
            boxHeight = Math.Max(this.panel5.ClientRectangle.Height - 40, 0);
            this.chkBoxAD.Left = 9;
            this.chkBoxAD.Width = boxWidth;
            this.chkBoxAD.Height = boxHeight;
            // Each label sits 2 pixels left of its list's edge.
            this.lblAD.Left = this.chkBoxAD.Left - 2;

            this.chkBoxDC.Left = this.chkBoxAD.Right + 9;
            this.chkBoxDC.Width = boxWidth;
            this.chkBoxDC.Height = boxHeight;
            this.lblDC.Left = this.chkBoxDC.Left - 2;

            this.chkBoxNet.Left = this.chkBoxDC.Right + 9;
            this.chkBoxNet.Width = boxWidth;
            this.chkBoxNet.Height = boxHeight;
            this.lblNet.Left = this.chkBoxNet.Left - 2;

            this.chkBoxClient.Left = this.chkBoxNet.Right + 9;
            this.chkBoxClient.Width = boxWidth;
            this.chkBoxClient.Height = boxHeight;
            this.lblClient.Left = this.chkBoxClient.Left - 2;
        }

        private void mainLinkScan2_Click(object sender, System.EventArgs e)
        {
            // Unsaved checks are applied and saved before leaving, and SelectionIsDirty tells the
            // scan operation that the property choice changed.
            if (this.dirty)
            {
                this.UpdateSettings();

                Program.CurrentScanOperation.SelectionIsDirty = true;
                Program.CurrentScanOperation.WriteSettingsToRegistry();
                this.dirty = false;
            }

            // Records this page as the way back before the next page is shown.
            this.nextPanel.PreviousPanel = this;
            this.ShowNextPanel();
        }

        private void imageLink1_Click(object sender, System.EventArgs e)
        {
            // Same save step as the scan link, then returns to the previous page.
            if (this.dirty)
            {
                this.UpdateSettings();

                Program.CurrentScanOperation.SelectionIsDirty = true;
                Program.CurrentScanOperation.WriteSettingsToRegistry();
                this.dirty = false;
            }

            this.ShowPreviousPanel();
        }
    }
}
