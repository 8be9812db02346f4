/*
 * A user control that wraps a tree of directory containers and fills it lazily. LoadDomain puts
 * the domain in as the single root with an empty placeholder child, so the tree shows an expand
 * mark. Each BeforeExpand then calls LoadOu, which replaces the node's children with one node per
 * OU returned by its container's GetOUs, each again given a placeholder. AdContainerNode ties each
 * tree node to its container and picks its icon, while SelectedContainer and the AfterSelect event
 * expose the user's choice to the host.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Security;
using System.DirectoryServices;
using DalnoVik;
using DalnoVik.Diagnostics;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
    /// Lets the user browse the OUs of a domain in a tree and
    /// select a container.
	/// </summary>
	internal class OuBrowser : UserControl
	{
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TreeView treAd;
		private System.ComponentModel.IContainer components;

		public OuBrowser()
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
                if (this.components != null)
                {
                    this.components.Dispose();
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OuBrowser));
            this.treAd = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // treAd
            // 
            this.treAd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treAd.HideSelection = false;
            this.treAd.ImageList = this.imageList1;
            this.treAd.Location = new System.Drawing.Point(0, 0);
            this.treAd.Name = "treAd";
            this.treAd.Size = new System.Drawing.Size(216, 248);
            this.treAd.TabIndex = 1;
            this.treAd.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treAd_AfterSelect);
            this.treAd.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treAD_BeforeExpand);
            // 
            // imageList1
            // 
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // OuBrowser
            // 
            this.Controls.Add(this.treAd);
            this.Name = "OuBrowser";
            this.Size = new System.Drawing.Size(216, 248);
            this.ResumeLayout(false);

        }
		#endregion

        private void treAD_BeforeExpand(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            this.LoadOu(e.Node, this.treAd);
        }

        /// <summary>
        /// Enumerates the child nodes of the node that is passed in as
        /// a parameter.
        /// </summary>
        /// <param name="node"></param>
        public void LoadOu(TreeNode node, TreeView treAd)
        {
            // Clears the placeholder or earlier children, so every expansion enumerates the OUs
            // again from the directory.
            node.Nodes.Clear();

            try
            {
                this.treAd.Cursor = Cursors.WaitCursor;

                // Every node added to this tree is an AdContainerNode, so the cast holds. If
                // GetOUs fails, the error is shown and the node is left with no children.
                AdContainerNode parent = (AdContainerNode)node;                
                ADContainer c = parent.Container;

                foreach (OU child in c.GetOUs())
                {
                    AdContainerNode cNode = new AdContainerNode(child);
                    parent.Nodes.Add(cNode);
                    // A placeholder with no container gives the new node an expand mark before its
                    // children are known.
                    cNode.Nodes.Add(new AdContainerNode(null));
                }
            }
            catch (Exception ex)
            {
                ErrorDialog.DisplayError(this, ex, "An error occured when enumerating the OUs.");
            }
            finally
            {
                treAd.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Displays and populates the treeview with the topmost node of
        /// passed domain.
        /// </summary>
        /// <param name="domain"></param>
        public void LoadDomain(Domain domain)
        {
            this.treAd.Nodes.Clear();

            TreeNode domainNode = new AdContainerNode(domain);
            // Image 0 marks the domain root.
            domainNode.ImageIndex = 0;
            domainNode.SelectedImageIndex = 0;
            this.treAd.Nodes.Add(domainNode);

            // Add a placeholder node. This node is removed when the
            // node is expanded for the first time. If we don't add the
            // node the expansion mark / icon will not show up
            domainNode.Nodes.Add(new AdContainerNode(null));
        }

        private void treAd_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
        }

        /// <summary>
        /// Forwards handlers straight to the inner tree, so subscribers receive its nodes and can
        /// cast them to AdContainerNode.
        /// </summary>
        public event TreeViewEventHandler AfterSelect
        {
            add{this.treAd.AfterSelect += value;}
            remove{this.treAd.AfterSelect -= value;}
        }

        public ADContainer SelectedContainer
        {
            get
            {
                ADContainer ret = null;

                // Returns null when nothing is selected; a selected node built without a container
                // also yields null.
                if (this.treAd.SelectedNode != null)
                {
                    ret = ((AdContainerNode)this.treAd.SelectedNode).Container;
                }

                return ret;
            }
        }
    }

    internal class AdContainerNode : TreeNode
    {
        // The AD container this node represents.
        private ADContainer container;

        public AdContainerNode(ADContainer container)
        {
            // A null container makes an empty placeholder node with no text.
            if (container != null)
            {
                this.container = container;
                this.Text = container.Name;

                // The domain root node keeps the icon set by the caller
                if (this.container is Domain)
                {
                    return;
                }

                // Differentiate between containers and OUs (folders)
                if (this.container.ClassName == "container")
                {
                    this.ImageIndex = 1;
                    this.SelectedImageIndex = 1;
                }
                else
                {
                    this.ImageIndex = 2;
                    this.SelectedImageIndex = 2;
                }
            }
        }

        public ADContainer Container
        {
            get{ return container; }
        }
    }
}
