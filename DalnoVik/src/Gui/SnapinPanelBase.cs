/*
 * Hosts one PanelBase in a themed frame made of a header strip with a logo and the entry
 * assembly's version, a middle area that holds the panel, and a resizable help pane on the right
 * with theme arrows at its bottom. The class is the panel's IHelpProvider. SetHelpText stores a
 * control's help string in its Tag and hooks mouse events, so hovering over the control shows that
 * text in the help label and leaving clears it. Theme colours go to every header and help part and
 * on to the panel, both on Show and whenever ThemeManager raises ThemeChanged. The help pane's
 * width is stored per control Name through GuiPersistance.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using DalnoVik.Diagnostics;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Base class for all snapins in SMCE.
	/// Provides a header with logo.
	/// </summary>
	public class SnapinPanelBase : System.Windows.Forms.UserControl, IHelpProvider
	{
		private PanelBase panel;
		private System.Windows.Forms.Panel pnlTopOuter;
		protected System.Windows.Forms.Panel pnlTopInnerLeft;
		protected System.Windows.Forms.PictureBox pictureBox2;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel helpPanelOuter;
		protected System.Windows.Forms.Panel pnlMiddle;
		private System.Windows.Forms.Panel helpPanelTop;
		private System.Windows.Forms.PictureBox closeButton;
		private System.Windows.Forms.Label helpHeaderLabel;
		private System.Windows.Forms.Splitter splitRight;
		protected System.Windows.Forms.PictureBox helpButton;
		private System.Windows.Forms.ToolTip toolTip1;
		protected System.Windows.Forms.Label lblVersion;
		protected System.Windows.Forms.Panel pnlTopInnerRight;
		private System.Windows.Forms.Panel helpPanelBottom;
		private System.Windows.Forms.Panel helpPanelInner;
		private System.Windows.Forms.Label helpLabel;
		private System.Windows.Forms.Panel helpPanelBottomInner;
		private System.Windows.Forms.Label lblTheme;
		private System.Windows.Forms.Label lblThemeRight;
		private System.Windows.Forms.Label lblThemeLeft;
		protected System.Windows.Forms.Panel pnlTopInnerMiddle;

		public SnapinPanelBase()
		{
			InitializeComponent();
			// ThemeChanged is a static event, so Dispose must remove this handler or the event
			// keeps referring to this control after it is gone.
			ThemeManager.ThemeChanged += new ThemeChangedDelegate(ThemeManager_ThemeChanged);
			lblVersion.Text = "Version: " + this.Version;
			// The right header part is sized after the text is set, so it follows the auto-sized
			// version label plus a 10 pixel margin.
			pnlTopInnerRight.Width = lblVersion.Width + 10;
		}

		#region Properties
		/// <summary>
		/// The base constructor reads this property, so an override runs before the derived class's
		/// constructor body and must not depend on that class's fields.
		/// </summary>
		protected virtual string Version
		{
			get
			{
				System.Reflection.Assembly entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
				if(entryAssembly != null)
				{
					return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
				}
				return "";
			}
		}

		/// <summary>
		/// Property for getting/setting Panel of this Snapin.
		/// </summary>
		public PanelBase Panel
		{
			get
			{
				return panel;
			}
			// The value must be non-null. It is docked to fill pnlMiddle and given this control as
			// its help provider, and it then registers its own help texts through
			// SetHelpTexts(this).
			set
			{
				panel = value;
				value.Dock = DockStyle.Fill;
				pnlMiddle.Controls.Add(value);
				panel.HelpProvider = this;
				panel.SetHelpTexts(this);
			}
		}

		/// <summary>
		/// The current theme. Setting a theme will set it to this snapin and all
		/// the underlying panels.
		/// </summary>
		public virtual Theme Theme
		{
			// There is no getter, and a null theme is ignored. Header frames, help frames and
			// labels take Header, while the outer border and the help text take Dark. The theme is
			// passed on to the hosted panel when one is set.
			set
			{
				Tracer.LogEntrance();

				if(value != null)
				{
					lblTheme.Text = value.Name;
					pnlTopOuter.BackColor = value.Dark;
					pnlTopInnerLeft.BackColor = value.Header;
					pnlTopInnerMiddle.BackColor = value.Header;
					pnlTopInnerRight.BackColor = value.HeaderLight;
					pnlMiddle.BackColor = value.BackGround;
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
					lblVersion.ForeColor = value.Header;
					if(panel != null)
					{
						panel.Theme = value;
					}
					pnlTopInnerRight.Refresh();
				}

				Tracer.LogExit();
			}
		}
		#endregion Properties

		#region Methods
		/// <summary>
		/// This method should be called every time the snapin-panel is to be displayed.
		/// </summary>
		public virtual void Show()
		{
			// The theme is applied before ShowPanel so the panel is already coloured when it
			// shows. SetHelpTexts runs on every call.
			Tracer.LogEntrance();
			this.Theme = ThemeManager.CurrentTheme;
			SetHelpTexts(this);
			if(panel != null)
			{
				panel.ShowPanel();
			}
			Tracer.LogExit();
		}

		/// <summary>
		/// This is an empty hook. Subclasses override it to call SetHelpText on their own controls.
		/// </summary>
		public virtual void SetHelpTexts(IHelpProvider provider)
		{
			
		}

		/// <summary>
		/// The default is 128 pixels. The value is stored in section "HelpPanels" under Name +
		/// "_Width", so a control named "Users" uses "Users_Width". Load failures, including a
		/// stored value that cannot be cast to int, fall back to 128, and save failures are
		/// swallowed.
		/// </summary>
		private int HelpWidth
		{
			get
			{
				int width = 128;
				try
				{
					width = (int)GuiPersistance.LoadValue("HelpPanels", this.Name + "_Width",
						width);
				}
				catch(Exception)
				{
				}
				return width;
			}
			set
			{
				try
				{
					GuiPersistance.SaveValue("HelpPanels", this.Name + "_Width",
						value);
				}
				catch(Exception)
				{
				}
			}
		}

		/// <summary>
		/// This handler is wired to pnlTopInnerMiddle's Paint. It draws a Header-to-HeaderLight
		/// gradient from ThemeManager.CurrentTheme across that part, and SizeChanged refreshes it
		/// so the gradient spans the new width.
		/// </summary>
		private void pnlTopInnerRight_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Gradient.DrawOnControl(pnlTopInnerMiddle, ThemeManager.CurrentTheme.Header,
				ThemeManager.CurrentTheme.HeaderLight, 0, e.Graphics);
		}

		/// <summary>
		/// The hosted panel is told its help is visible. closeButton_Click does the reverse.
		/// </summary>
		private void helpButton_Click(object sender, System.EventArgs e)
		{
			((IHelpProvider)this).ShowHelpPanel();
			if(panel != null)
			{
				panel.HelpVisible = true;
			}
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			((IHelpProvider)this).HideHelpPanel();
			if(panel != null)
			{
				panel.HelpVisible = false;
			}
		}

		private string HelpText
		{
			get
			{
				return helpLabel.Text;
			}
			set
			{
				// The layout is suspended around the change so that new text causes a single
				// layout pass.
				helpLabel.SuspendLayout();
				helpLabel.Text = value;
				helpLabel.ResumeLayout();
			}
		}

		private void ClearHelp(object sender, System.EventArgs e)
		{
			this.HelpText = "";
		}

		/// <summary>
		/// The text starts as the control's Tag string. For a ListView, the help message of the
		/// item under the mouse is appended, and for a ComboBox, that of the selected item. A Tag
		/// of "Users: " and an item message of "Admin" give "Users: Admin". With no Tag, only the
		/// item message shows.
		/// </summary>
		private void DisplayHelp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(sender is Control)
			{
				string text = null;
				Control c = (Control)sender;
				if(text == null && c.Tag is string)
				{
					text = (string)c.Tag;
				}
				if(c is ListView)
				{
					ListViewItem lvi = ((ListView)c).GetItemAt(e.X, e.Y);
					if(lvi != null)
					{
						object o = lvi.Tag;
						if(o is IHelpMessage)
						{
							text += ((IHelpMessage)o).HelpMessage;
						}
					}
				}
				else if(c is ComboBox)
				{
					object o = ((ComboBox)c).SelectedItem;
                    if (o != null && o is IHelpMessage)
					{
						text += ((IHelpMessage)o).HelpMessage;
					}
				}

				this.HelpText = text;
			}
		}
		#endregion Methods

		#region IHelpProvider Members
		/// <summary>
		/// This overwrites the control's Tag, so the Tag must not serve any other purpose. Every
		/// call adds another pair of mouse handlers.
		/// </summary>
		void IHelpProvider.SetHelpText(System.Windows.Forms.Control c, string text)
		{
			c.Tag = text;
			c.MouseMove += new MouseEventHandler(this.DisplayHelp);
			c.MouseLeave += new EventHandler(this.ClearHelp);
		}

		void IHelpProvider.ShowHelpPanel()
		{
			// The width is restored from the stored HelpWidth before showing. The help button is
			// hidden because the pane has its own close button.
			helpPanelOuter.Width = this.HelpWidth;
			helpPanelOuter.Visible = true;
			helpButton.Visible = false;
			splitRight.Visible = true;
		}

		void IHelpProvider.HideHelpPanel()
		{
			helpPanelOuter.Visible = false;
			// The help button is placed 14 pixels in from pnlMiddle's right edge, so a width of
			// 768 gives Left 754. It is brought to front so the hosted panel, which fills
			// pnlMiddle, does not cover it.
			helpButton.Left = pnlMiddle.Width - 14;
			helpButton.BringToFront();
			helpButton.Visible = true;
			splitRight.Visible = false;
		}
		#endregion IHelpProvider Members

		private void SnapinPanelBase_SizeChanged(object sender, System.EventArgs e)
		{
			pnlTopInnerMiddle.Refresh();
		}

		/// <summary>
		/// The Theme setter runs, recolouring this control and its panel.
		/// </summary>
		private void ThemeManager_ThemeChanged(Theme newTheme)
		{
			this.Theme = newTheme;
		}

		private void lblThemeLeft_Click(object sender, System.EventArgs e)
		{
			// This steps backwards through ThemeManager's themes. The right arrow and the theme
			// name both step forwards.
			ThemeManager.CurrentTheme = ThemeManager.GetPreviousTheme();
		}

		private void lblThemeRight_Click(object sender, System.EventArgs e)
		{
			ThemeManager.CurrentTheme = ThemeManager.GetNextTheme();
		}

		private void lblTheme_Click(object sender, System.EventArgs e)
		{
			ThemeManager.CurrentTheme = ThemeManager.GetNextTheme();
		}

		private void splitRight_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			// The width is stored after each drag, so the next ShowHelpPanel reopens the pane at
			// that width.
			this.HelpWidth = helpPanelOuter.Width;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// A new delegate instance removes the handler because delegates compare equal by
				// target and method.
				ThemeManager.ThemeChanged -= new ThemeChangedDelegate(ThemeManager_ThemeChanged);
			}
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SnapinPanelBase));
            this.pnlTopOuter = new System.Windows.Forms.Panel();
            this.pnlTopInnerMiddle = new System.Windows.Forms.Panel();
            this.pnlTopInnerLeft = new System.Windows.Forms.Panel();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.pnlTopInnerRight = new System.Windows.Forms.Panel();
            this.lblVersion = new System.Windows.Forms.Label();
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
            this.pnlMiddle = new System.Windows.Forms.Panel();
            this.helpButton = new System.Windows.Forms.PictureBox();
            this.splitRight = new System.Windows.Forms.Splitter();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pnlTopOuter.SuspendLayout();
            this.pnlTopInnerLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.pnlTopInnerRight.SuspendLayout();
            this.helpPanelOuter.SuspendLayout();
            this.helpPanelInner.SuspendLayout();
            this.helpPanelBottom.SuspendLayout();
            this.helpPanelBottomInner.SuspendLayout();
            this.helpPanelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.closeButton)).BeginInit();
            this.pnlMiddle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.helpButton)).BeginInit();
            this.SuspendLayout();
            // 
            // pnlTopOuter
            // 
            this.pnlTopOuter.Controls.Add(this.pnlTopInnerMiddle);
            this.pnlTopOuter.Controls.Add(this.pnlTopInnerLeft);
            this.pnlTopOuter.Controls.Add(this.pnlTopInnerRight);
            this.pnlTopOuter.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlTopOuter.Location = new System.Drawing.Point(0, 0);
            this.pnlTopOuter.Name = "pnlTopOuter";
            this.pnlTopOuter.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.pnlTopOuter.Size = new System.Drawing.Size(888, 60);
            this.pnlTopOuter.TabIndex = 1;
            // 
            // pnlTopInnerMiddle
            // 
            this.pnlTopInnerMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlTopInnerMiddle.Location = new System.Drawing.Point(336, 0);
            this.pnlTopInnerMiddle.Name = "pnlTopInnerMiddle";
            this.pnlTopInnerMiddle.Size = new System.Drawing.Size(440, 59);
            this.pnlTopInnerMiddle.TabIndex = 6;
            this.pnlTopInnerMiddle.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlTopInnerRight_Paint);
            // 
            // pnlTopInnerLeft
            // 
            this.pnlTopInnerLeft.Controls.Add(this.pictureBox2);
            this.pnlTopInnerLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlTopInnerLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlTopInnerLeft.Name = "pnlTopInnerLeft";
            this.pnlTopInnerLeft.Size = new System.Drawing.Size(336, 59);
            this.pnlTopInnerLeft.TabIndex = 2;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(7, 5);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(322, 50);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            // 
            // pnlTopInnerRight
            // 
            this.pnlTopInnerRight.Controls.Add(this.lblVersion);
            this.pnlTopInnerRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlTopInnerRight.Location = new System.Drawing.Point(776, 0);
            this.pnlTopInnerRight.Name = "pnlTopInnerRight";
            this.pnlTopInnerRight.Size = new System.Drawing.Size(112, 59);
            this.pnlTopInnerRight.TabIndex = 4;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(5, 6);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(87, 13);
            this.lblVersion.TabIndex = 12;
            this.lblVersion.Text = "Version: 9.9.9.99";
            this.lblVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // helpPanelOuter
            // 
            this.helpPanelOuter.Controls.Add(this.helpPanelInner);
            this.helpPanelOuter.Controls.Add(this.helpPanelBottom);
            this.helpPanelOuter.Controls.Add(this.helpPanelTop);
            this.helpPanelOuter.Dock = System.Windows.Forms.DockStyle.Right;
            this.helpPanelOuter.Location = new System.Drawing.Point(768, 60);
            this.helpPanelOuter.Name = "helpPanelOuter";
            this.helpPanelOuter.Size = new System.Drawing.Size(120, 492);
            this.helpPanelOuter.TabIndex = 3;
            // 
            // helpPanelInner
            // 
            this.helpPanelInner.BackColor = System.Drawing.Color.White;
            this.helpPanelInner.Controls.Add(this.helpLabel);
            this.helpPanelInner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.helpPanelInner.Location = new System.Drawing.Point(0, 19);
            this.helpPanelInner.Name = "helpPanelInner";
            this.helpPanelInner.Padding = new System.Windows.Forms.Padding(2, 5, 1, 3);
            this.helpPanelInner.Size = new System.Drawing.Size(120, 453);
            this.helpPanelInner.TabIndex = 11;
            // 
            // helpLabel
            // 
            this.helpLabel.BackColor = System.Drawing.Color.White;
            this.helpLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.helpLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.helpLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(81)))), ((int)(((byte)(55)))));
            this.helpLabel.Location = new System.Drawing.Point(2, 5);
            this.helpLabel.Name = "helpLabel";
            this.helpLabel.Size = new System.Drawing.Size(117, 445);
            this.helpLabel.TabIndex = 7;
            // 
            // helpPanelBottom
            // 
            this.helpPanelBottom.Controls.Add(this.helpPanelBottomInner);
            this.helpPanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.helpPanelBottom.Location = new System.Drawing.Point(0, 472);
            this.helpPanelBottom.Name = "helpPanelBottom";
            this.helpPanelBottom.Padding = new System.Windows.Forms.Padding(0, 1, 0, 0);
            this.helpPanelBottom.Size = new System.Drawing.Size(120, 20);
            this.helpPanelBottom.TabIndex = 10;
            // 
            // helpPanelBottomInner
            // 
            this.helpPanelBottomInner.Controls.Add(this.lblThemeRight);
            this.helpPanelBottomInner.Controls.Add(this.lblThemeLeft);
            this.helpPanelBottomInner.Controls.Add(this.lblTheme);
            this.helpPanelBottomInner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.helpPanelBottomInner.Location = new System.Drawing.Point(0, 1);
            this.helpPanelBottomInner.Name = "helpPanelBottomInner";
            this.helpPanelBottomInner.Size = new System.Drawing.Size(120, 19);
            this.helpPanelBottomInner.TabIndex = 1;
            // 
            // lblThemeRight
            // 
            this.lblThemeRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblThemeRight.AutoSize = true;
            this.lblThemeRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblThemeRight.Location = new System.Drawing.Point(104, 2);
            this.lblThemeRight.Name = "lblThemeRight";
            this.lblThemeRight.Size = new System.Drawing.Size(14, 13);
            this.lblThemeRight.TabIndex = 2;
            this.lblThemeRight.Text = ">";
            this.lblThemeRight.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.lblThemeRight.Click += new System.EventHandler(this.lblThemeRight_Click);
            // 
            // lblThemeLeft
            // 
            this.lblThemeLeft.AutoSize = true;
            this.lblThemeLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblThemeLeft.Location = new System.Drawing.Point(4, 2);
            this.lblThemeLeft.Name = "lblThemeLeft";
            this.lblThemeLeft.Size = new System.Drawing.Size(14, 13);
            this.lblThemeLeft.TabIndex = 0;
            this.lblThemeLeft.Text = "<";
            this.lblThemeLeft.Click += new System.EventHandler(this.lblThemeLeft_Click);
            // 
            // lblTheme
            // 
            this.lblTheme.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblTheme.Location = new System.Drawing.Point(0, 2);
            this.lblTheme.Name = "lblTheme";
            this.lblTheme.Size = new System.Drawing.Size(125, 16);
            this.lblTheme.TabIndex = 1;
            this.lblTheme.Text = "Theme:";
            this.lblTheme.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.lblTheme.Click += new System.EventHandler(this.lblThemeRight_Click);
            // 
            // helpPanelTop
            // 
            this.helpPanelTop.Controls.Add(this.closeButton);
            this.helpPanelTop.Controls.Add(this.helpHeaderLabel);
            this.helpPanelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.helpPanelTop.Location = new System.Drawing.Point(0, 0);
            this.helpPanelTop.Name = "helpPanelTop";
            this.helpPanelTop.Size = new System.Drawing.Size(120, 19);
            this.helpPanelTop.TabIndex = 5;
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.Image = ((System.Drawing.Image)(resources.GetObject("closeButton.Image")));
            this.closeButton.Location = new System.Drawing.Point(106, 4);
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
            this.helpHeaderLabel.Size = new System.Drawing.Size(120, 19);
            this.helpHeaderLabel.TabIndex = 6;
            this.helpHeaderLabel.Text = "Help";
            this.helpHeaderLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pnlMiddle
            // 
            this.pnlMiddle.Controls.Add(this.helpButton);
            this.pnlMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMiddle.Location = new System.Drawing.Point(0, 60);
            this.pnlMiddle.Name = "pnlMiddle";
            this.pnlMiddle.Size = new System.Drawing.Size(768, 492);
            this.pnlMiddle.TabIndex = 4;
            // 
            // helpButton
            // 
            this.helpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.helpButton.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(81)))), ((int)(((byte)(55)))));
            this.helpButton.Image = ((System.Drawing.Image)(resources.GetObject("helpButton.Image")));
            this.helpButton.Location = new System.Drawing.Point(754, 4);
            this.helpButton.Name = "helpButton";
            this.helpButton.Size = new System.Drawing.Size(11, 11);
            this.helpButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.helpButton.TabIndex = 10;
            this.helpButton.TabStop = false;
            this.toolTip1.SetToolTip(this.helpButton, "Show help panel");
            this.helpButton.Visible = false;
            this.helpButton.Click += new System.EventHandler(this.helpButton_Click);
            // 
            // splitRight
            // 
            this.splitRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.splitRight.Location = new System.Drawing.Point(767, 60);
            this.splitRight.Name = "splitRight";
            this.splitRight.Size = new System.Drawing.Size(1, 492);
            this.splitRight.TabIndex = 5;
            this.splitRight.TabStop = false;
            this.splitRight.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitRight_SplitterMoved);
            // 
            // SnapinPanelBase
            // 
            this.Controls.Add(this.splitRight);
            this.Controls.Add(this.pnlMiddle);
            this.Controls.Add(this.helpPanelOuter);
            this.Controls.Add(this.pnlTopOuter);
            this.Name = "SnapinPanelBase";
            this.Size = new System.Drawing.Size(888, 552);
            this.SizeChanged += new System.EventHandler(this.SnapinPanelBase_SizeChanged);
            this.pnlTopOuter.ResumeLayout(false);
            this.pnlTopInnerLeft.ResumeLayout(false);
            this.pnlTopInnerLeft.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.pnlTopInnerRight.ResumeLayout(false);
            this.pnlTopInnerRight.PerformLayout();
            this.helpPanelOuter.ResumeLayout(false);
            this.helpPanelInner.ResumeLayout(false);
            this.helpPanelBottom.ResumeLayout(false);
            this.helpPanelBottomInner.ResumeLayout(false);
            this.helpPanelBottomInner.PerformLayout();
            this.helpPanelTop.ResumeLayout(false);
            this.helpPanelTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.closeButton)).EndInit();
            this.pnlMiddle.ResumeLayout(false);
            this.pnlMiddle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.helpButton)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion		
	}
}
