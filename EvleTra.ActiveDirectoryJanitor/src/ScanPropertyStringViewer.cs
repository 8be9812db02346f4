/*
 * Draws a string value at the cell's top-left with the cell font and ScanGrid's
 * selection-dependent brush. Any other value, null included, leaves the cell blank. DrawString at
 * a point has no layout rectangle, so no wrapping happens here.
 */
using Xceed.Grid;
using System.Drawing;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A class that prints a string.
    /// </summary>
    class ScanPropertyStringViewer : ICellViewer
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
            if (cell.Value is string)
            {
                string str = (string)cell.Value;
                e.Graphics.DrawString(str, (Font)cell.Font, ScanGrid.GetCellBrush(((Row)cell.ParentRow).IsSelected), 0f, 0f);
            }

            return true;
        }
    }
}
