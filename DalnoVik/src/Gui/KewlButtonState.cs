/*
 * Internal visual states of a button: normal, hovered and depressed.
 */
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DalnoVik.Gui {
	internal enum KewlButtonState {
		Normal,
		Hovered,
		Depressed
	}
}
