/*
 * A user control that holds WizardPanelBase pages in a list, shows one at a time and drives
 * navigation with Back, Next/Finish and Cancel buttons. AddPage docks and hides each page;
 * ShowPanel resets to the first page. Setting PageIndex shows the chosen page, hides the rest,
 * updates the header counter and button labels, and disables Next until the page sets PanelIsValid
 * to true. Next and Back call the current page's Apply before moving, and on the last page Next
 * hands WizardData to ApplyDelegate instead of advancing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	/// <summary>
	/// A generic wizard containing subordinate panel used as pages of the Wizard,
	/// The Wizard control provides navigation and layout.
	/// Wizard is open to new WizardPanelBase added at runtime.
	/// </summary>
	public class Wizard : PanelBase
	{
		#region Private stuff
		// container to dispose
		private System.ComponentModel.Container components = null;

		// header area				
		private System.Windows.Forms.Panel pnlBottomOuter;
		private System.Windows.Forms.Panel pnlBottomInner;
		private System.Windows.Forms.Button previousButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button nextButton;
		private System.Windows.Forms.Panel pnlTopOuter;
		private System.Windows.Forms.Panel pnlTopInner;
		private System.Windows.Forms.Label headerLabel;
		/// <summary>
		/// Zero-based position in pages. SelectedPage indexes pages with it directly, so at least
		/// one page must be added before Next or Back is pressed.
		/// </summary>
		private int pageIndex;
		private object wizardData;
		private WizardApply applyDelegate;
		private System.Windows.Forms.PictureBox arrowImage;
		private string name;
		private IHelpProvider helpProvider;
		// Wizard layout
		private ArrayList pages = new ArrayList();
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
		public Wizard(string name, IHelpProvider helpProvider)
		{
			this.name		= name;
			this.helpProvider = helpProvider;

			InitializeComponent();
		}

		#region Public stuff
		/// <summary>
		/// Called when wizard if finally applied
		/// </summary>
		public WizardApply ApplyDelegate
		{
			get{ return applyDelegate; }
			set{ applyDelegate = value; }
		}

		/// <summary>
		/// Getter/setter for the nextButton
		/// </summary>
		public bool NextButtonDefault
		{
			// Reads and writes the hosting form's AcceptButton, so the wizard must already sit on
			// a form.
			get{ return (ParentForm.AcceptButton == nextButton); }
			set
			{
				if (value)
					ParentForm.AcceptButton = nextButton;
				else
					ParentForm.AcceptButton = null;
			}
		}

		/// <summary>
		/// Called when wizard is canceled
		/// </summary>
		private WizardCancel cancelDelegate;
		public WizardCancel CancelDelegate
		{
			get{ return cancelDelegate; }
			set{ cancelDelegate = value; }
		}

		/// <summary>
		/// Navigation setting and logic; shows the Wizard page 
		/// at specified position.
		/// </summary>
		public int PageIndex
		{
			get{ return pageIndex; }

			set
			{
				pageIndex = value;
				// Every page change disables Next; the newly shown page has to set PanelIsValid
				// back to true before the user can go on.
				PanelIsValid = false;

				int i = 0;
				foreach(WizardPanelBase panel in pages)
				{
					if (pageIndex == i)
					{
						panel.ShowPanel();
						panel.Focus();
					}
					else
						panel.Visible = false;
					i++;
				}

				// With name "Setup", pageIndex 1 and three pages, the header reads "Setup (2/3)".
				headerLabel.Text = string.Format("{0} ({1}/{2})", name, pageIndex + 1, pages.Count);

				previousButton.Visible = !(pageIndex == 0);

				// The last page relabels Next as "Finish"; its click then calls applyDelegate
				// instead of advancing.
				if (pageIndex == pages.Count - 1)
					nextButton.Text = "Finish";
				else
					nextButton.Text = "Next >";
			}
		}

		private bool panelIsValid;
		/// <summary>
		/// Getter/setter for panelIsValid field
		/// </summary>
		public bool PanelIsValid
		{
			get{ return panelIsValid; }

			set
			{
				panelIsValid = value;

				// The button exists only after InitializeComponent, so the setter must not touch
				// it before then.
				if (nextButton != null)
					nextButton.Enabled = panelIsValid;
			}
		}

		#region Helper methods
		/// <summary>
		/// Getter for currently visible page (helper method)
		/// </summary>
		private WizardPanelBase SelectedPage
		{
			get { return (WizardPanelBase) pages[pageIndex]; }
		}

		/// <summary>
		/// Getter/setter for wizard's data
		/// </summary>
		public object WizardData
		{
			get { return wizardData; }
			set { wizardData = value; }
		}
		#endregion


		#region PanelBase overrides
		/// <summary>
		/// Display wizard and reset to page 0
		/// </summary>
		public override void ShowPanel()
		{
			base.ShowPanel();

			PageIndex = 0;
			// Makes Enter press Next from the first page onward.
			ParentForm.AcceptButton = nextButton;
		}

		/// <summary>
		/// Getter/setter for Theme property
		/// </summary>
		public override Theme Theme
		{
			set
			{
				base.Theme = value;

				pnlTopOuter.BackColor       = value.Dark;
				pnlTopInner.BackColor       = value.BackGround;
				arrowImage.BackColor		= value.BackGround;
				pnlBottomOuter.BackColor    = value.Header;
				pnlBottomInner.BackColor	= value.HeaderLight;

				// Only the visible page is re-themed; the count test keeps SelectedPage from
				// indexing an empty list.
				if (pageIndex < pages.Count && SelectedPage != null)
					SelectedPage.Theme = value;
			}
		}
		#endregion
	
		/// <summary>
		/// Add a new wizard page to be displayed in the Wizard
		/// </summary>
		public void AddPage(WizardPanelBase page)
		{
			// ArrayList.Add returns the new index, so page names follow the control's Name, e.g.
			// "Wizard0", "Wizard1".
			int index = pages.Add(page);

			page.Owner  = this;
			page.Name   = Name + index.ToString();
			page.Dock   = DockStyle.Fill;
			// Stays hidden until the PageIndex setter picks it.
			page.Visible = false;
			page.HelpProvider = helpProvider;
			page.SetHelpTexts(helpProvider);

			Controls.Add(page);
		}

		/// <summary>
		/// Dispose Wizard
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - designer code.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Wizard));
			this.pnlBottomOuter = new System.Windows.Forms.Panel();
			this.pnlBottomInner = new System.Windows.Forms.Panel();
			this.previousButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.pnlTopOuter = new System.Windows.Forms.Panel();
			this.pnlTopInner = new System.Windows.Forms.Panel();
			this.headerLabel = new System.Windows.Forms.Label();
			this.arrowImage = new System.Windows.Forms.PictureBox();
			this.pnlBottomOuter.SuspendLayout();
			this.pnlBottomInner.SuspendLayout();
			this.pnlTopOuter.SuspendLayout();
			this.pnlTopInner.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlBottomOuter
			// 
			this.pnlBottomOuter.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(64)), ((System.Byte)(0)));
			this.pnlBottomOuter.Controls.Add(this.pnlBottomInner);
			this.pnlBottomOuter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pnlBottomOuter.DockPadding.Top = 1;
			this.pnlBottomOuter.Location = new System.Drawing.Point(0, 464);
			this.pnlBottomOuter.Name = "pnlBottomOuter";
			this.pnlBottomOuter.Size = new System.Drawing.Size(784, 40);
			this.pnlBottomOuter.TabIndex = 47;
			// 
			// pnlBottomInner
			// 
			this.pnlBottomInner.Controls.Add(this.previousButton);
			this.pnlBottomInner.Controls.Add(this.cancelButton);
			this.pnlBottomInner.Controls.Add(this.nextButton);
			this.pnlBottomInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBottomInner.Location = new System.Drawing.Point(0, 1);
			this.pnlBottomInner.Name = "pnlBottomInner";
			this.pnlBottomInner.Size = new System.Drawing.Size(784, 39);
			this.pnlBottomInner.TabIndex = 44;
			// 
			// previousButton
			// 
			this.previousButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.previousButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.previousButton.Location = new System.Drawing.Point(525, 8);
			this.previousButton.Name = "previousButton";
			this.previousButton.TabIndex = 0;
			this.previousButton.Text = "< &Back";
			this.previousButton.Click += new System.EventHandler(this.previousButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(697, 8);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// nextButton
			// 
			this.nextButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.nextButton.Location = new System.Drawing.Point(611, 8);
			this.nextButton.Name = "nextButton";
			this.nextButton.TabIndex = 1;
			this.nextButton.Text = "&Next >";
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// pnlTopOuter
			// 
			this.pnlTopOuter.Controls.Add(this.pnlTopInner);
			this.pnlTopOuter.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlTopOuter.DockPadding.Bottom = 1;
			this.pnlTopOuter.Location = new System.Drawing.Point(0, 0);
			this.pnlTopOuter.Name = "pnlTopOuter";
			this.pnlTopOuter.Size = new System.Drawing.Size(784, 56);
			this.pnlTopOuter.TabIndex = 48;
			// 
			// pnlTopInner
			// 
			this.pnlTopInner.BackColor = System.Drawing.Color.White;
			this.pnlTopInner.Controls.Add(this.headerLabel);
			this.pnlTopInner.Controls.Add(this.arrowImage);
			this.pnlTopInner.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlTopInner.Location = new System.Drawing.Point(0, 0);
			this.pnlTopInner.Name = "pnlTopInner";
			this.pnlTopInner.Size = new System.Drawing.Size(784, 55);
			this.pnlTopInner.TabIndex = 46;
			// 
			// headerLabel
			// 
			this.headerLabel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.headerLabel.ForeColor = System.Drawing.Color.FromArgb(((System.Byte)(61)), ((System.Byte)(81)), ((System.Byte)(55)));
			this.headerLabel.Location = new System.Drawing.Point(96, 0);
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(688, 55);
			this.headerLabel.TabIndex = 42;
			this.headerLabel.Text = "Header";
			this.headerLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.headerLabel.Paint += new System.Windows.Forms.PaintEventHandler(this.headerLabel_Paint);
			// 
			// arrowImage
			// 
			this.arrowImage.Dock = System.Windows.Forms.DockStyle.Left;
			this.arrowImage.Image = ((System.Drawing.Image)(resources.GetObject("arrowImage.Image")));
			this.arrowImage.Location = new System.Drawing.Point(0, 0);
			this.arrowImage.Name = "arrowImage";
			this.arrowImage.Size = new System.Drawing.Size(96, 55);
			this.arrowImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.arrowImage.TabIndex = 43;
			this.arrowImage.TabStop = false;
			// 
			// Wizard
			// 
			this.Controls.Add(this.pnlTopOuter);
			this.Controls.Add(this.pnlBottomOuter);
			this.Name = "Wizard";
			this.Size = new System.Drawing.Size(784, 504);
			this.Load += new System.EventHandler(this.Wizard_Load);
			this.pnlBottomOuter.ResumeLayout(false);
			this.pnlBottomInner.ResumeLayout(false);
			this.pnlTopOuter.ResumeLayout(false);
			this.pnlTopInner.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event delegates
		/// <summary>
		/// Controls header background and page header text
		/// </summary>
		private void headerLabel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// background
			if (sender is Control && ThemeManager.CurrentTheme != null)
				Gradient.DrawOnControl((Control) sender, ThemeManager.CurrentTheme.BackGround, ThemeManager.CurrentTheme.HeaderLight, 0 , e.Graphics);

			// own text
			if (sender is Label)
			{
				Label s = (Label) sender;
				// Draws the label text at a 14,14 offset in maroon over the gradient.
				e.Graphics.DrawString(s.Text, s.Font, Brushes.Maroon, 14f, 14f);
			}
		}

		/// <summary>
		/// Display next page
		/// </summary>
		private void nextButton_Click(object sender, System.EventArgs e)
		{
			// Apply runs before the last-page test, so the final page's input is stored before
			// wizardData reaches applyDelegate.
			SelectedPage.Apply();

			if (pageIndex == pages.Count - 1)
			{
				// last page; close
				if (applyDelegate != null)
					applyDelegate(wizardData);
			}
			else
				// next page
				PageIndex += 1;
		}

		/// <summary>
		/// Display previous page
		/// </summary>
		private void previousButton_Click(object sender, System.EventArgs e)
		{
			if (pageIndex > 0)
			{
				// Going back also applies the current page, so its input is kept when the user
				// returns to it.
				SelectedPage.Apply();
				PageIndex -= 1;
			}
		}

		/// <summary>
		/// Cancel, call user supplied cancel delegate
		/// </summary>
		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			// Does nothing when no cancel delegate was set.
			if (CancelDelegate != null)
				CancelDelegate();
		}

		private void Wizard_Load(object sender, System.EventArgs e)
		{
		
		}
		#endregion
	}
}
