namespace DalnoVik.Gui
{
	using System;
	using System.Drawing;
	using System.Windows;
	using System.Collections.Generic;
	using System.Runtime.CompilerServices;
	using Microsoft.Win32;



	/// <summary>
	/// Manages GUI themes allowing for easy change of color design and listens to theme changes.
	/// </summary>
	public class ThemeManager
	{
		/// <summary>
		/// The available themes for the application.
		/// </summary>
		static List<Theme> themes;

		/// <summary>
		/// Reference to the currently loaded theme.
		/// </summary>
		static Theme currentTheme;

		/// <summary>
		/// Handlers notified when the theme changes.
		/// </summary>
		static ThemeChangedDelegate ThemeChangedEventHandler;

		static ThemeManager()
		{
			themes = new List<Theme>();
			themes.Add(new Theme("Color me green", Color.FromArgb(170, 197, 143), Color.FromArgb(227, 232, 196), Color.FromArgb(245, 255, 230), Color.FromArgb(247, 255, 235), Color.FromArgb(61, 81, 55)));
			themes.Add(new Theme("I feel blue", Color.FromArgb(157, 165, 197), Color.FromArgb(218, 218, 230), Color.FromArgb(239, 239, 247), Color.FromArgb(245, 245, 253), Color.FromArgb(50, 51, 85)));
			themes.Add(new Theme("Steel", Color.FromArgb(100, 110, 124), Color.FromArgb(168, 168, 182), Color.FromArgb(226, 226, 230), Color.FromArgb(250, 250, 255), Color.FromArgb(20, 20, 40)));
			themes.Add(new Theme("Smog", Color.FromArgb(120, 120, 120), Color.FromArgb(188, 186, 186), Color.FromArgb(228, 226, 226), Color.FromArgb(254, 252, 252), Color.FromArgb(20, 20, 20)));
		}

		public static event ThemeChangedDelegate ThemeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				ThemeChangedEventHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				ThemeChangedEventHandler -= value;
			}
		}


		/// <summary>
		/// Get the default theme.
		/// </summary>
		public static Theme DefaultTheme
		{
			get
			{
				// Color me green
				return themes[0];
			}
		}

		/// <summary>
		/// Returnes the current theme object. If no current theme is set, the
		/// one found in the registry will be used.
		/// </summary>
		public static Theme CurrentTheme
		{
			get
			{
				if (ThemeManager.currentTheme == null)
				{
					LoadThemeFromRegistry();
				}
				return ThemeManager.currentTheme;
			}
			set
			{
				ThemeManager.currentTheme = value;
				if (ThemeChangedEventHandler != null)
				{
					ThemeChangedEventHandler(value);
				}
				GuiPersistance.SaveValue("ThemeName", value.Name);
			}
		}

		/// <summary>
		/// Get the list of available themes.
		/// </summary>
		public static List<Theme> Themes
		{
			get
			{
				return ThemeManager.themes;
			}
		}

		/// <summary>
		/// Loads the current theme from the registry.
		/// </summary>
		private static void LoadThemeFromRegistry()
		{
			string themeName = (string)GuiPersistance.LoadValue("ThemeName", "");
			if (themeName != "")
			{
				ThemeManager.currentTheme = GetThemeByName(themeName);
			}

			if (ThemeManager.currentTheme == null)
			{
				ThemeManager.currentTheme = DefaultTheme;
			}
		}

		/// <summary>
		/// Initializes the Theme Manager by loading the current theme from the registry
		/// and informing registered Theme listeners about it.
		/// </summary>
		public static void Initialize()
		{
			LoadThemeFromRegistry();
			if (ThemeChangedEventHandler != null)
			{
				ThemeChangedEventHandler(CurrentTheme);
			}
		}


		/// <summary>
		/// Loads an available theme by its name.
		/// </summary>
		/// <param name="name">Name of theme.</param>
		/// <returns>The specified theme, or null if not found.</returns>
		public static Theme GetThemeByName(string name)
		{
			foreach (Theme t in themes)
			{
				if (name == t.Name)
				{
					return t;
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the theme following the current theme.
		/// </summary>
		/// <returns>The theme following the current theme. If the current theme is the last in the list of themes, the first theme is returned.</returns>
		public static Theme GetNextTheme()
		{
			return GetNextTheme(CurrentTheme);
		}

		/// <summary>
		/// Finds the theme proceding the current theme.
		/// </summary>
		/// <returns>The theme proceding the current theme. If the current theme is the first in the list of themes, the last theme is returned.</returns>
		public static Theme GetPreviousTheme()
		{
			return GetPreviousTheme(CurrentTheme);
		}

		/// <summary>
		/// Finds the theme following <see cref="currentTheme"/>
		/// </summary>
		/// <returns>The theme following <see cref="currentTheme"/>. If <see cref="currentTheme"/> is the last in the list of themes, the first theme is returned.</returns>
		public static Theme GetNextTheme(Theme currentTheme)
		{
			int i = 0;
			foreach (Theme theme in themes)
			{
				if (currentTheme == theme)
				{
					break;
				}
				i++;
			}
			if (i >= themes.Count)
			{
				i = 0;
			}
			i = (i + 1) % themes.Count;
			return themes[i];
		}

		/// <summary>
		/// Finds the theme proceding <see cref="currentTheme"/>
		/// </summary>
		/// <returns>The theme proceding <see cref="currentTheme"/>. If <see cref="currentTheme"/> is the first in the list of themes, the last theme is returned.</returns>
		public static Theme GetPreviousTheme(Theme currentTheme)
		{
			int i = 0;
			foreach (Theme theme in themes)
			{
				if (currentTheme == theme)
				{
					break;
				}
				i++;
			}
			if (i >= themes.Count)
			{
				i = 0;
			}
			if (i == 0)
			{
				i = themes.Count - 1;
			}
			else
			{
				i = i - 1;
			}
			return themes[i];
		}
	}
}
