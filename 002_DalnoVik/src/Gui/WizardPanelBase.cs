using Microsoft.Win32;
using DalnoVik;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using DalnoVik.GroupPolicy;
using DalnoVik.GroupPolicy.Targets;
using DalnoVik.Net;
using DalnoVik.Net.ActiveDirectory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.DirectoryServices;
using System.Drawing;
using System.IO;
using System.Messaging;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace DalnoVik.Gui
{
	public class WizardPanelBase : System.Windows.Forms.UserControl
	{
		protected System.Windows.Forms.Label lblSubHeader;
		private Theme theme;
		private Wizard wizard;
		private System.ComponentModel.IContainer components = null;

		private IHelpProvider helpProvider;

		public WizardPanelBase()
		{
			InitializeComponent();
			ThemeManager.ThemeChanged +=new ThemeChangedDelegate(ThemeManager_ThemeChanged);
		}

		public bool IsValid
		{
			get
			{
				return wizard != null ? wizard.PanelIsValid : false;
			}
			set
			{
				if (wizard != null)
					wizard.PanelIsValid = value;
			}
		}

		public virtual void ShowPanel()
		{
			Theme = ThemeManager.CurrentTheme;

			BringToFront();
			if (HelpProvider != null)
			{
				if (HelpVisible)
					helpProvider.ShowHelpPanel();
				else
					helpProvider.HideHelpPanel();
			}
			Visible = true;
		}

		public bool HelpVisible
		{
			get
			{
				bool ret = HelpDefaultVisible;
				try
				{
					int defaultHelpPanelVisible = HelpDefaultVisible ? 1 : 0;
					int stateValue = (int)GuiPersistance.LoadValue("HelpPanels", Name, defaultHelpPanelVisible);
					ret = (stateValue == 1);
				}
				catch {}
				return ret;
			}
			set
			{
				try
				{
					int stateValue = value ? 1 : 0;
					GuiPersistance.SaveValue("HelpPanels", Name, stateValue);
				}
				catch {} 
			}
		}

		public virtual void SetHelpTexts(IHelpProvider provider)
		{
		}

		public Wizard Owner
		{
			get
			{
				return wizard;
			}
			set
			{
				wizard = value;
			}
		}

		public IHelpProvider HelpProvider
		{
			get
			{
				return helpProvider;
			}
			set
			{
				helpProvider = value;
			}
		}

		protected bool HelpDefaultVisible
		{
			get
			{
				return true;
			}
		}

		public virtual Theme Theme
		{
			set
			{
				theme = value;
				lblSubHeader.ForeColor = value.Dark;
			}
		}

		public virtual void Apply()
		{
		}

		public string SubHeader
		{
			get { return lblSubHeader.Text; }
			set
			{
				lblSubHeader.Text = value;
			}
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.lblSubHeader = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// lblSubHeader
			// 
			this.lblSubHeader.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.lblSubHeader.Font = new System.Drawing.Font("Verdana", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblSubHeader.Location = new System.Drawing.Point(32, 32);
			this.lblSubHeader.Name = "lblSubHeader";
			this.lblSubHeader.Size = new System.Drawing.Size(696, 56);
			this.lblSubHeader.TabIndex = 44;
			this.lblSubHeader.Text = "Subheader";
			// 
			// WizardPanelBase
			// 
			this.Controls.Add(this.lblSubHeader);
			this.Name = "WizardPanelBase";
			this.Size = new System.Drawing.Size(752, 536);
			this.ResumeLayout(false);

		}
		#endregion

		private void headerLabel_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (sender is Control && ThemeManager.CurrentTheme != null)
			{
				Gradient.DrawOnControl((Control)sender, ThemeManager.CurrentTheme.HeaderLight, ThemeManager.CurrentTheme.Header, 0, e.Graphics);
			}
			if (sender is Label)
			{
				Label l = (Label) sender;
				e.Graphics.DrawString(l.Text, l.Font, new SolidBrush(l.ForeColor), 15, 15);
			}
		}

		protected virtual void Next()
		{
		}

		protected virtual void Previous()
		{
		}

		protected virtual void Finish()
		{
		}

		protected virtual void Cancel()
		{
		}

		private void nextButton_Click(object sender, System.EventArgs e)
		{
			Next();
		}

		private void previousButton_Click(object sender, System.EventArgs e)
		{
			Previous();
		}

		private void ThemeManager_ThemeChanged(Theme newTheme)
		{
			Theme = newTheme;
		}
	}
}
