/*
 * Groups a named set of interface colours into one serializable object, and its ToString returns
 * the name so list controls display each theme by name.
 */
using System;
using System.Drawing;

namespace DalnoVik.Gui
{
	[Serializable]
	public class Theme
	{
		public string Name;
		public Color HeaderLight;
		public Color Header;
		public Color BackGroundLight;
		public Color BackGround;
		public Color Dark;
		
		/// <summary>
		/// Arguments take each base colour before its light variant, which is the reverse of the
		/// field order, so callers must watch the argument positions.
		/// </summary>
		public Theme(string name, Color header, Color headerLight, Color backGround, Color backGroundLight, Color dark)
		{
			Name = name;
			HeaderLight = headerLight;
			Header = header;
			BackGroundLight = backGroundLight;
			BackGround = backGround;
			Dark = dark;
		}

		public override string ToString()
		{
			return Name;
		}
	}



}
