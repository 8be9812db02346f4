using System;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace DalnoVik.Gui
{
	/// <summary>
	/// Manages multiple menus that reaside within each other.
	/// Is typically instantiated by adding the instantiation code to the
	/// InitializeComponent section of a form or user control and create the menu
	/// within the Form_Load event.
	/// </summary>
	public class MenuManager
	{
		public static int OuterMargin = 19;
		public static int HeaderHeight = 25;
		public static float HeaderFontSize = 11.25f;
		public static int ItemHeight = 16;
		public static int ItemMargin = 8;
		public static int ItemExtraMargin = 14;

		// Collection of menubar objects
		private ArrayList menuBoxes;
		// Inner event handler for shared menu item clicks
		private EventHandler innerEventHandler;
		// Outer supplied handler called by the innerEventHandler
		private MenuItemClicked itemClickedEventHandler;
		// The form or group box hosting the menu
		private Control parentControl;
		// Bitmaps for expand and contract
		private Bitmap upImage;
		private Bitmap downImage;
		// Name of the menu, used for the stored settings.
		private string name;
		
		private IHelpProvider helpProvider;

		private Panel panel;


		#region DLL HEADERS
		/// <summary>
		/// Locks the window handle to avoid multiple refreshes (flickering)
		/// </summary>
		/// <param name="Handle">A window handle that should be locked</param>
		/// <returns>Nonzero on success</returns>
		[DllImport("user32.dll",
			 EntryPoint="LockWindowUpdate",
			 SetLastError=true,
			 CharSet=CharSet.Auto,
			 ExactSpelling=true)]
		static extern int LockWindow(IntPtr Handle);
		#endregion

		/// <summary>
		/// Creates a new Menu Manager.
		/// </summary>
		/// <param name="name">Name of the menu.</param>
		/// <param name="parentControl">Control hosting the menu.</param>
		/// <param name="itemClicked">Handler called with the name of a clicked item.</param>
		/// <param name="helpProvider">Provider showing the help texts of the items.</param>
		public MenuManager(string name, Control parentControl, MenuItemClicked itemClicked, IHelpProvider helpProvider)
		{
			this.menuBoxes = new ArrayList();
			this.itemClickedEventHandler = itemClicked;
			this.innerEventHandler = new EventHandler(this.MenuItemClicked);
			this.parentControl = parentControl;
			this.name = name;
			this.helpProvider = helpProvider;
			this.upImage = new Bitmap(GetType(), "Icons.Up.gif");
			this.downImage = new Bitmap(GetType(), "Icons.Down.gif");
		}

		/// <summary>
		/// Gets the provider showing the help texts of the items.
		/// </summary>
		public IHelpProvider HelpProvider
		{
			get
			{
				return helpProvider;
			}
		}

		private bool enabled = true;

		/// <summary>
		/// Gets or sets wether the object is enabled or disabled;
		/// </summary>
		/// <remarks>
		/// When setting this property, all child objects of the MenuManager receives
		/// the same property value.
		/// </remarks>
		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				enabled = value;
				foreach (MenuBox menuBox in menuBoxes)
				{
					menuBox.Enabled = value;
				}
			}
		}

		/// <summary>
		/// Gets the image shown on expanded menu boxes.
		/// </summary>
		public Bitmap UpImage
		{
			get
			{
				return this.upImage;
			}
		}

		/// <summary>
		/// Gets the image shown on collapsed menu boxes.
		/// </summary>
		public Bitmap DownImage
		{
			get
			{
				return this.downImage;
			}
		}

		/// <summary>
		/// Gets the name of the menu.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Serves as the internal menu item event handler and calls the
		/// external one supplied when adding the manager to the enclosing form.
		/// </summary>
		/// <param name="sender">sends value as usual</param>
		/// <param name="e">sends value as usual</param>
		private void MenuItemClicked(object sender, EventArgs e)
		{
			MenuItemImageLink mlkItem = (MenuItemImageLink)sender;
			MenuItem mnuItem = mlkItem.MenuItem;
			SelectItem(mnuItem);
			itemClickedEventHandler(mnuItem.Name);
		}

		/// <summary>
		/// Selects an item by its name. Call this function
		/// instead of using the Select() method, because that
		/// one does not deselect all other menu items in the
		/// matching menu box.
		/// </summary>
		/// <param name="name">Name of menu item to be selected</param>
		public void SelectItemByName(string name)
		{
			MenuBox mb;
			MenuItem mi;
			foreach (MenuBox tmp in menuBoxes)
			{
				mb = (MenuBox)tmp;
				foreach (MenuItemBase mib in mb.MenuItems)
				{
					if(mib is MenuItem)
					{
						mi = (MenuItem)mib;
						if(mi.Name == name)
						{
							this.SelectItem(mi);
						}
					}
				}
			}
		}

		/// <summary>
		/// Selects an item. This method also deselects all other
		/// menu items within the same boxes as the selected item.
		/// </summary>
		/// <param name="itm">Item to be selected</param>
		private void SelectItem(MenuItem itm)
		{
			if (!itm.HideSelection)
			{
				foreach (MenuBox box in menuBoxes)
				{
					if (box == itm.Owner)
					{
						box.SelectedItem = itm;
					}
					else
					{
						box.SelectedItem = null;
					}
				}
			}
		}

		/// <summary>
		/// Adds a new menu box to the manager.
		/// </summary>
		/// <returns>The menu created</returns>
		public MenuBox AddMenuBox(string text)
		{
			MenuBox menuBox = new MenuBox(text, innerEventHandler, this, true);
			menuBoxes.Add(menuBox);
			return menuBox;
		}

		/// <summary>
		/// Adds a new menu box to the manager.
		/// </summary>
		/// <returns>The menu created</returns>
		public MenuBox AddMenuBox(string text, bool defaultExpanded)
		{
			MenuBox menuBox = new MenuBox(text, innerEventHandler, this, defaultExpanded);
			menuBoxes.Add(menuBox);
			return menuBox;
		}

		/// <summary>
		/// Sets the theme; the menu is rerendered.
		/// </summary>
		public Theme Theme
		{
			set
			{
				Refresh();
			}
		}

		/// <summary>
		/// Rerenders the menu.
		/// </summary>
		public void Refresh()
		{
			if (ThemeManager.CurrentTheme != null)
			{
				LockWindow(parentControl.Handle);
				try
				{
					if (panel != null)
					{
						while (panel.Controls.Count > 0)
						{
							panel.Controls[0].Dispose();
						}
					}
					else
					{
						panel = new Panel();
						panel.Dock = DockStyle.Fill;
						parentControl.Controls.Add(panel);
					}

					int top = MenuManager.OuterMargin;

					foreach (MenuBox box in menuBoxes)
					{
						top += box.RenderOnControl(panel, top);
						top += MenuManager.OuterMargin;
					}
				}
				finally
				{
					LockWindow(IntPtr.Zero);
				}
			}
		}
	}

	/// <summary>
	/// Handles menuboxes with integrated menu items as subobjects.
	/// </summary>
	public class MenuBox
	{
		private string text;
		private ArrayList menuItems;
		private EventHandler menuItemClicked;
		private Panel selectionBox;
		private MenuItem selectedItem;
		private bool expanded;
		private MenuManager menuManager;
		private PictureBox pnlExpandButton;
		// If selectionBox is not yet rendered, this will hold the name of the item that is the selected item
		private string selectedItemName;

		/// <summary>
		/// Creates a new instance of a menubox.
		/// </summary>
		/// <param name="text">Text of menubox</param>
		/// <param name="menuItemClicked">External click event handler</param>
		/// <param name="menuManager">Parent menu</param>
		public MenuBox(string text, EventHandler menuItemClicked, MenuManager menuManager, bool expandedDefault)
		{
			this.menuManager = menuManager;
			this.text = text;
			menuItems = new ArrayList();
			this.menuItemClicked = menuItemClicked;

			// Restore registry settings for default expanded setting
			int defaultLoadValue = expandedDefault ? 1 : 0;
			try
			{
				defaultLoadValue = (int)GuiPersistance.LoadValue("Menues", RegistryKeyName, defaultLoadValue);
			}
			catch
			{
				if(DalnoVik.Diagnostics.Tracer.Enabled)
					DalnoVik.Diagnostics.Tracer.Log("Could not read menu settings from registry.");
			}

			if (defaultLoadValue == 1)
			{
				Expand();
			}
			else
			{
				Collapse();
			}
		}

		private bool enabled = true;

		/// <summary>
		/// Gets or sets wether the object is enabled or disabled;
		/// </summary>
		/// <remarks>
		/// When setting this property, all child objects of the MenuBox receives
		/// the same property value.
		/// </remarks>
		public bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				enabled = value;
				foreach (MenuItemBase mib in menuItems)
				{
					mib.Enabled = value;
				}
			}
		}

		/// <summary>
		/// Gets the name of the registry setting where the expanded bool is stored.
		/// </summary>
		private string RegistryKeyName
		{
			get
			{
				return (menuManager.Name + "_" + text + "_MenuExpanded");
			}
		}

		/// <summary>
		/// Adds a new menuitem to the menu.
		/// </summary>
		/// <param name="name">Name of the new item to aid the manager in updated tooltip texts etc for different languages</param>
		/// <param name="text">Text of the new item</param>
		/// <returns>The newly created item.</returns>
		public MenuItem AddMenuItem(string name, string text, string helpText)
		{
			return AddMenuItem(name, text, helpText, false);
		}

		public MenuItem AddMenuItem(string name, string text, string helpText, bool hideSelection)
		{
			MenuItem menuItem = new MenuItem(name, text, menuItemClicked, menuManager.HelpProvider, helpText, hideSelection);
			menuItem.Owner = this;
			this.menuItems.Add(menuItem);
			return menuItem;
		}

		/// <summary>
		/// Adds a new menu splitter to grup menu items together.
		/// </summary>
		/// <returns>The newly created menu splitter</returns>
		public MenuSplitter AddMenuSplitter()
		{
			MenuSplitter menuSplitter = new MenuSplitter();
			menuSplitter.Owner = this;
			this.menuItems.Add(menuSplitter);
			return menuSplitter;
		}

		/// <summary>
		/// Returns the list of all menu items with the MenuBox.
		/// </summary>
		public ArrayList MenuItems
		{
			get
			{
				return this.menuItems;
			}
		}

		/// <summary>
		/// Expand the menu.
		/// </summary>
		public void Expand()
		{
			if (!this.expanded)
			{
				this.expanded = true;
				if (pnlExpandButton != null)
					pnlExpandButton.Refresh();

				// Writes the configuration to the registry
				try
				{
					GuiPersistance.SaveValue("Menues", this.RegistryKeyName, 1);
				}
				catch
				{
					if(DalnoVik.Diagnostics.Tracer.Enabled)
						DalnoVik.Diagnostics.Tracer.Log("Could not write menu settings to registry");
				}

				this.menuManager.Refresh();

				// Reselects the selected item
				SelectItem(this.GetSelectedItemByName(this.selectedItemName));
			}
		}

		/// <summary>
		/// Collapses the menu.
		/// </summary>
		public void Collapse()
		{
			if (this.expanded)
			{
				this.expanded = false;

				if (pnlExpandButton != null)
					pnlExpandButton.Refresh();

				// Writes the configuration to the registry
				try
				{
					GuiPersistance.SaveValue("Menues", this.RegistryKeyName, 0);
				}
				catch
				{
					if(DalnoVik.Diagnostics.Tracer.Enabled)
						DalnoVik.Diagnostics.Tracer.Log("Could not write menu settings to registry.");
				}

				this.menuManager.Refresh();
			}
		}

		/// <summary>
		/// Gets or sets the currently selected item. Only one item may
		/// be selected within a menu box.
		/// </summary>
		public MenuItem SelectedItem
		{
			get
			{
				return selectedItem;
			}
			set
			{
				UnselectItem(selectedItem);
				SelectItem(value);
				selectedItem = value;
			}
		}

		/// <summary>
		/// Finds a menu item of this box by its name.
		/// </summary>
		/// <param name="name">Name of the item</param>
		/// <returns>The item, or null if not found</returns>
		private MenuItem GetSelectedItemByName(string name)
		{
			foreach (MenuItemBase mib in this.menuItems)
			{
				if(mib is MenuItem)
				{
					MenuItem itm = (MenuItem)mib;
					if (itm.Name == name)
					{
						return itm;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Unselect a menu item.
		/// </summary>
		/// <param name="itm">Item to unselect</param>
		private void UnselectItem(MenuItem itm)
		{
			if (itm != null)
			{
				itm.Deselect();
			}
		}

		/// <summary>
		/// Select a menu item. This sets the persistant field selectedItemName
		/// that is used when reselecting items after collapse and expand.
		/// </summary>
		/// <param name="itm">Item to select</param>
		private void SelectItem(MenuItem itm)
		{
			if (itm != null)
			{
				this.selectedItemName = itm.Name;
			}
			else
			{
				this.selectedItemName = "";
			}

			if (this.selectionBox != null)
			{
				if (itm == null && selectedItem != null)
				{
					this.selectionBox.Visible = false;		
				}
				else if (itm != null)
				{
					this.selectionBox.Top = itm.Top - 4;
					this.selectionBox.Visible = true;
					itm.Select();
				}
			}
		}

		/// <summary>
		/// Renders the menu box on a control.
		/// </summary>
		/// <param name="c">Control to render on</param>
		/// <param name="top">Vertical position of the box</param>
		/// <returns>The height of the rendered box</returns>
		public int RenderOnControl(Control c, int top)
		{
			Panel outerContainer = new Panel();
			outerContainer.Width = c.Width - 2 * MenuManager.OuterMargin;
			outerContainer.Left = MenuManager.OuterMargin;
			outerContainer.Top = top;
			outerContainer.BackColor = ThemeManager.CurrentTheme.Dark;
			outerContainer.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			outerContainer.DockPadding.All = 1;
			outerContainer.Height = MenuManager.HeaderHeight + 2;

			if (expanded)
			{
				Panel innerContainer = new Panel();
				innerContainer.Dock = DockStyle.Fill;
				innerContainer.BackColor = ThemeManager.CurrentTheme.BackGround;
				outerContainer.Controls.Add(innerContainer);

				int innerTop = MenuManager.ItemExtraMargin;
				foreach (MenuItemBase mib in this.menuItems)
				{
					innerTop += mib.RenderOnControl(innerContainer, innerTop);
					innerTop += MenuManager.ItemMargin;
				}

				outerContainer.Height += innerTop - MenuManager.ItemMargin
					+ MenuManager.ItemExtraMargin;

				this.selectionBox = new Panel();
				this.selectionBox.Width = innerContainer.Width - 8;
				this.selectionBox.Left = 4;
				this.selectionBox.Height = MenuManager.ItemHeight + 5;
				this.selectionBox.BackColor = ThemeManager.CurrentTheme.HeaderLight;
				this.selectionBox.Anchor = AnchorStyles.Top | AnchorStyles.Left
					| AnchorStyles.Right;
				this.selectionBox.Visible = false;

				innerContainer.Controls.Add(selectionBox);
			}

			Panel borderOne = new Panel();
			borderOne.Height = 1;
			borderOne.Dock = DockStyle.Top;
			borderOne.BackColor = ThemeManager.CurrentTheme.Dark;
			outerContainer.Controls.Add(borderOne);

			Panel headerContainer = new Panel();
			headerContainer.Height = MenuManager.HeaderHeight;
			headerContainer.Dock = DockStyle.Top;
			headerContainer.BackColor = ThemeManager.CurrentTheme.HeaderLight;
			headerContainer.DockPadding.All = 2;
			outerContainer.Controls.Add(headerContainer);

			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.Text = text;
			label.ForeColor = ThemeManager.CurrentTheme.Dark;
			Font f = new Font(c.Font.FontFamily, MenuManager.HeaderFontSize, FontStyle.Bold);
			label.Font = f;
			label.Disposed += new EventHandler(LabelDisposed);

			headerContainer.Controls.Add(label);

			pnlExpandButton = new PictureBox();
			pnlExpandButton.Width = MenuManager.HeaderHeight - 4;
			pnlExpandButton.BackColor = ThemeManager.CurrentTheme.HeaderLight;
			pnlExpandButton.Dock = DockStyle.Left;
			pnlExpandButton.SizeMode = PictureBoxSizeMode.CenterImage;
			pnlExpandButton.Image = menuManager.DownImage;
			if (expanded)
			{
				pnlExpandButton.Image = menuManager.UpImage;
			}
			else
			{
				pnlExpandButton.Image = menuManager.DownImage;
			}

			EventHandler eh = new EventHandler(ExpandClick);
			pnlExpandButton.Click += eh;
			label.Click  += eh;
			headerContainer.Click += eh;

			headerContainer.Controls.Add(pnlExpandButton);

			c.Controls.Add(outerContainer);

			return outerContainer.Height;
		}

		/// <summary>
		/// Releases the header font of a disposed label.
		/// </summary>
		private void LabelDisposed(object sender, EventArgs e)
		{
			((Control)sender).Font.Dispose();
		}

		/// <summary>
		/// Toggles between the expanded and the collapsed state.
		/// </summary>
		/// <param name="sender">sends value as usual</param>
		/// <param name="e">sends value as usual</param>
		private void ExpandClick(object sender, EventArgs e)
		{
			if (expanded)
			{
				Collapse();
			}
			else
			{
				Expand();
			}
		}
	}

	/// <summary>
	/// Base class for the entries of a menu box.
	/// </summary>
	public abstract class MenuItemBase
	{
		private MenuBox owner;

		/// <summary>
		/// Gets or sets the menu box holding the entry.
		/// </summary>
		public MenuBox Owner
		{
			get
			{
				return owner;
			}
			set 
			{
				owner = value;
			}
		}

		private bool enabled = true;

		/// <summary>
		/// Enables or disables the object.
		/// </summary>
		public virtual bool Enabled
		{
			get
			{
				return this.enabled;
			}
			set
			{
				this.enabled = value;
			}
		}

		public abstract int RenderOnControl(Control c, int top);
	}

	/// <summary>
	/// A clickable entry of a menu box.
	/// </summary>
	public class MenuItem : MenuItemBase
	{
		private string text;
		private string name;
		private EventHandler menuItemClicked;
		private int top;
		private MenuItemImageLink itm;
		private string helpText;
		private bool hideSelection;
		private IHelpProvider helpProvider;



		/// <summary>
		/// Creates a new MenuItem.
		/// </summary>
		/// <param name="name">Name of the menu item. Can be used if you want to retreive the item later on.</param>
		/// <param name="text">Text for the menu item.</param>
		/// <param name="menuItemClicked">Event handler to be called when the menu item is clicked.</param>
		/// <param name="helpProvider">Provider showing the help text.</param>
		/// <param name="helpText">Text shown as helptext when hovering over the menu item.</param>
		public MenuItem(string name, string text, EventHandler menuItemClicked, IHelpProvider helpProvider, string helpText) : this(name, text, menuItemClicked, helpProvider, helpText, false)
		{
		}

		/// <summary>
		/// Creates a new MenuItem.
		/// </summary>
		/// <param name="name">Name of the menu item. Can be used if you want to retreive the item later on.</param>
		/// <param name="text">Text for the menu item.</param>
		/// <param name="menuItemClicked">Event handler to be called when the menu item is clicked.</param>
		/// <param name="helpProvider">Provider showing the help text.</param>
		/// <param name="helpText">Text shown as helptext when hovering over the menu item.</param>
		/// <param name="hideSelection">Determines whether the item can be "selected". Use for items that are actions.</param>
		public MenuItem(string name, string text, EventHandler menuItemClicked, IHelpProvider helpProvider, string helpText,bool hideSelection)
		{
			this.name = name;
			this.text = text;
			this.menuItemClicked = menuItemClicked;
			this.helpText = helpText;
			this.helpProvider = helpProvider;
			this.hideSelection = hideSelection;
		}

		/// <summary>
		/// Gets the name of the menu item.
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
		}

		/// <summary>
		/// Gets whether the item is never shown as selected.
		/// </summary>
		public bool HideSelection
		{
			get
			{
				return hideSelection;
			}
		}

		/// <summary>
		/// Highlights the item.
		/// </summary>
		public void Select()
		{
			itm.BackColor = ThemeManager.CurrentTheme.HeaderLight;
		}

		/// <summary>
		/// Enables or disables the rendered link of the item.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
				if (itm != null)
				{
					itm.Enabled = value;
				}
			}
		}

		/// <summary>
		/// Removes the highlight of the item.
		/// </summary>
		public void Deselect()
		{
			if (ThemeManager.CurrentTheme != null && itm != null)
			{
				itm.BackColor = ThemeManager.CurrentTheme.BackGround;
			}
		}

		/// <summary>
		/// Gets or sets the vertical position of the rendered item.
		/// </summary>
		public int Top
		{
			get
			{
				return this.top;
			}
			set
			{
				top = value;
			}
		}

		/// <summary>
		/// Renders the item on a control.
		/// </summary>
		/// <param name="c">Control to render on</param>
		/// <param name="top">Vertical position of the item</param>
		/// <returns>The height of the rendered item</returns>
		public override int RenderOnControl(Control c, int top)
		{
			itm = new MenuItemImageLink();
			itm.Text = text;
			itm.Top = top;
			itm.Left = MenuManager.ItemExtraMargin;
			itm.Height = MenuManager.ItemHeight;
			itm.Width = c.Width - itm.Left;
			itm.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			itm.LinkColor = ThemeManager.CurrentTheme.Dark;
			itm.Click += menuItemClicked;
			itm.MenuItem = this;
			itm.Enabled = base.Enabled;
			this.Top = itm.Top;

			// Add the help text to the hlpProvider that shows the 
			//  popup-helptexts
			if (helpProvider != null)
			{
				helpProvider.SetHelpText(itm, helpText);
			}

			c.Controls.Add(itm);

			return itm.Height;
		}
	}

}
