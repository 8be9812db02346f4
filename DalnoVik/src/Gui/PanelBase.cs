using System;
using System.Drawing;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	/// <summary>
	/// A basic panel class which supports loading and saving of help panel settings.
	/// </summary>
	public class PanelBase : UserControl
	{
		private IHelpProvider helpProvider;
		private bool controlsEnabled = true;

		public PanelBase()
		{
			InitializeComponent();
            ThemeManager.ThemeChanged += new ThemeChangedDelegate(ThemeManager_ThemeChanged);
        }

        /// <summary>
        /// Called just before the panel is shown.
        /// </summary>
        public virtual void ShowPanel(){
            Theme = ThemeManager.CurrentTheme;
            this.BringToFront();
            if (HelpProvider != null){
                if (HelpVisible){
                    helpProvider.ShowHelpPanel();
                } else {
                    helpProvider.HideHelpPanel();
                }
            }
            this.Visible = true;
        }

        public virtual void SetHelpTexts(IHelpProvider provider)
        {
        }

        /// <summary>
        /// The default value of whether the help panel should be shown or not.
        /// </summary>
        protected bool HelpDefaultVisible {
            get {
                return true;
            }
        }

        /// <summary>
        /// Sets the current theme for the panel.
        /// </summary>
        public virtual Theme Theme {
            set {
                if (value != null) {
                    BackColor = value.BackGround;
                }
            }
		}

        /// <summary>
        /// The help panel's visibility state is persisted in the registry
        /// on a control specific basis.
        /// </summary>
        public bool HelpVisible {
            get {
                bool retVal = HelpDefaultVisible;
                try {
                    int defaultValue = (HelpDefaultVisible ? 1 : 0);
                    int temp = (int)GuiPersistance.LoadValue("HelpPanels", Name, defaultValue);
                    retVal = (temp == 1);
                } catch {}

                return retVal;
            }
            set {
                try {
                    int val = (value ? 1 : 0);
                    GuiPersistance.SaveValue("HelpPanels", Name, val);
                } catch { }
            }
        }

        /// <summary>
        /// Indicates whether the controls are enabled or not.
        /// </summary>
        public virtual bool ControlsEnabled {
            get {
                return controlsEnabled;
            }
            set {
                controlsEnabled = value;
            }
        }

        /// <summary>
        /// The help provider reference may be set by the container.
        /// </summary>
        public IHelpProvider HelpProvider{
            get {return helpProvider;}
            set {helpProvider = value;}
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(240)), ((System.Byte)(255)), ((System.Byte)(220)));
            this.Name = "PanelBase";
            this.Size = new System.Drawing.Size(744, 621);
        }
        #endregion

        private void ThemeManager_ThemeChanged(Theme newTheme) {
            this.Theme = newTheme;
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                ThemeManager.ThemeChanged -= new ThemeChangedDelegate(ThemeManager_ThemeChanged);
            }
            base.Dispose(disposing);
        }
    }
}
