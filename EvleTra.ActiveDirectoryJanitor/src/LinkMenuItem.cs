using System;
using System.Windows.Forms;
using DalnoVik.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// Simple container class for the linkbutton/contentpanel
	/// </summary>
	internal class LinkMenuItem
	{
		private static LinkMenuItem ExpandedItem = null;
        private ImageLink lnk;
		private Panel itemPanel;
		private LinkMenuItem nextSibling;
		private bool growDown;

		public LinkMenuItem(ImageLink lnk, Panel pnl, bool growDown, LinkMenuItem nextSibling)
		{
			this.lnk = lnk;
			this.itemPanel = pnl;
			this.growDown = growDown;
			this.nextSibling = nextSibling;

			this.lnk.Click += new EventHandler(LinkClicked);
		}

		private bool IsExpanded { get { return itemPanel.Visible; } }

		/// <summary>
		/// Click event handler for the link control
		/// </summary>
		/// <param name="sender">the link control</param>
		/// <param name="e">just an empty EventArgs parameter</param>
		private void LinkClicked(object sender, System.EventArgs e)
		{
			if (IsExpanded)
				Collapse();
			else
				Expand();
		}

		/// <summary>
		/// Called when the siblings of this menu item have changed
		/// </summary>
		/// <param name="prevSiblingBottom">The bottom location of the sibling ABOVE this</param>
		/// <param name="growDown">TRUE - the menu items grows down, FALSE - the menu items grows upwards</param>
		public void Changed(int prevSiblingBottom, bool growDown) 
		{
			lnk.Top = prevSiblingBottom+15;

			// The growing direction depends on whether we are above the content of below it
			if (growDown)
				this.lnk.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			else
				this.lnk.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left;

			if (nextSibling != null)
				nextSibling.Changed(lnk.Bottom, growDown);
		}

		/// <summary>
		/// Expand this items content
		/// </summary>
		public void Expand()
		{
			if (ExpandedItem != null)
				ExpandedItem.Collapse();
			
			lnk.VisibleImage = VisibleImageIndex.HaloTriangleDown;
			itemPanel.Top = lnk.Bottom+12;
			itemPanel.Left= lnk.LinkLeft;
			itemPanel.Visible = true;
			ExpandedItem = this;

			if (nextSibling != null)
				nextSibling.Changed(itemPanel.Bottom, growDown);
		}

		/// <summary>
		/// Collapse this item
		/// </summary>
		public void Collapse()
		{
			lnk.VisibleImage = VisibleImageIndex.HaloTriangleRight;
			itemPanel.Visible = false;

			if (nextSibling != null)
				nextSibling.Changed(lnk.Bottom, false);
		}
	}
}
