/*
 * Renders a menu separator as a one-pixel dark line across the control between margins.
 */
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	public class MenuSplitter : MenuItemBase
	{
		public override int RenderOnControl(Control c, int top)
		{
			Panel oPanel = new Panel();
			// Centers the line vertically in an ItemHeight-tall slot starting at top, and that
			// height is what gets returned.
			oPanel.Top = top + MenuManager.ItemHeight/2;
			oPanel.Left = MenuManager.ItemMargin;
			oPanel.Width = c.Width - 2*MenuManager.ItemMargin;
			oPanel.Height = 1;
			oPanel.BackColor = ThemeManager.CurrentTheme.Dark;
			oPanel.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			c.Controls.Add(oPanel);
			return MenuManager.ItemHeight;
		}
	}
}
