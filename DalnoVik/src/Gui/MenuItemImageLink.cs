/*
 * An ImageLink that also holds a reference to a MenuItem.
 */
namespace DalnoVik.Gui
{
	public class MenuItemImageLink : ImageLink
	{
		private MenuItem menuItem;
		public MenuItem MenuItem
		{
			get { return menuItem; }
			set { menuItem = value; }
		}			
	}
}
