/*
 * Adds a left-docked menu panel and splitter to FormBase, with a MenuManager that draws the menu
 * in that panel and reports clicks back to MenuItemClicked. The current theme and enabled state
 * are passed on to the manager, and showing a panel selects the menu item with the same name.
 * Subclasses fill the menu by overriding InitializeMenu.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	public class MenuFormBase : FormBase
    {
        private Panel pnlLeft;
        private System.ComponentModel.IContainer components;
		private Splitter splitLeft;
		protected PictureBox formImage;

        protected MenuManager menuManager;

        public MenuFormBase()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Must follow InitializeComponent, which creates pnlLeft, the panel the manager works
            // in.
            menuManager = new MenuManager(Name, pnlLeft, new MenuItemClicked(this.MenuItemClicked), this);
            // This runs inside the base constructor, so a subclass override runs before the
            // subclass constructor body and cannot rely on fields that body sets.
            InitializeMenu();
        }

		public override void DisplayPanel(PanelBase panel)
		{
			base.DisplayPanel (panel);
			// Selection only follows the panel if a menu item's name matches the panel's Name.
			menuManager.SelectItemByName(panel.Name);
		}

        protected virtual void InitializeMenu()
        {
        }

		public Bitmap FormImage
		{
			get
			{
				return (Bitmap)formImage.Image;
			}
			set
			{
				formImage.Image = value;
			}
		}

        protected override Theme Theme
        {
            set
            {
                base.Theme = value;

                pnlLeft.BackColor = value.Header;
				splitLeft.BackColor = value.Dark;
                
				menuManager.Theme = value;
            }
        }

        public override bool ControlsEnabled
        {
            get
            {
                return base.ControlsEnabled;
            }
            set
            {
                base.ControlsEnabled = value;
                menuManager.Enabled = value;
            }
        }

        protected virtual void MenuItemClicked(string itemName)
        {
            // Repaints the menu panel after a click, so overrides should call this base method.
            pnlLeft.Refresh();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof (MenuFormBase));
            this.pnlLeft = new System.Windows.Forms.Panel();
			this.splitLeft = new System.Windows.Forms.Splitter();
			this.formImage = new System.Windows.Forms.PictureBox();
			this.pnlTopOuter.SuspendLayout();
			this.pnlTop.SuspendLayout();
			this.pnlMiddleOuter.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlTopOuter
			// 
			this.pnlTopOuter.DockPadding.Bottom = 1;
			this.pnlTopOuter.Name = "pnlTopOuter";
			// 
			// pnlTop
			// 
			this.pnlTop.Controls.Add(this.formImage);
			this.pnlTop.Name = "pnlTop";
			// 
			// pnlMiddleOuter
			// 
			this.pnlMiddleOuter.Controls.Add(this.splitLeft);
			this.pnlMiddleOuter.Controls.Add(this.pnlLeft);
			this.pnlMiddleOuter.Name = "pnlMiddleOuter";
			this.pnlMiddleOuter.TabIndex = 0;
			this.pnlMiddleOuter.Controls.SetChildIndex(this.helpButton, 0);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.pnlLeft, 0);
			this.pnlMiddleOuter.Controls.SetChildIndex(this.splitLeft, 0);
			// 
			// helpButton
			// 
			this.helpButton.Name = "helpButton";
			// 
			// pnlLeft
			// 
            this.pnlLeft.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(170)), ((System.Byte)(197)), ((System.Byte)(143)));
			this.pnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlLeft.Location = new System.Drawing.Point(0, 0);
            this.pnlLeft.Name = "pnlLeft";
			this.pnlLeft.Size = new System.Drawing.Size(232, 662);
            this.pnlLeft.TabIndex = 0;
			// 
			// splitLeft
			// 
            this.splitLeft.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(61)), ((System.Byte)(81)), ((System.Byte)(55)));
			this.splitLeft.Location = new System.Drawing.Point(232, 0);
			this.splitLeft.Name = "splitLeft";
			this.splitLeft.Size = new System.Drawing.Size(2, 662);
			this.splitLeft.TabIndex = 16;
			this.splitLeft.TabStop = false;
			// 
			// formImage
			// 
			this.formImage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.formImage.Image = ((System.Drawing.Image)(resources.GetObject("formImage.Image")));
			this.formImage.Location = new System.Drawing.Point(12, 10);
			this.formImage.Name = "formImage";
			this.formImage.Size = new System.Drawing.Size(48, 48);
			this.formImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.formImage.TabIndex = 8;
			this.formImage.TabStop = false;
			// 
			// MenuFormBase
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1016, 734);
			this.HeaderVisible = true;
			this.Name = "MenuFormBase";
			this.pnlTopOuter.ResumeLayout(false);
			this.pnlTop.ResumeLayout(false);
			this.pnlMiddleOuter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
    }
}
