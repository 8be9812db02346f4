/*
 * Callback given one untyped wizard data object; it returns nothing.
 */
namespace DalnoVik.Gui
{
	public delegate void WizardApply(object wizardData);
}
