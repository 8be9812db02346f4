/*
 * Paints an int from 1 to 100 as a row of vertical bars whose count scales with the value and the
 * column width. The bar colour blends from green through yellow to red. Zero, values over 100,
 * negatives and non-int values draw nothing.
 */
using Xceed.Grid;
using System.Drawing;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A class that prints a beautiful risk viewer for int values between 0 and 100,
    /// displaying an easy to understand graph from green to red.
    /// </summary>
    class ScanPropertyRiskViewer : ICellViewer
    {
        // - X -                                      - X -
        // ^ lineWidth                                ^ lineSpace

        const int lineWidth = 3;
        /// <summary>
        /// Each bar is 3 px wide and is followed by a 2 px gap, so one bar takes 5 px.
        /// </summary>
        const int lineSpace = 2;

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
            int cap = 0;

            if (cell.Value != null && cell.Value is int)
            {
                cap = (int)cell.Value;
            }

            if (cap > 0 && cap <= 100)
            {
                int width = cell.ParentColumn.Width;
                int height = cell.ParentRow.Height;
                Color low = Color.FromArgb(0, 230, 0);
                Color mid = Color.FromArgb(230, 230, 0);
                Color high = Color.FromArgb(220, 0, 0);
                Color cc;

                // Below 50 the colour blends green to yellow, otherwise yellow to red, each over
                // half the range. For cap 25, b becomes 0.5, giving RGB (115, 230, 0). For cap 75,
                // b becomes 0.5 in the second half, giving (225, 115, 0). Cap 50 gives pure
                // yellow.
                double b = cap/100.0;
                if (b < 0.5)
                {
                    b *= 2;
                    cc = Color.FromArgb((int)System.Math.Round(low.R + b * (mid.R - low.R)), (int)System.Math.Round(low.G + b * (mid.G - low.G)), (int)System.Math.Round(low.B + b * (mid.B - low.B)));
                }
                else
                {
                    b = b * 2 - 1;
                    cc = Color.FromArgb((int)System.Math.Round(mid.R + b * (high.R - mid.R)), (int)System.Math.Round(mid.G + b * (high.G - mid.G)), (int)System.Math.Round(mid.B + b * (high.B - mid.B)));
                }

                SolidBrush brush = new SolidBrush(cc);

                // Only whole bars are drawn. For example, width 100 and cap 60 gives 60 px / 5 =
                // 12 bars. A cell too narrow for one bar draws nothing.
                int lines = (int)System.Math.Floor((width * cap / 100d) / (lineWidth + lineSpace));

                if (lines > 0)
                {
                    RectangleF[] parts = new RectangleF[lines];
                    int x = 0;

                    for (int i = 0; i < lines; ++i)
                    {
                        // Bars start at the left edge and are inset 2 px at top and bottom. Max
                        // keeps the height from going negative in rows under 4 px tall.
                        parts[i] = new RectangleF(x, 2, lineWidth, System.Math.Max(height - 4, 0));
                        x += lineWidth + lineSpace;
                    }

                    e.Graphics.FillRectangles(brush, parts);
                }

                brush.Dispose();
            }

            return true;
        }
    }
}
