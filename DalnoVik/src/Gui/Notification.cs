/*
 * Callback with no arguments and no return value, for plain signals.
 */
namespace DalnoVik.Gui
{
	public delegate void Notification();
}
