using System;
using System.ComponentModel;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

using DalnoVik;
using DalnoVik.Diagnostics;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Dialog box for browsing WMI values. The user enters a computer name (blank for the
	/// local computer), loads its WMI classes, expands a class to list its instances and
	/// selects an instance to list its properties. The selected class, property and value
	/// can then be read from the dialog.
	/// </summary>
	public class BrowseWmiFull : DialogBase
	{
		private System.Windows.Forms.TextBox txtComputerName;
		private System.Windows.Forms.Button btnLoad;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListView lsvValues;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView treWmiClasses;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.ListBox listBox3;
		private System.Windows.Forms.ImageList imageList2;

		#region DialogBase overrides
		/// <summary>
		/// Show Wmi query box
		/// </summary>
		public override DialogResult ShowDialog(IWin32Window owner)
		{
			txtComputerName.Text = "";
			OkEnabled = false;

			return base.ShowDialog(owner);
		}
		#endregion

		#region Constructor
		public BrowseWmiFull()
		{
			// UI init
			InitializeComponent();
		}
		#endregion

		/// <summary>
		/// Dispose BrowseWmiFull form
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowseWmiFull));
			this.txtComputerName = new System.Windows.Forms.TextBox();
			this.btnLoad = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.lsvValues = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.treWmiClasses = new System.Windows.Forms.TreeView();
			this.listBox3 = new System.Windows.Forms.ListBox();
			this.pnlMiddle.SuspendLayout();
			this.pnlTopOuter.SuspendLayout();
			this.pnlMiddleOuter.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlMiddle
			// 
			this.pnlMiddle.Controls.Add(this.listBox3);
			this.pnlMiddle.Controls.Add(this.treWmiClasses);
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
			this.txtComputerName.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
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
			this.btnLoad.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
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
			this.lsvValues.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.lsvValues.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader3});
			this.lsvValues.ForeColor = System.Drawing.SystemColors.WindowText;
			this.lsvValues.FullRowSelect = true;
			this.lsvValues.HideSelection = false;
			this.lsvValues.Location = new System.Drawing.Point(400, 72);
			this.lsvValues.Name = "lsvValues";
			this.lsvValues.Size = new System.Drawing.Size(376, 384);
			this.lsvValues.SmallImageList = this.imageList2;
			this.lsvValues.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.lsvValues.TabIndex = 2;
			this.lsvValues.View = System.Windows.Forms.View.Details;
			this.lsvValues.DoubleClick += new System.EventHandler(this.lsvValues_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Property";
			this.columnHeader1.Width = 165;
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "Value";
			this.columnHeader3.Width = 191;
			// 
			// imageList2
			// 
			this.imageList2.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// treWmiClasses
			// 
			this.treWmiClasses.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.treWmiClasses.ImageList = this.imageList2;
			this.treWmiClasses.Location = new System.Drawing.Point(16, 72);
			this.treWmiClasses.Name = "treWmiClasses";
			this.treWmiClasses.Size = new System.Drawing.Size(368, 384);
			this.treWmiClasses.TabIndex = 3;
			this.treWmiClasses.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treWmiClasses_AfterSelect);
			this.treWmiClasses.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treWmiClasses_BeforeExpand);
			// 
			// listBox3
			// 
			this.listBox3.Anchor = (System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.listBox3.Location = new System.Drawing.Point(16, 344);
			this.listBox3.Name = "listBox3";
			this.listBox3.Size = new System.Drawing.Size(768, 108);
			this.listBox3.TabIndex = 8;
			this.listBox3.Visible = false;
			// 
			// BrowseWmiFull
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelVisible = true;
			this.ClientSize = new System.Drawing.Size(920, 566);
			this.Header = "Please enter the name of the computer to lookup the value on. Leave the Computer" +
				" name field blank to use the local computer.";
			this.HeaderVisible = true;
			this.Name = "BrowseWmiFull";
			this.Text = "Lookup sample value";
			this.Load += new System.EventHandler(this.BrowseWmiFull_Load);
			this.pnlMiddle.ResumeLayout(false);
			this.pnlTopOuter.ResumeLayout(false);
			this.pnlMiddleOuter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region WMI Tree
		/// <summary>
		/// populates the list with system root classes
		/// </summary>
		private void AddWmiClasses()
		{
			// Reset state
			treWmiClasses.Nodes.Clear();
			lsvValues.Items.Clear();

			// Sort tree view
			treWmiClasses.Sorted = true;

			// CPU action
			this.Cursor = Cursors.WaitCursor;
			try
			{
				string computerName = txtComputerName.Text.Trim();
				TreeNode rootNode = treWmiClasses.Nodes.Add(computerName == "" ? "(Local)" : computerName);
				rootNode.ImageIndex = 1;
				rootNode.SelectedImageIndex = 1;

				// Add root for the local computer
				string path = "root\\cimv2";
			
				if (computerName != "")
					path = "\\\\" + computerName + "\\" + path;

				// Build wmi namespace
				ManagementClass wmiRootObject = new ManagementClass(path, "", new ObjectGetOptions());

				// Build wmi classes
				foreach (ManagementClass wmiClass in wmiRootObject.GetSubclasses())
				AddWmiSubclasses(rootNode, wmiClass);
			
				rootNode.Expand();
			}
 				
			catch (Exception ex)
			{
				ErrorDialog.DisplayError(this, ex, "Could not connect to the requested computer.");
			}

			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// Add wmi classes recursively. The instances of the classes are added "on-demand"
		/// in the AddWmiInstances function.
		/// </summary>
		private void AddWmiSubclasses(TreeNode rootNode, ManagementClass cls)
		{
			if (IncludeClass(cls))
			{
				TreeNode clsNode = new TreeNode(cls.Path.RelativePath, 0, 0);
				clsNode.Tag = cls;
				rootNode.Nodes.Add(clsNode);

				TreeNode dummyNode = clsNode.Nodes.Add("");
				dummyNode.Tag = null;
			}

			foreach (ManagementClass childClass in cls.GetSubclasses())
				AddWmiSubclasses(rootNode, childClass);
		}

		/// <summary>
		/// Only some classes are of interest. Get rid of the others.
		/// </summary>
		private bool IncludeClass(ManagementClass cls)
		{
			bool include = true;

			foreach (QualifierData qualifier in cls.Qualifiers)
			{
				if ((string.Compare(qualifier.Name, "Provider", true) == 0) && (string.Compare(qualifier.Value.ToString(), "HiPerfCooker_v1", true) == 0))
					return false;
				if ((string.Compare(qualifier.Name, "Provider", true) == 0) && (string.Compare(qualifier.Value.ToString(), "Nt5_GenericPerfProvider_V1", true) == 0))
					return false;
				if ((string.Compare(qualifier.Name, "Association", true) == 0) && ((bool) qualifier.Value == true))
					return false;
				if ((string.Compare(qualifier.Name, "Abstract", true) == 0) && ((bool) qualifier.Value == true))
					return false;
			}

			return include;
		}

		/// <summary>
		/// If the properties should contain arrays or which cannot be read these should not go into the list
		/// </summary>
		private bool IncludeProperty(PropertyData property)
		{
			foreach (QualifierData qualifier in property.Qualifiers)
			{
				if ((string.Compare(qualifier.Name, "Read", true) == 0) && !((bool) qualifier.Value))
				{
					return false;
				}
			}

			return !property.IsArray;
		}

		/// <summary>
		/// Class nodes have a empty child node added. This way the the +-sign
		/// will appear in the treeview. In this method the node is expanded and
		/// the empty node will be replaced by real childnodes
		/// </summary>
		private void AddWmiInstances(TreeNode classNode)
		{
			if ((classNode.Tag is ManagementClass) && (classNode.Nodes.Count == 1) && (classNode.Nodes[0].Tag == null))
			{
				classNode.Nodes.Clear();

				treWmiClasses.Cursor = Cursors.WaitCursor;
				try
				{
					ManagementClass cls = (ManagementClass) classNode.Tag;

					foreach (ManagementObject instance in cls.GetInstances())
					{
						string instanceName = "";

						try
						{
							instanceName = instance.GetPropertyValue("Caption").ToString().Trim();
						}
							
						catch
						{}

						if (instanceName == "")
							instanceName = instance.Path.RelativePath;

						TreeNode instanceNode = classNode.Nodes.Add(instanceName);
						instanceNode.Tag = instance;
					}
				}
					
				catch (Exception ex)
				{
					ErrorDialog.DisplayError(this, ex, "Could not load the instances of the selected class.");
				}

				finally
				{
					treWmiClasses.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// Add WMI properties to the list view
		/// </summary>
		private void AddWmiProperties(TreeNode instanceNode)
		{
			this.Cursor = Cursors.WaitCursor;

			try
			{
				lsvValues.Items.Clear();
			
				// Tag is only set if the node is an instance (leaf node)
				if ((GetNodeLevel(instanceNode) == 2) && (instanceNode.Tag is ManagementObject))
				{
					ManagementObject instance = (ManagementObject) instanceNode.Tag;

					foreach (PropertyData property in instance.Properties)
					{
						if (IncludeProperty(property))
						{
							ListViewItem newItem = lsvValues.Items.Add(property.Name, 2);

							if (property.Value != null)
								newItem.SubItems.Add(property.Value.ToString());
						}
					}
				}
			}
			
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}
		#endregion
		#region Public Members
		/// <summary>
		/// getter to get the wmi classname of the property the user selected
		/// </summary> 
		public string WmiClassName
		{
			get
			{
				TreeNode node = treWmiClasses.SelectedNode;
				string className = "";

				if (node != null)
				{
					int level = GetNodeLevel(node);
			
					if (level == 1)
						className = node.Text;
					else if (level == 2)
						className = node.Parent.Text;
				}

				return className;
			}
		}

		/// <summary>
		/// getter to get the wmi propertyname of the property the user selected
		/// the className and propertyName together form a full wmi samplename
		/// </summary>
		public string WmiPropertyName
		{
			get
			{
				if (lsvValues.SelectedItems.Count > 0)
					return lsvValues.SelectedItems[0].Text;
				else
					return "";
			}
		}

		/// <summary>
		/// Getter for WmiPropertyValue property
		/// </summary> 
		public string WmiPropertyValue
		{
			get
			{
				if (lsvValues.SelectedItems.Count > 0 && lsvValues.SelectedItems[0].SubItems.Count > 1)
					return lsvValues.SelectedItems[0].SubItems[1].Text;
				else 
					return "";
			}
		}

		/// <summary>
		/// Getter for value of WmiProperties property
		/// </summary> 
		public string[][] WmiProperties
		{
			get
			{
				string[][] prop = new string[lsvValues.SelectedItems.Count][];
				int i = 0;
				foreach(ListViewItem item in lsvValues.SelectedItems)
				{
					string[] pr = new string[2] {item.Text, item.SubItems.Count > 1 ? item.SubItems[1].Text : ""};
					prop[i] = pr;
					i++;
				}
				return prop;
			}
		}
		#endregion
		#region Event delegates
		/// <summary>
		/// Accept the double-clicked property
		/// </summary>
		private void lsvValues_DoubleClick(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Dialog window loaded
		/// </summary>
		private void BrowseWmiFull_Load(object sender, System.EventArgs e)
		{
			AddWmiClasses();
		}

		/// <summary>
		/// Load button pressed
		/// </summary>
		private void btnLoad_Click(object sender, System.EventArgs e)
		{
			AddWmiClasses();
		}

		/// <summary>
		/// Gotcha Enter
		/// </summary>
		private void txtComputerName_Enter(object sender, System.EventArgs e)
		{
			AcceptButton = btnLoad;
		}

		/// <summary>
		/// Loose Enter
		/// </summary>
		private void txtComputerName_Leave(object sender, System.EventArgs e)
		{
			AcceptButton = btnOk;
		}

		/// <summary>
		/// TreeNode is about to expand; load its instances
		/// </summary>
		private void treWmiClasses_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			AddWmiInstances(e.Node);
		}

		/// <summary>
		/// Node selected; populate properties
		/// </summary>
		private void treWmiClasses_AfterSelect(object sender, TreeViewEventArgs e)
		{
			AddWmiProperties(e.Node);
			OkEnabled = (e.Node != null) && (GetNodeLevel(e.Node) > 0);
		}
		#endregion
		
		#region Helper methods
		/// <summary>
		/// Counts levels to root
		/// </summary>
		private int GetNodeLevel(TreeNode node)
		{
			int level = 0;

			while (node.Parent != null)
			{
				level++;
				node = node.Parent;
			}

			return level;
		}
		#endregion
	}
}
