using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Windows;

namespace Autodesk.AutoCAD.CalculatorUI.CalculatorControl
{
	public enum ExpressionType
	{
		Operand,
	}

	/// <summary>
	/// The calculator: its groups, the splitter, the history and the input field, top to bottom
	/// </summary>
	public class AcCalcCalcCtrl : UserControl
	{
		public static AcCalcUIData UIData = new AcCalcUIData();

		private const int MinimumHeight = 40;	// of the groups above the splitter and of the history below

		private Form mHost;
		private ListBox mHistory;
		private TextBox mInput;
		private GroupsPane mGroupsPane;
		private CalculatorSplitter mSplitter;

		public AcCalcCalcCtrl(Form host)
		{
			mHost = host;

			mHistory = new ListBox();
			mInput = new TextBox();
			mInput.Dock = DockStyle.Bottom;
			mGroupsPane = new GroupsPane(this);
			mGroupsPane.Height = 240;

			Controls.Add(mHistory);
			Controls.Add(mGroupsPane);
			Controls.Add(mInput);
			mSplitter = new CalculatorSplitter(mGroupsPane, mHistory);

			VariableGroupCtrl varGroup = new VariableGroupCtrl(mGroupsPane);
			mGroupsPane.Controls.Add(varGroup);

			AcCalcVariableGroupData varData = new AcCalcVariableGroupData();
			varData.mName      = "#Variables";
			varData.mMinHeight = 60;
			varData.mVarData   = UIData.VarData;
			varGroup.Populate(varData);

			if (host is CalculatorESW)
			{
				ThemeManager.PaletteSettings.CurrentThemeChanged += new EventHandler(HostThemeChanged);
				HostThemeChanged(this, EventArgs.Empty);
			}
		}

		protected override void Dispose(bool disposing)
		{
			ThemeManager.PaletteSettings.CurrentThemeChanged -= new EventHandler(HostThemeChanged);
			base.Dispose(disposing);
		}

		private void HostThemeChanged(object sender, EventArgs e)
		{
			foreach (GroupControl group in mGroupsPane.Controls.OfType<GroupControl>())
			{
				group.ThemeChanged(null);
			}
		}

		/// <summary>
		/// The window the calculator sits in
		/// </summary>
		public Form Host
		{
			get { return mHost; }
		}

		public bool CategoryExists(string sName)
		{
			return UIData.VarData.FindCategory(sName) != null;
		}

		public bool VariableExists(string sName)
		{
			AcCalcVarCat cat;
			return UIData.VarData.FindVariable(sName, out cat) != null;
		}

		public ArrayList GetVariableCategories()
		{
			ArrayList names = new ArrayList();
			foreach (AcCalcVarCat cat in UIData.VarData.mVarCategories)
			{
				names.Add(cat.mName);
			}
			return names;
		}

		public bool UIAddedGlobal(ref AcCalcVarItem item, string sCatName)
		{
			return UIData.VarData.AddVarToData(item, sCatName);
		}

		public bool UIRemovedGlobal(string sName)
		{
			AcCalcVarCat cat;
			AcCalcVarItem item = UIData.VarData.FindVariable(sName, out cat);
			if (item == null)
				return false;

			cat.mVarItems.Remove(item);
			return true;
		}

		public void UIAddedCategory(string sName)
		{
			AcCalcVarCat cat = new AcCalcVarCat();
			cat.mName = sName;
			UIData.VarData.mVarCategories.Add(cat);
		}

		/// <summary>
		/// Remove a category with its variables
		/// </summary>
		public void UIDeletedCategory(string sName)
		{
			UIData.VarData.mVarCategories.Remove(UIData.VarData.FindCategory(sName));
		}

		public void UIChangedCategoryName(string sOldName, string sNewName)
		{
			AcCalcVarCat cat = UIData.VarData.FindCategory(sOldName);
			if (cat != null)
				cat.mName = sNewName;
		}

		/// <summary>
		/// The edited category takes the place of the one of its name, keeping its variables
		/// </summary>
		public void UIEditedCategory(AcCalcVarCat cat)
		{
			int nIndex = UIData.VarData.mVarCategories.IndexOf(UIData.VarData.FindCategory(cat.mName));
			if (nIndex < 0)
				return;

			cat.mVarItems = ((AcCalcVarCat)UIData.VarData.mVarCategories[nIndex]).mVarItems;
			UIData.VarData.mVarCategories[nIndex] = cat;
		}

		/// <summary>
		/// Compute an expression into a constant
		/// </summary>
		/// <returns>the constant, or null after telling why the expression failed</returns>
		public AcCalcVarItem EvaluateVariable(string sName, string sExpression)
		{
			try
			{
				AcCalcVarItem item = new AcCalcVarItem();
				item.mName   = sName;
				item.msType  = AcCalcVarItem.varType.constant;
				item.msValue = Convert.ToString(new DataTable().Compute(sExpression, null), CultureInfo.InvariantCulture);
				return item;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, ResHandler.GetResStringByName("#Invalid Expression"));
				return null;
			}
		}

		/// <summary>
		/// Insert into the input field at the caret
		/// </summary>
		public void ApplyToInputField(string sText, ExpressionType type)
		{
			mInput.SelectedText = sText;
		}

		/// <summary>
		/// Where the history splitter may go for a wanted position: the groups above it and the history
		/// below it keep their minimum height
		/// </summary>
		/// <returns>the allowed position, 0 when there is no room for both</returns>
		public int HistoryResizeAmount(int y)
		{
			int nMax = ClientSize.Height - mInput.Height - mSplitter.Height - MinimumHeight;
			if (nMax < MinimumHeight)
				return 0;

			return Math.Max(MinimumHeight, Math.Min(y, nMax));
		}

		/// <summary>
		/// After the splitter moved, keep the groups within the splitter's limits
		/// </summary>
		public void UpdateControlSizes()
		{
			int nHeight = HistoryResizeAmount(mGroupsPane.Height);
			if (nHeight > 0)
				mGroupsPane.Height = nHeight;
		}
	}
}
