/*
 * Shows an about page: the constructor builds the designer layout, then fills the product and
 * version labels from the running application's assembly data. The Theme setter recolours the page
 * when a theme is applied.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Shows the product name and version of the running program.
	/// </summary>
	internal class Panel4About : ChildPanel
	{
		private System.Windows.Forms.Label lblWelcome;
		private System.Windows.Forms.Label lblProduct;
		private System.Windows.Forms.Label lblVersion;
		private System.ComponentModel.Container components = null;

		public Panel4About(ChildPanel previousPanel, OnSelectPanel onSelectPanel)
			: base(previousPanel, onSelectPanel)
		{
			InitializeComponent();

			this.lblProduct.Text = Application.ProductName;
			this.lblVersion.Text = "Version " + Application.ProductVersion;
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
			this.lblWelcome = new System.Windows.Forms.Label();
			this.lblProduct = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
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
			this.lblWelcome.Text = "About Active Directory Janitor";
			// 
			// lblProduct
			// 
			this.lblProduct.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblProduct.Location = new System.Drawing.Point(24, 64);
			this.lblProduct.Name = "lblProduct";
			this.lblProduct.Size = new System.Drawing.Size(400, 16);
			this.lblProduct.TabIndex = 40;
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(24, 88);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(400, 16);
			this.lblVersion.TabIndex = 41;
			// 
			// Panel4About
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblProduct);
			this.Controls.Add(this.lblWelcome);
			this.Name = "Panel4About";
			this.Size = new System.Drawing.Size(557, 474);
			this.ResumeLayout(false);

		}
		#endregion

		public override DalnoVik.Gui.Theme Theme
		{
			get { return base.Theme; }
			// Only the background and the title colour follow the theme; the product and version
			// labels keep their default colours.
			set
			{
				base.Theme = value;
				this.BackColor = value.BackGround;
				this.lblWelcome.ForeColor = value.Dark;
			}
		}
	}
}
