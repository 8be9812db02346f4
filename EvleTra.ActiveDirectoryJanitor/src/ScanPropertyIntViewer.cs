/*
 * Draws an int value as decimal text at the cell's top-left, with the text colour chosen by
 * whether the row is selected. Non-int values draw nothing.
 */
using Xceed.Grid;
using System.Drawing;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A class that prints an int value.
    /// </summary>
    class ScanPropertyIntViewer : ICellViewer
    {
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
            if (cell.Value is int)
            {
                int i = (int)cell.Value;
                // Zero is left blank, so 0 and a missing value look the same. Negative numbers are
                // drawn.
                if (i != 0)
                {
                    e.Graphics.DrawString(i.ToString(), (Font)cell.Font, ScanGrid.GetCellBrush(((Row)cell.ParentRow).IsSelected), 0f, 0f);
                }
            }

            return true;
        }
    }
}
