/*
 * Base class for panels linked into a chain, where each panel holds its previous and next panel. A
 * panel navigates by handing the target panel to the onSelectPanel callback that its owner
 * supplies. Subclasses override Initialize, OkToClose and the Show methods to add their own steps
 * or to skip panels.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DalnoVik.Gui;

namespace EvleTra.ActiveDirectoryJanitor
{
	internal class ChildPanel : UserControl
	{
		public ChildPanel nextPanel; 
		protected ChildPanel previousPanel;
		protected OnSelectPanel onSelectPanel;
		private Theme theme;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// This constructor skips InitializeComponent and leaves onSelectPanel null, yet the Show
		/// methods call that callback without a null check once a target panel is set.
		/// </summary>
		public ChildPanel() {
		}

		public ChildPanel(ChildPanel previousPanel, OnSelectPanel onSelectPanel) {
			InitializeComponent();

			this.previousPanel = previousPanel;
			this.onSelectPanel = onSelectPanel;
		}

		public virtual Theme Theme
		{
			get {
				return this.theme;
			}
			set {
				this.theme = value;
			}
		}

		public ChildPanel NextPanel
		{
			get {
				return nextPanel;
			}
			set {
				nextPanel = value;
			}
		}

		public ChildPanel PreviousPanel
		{
			get {
				return previousPanel;
			}
			set {
				previousPanel = value;
			}
		}

		public virtual void ShowNextPanel() {
			if(nextPanel != null) {
				onSelectPanel.Invoke(nextPanel);
			}
		}

		/// <summary>
		/// Jumps two links forward and does nothing if either the next panel or the one after it is
		/// missing.
		/// </summary>
		public virtual void ShowNextNextPanel() {
			if (nextPanel != null)
			{
				if (nextPanel.nextPanel != null)
				{
					onSelectPanel.Invoke(nextPanel.nextPanel);
				}
			}
		}

		public virtual void ShowPreviousPanel() {
			if (previousPanel != null)
			{
				onSelectPanel.Invoke(previousPanel);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		public virtual void Initialize() {
		}

		/// <summary>
		/// The base always allows closing; overrides can return false.
		/// </summary>
		public virtual bool OkToClose() {
			return true;
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
