/*
 * Builds a grid column from a ScanProperty, taking its name and data type for the column and its
 * display name for the title. It then picks the cell viewer that paints each value. Types matched
 * by none of the branches keep the grid's default viewer.
 */
using System;
using Xceed.Grid;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// A class that represents a column containing a <see cref="ScanProperty"/>.
	/// </summary>
	class ScanPropertyColumn : Column
	{
		#region Member Variables

		private ScanProperty property;

		#endregion Member Variables

		#region Constructors

		/// <summary>
		/// Constructs a new <see cref="ScanPropertyColumn"/>.
		/// </summary>
		public ScanPropertyColumn(ScanProperty property) : base(property.Name, property.DataType)
		{
			this.property = property;
			Title = property.DisplayName;

			// Order matters: a string property gets the text viewer even when UseWeightGraph is
			// set. An int with UseWeightGraph gets the risk bars instead of plain numbers.
			if (property.DataType == typeof(string))
			{
				CellViewer = new ScanPropertyStringViewer();
			}
			else if (property.UseWeightGraph)
			{
				CellViewer = new ScanPropertyRiskViewer();
			}
			else if (property.DataType == typeof(int))
			{
				CellViewer = new ScanPropertyIntViewer();
			}
			else if (property.DataType == typeof(bool))
			{
				CellViewer = new ScanPropertyBoolViewer();
			}
			else if (property.DataType == typeof(DateTime))
			{
				CellViewer = new ScanPropertyDateTimeViewer();
			}
		}

		#endregion Constructors

		#region Properties

		public ScanProperty Property
		{
			get { return property; }
		}

		#endregion Properties
	}
}
