/*
 * Grid that lists scanned objects, one ScanObjectRow per data row. It has four base columns (check
 * box, state icon, name, state), followed by one column per enabled ScanProperty that
 * InitializePropertyColumns adds. The check, icon and name columns stay pinned at the left edge of
 * the visible area during horizontal scrolling. Rows are checked with the mouse or the space bar,
 * and CheckedRows collects the checked ones. Header cells show their property tip as a tooltip,
 * and right-clicking a data cell opens the grid's context menu.
 */
namespace EvleTra.ActiveDirectoryJanitor
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
    using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	using Xceed.Grid;
    using Xceed.Grid.Editors;
    using Xceed.Grid.DataServices;
    using Xceed.Grid.Hierarchical;
    using Xceed.Utils.Serializers;
	using DalnoVik.Gui;
	
	class ScanGrid : GridControl
	{
		private System.Windows.Forms.ToolTip tip;

		public SetCellValueDelegate SetCellValueDelegate;
		public SetCellBackgroundImageDelegate SetCellBackgroundImageDelegate;

		ArrayList fixedColumns = new ArrayList();
		private static readonly Brush SelectedBrush;
		private static readonly Brush DefaultBrush;

        /// <summary>
        /// Selected-row text is white when the system highlight colour is dark (brightness under
        /// 0.7). Otherwise it shares the black default brush, which keeps the text readable on a
        /// light highlight.
        /// </summary>
        static ScanGrid()
        {
            DefaultBrush = new SolidBrush(Color.Black);
            float brightness = SystemColors.Highlight.GetBrightness();
            
            if (brightness < 0.7)
            {
                SelectedBrush = new SolidBrush(Color.White);
            }
            else
            {
                SelectedBrush = DefaultBrush;
            }
        }

        public static Brush GetCellBrush(bool isSelected)
        {
            if (isSelected)
            {
                return SelectedBrush;
            }
            else
            {
                return DefaultBrush;
            }
            
        }
        /// <summary>
        /// Compares by reference, so only the exact Column instances stored in fixedColumns count
        /// as fixed.
        /// </summary>
        private bool ColumnIsFixed(Column col) {
			foreach (Column column in fixedColumns) {
				if (col == column) {
					return true;
				}
			}
			return false;
		}

		public ScanGrid()
		{
			base.BackColor = System.Drawing.Color.White;

			base.GridLineColor = System.Drawing.Color.LightGray;

			base.RowSelectorPane.Visible = false;

			base.ReadOnly = true;

			base.BorderStyle = System.Windows.Forms.BorderStyle.None;

			base.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;

			this.KeyDown += new KeyEventHandler(ScanGrid_KeyDown);
	
			// Data rows are built from this template, and the casts to ScanObjectRow in the key
			// handler and CheckedRows depend on it.
			DataRowTemplate = new ScanObjectRow();

			tip = new ToolTip();
			tip.AutoPopDelay = 20000;

			Column column;

			//Check
			Xceed.Grid.Editors.GridCheckBox cb = new Xceed.Grid.Editors.GridCheckBox();
			cb.FlatStyle = FlatStyle.System;
			cb.AutoCheck = true;
			cb.FitToCell = true;

			column = new ScanPropertyColumn(new ScanProperty("Check", "Check", 20, "", typeof(bool)));
			column.Title = "";
			column.MaxWidth = 20;
			column.MinWidth = 20;
			column.CellViewer = cb;
			// Only the check column is editable; the grid itself is read-only.
			column.ReadOnly = false;
			Columns.Add(column);
			fixedColumns.Add(column);

			//State icon
			column = new ScanPropertyColumn(new ScanProperty("Icon", "Icon", 20, "", typeof(string)));
			column.Title = "";
			column.MaxWidth = 20;
			column.MinWidth = 20;
			Columns.Add(column);
			fixedColumns.Add(column);

			//Name
			column = new ScanPropertyColumn(new ScanProperty("Name", "Name", 100, "", typeof(string)));
			Columns.Add(column);
			// The first three columns are fixed; State is not, so it scrolls normally.
			fixedColumns.Add(column);

			//State
			column = new ScanPropertyColumn(new ScanProperty("State", "State", 100, "", typeof(string)));
			Columns.Add(column);

			//Now add the ColumnManagerRow
			ColumnManagerRow columnManagerRow = new ColumnManagerRow();
			FixedHeaderRows.Add(columnManagerRow);

			FirstVisibleColumnChanged += new System.EventHandler(this.gridFirstVisibleChanged);

			// Both methods address a cell by data row index and column field name.
			this.SetCellValueDelegate = new SetCellValueDelegate(this.SetCellValue);
			this.SetCellBackgroundImageDelegate = new SetCellBackgroundImageDelegate(this.SetCellBackgroundImage);
		}

        public void SetCellValue(string colName, int row, object value)
        {
            ((CellRow)this.DataRows[row]).Cells[colName].Value = value;
        }

        public void SetCellBackgroundImage(string colName, int row, Bitmap image)
        {
            ((VisualGridElement)((CellRow)this.DataRows[row]).Cells[colName]).BackgroundImage = image;
        }

        /// <summary>
        /// Applies only to columns that exist at the time of the call, so columns added later by
        /// InitializePropertyColumns keep their own sort setting.
        /// </summary>
        public bool Sortable
        {
            set
            {
                foreach (Column col in this.Columns)
                {
                    col.CanBeSorted = value;
                }
            }
        }


		/// <summary>
		/// Runs when horizontal scrolling changes the first visible column and walks the indices to
		/// its left. A fixed column found there takes the position of the first visible non-fixed
		/// column at or after firstVisible. i is not advanced in that case, because another column
		/// now sits at index i. The loop stops when no such column exists.
		/// </summary>
		private void gridFirstVisibleChanged(object sender, System.EventArgs e)
		{
			if(FirstVisibleColumn != null) {
				int firstVisible = FirstVisibleColumn.VisibleIndex;

				//Flytta fixedkolumnerna
				int i = 0;
				while(i < firstVisible) {
					Column column = Columns.GetColumnAtVisibleIndex(i);
					if(ColumnIsFixed(column)) {
						bool moved = false;
						for(int j = firstVisible; j < Columns.Count; j++) {
							Column current = Columns.GetColumnAtVisibleIndex(j);
							if(current.Visible && !ColumnIsFixed(current)) {
								column.VisibleIndex = current.VisibleIndex;
								moved = true;
								break;
							}
						}
						if(!moved) {
							break;
						}
					}
					else {
						i++;
					}
				}

				// The fixed columns are then laid out in fixedColumns order starting at
				// firstVisible: with firstVisible 5, Check goes to 5, Icon to 6 and Name to 7.
				int increment = 0;
				foreach(Column fixedColumn in fixedColumns) {
					fixedColumn.VisibleIndex = firstVisible + increment;
					increment++;
				}
			}
		}

        public event DalnoVik.Gui.Notification CheckedChanged; 
        public void OnCheckedChanged()
        {
            if (this.CheckedChanged != null)
            {
                this.CheckedChanged.Invoke();
            }
        }

        public ArrayList CheckedRows 
        {
            get
            {
                ArrayList rows = new ArrayList();

                foreach (ScanObjectRow row in this.DataRows)
                {
                    if (row.Checked)
                    {
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

		public void InitializePropertyColumns(ArrayList properties) {
			
			// Indices 0 to 3 hold the base columns from the constructor; everything after them is
			// rebuilt from the property list on each call.
			if(Columns.Count > 4) {
				while(Columns.Count > 4) {
					Columns.Remove(Columns[4]);
				}
			}
			
			foreach(ScanProperty prop in properties) {
				if(prop.Enabled) {
					Columns.Add(new ScanPropertyColumn(prop));
				}
			}

			foreach (DataCell cell in ((CellRow)DataRowTemplate).Cells)
			{
				// Removing before adding keeps a single handler per cell when this method runs
				// more than once.
				cell.MouseUp -= new System.Windows.Forms.MouseEventHandler(DataRowTemplate_MouseUp);
				cell.MouseUp += new System.Windows.Forms.MouseEventHandler(DataRowTemplate_MouseUp);
			}
			// The column manager row added in the constructor is the first fixed header row. Its
			// cells get the tooltip handlers, which are also removed first to avoid duplicates.
			if (this.FixedHeaderRows.Count > 0)
			{
				EventHandler handlerEnter = new System.EventHandler(cell_MouseEnter);
				EventHandler handlerLeave = new System.EventHandler(cell_MouseLeave);

				ColumnManagerRow managerRow = (ColumnManagerRow)this.FixedHeaderRows[0];
				foreach (ColumnManagerCell cell in managerRow.Cells)
				{
					cell.MouseEnter -= handlerEnter;
					cell.MouseLeave -= handlerLeave;
					cell.MouseEnter += handlerEnter;
					cell.MouseLeave += handlerLeave;
				}
			}

		}


		public Theme SpecopsTheme
		{
			set {
				this.GridLineColor = value.HeaderLight;
			}
		}

		private void ScanGrid_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == System.Windows.Forms.Keys.Space) {
				// All selected rows take the opposite of the first selected row's state, so a
				// mixed selection becomes uniform. With no selection nothing changes, but
				// CheckedChanged still fires.
				bool onOffBool = true;
				if(SelectedRows.Count > 0) {
					onOffBool = !((ScanObjectRow)SelectedRows[0]).Checked;
				}
				foreach(ScanObjectRow row in SelectedRows) {
					row.Checked = onOffBool;
				}
				OnCheckedChanged();
			}
			else if(e.Control && e.KeyCode == System.Windows.Forms.Keys.A) {
				foreach(ScanObjectRow row in this.DataRows) {
					row.IsSelected = true;
				}
			}
		}

		private void DataRowTemplate_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == System.Windows.Forms.MouseButtons.Right) {
				ContextMenu.Show(this, new Point(e.X, e.Y));
			}
		}

		private void cell_MouseEnter(object sender, System.EventArgs e) {
			if (sender is ColumnManagerCell) {
				ColumnManagerCell cell = (ColumnManagerCell)sender;
				// The cast assumes a ScanPropertyColumn, which holds for every column this class
				// adds.
				tip.SetToolTip(this, ((ScanPropertyColumn)cell.ParentColumn).Property.Tip);
			}
		}

		private void cell_MouseLeave(object sender, System.EventArgs e) {
			tip.SetToolTip(this, "");
		}
	}
	
}
