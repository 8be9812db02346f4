/*
 * Builds a collapsible Windows Forms panel: a header strip docked at the top of a bordered panel,
 * with a client panel filling the rest. Clicking the header toggles between Expand and Collapse.
 * Collapse hides the client panel and shrinks the height to the header plus paddings, and Expand
 * restores fullHeight. SizeChanged keeps fullHeight current only while the panel is expanded. Each
 * toggle raises CollapsStateChanged naming "Collapsed", and a designer class lets the client panel
 * take child controls at design time under the name ClientPanel.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Design;
using System.ComponentModel.Design;
using System.ComponentModel;

namespace DalnoVik.Gui
{
    /// <summary>
    /// A user control that supports collapsing and expanding
    /// </summary>
    [Designer(typeof(PrettyPanelDesigner))]
    public class KewlPanel : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Height that Expand restores. It is captured after InitializeComponent sizes the control
        /// and refreshed by KewlPanel_SizeChanged only while the panel is expanded, so the
        /// collapsed height never overwrites it.
        /// </summary>
        int fullHeight;
        private PropertyChangedEventHandler collapsStateChanged;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel pnlBorder;
        private System.Windows.Forms.Panel pnlClient;
        private HeaderPanel header;

        public event PropertyChangedEventHandler CollapsStateChanged
        {
            // Synchronized makes add and remove lock on this instance while changing the delegate.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                collapsStateChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                collapsStateChanged -= value;
            }
        }

        public KewlPanel()
        {
            InitializeComponent();
            // The control's own 1-pixel padding lets this white show as an outer ring around
            // pnlBorder.
            this.BackColor = Color.White;
            this.BorderColor = KewlColors.BackGround;
            fullHeight = this.Height;
            // Starts expanded so the header shows the Up image; no handler can be subscribed yet,
            // so no event is raised here.
            this.Expand();
        }
        private bool collapsable = true;
        private bool collapsed;

        private void header_ImageClicked(object sender, System.EventArgs e)
        {
            if (Collapsed)
                Expand();
            else
                Collapse();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public bool Collapsed
        {
            get
            {
                return collapsed;
            }
        }


        public bool Collapsable
        {
            get
            {
                return collapsable;
            }
            set
            {
                collapsable = value;
            }
        }

        public void Expand()
        {
            pnlClient.Visible = true;
            collapsed = false;
            this.Height = fullHeight;
            header.Image = DalnoVik.Properties.Resources.Up;

            if (collapsStateChanged != null)
                collapsStateChanged(this, new PropertyChangedEventArgs("Collapsed"));
        }

        public void Collapse()
        {
            pnlClient.Visible = false;
            // Set before Height changes so the SizeChanged handler sees the collapsed state and
            // leaves fullHeight alone.
            collapsed = true;
            // Example: with the 19-pixel header, 1-pixel paddings on pnlBorder and this control,
            // and zero header padding, the height becomes 19+1+1+0+0+1+1 = 23.
            this.Height = header.Height + pnlBorder.Padding.Top + pnlBorder.Padding.Bottom + header.Padding.Top + header.Padding.Bottom + this.Padding.Top + this.Padding.Bottom;
            header.Image = DalnoVik.Properties.Resources.Down;

            if (collapsStateChanged != null)
                collapsStateChanged(this, new PropertyChangedEventArgs("Collapsed"));
        }

        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public override string Text
        {
            get
            {
                return header.Text;
            }

            set
            {
                header.Text = value;
            }
        }

        /// <summary>
        /// pnlBorder's colour shows through its 1-pixel padding as a border around the header and
        /// client panel.
        /// </summary>
        [Bindable(true)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public Color BorderColor
        {
            get
            {
                return pnlBorder.BackColor;
            }

            set
            {
                pnlBorder.BackColor = value;
            }
        }

        /// <summary>
        /// Content serialization makes the designer write out the client panel's child controls
        /// rather than replace the panel.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Panel ContainerPanel
        {
            get
            {
                return pnlClient;
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HeaderPanel HeaderPanel
        {
            get
            {
                return header;
            }
        }

        private void PrettyPanel_Enter(object sender, EventArgs e)
        {
            pnlClient.Focus();
        }

        private void KewlPanel_SizeChanged(object sender, EventArgs e)
        {
            if (!Collapsed)
                fullHeight = this.Height;
        }

        /// <summary>
        /// Expanding is always allowed, but collapsing by click needs Collapsable; calling Collapse
        /// directly ignores that flag.
        /// </summary>
        private void header_Click(object sender, EventArgs e)
        {
            if (Collapsed)
                Expand();
            else if (collapsable)
                Collapse();
        }

        /// <summary>
        /// The header is added after pnlClient, so it docks to the top first and pnlClient fills
        /// the space left below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlBorder = new System.Windows.Forms.Panel();
            this.pnlClient = new System.Windows.Forms.Panel();
            this.header = new HeaderPanel();
            this.pnlBorder.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBorder
            // 
            this.pnlBorder.BackColor = KewlColors.BackGround;
            this.pnlBorder.Controls.Add(this.pnlClient);
            this.pnlBorder.Controls.Add(this.header);
            this.pnlBorder.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlBorder.Location = new System.Drawing.Point(1, 1);
            this.pnlBorder.Name = "pnlBorder";
            this.pnlBorder.Padding = new System.Windows.Forms.Padding(1);
            this.pnlBorder.Size = new System.Drawing.Size(213, 156);
            this.pnlBorder.TabIndex = 27;
            // 
            // pnlClient
            // 
            this.pnlClient.BackColor = KewlColors.BackGroundLightest;
            this.pnlClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlClient.Location = new System.Drawing.Point(1, 20);
            this.pnlClient.Name = "pnlClient";
            this.pnlClient.Size = new System.Drawing.Size(211, 135);
            this.pnlClient.TabIndex = 0;
            // 
            // header
            // 
            this.header.Dock = System.Windows.Forms.DockStyle.Top;
            this.header.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.header.Image = null;
            this.header.ImageAlign = ImageAlign.Right;
            this.header.Location = new System.Drawing.Point(1, 1);
            this.header.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.header.Name = "header";
            this.header.Size = new System.Drawing.Size(211, 19);
            this.header.TabIndex = 24;
            this.header.TabStop = false;
            this.header.Click += new System.EventHandler(this.header_Click);
            // 
            // KewlPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlBorder);
            this.Name = "KewlPanel";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.Size = new System.Drawing.Size(215, 158);
            this.Enter += new System.EventHandler(this.PrettyPanel_Enter);
            this.SizeChanged += new System.EventHandler(this.KewlPanel_SizeChanged);
            this.pnlBorder.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }

    /// <summary>
    /// Custom designer for the prettyPanel, to suppert NET2.0 designer
    /// </summary>
    public class PrettyPanelDesigner : System.Windows.Forms.Design.ParentControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            base.Initialize(component);
            KewlPanel pp = component as KewlPanel;
            // Lets controls dropped at design time go into the client panel, which appears under
            // the name ClientPanel.
            EnableDesignMode(pp.ContainerPanel, "ClientPanel");
        }
    }

}
