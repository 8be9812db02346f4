/*
 * A grid row for one AdObjectName, holding its worker thread and its scanning state. Setting State
 * writes a status text into the "State" cell and an icon into the "Icon" cell's background. Both
 * writes go through GridControl.Invoke with delegates exposed by ScanGrid, so they run on the
 * grid's UI thread and can come from worker threads. Its cells are ScanObjectCell instances, and
 * the "Check" cell backs the Checked flag.
 */
using System.Threading;
using System.Windows.Forms;
using DalnoVik.Net.ActiveDirectory;
using Xceed.Grid;
using System.Drawing;

namespace EvleTra.ActiveDirectoryJanitor
{
    /// <summary>
    /// A class that represents a row containing an <see cref="AdObjectName"/>.
    /// </summary>
    class ScanObjectRow : DataRow
    {
        #region Member Variables

        /// <summary>
        /// Static, so all rows share one brush. It is created once with the highlight colour
        /// current when the class loads.
        /// </summary>
        private static SolidBrush brush = new SolidBrush(SystemColors.Highlight);

        private AdObjectName scanObject;
        private Thread workerThread;
        private ScanningState state;

        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="ScanObjectRow"/>.
        /// </summary>
        public ScanObjectRow()
        {
        }

        /// <summary>
        /// Constructs a new <see cref="ScanObjectRow"/> from a template.
        /// </summary>
        /// <param name="template">The template being a <see cref="ScanObjectRow"/>.</param>
        protected ScanObjectRow(ScanObjectRow template) : base(template)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Unselected rows get no fill from this override.
        /// </summary>
        protected override void PaintBackground(GridPaintEventArgs e)
        {
            if (this.IsSelected)
            {
                e.Graphics.FillRectangle(brush, e.ClientRectangle);
            }
        }

        protected override Cell CreateCell(Column parentColumn)
        {
            return new ScanObjectCell(parentColumn);
        }

        /// <summary>
        /// The grid clones rows through this call. The template constructor copies none of this
        /// class's fields, so a clone starts without ScanObject, WorkerThread or State.
        /// </summary>
        protected override Row CreateInstance()
        {
            return new ScanObjectRow(this);
        }

        /// <summary>
        /// The argument order (column name, row index, value) must match
        /// ScanGrid.SetCellValueDelegate. Invoke blocks the calling thread until the UI thread has
        /// run the delegate.
        /// </summary>
        public void SetCellValue(string columnName, object value)
        {
            object[] args = { columnName, Index, value };
            GridControl.Invoke(((ScanGrid)GridControl).SetCellValueDelegate, args);
        }

        #endregion Methods

        #region Properties

        public AdObjectName ScanObject
        {
            get { return scanObject; }
            set { scanObject = value; }
        }

        public Thread WorkerThread
        {
            get { return workerThread; }
            set { workerThread = value; }
        }

        /// <summary>
        /// A never-set cell reads as false. A non-bool value would throw InvalidCastException at
        /// the cast.
        /// </summary>
        public bool Checked
        {
            get
            {
                if (Cells["Check"].Value == null)
                {
                    return false;
                }

                return (bool)Cells["Check"].Value;
            }
            set
            {
                Cells["Check"].Value = value;
            }
        }

        public ScanningState State
        {
            get { return state; }
            set
            {
                // Index is captured here once and reused for the icon call below.
                object[] args = { "Icon", Index, null };

                state = value;
                string text = "";
                Bitmap icon = null;

                // Any state not listed leaves text empty and icon null, so both cells are cleared.
                switch (state)
                {
                    case ScanningState.Scanning:
                        text = "Scanning...";
                        // Program.CurrentScanOperation must be set before any state is assigned,
                        // or these lines throw.
                        icon = Program.CurrentScanOperation.SearchImage;
                        break;

                    case ScanningState.Aborted:
                        text = "Aborted";
                        icon = Program.CurrentScanOperation.ObjectImageAborted;
                        break;

                    // Error shows the aborted icon but leaves the State text empty.
                    case ScanningState.Error:
                        icon = Program.CurrentScanOperation.ObjectImageAborted;
                        break;

                    case ScanningState.Done:
                        text = "Done";
                        icon = Program.CurrentScanOperation.ObjectImage;
                        break;

                    case ScanningState.DoneOffline:
                        text = "Done";
                        icon = Program.CurrentScanOperation.ObjectImageDisabled;
                        break;
                }

                // Text and icon are two separate UI-thread calls, text first.
                SetCellValue("State", text);

                args[0] = "Icon";
                args[2] = icon;
                GridControl.Invoke(((ScanGrid)GridControl).SetCellBackgroundImageDelegate, args);
            }
        }

        #endregion Properties
    }
}
