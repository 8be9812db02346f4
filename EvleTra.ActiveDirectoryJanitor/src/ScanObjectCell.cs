/*
 * A grid cell that paints its background only when it has an image, which is how the row's "Icon"
 * cell shows its state icon. A click in the first column toggles the check value. If the clicked
 * row is selected, every selected row gets the inverse of the clicked row's value. After either
 * path, ScanGrid.OnCheckedChanged is called once so the grid can react.
 */
using System;
using DalnoVik.Net.ActiveDirectory;
using System.Windows.Forms;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A cell of a <see cref="ScanObjectRow"/> that toggles the check state when clicked in the first column.
    /// </summary>
    public class ScanObjectCell : DataCell
    {
        #region Constructors

        /// <summary>
        /// Constructs a <see cref="ScanObjectCell"/> from a template.
        /// </summary>
        /// <param name="template">The <see cref="ScanObjectCell"/> to use as template.</param>
        protected ScanObjectCell(ScanObjectCell template) : base(template)
        {
        }

        public ScanObjectCell(Column parentColumn) : base(parentColumn)
        {
        }

        #endregion Constructors

        #region Methods

        protected override Cell CreateInstance()
        {
            return new ScanObjectCell(this);
        }

        protected override void PaintBackground(GridPaintEventArgs e)
        {
            if (BackgroundImage != null)
            {
                // Only use the icon as background image when present.
                base.PaintBackground(e);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (ParentColumn.Index == 0)
            {
                // The value is read before any write, so all selected rows get the same new value.
                // If the clicked row is checked, a mixed selection becomes all unchecked.
                bool isChecked = ((ScanObjectRow)ParentRow).Checked;

                // Cells from the selection must also be updated.
                if (ParentRow.IsSelected)
                {
                    // Each selected row is cast to ScanObjectRow, so any other row type here would
                    // throw InvalidCastException.
                    foreach (ScanObjectRow row in GridControl.SelectedRows)
                    {
                        // This writes column 0 by index, the same column the click was tested
                        // against.
                        row.Cells[0].Value = !isChecked;
                    }
                }
                else
                {
                    Value = !isChecked;
                    // The base handler runs only for an unselected row, so clicking a selected
                    // row's first cell skips the grid's default mouse-down handling.
                    base.OnMouseDown(e);
                }

                ((ScanGrid)GridControl).OnCheckedChanged();
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        #endregion Methods
    }
}
