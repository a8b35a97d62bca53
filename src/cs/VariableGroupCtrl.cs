using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.Windows;
using Autodesk.Windows.Forms;
using Autodesk.Windows.Themes;
using Autodesk.Windows.Palettes;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.Internal.Windows;
using Autodesk.AutoCAD;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.CalculatorUI
{
	/// <summary>
	/// A two-level tree: root nodes carry an AcCalcVarCat Tag and their children carry an
	/// AcCalcVarItem Tag. Rename, edit and delete cast Parent.Tag to AcCalcVarCat, so variables
	/// must never sit at root or deeper than one level. Changes go to CalcControl and to the group
	/// data, not only to the tree.
	/// </summary>
	public class VariableGroupCtrl : GroupControl
	{
		// RIGHT CLICK MENU CLASS VARS

		public enum RightClickMenuItems
		{
			eNone          = -1,
			eNewVariable   = 0,
			eNewCategory   = 1,

			/// <summary>
			/// Value 2 is skipped because the "-" separator occupies menu position 2, so each
			/// member's value equals the item's position in MenuItems. Both the Add calls and the
			/// index count in HandleMouseDown rely on this.
			/// </summary>
			eEdit          = 3,
			eRename        = 4,
			eDelete        = 5,
			eReturn        = 6,
		}

		// TREE CLASS VARS

		public enum TreeImageIndex
		{
			/// <summary>
			/// These are positions in mVarTree.ImageList. LoadImages adds the bitmaps in exactly
			/// this order.
			/// </summary>
			VariableTopImageIndex  = 0,
			VariableLeafImageIndex = 1,
			VariableLeafImageIndex2= 2,
			VariableCatImageIndex  = 3,
		}

		private VariableTreeControl mVarTree;
		private ControlToolTip mToolTip;
		private GroupControlHeaderButton mbtnNewVar;
		private GroupControlHeaderButton mbtnEditVar;
		private GroupControlHeaderButton mbtnDelVar;
		private GroupControlHeaderButton mbtnRetVar;
		private TreeNode mSelectedNode;
		private VariableDialog mVariableDialog;
		private CategoryDialog mCategoryDialog;
		private bool m_contextMenuIsUp;

		// CTOR

        public VariableGroupCtrl(GroupsPane parent)  : base(parent)
        {
        }

        public override Boolean Populate(AcCalcGroupData data)
		{
            if (!base.Populate(data))
                return false;

            // Only an exact AcCalcVariableGroupData is accepted; a derived type is rejected.
            if (data.GetType() != typeof(AcCalcVariableGroupData))
                return false;

            // get the variable data and store it in mtVarData
            AcCalcVariableGroupData varData = (AcCalcVariableGroupData)data;
            
			mVarTree = new VariableTreeControl();

			mVarTree.BorderStyle = BorderStyle.None;

			// Scrolling is off and the tree is docked at the top. Its height comes from
			// AutoHeight, so every path that adds or removes nodes calls AutoHeight afterwards.
			mVarTree.Dock		 = DockStyle.Top;
			mVarTree.HideSelection=false;
			mVarTree.Scrollable  = false;


            AddStyle(GroupControlStyles.GroupToolTips);

            // Add Hide button to group control header
            AddStyle(GroupControlStyles.AddVisibilitySetting);

            string sCtrlText;
			sCtrlText = "#New Variable...";
			sCtrlText = ResHandler.GetResStringByName(sCtrlText);
            mbtnNewVar = new GroupControlHeaderButton(null, sCtrlText);

            AddTitleButton(mbtnNewVar);

            mbtnNewVar.Click += new EventHandler(NewVariable);

			sCtrlText = "#Edit Variable...";
			sCtrlText = ResHandler.GetResStringByName(sCtrlText);
            mbtnEditVar = new GroupControlHeaderButton(null, sCtrlText);

            AddTitleButton(mbtnEditVar);

            mbtnEditVar.Click += new EventHandler(Edit);

			sCtrlText = "#Delete";
			sCtrlText = ResHandler.GetResStringByName(sCtrlText);
            mbtnDelVar = new GroupControlHeaderButton(null, sCtrlText);

            AddTitleButton(mbtnDelVar);

            mbtnDelVar.Click += new EventHandler(DeleteVariable);

			sCtrlText = "#Return Variable to Input Area";
			sCtrlText = ResHandler.GetResStringByName(sCtrlText);
            mbtnRetVar = new GroupControlHeaderButton(null, sCtrlText);

            AddTitleButton(mbtnRetVar);

            mbtnRetVar.Click += new EventHandler(ReturnVariable);

			mVarTree.AfterSelect += new TreeViewEventHandler(VarTree_AfterSelect);

			mVarTree.DoubleClick += new EventHandler(VarTree_DoubleClick);

			mVarTree.AfterLabelEdit += new NodeLabelEditEventHandler(VarTree_AfterLabelEdit);

			mVarTree.ImageList = new ImageList();
			mVarTree.ImageList.ColorDepth = ColorDepth.Depth32Bit;
			mVarTree.ImageList.EnableAutoScale(mParent.mParent);

            PaletteTheme Theme = null;

            // Only the CalculatorESW host follows the palette theme. Other hosts get a fixed light
            // theme, and ThemeChanged ignores them.
            if (CalcControl.Host is CalculatorESW)
            {
                Theme = ThemeManager.PaletteSettings.CurrentTheme;
            }
            else
            {
                Theme = new PaletteTheme(PaletteThemeDefaults.LightOverallColor);
            }

			mVarTree.ForeColor = AcCalcTheme.FromMediaColor(Theme.PaletteTextActiveColor);
			mVarTree.BackColor = AcCalcTheme.FromMediaColor(Theme.PaletteTabBackgroundColor);
			mVarTree.LineColor = AcCalcTheme.FromMediaColor(Theme.TreeControlLineColor);

            // This must run after the four buttons and the ImageList exist, because it assigns to
            // both.
            LoadImages(CalcControl.Host is CalculatorESW);

            mVarTree.ContextMenu = new ContextMenu();
            // right_click menu
			mVarTree.ContextMenu.MenuItems.Add((int)RightClickMenuItems.eNewVariable, new MenuItem(ResHandler.GetResStringByName("#New Variable..."), new EventHandler(NewVariable)));
			mVarTree.ContextMenu.MenuItems.Add((int)RightClickMenuItems.eNewCategory, new MenuItem(ResHandler.GetResStringByName("#New Category"), new EventHandler(NewCategory)));
			mVarTree.ContextMenu.MenuItems.Add("-");
			mVarTree.ContextMenu.MenuItems.Add((int)RightClickMenuItems.eEdit, new MenuItem(ResHandler.GetResStringByName("#Edit..."), new EventHandler(Edit)));
			mVarTree.ContextMenu.MenuItems.Add((int)RightClickMenuItems.eRename, new MenuItem(ResHandler.GetResStringByName("#Rename"), new EventHandler(Rename)));
			mVarTree.ContextMenu.MenuItems.Add((int)RightClickMenuItems.eDelete, new MenuItem(ResHandler.GetResStringByName("#Delete"), new EventHandler(DeleteVariable)));
			mVarTree.ContextMenu.MenuItems.Add((int)RightClickMenuItems.eReturn, new MenuItem(ResHandler.GetResStringByName("#Return to Input Area"), new EventHandler(ReturnVariable)));

			mVarTree.MouseDown += new MouseEventHandler(HandleMouseDown);

			// Only the height has a minimum; width 0 leaves the width free.
			mVarTree.MinimumSize = new Size(0, varData.mMinHeight);

            Controls.Add(mVarTree);

			// NOW GO AND GENERATE THE VARIABLE TREE BASED ON THE DATA
			if (varData.mVarData != null)
			{
				BuildVarTree(varData.mVarData);
			}
			mVarTree.AutoHeight();

			// Called only now because the buttons exist. With nothing selected, only New can be
			// enabled.
			OnUpdateTitleBar();

			return true;
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // One size, computed from the New button's current bitmap, is applied to all four
            // buttons. Each call rescales the already-scaled bitmap, so factors multiply across
            // calls: for example, 16 px scaled by 1.5 gives 24, and a second call at 1.5 gives 36.
            Size size = factor.ToScaleFactor2D().Scale(mbtnNewVar.Bitmap.Size);
            mbtnNewVar.Bitmap = new Bitmap(mbtnNewVar.Bitmap, size);
            mbtnEditVar.Bitmap = new Bitmap(mbtnEditVar.Bitmap, size);
            mbtnDelVar.Bitmap = new Bitmap(mbtnDelVar.Bitmap, size);
            mbtnRetVar.Bitmap = new Bitmap(mbtnRetVar.Bitmap, size);

            base.ScaleControl(factor, specified);

            // The height is recomputed after the base scaling, so rows use the scaled size.
            mVarTree.AutoHeight();
        }

		/// <summary>
		/// Build up a visual tree based on the Variable Data
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool  BuildVarTree(AcCalcVariablesData data)
		{
			if (data == null)
			{
                return false;
			}

			// The tree is rebuilt from scratch. The lookups below match Tags by reference, so a
			// category or item object listed twice yields a single node.
			mVarTree.Nodes.Clear();

			foreach (AcCalcVarCat cat in data.mVarCategories)
			{
				TreeNode catNode = null;
				foreach (TreeNode node in mVarTree.Nodes)
				{
					if (node.Tag == cat)
						catNode = node;
				}

				if (catNode == null)
				{
					// CLI variables get created on demand
					if (cat.CLIDefined == false || cat.mVarItems.Count > 0)
					{
                        // The display text goes through the resource lookup, so it can differ from
                        // cat.mName.
                        catNode = new TreeNode(ResHandler.GetResStringByName(cat.mName));
						catNode.Tag = cat;
						catNode.ImageIndex = (int)TreeImageIndex.VariableTopImageIndex;

						mVarTree.Nodes.Add(catNode);

						catNode.ExpandAll();
						UpdateDetails(catNode);
					}
				}

				if (catNode != null && cat.mVarItems != null)
				{
					foreach (AcCalcVarItem global in cat.mVarItems)
					{
						// look for this variable first
						TreeNode varNode = null;
						foreach (TreeNode node in catNode.Nodes)
						{
							if (node.Tag == global)
								varNode = node;
						}

						// not there yet, build up a node for this variable
						if (varNode == null)
						{
							varNode = new TreeNode(global.mName);
							varNode.Tag = global;

							int imageIndex = (global.msType == AcCalcVarItem.varType.function ?
								(int)TreeImageIndex.VariableLeafImageIndex : (int)TreeImageIndex.VariableLeafImageIndex2);

							varNode.ImageIndex = varNode.SelectedImageIndex = imageIndex;

							// add to category
							catNode.Nodes.Add(varNode);
							// Expanding again after each child keeps the category open. The
							// earlier ExpandAll ran while the category still had no children.
							catNode.ExpandAll();
						}

						UpdateDetails(varNode);
					} // foreach (AcCalcVarItem global in cat.mVarItems)
				} // if (catNode != null && cat.mVarItems != null)

			} // foreach (AcCalcVarCat cat in data.mVarCategories)

            return true;
		}

		/// <summary>
		/// Add one variable into the tree
		/// </summary>
		/// <param name="newItem"></param>
        public void AddNodeToVarTree(AcCalcVarItem newItem, string sCatName, bool bSelect)
		{
			if (newItem.mName == null)
			{
                return;
			}

			// Categories may be stored under their "#" resource key, so both the plain and the
			// "#"-prefixed name are accepted as a match.
			string sDefCatName = "#" + sCatName;

			TreeNode pParentCat = null;
			foreach (TreeNode node in mVarTree.Nodes)
			{
				AcCalcVarCat cat = (AcCalcVarCat)node.Tag;

				if (cat != null && cat.GetType() == typeof(AcCalcVarCat) && cat.mName != null && (cat.mName == sCatName || cat.mName == sDefCatName))
				{
					pParentCat = node;
					break;
				}
			}

			// did not find the category, lets search all variables to see if we already have the variable there
			if (pParentCat == null)
			{
				foreach (AcCalcVarCat cat in ((AcCalcVariableGroupData)mData).mVarData.mVarCategories)
				{
					if (cat.mVarItems.Contains(newItem))
					{
						pParentCat = new TreeNode(sCatName);
						pParentCat.Tag = cat;
						mVarTree.Nodes.Add(pParentCat);
						mVarTree.AutoHeight();
						break;
					}
				}
			}

			// okay, now add the new var to the category branch
			if (pParentCat != null)
			{
				TreeNode newNode = new TreeNode(newItem.mName);
				newNode.Tag      = newItem;

				int imageIndex   = (newItem.msType == AcCalcVarItem.varType.function ?
					(int)TreeImageIndex.VariableLeafImageIndex : (int)TreeImageIndex.VariableLeafImageIndex2);

				newNode.ImageIndex         = newNode.SelectedImageIndex = imageIndex;

				// add to category
				pParentCat.Nodes.Add(newNode);
				mVarTree.AutoHeight();

				// select it, so we will see it
				newNode.EnsureVisible();
				if (bSelect)
				{
					mSelectedNode = newNode;
					mVarTree.SelectedNode = newNode;
				}
			}
		}

        /// <summary>
        /// Go through the tree and make sure this variable will have its new value displayed
        /// </summary>
		/// <param name="item"></param>
        public void UpdateNodeInVarTree(AcCalcVarItem item)
        {
			foreach (TreeNode catNode in mVarTree.Nodes)
			{
                foreach (TreeNode varNode in catNode.Nodes)
                {
					// Nodes are matched by name, and only the selected node is refreshed. Other
					// nodes keep their current tooltip until they are selected.
					if (((AcCalcVarItem)varNode.Tag).mName == item.mName && mSelectedNode == varNode)
					{
						UpdateDetails(varNode);
						return;
					}
				}
			}
        }

		/// <summary>
		/// Check to see if a valid name is being used
		/// </summary>
		/// <param name="sName"></param>
		/// <returns>true if a valid name</returns>
		public bool ValidateVariableName(string sName)
		{
			bool bValid = true;
			// An empty name passes this check. AfterLabelEdit rejects it separately before calling
			// here. A failed check also shows a message box.
			if (sName.IndexOfAny(new char[]{'@', '.', ',', '!', '>', '"', '<', ' ', '~', '#', '$', '%', '^',
											'*', '(', ')', '-', '+', '=', ':', ';', '/', '\\', '?', '|', ']', '[', '}', '{', '\'' }) != -1)
			{
				bValid = false;

				MessageBox.Show(ResHandler.GetResStringByName("#Invalid name")+" ~!@#$%^ *()-+=:;\u0081E.<>/\\?|=[]{}\" ",
								ResHandler.GetResStringByName("#Invalid Name Title"));
			}
			return bValid;
		}

		/// <summary>
		/// Check to see if a valid category name is being used
		/// </summary>
		/// <param name="sName"></param>
		/// <returns>true if a valid category name</returns>
		public bool ValidateCategoryName(string sName)
		{
			bool bValid = true;
			// Categories reject a smaller set of characters than variables; spaces are allowed.
			if (sName.IndexOfAny(new char[]{'@', '.', ',', '!', '>', '"', '<'}) != -1)
			{
				bValid = false;

				MessageBox.Show(ResHandler.GetResStringByName("#Invalid Category name")+": '@','.', ',', '!', '<', '>'",
								ResHandler.GetResStringByName("#Invalid Name Title"));
			}
			return bValid;
		}
		/// <summary>
		/// this event calls when user is about to change a node text
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        protected void VarTree_AfterLabelEdit ( object sender, NodeLabelEditEventArgs e)
		{
			// Label is null when the user leaves or cancels the edit without changing the text. In
			// that case nothing happens.
			if (e.Label != null && e.Node != null && e.Node.Tag != null)
			{ 
				if (e.Label.Length > 0)
				{
					if(e.Node.Tag is AcCalcVarCat)
					{
						if (ValidateCategoryName(e.Label))
						{
							if (((AcCalcVarCat)e.Node.Tag).mName != e.Label) // renaming to a different name
							{
								if (CategoryExists(e.Label)) // already exists
								{
									string sFormat = ResHandler.GetResStringByName("#CategoryAlreadyExistsAlert");
									MessageBox.Show(ResourceUtil.FormatByLocale(sFormat, e.Label),
													ResHandler.GetResStringByName("#AlreadyExistsTitleBar"),
													MessageBoxButtons.OK, MessageBoxIcon.Warning);
									// CancelEdit restores the old text, and BeginEdit reopens the
									// editor so the user can try another name.
									e.CancelEdit = true;
									e.Node.BeginEdit();
									return;
								}
							}
							// The engine is told about the rename before mName changes, because it
							// needs the old name.
							CalcControl.UIChangedCategoryName(((AcCalcVarCat)e.Node.Tag).mName, e.Label);
							((AcCalcVarCat)e.Node.Tag).mName = e.Label;
							UpdateDetails(e.Node);
							e.Node.EndEdit(false);
							// In-place editing is switched off again, so labels can be edited only
							// through Rename or NewCategory.
							mVarTree.LabelEdit = false;
						}
						else
						{
							e.CancelEdit = true;
							e.Node.BeginEdit();
						}
					}
					else if(e.Node.Tag is AcCalcVarItem)
					{
						if (ValidateVariableName(e.Label))
						{
							AcCalcVarItem origVar = (AcCalcVarItem)e.Node.Tag;

							if (origVar.mName != e.Label)
							{
								if (CalcControl.VariableExists(e.Label)) // already exists
								{
									String sFormat = ResHandler.GetResStringByName("#VariableAlreadyExistsAlert");
									MessageBox.Show(ResourceUtil.FormatByLocale(sFormat, e.Label),
													ResHandler.GetResStringByName("#AlreadyExistsTitleBar"),
													MessageBoxButtons.OK, MessageBoxIcon.Warning);
									e.CancelEdit = true;
									e.Node.BeginEdit();
									return;
								}

								// In the engine a rename is a remove followed by an add under the
								// new name. Only name, value and type are set on the new item.
								AcCalcVarItem newVar = new AcCalcVarItem();
								// its just a rename, copy the data over to a new item and delete the old one
								newVar.mName = e.Label;
								newVar.msValue = origVar.msValue;
								newVar.msType = origVar.msType;

								// first lets clear the variable from the engine
								CalcControl.UIRemovedGlobal(origVar.mName);

								// The category is taken from the parent node's Tag, which holds
								// because variables live only under category nodes.
								if (CalcControl.UIAddedGlobal(ref newVar, ((AcCalcVarCat)e.Node.Parent.Tag).mName)) // add it back in to the engine
								{
									e.Node.Tag = newVar;
								}

								UpdateDetails(e.Node);

								e.Node.EndEdit(false);
								mVarTree.LabelEdit = false;
							}
						}
						else
						{
							e.CancelEdit = true;
							e.Node.BeginEdit();
						}
					}
				}
				else
				{
					e.CancelEdit = true;
					MessageBox.Show(ResHandler.GetResStringByName("#Empty Tree Node Label"),
									ResHandler.GetResStringByName("#Empty Label Title"));
					e.Node.BeginEdit();
				}
			}
		}
		/// <summary>
		/// Update a tool tipp based on item
		/// </summary>
		/// <param name="e"></param>
		private void UpdateDetails(TreeNode e)
		{
            // The tooltip is created on first use and attached to the tree's child items.
            if (mToolTip == null)
            {
                mToolTip = new ControlToolTip();
                mToolTip.SetToolTipForChildItems(mVarTree);
            }
            if (e != null && e.Tag != null)
			{
				if (e.Tag is AcCalcVarCat)
				{
					String sDetailStr = ResHandler.GetResStringByName("#Name:") + " " +
									    ResHandler.GetResStringByName(((AcCalcVarCat)e.Tag).mName) + "\r\n";

					sDetailStr += ResHandler.GetResStringByName("#Description:") + " ";
					if (((AcCalcVarCat)e.Tag).msDescription != null)
						sDetailStr += ResHandler.GetResStringByName(((AcCalcVarCat)e.Tag).msDescription);

					mToolTip.SetToolTip(e, sDetailStr);
				}
				else if (e.Tag is AcCalcVarItem)
				{
					String sDetailStr = ResHandler.GetResStringByName("#Value:") + " " + ((AcCalcVarItem)e.Tag).msValue + "\r\n";

					sDetailStr += ResHandler.GetResStringByName("#TypeNoAccelerator:") + " " +
					    (((AcCalcVarItem)e.Tag).msType == AcCalcVarItem.varType.function ?
						 ResHandler.GetResStringByName("#Function") : ResHandler.GetResStringByName("#Constant")) +
						  "\r\n";

					sDetailStr += ResHandler.GetResStringByName("#Description:") + " ";
					if (((AcCalcVarItem)e.Tag).msDescription != null)
						sDetailStr += ResHandler.GetResStringByName(((AcCalcVarItem)e.Tag).msDescription);

					mToolTip.SetToolTip(e, sDetailStr);
				}
				else // should not be any other tag types, but taking them off the tool tip
				{
					mToolTip.SetToolTip(e);
				}
			}
		}

		/// <summary>
		/// VarTree_AfterSelect
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        protected void VarTree_AfterSelect(object sender, TreeViewEventArgs e)
		{
			UpdateDetails(e.Node);
			mSelectedNode = e.Node;

			OnUpdateTitleBar();
		}

		/// <summary>
		/// Copy the variables value back to the input area on the calculator
		/// </summary>
		private void ReturnSelectedValueToInput()
		{
			if (mSelectedNode != null && mSelectedNode.Tag.GetType() == typeof(AcCalcVarItem))
			{
                CalcControl.ApplyToInputField(((AcCalcVarItem)mSelectedNode.Tag).msValue, CalculatorControl.ExpressionType.Operand);
			}
		}
		/// <summary>
		/// VarTree_DoubleClick
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        private void VarTree_DoubleClick(object sender, EventArgs e)
		{
			this.ReturnSelectedValueToInput();
		}

		// GROUP TITLE BAR

		// any derived class should override OnUpdateTitleBar and add its code here

		/// <summary>
		/// Update the group's title bar based on the current state
		/// </summary>
		protected override void OnUpdateTitleBar()
		{
            if (mbtnDelVar == null || mbtnEditVar == null || mbtnRetVar == null)
            {
                return; /* !======>
                           Never remove this guard as OnUpdateTitleBar is called
                           from base.Populate (up above)
                           before we are fully constructed! */
            }

            // New depends only on the minimized state. Every other button also needs a selection.
            mbtnNewVar.Enabled = !Minimized;

            if (Minimized || mSelectedNode == null)
            {
				mbtnEditVar.Enabled = false;
				mbtnRetVar.Enabled = false;
				mbtnDelVar.Enabled = false;
                return;
            }

			if (mSelectedNode != null)
			{
                if (mSelectedNode.Tag.GetType() == typeof(AcCalcVarItem))
                {
					mbtnEditVar.Enabled = true;
					mbtnRetVar.Enabled = true;
					mbtnDelVar.Enabled = true;
                }
                else if (mSelectedNode.Tag.GetType() == typeof(AcCalcVarCat))
                {
					mbtnEditVar.Enabled = false;
					mbtnRetVar.Enabled = false;
					// A category can be deleted but neither edited nor returned to input.
					mbtnDelVar.Enabled = true;
                }
			}
		}

		/// <summary>
		/// Is there a category with this name
		/// </summary>
		/// <param name="sName"></param>
		/// <returns>true if there is a category with such name already loaded</returns>
		public bool CategoryExists(string sName)
		{
			return CalcControl.CategoryExists(sName);
		}
		/// <summary>
		/// Is there a variable with this name
		/// </summary>
		/// <param name="sName"></param>
		/// <returns>true if a such name already loaded</returns>
		public bool VariableExists(string sName)
		{
			return CalcControl.VariableExists(sName);
		}

		public ArrayList GetVariableCategories()
		{
			return CalcControl.GetVariableCategories();
		}

		/// <summary>
		/// Start off the variable dialog
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NewVariable(object sender, System.EventArgs e)
		{
			// One dialog instance is reused, so every field is reset before showing it.
			if (mVariableDialog == null)
			{
				mVariableDialog = new VariableDialog(this);
			}

			// The suffix counts up until the name is free. For example, with "Variable1" and
			// "Variable2" taken, the default is "Variable3" (the base text is localized).
			int nDupNameSuffix = 1;
			string sDefaultVarName = ResHandler.GetResStringByName("#Variable");
			string sDefaultName    = sDefaultVarName + nDupNameSuffix;
			while (CalcControl.VariableExists(sDefaultName))
			{
				nDupNameSuffix++;
				sDefaultName = sDefaultVarName + nDupNameSuffix;
			}

			mVariableDialog.VariableName = sDefaultName;

			// set it up to be blank defaults
			mVariableDialog.VariableDescription = "";
			mVariableDialog.VariableValue       = "";
			mVariableDialog.BuildCategoryCombo();

			// The dialog reopens only when evaluation returns null. Cancel ends the loop, and any
			// other outcome returns.
			while (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(
					Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle,
					mVariableDialog) == DialogResult.OK)
			{
				AcCalcVarItem newVar = mVariableDialog.VariableItem;

				// Constant values are evaluated by the engine. Function text is kept as entered.
				if (mVariableDialog.VariableIsConstant) // try one evaluation, it will tell you if its a constant
				{
					newVar = CalcControl.EvaluateVariable(mVariableDialog.VariableName,
                                                          mVariableDialog.VariableValue);
				}

				if (newVar != null)
				{
					newVar.msDescription = mVariableDialog.VariableDescription;

					// add it to our data model
                    if (!((AcCalcVariableGroupData)mData).mVarData.AddVarToData(newVar, mVariableDialog.GlobalizedVariableCategory))
					{
						return;
					}

					// if we have this category already, then add the variable to that node
					AddNodeToVarTree(newVar, mVariableDialog.GlobalizedVariableCategory, true);
					return;
				}
			}
		}
		/// <summary>
		/// Edit a variable or category
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Edit(object sender, System.EventArgs e)
		{
			if (mSelectedNode == null || mSelectedNode.Tag == null)
				return;

			// Any root node, or any node whose Tag is not a variable, opens the category editor,
			// which casts the Tag to AcCalcVarCat.
			if (mSelectedNode.Parent == null || mSelectedNode.Tag.GetType() != typeof(AcCalcVarItem))
			{
				EditCategory();
			}
			else if (mSelectedNode.Parent != null && mSelectedNode.Tag.GetType() == typeof(AcCalcVarItem))
			{
				EditVariable();
			}

		} // Edit()
		/// <summary>
		/// Edit a variable, and update it in the engine and the tree view
		/// </summary>
		private void EditVariable()
		{
			if (mVariableDialog == null)
			{
				mVariableDialog = new VariableDialog(this);
			}

			mVariableDialog.VariableName  = ResHandler.GetResStringByName(((AcCalcVarItem) mSelectedNode.Tag).mName);

			mVariableDialog.VariableDescription = ResHandler.GetResStringByName(((AcCalcVarItem) mSelectedNode.Tag).msDescription);

			mVariableDialog.VariableValue = ((AcCalcVarItem) mSelectedNode.Tag).msValue;

			mVariableDialog.VariableIsConstant = (((AcCalcVarItem) mSelectedNode.Tag).msType != AcCalcVarItem.varType.function ? true : false);

			mVariableDialog.BuildCategoryCombo();

			if (mSelectedNode.Parent.Text != null)
			{
				mVariableDialog.VariableCategory = mSelectedNode.Parent.Text;
			}

            while (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(
                       Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, 
                       mVariableDialog) == DialogResult.OK)
            {
                AcCalcVarItem newVar = mVariableDialog.VariableItem;

                if (mVariableDialog.VariableIsConstant) // try one evaluation, it will tell you if its a constant
                {
                    newVar = CalcControl.EvaluateVariable(mVariableDialog.VariableName,
                        mVariableDialog.VariableValue);
                }

                if (newVar != null)
                {
                    newVar.msDescription = mVariableDialog.VariableDescription;

                    // if they changed the category or the name, we must remove and possibly add new if requested
                    if (mVariableDialog.VariableCategory != ResHandler.GetResStringByName(((AcCalcVarCat)mSelectedNode.Parent.Tag).mName) ||
                        mVariableDialog.VariableName != ((AcCalcVarItem)mSelectedNode.Tag).mName )
                    {
                        // first delete the old variable - this should always succeed
                        if (CalcControl.UIRemovedGlobal(((AcCalcVarItem)mSelectedNode.Tag).mName))
                        {
                            mSelectedNode.Remove();
                            // AddNodeToVarTree with bSelect true sets the selection to the new
                            // node.
                            mSelectedNode = null;
                        }
                        else
                        {
                            // If the old variable cannot be removed, the loop ends with nothing
                            // changed.
                            break;
                        }

                        // add it to our data model
                        if (((AcCalcVariableGroupData)mData).mVarData.AddVarToData(newVar, mVariableDialog.GlobalizedVariableCategory))
                        {
                            AddNodeToVarTree(newVar, mVariableDialog.GlobalizedVariableCategory, true);
                        }
                        else
                        {
                            mVarTree.AutoHeight();
                            break;
                        }
                    }
                    else
                    {
                        // same name and category, just update the value
                        if (((AcCalcVariableGroupData)mData).mVarData.ChangeVarInData(newVar))
                        {
                            // update the node with the proper values
                            int nImageIndex = (newVar.msType == AcCalcVarItem.varType.function ?
                                (int)TreeImageIndex.VariableLeafImageIndex : (int)TreeImageIndex.VariableLeafImageIndex2);

                            mSelectedNode.ImageIndex = mSelectedNode.SelectedImageIndex = nImageIndex;

                            UpdateDetails(mSelectedNode);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Every path that gets a non-null variable leaves the loop. Only a failed
                    // evaluation shows the dialog again.
                    break; // dialog success break out of the loop
                }
                else
                {
                    // evaluation failed, show the dialog again
                }
            }
		}

		/// <summary>
		/// Edit a category and  makes changes into data model wand into tree views
		/// </summary>
		private void EditCategory()
		{
			if (mCategoryDialog == null)
			{
				mCategoryDialog = new CategoryDialog(this);
			}

			mCategoryDialog.CategoryName = mSelectedNode.Text;
			mCategoryDialog.CategoryDescription = ((AcCalcVarCat)mSelectedNode.Tag).msDescription;

			if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(
					Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle,
					mCategoryDialog) == DialogResult.OK)
			{
				AcCalcVarCat vCat = new AcCalcVarCat();

				if (mCategoryDialog.CategoryName == ResHandler.GetResStringByName("#Command line defined"))
				{
					// Naming any category with the localized command-line text marks it
					// CLIDefined. From then on it is hidden when empty and is removed with its
					// last variable.
					vCat.CLIDefined = true;
				}
				vCat.mName          = mCategoryDialog.CategoryName;
				vCat.msDescription  = mCategoryDialog.CategoryDescription;

				// The duplicate check is skipped when the name is unchanged. On a clash, the edit
				// is dropped without reopening the dialog.
				if (vCat.mName != mSelectedNode.Text && CalcControl.CategoryExists(vCat.mName))
				{
					String sFormat = ResHandler.GetResStringByName("#CategoryAlreadyExistsAlert");
					MessageBox.Show(ResourceUtil.FormatByLocale(sFormat, vCat.mName),
									ResHandler.GetResStringByName("#AlreadyExistsTitleBar"),
									MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				if (mCategoryDialog.CategoryName != mSelectedNode.Text)
				{
					CalcControl.UIChangedCategoryName(((AcCalcVarCat)mSelectedNode.Tag).mName, mCategoryDialog.CategoryName);
					mSelectedNode.Text = mCategoryDialog.CategoryName;
				}

				CalcControl.UIEditedCategory(vCat);
				mSelectedNode.Tag = vCat;

				UpdateDetails(mSelectedNode);
			}
		}

		/// <summary>
		/// Delete a variable or category and makes updates into data model and data views
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DeleteVariable(object sender, System.EventArgs e)
		{
			if (mSelectedNode != null && mSelectedNode.Tag != null && mSelectedNode.Text != null)
			{
				if(mSelectedNode.Tag is AcCalcVarCat)
				{
					//! Check to see if they want to delete all variables in that bucket
					bool bVarifyDeletion = true;
                    // A category is deleted without confirmation only when it is empty. The node
                    // text is used as the category key.
                    if (!CalculatorControl.AcCalcCalcCtrl.UIData.VarData.CategoryEmpty(mSelectedNode.Text))
					{
						string sDeleteMessage =  ResHandler.GetResStringByName("#Confirm Deletion Alert");
						if (MessageBox.Show(ResourceUtil.FormatByLocale(sDeleteMessage, mSelectedNode.Text),
							ResHandler.GetResStringByName("#Confirm Deletion"),
							MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
							bVarifyDeletion = false;
					}
					if (bVarifyDeletion)
					{
						CalcControl.UIDeletedCategory(mSelectedNode.Text);

						mVarTree.Nodes.Remove(mSelectedNode);
						mVarTree.AutoHeight();

						mSelectedNode = null;
					}
				}
				else if(mSelectedNode.Tag is AcCalcVarItem)
				{
					// Parent is read before Remove, because a removed node no longer has a parent.
					TreeNode parent = mSelectedNode.Parent;

					if (CalcControl.UIRemovedGlobal(mSelectedNode.Text))
					{
						mSelectedNode.Remove();
						mVarTree.AutoHeight();

						mSelectedNode = null;
					}

					// This mirrors BuildVarTree, which never shows an empty command-line category.
					// Removing its last variable removes the category node too.
					if (parent.Tag is AcCalcVarCat && ((AcCalcVarCat)parent.Tag).CLIDefined && parent.Nodes.Count == 0)
					{
						// this CLI defined category has no more variables, remove it
						mVarTree.Nodes.Remove(parent);
						mVarTree.AutoHeight();
					}
				}
			}
		} // DeleteVariable()

		/// <summary>
		/// ReturnVariable
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ReturnVariable(object sender, System.EventArgs e)
		{
			this.ReturnSelectedValueToInput();
		}
		/// <summary>
		/// Start RENAME proecess
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Rename(object sender, System.EventArgs e)
		{
			if (mSelectedNode == null)
				return;

			mVarTree.SelectedNode = mSelectedNode;
			// TreeNode.BeginEdit throws unless LabelEdit is true, so it is enabled first.
			mVarTree.LabelEdit = true;
			if(!mSelectedNode.IsEditing)
				mSelectedNode.BeginEdit();
		}

		/// <summary>
		/// Add a new category 
		/// </summary>
		/// <param name="cat"></param>
		/// <returns></returns>
		public TreeNode AddCategoryNode(AcCalcVarCat cat)
		{
			// Returns null for an empty or existing name, and the tree and engine are then
			// untouched.
			if (cat.mName == null || cat.mName.Equals(""))
                return null;

			if (CalcControl.CategoryExists(cat.mName))
                return null;

			TreeNode catNode = new TreeNode(cat.mName);
			catNode.Tag = cat;
			mVarTree.Nodes.Add(catNode);

			mVarTree.AutoHeight();

			// update the data model, let them know this is a valid new category
			CalcControl.UIAddedCategory(catNode.Text);

            UpdateDetails(catNode);

			return catNode;

		} // AddCategoryNode()

		/// <summary>
		/// Create a new category in the tree and data model, and allow hte user to rename it in edit mode
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NewCategory(object sender, System.EventArgs e)
		{
			// Lets look for the next 'New Category#' available and count up until we don't find one to use.
			int count = 1;
			string sDefaultCatName = ResHandler.GetResStringByName("#New Category");
			string sDefaultName    = sDefaultCatName + "1";
			while (CalcControl.CategoryExists(sDefaultName))
			{
				// The pre-increment gives "…2", "…3" and so on after "…1", which is tried first.
				sDefaultName = sDefaultCatName + ++count;
			}
			AcCalcVarCat cat = new AcCalcVarCat();
			cat.mName = sDefaultName;

			TreeNode catNode = AddCategoryNode(cat);
			if (catNode != null)
			{
				mVarTree.SelectedNode = catNode;
				mSelectedNode = catNode;
				mSelectedNode.EnsureVisible();
				mVarTree.LabelEdit = true;
				if(!mSelectedNode.IsEditing)
					mSelectedNode.BeginEdit();
			}
		}

        public void HandleMouseDown(Object sender, MouseEventArgs e)
        {
            try
            {
                // A right click does not move the TreeView selection, so the node under the cursor
                // is captured here. Without it, the context menu commands would act on the
                // previously selected node.
                mSelectedNode = mVarTree.GetNodeAt(e.X, e.Y);
                if (mSelectedNode != null && mSelectedNode.Tag != null)
                {
                    if (mSelectedNode.Tag.GetType() == typeof(AcCalcVarItem))
                    {
                        mbtnEditVar.Enabled = true;
                        mbtnRetVar.Enabled = true;
                        mbtnDelVar.Enabled = true;
                    }
                    else if (mSelectedNode.Tag.GetType() == typeof(AcCalcVarCat))
                    {
                        mbtnEditVar.Enabled = false;
                        mbtnRetVar.Enabled = false;
                        mbtnDelVar.Enabled = true;
                    }
                }
                else
                {
                    mbtnEditVar.Enabled = false;
                    mbtnRetVar.Enabled = false;
                    mbtnDelVar.Enabled = true;
                }

                if (e.Button == MouseButtons.Right)
                {
                    int nIndex = 0;
                    IEnumerator items = mVarTree.ContextMenu.MenuItems.GetEnumerator();
                    while (items.MoveNext())
                    {
                        // nIndex counts every menu item, the separator included, so it lines up
                        // with the enum values only while items are added in enum order.
                        if (nIndex == (int)RightClickMenuItems.eReturn)// Return
                        {
                            if (mSelectedNode.Tag.GetType() == typeof(AcCalcVarCat)) //disable for categories
                                ((MenuItem)items.Current).Enabled = false;
                            else if (mSelectedNode.Tag.GetType() == typeof(AcCalcVarItem))
                                ((MenuItem)items.Current).Enabled = true;
                        }
                        nIndex++;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

		protected override void WndProc(ref Message m)
		{
			// WM_CONTEXTMENU: the menu is up while the base handles it
			if (m.Msg == 123)
			{
				// The flag is true only while base.WndProc runs, so KeepFocus sees it only when
				// called from inside that handling.
				m_contextMenuIsUp = true;
			}
			base.WndProc (ref m);

			// WM_CONTEXTMENU: the menu has closed
			if (m.Msg == 123)
			{
				m_contextMenuIsUp = false;
			}
		}

        public override Boolean KeepFocus()
        {
            // When minimized, focus is never kept, even during a label edit.
            if (Minimized)
                return false;
		    // keep focus when menu is up
			if (m_contextMenuIsUp)
				return true;
			// keep focus when editing node
			TreeNode node = mVarTree.SelectedNode;
			if (node != null && node.IsEditing)
				return true;
             
            return false;
        }


		private void LoadImages(Boolean bThemed)
		{
			Bitmap bitmap;

			bitmap = (Bitmap)GlobalResources.GetObject("calc_new_var", bThemed);
			// One size, scaled from the New button image, is used for all four header buttons.
			Size size = mParent.mParent.GetAbsoluteScaleFactor().Scale(bitmap.Size);
			mbtnNewVar.Bitmap = new Bitmap(bitmap, size);

			bitmap = (Bitmap)GlobalResources.GetObject("calc_edit_var", bThemed);
			mbtnEditVar.Bitmap = new Bitmap(bitmap, size);

			bitmap = (Bitmap)GlobalResources.GetObject("calc_del_var", bThemed);
			mbtnDelVar.Bitmap = new Bitmap(bitmap, size);

			bitmap = (Bitmap)GlobalResources.GetObject("calc_ret_var", bThemed);
			mbtnRetVar.Bitmap = new Bitmap(bitmap, size);

			// The Add order below must match TreeImageIndex (Top, Leaf, Const, Cat at 0 to 3).
			// Clearing first keeps a theme reload from appending a second set and shifting every
			// index by four.
			mVarTree.ImageList.Images.Clear();

			bitmap			= (Bitmap)GlobalResources.GetObject("VariableTop", bThemed);
			mVarTree.ImageList.Images.Add(bitmap);

			bitmap			= (Bitmap)GlobalResources.GetObject("VariableLeaf", bThemed);
			mVarTree.ImageList.Images.Add(bitmap);

			bitmap			= (Bitmap)GlobalResources.GetObject("VariableConst", bThemed);
			mVarTree.ImageList.Images.Add(bitmap);

			bitmap			= (Bitmap)GlobalResources.GetObject("VariableCat", bThemed);
			mVarTree.ImageList.Images.Add(bitmap);
		}

	    public override void ThemeChanged(PaletteTheme theme)
	    {
            // This matches Populate: non-ESW hosts keep the light theme they were built with.
            if (!(CalcControl.Host is CalculatorESW))
                return;

	        base.ThemeChanged(theme);

			// A null theme means the current palette theme.
			if (theme == null)
			{
				theme = ThemeManager.PaletteSettings.CurrentTheme;
			}

			mVarTree.ForeColor = AcCalcTheme.FromMediaColor(theme.PaletteTextActiveColor);
			mVarTree.BackColor = AcCalcTheme.FromMediaColor(theme.PaletteTabBackgroundColor);
			mVarTree.LineColor = AcCalcTheme.FromMediaColor(theme.TreeControlLineColor);

	        //? Rebuild VarTree images
            LoadImages(CalcControl.Host is CalculatorESW);
	    }
	}
}
