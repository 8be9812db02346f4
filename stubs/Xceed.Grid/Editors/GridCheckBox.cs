// Stand-in (not the real library) for the third-party grid's check box viewer; it only paints, never toggles.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Grid.Editors
{
	public class GridCheckBox : ICellViewer
	{
		public FlatStyle FlatStyle { get; set; }

		public bool AutoCheck { get; set; }

		public bool FitToCell { get; set; }

		public int GetFittedHeight(Cell cell, AutoHeightMode mode)
		{
			return -1;
		}

		public int GetFittedWidth(Cell cell)
		{
			return -1;
		}

		public bool PaintCellValue(GridPaintEventArgs e, Cell cell)
		{
			Rectangle r = e.ClientRectangle;
			int size = FitToCell ? Math.Min(13, Math.Min(r.Width, r.Height) - 2) : 13;
			ButtonState state = (cell.Value is bool b && b ? ButtonState.Checked : ButtonState.Normal) | (FlatStyle == FlatStyle.Flat ? ButtonState.Flat : 0);
			ControlPaint.DrawCheckBox(e.Graphics, (r.Width - size) / 2, (r.Height - size) / 2, size, size, state);
			return true;
		}
	}
}
