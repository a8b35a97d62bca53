// Stand-in for AutoCAD's managed API: only what QuickCalc calls, so that it runs without AutoCAD.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.ApplicationServices
{
	public static class Application
	{
		/// <summary>
		/// Shows a dialog modally, as AutoCAD does for its plug-ins
		/// </summary>
		public static DialogResult ShowModalDialog(IntPtr owner, Form form)
		{
			return form.ShowDialog();
		}
	}
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static class Application
	{
		/// <summary>
		/// AutoCAD's main window: here the program's main form
		/// </summary>
		public static Form MainWindow
		{
			get { return System.Windows.Forms.Application.OpenForms[0]; }
		}
	}
}

namespace Autodesk.AutoCAD.Internal
{
	public static class ResourceUtil
	{
		public static string FormatByLocale(string format, object arg)
		{
			return string.Format(CultureInfo.CurrentCulture, format, arg);
		}
	}
}
