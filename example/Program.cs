using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.CalculatorUI;
using Autodesk.AutoCAD.CalculatorUI.CalculatorControl;

/// <summary>
/// Does AutoCAD's part: gives the calculator its sample variables and opens the QuickCalc palette
/// </summary>
static class Program
{
	[STAThread]
	static void Main()
	{
		AcCalcVarItem phi = new AcCalcVarItem();
		phi.mName   = "Phi";
		phi.msValue = "1.61803398874989";
		AcCalcCalcCtrl.UIData.VarData.AddVarToData(phi, "#Sample variables");

		AcCalcVarItem dee = new AcCalcVarItem();
		dee.mName   = "dee";
		dee.msValue = "dist(end,end)";
		dee.msType  = AcCalcVarItem.varType.function;
		AcCalcCalcCtrl.UIData.VarData.AddVarToData(dee, "#Sample variables");

		Application.Run(new CalculatorESW());
	}
}
