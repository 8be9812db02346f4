/*
 * Draws a DateTime value with the default ToString format of the current culture at the cell's
 * top-left. The text colour comes from ScanGrid.GetCellBrush for the row's selection state.
 * Non-DateTime values leave the cell blank.
 */
using System;
using System.Drawing;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A class that prints a <see cref="DateTime"/> as a <see cref="string"/>.
    /// </summary>
    class ScanPropertyDateTimeViewer : ICellViewer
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
            if (cell.Value is DateTime)
            {
                DateTime dt = (DateTime)cell.Value;
                // DateTime.MinValue and DateTime.MaxValue render as an empty cell.
                if (dt != DateTime.MinValue && dt != DateTime.MaxValue)
                {
                    e.Graphics.DrawString(dt.ToString(), (Font)cell.Font, ScanGrid.GetCellBrush(((Row)cell.ParentRow).IsSelected), 0f, 0f); 
                }
            }

            return true;
        }
    }
}
