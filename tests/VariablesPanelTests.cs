/*
 * Drives the Variables panel end to end through its real controls: each test resets the shared
 * static UIData, seeds x and f in a Numbers category, opens a host form, then clicks header
 * buttons, context-menu items and tree nodes. Modal dialogs and message boxes block the test
 * inside their own message loop, so a timer ticking every 20 ms finds the innermost visible modal
 * form, records its title in mSeen and applies the next queued answer, or Cancel when none is
 * left. Tests queue answers with Answer before the click that opens a dialog, then check the data,
 * the tree and the titles seen. Parallel runs are turned off because UIData and the palette theme
 * are static state every test touches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.CalculatorUI.CalculatorControl;
using Autodesk.Windows;
using Autodesk.Windows.Palettes;
using Autodesk.Windows.Themes;
using Xunit;
using Item = Autodesk.AutoCAD.CalculatorUI.VariableGroupCtrl.RightClickMenuItems;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.AutoCAD.CalculatorUI.Tests
{
	/// <summary>
	/// The Variables panel as AutoCAD opens it, driven through its header buttons, menu, tree and dialogs
	/// </summary>
	public class VariablesPanelTests : IDisposable
	{
		private Form mHost;
		private VariableGroupCtrl mGroup;
		private VariableTreeControl mTree;
		private Queue<Action<Form>> mAnswers = new Queue<Action<Form>>();
		private List<string> mSeen = new List<string>();	// titles of the dialogs and messages answered
		private Timer mTimer = new Timer();
		/// <summary>
		/// Set from the tick that picks a form until its posted answer runs, so a tick firing
		/// before the form closes neither answers it twice nor records its title again.
		/// </summary>
		private bool mAnswering;

		public VariablesPanelTests()
		{
			// UIData is static and read by every control, so replacing it gives each test the same
			// two variables whatever earlier tests added or deleted.
			AcCalcCalcCtrl.UIData = new AcCalcUIData();
			AddVar("x", "2", AcCalcVarItem.varType.constant, "Numbers");
			AddVar("f", "x+1", AcCalcVarItem.varType.function, "Numbers");

			// answer each modal form in turn, from the message loop it runs in
			mTimer.Interval = 20;
			mTimer.Tick += delegate
			{
				// The last visible modal form is taken as the innermost one, such as a message box
				// shown over the variable dialog.
				Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (form == null || mAnswering)
					return;
				mAnswering = true;
				mSeen.Add(form.Text);
				Action<Form> answer = mAnswers.Count > 0 ? mAnswers.Dequeue() : Reply(DialogResult.Cancel);
				// The answer is posted to the form's own loop rather than run inside the tick;
				// mAnswering is cleared first so a dialog that the answer leads to can be picked
				// up by a later tick.
				form.BeginInvoke((MethodInvoker)delegate { mAnswering = false; answer(form); });
			};
			mTimer.Start();
		}

		public void Dispose()
		{
			mTimer.Dispose();
			// mHost stays null when a test never calls Open, as in the resource-key test.
			mHost?.Dispose();
		}

		private static void AddVar(string sName, string sValue, AcCalcVarItem.varType type, string sCat)
		{
			AcCalcVarItem item = new AcCalcVarItem();
			item.mName   = sName;
			item.msValue = sValue;
			item.msType  = type;
			AcCalcCalcCtrl.UIData.VarData.AddVarToData(item, sCat);
		}

		private void Open(Form host = null)
		{
			// Without a host a CalculatorESW is opened; a given host gets its own AcCalcCalcCtrl,
			// which, as the host is no CalculatorESW, doesn't subscribe to theme changes.
			mHost = host ?? new CalculatorESW();
			if (host != null)
				host.Controls.Add(new AcCalcCalcCtrl(host));
			mHost.Show();
			// Lets the shown form work through its pending messages so its controls exist and are
			// laid out before they are searched.
			Application.DoEvents();
			mGroup = Find<VariableGroupCtrl>(mHost).Single();
			mTree  = Find<VariableTreeControl>(mHost).Single();
		}

		private static IEnumerable<T> Find<T>(Control root)
		{
			// Depth first: matches inside each child come before the root's own children of type
			// T, and every match at any depth is returned.
			return root.Controls.Cast<Control>().SelectMany(c => Find<T>(c)).Concat(root.Controls.OfType<T>());
		}

		private static AcCalcVarItem Var(string sName)
		{
			AcCalcVarCat cat;
			return AcCalcCalcCtrl.UIData.VarData.FindVariable(sName, out cat);
		}

		private static AcCalcVarCat Category(string sName)
		{
			return AcCalcCalcCtrl.UIData.VarData.FindCategory(sName);
		}

		private TreeNode Node(string sCat, string sVar = null)
		{
			// Nodes are matched by shown text, so a '#' category is found by its text without the
			// '#', such as Sample variables; null when either level is missing.
			TreeNode cat = mTree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == sCat);
			return sVar == null || cat == null ? cat : cat.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == sVar);
		}

		private TreeNode Select(string sCat, string sVar = null)
		{
			return mTree.SelectedNode = Node(sCat, sVar);
		}

		private Button Header(string sText)
		{
			// Image buttons are found by AccessibleName, the collapse button by its Text, which is
			// '-' or '+'.
			return Find<Button>(mGroup).Single(b => b.AccessibleName == sText || b.Text == sText);
		}

		private void Menu(Item item)
		{
			// The enum value is used as the index of the item in the tree's context menu.
			mTree.ContextMenu.MenuItems[(int)item].PerformClick();
		}

		private void Answer(params Action<Form>[] answers)
		{
			foreach (Action<Form> answer in answers)
				mAnswers.Enqueue(answer);
		}

		private static Action<Form> Reply(DialogResult result)
		{
			return form => form.DialogResult = result;
		}

		private static Action<Form> OK<T>(Action<T> fill) where T : Form
		{
			// Fills the dialog through its typed properties, then clicks its accept button so the
			// dialog's OK path runs as for a user.
			return form => { fill((T)form); form.AcceptButton.PerformClick(); };
		}

		private void Rename(TreeNode node, string sLabel)
		{
			mTree.SelectedNode = node;
			Menu(Item.eRename);
			// Setting the label edit box's text and ending the edit without cancelling commits the
			// new label.
			Find<TextBox>(mTree).Single(t => t.GetType().Name == "LabelEditTextBox").Text = sLabel;
			node.EndEdit(false);
		}

		[Fact]
		public void OpensWithHistoryInputAndVariables()
		{
			Open();
			AcCalcCalcCtrl calc = Find<AcCalcCalcCtrl>(mHost).Single();
			Assert.Same(mHost, calc.Host);
			Assert.Single(Find<ListBox>(calc));
			Assert.Contains(Find<Label>(mGroup), l => l.Text == "Variables");
			Assert.Single(mTree.Nodes);
		}

		[Fact]
		public void ShowsCategoriesAndVariablesWithTooltipsAndIcons()
		{
			AcCalcVarCat cli = new AcCalcVarCat();
			cli.mName = "#Command line defined";
			cli.CLIDefined = true;
			AcCalcCalcCtrl.UIData.VarData.mVarCategories.Add(cli);
			AddVar("g", "7", AcCalcVarItem.varType.constant, "#Sample variables");
			Open();

			// The command-line category has no variables and is expected to be left out of the
			// tree.
			Assert.Equal(new[] { "Numbers", "Sample variables" }, mTree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			// Value, Type and Description each sit on a CRLF-separated line; the empty description
			// leaves nothing after its colon.
			Assert.Equal("Value: 2\r\nType: Constant\r\nDescription: ", Node("Numbers", "x").ToolTipText);
			// Index 2 is expected for a constant and 1 for a function.
			Assert.Equal(2, Node("Numbers", "x").ImageIndex);
			Assert.Equal(1, Node("Numbers", "f").ImageIndex);
			Assert.Equal("Name: Sample variables\r\nDescription: ", Node("Sample variables").ToolTipText);
			Assert.Equal(4, mTree.ImageList.Images.Count);
			// Five nodes shown, Numbers with x and f and Sample variables with g, so both
			// categories are expected expanded and the height 5 * ItemHeight + 4 as AutoHeight
			// computes it.
			Assert.Equal(5 * mTree.ItemHeight + 4, mTree.Height);
		}

		[Fact]
		public void NewVariableIsEvaluatedAndAddedUnderItsCategory()
		{
			Open();
			string sDefaultName = null;
			// The value 2*3 is expected stored as 6, and the unknown category Other made for it.
			Answer(OK<VariableDialog>(d => { sDefaultName = d.VariableName; d.VariableValue = "2*3"; d.VariableCategory = "Other"; }));
			Header("New Variable...").PerformClick();

			Assert.Equal("Variable1", sDefaultName);
			Assert.Equal("6", Var("Variable1").msValue);
			Assert.Equal("Other", Node("Other", "Variable1").Parent.Text);

			// Clearing VariableIsConstant keeps the text unevaluated as a function; g is expected
			// to land in Numbers.
			Answer(OK<VariableDialog>(d => { d.VariableName = "g"; d.VariableIsConstant = false; d.VariableValue = "x*2"; }));
			Menu(Item.eNewVariable);
			Assert.Equal(AcCalcVarItem.varType.function, Var("g").msType);
			// Substring(7) drops "Value: " from the tooltip's first line, leaving the stored
			// expression.
			Assert.Equal("x*2", Node("Numbers", "g").ToolTipText.Split('\r')[0].Substring(7));
		}

		[Fact]
		public void NewVariableWithBadNameOrExpressionAsksAgain()
		{
			Open();
			// Each refused entry shows a message, answered OK, and the dialog opens again; the
			// closing Cancel ends it with nothing added.
			Answer(OK<VariableDialog>(d => d.VariableName = "a b"), Reply(DialogResult.OK),
				   OK<VariableDialog>(d => d.VariableName = "x"), Reply(DialogResult.OK),
				   OK<VariableDialog>(d => { d.VariableName = "h"; d.VariableValue = "2*"; }), Reply(DialogResult.OK),
				   Reply(DialogResult.Cancel));
			Header("New Variable...").PerformClick();

			// The dialog alternates with its message for a name with a space, a name already used
			// and an expression that can't be computed.
			Assert.Equal(new[] { "Variable Definition", "Invalid Name", "Variable Definition", "Name Already Exists",
								 "Variable Definition", "Invalid Expression", "Variable Definition" }, mSeen);
			Assert.Null(Var("h"));
			Assert.Equal(2, Node("Numbers").Nodes.Count);
		}

		[Fact]
		public void NewCategoryGetsTheNextFreeNameAndStartsEditing()
		{
			// New Category1 is taken, so the next number, 2, is expected.
			AcCalcVarCat cat = new AcCalcVarCat();
			cat.mName = "New Category1";
			AcCalcCalcCtrl.UIData.VarData.mVarCategories.Add(cat);
			Open();
			Menu(Item.eNewCategory);

			Assert.NotNull(AcCalcCalcCtrl.UIData.VarData.FindCategory("New Category2"));
			Assert.True(Node("New Category2").IsEditing);
		}

		[Fact]
		public void EditChangesAVariableInPlaceOrMovesIt()
		{
			Open();
			// The same object is kept so the later check shows it changed in place rather than
			// being replaced.
			AcCalcVarItem x = Var("x");
			Select("Numbers", "x");
			Answer(OK<VariableDialog>(d => { d.VariableValue = "3*3"; d.VariableDescription = "nine"; }));
			Header("Edit Variable...").PerformClick();

			Assert.Equal("9", x.msValue);
			Assert.Equal("Value: 9\r\nType: Constant\r\nDescription: nine", Node("Numbers", "x").ToolTipText);

			// Renaming and moving is expected to drop x and add y under Other, keeping the value
			// 9.
			Answer(OK<VariableDialog>(d => { d.VariableName = "y"; d.VariableCategory = "Other"; }));
			Menu(Item.eEdit);
			Assert.Null(Var("x"));
			Assert.Null(Node("Numbers", "x"));
			Assert.Equal("9", Var("y").msValue);
			Assert.NotNull(Node("Other", "y"));
		}

		[Fact]
		public void EditCategoryRenamesItUnlessTheNameIsInUse()
		{
			AddVar("g", "7", AcCalcVarItem.varType.constant, "Other");
			Open();
			Select("Numbers");
			// The used name ends the first edit after its message, so the second menu click opens
			// the dialog that renames Numbers to Values.
			Answer(OK<CategoryDialog>(d => d.CategoryName = "Other"), Reply(DialogResult.OK),
				   OK<CategoryDialog>(d => { d.CategoryName = "Values"; d.CategoryDescription = "mine"; }));
			Menu(Item.eEdit);
			Menu(Item.eEdit);

			Assert.Equal(new[] { "Category Definition", "Name Already Exists", "Category Definition" }, mSeen);
			Assert.Equal("mine", Category("Values").msDescription);
			// The renamed category keeps both variables and its first place in the tree.
			Assert.Equal(2, Category("Values").mVarItems.Count);
			Assert.Null(Category("Numbers"));
			Assert.Equal(new[] { "Values", "Other" }, mTree.Nodes.Cast<TreeNode>().Select(n => n.Text));
		}

		[Fact]
		public void RenameRefusesBadEmptyOrUsedNamesAndEditsAgain()
		{
			Open();
			TreeNode x = Node("Numbers", "x");
			// One OK for each refused rename's message; after each refusal the label is expected
			// to stay in edit mode.
			Answer(Reply(DialogResult.OK), Reply(DialogResult.OK), Reply(DialogResult.OK));
			Rename(x, "a b");
			Rename(x, "f");
			Rename(x, "");

			Assert.Equal(new[] { "Invalid Name", "Name Already Exists", "Empty Name" }, mSeen);
			Assert.True(x.IsEditing);
			Rename(x, "y");
			Assert.Null(Var("x"));
			Assert.Equal("2", Var("y").msValue);
			Assert.Equal("y", x.Text);

			// Renaming a category node keeps its variables under the new name.
			Rename(Node("Numbers"), "Values");
			Assert.Equal(2, Category("Values").mVarItems.Count);
		}

		[Fact]
		public void DeleteRemovesVariablesAndAsksBeforeAFullCategory()
		{
			// c is the category's only variable, so deleting c is expected to remove the category
			// too.
			AddVar("c", "1", AcCalcVarItem.varType.constant, "#Command line defined");
			Category("#Command line defined").CLIDefined = true;
			Open();
			Select("Numbers", "x");
			Header("Delete").PerformClick();
			Assert.Null(Var("x"));
			Assert.Null(Node("Numbers", "x"));

			Select("Numbers");
			// Deleting a category that still has f asks first: No keeps it, Yes removes it with f.
			Answer(Reply(DialogResult.No), Reply(DialogResult.Yes));
			Menu(Item.eDelete);
			Assert.NotNull(Node("Numbers"));
			Menu(Item.eDelete);
			Assert.Null(Node("Numbers"));
			Assert.Null(Var("f"));
			Assert.Equal(new[] { "Confirm Deletion", "Confirm Deletion" }, mSeen);

			// a command line category goes with its last variable
			Select("Command line defined", "c");
			Menu(Item.eDelete);
			Assert.Empty(mTree.Nodes);
		}

		[Fact]
		public void ReturnPutsTheValueAtTheInputCaret()
		{
			Open();
			TextBox input = Find<TextBox>(mHost).Single(t => t.Parent is AcCalcCalcCtrl);
			Select("Numbers", "x");
			Header("Return Variable to Input Area").PerformClick();
			input.SelectionStart = 0;
			Select("Numbers", "f");
			Menu(Item.eReturn);
			// OnDoubleClick is protected, so it is invoked by reflection as a double click on the
			// selected f.
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(mTree, new object[] { EventArgs.Empty });

			// Trace: 2 goes into the empty field; with the caret moved to 0 the menu inserts x+1
			// there, giving x+12 with the caret at 3, and the double click inserts x+1 at 3,
			// giving x+1x+12.
			Assert.Equal("x+1x+12", input.Text);
		}

		[Fact]
		public void TitleBarButtonsAndMenuFollowTheSelection()
		{
			Open();
			Func<bool[]> buttons = () => new[] { "Edit Variable...", "Delete", "Return Variable to Input Area" }.Select(s => Header(s).Enabled).ToArray();
			Assert.Equal(new[] { false, false, false }, buttons());
			Select("Numbers", "x");
			Assert.Equal(new[] { true, true, true }, buttons());
			Select("Numbers");
			// With a category selected only Delete is expected enabled.
			Assert.Equal(new[] { false, true, false }, buttons());

			foreach (TreeNode node in new[] { Node("Numbers"), Node("Numbers", "x") })
			{
				// A right click two pixels inside the node's bounds; Return is expected enabled
				// only for a variable, whose node has a parent.
				mGroup.HandleMouseDown(mTree, new MouseEventArgs(MouseButtons.Right, 1, node.Bounds.X + 2, node.Bounds.Y + 2, 0));
				Assert.Equal(node.Parent != null, mTree.ContextMenu.MenuItems[(int)Item.eReturn].Enabled);
			}
		}

		[Fact]
		public void CollapseHidesTheTreeAndTurnsButtonsOff()
		{
			Open();
			Select("Numbers", "x");
			int nHeight = mGroup.Height;
			// This is the collapse button AddStyle makes; it reads '+' while the group is
			// minimized.
			Header("-").PerformClick();

			Assert.True(mGroup.Minimized);
			Assert.False(mTree.Visible);
			// Minimized, OnLayout counts only the header's height, so the group shrinks.
			Assert.True(mGroup.Height < nHeight);
			Assert.False(Header("New Variable...").Enabled);
			Assert.False(Header("Edit Variable...").Enabled);

			Header("+").PerformClick();
			Assert.False(mGroup.Minimized);
			Assert.Equal(nHeight, mGroup.Height);
			Assert.True(Header("Edit Variable...").Enabled);
		}

		[Fact]
		public void TreeFollowsThePaletteTheme()
		{
			// The finally block puts back the starting dark theme so later tests begin from it.
			PaletteTheme dark = ThemeManager.PaletteSettings.CurrentTheme;
			PaletteTheme light = new PaletteTheme(PaletteThemeDefaults.LightOverallColor);
			Open();
			Assert.Equal(dark.PaletteTabBackgroundColor, mTree.BackColor);
			try
			{
				// Setting CurrentTheme raises CurrentThemeChanged, which the calculator in a
				// CalculatorESW host passes to each group.
				ThemeManager.PaletteSettings.CurrentTheme = light;
				Assert.Equal(light.PaletteTabBackgroundColor, mTree.BackColor);
				Assert.Equal(light.PaletteTextActiveColor, mTree.ForeColor);
			}
			finally
			{
				ThemeManager.PaletteSettings.CurrentTheme = dark;
			}
		}

		[Fact]
		public void OtherHostsKeepTheLightTheme()
		{
			Color light = new PaletteTheme(PaletteThemeDefaults.LightOverallColor).PaletteTabBackgroundColor;
			Open(new Form());
			Assert.Equal(light, mTree.BackColor);
			// Even an explicit ThemeChanged(null) is expected to keep the light background for a
			// host that isn't a CalculatorESW.
			mGroup.ThemeChanged(null);
			Assert.Equal(light, mTree.BackColor);
		}

		[Fact]
		public void KeepsFocusWhileALabelIsEditedAndScalesHeaderImages()
		{
			Open();
			// Expected true only while a node label is edited, and false again once the group
			// collapses.
			Assert.False(mGroup.KeepFocus());
			Select("Numbers", "x");
			Menu(Item.eRename);
			Assert.True(mGroup.KeepFocus());
			Header("-").PerformClick();
			Assert.False(mGroup.KeepFocus());

			Button newVar = Header("New Variable...");
			Size size = newVar.Image.Size;
			// Scaling the group by 2 is expected to double each header image's size.
			mGroup.Scale(new SizeF(2, 2));
			Assert.Equal(new Size(size.Width * 2, size.Height * 2), newVar.Image.Size);
		}

		[Fact]
		public void SplitterMovesStayWithinTheLimitsOfTheHistory()
		{
			Open();
			AcCalcCalcCtrl calc = Find<AcCalcCalcCtrl>(mHost).Single();
			CalculatorSplitter splitter = Find<CalculatorSplitter>(calc).Single();
			// int.MaxValue is clamped to ClientSize.Height less the input, the splitter and 40 for
			// the history; 0 is raised to 40 and 100 is kept.
			int nMax = calc.HistoryResizeAmount(int.MaxValue);
			Assert.InRange(nMax, 41, calc.Height - 41);
			Assert.Equal(40, calc.HistoryResizeAmount(0));
			Assert.Equal(100, calc.HistoryResizeAmount(100));

			int nMovedTo = 0;
			splitter.SplitterMoving += (sender, e) => nMovedTo = e.SplitY;
			MethodInfo moving = typeof(Splitter).GetMethod("OnSplitterMoving", BindingFlags.NonPublic | BindingFlags.Instance);
			// OnSplitterMoving is protected, so it is invoked by reflection with a wanted position
			// of 5000, expected to reach the handler clamped to nMax.
			moving.Invoke(splitter, new object[] { new SplitterEventArgs(0, 5000, 0, 5000) });
			Assert.Equal(nMax, nMovedTo);
			splitter.SplitPosition = 5000;
			Assert.Equal(nMax, Find<GroupsPane>(calc).Single().Height);

			// no room for both: the move is refused
			mHost.ClientSize = new Size(300, 100);
			// At 100 pixels of client height the upper limit falls below 40, HistoryResizeAmount
			// returns 0, and nMovedTo is expected to keep nMax from the earlier move.
			moving.Invoke(splitter, new object[] { new SplitterEventArgs(0, 60, 0, 60) });
			Assert.Equal(nMax, nMovedTo);
		}

		[Fact]
		public void NamesWithReservedCharactersAreRefused()
		{
			Open();
			Answer(Reply(DialogResult.OK), Reply(DialogResult.OK));
			// A hyphen is refused in variable names and a dot in category names, while an
			// underscore and a space pass; each refusal shows an Invalid Name message answered OK.
			Assert.False(mGroup.ValidateVariableName("a-b"));
			Assert.True(mGroup.ValidateVariableName("a_b"));
			Assert.False(mGroup.ValidateCategoryName("a.b"));
			Assert.True(mGroup.ValidateCategoryName("a b"));
			Assert.Equal(new[] { "Invalid Name", "Invalid Name" }, mSeen);
		}

		[Fact]
		public void ResourceKeysGiveTheirTextAndOtherTextStays()
		{
			// A '#' key gives its resource text or, when missing, itself without the '#'; text
			// without a leading '#', and null, come back unchanged.
			Assert.Equal("Name Already Exists", ResHandler.GetResStringByName("#AlreadyExistsTitleBar"));
			Assert.Equal("New Category", ResHandler.GetResStringByName("#New Category"));
			Assert.Equal("my #1", ResHandler.GetResStringByName("my #1"));
			Assert.Null(ResHandler.GetResStringByName(null));
		}
	}
}
