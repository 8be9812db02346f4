/*
 * Edits the scan settings held in SettingsManager. Initialize copies the stored values into the
 * controls, and any edit marks the panel dirty. UpdateSettings, called from Apply or from the
 * OkToClose prompt, writes the controls back. The dirty flag enables the Apply button and triggers
 * a Yes/No/Cancel prompt when the user leaves with unapplied edits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Edits the SettingsManager values. Changes are saved by Apply; leaving the panel with
	/// unsaved changes asks whether to apply them, as Panel7Dcs does.
	/// </summary>
	internal class Panel6Options : ChildPanel
	{
		/// <summary>
		/// True once any control has been edited since the last load or save. Set it only through
		/// Dirty so the Apply button stays in step.
		/// </summary>
		private bool dirty;

		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.TextBox txtHelp;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Panel pnlPick1;
		private System.Windows.Forms.Panel panel5;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.NumericUpDown numThreads;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.NumericUpDown numDcRetries;
		private System.Windows.Forms.CheckBox chkConnectOffline;
		private System.Windows.Forms.CheckBox chkLogging;
		private System.Windows.Forms.Button btnApply;
		private System.ComponentModel.Container components = null;

		public Panel6Options(ChildPanel previousPanel, OnSelectPanel onSelectPanel)
			: base(previousPanel, onSelectPanel)
		{
			InitializeComponent();

			// Makes the help text read like a label. Parent is the panel itself, set when
			// InitializeComponent added the box.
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
			this.lblWelcome = new System.Windows.Forms.Label();
			this.txtHelp = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.pnlPick1 = new System.Windows.Forms.Panel();
			this.panel5 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.numThreads = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.numDcRetries = new System.Windows.Forms.NumericUpDown();
			this.chkConnectOffline = new System.Windows.Forms.CheckBox();
			this.chkLogging = new System.Windows.Forms.CheckBox();
			this.btnApply = new System.Windows.Forms.Button();
			this.pnlPick1.SuspendLayout();
			this.panel5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numThreads)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numDcRetries)).BeginInit();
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
			this.lblWelcome.Text = "Settings";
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
			this.txtHelp.Text = "These settings control how scans are run. More simultaneous scans finish sooner but " +
				"put more load on the network and the domain controllers. A domain controller " +
				"that does not answer is retried the given number of times before it is skipped.";
			// 
			// label3
			// 
			this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label3.Location = new System.Drawing.Point(24, 136);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(240, 16);
			this.label3.TabIndex = 41;
			this.label3.Text = "Scan settings:";
			// 
			// pnlPick1
			// 
			this.pnlPick1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(210)))), ((int)(((byte)(228)))), ((int)(((byte)(219)))));
			this.pnlPick1.Controls.Add(this.panel5);
			this.pnlPick1.DockPadding.All = 1;
			this.pnlPick1.Location = new System.Drawing.Point(24, 154);
			this.pnlPick1.Name = "pnlPick1";
			this.pnlPick1.Size = new System.Drawing.Size(517, 146);
			this.pnlPick1.TabIndex = 0;
			// 
			// panel5
			// 
			this.panel5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(244)))), ((int)(((byte)(242)))));
			this.panel5.Controls.Add(this.label1);
			this.panel5.Controls.Add(this.numThreads);
			this.panel5.Controls.Add(this.label2);
			this.panel5.Controls.Add(this.numDcRetries);
			this.panel5.Controls.Add(this.chkConnectOffline);
			this.panel5.Controls.Add(this.chkLogging);
			this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel5.Name = "panel5";
			this.panel5.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 18);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Objects scanned at the same time:";
			// 
			// numThreads
			// 
			this.numThreads.Location = new System.Drawing.Point(272, 16);
			this.numThreads.Maximum = new decimal(new int[] {100, 0, 0, 0});
			this.numThreads.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numThreads.Name = "numThreads";
			this.numThreads.Size = new System.Drawing.Size(56, 20);
			this.numThreads.TabIndex = 1;
			this.numThreads.Value = new decimal(new int[] {10, 0, 0, 0});
			this.numThreads.ValueChanged += new System.EventHandler(this.setting_Changed);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 50);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(240, 16);
			this.label2.TabIndex = 2;
			this.label2.Text = "Attempts per domain controller:";
			// 
			// numDcRetries
			// 
			this.numDcRetries.Location = new System.Drawing.Point(272, 48);
			this.numDcRetries.Maximum = new decimal(new int[] {10, 0, 0, 0});
			this.numDcRetries.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.numDcRetries.Name = "numDcRetries";
			this.numDcRetries.Size = new System.Drawing.Size(56, 20);
			this.numDcRetries.TabIndex = 3;
			this.numDcRetries.Value = new decimal(new int[] {3, 0, 0, 0});
			this.numDcRetries.ValueChanged += new System.EventHandler(this.setting_Changed);
			// 
			// chkConnectOffline
			// 
			this.chkConnectOffline.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkConnectOffline.Location = new System.Drawing.Point(16, 80);
			this.chkConnectOffline.Name = "chkConnectOffline";
			this.chkConnectOffline.Size = new System.Drawing.Size(480, 20);
			this.chkConnectOffline.TabIndex = 4;
			this.chkConnectOffline.Text = "Connect to computers that do not answer ping";
			this.chkConnectOffline.CheckedChanged += new System.EventHandler(this.setting_Changed);
			// 
			// chkLogging
			// 
			this.chkLogging.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.chkLogging.Location = new System.Drawing.Point(16, 108);
			this.chkLogging.Name = "chkLogging";
			this.chkLogging.Size = new System.Drawing.Size(480, 20);
			this.chkLogging.TabIndex = 5;
			this.chkLogging.Text = "Write a trace log file (takes effect when the program is restarted)";
			this.chkLogging.CheckedChanged += new System.EventHandler(this.setting_Changed);
			// 
			// btnApply
			// 
			this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnApply.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnApply.Location = new System.Drawing.Point(467, 440);
			this.btnApply.Name = "btnApply";
			this.btnApply.TabIndex = 8;
			this.btnApply.Text = "&Apply";
			this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
			// 
			// Panel6Options
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.pnlPick1);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.txtHelp);
			this.Controls.Add(this.lblWelcome);
			this.Name = "Panel6Options";
			this.Size = new System.Drawing.Size(557, 474);
			this.pnlPick1.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numThreads)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numDcRetries)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Loads the stored values. A stored thread count outside the box's range is clamped to it.
		/// </summary>
		public override void Initialize()
		{
			// Clamped to the box's 1..100 range because assigning a NumericUpDown value outside
			// Minimum/Maximum throws. For example, a stored 0 shows as 1 and a stored 250 as 100.
			this.numThreads.Value = Math.Min(Math.Max(SettingsManager.ThreadCount, 1), 100);
			// Only the upper bound of 10 is applied here, so a stored 12 shows as 10.
			this.numDcRetries.Value = Math.Min(SettingsManager.DcRetryCount, 10);
			this.chkConnectOffline.Checked = SettingsManager.ConnectToOfflineComputers;
			this.chkLogging.Checked = SettingsManager.Logging;
			// Cleared last because the assignments above raise setting_Changed, which would
			// otherwise leave the panel dirty right after loading.
			this.Dirty = false;
		}

		public override bool OkToClose()
		{
			// Returns false only when the user picks Cancel. No closes without saving the edits,
			// and a clean panel closes without asking.
			bool legal = true;

			if (this.Dirty)
			{
				DialogResult save = MessageBox.Show(this.ParentForm, "The options on this page have been changed. " +
					"Do you wish to apply the changes?", "Apply Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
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
			get { return base.Theme; }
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

		private void UpdateSettings()
		{
			SettingsManager.ThreadCount = (int)this.numThreads.Value;
			SettingsManager.DcRetryCount = (int)this.numDcRetries.Value;
			SettingsManager.ConnectToOfflineComputers = this.chkConnectOffline.Checked;
			SettingsManager.Logging = this.chkLogging.Checked;
			this.Dirty = false;
		}

		#region Event handlers

		private void btnApply_Click(object sender, System.EventArgs e)
		{
			UpdateSettings();
		}

		private void setting_Changed(object sender, System.EventArgs e)
		{
			this.Dirty = true;
		}

		#endregion
	}
}
