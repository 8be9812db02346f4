using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Shown modally by Panel3Scan when a scan has finished; it reports how long the scan took.
	/// </summary>
	internal class ScanSummaryDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblScanTime;
		private System.Windows.Forms.Button btnOk;
		private System.ComponentModel.Container components = null;

		public ScanSummaryDialog(TimeSpan scanTime)
		{
			InitializeComponent();

			this.lblScanTime.Text = String.Format("Scan time: {0:00}:{1:00}:{2:00}",
				(int)scanTime.TotalHours, scanTime.Minutes, scanTime.Seconds);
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
			this.label1 = new System.Windows.Forms.Label();
			this.lblScanTime = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(64, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(232, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "The scan has completed.";
			// 
			// lblScanTime
			// 
			this.lblScanTime.Location = new System.Drawing.Point(64, 40);
			this.lblScanTime.Name = "lblScanTime";
			this.lblScanTime.Size = new System.Drawing.Size(232, 16);
			this.lblScanTime.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(116, 72);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			// 
			// ScanSummaryDialog
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnOk;
			this.ClientSize = new System.Drawing.Size(306, 106);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.lblScanTime);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ScanSummaryDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Scan Completed";
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.ScanSummaryDialog_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		private void ScanSummaryDialog_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawIcon(SystemIcons.Information, 10, 10);
		}
	}
}
