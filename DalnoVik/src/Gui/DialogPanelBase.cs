using System.ComponentModel;
using System.Windows.Forms;

namespace DalnoVik.Gui
{
	/// <summary>
	/// A panel to be used in DialogFormBase.
	/// </summary>
	public class DialogPanelBase : PanelBase
	{
		private System.ComponentModel.Container components = null;
		private DialogFormBase owner;
		
		public DialogPanelBase()
		{
			InitializeComponent();
		}

        public DialogPanelBase(DialogFormBase owner) {
                       InitializeComponent();
            this.owner = owner;
		}

        /// <summary>
        /// The data of the owner form.
        /// </summary>
        public virtual object Data
        {
            get
            {
                if (owner != null)
                {
                    return owner.Data;
                }
                return null;
            }
        }

        /// <summary>
        /// Validate function which needs to be overridden to provide custom error checking.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <param name="errorControl"></param>
        /// <returns>A flag indicating whether the input is valid or not</returns>
        public virtual bool InputIsValid(out string errorMessage, out Control errorControl)
        {
            errorMessage = "";
            errorControl = null;

            return true;
        }

        /// <summary>
        /// The Apply function is called to allow the panel to save its input when
        /// closing the owner form.
        /// </summary>
        public virtual void Apply()
        {
        }

        /// <summary>
        /// The reference to this Panel's owner.
        /// </summary>
        public DialogFormBase Owner
        {
            get
            {
                return owner;
            }
        }

        #region Disposable pattern

        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                if (components != null) {
                    components.Dispose();
                }
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

        #endregion
    }
}
