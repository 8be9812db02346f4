/*
 * A wizard page that takes a customer name and license key. The constructor builds the controls
 * and makes the help text box look like a label. Initialize focuses the name box and makes
 * Activate the form's AcceptButton, so Enter submits. On Activate, both fields are trimmed and
 * passed to Licensing.VerifyNewLicense. Success shows a message and raises OnNotifyRegistration;
 * failure warns and puts the cursor back in the name box.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// A wizard panel where the license information is entered to register the product.
    /// </summary>
    internal class Panel5Register : ChildPanel
    {
        #region Member Variables

        /// <summary>
        /// Optional callback raised after a successful registration. If it is null, success only
        /// shows the message.
        /// </summary>
        private NotifyRegistration onNotifyRegistration;

        private System.Windows.Forms.Label lblWelcome;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnVerifyCode;
        private System.Windows.Forms.TextBox txtHelp;
        private System.Windows.Forms.TextBox txtCustomerName;
        private System.Windows.Forms.TextBox txtLicenseKey;
        private System.Windows.Forms.Label label1;

        private System.ComponentModel.Container components = null;

        #endregion Member Variables

        #region Constructors

        public Panel5Register(ChildPanel previousPanel, OnSelectPanel onSelectPanel)
            : base(previousPanel, onSelectPanel)
        {
            InitializeComponent();
            txtHelp.ReadOnly = true;
            // This must follow InitializeComponent, because txtHelp gets its Parent only when it
            // is added to Controls there.
            txtHelp.BackColor = txtHelp.Parent.BackColor;
        }

        #endregion Constructors

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // disposing is false when called from a finalizer, so managed components are released
            // only on an explicit Dispose.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.txtHelp = new System.Windows.Forms.TextBox();
            this.lblWelcome = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.btnVerifyCode = new System.Windows.Forms.Button();
            this.txtCustomerName = new System.Windows.Forms.TextBox();
            this.txtLicenseKey = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txtHelp
            // 
            this.txtHelp.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right);
            this.txtHelp.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtHelp.Location = new System.Drawing.Point(24, 56);
            this.txtHelp.Multiline = true;
            this.txtHelp.Name = "txtHelp";
            this.txtHelp.Size = new System.Drawing.Size(496, 72);
            this.txtHelp.TabIndex = 40;
            this.txtHelp.TabStop = false;
            this.txtHelp.Text = "When you have purchased the product you received license information through e-m" +
                "ail. Enter the license information here to register this copy of Active Director" +
                "y Janitor. When the correct information is entered the application will be unlo" +
                "cked and all features available.";
            // 
            // lblWelcome
            // 
            this.lblWelcome.AutoSize = true;
            this.lblWelcome.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblWelcome.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(135)))), ((int)(((byte)(220)))));
            this.lblWelcome.Location = new System.Drawing.Point(16, 16);
            this.lblWelcome.Name = "lblWelcome";
            this.lblWelcome.Size = new System.Drawing.Size(165, 25);
            this.lblWelcome.TabIndex = 39;
            this.lblWelcome.Text = "Enter License Key";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label6.Location = new System.Drawing.Point(24, 152);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(91, 16);
            this.label6.TabIndex = 44;
            this.label6.Text = "Customer name:";
            // 
            // btnVerifyCode
            // 
            this.btnVerifyCode.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnVerifyCode.Location = new System.Drawing.Point(312, 272);
            this.btnVerifyCode.Name = "btnVerifyCode";
            this.btnVerifyCode.TabIndex = 2;
            this.btnVerifyCode.Text = "&Activate";
            this.btnVerifyCode.Click += new System.EventHandler(this.btnVerifyCode_Click);
            // 
            // txtCustomerName
            // 
            this.txtCustomerName.Location = new System.Drawing.Point(24, 168);
            this.txtCustomerName.Name = "txtCustomerName";
            this.txtCustomerName.Size = new System.Drawing.Size(360, 20);
            this.txtCustomerName.TabIndex = 0;
            this.txtCustomerName.Text = "";
            // 
            // txtLicenseKey
            // 
            this.txtLicenseKey.Location = new System.Drawing.Point(24, 224);
            this.txtLicenseKey.Name = "txtLicenseKey";
            this.txtLicenseKey.Size = new System.Drawing.Size(360, 20);
            this.txtLicenseKey.TabIndex = 1;
            this.txtLicenseKey.Text = "";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(24, 208);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 16);
            this.label1.TabIndex = 47;
            this.label1.Text = "License key";
            // 
            // Panel5Register
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.txtLicenseKey);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnVerifyCode);
            this.Controls.Add(this.txtCustomerName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtHelp);
            this.Controls.Add(this.lblWelcome);
            this.Name = "Panel5Register";
            this.Size = new System.Drawing.Size(557, 474);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion Component Designer generated code

        #region Methods

        public override void Initialize()
        {
            this.txtCustomerName.Focus();
            // ParentForm must be non-null, so the panel has to be on a form before Initialize is
            // called. This replaces the whole form's AcceptButton.
            this.ParentForm.AcceptButton = this.btnVerifyCode;
        }

        #endregion Methods

        #region Properties

        public NotifyRegistration OnNotifyRegistration
        {
            get { return this.onNotifyRegistration; }
            set { this.onNotifyRegistration = value; }
        }

        /// <summary>
        /// A theme overrides the designer's white background and blue heading. txtHelp is
        /// recoloured too, so it keeps blending into the panel.
        /// </summary>
        public override DalnoVik.Gui.Theme Theme
        {
            get { return base.Theme; }
            set
            {
                base.Theme = value;
                this.BackColor = value.BackGround;
                this.txtHelp.BackColor = value.BackGround;
                this.lblWelcome.ForeColor = value.Dark;
            }
        }

        #endregion Properties

        #region Events

        private void mainLinkPick2_Click(object sender, EventArgs e)
        {
            ShowNextPanel();
        }

        private void btnVerifyCode_Click(object sender, System.EventArgs e)
        {
            // Trimming removes stray spaces from pasted values, and a whitespace-only field counts
            // as empty.
            string name = txtCustomerName.Text.Trim();
            string key = txtLicenseKey.Text.Trim();

            // If either field is empty, the click does nothing and shows no message.
            if (name != "" && key != "")
            {
                if (Licensing.VerifyNewLicense(name, key))
                {
                    MessageBox.Show(this, "Active Directory Janitor has been succesfully registered.", "Congratulations!", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    
                    if (this.onNotifyRegistration != null)
                    {
                        this.onNotifyRegistration();
                    }
                }
                else
                {
                    MessageBox.Show(this, "The registration information is incorrect. Please verify the customer name and license key and try again..", "Invalid License Information", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The text is selected before focusing, so the user can retype the name at
                    // once.
                    this.txtCustomerName.SelectAll();
                    this.txtCustomerName.Focus();
                }
            }
        }

        #endregion Events
    }
}
