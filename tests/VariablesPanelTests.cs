using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
		private bool mAnswering;

		public VariablesPanelTests()
		{
			AcCalcCalcCtrl.UIData = new AcCalcUIData();
			AddVar("x", "2", AcCalcVarItem.varType.constant, "Numbers");
			AddVar("f", "x+1", AcCalcVarItem.varType.function, "Numbers");

			// answer each modal form in turn, from the message loop it runs in
			mTimer.Interval = 20;
			mTimer.Tick += delegate
			{
				Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
				if (form == null || mAnswering)
					return;
				mAnswering = true;
				mSeen.Add(form.Text);
				Action<Form> answer = mAnswers.Count > 0 ? mAnswers.Dequeue() : Reply(DialogResult.Cancel);
				form.BeginInvoke((MethodInvoker)delegate { mAnswering = false; answer(form); });
			};
			mTimer.Start();
		}

		public void Dispose()
		{
			mTimer.Dispose();
			mHost.Dispose();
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
			mHost = host ?? new CalculatorESW();
			if (host != null)
				host.Controls.Add(new AcCalcCalcCtrl(host));
			mHost.Show();
			Application.DoEvents();
			mGroup = Find<VariableGroupCtrl>(mHost).Single();
			mTree  = Find<VariableTreeControl>(mHost).Single();
		}

		private static IEnumerable<T> Find<T>(Control root)
		{
			return root.Controls.Cast<Control>().SelectMany(c => Find<T>(c)).Concat(root.Controls.OfType<T>());
		}

		private static AcCalcVarItem Var(string sName)
		{
			AcCalcVarCat cat;
			return AcCalcCalcCtrl.UIData.VarData.FindVariable(sName, out cat);
		}

		private TreeNode Node(string sCat, string sVar = null)
		{
			TreeNode cat = mTree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == sCat);
			return sVar == null || cat == null ? cat : cat.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == sVar);
		}

		private TreeNode Select(string sCat, string sVar = null)
		{
			return mTree.SelectedNode = Node(sCat, sVar);
		}

		private Button Header(string sText)
		{
			return Find<Button>(mGroup).Single(b => b.AccessibleName == sText || b.Text == sText);
		}

		private void Menu(Item item)
		{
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
			return form => { fill((T)form); form.AcceptButton.PerformClick(); };
		}

		private void Rename(TreeNode node, string sLabel)
		{
			mTree.SelectedNode = node;
			Menu(Item.eRename);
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
			Assert.Equal(1, mTree.Nodes.Count);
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

			Assert.Equal(new[] { "Numbers", "Sample variables" }, mTree.Nodes.Cast<TreeNode>().Select(n => n.Text));
			Assert.Equal("Value: 2\r\nType: Constant\r\nDescription: ", Node("Numbers", "x").ToolTipText);
			Assert.Equal(2, Node("Numbers", "x").ImageIndex);
			Assert.Equal(1, Node("Numbers", "f").ImageIndex);
			Assert.Equal("Name: Sample variables\r\nDescription: ", Node("Sample variables").ToolTipText);
			Assert.Equal(4, mTree.ImageList.Images.Count);
		}

		[Fact]
		public void NewVariableIsEvaluatedAndAddedUnderItsCategory()
		{
			Open();
			string sDefaultName = null;
			Answer(OK<VariableDialog>(d => { sDefaultName = d.VariableName; d.VariableValue = "2*3"; d.VariableCategory = "Other"; }));
			Header("New Variable...").PerformClick();

			Assert.Equal("Variable1", sDefaultName);
			Assert.Equal("6", Var("Variable1").msValue);
			Assert.Equal("Other", Node("Other", "Variable1").Parent.Text);

			Answer(OK<VariableDialog>(d => { d.VariableName = "g"; d.VariableIsConstant = false; d.VariableValue = "x*2"; }));
			Menu(Item.eNewVariable);
			Assert.Equal(AcCalcVarItem.varType.function, Var("g").msType);
			Assert.Equal("x*2", Node("Numbers", "g").ToolTipText.Split('\r')[0].Substring(7));
		}

		[Fact]
		public void NewVariableWithBadNameOrExpressionAsksAgain()
		{
			Open();
			Answer(OK<VariableDialog>(d => d.VariableName = "a b"), Reply(DialogResult.OK),
				   OK<VariableDialog>(d => d.VariableName = "x"), Reply(DialogResult.OK),
				   OK<VariableDialog>(d => { d.VariableName = "h"; d.VariableValue = "2*"; }), Reply(DialogResult.OK),
				   Reply(DialogResult.Cancel));
			Header("New Variable...").PerformClick();

			Assert.Equal(new[] { "Variable Definition", "Invalid Name", "Variable Definition", "Name Already Exists",
								 "Variable Definition", "Invalid Expression", "Variable Definition" }, mSeen);
			Assert.Null(Var("h"));
			Assert.Equal(2, Node("Numbers").Nodes.Count);
		}

		[Fact]
		public void NewCategoryGetsTheNextFreeNameAndStartsEditing()
		{
			AcCalcVarCat cat = new AcCalcVarCat();
			cat.mName = "New Category1";
			AcCalcCalcCtrl.UIData.VarData.mVarCategories.Add(cat);
			Open();
			Menu(Item.eNewCategory);

			Assert.NotNull(AcCalcCalcCtrl.UIData.VarData.FindCategory("New Category2"));
			Assert.True(Node("New Category2").IsEditing);
		}
	}
}
