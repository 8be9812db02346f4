/*
 * Image placement choices, left or right, stored as ints 0 and 1.
 */
using System.Windows.Forms;

namespace DalnoVik.Gui {
	public enum ImageAlign:int {
		Left,
		Right
	}
}
