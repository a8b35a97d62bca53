using System;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Windows;
using Autodesk.Windows.Themes;
using Autodesk.AutoCAD.CalculatorUI.CalculatorControl;

namespace Autodesk.AutoCAD.CalculatorUI
{
	[Flags]
	public enum GroupControlStyles
	{
		GroupToolTips        = 1,	// header buttons show their text as tooltip
		AddVisibilitySetting = 2,	// header button that collapses and expands the group
	}

	/// <summary>
	/// An image button in a group's header; its text is its tooltip
	/// </summary>
	public class GroupControlHeaderButton : Button
	{
		public GroupControlHeaderButton(Bitmap bitmap, string sText)
		{
			AccessibleName = sText;
			FlatStyle      = FlatStyle.Flat;
			Dock           = DockStyle.Right;
			Width          = 22;
			Bitmap         = bitmap;
		}

		public Bitmap Bitmap
		{
			get { return (Bitmap)Image; }
			set
			{
				Image = value;
				if (value != null)
					Width = value.Width + 6;
			}
		}
	}

	/// <summary>
	/// Scrollable pane of the calculator's groups
	/// </summary>
	public class GroupsPane : Panel
	{
		public AcCalcCalcCtrl mParent;

		public GroupsPane(AcCalcCalcCtrl parent)
		{
			mParent    = parent;
			AutoScroll = true;
		}
	}

	/// <summary>
	/// Base of the calculator's groups: a header with title and buttons above the group's body
	/// </summary>
	public class GroupControl : Panel
	{
		public GroupsPane mParent;
		public AcCalcGroupData mData;

		private Panel mHeader;
		private Label mTitle;
		private Button mbtnVisibility;
		private ToolTip mHeaderToolTip;
		private GroupControlStyles mStyles;
		private bool mMinimized;

		public GroupControl(GroupsPane parent)
		{
			mParent = parent;
			Dock    = DockStyle.Top;

			mHeader = new Panel();
			mHeader.Dock   = DockStyle.Top;
			mHeader.Height = 22;

			mTitle = new Label();
			mTitle.Dock      = DockStyle.Fill;
			mTitle.TextAlign = ContentAlignment.MiddleLeft;
			mHeader.Controls.Add(mTitle);

			mHeaderToolTip = new ToolTip();
			Controls.Add(mHeader);
		}

		public AcCalcCalcCtrl CalcControl
		{
			get { return mParent.mParent; }
		}

		public bool Minimized
		{
			get { return mMinimized; }
		}

		/// <summary>
		/// Keep the data and title the header with its name
		/// </summary>
		public virtual Boolean Populate(AcCalcGroupData data)
		{
			if (data == null)
				return false;

			mData = data;
			mTitle.Text = ResHandler.GetResStringByName(data.mName);
			OnUpdateTitleBar();
			return true;
		}

		public void AddStyle(GroupControlStyles style)
		{
			mStyles |= style;

			if (style == GroupControlStyles.AddVisibilitySetting && mbtnVisibility == null)
			{
				mbtnVisibility = new Button();
				mbtnVisibility.Text      = "-";
				mbtnVisibility.FlatStyle = FlatStyle.Flat;
				mbtnVisibility.Dock      = DockStyle.Right;
				mbtnVisibility.Width     = 22;
				mbtnVisibility.Click    += new EventHandler(ToggleVisibility);
				mHeader.Controls.Add(mbtnVisibility);
			}
		}

		public void AddTitleButton(GroupControlHeaderButton button)
		{
			if ((mStyles & GroupControlStyles.GroupToolTips) != 0)
				mHeaderToolTip.SetToolTip(button, button.AccessibleName);

			mHeader.Controls.Add(button);
		}

		/// <summary>
		/// Collapse or expand the group's body
		/// </summary>
		private void ToggleVisibility(object sender, EventArgs e)
		{
			mMinimized = !mMinimized;
			mbtnVisibility.Text = mMinimized ? "+" : "-";

			foreach (Control control in Controls)
			{
				if (control != mHeader)
					control.Visible = !mMinimized;
			}
			OnUpdateTitleBar();
			PerformLayout();
		}

		// the header stays above whatever body the group adds
		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			mHeader.SendToBack();
		}

		// the group is as high as its header and, unless minimized, its body
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);

			int nHeight = 0;
			foreach (Control control in Controls)
			{
				if (control == mHeader || !mMinimized)
					nHeight += control.Height;
			}
			Height = nHeight;
		}

		protected virtual void OnUpdateTitleBar()
		{
		}

		public virtual Boolean KeepFocus()
		{
			return false;
		}

		public virtual void ThemeChanged(PaletteTheme theme)
		{
			if (theme == null)
			{
				theme = ThemeManager.PaletteSettings.CurrentTheme;
			}
			mHeader.ForeColor = AcCalcTheme.FromMediaColor(theme.PaletteTextActiveColor);
			mHeader.BackColor = AcCalcTheme.FromMediaColor(theme.TreeControlLineColor);
		}
	}
}
