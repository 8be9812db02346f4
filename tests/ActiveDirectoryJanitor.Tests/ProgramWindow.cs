// Test helper: runs the program's main window on its own UI thread, as Program.Main starts it, and
// answers the modal dialogs it opens, keeping their texts.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalnoVik.Diagnostics;
using DalnoVik.Gui;
using EvleTra.ActiveDirectoryJanitor;

namespace ActiveDirectoryJanitor.Tests
{
	/// <summary>
	/// Each instance wraps one FormMain made on the shared UI thread; the static current points at
	/// the live instance so the timer knows whose Answer and Dialogs to use, and the constructor
	/// overwrites it.
	/// </summary>
	internal sealed class ProgramWindow : IDisposable
	{
		/// <summary>
		/// Lets the reflection helpers reach private and static members.
		/// </summary>
		private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
		public FormMain Form;
		/// <summary>
		/// Written by the timer on the UI thread and read from the test thread, hence the locks.
		/// </summary>
		public readonly List<string> Dialogs = new List<string>();
		/// <summary>
		/// With OK, a dialog that has a Save button gets that button clicked instead of a bare
		/// result.
		/// </summary>
		public DialogResult Answer = DialogResult.OK;

		// One UI thread for the whole test run: under Mono a second message loop after a closed one ends at once.
		private static Control ui;

		public ProgramWindow()
		{
			// Only the first construction starts the thread; later ones reuse it.
			if (ui == null)
			{
				ManualResetEvent started = new ManualResetEvent(false);
				Thread thread = new Thread(delegate()
				{
					ui = new Control();
					// Forces the handle, without which Invoke on this control throws.
					ui.CreateControl();
					// This timer ticks in the UI thread's message loop, also inside the nested
					// loop of a modal ShowDialog, so those dialogs get answered every 50 ms.
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
					timer.Interval = 50;
					timer.Tick += delegate { AnswerDialogs(); };
					timer.Start();
					// The constructor waits on this, so ui is assigned before any Invoke; calls
					// queued before Application.Run are handled once the loop runs.
					started.Set();
					Application.Run();
				});
				// Windows Forms and ActiveX controls need a single-threaded apartment.
				thread.SetApartmentState(ApartmentState.STA);
				// The loop never ends, so a foreground thread would keep the test process alive.
				thread.IsBackground = true;
				thread.Start();
				started.WaitOne();
			}
			// Set before the form is made, so dialogs it opens while starting are already
			// answered.
			current = this;
			Program.CurrentScanOperation = null;
			ui.Invoke(new Action(delegate
			{
				Logger.InitializeLogging("Active Directory Janitor");
				GuiPersistance.InitializeGuiPersistance(Program.ADJRegistryRoot);
				Form = new FormMain();
				Form.Show();
			}));
		}

		private static ProgramWindow current;

		/// <summary>Runs code on the UI thread; dialogs it opens are answered with Answer.</summary>
		public T Run<T>(Func<T> f)
		{
			return (T)ui.Invoke(f);
		}

		public void Run(Action a)
		{
			ui.Invoke(a);
		}

		/// <summary>Clicks the left-menu item with this text.</summary>
		public void ClickMenu(string text)
		{
			Run(delegate { Click(Find(Get(Form, "pnlLeft") as Control, text)); });
		}

		public ChildPanel VisiblePanel
		{
			get { return Run(() => (ChildPanel)Get(Form, "selectedPanel")); }
		}

		/// <summary>Waits until the condition holds on the UI thread, at most 30 s.</summary>
		public bool WaitFor(Func<bool> condition)
		{
			// 600 tries of 50 ms give the 30 s limit; the sleep is on the calling thread, so the
			// UI keeps running between checks.
			for (int i = 0; i < 600; i++)
			{
				if (Run(condition))
				{
					return true;
				}
				Thread.Sleep(50);
			}
			return false;
		}

		private static void AnswerDialogs()
		{
			// Read once, since Dispose on the test thread can clear current between checks.
			ProgramWindow w = current;
			if (w == null)
			{
				return;
			}
			// Works on a copy because closing a dialog changes Application.OpenForms during the
			// loop.
			foreach (Form f in CopyOpenForms())
			{
				if (f != w.Form && f.Modal && f.Visible)
				{
					// A form with a msgbox_text field is recorded as title plus that text, as in
					// "Error: An error occured…"; any other form is recorded as its title twice.
					FieldInfo text = f.GetType().GetField("msgbox_text", Any);
					lock (w.Dialogs)
					{
						w.Dialogs.Add(f.Text + ": " + (text != null ? text.GetValue(f) : f.Text));
					}
					Button save = Find(f, "Save") as Button;
					if (save != null && w.Answer == DialogResult.OK)
					{
						save.PerformClick();
					}
					else
					{
						// Setting DialogResult on a modal form closes it, and ShowDialog returns
						// this value.
						f.DialogResult = w.Answer;
					}
				}
			}
		}

		private static IEnumerable<Form> CopyOpenForms()
		{
			List<Form> forms = new List<Form>();
			foreach (Form f in Application.OpenForms)
			{
				forms.Add(f);
			}
			return forms;
		}

		public string LastDialog
		{
			get { lock (Dialogs) { return Dialogs.Count > 0 ? Dialogs[Dialogs.Count - 1] : null; } }
		}

		public static Control Find(Control parent, string text)
		{
			foreach (Control c in parent.Controls)
			{
				// Mnemonic ampersands are stripped, so "&Save" matches "Save"; the search is
				// depth-first and returns the first match.
				if (c.Text.Replace("&", "") == text)
				{
					return c;
				}
				Control found = Find(c, text);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public static void Click(object control)
		{
			// Raises Click through the protected OnClick, without mouse or focus.
			Call(control, "OnClick", EventArgs.Empty);
		}

		public static void Set(object o, string name, object value)
		{
			// Unlike Get, looks only on the runtime type, not its base types.
			o.GetType().GetField(name, Any).SetValue(o, value);
		}

		public static object Get(object o, string name)
		{
			// A Type argument selects its static members; GetValue ignores the instance for those.
			// Base types are walked because private members declared there are not found on the
			// derived type.
			for (Type t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null)
				{
					return f.GetValue(o);
				}
				PropertyInfo p = t.GetProperty(name, Any);
				if (p != null)
				{
					return p.GetValue(o, null);
				}
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}

		public static object Call(object o, string name, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
				{
					// Matches by name and argument count only; the first match, nearest the
					// runtime type, wins.
					if (m.Name == name && m.GetParameters().Length == args.Length)
					{
						try
						{
							return m.Invoke(o, args);
						}
						catch (TargetInvocationException e)
						{
							// Unwraps reflection's wrapper so the caller sees the program's own
							// exception.
							throw e.InnerException;
						}
					}
				}
			}
			throw new MissingMethodException(o.GetType().Name, name);
		}

		public void Dispose()
		{
			Run(delegate { Form.Close(); Form.Dispose(); });
			// Cleared after closing, so the timer stops answering for this instance; the UI thread
			// stays for the next one.
			current = null;
		}
	}
}
