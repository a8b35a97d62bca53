using System;
using System.Drawing;
using System.Resources;

namespace Autodesk.AutoCAD.CalculatorUI
{
	/// <summary>
	/// The texts the calculator shows
	/// </summary>
	public static class ResHandler
	{
		private static ResourceManager mStrings = new ResourceManager("Autodesk.AutoCAD.CalculatorUI.Strings", typeof(ResHandler).Assembly);

		/// <summary>
		/// A '#' key's text from the strings resource, else the key without '#'; any other text as it is
		/// </summary>
		public static string GetResStringByName(string sName)
		{
			if (sName == null || !sName.StartsWith("#"))
				return sName;

			return mStrings.GetString(sName) ?? sName.Substring(1);
		}
	}

	/// <summary>
	/// The calculator's images; one set serves both themes
	/// </summary>
	public static class GlobalResources
	{
		public static object GetObject(string sName, bool bThemed)
		{
			return new Bitmap(typeof(GlobalResources).Assembly.GetManifestResourceStream(sName + ".png"));
		}
	}

	public static class AcCalcTheme
	{
		/// <summary>
		/// The theme's colours are already System.Drawing colours
		/// </summary>
		public static Color FromMediaColor(Color color)
		{
			return color;
		}
	}
}
