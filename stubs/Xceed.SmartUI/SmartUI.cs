// Stand-in (not the real library) for the third-party toolbar and menu items the program uses, built on ToolStrip.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Xceed.SmartUI
{
	public static class Licenser
	{
		public static string LicenseKey { get; set; }
	}

	public class SmartItemClickEventArgs : EventArgs
	{
	}

	public delegate void SmartItemClickEventHandler(object sender, SmartItemClickEventArgs e);

	// Each item wraps one ToolStripItem; its Click (raised only when enabled) becomes the item's Click.
	public abstract class SmartItem
	{
		internal readonly ToolStripItem item;

		internal SmartItem(ToolStripItem item)
		{
			this.item = item;
			item.Click += delegate { Click?.Invoke(this, new SmartItemClickEventArgs()); };
		}

		public event SmartItemClickEventHandler Click;

		public string Text
		{
			set { item.Text = value; }
		}

		public bool Enabled
		{
			set { item.Enabled = value; }
		}

		public int ImageIndex
		{
			set { item.ImageIndex = value; }
		}

		public Font Font
		{
			set { item.Font = value; }
		}

		public string ToolTipText
		{
			set { item.ToolTipText = value; }
		}

		public object Tag { get; set; }
	}

	public class SmartItemCollection
	{
		private readonly ToolStripItemCollection target;

		internal SmartItemCollection(ToolStripItemCollection target)
		{
			this.target = target;
		}

		public void Add(SmartItem item)
		{
			target.Add(item.item);
		}

		public void AddRange(object[] items)
		{
			foreach (SmartItem item in items)
			{
				Add(item);
			}
		}

		public void Clear()
		{
			target.Clear();
		}
	}
}

namespace Xceed.SmartUI.Controls.ToolBar
{
	public class SmartToolBar : ToolStrip, ISupportInitialize
	{
		public SmartToolBar(IContainer container)
		{
			container.Add(this);
			Items = new SmartItemCollection(base.Items);
			Dock = DockStyle.None;
			AutoSize = false;
			GripStyle = ToolStripGripStyle.Hidden;
			RenderMode = ToolStripRenderMode.System;
		}

		public new SmartItemCollection Items { get; }

		public ImageList ItemsImageList
		{
			set { ImageList = value; }
		}

		void ISupportInitialize.BeginInit()
		{
			SuspendLayout();
		}

		void ISupportInitialize.EndInit()
		{
			ResumeLayout();
		}
	}

	public class Tool : SmartItem
	{
		public Tool(string text) : base(new ToolStripButton(text))
		{
		}

		public Tool(string text, int imageIndex) : this(text)
		{
			ImageIndex = imageIndex;
		}
	}

	// The drop-down shows the current Items each time it opens; a disabled MenuTool does not open.
	public class MenuTool : SmartItem
	{
		public MenuTool(string text) : base(new ToolStripDropDownButton(text))
		{
			Items = new SmartItemCollection(((ToolStripDropDownButton)item).DropDownItems);
		}

		public SmartItemCollection Items { get; }
	}

	public class SeparatorTool : SmartItem
	{
		public SeparatorTool() : base(new ToolStripSeparator())
		{
		}
	}
}

namespace Xceed.SmartUI.Controls.MenuBar
{
	public class MenuItem : SmartItem
	{
		public MenuItem(string text) : base(new ToolStripMenuItem(text))
		{
		}
	}
}
