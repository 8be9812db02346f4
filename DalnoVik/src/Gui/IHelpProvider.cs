using System.Windows.Forms;

namespace DalnoVik.Gui
{
	/// <summary>
	/// A window with a help panel that shows the help text of the control under the mouse.
	/// </summary>
	public interface IHelpProvider
	{
		void SetHelpText(Control c, string text);
		void ShowHelpPanel();
		void HideHelpPanel();
	}
}
