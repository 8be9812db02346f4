/*
 * Combines a link label with two icons, of which only the one chosen by VisibleImage is shown,
 * plus one tooltip shared by all three. Every setter that can change size, text or the shown icon
 * calls RePosition, which aligns the visible icon and the label vertically, places the label to
 * the icon's right and resizes the control to fit. Clicks from the label or either icon go through
 * OnClick, which raises Click only while the label is enabled. Mouse move and leave events from
 * the children are raised again as this control's own events.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Summary description for ImageLink.
	/// </summary>
	public class ImageLink : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.LinkLabel lblItem;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox picItem1;
		private System.Windows.Forms.PictureBox picItem2;
		private System.Windows.Forms.ToolTip toolTip1;
		private VisibleImageIndex visibleImage;
		private int imageSpace=7;

		public ImageLink()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			VisibleImage=VisibleImageIndex.Image1;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ImageLink));
			this.lblItem = new System.Windows.Forms.LinkLabel();
			this.picItem1 = new System.Windows.Forms.PictureBox();
			this.picItem2 = new System.Windows.Forms.PictureBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// lblItem
			// 
			this.lblItem.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right;
			this.lblItem.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.lblItem.LinkColor = System.Drawing.Color.FromArgb(((System.Byte)(0)), ((System.Byte)(0)), ((System.Byte)(255)));
			this.lblItem.Location = new System.Drawing.Point(24, 0);
			this.lblItem.Name = "lblItem";
			this.lblItem.Size = new System.Drawing.Size(120, 16);
			this.lblItem.TabIndex = 4;
			this.lblItem.TabStop = true;
			this.lblItem.Text = "Welcome";
			this.lblItem.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblItem.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblItem_LinkClicked);
			this.lblItem.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lblItem_MouseMove);
			this.lblItem.MouseLeave += new System.EventHandler(this.lblItem_MouseLeave);
			// 
			// picItem1
			// 
			this.picItem1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picItem1.Image = ((System.Drawing.Image)(resources.GetObject("picItem1.Image")));
			this.picItem1.Location = new System.Drawing.Point(0, 0);
			this.picItem1.Name = "picItem1";
			this.picItem1.Size = new System.Drawing.Size(11, 11);
			this.picItem1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picItem1.TabIndex = 5;
			this.picItem1.TabStop = false;
			this.picItem1.Click += new System.EventHandler(this.picItem1_Click);
			this.picItem1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picItem1_MouseMove);
			this.picItem1.MouseLeave += new System.EventHandler(this.picItem1_MouseLeave);
			// 
			// picItem2
			// 
			this.picItem2.Cursor = System.Windows.Forms.Cursors.Hand;
			this.picItem2.Image = ((System.Drawing.Image)(resources.GetObject("picItem2.Image")));
			this.picItem2.Location = new System.Drawing.Point(0, 0);
			this.picItem2.Name = "picItem2";
			this.picItem2.Size = new System.Drawing.Size(11, 11);
			this.picItem2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.picItem2.TabIndex = 6;
			this.picItem2.TabStop = false;
			this.picItem2.Visible = false;
			this.picItem2.Click += new System.EventHandler(this.picItem2_Click);
			this.picItem2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picItem2_MouseMove);
			this.picItem2.MouseLeave += new System.EventHandler(this.picItem2_MouseLeave);
			// 
			// ImageLink
			// 
			this.Controls.Add(this.picItem2);
			this.Controls.Add(this.lblItem);
			this.Controls.Add(this.picItem1);
			this.Name = "ImageLink";
			this.Size = new System.Drawing.Size(144, 16);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Blocks Click for clicks on the control's own surface too, not only those routed from the
		/// children, whenever the label is disabled.
		/// </summary>
		[Category("Action")]
		[Description("Occurs when one of the link items is clicked.")]
		protected override void OnClick(EventArgs e) 
		{
			if(lblItem.Enabled)
				base.OnClick (e);
		}

		[Category("Appearance"),
		Browsable(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible),
		DefaultValue("")]
		public override string Text
		{
			get
			{
				return lblItem.Text;
			}
			set
			{
				lblItem.Text=value;
				RePosition();
			}
		}
		[Category("Appearance"),
		Browsable(true),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Color LinkColor
		{
			get
			{
				return lblItem.LinkColor;
			}
			set
			{
				lblItem.LinkColor=value;
				RePosition();
			}
		}

		[Category("Appearance"),
		DefaultValue((string)null)]
		public Image Image1
		{
			get
			{
				return picItem1.Image;
			}
			set
			{
				picItem1.Image=value;
				RePosition();
			}
		}
		
		[Category("Appearance"),
		DefaultValue((string)null)]
		public Image Image2
		{
			get
			{
				return picItem2.Image;
			}
			set
			{
				picItem2.Image=value;
				RePosition();
			}
		}

		[Category("Appearance"),
		 DefaultValue(VisibleImageIndex.Image1)]
		public VisibleImageIndex VisibleImage
		{
			get
			{
				return visibleImage;
			}
			set
			{
				lock(this)
				{
					// Assigning the current value does nothing, so visibility and layout are
					// untouched.
					if(visibleImage!=value)
					{
						visibleImage=value;
						// Visibility must be set before RePosition, because RePosition chooses the
						// icon by reading picItem2.Visible.
						SuspendLayout();
						picItem1.Visible=(visibleImage==VisibleImageIndex.Image1);
						picItem2.Visible=(visibleImage==VisibleImageIndex.Image2);
						RePosition();
						ResumeLayout(false);
					}
				}
			}
		}

		[Category("Appearance"),
		DefaultValue(7)]
		public int ImageSpace
		{
			get
			{
				return imageSpace;
			}
			set
			{
				imageSpace=value;
				RePosition();
			}
		}

		[Category("Appearance"),
		DefaultValue("")]
		public string ToolTip
		{
			get
			{
				return toolTip1.GetToolTip(lblItem);
			}
			set
			{
				toolTip1.SetToolTip(lblItem,value);
				toolTip1.SetToolTip(picItem1,value);
				toolTip1.SetToolTip(picItem2,value);
				RePosition();
			}
		}

		/// <summary>
		/// Left edge of the label in the parent's coordinates, because it adds the control's own
		/// Left.
		/// </summary>
		public int LinkLeft
		{
			get
			{
				return (Left+lblItem.Left);
			}
		}

		public bool LinkEnabled
		{
			get
			{
				return lblItem.Enabled;
			}
			set
			{
				lblItem.Enabled=value;
			}
		}

		/// <summary>
		/// Picks picItem2 when it is visible and otherwise picItem1, then centres the shorter
		/// element against the taller one. With an 11 px icon and a 16 px label, h is -5, so the
		/// label sits at Top 0 and the icon at floor(2.5)-1 = 1. With a 20 px icon, h is 4, so the
		/// icon sits at 0 and the label at ceil(2)+1 = 3.
		/// </summary>
		private void RePosition()
		{
			PictureBox pic;
			if(picItem2.Visible)
				pic=picItem2;
			else
				pic=picItem1;
			double h = (pic.Height-lblItem.Height);
			if(h>0)
			{
				pic.Top=0;
				lblItem.Top=(int)(Math.Ceiling(h/2))+1;
			}
			else
			{
				lblItem.Top=0;
				pic.Top=Math.Max(0,(int)(Math.Floor(-h/2))-1);
			}
			// The control then shrinks or grows so it ends at the label's right edge and is as
			// tall as the taller element.
			lblItem.Left=pic.Right+imageSpace;
			this.Height=Math.Max(pic.Height,lblItem.Height);
			this.Width=lblItem.Right;
		}

		private void lblItem_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Each child handler checks Enabled before calling OnClick, and OnClick checks it
			// again.
			if(lblItem.Enabled)
				OnClick(e);
		}

		private void picItem1_Click(object sender, System.EventArgs e)
		{
			if(lblItem.Enabled)
				OnClick(e);
		}

		private void picItem2_Click(object sender, System.EventArgs e)
		{
			if(lblItem.Enabled)
				OnClick(e);
		}

		private void lblItem_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The event args are passed on unchanged, so their coordinates stay in the child's
			// client space rather than this control's.
			OnMouseMove(e);
		}

		private void picItem2_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			OnMouseMove(e);
		}

		private void picItem1_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			OnMouseMove(e);
		}

		private void lblItem_MouseLeave(object sender, System.EventArgs e)
		{
			OnMouseLeave(e);
		}

		private void picItem2_MouseLeave(object sender, System.EventArgs e)
		{
			OnMouseLeave(e);
		}

		private void picItem1_MouseLeave(object sender, System.EventArgs e)
		{
			OnMouseLeave(e);
		}

	}
}
