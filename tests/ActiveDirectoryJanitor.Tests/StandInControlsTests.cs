// Drives the program's grid code through the stand-in controls in stubs/ (needs an X display: run under xvfb-run).
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using EvleTra.ActiveDirectoryJanitor;
using Xunit;

namespace ActiveDirectoryJanitor.Tests
{
	public class StandInControlsTests
	{
		[Fact]
		public void ClickOnCheckCellChecksTheRow()
		{
			ScanGrid grid = new ScanGrid();
			grid.InitializePropertyColumns(new ArrayList { new ScanProperty("logons", "Logons", 60, "", typeof(int)) });
			for (int i = 0; i < 3; i++)
			{
				ScanObjectRow row = (ScanObjectRow)grid.DataRows.AddNew();
				row.Cells["Check"].Value = false;
				row.Cells["Name"].Value = "PC" + i;
				row.Cells["logons"].Value = i;
				row.EndEdit();
			}
			bool changed = false;
			grid.CheckedChanged += delegate { changed = true; };

			// The header row comes first; the check box column is the first 20 px.
			int height = grid.DataRows[0].Height;
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 2 * height + height / 2, 0) });

			ScanObjectRow second = (ScanObjectRow)grid.DataRows[1];
			Assert.Equal(new object[] { second }, grid.CheckedRows.ToArray());
			Assert.True(second.IsSelected);
			Assert.True(changed);
		}
	}
}
