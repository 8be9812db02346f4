/*
 * A dialog tells the user that a new update is available and asks whether to download it now; Yes
 * and No close it with the matching DialogResult, and Enter and Escape map to them. Use the
 * ShowDialog overload that takes a VersionInfo, because the title, the tooltip and the
 * release-notes link all read the version it stores.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace EvleTra.ActiveDirectoryJanitor
{
    class FormNewUpdate : System.Windows.Forms.Form
    {
        private VersionInfo version;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.ComponentModel.IContainer components;

        public FormNewUpdate()
        {
            InitializeComponent();

            // The form icon is cleared; the information icon is drawn in the client area by the
            // Paint handler instead.
            this.Icon = null;
        }

        public DialogResult ShowDialog( IWin32Window owner, VersionInfo version )
        {
            this.version = version;
            this.Text = "New Update: " + version.ToString();
            this.toolTip1.SetToolTip( linkLabel1, version.notesURL );
            return this.ShowDialog(owner);
        }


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
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.btnNo = new System.Windows.Forms.Button();
            this.btnYes = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.toolTip1 = new System.Windows.Forms.ToolTip( this.components );
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point( 64, 16 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 384, 32 );
            this.label1.TabIndex = 0;
            this.label1.Text = "A new free update for Active Directory Janitor is available for download. Would y" +
                "ou like to download it now?";
            // 
            // btnNo
            // 
            this.btnNo.DialogResult = System.Windows.Forms.DialogResult.No;
            this.btnNo.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnNo.Location = new System.Drawing.Point( 232, 80 );
            this.btnNo.Name = "btnNo";
            this.btnNo.TabIndex = 1;
            this.btnNo.Text = "&No";
            // 
            // btnYes
            // 
            this.btnYes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnYes.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnYes.Location = new System.Drawing.Point( 144, 80 );
            this.btnYes.Name = "btnYes";
            this.btnYes.TabIndex = 0;
            this.btnYes.Text = "&Yes";
            // 
            // linkLabel1
            // 
            this.linkLabel1.Location = new System.Drawing.Point( 64, 56 );
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size( 100, 16 );
            this.linkLabel1.TabIndex = 3;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "View release notes";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.linkLabel1_LinkClicked );
            // 
            // FormNewUpdate
            // 
            this.AcceptButton = this.btnYes;
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.CancelButton = this.btnNo;
            this.ClientSize = new System.Drawing.Size( 458, 112 );
            this.Controls.Add( this.linkLabel1 );
            this.Controls.Add( this.btnYes );
            this.Controls.Add( this.btnNo );
            this.Controls.Add( this.label1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormNewUpdate";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New Update";
            this.Paint += new System.Windows.Forms.PaintEventHandler( this.FormNewVersion_Paint );
            this.ResumeLayout( false );

        }
        #endregion

        private void FormNewVersion_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.DrawIcon( SystemIcons.Information, 10, 10 );
        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // Opens the release-notes address with the shell's default handler for it.
            Process.Start( this.version.notesURL );
        }

    }
}
