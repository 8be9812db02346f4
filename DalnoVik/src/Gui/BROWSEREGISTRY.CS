using System;
using Microsoft.Win32;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	public class BrowseRegistry : DalnoVik.Gui.DialogBase
	{
		private System.Windows.Forms.TextBox txtComputerName;
		private System.Windows.Forms.Button btnLoad;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView lsvValues;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView treRegistry;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private ImageList imageList2;

		private ArrayList hives;

		/// <summary>
		/// Asks for a registry value.
		/// </summary>
		/// <param name="allowAllHives">Adds all root hives of the local registry to the list of allowed hives</param>
		public DialogResult ShowDialog( IWin32Window owner, bool allowAllHives ) 
		{
			if( allowAllHives ) 
			{
				this.hives.Add( Registry.ClassesRoot.Name );
				this.hives.Add( Registry.CurrentUser.Name );
				this.hives.Add( Registry.LocalMachine.Name );
				this.hives.Add( Registry.Users.Name);
				this.hives.Add( Registry.CurrentConfig.Name);
			}
      txtComputerName.Text = "";
			this.OkEnabled = false;
			return base.ShowDialog( owner );
		}

    /// <summary>
		/// Names of the hives that may be browsed.
		/// </summary>
		public ArrayList Hives 
    {
      get 
      {
        return this.hives;
      }
      set 
      {
        this.hives = value;
      }
    }
    

		public BrowseRegistry()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.hives = new ArrayList();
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
      this.components = new System.ComponentModel.Container();
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowseRegistry));
      this.txtComputerName = new System.Windows.Forms.TextBox();
      this.btnLoad = new System.Windows.Forms.Button();
      this.label1 = new System.Windows.Forms.Label();
      this.lsvValues = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
      this.imageList2 = new System.Windows.Forms.ImageList(this.components);
      this.treRegistry = new System.Windows.Forms.TreeView();
      this.pnlMiddle.SuspendLayout();
      this.pnlTopOuter.SuspendLayout();
      this.pnlMiddleOuter.SuspendLayout();
      this.SuspendLayout();
      // 
      // pnlMiddle
      // 
      this.pnlMiddle.Controls.Add(this.treRegistry);
      this.pnlMiddle.Controls.Add(this.lsvValues);
      this.pnlMiddle.Controls.Add(this.btnLoad);
      this.pnlMiddle.Controls.Add(this.txtComputerName);
      this.pnlMiddle.Controls.Add(this.label1);
      this.pnlMiddle.Name = "pnlMiddle";
      this.pnlMiddle.Size = new System.Drawing.Size(791, 471);
      // 
      // btnOk
      // 
      this.btnOk.Location = new System.Drawing.Point(625, 8);
      this.btnOk.Name = "btnOk";
      // 
      // pnlTopOuter
      // 
      this.pnlTopOuter.DockPadding.Bottom = 1;
      this.pnlTopOuter.Name = "pnlTopOuter";
      this.pnlTopOuter.Size = new System.Drawing.Size(920, 55);
      // 
      // pnlTop
      // 
      this.pnlTop.DockPadding.All = 8;
      this.pnlTop.Name = "pnlTop";
      this.pnlTop.Size = new System.Drawing.Size(920, 54);
      // 
      // pnlMiddleOuter
      // 
      this.pnlMiddleOuter.Name = "pnlMiddleOuter";
      this.pnlMiddleOuter.Size = new System.Drawing.Size(791, 511);
      // 
      // helpButton
      // 
      this.helpButton.Location = new System.Drawing.Point(241, 4);
      this.helpButton.Name = "helpButton";
      // 
      // txtComputerName
      // 
      this.txtComputerName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.txtComputerName.Location = new System.Drawing.Point(16, 40);
      this.txtComputerName.Name = "txtComputerName";
      this.txtComputerName.Size = new System.Drawing.Size(672, 20);
      this.txtComputerName.TabIndex = 0;
      this.txtComputerName.Text = "";
      this.txtComputerName.Leave += new System.EventHandler(this.txtComputerName_Leave);
      this.txtComputerName.Enter += new System.EventHandler(this.txtComputerName_Enter);
      // 
      // btnLoad
      // 
      this.btnLoad.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.btnLoad.FlatStyle = System.Windows.Forms.FlatStyle.System;
      this.btnLoad.Location = new System.Drawing.Point(696, 39);
      this.btnLoad.Name = "btnLoad";
      this.btnLoad.TabIndex = 1;
      this.btnLoad.Text = "Load";
      this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
      // 
      // label1
      // 
      this.label1.Location = new System.Drawing.Point(16, 24);
      this.label1.Name = "label1";
      this.label1.TabIndex = 2;
      this.label1.Text = "Computer name:";
      // 
      // lsvValues
      // 
      this.lsvValues.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.lsvValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                                                                                this.columnHeader1,
                                                                                this.columnHeader3});
      this.lsvValues.ForeColor = System.Drawing.SystemColors.WindowText;
      this.lsvValues.Location = new System.Drawing.Point(376, 72);
      this.lsvValues.Name = "lsvValues";
      this.lsvValues.Size = new System.Drawing.Size(400, 387);
      this.lsvValues.SmallImageList = this.imageList2;
      this.lsvValues.Sorting = System.Windows.Forms.SortOrder.Ascending;
      this.lsvValues.TabIndex = 2;
      this.lsvValues.View = System.Windows.Forms.View.Details;
      this.lsvValues.DoubleClick += new System.EventHandler(this.lsvValues_DoubleClick);
      this.lsvValues.SelectedIndexChanged += new System.EventHandler(this.lsvValues_SelectedIndexChanged);
      // 
      // columnHeader1
      // 
      this.columnHeader1.Text = "Name";
      this.columnHeader1.Width = 145;
      // 
      // columnHeader3
      // 
      this.columnHeader3.Text = "Data";
      this.columnHeader3.Width = 191;
      // 
      // imageList2
      // 
      this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
      this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
      this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
      // 
      // treRegistry
      // 
      this.treRegistry.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right)));
      this.treRegistry.ImageList = this.imageList2;
      this.treRegistry.Location = new System.Drawing.Point(16, 72);
      this.treRegistry.Name = "treRegistry";
      this.treRegistry.Size = new System.Drawing.Size(336, 387);
      this.treRegistry.TabIndex = 3;
      this.treRegistry.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treRegistry_BeforeExpand);
      this.treRegistry.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treRegistry_AfterSelect);
      // 
      // BrowseRegistry
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelVisible = true;
      this.ClientSize = new System.Drawing.Size(920, 566);
      this.Header = "Please enter the name of the computer to lookup the value on. Leave the Computer n" +
        "ame field blank to use the local computer.";
      this.HeaderVisible = true;
      this.Name = "BrowseRegistry";
      this.Text = "Lookup sample value";
      this.Load += new System.EventHandler(this.BrowseRegistry_Load);
      this.pnlMiddle.ResumeLayout(false);
      this.pnlTopOuter.ResumeLayout(false);
      this.pnlMiddleOuter.ResumeLayout(false);
      this.ResumeLayout(false);

    }

		#endregion

		private void btnLoad_Click(object sender, System.EventArgs e)
		{
			LoadRegistry();
		}

    private void LoadRegistry()
    {
      treRegistry.Nodes.Clear();
      lsvValues.Items.Clear();

      this.Cursor = Cursors.WaitCursor;
      try 
      {
        string computerName = this.txtComputerName.Text.Trim();

        TreeNode rootNode = treRegistry.Nodes.Add( computerName==""?"(Local)":computerName );
        rootNode.ImageIndex = 1;
        rootNode.SelectedImageIndex = 1;
        if( computerName == "" ) 
        {
          if( HiveAllowed( Registry.ClassesRoot.Name ) )
            AddKeyNode( rootNode, Registry.ClassesRoot );
          if( HiveAllowed( Registry.CurrentUser.Name ) )
            AddKeyNode( rootNode, Registry.CurrentUser );
          if( HiveAllowed( Registry.LocalMachine.Name ) )
            AddKeyNode( rootNode, Registry.LocalMachine );
          if( HiveAllowed( Registry.Users.Name ) )
            AddKeyNode( rootNode, Registry.Users);
          if( HiveAllowed( Registry.CurrentConfig.Name ) )
            AddKeyNode( rootNode, Registry.CurrentConfig);
        } 
        else 
        {
          if( HiveAllowed( Registry.LocalMachine.Name ) )
            this.AddKeyNode( rootNode, RegistryKey.OpenRemoteBaseKey( RegistryHive.LocalMachine, computerName ) );
          if( HiveAllowed( Registry.Users.Name) )
            this.AddKeyNode( rootNode, RegistryKey.OpenRemoteBaseKey( RegistryHive.Users, computerName ) );
        }
        rootNode.Expand();
      } 
      catch( Exception ex )
      {
        DalnoVik.Diagnostics.ErrorDialog.DisplayError( this, ex, "Could not connect to the requested computer." );
      }
      finally 
      {
        this.Cursor = Cursors.Default;
      }
    }

    private bool HiveAllowed( string hiveName ) 
    {
      foreach( string allowedHive in this.hives ) 
      {
        if( allowedHive == hiveName ) 
        {
          return true;
        }
      }
      return false;
    }
    

		private void AddKeyNode( TreeNode rootNode, RegistryKey key, string name )
		{
			TreeNode node = new TreeNode( name, 0, 0 );
			node.Tag = key;
			rootNode.Nodes.Add( node );
			if( key.SubKeyCount > 0 ) 
			{
				TreeNode subNode = node.Nodes.Add("");
				subNode.Tag = null;
			}
		}

		private void AddKeyNode( TreeNode rootNode, RegistryKey key )
		{
			AddKeyNode( rootNode, key, key.Name );
		}

		private void AddSubKeys( TreeNode node )
		{
			if( node.Tag is RegistryKey && node.Nodes.Count == 1 && node.Nodes[0].Tag == null ) 
			{
				node.Nodes.Clear();
				treRegistry.Cursor = Cursors.WaitCursor;

				try 
				{
					RegistryKey key = (RegistryKey)node.Tag;
					string[] subKeyNames = key.GetSubKeyNames();
					foreach( string subKeyName in subKeyNames ) 
					{
						try 
						{
							AddKeyNode( node, key.OpenSubKey( subKeyName, false ), subKeyName );
						} 
						catch 
						{
						}
					}
				}
				finally 
				{
					treRegistry.Cursor = Cursors.Default;
				}
			}
		}

    private void lsvValues_DoubleClick(object sender, System.EventArgs e)
    {
			this.DialogResult = DialogResult.OK;
    }

		private void BrowseRegistry_Load(object sender, System.EventArgs e)
		{
			LoadRegistry();
		}

		private void txtComputerName_Enter(object sender, System.EventArgs e)
		{
			this.AcceptButton = this.btnLoad;
		}

		private void txtComputerName_Leave(object sender, System.EventArgs e)
		{
			this.AcceptButton = this.btnOk;
		}

    private void lsvValues_SelectedIndexChanged(object sender, System.EventArgs e)
    {
			this.OkEnabled = lsvValues.SelectedItems.Count > 0;
    }

		private void treRegistry_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			AddSubKeys( e.Node );
		}

		private void treRegistry_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			AddKeyValues( (RegistryKey)e.Node.Tag );
			this.OkEnabled = lsvValues.SelectedItems.Count > 0;
		}

		private void AddKeyValues( RegistryKey key ) 
		{
			if( key != null )	
			{
				lsvValues.Items.Clear();
				ListViewItem item;
				string label = "";
				if( key.ValueCount > 0 ) 
				{
					string[] valueNames = key.GetValueNames();
					foreach( string valueName in valueNames ) 
					{
						label = valueName;
						if( label==null || label == "" ) 
						{
							label = "(Default)";
						}
						item = lsvValues.Items.Add( label, 2 );
						item.SubItems.Add( KeyValueToString(key.GetValue( valueName )) );
					}
				}
			}
		}

		private string KeyValueToString( Object value ) 
		{
			if( value is string[] ) 
			{
				return "(String array)";
			} 
			else if( value is Byte[] ) 
			{
				return "(Byte array)";
			} 
			else 
			{
				return value.ToString();
			}
		}

		public string RegistryHiveName 
		{
			get 
			{
				string hive = "";
				if( treRegistry.SelectedNode != null ) 
				{
					RegistryKey key = (RegistryKey)treRegistry.SelectedNode.Tag;
					if( key != null ) 
					{
						int ndx = key.Name.IndexOf("\\");
						if( ndx != -1 ) 
						{
							hive = key.Name.Substring(0,ndx);
						}
					}
				}
				return hive;
			}
		}

		public string RegistryKeyPath 
		{
			get 
			{
				string path = "";
				if( treRegistry.SelectedNode != null ) 
				{
					RegistryKey key = (RegistryKey)treRegistry.SelectedNode.Tag;
					if( key != null ) 
					{
						string fullName = key.Name;
						int ndx = fullName.IndexOf("\\");
						if( ndx != -1 ) 
						{
							path = fullName.Substring( ndx+1 );
						}
					}
				}
				return path;
			}
		}

		public string RegistryKeyName 
		{
			get 
			{
				if( lsvValues.SelectedItems.Count > 0 ) 
				{
					return lsvValues.SelectedItems[0].Text;
				}
				return "";
			}
		}

		public string RegistryKeyValue 
		{
			get 
			{
				if( lsvValues.SelectedItems.Count > 0 ) 
				{
					return lsvValues.SelectedItems[0].SubItems[1].Text;
				}
				return "";
			}
		}
	}
}
