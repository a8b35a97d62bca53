/*
 * Builds modal dialogs for calculator variables and categories on a shared base that stacks
 * labelled fields downward and puts OK and Cancel beneath them. A subclass calls AddField for each
 * row and then AddButtons once, because the buttons and the client size are placed from the
 * running top offset that AddField advances. OK sets the dialog result only when the subclass's
 * FieldsValid accepts the fields, so an invalid entry leaves the dialog open, while Cancel closes
 * it directly. Name and category checks go to the VariableGroupCtrl each dialog is given.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.CalculatorUI
{
	/// <summary>
	/// A dialog of labelled fields, one a row, with OK and Cancel; OK closes it only when its fields are valid
	/// </summary>
	public abstract class AcCalcDialog : Form
	{
		/// <summary>
		/// Top of the next row; each AddField moves it down 30 pixels, so after five fields it is
		/// 160.
		/// </summary>
		private int mnNextTop = 10;

		protected AcCalcDialog(string sTitle)
		{
			Text            = ResHandler.GetResStringByName(sTitle);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox     = false;
			MinimizeBox     = false;
			ShowInTaskbar   = false;
		}

		protected void AddField(string sLabel, Control field)
		{
			Label label = new Label();
			label.Text = ResHandler.GetResStringByName(sLabel);
			label.SetBounds(10, mnNextTop + 3, 90, 20);
			field.SetBounds(100, mnNextTop, 200, 22);
			Controls.Add(label);
			Controls.Add(field);
			mnNextTop += 30;
		}

		protected void AddButtons()
		{
			Button btnOK = new Button();
			btnOK.Text = ResHandler.GetResStringByName("#OK");
			// With the variable dialog's five fields the buttons sit at 166 and the client height
			// is 202, leaving 11 pixels under them.
			btnOK.SetBounds(144, mnNextTop + 6, 75, 25);
			// OK gets no DialogResult, so a click never closes the dialog by itself; OK_Click
			// decides after validating.
			btnOK.Click += new EventHandler(OK_Click);

			Button btnCancel = new Button();
			btnCancel.Text = ResHandler.GetResStringByName("#Cancel");
			btnCancel.SetBounds(225, mnNextTop + 6, 75, 25);
			btnCancel.DialogResult = DialogResult.Cancel;

			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			// Enter goes through OK_Click, so validation still runs; Escape closes through Cancel.
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize   = new Size(310, mnNextTop + 42);
		}

		private void OK_Click(object sender, EventArgs e)
		{
			if (FieldsValid())
				DialogResult = DialogResult.OK;
		}

		protected abstract bool FieldsValid();
	}

	/// <summary>
	/// Dialog for a new or edited variable
	/// </summary>
	public class VariableDialog : AcCalcDialog
	{
		private VariableGroupCtrl mGroup;
		private string mOpenedName;
		private TextBox mName = new TextBox();
		private RadioButton mConstant = new RadioButton();
		private RadioButton mFunction = new RadioButton();
		private TextBox mValue = new TextBox();
		private ComboBox mCategory = new ComboBox();
		private TextBox mDescription = new TextBox();

		public VariableDialog(VariableGroupCtrl group) : base("#Variable Definition")
		{
			mGroup = group;

			Panel typePanel = new Panel();
			mConstant.Text = ResHandler.GetResStringByName("#Constant");
			mConstant.SetBounds(0, 0, 95, 22);
			mConstant.Checked = true;
			mFunction.Text = ResHandler.GetResStringByName("#Function");
			mFunction.SetBounds(100, 0, 95, 22);
			typePanel.Controls.Add(mConstant);
			typePanel.Controls.Add(mFunction);

			AddField("#Name:", mName);
			AddField("#TypeNoAccelerator:", typePanel);
			AddField("#Value:", mValue);
			AddField("#Category:", mCategory);
			AddField("#Description:", mDescription);
			AddButtons();
		}

		public string VariableName
		{
			get { return mName.Text; }
			set { mName.Text = value; }
		}

		public string VariableValue
		{
			get { return mValue.Text; }
			set { mValue.Text = value; }
		}

		public string VariableDescription
		{
			get { return mDescription.Text; }
			set { mDescription.Text = value; }
		}

		public bool VariableIsConstant
		{
			get { return mConstant.Checked; }
			set
			{
				mConstant.Checked = value;
				mFunction.Checked = !value;
			}
		}

		/// <summary>
		/// The category as shown
		/// </summary>
		public string VariableCategory
		{
			get { return mCategory.Text; }
			set { mCategory.Text = value; }
		}

		/// <summary>
		/// The name of the category shown, or the text typed for a new one
		/// </summary>
		public string GlobalizedVariableCategory
		{
			get
			{
				foreach (string sName in mGroup.GetVariableCategories())
				{
					// The combo shows resolved texts, so picking the entry for a stored key such
					// as "#Sample variables" maps back to that key; typed text matching no
					// category comes back unchanged.
					if (ResHandler.GetResStringByName(sName) == VariableCategory)
						return sName;
				}
				return VariableCategory;
			}
		}

		public AcCalcVarItem VariableItem
		{
			get
			{
				// A new item is built on each read, so changing the returned item does not touch
				// the dialog.
				AcCalcVarItem item = new AcCalcVarItem();
				item.mName         = VariableName;
				item.msValue       = VariableValue;
				item.msDescription = VariableDescription;
				item.msType        = VariableIsConstant ? AcCalcVarItem.varType.constant : AcCalcVarItem.varType.function;
				return item;
			}
		}

		public void BuildCategoryCombo()
		{
			// Cleared first so repeated calls do not duplicate entries; the first category is
			// preselected when any exist.
			mCategory.Items.Clear();
			foreach (string sName in mGroup.GetVariableCategories())
			{
				mCategory.Items.Add(ResHandler.GetResStringByName(sName));
			}
			if (mCategory.Items.Count > 0)
				mCategory.SelectedIndex = 0;
		}

		// remember the name the dialog opens with: that one may exist
		protected override void OnVisibleChanged(EventArgs e)
		{
			// Captured on showing, so the fields must be filled before the dialog opens for an
			// edit to keep its own name.
			if (Visible)
				mOpenedName = VariableName;
			base.OnVisibleChanged(e);
		}

		protected override bool FieldsValid()
		{
			if (!mGroup.ValidateVariableName(VariableName))
				return false;

			// An unchanged name skips the duplicate check; any other name the group already knows
			// is refused with a warning.
			if (VariableName != mOpenedName && mGroup.VariableExists(VariableName))
			{
				MessageBox.Show(ResourceUtil.FormatByLocale(ResHandler.GetResStringByName("#VariableAlreadyExistsAlert"), VariableName),
								ResHandler.GetResStringByName("#AlreadyExistsTitleBar"),
								MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			// The category is checked as shown, not as the key GlobalizedVariableCategory maps it
			// to.
			return mGroup.ValidateCategoryName(VariableCategory);
		}
	}

	/// <summary>
	/// Dialog for an edited category
	/// </summary>
	public class CategoryDialog : AcCalcDialog
	{
		private VariableGroupCtrl mGroup;
		private TextBox mName = new TextBox();
		private TextBox mDescription = new TextBox();

		public CategoryDialog(VariableGroupCtrl group) : base("#Category Definition")
		{
			mGroup = group;
			AddField("#Name:", mName);
			AddField("#Description:", mDescription);
			AddButtons();
		}

		public string CategoryName
		{
			get { return mName.Text; }
			set { mName.Text = value; }
		}

		public string CategoryDescription
		{
			get { return mDescription.Text; }
			set { mDescription.Text = value; }
		}

		protected override bool FieldsValid()
		{
			// An empty name is refused before the group's check is asked.
			return CategoryName.Length > 0 && mGroup.ValidateCategoryName(CategoryName);
		}
	}
}
