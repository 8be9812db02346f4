/*
 * Callback whose only argument is the clicked menu item's name.
 */
namespace DalnoVik.Gui
{
	public delegate void MenuItemClicked(string itemName);
}
