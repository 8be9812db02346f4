using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DalnoVik.Diagnostics;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Base class for dialog forms with a menu panel and OK/Cancel buttons.
	/// </summary>
	public class DialogFormBase : FormBase
	{
		private System.Windows.Forms.Panel pnlBottomOuter;
		private System.Windows.Forms.Panel pnlBottomInner;
		private System.Windows.Forms.Panel pnlBottomGradient;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Splitter splitLeft;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblFormTitle;
		protected System.Windows.Forms.Panel pnlLeft;
		protected MenuManager menuManager;
		public System.Windows.Forms.PictureBox formImage;

		private object data;

		/// <summary>
		/// Constructor that initializes the form.
		/// </summary>
		public DialogFormBase() 
		{
			InitializeComponent();
		}
		/// <summary>
		/// Constructor that initializes the form and stores the given meta data.
		/// </summary>
		/// <param name="data"></param>
		public DialogFormBase(object data) 
		{
			InitializeComponent();
			this.data = data;
		}

		protected virtual void InitializeMenu()
		{
		}

		#region Child API
		/// <summary>
		/// Find and set whether to show the header label of the form.
		/// </summary>
		public bool HeaderLabelVisible
		{
			get 
			{ 
				return lblFormTitle.Visible; 
			}
			set
			{
				lblFormTitle.Visible = value;
			}
		}

		/// <summary>
		/// Find and set whether to show the panel with menu entries to move between panels.
		/// Default is to print the panel.
		/// </summary>
		public bool MenuPanelVisible
		{
			get 
			{ 
				return pnlLeft.Visible; 
			}
			set
			{
				pnlLeft.Visible = value;
			}
		}
		
		protected virtual void MenuItemClicked(string itemName) {}

		/// <summary>
		/// Find and set whether the OK button is enabled.
		/// </summary>
		public bool OkEnabled
		{
			get 
			{ 
				return okButton.Enabled; 
			}
			set
			{
				okButton.Enabled = value;
			}
		}

		/// <summary>
		/// Find and set the headline of the form.
		/// </summary>
		public string FormHeader
		{
			get 
			{ 
				return lblFormTitle.Text; 
			}
			set
			{
				lblFormTitle.Text = value.Replace("&", "&&");
			}
		}
		#endregion

		/// <summary>
		/// Method that shows the form as a modal dialog box.
		/// </summary>
		/// <param name="owner"></param>
		/// <returns>DialogResult.OK or DialogResult.Cancel depending on which button was pressed.</returns>
		public override DialogResult ShowDialog(IWin32Window owner)
		{
			menuManager = new MenuManager(base.Name, pnlLeft, new MenuItemClicked(MenuItemClicked), this);
			InitializeMenu();
			return base.ShowDialog (owner);
		}

		/// <summary>
		/// Change to the specified panel.
		/// </summary>
		/// <param name="panel">The panel to show</param>
		public override void DisplayPanel(PanelBase panel)
		{
			base.DisplayPanel (panel);
			menuManager.SelectItemByName(panel.Name);
		}

		/// <summary>
		/// Returns an object containing meta data.
		/// </summary>
		public object Data
		{
			get
			{
				return data;
			}
		}

		/// <summary>
		/// Overrides the default theme implementation. Do not use.
		/// </summary>
		protected override Theme Theme
		{
			set
			{
				base.Theme = value;
				pnlBottomOuter.BackColor = value.Dark;
				pnlBottomInner.BackColor = value.HeaderLight;
				splitLeft.BackColor = value.Dark;
				pnlLeft.BackColor = value.Header;
				lblFormTitle.ForeColor = value.Dark;
				menuManager.Theme = value;
			}
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DialogFormBase));
			this.pnlLeft = new System.Windows.Forms.Panel();
			this.pnlBottomOuter = new System.Windows.Forms.Panel();
			this.pnlBottomInner = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.pnlBottomGradient = new System.Windows.Forms.Panel();
			this.splitLeft = new System.Windows.Forms.Splitter();
			this.formImage = new System.Windows.Forms.PictureBox();
			this.lblFormTitle = new System.Windows.Forms.Label();
			this.pnlTopOuter.SuspendLayout();
			this.pnlTop.SuspendLayout();
			this.pnlMiddleOuter.SuspendLayout();
			this.pnlBottomOuter.SuspendLayout();
			this.pnlBottomInner.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTopOuter
			// 
			this.pnlTopOuter.DockPadding.Bottom = 1;
			this.pnlTopOuter.Name = "pnlTopOuter";
			this.pnlTopOuter.Size = new System.Drawing.Size(792, 60);
			// 
			// pnlTop
			// 
			this.pnlTop.Controls.Add(this.formImage);
			this.pnlTop.Controls.Add(this.lblFormTitle);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(792, 59);
			//
			// pnlMiddleOuter
			this.pnlMiddleOuter.Controls.Add(this.splitLeft);
			this.pnlMiddleOuter.Controls.Add(this.pnlBottomOuter);
			this.pnlMiddleOuter.Controls.Add(this.pnlLeft);
			this.pnlMiddleOuter.Name = "pnlMiddleOuter";
			this.pnlMiddleOuter.Size = new System.Drawing.Size(663, 506);
			this.pnlMiddleOuter.TabIndex = 1;
			this.pnlMiddleOuter.Controls.SetChildIndex(this.helpButton, 0);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.pnlLeft, 0);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.pnlBottomOuter, 0);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.splitLeft, 0);
			// 
			// helpButton
			//
			this.helpButton.Location = new System.Drawing.Point(423, 4);
			this.helpButton.Name = "helpButton";
			// 
			// pnlLeft
			// 
			this.pnlLeft.BackColor = System.Drawing.Color.FromArgb(170, 197, 143);
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.pnlLeft.Location = new System.Drawing.Point(0, 0);
			this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(176, 506);
			this.pnlLeft.TabIndex = 0;
			// 
			// pnlBottomOuter
			// 
			this.pnlBottomOuter.Controls.Add(this.pnlBottomInner);
			this.pnlBottomOuter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottomOuter.DockPadding.Top = 1;
			this.pnlBottomOuter.Location = new System.Drawing.Point(176, 466);
			this.pnlBottomOuter.Name = "pnlBottomOuter";
			this.pnlBottomOuter.Size = new System.Drawing.Size(487, 40);
			this.pnlBottomOuter.TabIndex = 2;
			// 
			// pnlBottomInner
			// 
			this.pnlBottomInner.BackColor = System.Drawing.Color.FromArgb(227, 232, 196);
			this.pnlBottomInner.Controls.Add(this.cancelButton);
			this.pnlBottomInner.Controls.Add(this.okButton);
			this.pnlBottomInner.Controls.Add(this.pnlBottomGradient);
			this.pnlBottomInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBottomInner.Location = new System.Drawing.Point(0, 1);
			this.pnlBottomInner.Name = "pnlBottomInner";
			this.pnlBottomInner.Size = new System.Drawing.Size(487, 39);
			this.pnlBottomInner.TabIndex = 0;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(404, 9);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			// 
			// okButton
			// 
			this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(321, 9);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// pnlBottomGradient
			// 
			this.pnlBottomGradient.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.pnlBottomGradient.Location = new System.Drawing.Point(0, 0);
			this.pnlBottomGradient.Name = "pnlBottomGradient";
			this.pnlBottomGradient.Size = new System.Drawing.Size(312, 39);
			this.pnlBottomGradient.TabIndex = 19;
			this.pnlBottomGradient.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlBottomGradient_Paint);
			// 
			// splitLeft
			// 
			this.splitLeft.Location = new System.Drawing.Point(176, 0);
			this.splitLeft.Name = "splitLeft";
			this.splitLeft.Size = new System.Drawing.Size(1, 466);
			this.splitLeft.TabIndex = 10;
			this.splitLeft.TabStop = false;
			// 
			// formImage
			//
			this.formImage.Anchor = ((System.Windows.Forms.AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left));
			this.formImage.Image = ((System.Drawing.Image)(resources.GetObject("formImage.Image")));
			this.formImage.Location = new System.Drawing.Point(12, 5);
			this.formImage.Name = "formImage";
			this.formImage.Size = new System.Drawing.Size(48, 48);
			this.formImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.formImage.TabIndex = 10;
			this.formImage.TabStop = false;
			// 
			// lblFormTitle
			// 
			this.lblFormTitle.AutoSize = true;
			this.lblFormTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblFormTitle.ForeColor = System.Drawing.Color.FromArgb(61, 81, 55);
			this.lblFormTitle.Location = new System.Drawing.Point(73, 16);
			this.lblFormTitle.Name = "lblFormTitle";
			this.lblFormTitle.Size = new System.Drawing.Size(111, 28);
			this.lblFormTitle.TabIndex = 9;
			this.lblFormTitle.Text = "FormBase";
			// 
			// DialogFormBase
			//
			base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			base.ClientSize = new System.Drawing.Size(792, 566);
			base.HeaderVisible = true;
			base.MinimizeBox = false;
			base.MinimumSize = new System.Drawing.Size(800, 600);
			this.Name = "DialogFormBase";
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.pnlTopOuter.ResumeLayout(false);
			this.pnlTop.ResumeLayout(false);
			this.pnlMiddleOuter.ResumeLayout(false);
			this.pnlBottomOuter.ResumeLayout(false);
			this.pnlBottomInner.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void pnlBottomGradient_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if(ThemeManager.CurrentTheme != null)
				Gradient.DrawOnControl((Control)sender, ThemeManager.CurrentTheme.Header, ThemeManager.CurrentTheme.HeaderLight, 0, e.Graphics);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			if(PanelsOkToClose && FormOkToClose)
			{
				ControlsEnabled = false;
				Cursor = Cursors.WaitCursor;
				try
				{
					foreach(DialogPanelBase panel in panels)
						panel.Apply();
					if(Apply())
					{
						DialogResult = DialogResult.OK;
						Close();
					}
				}
				finally
				{
					ControlsEnabled = true;
					Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Property used internally to control if this class handles all input of data.
		/// </summary>
		public override bool ControlsEnabled
		{
			get{return base.ControlsEnabled;}

			set
			{
				base.ControlsEnabled = value;
				okButton.Enabled = value;
				cancelButton.Enabled = value;
				menuManager.Enabled = value;
			}
		}

		/// <summary>
		/// Override it to check whether all data is valid for this form.
		/// </summary>
		protected virtual bool FormOkToClose
		{
			get{return true;}
		}

		private bool PanelsOkToClose
		{
			get
			{
				string msg;
				Control control;
				foreach(DialogPanelBase panel in panels)
				{
					msg     = "";
					control = null;
					if(!panel.InputIsValid(out msg, out control))
					{
						DisplayPanel(panel);
						if(control is Control)
							control.Focus();
						System.Windows.Forms.MessageBox.Show(this, msg, "Invalid input", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Override it if you want to handle the action 'Apply'
		/// </summary>
		/// <returns>False if input data is not valid.</returns>
		protected virtual bool Apply()
		{
			return true;
		}
	}
}
