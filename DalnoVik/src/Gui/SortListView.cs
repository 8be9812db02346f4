/*
 * Shows a list whose rows sort by the text of a clicked column, ignoring case; clicking the same
 * column again reverses the order. The constructor installs a private comparer as the item sorter
 * and hooks column clicks. Each click sets the comparer's column, which flips or resets its
 * direction, and then re-sorts.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace DalnoVik.Gui
{

    public class SortListView : ListView
    {
        private ListViewStringComparer comparer;

        public SortListView()
        {
          // Headers must be clickable, or ColumnClick is not raised.
          this.HeaderStyle = ColumnHeaderStyle.Clickable;
          comparer = new ListViewStringComparer();
          this.ListViewItemSorter = comparer;
          this.ColumnClick += new ColumnClickEventHandler(this.columnClickedHandler);
        }

        private void columnClickedHandler(object sender, ColumnClickEventArgs e)
        {
            comparer.ColumnIndex = e.Column;
            this.Sort();
        }

        private class ListViewStringComparer : IComparer
        {
            private int columnIndex;
            private int ascending = 1;

            public int ColumnIndex
            {
                get { 
                    return columnIndex; 
                }
                set {
                    // A repeat click on the same column flips the sign: 1 becomes -1, then back to
                    // 1.
                    if (columnIndex == value) { 
                        ascending *=-1;
                    }
                    else {
                        ascending = 1;
                        columnIndex = value; 
                    }
                }
            }

            public int Compare(object x, object y)
            {
                if(x is ListViewItem && y is ListViewItem)
                {
                    ListViewItem itemX = (ListViewItem) x;
                    ListViewItem itemY = (ListViewItem) y;
                    // If either row has no subitem at this index, the rows compare as equal.
                    if(columnIndex < itemX.SubItems.Count && columnIndex < itemY.SubItems.Count)
                    {
                        // With case ignored, "b" against "A" gives 1, or -1 when descending.
                        return string.Compare(
							itemX.SubItems[columnIndex].Text, 
							itemY.SubItems[columnIndex].Text,
							true)*ascending;
                    }
                }
                return 0;
            }
        }
    }
}
