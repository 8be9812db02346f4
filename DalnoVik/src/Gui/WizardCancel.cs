/*
 * Callback with no arguments or result; it carries no wizard data.
 */
namespace DalnoVik.Gui
{
	public delegate void WizardCancel();
}
