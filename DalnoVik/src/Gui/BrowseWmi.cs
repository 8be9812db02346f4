/*
 * Queries a caller-chosen WMI class on a named computer (or the local one when the name is left
 * blank), lists one row per returned instance, and returns the cells of the selected row. Callers
 * use the ShowDialog overload here, which stores the class, property names and column headers that
 * the query reads. The Load event runs the query at once, and the Load button runs it again for
 * another computer. OK is enabled only while a row is selected, and PropertyValues reads that row
 * once the dialog has closed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Management;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
    /// <summary>
    /// Dialog for looking up WMI property values on a computer.
    /// </summary>
    public class BrowseWmi : DialogBase
    {

        private System.Windows.Forms.TextBox txtComputerName;
        private System.Windows.Forms.Button btnLoad;
        private System.Windows.Forms.Label label1;
        private SortListView lsvValues;
        private System.Windows.Forms.ColumnHeader colValue;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;


        private string wmiClass;
        private System.Windows.Forms.ImageList imageList1;

        private string[] propertyNames;
        private string[] propertyDisplayNames;
        

        /// <summary>
        /// Replaces the designer's single Value column with one 135-pixel column per display name.
        /// Cells are filled in propertyNames order, so the two arrays must line up index by index.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.IWin32Window owner, string wmiClass, string[] propertyNames, string[] propertyDisplayNames)
        {
            this.wmiClass = wmiClass;
            this.propertyNames = propertyNames;
            this.propertyDisplayNames = propertyDisplayNames;
            txtComputerName.Text = "";
            OkEnabled = false;

            lsvValues.Columns.Clear();

            foreach (string displayName in propertyDisplayNames)
            {
                lsvValues.Columns.Add(displayName, 135);
            }

            UpdateOkButtonState();

            return base.ShowDialog(owner);
        }

        public BrowseWmi()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if (disposing)
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }


        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowseWmi));
			this.txtComputerName = new System.Windows.Forms.TextBox();
			this.btnLoad = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.lsvValues = new DalnoVik.Gui.SortListView();
			this.colValue = new System.Windows.Forms.ColumnHeader();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.pnlMiddle.SuspendLayout();
			this.pnlTopOuter.SuspendLayout();
			this.pnlMiddleOuter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.helpButton)).BeginInit();
			this.SuspendLayout();
			// 
			// pnlMiddle
			// 
			this.pnlMiddle.Controls.Add(this.lsvValues);
			this.pnlMiddle.Controls.Add(this.btnLoad);
			this.pnlMiddle.Controls.Add(this.txtComputerName);
			this.pnlMiddle.Controls.Add(this.label1);
			this.pnlMiddle.Size = new System.Drawing.Size(420, 449);
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(254, 8);
			// 
			// pnlTopOuter
			// 
			this.pnlTopOuter.Size = new System.Drawing.Size(549, 59);
			// 
			// pnlTop
			// 
			this.pnlTop.Size = new System.Drawing.Size(549, 73);
			// 
			// pnlMiddleOuter
			// 
			this.pnlMiddleOuter.Size = new System.Drawing.Size(420, 489);
			// 
			// helpButton
			// 
			this.helpButton.Location = new System.Drawing.Point(-666, 4);
			// 
			// txtComputerName
			// 
			this.txtComputerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.txtComputerName.Location = new System.Drawing.Point(16, 40);
			this.txtComputerName.Name = "txtComputerName";
			this.txtComputerName.Size = new System.Drawing.Size(301, 20);
			this.txtComputerName.TabIndex = 0;
			this.txtComputerName.Enter += new System.EventHandler(this.txtComputerName_Enter);
			this.txtComputerName.Leave += new System.EventHandler(this.txtComputerName_Leave);
			// 
			// btnLoad
			// 
			this.btnLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnLoad.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnLoad.Location = new System.Drawing.Point(325, 39);
			this.btnLoad.Name = "btnLoad";
			this.btnLoad.Size = new System.Drawing.Size(75, 23);
			this.btnLoad.TabIndex = 1;
			this.btnLoad.Text = "Load";
			this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 23);
			this.label1.TabIndex = 2;
			this.label1.Text = "Computer name:";
			// 
			// lsvValues
			// 
			this.lsvValues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.lsvValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																								this.colValue});
			this.lsvValues.FullRowSelect = true;
			this.lsvValues.Location = new System.Drawing.Point(16, 80);
			this.lsvValues.Name = "lsvValues";
			this.lsvValues.Size = new System.Drawing.Size(389, 349);
			this.lsvValues.SmallImageList = this.imageList1;
			this.lsvValues.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lsvValues.TabIndex = 2;
			this.lsvValues.UseCompatibleStateImageBehavior = false;
			this.lsvValues.View = System.Windows.Forms.View.Details;
			this.lsvValues.DoubleClick += new System.EventHandler(this.lsvValues_DoubleClick);
			this.lsvValues.SelectedIndexChanged += new System.EventHandler(this.lsvValues_SelectedIndexChanged);
			// 
			// colValue
			// 
			this.colValue.Text = "Value";
			this.colValue.Width = 268;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "");
			// 
			// BrowseWmi
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelVisible = true;
			this.ClientSize = new System.Drawing.Size(549, 548);
			this.Header = "Please enter the name of the computer to lookup the value on. Leave the Computer nam" +
				"e field blank to use the local computer.";
			this.HeaderVisible = true;
			this.Name = "BrowseWmi";
			this.Text = "Lookup sample value";
			this.Load += new System.EventHandler(this.BrowseWmi_Load);
			this.pnlMiddle.ResumeLayout(false);
			this.pnlMiddle.PerformLayout();
			this.pnlTopOuter.ResumeLayout(false);
			this.pnlMiddleOuter.ResumeLayout(false);
			this.pnlMiddleOuter.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.helpButton)).EndInit();
			this.ResumeLayout(false);

		}
        #endregion

        #region EventHandlers

        private void btnLoad_Click(object sender, System.EventArgs e)
        {
            LoadWmiValues();
        }

        private void LoadWmiValues()
        {
            lsvValues.Items.Clear();
            this.Cursor = Cursors.WaitCursor;
            try
            {
                try
                {
                    string computer = txtComputerName.Text.Trim();
                    if(computer == "")
                        computer = ".";

                    // A blank name becomes ".", giving the scope \\.\root\cimv2 on the local
                    // machine.
                    string scope = string.Format(@"\\{0}\root\cimv2", computer);
                    StringBuilder sb = new StringBuilder(0);
                    
                    // With propertyNames {"Name", "Version"} and wmiClass "Win32_Product", this
                    // builds "SELECT Name, Version FROM Win32_Product".
                    foreach(string propertyName in propertyNames)
                    {                        
                        if (sb.Length == 0)
                        {
                            sb.AppendFormat("SELECT {0}", propertyName);
                        }
                        else
                        {
                            sb.AppendFormat(", {0}", propertyName);
                        }
                    }
                    sb.AppendFormat(" FROM {0}", wmiClass);

                    // The searcher, the result collection and each returned object are disposed
                    // once their rows have been built.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, sb.ToString()))
                    using (ManagementObjectCollection results = searcher.Get())
                    foreach(ManagementObject mo in results)
                    using (mo)
                    {
                        // The first property becomes the item text, shown with image 0. Later
                        // properties become sub-items, so each row has one cell per property.
                        ListViewItem lvi = null;

                        foreach(string s in propertyNames)
                        {
                            string currentValue = "";
                            // A null value (ToString throws) or an unknown property leaves that
                            // cell empty instead of dropping the whole row.
                            try
                            {
                                currentValue = mo.Properties[s].Value.ToString();
                            }
                            catch
                            {}

                            if (lvi == null)
                            {
                                lvi = lsvValues.Items.Add(currentValue,0);
                            }
                            else
                            {
                                lvi.SubItems.Add(currentValue);
                            }
                        }
                    }
                }
                catch(ManagementException mex)
                {
                    // An invalid-class error on Win32_Product gets a warning that the installer
                    // provider is missing; other WMI errors go to the generic error dialog.
                    if (mex.ErrorCode == ManagementStatus.InvalidClass && 
                        String.Compare(wmiClass, "Win32_Product", true) == 0)
                    {
                        System.Windows.Forms.MessageBox.Show(this, "The WMI Windows Installer Provider is not available on the selected computer. If this is a Windows 2003 server the Windows Installer Provider can be installed from Add or Remove Programs -> Add/Remove WIndows Components -> Management and Monitoring Tools -> WMI Windows Installer Provider.", "Class missing", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        DalnoVik.Diagnostics.ErrorDialog.DisplayError(this, mex, "Could not retrieve the WMI data from the requested computer.");
                    }
                }

                catch(Exception ex)
                {
                    // Other failures, such as a computer that cannot be reached, are reported as
                    // connection errors.
                    DalnoVik.Diagnostics.ErrorDialog.DisplayError(this, ex, "Could not connect to the requested computer.");
                }
            }
            finally
            {
                // The list was cleared at the start, so the OK state is recomputed here. The
                // cursor is restored even when the query fails.
                UpdateOkButtonState();
                this.Cursor = Cursors.Default;
            }
        }

        private void lsvValues_DoubleClick(object sender, System.EventArgs e)
        {
            // Setting DialogResult on the modal dialog closes it with OK, the same as pressing the
            // button.
            this.DialogResult = DialogResult.OK;
        }

        private void BrowseWmi_Load(object sender, System.EventArgs e)
        {
            LoadWmiValues();
        }

        private void txtComputerName_Enter(object sender, System.EventArgs e)
        {
            // While the computer name box has focus, Enter runs Load; leaving the box makes Enter
            // mean OK again.
            this.AcceptButton = btnLoad;
        }

        private void txtComputerName_Leave(object sender, System.EventArgs e)
        {
            this.AcceptButton = btnOk;
        }

        private void lsvValues_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            UpdateOkButtonState();
        }
        
        #endregion

        #region Private methods
        private void UpdateOkButtonState()
        {
            this.OkEnabled = (lsvValues.SelectedItems.Count > 0);
        }
        #endregion

        #region Public properties

        public string[] PropertyValues
        {
            get
            {
                // The array is sized from propertyNames. With no row selected every entry stays
                // null. Otherwise SubItems[0] (the item text) maps to propertyNames[0], and so on.
                string[] result = new string[propertyNames.Length];
                if (lsvValues.SelectedItems.Count > 0)
                {
                    ListViewItem lvi = lsvValues.SelectedItems[0];
                    for(int i = 0; i < lvi.SubItems.Count; i++)
                    {
                        result[i] = lvi.SubItems[i].Text;
                    }
                }
                return result;
            }
        }

        #endregion

    }
}
