/*
 * Exposes one read-only string property holding an implementer's help text.
 */
namespace DalnoVik.Gui
{
	public interface IHelpMessage
	{
		string HelpMessage { get; }
	}
}
