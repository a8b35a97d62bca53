// Stand-in for AutoCAD's AdWindows (palette themes, scaling, tooltips): only what QuickCalc calls.
// WPF is absent under Mono, so theme colours are System.Drawing colours.
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Windows.Palettes;
using Autodesk.Windows.Themes;

namespace Autodesk.Windows
{
	public static class ThemeManager
	{
		public static readonly PaletteSettings PaletteSettings = new PaletteSettings();
	}

	public class PaletteSettings
	{
		// AutoCAD starts with its dark theme
		private PaletteTheme mCurrentTheme = new PaletteTheme(Color.FromArgb(59, 68, 83));

		public event EventHandler CurrentThemeChanged;

		public PaletteTheme CurrentTheme
		{
			get { return mCurrentTheme; }
			set
			{
				mCurrentTheme = value;
				if (CurrentThemeChanged != null)
					CurrentThemeChanged(this, EventArgs.Empty);
			}
		}
	}
}

namespace Autodesk.Windows.Themes
{
	public class PaletteTheme
	{
		public Color PaletteTextActiveColor;
		public Color PaletteTabBackgroundColor;
		public Color TreeControlLineColor;

		/// <summary>
		/// A theme worked out from its overall colour: light text on a dark one, dark text on a light one
		/// </summary>
		public PaletteTheme(Color overall)
		{
			bool bDark = overall.GetBrightness() < 0.5f;
			PaletteTextActiveColor    = bDark ? Color.WhiteSmoke : Color.Black;
			PaletteTabBackgroundColor = bDark ? ControlPaint.Dark(overall, 0.1f) : ControlPaint.LightLight(overall);
			TreeControlLineColor      = bDark ? ControlPaint.Light(overall) : ControlPaint.Dark(overall);
		}
	}
}

namespace Autodesk.Windows.Palettes
{
	public static class PaletteThemeDefaults
	{
		public static readonly Color LightOverallColor = Color.FromArgb(217, 221, 228);
	}
}

namespace Autodesk.Windows.Forms
{
	public struct ScaleFactor2D
	{
		public float X;
		public float Y;

		public Size Scale(Size size)
		{
			return new Size((int)Math.Round(size.Width * X), (int)Math.Round(size.Height * Y));
		}
	}

	public static class ScaleExtensions
	{
		public static ScaleFactor2D ToScaleFactor2D(this SizeF factor)
		{
			return new ScaleFactor2D { X = factor.Width, Y = factor.Height };
		}

		/// <summary>
		/// The control's DPI against the 96 DPI that images are drawn for
		/// </summary>
		public static ScaleFactor2D GetAbsoluteScaleFactor(this Control control)
		{
			using (Graphics graphics = control.CreateGraphics())
			{
				return new SizeF(graphics.DpiX / 96f, graphics.DpiY / 96f).ToScaleFactor2D();
			}
		}

		public static void EnableAutoScale(this ImageList images, Control control)
		{
			images.ImageSize = control.GetAbsoluteScaleFactor().Scale(images.ImageSize);
		}
	}
}

namespace Autodesk.Internal.Windows
{
	/// <summary>
	/// Tooltips of a tree's nodes
	/// </summary>
	public class ControlToolTip
	{
		public void SetToolTipForChildItems(TreeView tree)
		{
			tree.ShowNodeToolTips = true;
		}

		public void SetToolTip(TreeNode node, string text)
		{
			node.ToolTipText = text;
		}

		public void SetToolTip(TreeNode node)
		{
			node.ToolTipText = "";
		}
	}
}
