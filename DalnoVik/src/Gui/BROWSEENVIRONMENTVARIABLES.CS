using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	public class BrowseEnvironmentVariables : DalnoVik.Gui.DialogBase
	{
		private System.Windows.Forms.ListView lsvValues;
		private System.Windows.Forms.ColumnHeader colValue;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ColumnHeader colName;
    public override DialogResult ShowDialog(IWin32Window owner)
    {
      OkEnabled = false;

      LoadEnvironmentVariables();

      return base.ShowDialog (owner);
    }


		public BrowseEnvironmentVariables()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
      this.lsvValues = new System.Windows.Forms.ListView();
      this.colName = new System.Windows.Forms.ColumnHeader();
      this.colValue = new System.Windows.Forms.ColumnHeader();
      this.pnlMiddle.SuspendLayout();
      this.pnlTopOuter.SuspendLayout();
      this.pnlMiddleOuter.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnlMiddle
      // 
      this.pnlMiddle.Controls.Add(this.lsvValues);
      this.pnlMiddle.Name = "pnlMiddle";
      this.pnlMiddle.Size = new System.Drawing.Size(471, 447);
      // 
      // btnOk
      // 
      this.btnOk.Location = new System.Drawing.Point(305, 8);
      this.btnOk.Name = "btnOk";
      // 
      // pnlTopOuter
      // 
      this.pnlTopOuter.DockPadding.Bottom = 1;
      this.pnlTopOuter.Name = "pnlTopOuter";
      this.pnlTopOuter.Size = new System.Drawing.Size(600, 55);
      // 
      // pnlTop
      // 
      this.pnlTop.DockPadding.All = 8;
      this.pnlTop.Name = "pnlTop";
      this.pnlTop.Size = new System.Drawing.Size(600, 54);
      // 
      // pnlMiddleOuter
      // 
      this.pnlMiddleOuter.Name = "pnlMiddleOuter";
      this.pnlMiddleOuter.Size = new System.Drawing.Size(471, 487);
      // 
      // helpButton
      // 
      this.helpButton.Location = new System.Drawing.Point(-79, 4);
      this.helpButton.Name = "helpButton";
      // 
      // lsvValues
      // 
      this.lsvValues.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lsvValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                this.colName,
                                                                                this.colValue});
      this.lsvValues.Location = new System.Drawing.Point(16, 16);
      this.lsvValues.Name = "lsvValues";
      this.lsvValues.Size = new System.Drawing.Size(440, 408);
      this.lsvValues.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.lsvValues.TabIndex = 2;
      this.lsvValues.View = System.Windows.Forms.View.Details;
      this.lsvValues.SizeChanged += new System.EventHandler(this.lsvValues_SizeChanged);
      this.lsvValues.DoubleClick += new System.EventHandler(this.lsvValues_DoubleClick);
      this.lsvValues.SelectedIndexChanged += new System.EventHandler(this.lsvValues_SelectedIndexChanged);
      // 
      // colName
      // 
      this.colName.Text = "Name";
      this.colName.Width = 153;
      // 
      // colValue
      // 
      this.colValue.Text = "Value";
      this.colValue.Width = 149;
      // 
      // BrowseEnvironmentVariables
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelVisible = true;
      this.ClientSize = new System.Drawing.Size(600, 542);
      this.Header = "Please enter the name of the computer to lookup the value on. Leave the Computer n" +
        "ame field blank to use the local computer.";
      this.HeaderVisible = true;
      this.Name = "BrowseEnvironmentVariables";
      this.Text = "Lookup sample value";
      this.pnlMiddle.ResumeLayout(false);
      this.pnlTopOuter.ResumeLayout(false);
      this.pnlMiddleOuter.ResumeLayout(false);
      this.ResumeLayout(false);

    }
		#endregion

    private void LoadEnvironmentVariables()
    {
      lsvValues.Items.Clear();

      this.Cursor = Cursors.WaitCursor;
      try 
      {
        ListViewItem item;
        foreach( DictionaryEntry entry in System.Environment.GetEnvironmentVariables() ) 
        {
          item = lsvValues.Items.Add( entry.Key.ToString() );
          item.SubItems.Add( entry.Value.ToString() );
        }
      } 
      catch( Exception ex )
      {
        DalnoVik.Diagnostics.ErrorDialog.DisplayError( this, ex, "Could not connect load the environment variables." );
      }
      finally 
      {
        this.Cursor = Cursors.Default;
      }
    }

    private void lsvValues_DoubleClick(object sender, System.EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
    }

    private void lsvValues_SelectedIndexChanged(object sender, System.EventArgs e)
    {
      this.OkEnabled = lsvValues.SelectedItems.Count > 0;
    }

    private void lsvValues_SizeChanged(object sender, System.EventArgs e)
    {
      this.colName.Width = (int)(this.lsvValues.ClientRectangle.Width / 3.0) - 1;
      this.colValue.Width = this.lsvValues.ClientRectangle.Width - this.colName.Width;
    }


    public string VariableName 
    {
      get 
      {
        if( lsvValues.SelectedItems.Count > 0 ) 
        {
          return lsvValues.SelectedItems[0].Text.Trim();
        }
        return "";
      }
    }
    public string VariableValue 
    {
      get 
      {
        if( lsvValues.SelectedItems.Count > 0 ) 
        {
          return lsvValues.SelectedItems[0].SubItems[1].Text.Trim();
        }
        return "";
      }
    }
	}
}
