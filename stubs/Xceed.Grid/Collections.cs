// Stand-in (not the real library) for the third-party grid's collections; enumerators work on snapshots.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Grid
{
	public class GridElementList<T> : IEnumerable where T : class
	{
		internal readonly List<T> items = new List<T>();
		internal GridControl grid;

		public int Count
		{
			get { lock (items) return items.Count; }
		}

		public T this[int index]
		{
			get { lock (items) return items[index]; }
		}

		public IEnumerator GetEnumerator()
		{
			return Snapshot().GetEnumerator();
		}

		internal T[] Snapshot()
		{
			lock (items) return items.ToArray();
		}

		internal void Put(T item)
		{
			lock (items) items.Add(item);
		}

		internal void Drop(T item)
		{
			lock (items) items.Remove(item);
		}
	}

	public class GridCellList : GridElementList<Cell>
	{
		public Cell this[string fieldName]
		{
			get
			{
				foreach (Cell cell in this)
				{
					if (cell.ParentColumn.FieldName == fieldName)
					{
						return cell;
					}
				}
				throw new ArgumentException("No column " + fieldName);
			}
		}
	}

	// Index is the position in the collection; VisibleIndex the position in the display order.
	public class GridColumnList : GridElementList<Column>
	{
		private readonly List<Column> order = new List<Column>();

		public void Add(Column column)
		{
			column.grid = grid;
			foreach (CellRow row in grid.CellRows())
			{
				row.AddCell(column);
			}
			lock (items)
			{
				items.Add(column);
				order.Add(column);
				Renumber();
			}
			grid.Changed();
		}

		public void Remove(Column column)
		{
			foreach (CellRow row in grid.CellRows())
			{
				row.Cells.Drop(row.Cells[column.Index]);
			}
			lock (items)
			{
				items.Remove(column);
				order.Remove(column);
				Renumber();
			}
			grid.Changed();
		}

		public Column GetColumnAtVisibleIndex(int visibleIndex)
		{
			lock (items) return visibleIndex >= 0 && visibleIndex < order.Count ? order[visibleIndex] : null;
		}

		internal void Move(Column column, int visibleIndex)
		{
			lock (items)
			{
				order.Remove(column);
				order.Insert(Math.Max(0, Math.Min(visibleIndex, order.Count)), column);
				Renumber();
			}
			grid.Changed();
		}

		internal Column[] Ordered()
		{
			lock (items) return order.ToArray();
		}

		private void Renumber()
		{
			for (int i = 0; i < items.Count; i++)
			{
				items[i].index = i;
				order[i].visibleIndex = i;
			}
		}
	}

	public class GridDataRowList : GridElementList<DataRow>
	{
		// The new row is appended at once, so DataRows[row.Index] == row always holds.
		public DataRow AddNew()
		{
			DataRow row = (DataRow)grid.DataRowTemplate.Clone();
			row.Attach(grid);
			lock (items)
			{
				row.index = items.Count;
				items.Add(row);
			}
			grid.Changed();
			return row;
		}

		public void Clear()
		{
			lock (items)
			{
				foreach (DataRow row in items)
				{
					row.index = -1;
				}
				items.Clear();
			}
			grid.Reset();
		}
	}

	public class GridHeaderRowList : GridElementList<Row>
	{
		public void Add(Row row)
		{
			CellRow cellRow = (CellRow)row;
			cellRow.Attach(grid);
			foreach (Column column in grid.Columns)
			{
				cellRow.AddCell(column);
			}
			Put(row);
			grid.Changed();
		}
	}

	public class RowSelectorPane
	{
		public bool Visible { get; set; }
	}
}
