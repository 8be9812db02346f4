/*
 * Draws the word "Yes" at the cell's top-left for a true bool value, using ScanGrid's brush for
 * the row's selection state. False, null and other types leave the cell blank.
 */
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A class that prints a checkmark for <see cref="bool"/> values when true.
    /// </summary>
    class ScanPropertyBoolViewer : ICellViewer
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
            // The is test guards the cast, so a non-bool value draws nothing instead of throwing.
            if (cell.Value is bool && (bool)cell.Value)
            {
                e.Graphics.DrawString("Yes", (System.Drawing.Font)cell.Font, ScanGrid.GetCellBrush(((Row)cell.ParentRow).IsSelected), 0, 0);
            }

            return true;
        }
    }
}
