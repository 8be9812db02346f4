using System.Windows.Forms;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// An action on the checked objects of a scan, offered in the scan panel's Actions menu.
	/// Initialize runs once on the UI thread before the run; Execute runs once per object on
	/// FormComputerProgress' worker thread and throws on failure.
	/// </summary>
	internal abstract class ActionBase
	{
		private string name;
		private string question;

		protected ActionBase(string name, string question)
		{
			this.name = name;
			this.question = question;
		}

		/// <summary>
		/// The menu text.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Asks the user to confirm; No (the default button) cancels the action.
		/// </summary>
		public virtual bool Initialize(IWin32Window owner)
		{
			return MessageBox.Show(owner, question, name, MessageBoxButtons.YesNo,
				MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
		}

		public abstract void Execute(string ldapPath);
	}
}
