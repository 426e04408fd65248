/*
 * Edits one form column as a RichTextBox. InitControl registers the inner TextBox's client ID and
 * stores eci and index for Page_Load's snap setup. FillControl sizes the editor, sets validation
 * and read-only state, and in comment mode locks the editor and shows a button that opens
 * RichComment.aspx. Values move as plain strings through SetValue and GetValue, with no tag
 * filtering.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	///		Summary description for _RichTextBox.
	/// </summary>
	public class _RichTextBox : UserControl
	{
        // CONTROLS/DESIGNER
        protected Literal lHelp, f0, f1;
        protected Button btComment;
        protected HtmlTable Table1, Table2;
		protected HtmlAnchor p;
		protected HtmlImage imp;
		protected RichTextBox rtb;
		protected HtmlGenericControl lbl;
		protected Literal snap, snap2;
		protected Literal f2;
		protected HtmlAnchor a;
		
        // INSTANCE MEMBERS
        private ExtendedColumnInfo eci = null;
		private int index;

		private void Page_Load(object sender, EventArgs e)
		{
			if (eci != null)
			{
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
			}
		}

		public HtmlTable _Table2
		{
			get { return Table2; }
		}

		public RichTextBox RichTextBox
		{
			get { return rtb; }
		}

		internal void LoadDefaultValue(ExtendedColumnInfo eci, int i, int id)
		{
			// Writes the default only for a new record (id 0) or when the column's default must
			// always apply.
			if (id == 0 || eci.Default_UseEver(i)) eci.ds.Set(eci.DbName(i), eci.DefaultValue(i, null, null, null));
		}

		internal void SetValue(string value)
		{
			rtb.Value = value;
		}

		internal void SetValue(ExtendedColumnInfo eci, int i)
		{
			SetValue(eci.ds.Get(eci.DbName(i)).ToString());
		}

		public string GetValue()
		{
			return rtb.Value;
		}

		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			// The inner TextBox's client ID is registered, not the wrapper's, so client script
			// reaches the element that holds the value.
			eci.SaveControl(i, rtb.TextBox.ClientID, Table1.ClientID, lbl.ClientID);
			this.eci = eci; index = i;
		}

		internal void FillControl(ExtendedColumnInfo eci, int i, bool saveEnabled)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			C.Controls.Fill(lbl, rtb);
			// The tab counter is passed by ref so the editor advances the shared eci.TabIndex
			// itself.
			rtb.SetTabIndex(ref eci.TabIndex, eci.conn.ClientEvents);
			rtb.Width = eci.Width(i);
			rtb.Height = eci.Height(i);
			rtb.UpdateHeight = true;
			if (eci.RequiredField(i)) rtb.EnableValidator(eci.Name(i));
			if (eci.ReadOnly(i)) rtb.ContentEditable = false;
			if (eci.Comment(i))
			{
				rtb.ContentEditable = false;
				string order = eci.HideFooter(i);
				// Any sort order other than exactly "ASC" or "DESC", including lowercase, falls
				// back to "ASC".
				if (order != "ASC" && order != "DESC") order = "ASC";
				btComment.Visible = true;
				// FilterGroup 0 uses dictionary entry 621 as the caption; any other group uses the
				// column's Symbol.
				btComment.Text = eci.FilterGroup(i) == 0 ? eci.user.Dictionary[621] : eci.Symbol(i);
				// The script is appended to any existing onclick, and "return false" stops the
				// button from posting back.
				btComment.Attributes["onclick"] += Client.Open("RichComment.aspx?tb=" + rtb.TextBox.ClientID + "&author=" + eci.TextType(i) + "&sortorder=" + order) + " return false;";
			}
			// These top paddings apply only to an editable, non-comment editor.
			if (!eci.ReadOnly(i) && !eci.Comment(i)) { Table1.Rows[1].Cells[1].Style["padding-top"] = Table1.Rows[1].Cells[3].Style["padding-top"] = "51px"; Table2.Rows[0].Cells[1].Style["padding-top"] = "47px" ; }
			// Case-insensitive substring test, so the marker may appear anywhere in the default
			// text.
			if (eci.Default(i).ToLower().IndexOf("#treepicker#") != -1) rtb.TreePicker = true;
			eci.SetupPicker(null, i, p, imp, Table2, 1, false);
			eci.SetupHelp(i, lHelp, true, f2, false);
			// When saving is off, the editor is locked and the picker cell (index 1) is hidden.
			if (!saveEnabled) rtb.ContentEditable = Table2.Rows[0].Cells[1].Visible = false;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion
	}
}
