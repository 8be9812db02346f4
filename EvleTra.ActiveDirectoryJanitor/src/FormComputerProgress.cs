/*
 * Runs one ActionBase over the objects of the checked scan rows and shows the outcome for each
 * object. Show copies the objects out of the rows on the UI thread, adds a Waiting entry per
 * object to the list, shows the form and starts a background thread. Run then calls Execute for
 * each object in order and posts every result back through BeginInvoke, so the worker itself never
 * touches the list or the progress bar. The array index doubles as the list item index, which
 * keeps each result next to its object.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using DalnoVik.Net.ActiveDirectory;

namespace EvleTra.ActiveDirectoryJanitor
{
	/// <summary>
	/// A modeless window that runs an action over the checked scan rows on a worker thread and
	/// lists the result of each object. Close stays disabled until every object is done, and the
	/// form has no control box, so it cannot be closed while the worker still reports to it.
	/// </summary>
	internal class FormComputerProgress : System.Windows.Forms.Form
	{
		private delegate void ObjectDone(int index, string result);

		private ActionBase action;
		private AdObjectName[] objects;

		private System.Windows.Forms.Label lblAction;
		private System.Windows.Forms.ListView lsvObjects;
		private System.Windows.Forms.ColumnHeader colName;
		private System.Windows.Forms.ColumnHeader colResult;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button btnClose;
		private System.ComponentModel.Container components = null;

		public FormComputerProgress()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The objects are read from the rows here, on the UI thread, before the worker starts.
		/// </summary>
		public void Show(IWin32Window owner, ArrayList rows, ActionBase action)
		{
			this.action = action;
			this.Text = action.Name;
			this.lblAction.Text = action.Name + ": " + rows.Count + " object(s)";
			this.objects = new AdObjectName[rows.Count];
			for (int i = 0; i < rows.Count; i++)
			{
				objects[i] = ((ScanObjectRow)rows[i]).ScanObject;
				lsvObjects.Items.Add(new ListViewItem(new string[] { objects[i].Name, "Waiting" }));
			}
			this.progressBar1.Maximum = rows.Count;
			this.Show(owner);

			// A background thread does not keep the process alive, so an action still running when
			// the application exits is cut off rather than holding it open.
			Thread t = new Thread(new ThreadStart(this.Run));
			t.IsBackground = true;
			t.Start();
		}

		protected override void Dispose(bool disposing)
		{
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
		private void InitializeComponent()
		{
			this.lblAction = new System.Windows.Forms.Label();
			this.lsvObjects = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.colResult = new System.Windows.Forms.ColumnHeader();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblAction
			// 
			this.lblAction.Location = new System.Drawing.Point(8, 8);
			this.lblAction.Name = "lblAction";
			this.lblAction.Size = new System.Drawing.Size(456, 16);
			this.lblAction.TabIndex = 0;
			// 
			// lsvObjects
			// 
			this.lsvObjects.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lsvObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colName,
				this.colResult});
			this.lsvObjects.FullRowSelect = true;
			this.lsvObjects.Location = new System.Drawing.Point(8, 32);
			this.lsvObjects.Name = "lsvObjects";
			this.lsvObjects.Size = new System.Drawing.Size(456, 216);
			this.lsvObjects.TabIndex = 1;
			this.lsvObjects.View = System.Windows.Forms.View.Details;
			// 
			// colName
			// 
			this.colName.Text = "Name";
			this.colName.Width = 160;
			// 
			// colResult
			// 
			this.colResult.Text = "Result";
			this.colResult.Width = 270;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(8, 258);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(368, 16);
			this.progressBar1.TabIndex = 2;
			// 
			// btnClose
			// 
			this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnClose.Enabled = false;
			this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnClose.Location = new System.Drawing.Point(389, 254);
			this.btnClose.Name = "btnClose";
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "&Close";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// FormComputerProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(472, 284);
			this.ControlBox = false;
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.lsvObjects);
			this.Controls.Add(this.lblAction);
			this.MinimizeBox = false;
			this.Name = "FormComputerProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Worker thread: one object after the other. A failure is listed with its message and
		/// does not stop the run.
		/// </summary>
		private void Run()
		{
			for (int i = 0; i < objects.Length; i++)
			{
				string result = "Done";
				try
				{
					action.Execute(objects[i].LdapPath);
				}
				catch (Exception e)
				{
					result = "Failed: " + e.Message;
				}
				// BeginInvoke does not wait for the UI, so the worker moves straight on to the
				// next object; posted calls run in the order they were queued, so RunCompleted
				// always follows the last result.
				this.BeginInvoke(new ObjectDone(this.ShowResult), new object[] { i, result });
			}
			this.BeginInvoke(new MethodInvoker(this.RunCompleted));
		}

		private void ShowResult(int index, string result)
		{
			ListViewItem item = lsvObjects.Items[index];
			item.SubItems[1].Text = result;
			item.EnsureVisible();
			// Example: after the third object (index 2) the bar shows 3 out of a Maximum of
			// rows.Count.
			progressBar1.Value = index + 1;
		}

		private void RunCompleted()
		{
			lblAction.Text = action.Name + ": completed";
			btnClose.Enabled = true;
			btnClose.Focus();
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
