using System;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.CalculatorUI
{
	/// <summary>
	/// The tree of the Variables group
	/// </summary>
	public class VariableTreeControl : TreeView
	{
		/// <summary>
		/// Fit the height to the nodes shown, not below the minimum size
		/// </summary>
		public void AutoHeight()
		{
			Height = Math.Max(MinimumSize.Height, CountShownNodes(Nodes) * ItemHeight + 4);
		}

		private static int CountShownNodes(TreeNodeCollection nodes)
		{
			int nCount = 0;
			foreach (TreeNode node in nodes)
			{
				nCount += 1 + (node.IsExpanded ? CountShownNodes(node.Nodes) : 0);
			}
			return nCount;
		}
	}
}
