using System;
using System.Collections;

namespace Autodesk.AutoCAD.CalculatorUI
{
	/// <summary>
	/// What the calculator shows, one for the program
	/// </summary>
	public class AcCalcUIData
	{
		public AcCalcVariablesData VarData = new AcCalcVariablesData();
	}

	/// <summary>
	/// Data of a group; its name titles the group's header
	/// </summary>
	public class AcCalcGroupData
	{
		public string mName;
	}

	public class AcCalcVariableGroupData : AcCalcGroupData
	{
		public int mMinHeight;
		public AcCalcVariablesData mVarData;
	}

	public class AcCalcVarItem
	{
		public enum varType
		{
			constant,
			function,
		}

		public string mName;
		public string msValue;
		public string msDescription;
		public varType msType;
	}

	public class AcCalcVarCat
	{
		public string mName;
		public string msDescription;
		public bool CLIDefined;
		public ArrayList mVarItems = new ArrayList();
	}

	/// <summary>
	/// The variables by category
	/// </summary>
	public class AcCalcVariablesData
	{
		public ArrayList mVarCategories = new ArrayList();

		/// <summary>
		/// Find a category by its name or by the text the tree shows for it
		/// </summary>
		/// <returns>null if there is no such category</returns>
		public AcCalcVarCat FindCategory(string sName)
		{
			foreach (AcCalcVarCat cat in mVarCategories)
			{
				if (cat.mName == sName || ResHandler.GetResStringByName(cat.mName) == sName)
					return cat;
			}
			return null;
		}

		/// <summary>
		/// Find a variable by its name in any category
		/// </summary>
		/// <returns>null if there is no such variable</returns>
		public AcCalcVarItem FindVariable(string sName, out AcCalcVarCat varCat)
		{
			foreach (AcCalcVarCat cat in mVarCategories)
			{
				foreach (AcCalcVarItem item in cat.mVarItems)
				{
					varCat = cat;
					if (item.mName == sName)
						return item;
				}
			}
			varCat = null;
			return null;
		}

		/// <summary>
		/// Add a variable to a category, made if it is missing
		/// </summary>
		/// <returns>false if a variable with that name exists</returns>
		public bool AddVarToData(AcCalcVarItem item, string sCatName)
		{
			AcCalcVarCat cat;
			if (FindVariable(item.mName, out cat) != null)
				return false;

			cat = FindCategory(sCatName);
			if (cat == null)
			{
				cat = new AcCalcVarCat();
				cat.mName = sCatName;
				mVarCategories.Add(cat);
			}
			cat.mVarItems.Add(item);
			return true;
		}

		/// <summary>
		/// Copy value, type and description into the variable of the same name
		/// </summary>
		/// <returns>false if there is no such variable</returns>
		public bool ChangeVarInData(AcCalcVarItem item)
		{
			AcCalcVarCat cat;
			AcCalcVarItem existing = FindVariable(item.mName, out cat);
			if (existing == null)
				return false;

			existing.msValue       = item.msValue;
			existing.msType        = item.msType;
			existing.msDescription = item.msDescription;
			return true;
		}

		public bool CategoryEmpty(string sName)
		{
			AcCalcVarCat cat = FindCategory(sName);
			return cat == null || cat.mVarItems.Count == 0;
		}
	}
}
