/*
 * Dialog for picking an Active Directory domain or organizational unit from a tree. The combo box
 * is filled from the trusted domains, or locked to one given domain, and each selection change
 * rebuilds the tree with the chosen domain as its root. Child OUs load lazily: every node gets an
 * empty placeholder child so it shows an expander, and the first expansion replaces the
 * placeholder with real OU nodes. SelectedOu returns the ADContainer stored in the selected node's
 * Tag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.DirectoryServices;

using DalnoVik.Net.ActiveDirectory;
using DalnoVik.Diagnostics;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Summary description for BrowseAd.
	/// </summary>
	public class BrowseAd : DialogBase
	{
		private System.Windows.Forms.TreeView treOus;
		private System.Windows.Forms.ComboBox cboDomains;
		private System.Windows.Forms.Label lblDomain;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;

		public BrowseAd()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		public override DialogResult ShowDialog(IWin32Window owner)
		{
			// The domains are filled in before showing, so the selection-change handler builds the
			// tree before the dialog appears.
			LoadFromAd();
			return base.ShowDialog (owner);
		}

		public DialogResult ShowDialog (IWin32Window owner, string domainName)
		{
			LoadFromAd(domainName);
			return base.ShowDialog (owner);
		}

		public DialogResult ShowDialog (IWin32Window owner, Domain domain)
		{
			// Selecting index 0 fires SelectedIndexChanged, which loads this domain's tree.
			// Disabling the combo then stops the user from switching domains.
			this.cboDomains.Items.Clear();
			this.cboDomains.Items.Add(domain);

			this.cboDomains.SelectedIndex = 0;
			this.cboDomains.Enabled = false;
			return base.ShowDialog (owner);
		}


		public ADContainer SelectedOu
		{
			get 
			{
				TreeNode selectedNode = this.treOus.SelectedNode;
				// The Tag holds the ADContainer set by AddContainer; the property returns null
				// when no node is selected.
				if (selectedNode!=null)
					return (ADContainer)selectedNode.Tag;
				return null;
			}
		}
		/// <summary>
		/// Loads the trusted domains from AD.
		/// </summary>
		public void LoadFromAd()
		{
			LoadFromAd("");
		}

		/// <summary>
		/// Loads the trusted domains from AD.
		/// </summary>
		public void LoadFromAd(string domainName)
		{
			Cursor = Cursors.WaitCursor;
			try
			{
				// An empty name means preselect the current user's domain.
				if (domainName=="")
				{
					int DomainIndex = 0;

					// Domains are fetched only while the list is empty; later calls reuse the
					// filled list, and DomainIndex stays 0, so the first item is selected.
					if (cboDomains.Items.Count==0)
					{
						int trustedDomainIndex = 0;

						Domain currentDomain = Domain.GetCurrentUsersDomain();

						foreach (Domain trustedDomain in Domain.GetAllTrustedDomains())
						{
							trustedDomainIndex = cboDomains.Items.Add(new Domain(trustedDomain.LDAPPath, trustedDomain.Name));
							// A case-insensitive name match picks the current domain; if nothing
							// matches, index 0 is selected.
							if (trustedDomain.Name.ToLower()==currentDomain.Name.ToLower())
								DomainIndex = trustedDomainIndex;
						}
					}
					if (cboDomains.Items.Count>0)
					{
						if (DomainIndex != -1)
							cboDomains.SelectedIndex = DomainIndex;
						else
							cboDomains.SelectedIndex = 0;
					}
				}
				else
				{
					if (cboDomains.Items.Count==0)
					{
						foreach (Domain trustedDomain in Domain.GetAllTrustedDomains())
							cboDomains.Items.Add(new Domain(trustedDomain.LDAPPath, trustedDomain.Name));
					}
					// Selects the first case-insensitive match; if no name matches, the selection
					// is left unchanged.
					foreach (Domain listedDomain in cboDomains.Items)
					{
						if (listedDomain.Name.ToLower()==domainName.ToLower())
						{
							cboDomains.SelectedItem = listedDomain;
							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Errors are shown to the user and not rethrown, so ShowDialog still opens the
				// dialog.
				ErrorDialog.DisplayError(this, ex);
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(BrowseAd));
			this.treOus = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.cboDomains = new System.Windows.Forms.ComboBox();
			this.lblDomain = new System.Windows.Forms.Label();
			this.pnlMiddle.SuspendLayout();
			this.pnlTopOuter.SuspendLayout();
			this.pnlMiddleOuter.SuspendLayout();
			this.SuspendLayout();
			//
			// pnlMiddle
			//
			this.pnlMiddle.Controls.Add(this.treOus);
			this.pnlMiddle.Controls.Add(this.cboDomains);
			this.pnlMiddle.Controls.Add(this.lblDomain);
			this.pnlMiddle.Name = "pnlMiddle";
			this.pnlMiddle.Size = new System.Drawing.Size(391, 368);
			//
			// btnOk
			//
			this.btnOk.Location = new System.Drawing.Point(225, 8);
			this.btnOk.Name = "btnOk";
			//
			// pnlTopOuter
			//
			this.pnlTopOuter.DockPadding.Bottom = 1;
			this.pnlTopOuter.Name = "pnlTopOuter";
			this.pnlTopOuter.Size = new System.Drawing.Size(520, 50);
			//
			// pnlTop
			//
			this.pnlTop.DockPadding.All = 8;
			this.pnlTop.Name = "pnlTop";
			this.pnlTop.Size = new System.Drawing.Size(520, 49);
			//
			// pnlMiddleOuter
			//
			this.pnlMiddleOuter.Name = "pnlMiddleOuter";
			this.pnlMiddleOuter.Size = new System.Drawing.Size(391, 408);
			//
			// helpButton
			//
			this.helpButton.Location = new System.Drawing.Point(-159, 4);
			this.helpButton.Name = "helpButton";
			//
			// treOus
			//
			this.treOus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.treOus.HideSelection = false;
			this.treOus.ImageList = this.imageList1;
			this.treOus.Location = new System.Drawing.Point(24, 72);
			this.treOus.Name = "treOus";
			this.treOus.Size = new System.Drawing.Size(344, 268);
			this.treOus.TabIndex = 76;
			this.treOus.BeforeExpand+=new System.Windows.Forms.TreeViewCancelEventHandler(this.treOus_BeforeExpand);
			//
			// imageList1
			//
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			//
			// cboDomains
			//
			this.cboDomains.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.cboDomains.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDomains.Location = new System.Drawing.Point(24, 40);
			this.cboDomains.Name = "cboDomains";
			this.cboDomains.Size = new System.Drawing.Size(344, 21);
			this.cboDomains.TabIndex = 77;
			this.cboDomains.SelectedIndexChanged+=new System.EventHandler(this.cboDomains_SelectedIndexChanged);
			//
			// lblDomain
			//
			this.lblDomain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.lblDomain.Location = new System.Drawing.Point(24, 24);
			this.lblDomain.Name = "lblDomain";
			this.lblDomain.Size = new System.Drawing.Size(356, 16);
			this.lblDomain.TabIndex = 75;
			this.lblDomain.Text = "Domain:";
			//
			// BrowseAd
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelVisible = true;
			this.ClientSize = new System.Drawing.Size(520, 458);
			this.Header = "Please select an Organizational Unit or the domain.";
			this.HeaderVisible = true;
			this.Name = "BrowseAd";
			this.Text = "Browse Active Directory";
			this.pnlMiddle.ResumeLayout(false);
			this.pnlTopOuter.ResumeLayout(false);
			this.pnlMiddleOuter.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void cboDomains_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			LoadDomain((Domain)cboDomains.SelectedItem);
		}

		private void LoadDomain(Domain domain)
		{
			if (domain!=null)
			{
				treOus.Nodes.Clear();
				try
				{
					TreeNode newNode = AddContainer(domain, treOus.Nodes);
					// Expanding the root raises BeforeExpand, which replaces its placeholder with
					// the first level of OUs.
					newNode.Expand();
				}
				catch (Exception ex)
				{
					ErrorDialog.DisplayError(this, ex, "An error occured when loading the OUs of domain " + domain.Name);
				}
			}
		}

		private void treOus_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
		{
			AddSubContainers(e.Node);
		}

		private void AddSubContainers(TreeNode node)
		{
			// Exactly one child with a null Tag marks a node whose children are not loaded yet.
			// After the first load, later expansions skip this block, and a container without OUs
			// is left with no children.
			if (node.Tag is ADContainer && node.Nodes.Count==1 && node.Nodes[0].Tag==null)
			{
				node.Nodes.Clear();

				treOus.Cursor = Cursors.WaitCursor;
				try
				{
					ADContainer container = (ADContainer)node.Tag;
					foreach (OU innerOu in container.GetOUs())
					{
						AddContainer(innerOu, node.Nodes);
					}
				}
				finally
				{
					treOus.Cursor = Cursors.Default;
				}
			}
		}

		private TreeNode AddContainer(ADContainer container, TreeNodeCollection nodes)
		{
			// Objects of class "container" are not added, and the method returns null for them.
			if (container.ClassName.ToLower()=="container")
				return null;

			TreeNode node = nodes.Add(container.Name);

			// Image 1 marks a domain; every other class uses image 0.
			if (container.ClassName.ToLower()=="domain")
			{
				node.ImageIndex=1;
				node.SelectedImageIndex=1;
			}
			else if (container.ClassName.ToLower()=="container")
			{
				node.ImageIndex=0;
				node.SelectedImageIndex=0;
			}
			else
			{
				node.ImageIndex=0;
				node.SelectedImageIndex=0;
			}

			node.Tag=container;
			// The empty placeholder child gives the node an expand button; AddSubContainers
			// recognises it by its null Tag.
			TreeNode dummyNode = node.Nodes.Add("");
			dummyNode.Tag=null;
			return node;
		}
	}
}
