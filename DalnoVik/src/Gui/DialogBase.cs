/*
 * Base dialog with a header band (icon, header and optional subheader), a content panel pnlMiddle
 * for derived dialogs, and an OK/Cancel bar. Changes to the header text or fonts, resizing of the
 * header label and changes in form visibility all recompute the band height through
 * UpdateHeaderHeight. OK calls the overridable Apply and closes with DialogResult.OK only if Apply
 * leaves close set to true. Cancel closes through the button's DialogResult. The Theme setter
 * recolours these panels after the base form applies the theme.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Summary description for DialogBase.
	/// </summary>
	public class DialogBase : FormBase
	{
		#region Windows Form Designer Ctor
		public DialogBase()
		{
			InitializeComponent();
			// The form icon is made from a blank 16x16 bitmap. Clone gives the form its own copy,
			// so the temporary icon can be disposed. DestroyIcon frees the handle from GetHicon,
			// which Icon.FromHandle does not take ownership of.
			IntPtr hIcon;
			using (Bitmap bmp = new Bitmap(16,16))
				hIcon = bmp.GetHicon();
			using (System.Drawing.Icon tmpIcon = System.Drawing.Icon.FromHandle(hIcon))
				this.Icon = (System.Drawing.Icon)tmpIcon.Clone();
			DestroyIcon(hIcon);
		}
		#endregion

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr hIcon);

		protected override Theme Theme
		{
			set
			{
				base.Theme = value;
				this.pnlMiddle.BackColor = value.BackGround;
				this.pnlBottomOuter.BackColor = value.Dark;
				this.pnlBottomInner.BackColor = value.Header;
				this.lblHeader.ForeColor = value.Dark;
			}
		}

		/// <summary>
		/// Defaults to the system information icon; pnlIcon's Paint handler draws it at 0,0.
		/// </summary>
		System.Drawing.Icon dialogIcon = SystemIcons.Information;
		public System.Drawing.Icon DialogIcon
		{
			get{return dialogIcon;}
			// Invalidate forces pnlIcon to repaint with the new icon.
			set{dialogIcon = value; this.pnlIcon.Invalidate();}
		}

		public bool CancelVisible
		{
			set
			{
				this.btnCancel.Visible = value;
				// With Cancel shown, OK sits 83 px to its left (a 75 px button plus an 8 px gap);
				// with Cancel hidden, OK takes Cancel's place.
				if (value)
					this.btnOk.Left = this.btnCancel.Left-83;
				else
					this.btnOk.Left = this.btnCancel.Left;
			}
			get{return this.btnCancel.Visible;}
		}

		public bool OkEnabled
		{
			set{this.btnOk.Enabled = value;}
			get{return this.btnOk.Enabled;}
		}

		private System.Windows.Forms.Panel pnlBottomOuter;
		private System.Windows.Forms.Panel pnlBottomInner;
		protected System.Windows.Forms.Panel pnlMiddle;
		private System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Label lblHeader;
		private System.Windows.Forms.Panel pnlIcon;
		private System.Windows.Forms.Label lblSubHeader;

		/// <summary>
		/// Gets and sets the text in the header.
		/// </summary>
		public string Header
		{
			set
			{
				lblHeader.Text = value;
				UpdateHeaderHeight();
			}
			get{return lblHeader.Text;}
		}

		/// <summary>
		/// Gets and sets the font of the header.
		/// </summary>
		public System.Drawing.Font HeaderFont
		{
			set
			{
				lblHeader.Font = value;
				UpdateHeaderHeight();
			}
			get{return lblHeader.Font;}
		}

		public string SubHeader
		{
			set
			{
				lblSubHeader.Text = value;
				// Visibility is set before UpdateHeaderHeight, because that method picks its
				// layout from lblSubHeader.Visible; null or empty text hides the subheader.
				lblSubHeader.Visible = (value!=null && value!="");
				UpdateHeaderHeight();
			}
			get{return lblSubHeader.Text;}
		}

		public System.Drawing.Font SubHeaderFont
		{
			set
			{
				lblSubHeader.Font = value;
				UpdateHeaderHeight();
			}
			get{return lblSubHeader.Font;}
		}

		#region Windows Forms Designer Generated Code

		private void InitializeComponent()
		{
			this.pnlBottomOuter = new System.Windows.Forms.Panel();
			this.pnlBottomInner = new System.Windows.Forms.Panel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.pnlMiddle = new System.Windows.Forms.Panel();
			this.pnlIcon = new System.Windows.Forms.Panel();
			this.lblHeader = new System.Windows.Forms.Label();
			this.lblSubHeader = new System.Windows.Forms.Label();
			this.pnlTopOuter.SuspendLayout();
			this.pnlTop.SuspendLayout();
			this.pnlMiddleOuter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.helpButton)).BeginInit();
			this.pnlBottomOuter.SuspendLayout();
			this.pnlBottomInner.SuspendLayout();
			this.SuspendLayout();
			//
			// pnlTopOuter
			//
			this.pnlTopOuter.Size = new System.Drawing.Size(480, 60);
			//
			// pnlTop
			//
			this.pnlTop.Controls.Add(this.lblSubHeader);
			this.pnlTop.Controls.Add(this.lblHeader);
			this.pnlTop.Controls.Add(this.pnlIcon);
			this.pnlTop.Padding = new System.Windows.Forms.Padding(8);
			this.pnlTop.Size = new System.Drawing.Size(480, 59);
			//
			// pnlMiddleOuter
			//
			this.pnlMiddleOuter.Controls.Add(this.pnlMiddle);
			this.pnlMiddleOuter.Controls.Add(this.pnlBottomOuter);
			this.pnlMiddleOuter.Size = new System.Drawing.Size(351, 450);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.pnlBottomOuter, 0);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.pnlMiddle, 0);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.helpButton, 0);
			//
			// helpButton
			//
			this.helpButton.Location = new System.Drawing.Point(-199, 4);
			//
			// pnlBottomOuter
			//
			this.pnlBottomOuter.Controls.Add(this.pnlBottomInner);
			this.pnlBottomOuter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottomOuter.Location = new System.Drawing.Point(0, 410);
			this.pnlBottomOuter.Name = "pnlBottomOuter";
			this.pnlBottomOuter.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
			this.pnlBottomOuter.Size = new System.Drawing.Size(351, 40);
			this.pnlBottomOuter.TabIndex = 1;
			//
			// pnlBottomInner
			//
			this.pnlBottomInner.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(227)), ((System.Byte)(232)), ((System.Byte)(196)));
			this.pnlBottomInner.Controls.Add(this.btnOk);
			this.pnlBottomInner.Controls.Add(this.btnCancel);
			this.pnlBottomInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBottomInner.Location = new System.Drawing.Point(0, 1);
			this.pnlBottomInner.Name = "pnlBottomInner";
			this.pnlBottomInner.Size = new System.Drawing.Size(351, 39);
			this.pnlBottomInner.TabIndex = 16;
			//
			// btnOk
			//
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)
						| System.Windows.Forms.AnchorStyles.None)));
			this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOk.Location = new System.Drawing.Point(185, 8);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "OK";
			this.btnOk.Click += btnOk_Click;
			//
			// btnCancel
			//
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)
						| System.Windows.Forms.AnchorStyles.None)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(268, 8);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Cancel";
			//
			// pnlMiddle
			//
			this.pnlMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMiddle.Location = new System.Drawing.Point(0, 0);
			this.pnlMiddle.Name = "pnlMiddle";
			this.pnlMiddle.Size = new System.Drawing.Size(351, 410);
			this.pnlMiddle.TabIndex = 0;
			//
			// pnlIcon
			//
			this.pnlIcon.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlIcon.Location = new System.Drawing.Point(8, 8);
			this.pnlIcon.Name = "pnlIcon";
			this.pnlIcon.Size = new System.Drawing.Size(48, 43);
			this.pnlIcon.TabIndex = 2;
			this.pnlIcon.Paint += pnlIcon_Paint;
			//
			// lblHeader
			//
			this.lblHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblHeader.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblHeader.Location = new System.Drawing.Point(64, 8);
			this.lblHeader.Name = "lblHeader";
			this.lblHeader.Size = new System.Drawing.Size(408, 19);
			this.lblHeader.TabIndex = 3;
			this.lblHeader.Text = "Dialog Header";
			this.lblHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblHeader.SizeChanged+=lblHeader_SizeChanged;
			//
			// lblSubHeader
			//
			this.lblSubHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblSubHeader.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSubHeader.Location = new System.Drawing.Point(64, 40);
			this.lblSubHeader.Name = "lblSubHeader";
			this.lblSubHeader.Size = new System.Drawing.Size(408, 8);
			this.lblSubHeader.TabIndex = 4;
			this.lblSubHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblSubHeader.Visible = false;
			//
			// DialogBase
			//
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(480, 510);
			this.HeaderVisible = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(312, 312);
			this.Name = "DialogBase";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "DialogBase";
			this.VisibleChanged+=new EventHandler(DialogBase_VisibleChanged);
			this.pnlTopOuter.ResumeLayout(false);
			this.pnlTop.ResumeLayout(false);
			this.pnlMiddleOuter.ResumeLayout(false);
			this.pnlMiddleOuter.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.helpButton)).EndInit();
			this.pnlBottomOuter.ResumeLayout(false);
			this.pnlBottomInner.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			Ok();
		}

		protected void Ok()
		{
			bool close = true;
			// Apply can set close to false to keep the dialog open.
			Apply(out close);
			if (close)
			{
				this.DialogResult = DialogResult.OK;
				Close();
			}
		}

		protected virtual void Apply(out bool close)
		{
			// By default OK always closes the dialog.
			close = true;
		}

		private void UpdateHeaderHeight()
		{
			lock (this)
			{
				if (this.lblSubHeader.Visible)
				{
					// Text is measured at the label's current width, so wrapping is counted, with
					// the height capped at 400 px.
					SizeF mySize = new SizeF((float)this.lblHeader.Width, 400);
					SizeF headerSize;
					using (Graphics g = this.lblHeader.CreateGraphics())
						headerSize = g.MeasureString(this.lblHeader.Text, this.lblHeader.Font, mySize);
					int headerHeight = (int)headerSize.Height;
					SizeF subHeaderSize;
					using (Graphics g = this.lblSubHeader.CreateGraphics())
						subHeaderSize = g.MeasureString(this.lblSubHeader.Text, this.lblSubHeader.Font, mySize);
					int subHeaderHeight = (int)subHeaderSize.Height;
					int inBetweenHeight = 12;
					// The band height is the paddings plus header, a 12 px gap and the subheader,
					// with a minimum of 50. For example, paddings totalling 17, a header of 15 and
					// a subheader of 13 give 57.
					this.pnlTopOuter.Height = Math.Max(50, 
						this.pnlTopOuter.DockPadding.Top + this.pnlTopOuter.DockPadding.Bottom + 
						this.pnlTop.DockPadding.Top + this.pnlTop.DockPadding.Bottom + 
						headerHeight + inBetweenHeight + subHeaderHeight);
					this.lblHeader.Height = headerHeight;
					this.lblSubHeader.Top = this.lblHeader.Top + this.lblHeader.Height + inBetweenHeight;
					this.lblSubHeader.Height = subHeaderHeight;
				}
				else
				{
					SizeF mySize = new SizeF((float)this.lblHeader.Width, 400);
					SizeF headerSize;
					using (Graphics g = this.lblHeader.CreateGraphics())
						headerSize = g.MeasureString(this.lblHeader.Text, this.lblHeader.Font, mySize);
					int headerHeight = (int)headerSize.Height;
					this.pnlTopOuter.Height = Math.Max(50, this.pnlTopOuter.DockPadding.Top + this.pnlTopOuter.DockPadding.Bottom + this.pnlTop.DockPadding.Top + this.pnlTop.DockPadding.Bottom + headerHeight);
					// The header label fills the band's interior, so a short header is centred in
					// at least 50 px by its MiddleLeft alignment.
					this.lblHeader.Height = this.pnlTopOuter.Height - this.pnlTopOuter.DockPadding.Top - this.pnlTopOuter.DockPadding.Bottom-this.pnlTop.DockPadding.Top - this.pnlTop.DockPadding.Bottom;
				}
			}
		}

		private void lblHeader_SizeChanged(object sender, System.EventArgs e)
		{
			// Width changes from anchoring re-measure the wrapping. Setting lblHeader.Height
			// inside UpdateHeaderHeight raises this event again, which lock(this) allows because
			// the lock is re-entrant on the same thread.
			UpdateHeaderHeight();
		}

		private void pnlIcon_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			e.Graphics.DrawIcon(this.DialogIcon,0,0);
		}

		private void DialogBase_VisibleChanged(object sender, System.EventArgs e)
		{
			// Recomputes once the form is shown, because lblSubHeader.Visible reads false while
			// the form is hidden, so earlier calls used the header-only layout.
			UpdateHeaderHeight();
		}
	}
}
