/*
 * Callback that receives the newly selected Theme as its argument.
 */
namespace DalnoVik.Gui
{
	public delegate void ThemeChangedDelegate(Theme newTheme);
}
