using System;
using System.Windows.Forms;
using System.Drawing;
using DalnoVik.Diagnostics;

namespace DalnoVik.Gui
{
	#region Gradient
	/// <summary>
	/// Provides drawing of a gradient pattern.
	/// </summary>
	public sealed class Gradient
	{
		private Gradient()
		{
		}

		/// <summary>
		/// Will draw a gradient pattern in the specified control.
		/// </summary>
		/// <param name="color1">Start color.</param>
		/// <param name="color2">Finish color.</param>
		/// <param name="angle">The "incline" of the gradient.</param>
		/// <param name="g">The graphics of where to paint.</param>
		public static void DrawOnControl(Control c, Color color1, Color color2,
			int angle, Graphics g)
		{
			if(c != null && c.Visible && c.Height > 0 && c.Width > 0)
			{
				Object syncObject = c;
				System.Threading.Monitor.Enter(syncObject);
				try
				{
					Rectangle controlRect = new Rectangle(0, 0, c.Width, c.Height);
					using (System.Drawing.Drawing2D.LinearGradientBrush gb =
						new System.Drawing.Drawing2D.LinearGradientBrush(
						controlRect, color1, color2, angle))
					{
						g.FillRectangle(gb, 0, 0, c.Width, c.Height);
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(syncObject);
				}
			}
		}
	}
	#endregion Gradient
}
