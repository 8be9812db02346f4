/*
 * Shows the welcome page with one button for a computer scan and one for a user scan, each of
 * which passes its choice to the parent FormMain as a menu item name. The panel has to be hosted
 * in a FormMain, because both handlers cast ParentForm to that type.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// The start page: the user picks a computer scan or a user scan, and the wizard moves on to
	/// the pick panel.
	/// </summary>
	internal class Panel1Welcome : ChildPanel
	{
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.TextBox txtHelp;
		private System.Windows.Forms.Panel pnlPick1;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Button btnScanComputers;
		private System.Windows.Forms.Button btnScanUsers;
		private System.Windows.Forms.Label lblComputers;
		private System.Windows.Forms.Label lblUsers;
		private System.ComponentModel.Container components = null;

		public Panel1Welcome(ChildPanel previousPanel, OnSelectPanel onSelectPanel)
			: base(previousPanel, onSelectPanel)
		{
			InitializeComponent();

			// The read-only help text takes the panel's background so it reads like a label; the
			// Theme setter keeps the two colours matched.
			this.txtHelp.ReadOnly = true;
			this.txtHelp.BackColor = this.txtHelp.Parent.BackColor;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.lblWelcome = new System.Windows.Forms.Label();
			this.txtHelp = new System.Windows.Forms.TextBox();
			this.pnlPick1 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.btnScanComputers = new System.Windows.Forms.Button();
			this.btnScanUsers = new System.Windows.Forms.Button();
			this.lblComputers = new System.Windows.Forms.Label();
			this.lblUsers = new System.Windows.Forms.Label();
			this.pnlPick1.SuspendLayout();
			this.panel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblWelcome
			// 
			this.lblWelcome.AutoSize = true;
			this.lblWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(135)))), ((int)(((byte)(220)))));
			this.lblWelcome.Location = new System.Drawing.Point(16, 16);
			this.lblWelcome.Name = "lblWelcome";
			this.lblWelcome.TabIndex = 39;
			this.lblWelcome.Text = "Welcome to Active Directory Janitor";
			// 
			// txtHelp
			// 
			this.txtHelp.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtHelp.Location = new System.Drawing.Point(24, 56);
			this.txtHelp.Multiline = true;
			this.txtHelp.Name = "txtHelp";
			this.txtHelp.Size = new System.Drawing.Size(496, 72);
			this.txtHelp.TabIndex = 40;
			this.txtHelp.TabStop = false;
			this.txtHelp.Text = "Active Directory Janitor finds computer and user accounts in Active Directory that " +
				"are no longer in use. Choose what to scan below. You then pick the accounts, choo" +
				"se the properties to read and start the scan.";
			// 
			// pnlPick1
			// 
			this.pnlPick1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(228)))), ((int)(((byte)(219)))));
			this.pnlPick1.Controls.Add(this.panel5);
			this.pnlPick1.DockPadding.All = 1;
			this.pnlPick1.Location = new System.Drawing.Point(24, 136);
			this.pnlPick1.Name = "pnlPick1";
			this.pnlPick1.Size = new System.Drawing.Size(517, 112);
			this.pnlPick1.TabIndex = 0;
			// 
			// panel5
			// 
			this.panel5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(244)))), ((int)(((byte)(242)))));
			this.panel5.Controls.Add(this.btnScanComputers);
			this.panel5.Controls.Add(this.lblComputers);
			this.panel5.Controls.Add(this.btnScanUsers);
			this.panel5.Controls.Add(this.lblUsers);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Name = "panel5";
			this.panel5.TabIndex = 0;
			// 
			// btnScanComputers
			// 
			this.btnScanComputers.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnScanComputers.Location = new System.Drawing.Point(16, 24);
			this.btnScanComputers.Name = "btnScanComputers";
			this.btnScanComputers.Size = new System.Drawing.Size(120, 23);
			this.btnScanComputers.TabIndex = 0;
			this.btnScanComputers.Text = "Scan &computers";
			this.btnScanComputers.Click += new System.EventHandler(this.btnScanComputers_Click);
			// 
			// lblComputers
			// 
			this.lblComputers.Location = new System.Drawing.Point(152, 22);
			this.lblComputers.Name = "lblComputers";
			this.lblComputers.Size = new System.Drawing.Size(344, 28);
			this.lblComputers.TabIndex = 1;
			this.lblComputers.Text = "Find computer accounts that are offline, disabled or have not logged on for a long time.";
			// 
			// btnScanUsers
			// 
			this.btnScanUsers.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnScanUsers.Location = new System.Drawing.Point(16, 64);
			this.btnScanUsers.Name = "btnScanUsers";
			this.btnScanUsers.Size = new System.Drawing.Size(120, 23);
			this.btnScanUsers.TabIndex = 2;
			this.btnScanUsers.Text = "Scan &users";
			this.btnScanUsers.Click += new System.EventHandler(this.btnScanUsers_Click);
			// 
			// lblUsers
			// 
			this.lblUsers.Location = new System.Drawing.Point(152, 62);
			this.lblUsers.Name = "lblUsers";
			this.lblUsers.Size = new System.Drawing.Size(344, 28);
			this.lblUsers.TabIndex = 3;
			this.lblUsers.Text = "Find user accounts that are disabled, locked out, expired or have not logged on for a long time.";
			// 
			// Panel1Welcome
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.pnlPick1);
			this.Controls.Add(this.txtHelp);
			this.Controls.Add(this.lblWelcome);
			this.Name = "Panel1Welcome";
			this.Size = new System.Drawing.Size(557, 474);
			this.pnlPick1.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public override DalnoVik.Gui.Theme Theme
		{
			get { return base.Theme; }
			// Replaces the designer's fixed colours with theme colours: the page and the help text
			// get the background, the title gets the dark colour, and the button frame and its
			// inner panel get the header colours.
			set
			{
				base.Theme = value;
				this.BackColor = value.BackGround;
				this.txtHelp.BackColor = value.BackGround;
				this.lblWelcome.ForeColor = value.Dark;
				this.pnlPick1.BackColor = value.Header;
				this.panel5.BackColor = value.HeaderLight;
			}
		}

		#region Event handlers

		/// <summary>
		/// The same as FormMain's "Scan computers" and "Scan users" menu items, which set up the
		/// scan operation and show the pick panel.
		/// </summary>
		private void btnScanComputers_Click(object sender, System.EventArgs e)
		{
			((FormMain)this.ParentForm).MenuItemClicked("Scan computers");
		}

		private void btnScanUsers_Click(object sender, System.EventArgs e)
		{
			((FormMain)this.ParentForm).MenuItemClicked("Scan users");
		}

		#endregion
	}
}
