/*
 * Opens a 300 by 480 QuickCalc window filled by one calculator control; passing this window as
 * host makes the control follow palette theme changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.CalculatorUI.CalculatorControl;

namespace Autodesk.AutoCAD.CalculatorUI
{
	/// <summary>
	/// The QuickCalc palette window that AutoCAD opens
	/// </summary>
	public class CalculatorESW : Form
	{
		public CalculatorESW()
		{
			Text       = "QuickCalc";
			ClientSize = new Size(300, 480);

			AcCalcCalcCtrl calcCtrl = new AcCalcCalcCtrl(this);
			calcCtrl.Dock = DockStyle.Fill;
			Controls.Add(calcCtrl);
		}
	}
}
