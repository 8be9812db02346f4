/*
 * Asks whether to download a newer version described by a VersionInfo and returns the answer as
 * the dialog result. ShowDialog stores the version, puts it in the title and sets the link's
 * tooltip to its notesURL before the dialog opens; clicking the link later opens that same URL.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Offers a new version for download; Yes means download. The "don't ask" checkbox is shown
	/// only for the silent start-up check, the only check that honours the ignore list.
	/// </summary>
	class FormNewVersion : System.Windows.Forms.Form
	{
		private VersionInfo version;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnNo;
		private System.Windows.Forms.Button btnYes;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.CheckBox chkDoNotAsk;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;

		public FormNewVersion()
		{
			InitializeComponent();

			// The form icon is cleared; the Paint handler instead draws the system Information
			// icon at the top left, beside the message.
			this.Icon = null;
		}

		public DialogResult ShowDialog(IWin32Window owner, VersionInfo version, bool silent)
		{
			this.version = version;
			this.Text = "New Version: " + version.ToString();
			this.toolTip1.SetToolTip(linkLabel1, version.notesURL);
			this.chkDoNotAsk.Visible = silent;
			return this.ShowDialog(owner);
		}

		/// <summary>
		/// True when the user ticked "Don't ask me again about this version".
		/// </summary>
		public bool DoNotAsk
		{
			get { return this.chkDoNotAsk.Checked; }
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
			this.components = new System.ComponentModel.Container();
			this.label1 = new System.Windows.Forms.Label();
			this.btnNo = new System.Windows.Forms.Button();
			this.btnYes = new System.Windows.Forms.Button();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.chkDoNotAsk = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(64, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(384, 32);
			this.label1.TabIndex = 0;
			this.label1.Text = "A new version of Active Directory Janitor is available for download. Would you li" +
				"ke to download it now?";
			// 
			// btnNo
			// 
			this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
			this.btnNo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnNo.Location = new System.Drawing.Point(232, 104);
			this.btnNo.Name = "btnNo";
			this.btnNo.TabIndex = 1;
			this.btnNo.Text = "&No";
			// 
			// btnYes
			// 
			this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.btnYes.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnYes.Location = new System.Drawing.Point(144, 104);
			this.btnYes.Name = "btnYes";
			this.btnYes.TabIndex = 0;
			this.btnYes.Text = "&Yes";
			// 
			// linkLabel1
			// 
			this.linkLabel1.Location = new System.Drawing.Point(64, 56);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(100, 16);
			this.linkLabel1.TabIndex = 3;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "View release notes";
			this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			// 
			// chkDoNotAsk
			// 
			this.chkDoNotAsk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkDoNotAsk.Location = new System.Drawing.Point(64, 76);
			this.chkDoNotAsk.Name = "chkDoNotAsk";
			this.chkDoNotAsk.Size = new System.Drawing.Size(384, 20);
			this.chkDoNotAsk.TabIndex = 2;
			this.chkDoNotAsk.Text = "Don't ask me again about this version";
			// 
			// FormNewVersion
			// 
			this.AcceptButton = this.btnYes;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnNo;
			this.ClientSize = new System.Drawing.Size(458, 136);
			this.Controls.Add(this.chkDoNotAsk);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.btnYes);
			this.Controls.Add(this.btnNo);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormNewVersion";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New Version";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.FormNewVersion_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		private void FormNewVersion_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawIcon(SystemIcons.Information, 10, 10);
		}

		private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Process.Start with a URL hands it to the shell, which opens it in the default
			// handler.
			Process.Start(this.version.notesURL);
		}
	}
}
