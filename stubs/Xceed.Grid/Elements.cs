// Stand-in (not the real library) for the third-party grid's element model: cells, rows, columns and viewers.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.Grid
{
	public static class Licenser
	{
		public static string LicenseKey { get; set; }
	}

	public enum AutoHeightMode
	{
		AllContent
	}

	public interface ICellViewer
	{
		int GetFittedHeight(Cell cell, AutoHeightMode mode);
		int GetFittedWidth(Cell cell);
		bool PaintCellValue(GridPaintEventArgs e, Cell cell);
	}

	// Graphics is translated and clipped to the element, so ClientRectangle starts at (0, 0).
	public class GridPaintEventArgs : EventArgs
	{
		internal GridPaintEventArgs(Graphics graphics, Rectangle clientRectangle)
		{
			Graphics = graphics;
			ClientRectangle = clientRectangle;
		}

		public Graphics Graphics { get; }

		public Rectangle ClientRectangle { get; }
	}

	public abstract class GridElement
	{
		internal GridControl grid;

		public GridControl GridControl
		{
			get { return grid; }
		}
	}

	public abstract class VisualGridElement : GridElement
	{
		private Image image;

		public Image BackgroundImage
		{
			get { return image; }
			set
			{
				image = value;
				grid?.Changed();
			}
		}

		public Font Font
		{
			get { return grid != null ? grid.Font : Control.DefaultFont; }
		}

		protected virtual void PaintBackground(GridPaintEventArgs e)
		{
			if (image != null)
			{
				e.Graphics.DrawImageUnscaled(image, (e.ClientRectangle.Width - image.Width) / 2, (e.ClientRectangle.Height - image.Height) / 2);
			}
		}

		internal void InvokePaintBackground(GridPaintEventArgs e)
		{
			PaintBackground(e);
		}
	}

	public abstract class Cell : VisualGridElement
	{
		private object val;
		private readonly Column column;
		internal CellRow row;

		protected Cell(Column parentColumn)
		{
			column = parentColumn;
		}

		// A clone keeps the template's column, image and event handlers.
		protected Cell(Cell template)
		{
			column = template.column;
			BackgroundImage = template.BackgroundImage;
			MouseUp = template.MouseUp;
			MouseEnter = template.MouseEnter;
			MouseLeave = template.MouseLeave;
		}

		public event MouseEventHandler MouseUp;

		public event EventHandler MouseEnter;

		public event EventHandler MouseLeave;

		public object Value
		{
			get { return val; }
			set
			{
				val = value;
				grid?.Changed();
			}
		}

		public CellRow ParentRow
		{
			get { return row; }
		}

		public Column ParentColumn
		{
			get { return column; }
		}

		protected abstract Cell CreateInstance();

		// The default mouse-down behaviour is the row selection.
		protected virtual void OnMouseDown(MouseEventArgs e)
		{
			if (row is DataRow && grid != null)
			{
				grid.ClickSelect(row, e);
			}
		}

		internal Cell Clone()
		{
			return CreateInstance();
		}

		internal void InvokeMouseDown(MouseEventArgs e)
		{
			OnMouseDown(e);
		}

		internal void RaiseMouseUp(MouseEventArgs e)
		{
			MouseUp?.Invoke(this, e);
		}

		internal void RaiseHover(bool enter)
		{
			(enter ? MouseEnter : MouseLeave)?.Invoke(this, EventArgs.Empty);
		}
	}

	public class DataCell : Cell
	{
		public DataCell(Column parentColumn) : base(parentColumn)
		{
		}

		protected DataCell(DataCell template) : base(template)
		{
		}

		protected override Cell CreateInstance()
		{
			return new DataCell(this);
		}
	}

	public class ColumnManagerCell : Cell
	{
		internal ColumnManagerCell(Column parentColumn) : base(parentColumn)
		{
		}

		protected override Cell CreateInstance()
		{
			return new ColumnManagerCell(ParentColumn);
		}
	}

	public abstract class Row : VisualGridElement
	{
		internal int index = -1;
		internal bool selected;

		public bool IsSelected
		{
			get { return selected; }
			set { grid?.Select(this, value); }
		}

		public int Height
		{
			get { return HeightFor(Font); }
		}

		public int Index
		{
			get { return index; }
		}

		protected abstract Row CreateInstance();

		internal Row Clone()
		{
			return CreateInstance();
		}

		internal static int HeightFor(Font font)
		{
			return Math.Max(font.Height + 4, 18);
		}
	}

	// Holds one cell per column, in Columns order.
	public abstract class CellRow : Row
	{
		public GridCellList Cells { get; } = new GridCellList();

		protected CellRow()
		{
		}

		protected CellRow(CellRow template)
		{
			foreach (Cell cell in template.Cells)
			{
				Cell clone = cell.Clone();
				clone.row = this;
				Cells.Put(clone);
			}
		}

		protected abstract Cell CreateCell(Column parentColumn);

		internal void AddCell(Column column)
		{
			Cell cell = CreateCell(column);
			cell.row = this;
			cell.grid = grid;
			Cells.Put(cell);
		}

		internal void Attach(GridControl g)
		{
			grid = g;
			foreach (Cell cell in Cells)
			{
				cell.grid = g;
			}
		}
	}

	public class DataRow : CellRow
	{
		public DataRow()
		{
		}

		protected DataRow(DataRow template) : base(template)
		{
		}

		protected override Row CreateInstance()
		{
			return new DataRow(this);
		}

		protected override Cell CreateCell(Column parentColumn)
		{
			return new DataCell(parentColumn);
		}

		// DataRows.AddNew already appends the row.
		public void EndEdit()
		{
		}
	}

	public class ColumnManagerRow : CellRow
	{
		protected override Row CreateInstance()
		{
			return new ColumnManagerRow();
		}

		protected override Cell CreateCell(Column parentColumn)
		{
			return new ColumnManagerCell(parentColumn);
		}
	}

	public class Column
	{
		internal GridControl grid;
		internal int index = -1;
		internal int visibleIndex = -1;
		private int min;
		private int max = int.MaxValue;

		public Column(string fieldName, Type dataType)
		{
			FieldName = fieldName;
		}

		public string FieldName { get; }

		public string Title { get; set; }

		public ICellViewer CellViewer { internal get; set; }

		public bool ReadOnly { get; set; }

		public bool CanBeSorted { get; set; } = true;

		public int MinWidth
		{
			set { min = value; }
		}

		public int MaxWidth
		{
			set { max = value; }
		}

		public int Width
		{
			get { return Math.Max(Math.Min(90, max), min); }
		}

		public bool Visible
		{
			get { return true; }
		}

		public int Index
		{
			get { return index; }
		}

		// Setting it moves the column in the display order.
		public int VisibleIndex
		{
			get { return visibleIndex; }
			set { grid?.Columns.Move(this, value); }
		}
	}
}

namespace Xceed.Grid.DataServices
{
	internal static class GridDataServicesAnchor
	{
	}
}

namespace Xceed.Grid.Hierarchical
{
	internal static class GridHierarchicalAnchor
	{
	}
}

namespace Xceed.Utils.Serializers
{
	internal static class UtilsSerializersAnchor
	{
	}
}

namespace Xceed.Utils.Collections
{
	internal static class UtilsCollectionsAnchor
	{
	}
}

namespace Xceed.Utils.Data
{
	internal static class UtilsDataAnchor
	{
	}
}
