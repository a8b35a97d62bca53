using System;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.CalculatorUI
{
 	public class CalculatorSplitter : System.Windows.Forms.Splitter
	{

		public CalculatorSplitter(Control control1, Control control2)
		{
			Control parent = control1.Parent;
			// Both controls must share one parent; otherwise the splitter is never added and
			// neither control is re-docked.
			if (parent != control2.Parent)
				return;

			parent.SuspendLayout();
			//ensure that control2 (history) is behind control1
			if (parent.Controls.IndexOf(control2) > (parent.Controls.IndexOf(control1)))
			{
				// WinForms docks children from the highest index down, so index 0 is laid out last
				// and the Fill control takes whatever space the Top controls leave.
				parent.Controls.SetChildIndex(control2, 0);
			}
			//set controls to dock appropriately
			control2.Dock = DockStyle.Fill;
			control1.Dock = DockStyle.Top; 
			this.Dock = DockStyle.Top;
			this.Height = 3;
			this.Cursor = Cursors.HSplit;
			this.SplitterMoved += new SplitterEventHandler(SplitterLocationChanged);
			parent.Controls.Add(this);
			// At index 1 it is docked after control1 (higher index) and so sits just below it,
			// above the history.
			parent.Controls.SetChildIndex(this, 1);  //place splitter between controls
			parent.ResumeLayout();
		}

		//event can be used to restrict splitter from being moved
		protected override void OnSplitterMoving(SplitterEventArgs e) 
		{
            // A result of zero or less refuses the move: the base is not called, so no
            // SplitterMoving event is raised.
            int newMoveTo = 0;
            //query the parent (CalculatorControl) for valid sizes
             if ((newMoveTo = ((CalculatorControl.AcCalcCalcCtrl)Parent).HistoryResizeAmount(e.Y)) > 0) 
            {
                if (e.Y != newMoveTo)
                {
                    // The clamped position replaces both the drag position and the split position.
                    SplitterEventArgs newe= new
                        SplitterEventArgs(e.X,newMoveTo,e.SplitX,newMoveTo);
                    base.OnSplitterMoving(newe);
                }
                else
                    base.OnSplitterMoving(e);
                return; 
            }
			
		}
		//handle final size recalculation
		private void SplitterLocationChanged(object sender, SplitterEventArgs e)
		{
			((CalculatorControl.AcCalcCalcCtrl)Parent).UpdateControlSizes();
		}
 
	}
}
