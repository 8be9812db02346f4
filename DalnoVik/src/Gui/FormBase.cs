/*
 * Hosts a set of docked panels in a middle area, with a header strip across the top and a
 * collapsible help column on the right. Subclasses register panels with AddPanel and switch
 * between them with DisplayPanel. The form remembers the selected panel, so theme changes and help
 * show/hide clicks reach it. Controls registered through IHelpProvider.SetHelpText keep their help
 * string in Tag, fill the help label on mouse move and clear it on mouse leave. Help visibility
 * and help column width are saved per form Name under the "HelpPanels" section of GuiPersistance,
 * and themes come from ThemeManager.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Summary description for FormBase.
	/// </summary>
	public class FormBase : System.Windows.Forms.Form, IHelpProvider
	{
		/// <summary>
		/// Every panel passed to AddPanel; DisplayPanel hides the others and ControlsEnabled pushes
		/// its value to each of them.
		/// </summary>
		protected System.Collections.ArrayList panels; 

		/// <summary>
		/// The panel last passed to DisplayPanel; while it is null, the help buttons store
		/// visibility on the form's own HelpVisible instead.
		/// </summary>
		private PanelBase selectedPanel;
		private System.Windows.Forms.Panel pnlClient;
		protected System.Windows.Forms.Panel pnlTopOuter;
		protected System.Windows.Forms.Panel pnlTop;
		private System.Windows.Forms.Label packageLabel;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel helpPanelOuter;
		private System.Windows.Forms.Panel helpPanelTop;
		private System.Windows.Forms.PictureBox closeButton;
		private System.Windows.Forms.Label helpHeaderLabel;
		private System.Windows.Forms.Splitter splitRight;

		protected System.Windows.Forms.Panel pnlMiddleOuter;
		protected System.Windows.Forms.PictureBox helpButton;
		private System.Windows.Forms.Panel helpPanelBottom;
		private System.Windows.Forms.Panel helpPanelInner;
		private System.Windows.Forms.Label helpLabel;
		private System.Windows.Forms.Panel helpPanelBottomInner;
		private System.Windows.Forms.Label lblThemeRight;
		private System.Windows.Forms.Label lblThemeLeft;
		private System.Windows.Forms.Label lblTheme;
		private System.ComponentModel.IContainer components;
		private bool controlsEnabled = true;
		public FormBase()
		{
			InitializeComponent();
			
			// The handler is removed again in Dispose, so ThemeManager's event no longer holds a
			// reference to a disposed form.
			ThemeManager.ThemeChanged += new ThemeChangedDelegate(ThemeManager_ThemeChanged);
			panels = new ArrayList();
		}

		/// <summary>
		/// This hides Form.Show rather than overriding it, so it runs only when called through a
		/// FormBase-typed reference; unlike ShowDialog it does not call SetHelpTexts.
		/// </summary>
		public void Show()
		{
			Theme = ThemeManager.CurrentTheme;
			
			// With no panels the form's saved help setting decides the help column; once panels
			// exist this method leaves the help column as it is.
			if (panels.Count == 0)
			{
				if (HelpVisible)
					((IHelpProvider)this).ShowHelpPanel();
				else
					((IHelpProvider)this).HideHelpPanel();
			}

			base.Show();
		}
		public virtual DialogResult ShowDialog(IWin32Window owner)
		{
			Theme = ThemeManager.CurrentTheme;
			
			if (panels.Count == 0)
			{
				if (HelpVisible)
					((IHelpProvider)this).ShowHelpPanel();
				else
					((IHelpProvider)this).HideHelpPanel();
			}

			SetHelpTexts(this);
			// Without an owner the dialog is centred on the screen and the parameterless
			// ShowDialog is used.
			if (owner == null)
			{
				StartPosition = FormStartPosition.CenterScreen;
				return base.ShowDialog();
			}
			else
			{
				return base.ShowDialog(owner);
			}
		}

		/// <summary>
		/// Hook for subclasses to register help for their own controls through
		/// provider.SetHelpText; the base does nothing.
		/// </summary>
		public virtual void SetHelpTexts(IHelpProvider provider)
		{
		}

		public virtual void DisplayPanel(PanelBase panel)
		{
			SuspendLayout();
			try
			{
				panel.ShowPanel();
				panel.Focus();
			
				// Every registered panel except the chosen one is hidden; helpButton is then
				// raised so the fill-docked panel does not cover it.
				foreach(PanelBase pnl in panels)
				{
					if (pnl != panel)
						pnl.Visible = false;
				}
				helpButton.BringToFront();
				selectedPanel = panel;
			}
			finally
			{
				ResumeLayout();
			}
		}

		private void ClearHelp(object sender, EventArgs e)
		{
			HelpText = "";
		}

		/// <summary>
		/// The panel fills the middle area and is brought to front, so the most recently added
		/// panel is on top until DisplayPanel is called.
		/// </summary>
		protected virtual void AddPanel(PanelBase pnl)
		{
			pnl.Dock = DockStyle.Fill;
			pnlMiddleOuter.Controls.Add(pnl);
			pnl.Visible = true;
			pnl.BringToFront();

			// Gives the panel this form as its help provider before it registers its help texts,
			// which then show in this form's help column.
			pnl.HelpProvider = this;
			pnl.SetHelpTexts(this);

			panels.Add(pnl);
		}

		protected virtual Theme Theme
		{
			set
			{
				// A null theme is ignored and the current colours stay.
				if (value != null)
				{
					lblTheme.Text = value.Name;
	
					pnlClient.BackColor = value.BackGround;
					pnlMiddleOuter.BackColor = value.BackGround;
					pnlTopOuter.BackColor = value.Dark;
					pnlTop.BackColor = value.HeaderLight;
					helpLabel.BackColor = value.BackGroundLight;
					helpLabel.ForeColor = value.Dark;
					helpPanelInner.BackColor = value.BackGroundLight;
					helpPanelOuter.BackColor = value.Header;
					splitRight.BackColor = value.Header;
					helpPanelTop.BackColor = value.Header;
					helpPanelBottom.BackColor = value.Header;
					helpPanelBottomInner.BackColor = value.HeaderLight;

					lblTheme.ForeColor = value.Header;
					lblThemeLeft.ForeColor = value.Header;
					lblThemeRight.ForeColor = value.Header;

					if (selectedPanel != null)
						selectedPanel.Theme = value;
				}
			}
		}

		private void helpButton_Click(object sender, System.EventArgs e) 
		{
			((IHelpProvider)this).ShowHelpPanel();
			if (selectedPanel != null)
				selectedPanel.HelpVisible = true;
			else
				HelpVisible = true;
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{			
			((IHelpProvider)this).HideHelpPanel();
			if (selectedPanel != null)
				selectedPanel.HelpVisible = false;
			else
				HelpVisible = false;
		}

		protected virtual bool HelpDefaultVisible
		{
			get{return true;}
		}

		public bool HelpVisible
		{
			get 
			{
				// The value is stored as 1 or 0; if loading or the int cast throws, the
				// HelpDefaultVisible result is returned.
				bool b = HelpDefaultVisible;
				try
				{
					int def = HelpDefaultVisible ? 1 : 0;
					int v = (int)GuiPersistance.LoadValue("HelpPanels", Name, def);
					b = (v == 1);
				}
				catch{}

				return b;
			}
			set 
			{
				try
				{
					int v = value ? 1 : 0;
					GuiPersistance.SaveValue("HelpPanels", Name, v);
				}
				catch
				{}	
			}
		}


		#region Windows Form Designer generated code

		private void FormBase_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			HelpText = "";
		}

		/// <summary>
		/// Paints a HeaderLight-to-Header gradient and, for labels, draws the text again at offset
		/// (2,2) on top of it.
		/// </summary>
		private void label2_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (sender is Control)
			{
				if (ThemeManager.CurrentTheme != null)
				{
					Gradient.DrawOnControl((Control)sender, ThemeManager.CurrentTheme.HeaderLight, ThemeManager.CurrentTheme.Header, 0, e.Graphics);
				}
			}
			if (sender is Label)
			{
				Label lbl = (Label)sender;
				e.Graphics.DrawString(lbl.Text, lbl.Font, new SolidBrush(lbl.ForeColor), 2, 2);
			}
		}

		protected PanelBase SelectedPanel
		{
			get {return selectedPanel;}
		}

		private string HelpText
		{
			get {return helpLabel.Text;}
			set 
			{
				helpLabel.SuspendLayout();
				helpLabel.Text = value;
				helpLabel.ResumeLayout();
			}
		}

		[Category("Appearance")]
			[Description("Determins wheter the header panel is visible or not")]
		public bool HeaderVisible
		{
			get {return pnlTopOuter.Visible;}
			set {pnlTopOuter.Visible = value;}
		}
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormBase));
			this.pnlClient = new System.Windows.Forms.Panel();
			this.pnlMiddleOuter = new System.Windows.Forms.Panel();
			this.helpButton = new System.Windows.Forms.PictureBox();
			this.splitRight = new System.Windows.Forms.Splitter();
			this.helpPanelOuter = new System.Windows.Forms.Panel();
			this.helpPanelInner = new System.Windows.Forms.Panel();
			this.helpLabel = new System.Windows.Forms.Label();
			this.helpPanelBottom = new System.Windows.Forms.Panel();
			this.helpPanelBottomInner = new System.Windows.Forms.Panel();
			this.lblThemeRight = new System.Windows.Forms.Label();
			this.lblThemeLeft = new System.Windows.Forms.Label();
			this.lblTheme = new System.Windows.Forms.Label();
			this.helpPanelTop = new System.Windows.Forms.Panel();
			this.closeButton = new System.Windows.Forms.PictureBox();
			this.helpHeaderLabel = new System.Windows.Forms.Label();
			this.pnlTopOuter = new System.Windows.Forms.Panel();
			this.pnlTop = new System.Windows.Forms.Panel();
			this.packageLabel = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.pnlClient.SuspendLayout();
			this.pnlMiddleOuter.SuspendLayout();
			this.helpPanelOuter.SuspendLayout();
			this.helpPanelInner.SuspendLayout();
			this.helpPanelBottom.SuspendLayout();
			this.helpPanelBottomInner.SuspendLayout();
			this.helpPanelTop.SuspendLayout();
			this.pnlTopOuter.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlClient
			// 
			this.pnlClient.Controls.Add(this.pnlMiddleOuter);
			this.pnlClient.Controls.Add(this.splitRight);
			this.pnlClient.Controls.Add(this.helpPanelOuter);
			this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlClient.Location = new System.Drawing.Point(0, 60);
			this.pnlClient.Name = "pnlClient";
			this.pnlClient.Size = new System.Drawing.Size(1016, 674);
			this.pnlClient.TabIndex = 0;
			// 
			// pnlMiddleOuter
			// 
			this.pnlMiddleOuter.BackColor = System.Drawing.Color.White;
			this.pnlMiddleOuter.Controls.Add(this.helpButton);
			this.pnlMiddleOuter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlMiddleOuter.Location = new System.Drawing.Point(0, 0);
			this.pnlMiddleOuter.Name = "pnlMiddleOuter";
			this.pnlMiddleOuter.Size = new System.Drawing.Size(887, 674);
			this.pnlMiddleOuter.TabIndex = 0;
			this.pnlMiddleOuter.TabStop = true;
			// 
			// helpButton
			// 
			this.helpButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.helpButton.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(61)), ((System.Byte)(81)), ((System.Byte)(55)));
			this.helpButton.Image = ((System.Drawing.Image)(resources.GetObject("helpButton.Image")));
			this.helpButton.Location = new System.Drawing.Point(871, 4);
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size(11, 11);
			this.helpButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.helpButton.TabIndex = 9;
			this.helpButton.TabStop = false;
			this.toolTip1.SetToolTip(this.helpButton, "Show help panel");
			this.helpButton.Visible = false;
			this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
			// 
			// splitRight
			// 
			this.splitRight.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(61)), ((System.Byte)(81)), ((System.Byte)(55)));
			this.splitRight.Dock = System.Windows.Forms.DockStyle.Right;
			this.splitRight.Location = new System.Drawing.Point(887, 0);
			this.splitRight.MinExtra = 400;
			this.splitRight.MinSize = 50;
			this.splitRight.Name = "splitRight";
			this.splitRight.Size = new System.Drawing.Size(1, 674);
			this.splitRight.TabIndex = 17;
			this.splitRight.TabStop = false;
			this.splitRight.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitRight_SplitterMoved);
			// 
			// helpPanelOuter
			// 
			this.helpPanelOuter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(170)), ((System.Byte)(197)), ((System.Byte)(143)));
			this.helpPanelOuter.Controls.Add(this.helpPanelInner);
			this.helpPanelOuter.Controls.Add(this.helpPanelBottom);
			this.helpPanelOuter.Controls.Add(this.helpPanelTop);
			this.helpPanelOuter.Dock = System.Windows.Forms.DockStyle.Right;
			this.helpPanelOuter.Location = new System.Drawing.Point(888, 0);
			this.helpPanelOuter.Name = "helpPanelOuter";
			this.helpPanelOuter.Size = new System.Drawing.Size(128, 674);
			this.helpPanelOuter.TabIndex = 16;
			// 
			// helpPanelInner
			// 
			this.helpPanelInner.BackColor = System.Drawing.Color.White;
			this.helpPanelInner.Controls.Add(this.helpLabel);
			this.helpPanelInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.helpPanelInner.DockPadding.Bottom = 3;
			this.helpPanelInner.DockPadding.Left = 2;
			this.helpPanelInner.DockPadding.Right = 1;
			this.helpPanelInner.DockPadding.Top = 5;
			this.helpPanelInner.Location = new System.Drawing.Point(0, 19);
			this.helpPanelInner.Name = "helpPanelInner";
			this.helpPanelInner.Size = new System.Drawing.Size(128, 636);
			this.helpPanelInner.TabIndex = 10;
			// 
			// helpLabel
			// 
			this.helpLabel.BackColor = System.Drawing.Color.White;
			this.helpLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.helpLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.helpLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(61)), ((System.Byte)(81)), ((System.Byte)(55)));
			this.helpLabel.Location = new System.Drawing.Point(2, 5);
			this.helpLabel.Name = "helpLabel";
			this.helpLabel.Size = new System.Drawing.Size(125, 628);
			this.helpLabel.TabIndex = 10;
			// 
			// helpPanelBottom
			// 
			this.helpPanelBottom.Controls.Add(this.helpPanelBottomInner);
			this.helpPanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.helpPanelBottom.DockPadding.Top = 1;
			this.helpPanelBottom.Location = new System.Drawing.Point(0, 655);
			this.helpPanelBottom.Name = "helpPanelBottom";
			this.helpPanelBottom.Size = new System.Drawing.Size(128, 19);
			this.helpPanelBottom.TabIndex = 9;
			// 
			// helpPanelBottomInner
			// 
			this.helpPanelBottomInner.Controls.Add(this.lblThemeRight);
			this.helpPanelBottomInner.Controls.Add(this.lblThemeLeft);
			this.helpPanelBottomInner.Controls.Add(this.lblTheme);
			this.helpPanelBottomInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.helpPanelBottomInner.Location = new System.Drawing.Point(0, 1);
			this.helpPanelBottomInner.Name = "helpPanelBottomInner";
			this.helpPanelBottomInner.Size = new System.Drawing.Size(128, 18);
			this.helpPanelBottomInner.TabIndex = 2;
			// 
			// lblThemeRight
			// 
			this.lblThemeRight.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.lblThemeRight.AutoSize = true;
			this.lblThemeRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblThemeRight.Location = new System.Drawing.Point(112, 2);
			this.lblThemeRight.Name = "lblThemeRight";
			this.lblThemeRight.Size = new System.Drawing.Size(11, 16);
			this.lblThemeRight.TabIndex = 2;
			this.lblThemeRight.Text = ">";
			this.lblThemeRight.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lblThemeRight.Click += new System.EventHandler(this.lblThemeRight_Click);
			// 
			// lblThemeLeft
			// 
			this.lblThemeLeft.AutoSize = true;
			this.lblThemeLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblThemeLeft.Location = new System.Drawing.Point(4, 2);
			this.lblThemeLeft.Name = "lblThemeLeft";
			this.lblThemeLeft.Size = new System.Drawing.Size(11, 16);
			this.lblThemeLeft.TabIndex = 0;
			this.lblThemeLeft.Text = "<";
			this.lblThemeLeft.Click += new System.EventHandler(this.lblThemeLeft_Click);
			// 
			// lblTheme
			// 
			this.lblTheme.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.lblTheme.Location = new System.Drawing.Point(0, 2);
			this.lblTheme.Name = "lblTheme";
			this.lblTheme.Size = new System.Drawing.Size(133, 16);
			this.lblTheme.TabIndex = 1;
			this.lblTheme.Text = "Theme:";
			this.lblTheme.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.lblTheme.Click += new System.EventHandler(this.lblTheme_Click);
			// 
			// helpPanelTop
			// 
			this.helpPanelTop.Controls.Add(this.closeButton);
			this.helpPanelTop.Controls.Add(this.helpHeaderLabel);
			this.helpPanelTop.Dock = System.Windows.Forms.DockStyle.Top;
			this.helpPanelTop.Location = new System.Drawing.Point(0, 0);
			this.helpPanelTop.Name = "helpPanelTop";
			this.helpPanelTop.Size = new System.Drawing.Size(128, 19);
			this.helpPanelTop.TabIndex = 4;
			// 
			// closeButton
			// 
			this.closeButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.closeButton.Image = ((System.Drawing.Image)(resources.GetObject("closeButton.Image")));
			this.closeButton.Location = new System.Drawing.Point(114, 4);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(11, 11);
			this.closeButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.closeButton.TabIndex = 5;
			this.closeButton.TabStop = false;
			this.toolTip1.SetToolTip(this.closeButton, "Hide help panel");
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// helpHeaderLabel
			// 
			this.helpHeaderLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.helpHeaderLabel.Location = new System.Drawing.Point(0, 0);
			this.helpHeaderLabel.Name = "helpHeaderLabel";
			this.helpHeaderLabel.Size = new System.Drawing.Size(128, 19);
			this.helpHeaderLabel.TabIndex = 6;
			this.helpHeaderLabel.Text = "Help";
			this.helpHeaderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pnlTopOuter
			// 
			this.pnlTopOuter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(61)), ((System.Byte)(81)), ((System.Byte)(55)));
			this.pnlTopOuter.Controls.Add(this.pnlTop);
			this.pnlTopOuter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTopOuter.DockPadding.Bottom = 1;
			this.pnlTopOuter.Location = new System.Drawing.Point(0, 0);
			this.pnlTopOuter.Name = "pnlTopOuter";
			this.pnlTopOuter.Size = new System.Drawing.Size(1016, 60);
			this.pnlTopOuter.TabIndex = 12;
			// 
			// pnlTop
			// 
			this.pnlTop.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(227)), ((System.Byte)(232)), ((System.Byte)(196)));
			this.pnlTop.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlTop.Location = new System.Drawing.Point(0, 0);
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(1016, 59);
			this.pnlTop.TabIndex = 0;
			// 
			// packageLabel
			// 
			this.packageLabel.Location = new System.Drawing.Point(0, 0);
			this.packageLabel.Name = "packageLabel";
			this.packageLabel.TabIndex = 0;
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// FormBase
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1016, 734);
			this.Controls.Add(this.pnlClient);
			this.Controls.Add(this.pnlTopOuter);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormBase";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FormBase";
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormBase_MouseMove);
			this.pnlClient.ResumeLayout(false);
			this.pnlMiddleOuter.ResumeLayout(false);
			this.helpPanelOuter.ResumeLayout(false);
			this.helpPanelInner.ResumeLayout(false);
			this.helpPanelBottom.ResumeLayout(false);
			this.helpPanelBottomInner.ResumeLayout(false);
			this.helpPanelTop.ResumeLayout(false);
			this.pnlTopOuter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				ThemeManager.ThemeChanged -= new ThemeChangedDelegate(ThemeManager_ThemeChanged);
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void DisplayHelp(object sender, MouseEventArgs e)
		{
			if (sender is Control)
			{
				string helpText = null;
				Control c = (Control)sender;
				if (helpText == null && c.Tag is string)
					helpText = (string)c.Tag;
				
				if (c is ListView)
				{
					ListViewItem lvi = ((ListView)c).GetItemAt(e.X, e.Y);
					if (lvi != null)
					{
						object tag = lvi.Tag;
						if (tag is IHelpMessage)
							helpText += ((IHelpMessage)tag).HelpMessage;
					}
				}
				else if (c is System.Windows.Forms.ComboBox)
				{
					object selected = ((System.Windows.Forms.ComboBox)c).SelectedItem;
					if (selected != null && selected is IHelpMessage)
						helpText += ((IHelpMessage)selected).HelpMessage;
				}
				HelpText = helpText;
			}
		}

		/// <summary>
		/// Panels added after this is set do not receive the value, because AddPanel does not apply
		/// it.
		/// </summary>
		public virtual bool ControlsEnabled
		{
			get{return controlsEnabled;}
			set
			{
				controlsEnabled = value;
				foreach(PanelBase pnl in panels)
				{
					pnl.ControlsEnabled = value;
				}
			}
		}

		private int HelpWidth
		{
			get
			{
				// 128 matches the designer width of helpPanelOuter; the key is Name plus "_Width",
				// and load errors keep 128.
				int width = 128;
				try
				{
					width = (int)GuiPersistance.LoadValue("HelpPanels", Name + "_Width", width);
				}
				catch{}
				return width;
			}
			set
			{
				try
				{
					GuiPersistance.SaveValue("HelpPanels", Name + "_Width", value);
				}
				catch{}
			}
		}

		#region IHelpProvider Members

		void IHelpProvider.SetHelpText(Control c, string text)
		{
			// Overwrites any existing Tag with the help string that DisplayHelp reads back.
			c.Tag = text;            
			c.MouseMove += new MouseEventHandler(DisplayHelp);       
			c.MouseLeave += new EventHandler(ClearHelp);
		}

		void IHelpProvider.ShowHelpPanel()
		{
			// The saved width is applied before the column becomes visible, so it opens at the
			// last size the user dragged it to.
			helpPanelOuter.Width = HelpWidth;
			helpPanelOuter.Visible = true;
			helpButton.Visible = false;
			splitRight.Visible = true;
		}

		void IHelpProvider.HideHelpPanel()
		{
			helpPanelOuter.Visible = false;
			// Puts the button 14 px in from the middle area's right edge: at width 887 its Left is
			// 873, and being 11 px wide it ends at 884.
			helpButton.Left = pnlMiddleOuter.Width - 14;
			helpButton.BringToFront();
			helpButton.Visible = true;
			splitRight.Visible = false;
		}

		#endregion

		private	void ThemeManager_ThemeChanged(Theme newTheme)
		{
			Theme = newTheme;
		}

		/// <summary>
		/// Clicking the theme name or the right arrow moves to the next theme; the left arrow moves
		/// to the previous one.
		/// </summary>
		private void lblThemeRight_Click(object sender, System.EventArgs e)
		{
			ThemeManager.CurrentTheme = ThemeManager.GetNextTheme();
		}

		private void lblTheme_Click(object sender, System.EventArgs e)
		{
			ThemeManager.CurrentTheme = ThemeManager.GetNextTheme();
		}

		private void lblThemeLeft_Click(object sender, System.EventArgs e)
		{
			ThemeManager.CurrentTheme = ThemeManager.GetPreviousTheme();
		}

		private void splitRight_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			// Saves the width after the user drags the splitter, which ShowHelpPanel later
			// restores.
			HelpWidth = helpPanelOuter.Width;
		}
	}

}
