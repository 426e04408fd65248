/*
 * Edits a column as a single-select list box. Update clears the items and refills them: ValuesType
 * 0 splits the variable-replaced Values text on ';', and type 1 fills the list from a query. It
 * then reselects the stored value, or the current selection when there is no data source. SetValue
 * keeps a stored value that is not among the options by inserting it at the top. InitControl must
 * run first, because GetValue, Page_Load and bt_Click all read the eci it stores.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor{
	public class _ListBox : System.Web.UI.UserControl{
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.WebControls.ListBox lb;
		protected System.Web.UI.WebControls.Literal lHelp;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlAnchor p;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		private int index;
		
		private void Page_Load(object sender, System.EventArgs e){
			if (eci!=null){
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
			}
		}

		public HtmlTable _Table2{
			get{
				return Table2;
			}
		}

		internal void LoadDefaultValue(ExtendedColumnInfo eci, int i, int id){
			// The default is written only for a new record (id 0) or when Default_UseEver is set.
			if (id==0 || eci.Default_UseEver(i))
				eci.ds.Set(eci.DbName(i), eci.DefaultValue(i, null, null, null));
		}

		internal void SetValue(ExtendedColumnInfo eci, int i, string value){
			// For example, with options "A;B" and a stored "C", a translated item C is inserted at
			// index 0 and selected. An empty value is never inserted.
			if (value.Length!=0 && lb.Items.FindByValue(value)==null)
				lb.Items.Insert(0, new ListItem(eci.user.Translate(value), value));
			DravaTor.C.Controls.lb_SelectValue(lb, value);
		}
		internal void SetValue(ExtendedColumnInfo eci, int i){
			SetValue(eci, i, eci.ds.Get(eci.DbName(i)).ToString());
		}

		public string GetValue(){
			// The selected value has unsafe tags removed before it is returned for saving.
			return eci.user.RemoveUnsafeTags(lb.SelectedValue);
		}

		internal void InitControl(ExtendedColumnInfo eci, int i){
			eci.SaveControl(i, lb.ClientID, Table1.ClientID, lbl.ClientID);
			this.eci=eci;
			index=i;
			// A required-field validator is added into the first cell of Table2.
			if (eci.RequiredField(i)) Table2.Rows[0].Cells[0].Controls.Add(Validation.RequiredField(lb, eci.Name(i)));
		}

		internal void FillControl(ExtendedColumnInfo eci, int i, bool saveEnabled){
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, lb);
			if (eci.TabIndex==1) eci.conn.ClientEvents.OnLoad.Append(Client.Focus(lb));
			lb.TabIndex=eci.TabIndex++;
			lb.Width=eci.Width(i);
			// A Rows value of zero or less falls back to the row count of a new default
			// Columns.ListBox.
			lb.Rows=eci.Rows(i)>0 ? eci.Rows(i) : new C.Columns.ListBox(0, eci.user.Dictionary, null).Rows;
			string s;
			// Each handler is appended to any script already set in that attribute rather than
			// replacing it.
			if ((s=eci.ReplaceVariables(eci.OnBlur(i), true)).Length!=0) lb.Attributes["onblur"]+=s;
			if ((s=eci.ReplaceVariables(eci.OnChange(i), true)).Length!=0) lb.Attributes["onchange"]+=s;
			if ((s=eci.ReplaceVariables(eci.OnClick(i), true)).Length!=0) lb.Attributes["onclick"]+=s;
			if ((s=eci.ReplaceVariables(eci.OnFocus(i), true)).Length!=0) lb.Attributes["onfocus"]+=s;

			eci.SetupPicker(null, i, p, imp, Table2, 1, false);
			eci.SetupButton(i, bt, Table2, 2, js);
			eci.SetupHelp(i, lHelp, true, f2, false);
			if (!saveEnabled) lb.Enabled=Table2.Rows[0].Cells[1].Visible=Table2.Rows[0].Cells[2].Visible=false;
			Update(eci, i);
		}

		internal void Update(ExtendedColumnInfo eci, int i){
			// The current value is read before Clear, because clearing the items would lose the
			// selection.
			string s=eci.ds!=null ? eci.ds.Get(eci.DbName(i)).ToString() : lb.SelectedValue;
			lb.Items.Clear();
			string v;
			switch (eci.ValuesType(i)){
				case 0: v=eci.ReplaceVariables(eci.Values(i), false);
					// Items display translated text but keep the raw value. An empty list text
					// produces no items rather than one empty item, and any other ValuesType
					// leaves the list empty.
					if (v.Length!=0) foreach (string value in v.Split(';')) lb.Items.Add(new ListItem(eci.user.Translate(value), value));
					break;
				case 1: eci.SetQueryValues(i, lb.Items); break;
			}
			SetValue(eci, i, s);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e){
			InitializeComponent();
			base.OnInit(e);
		}
		// NOTE: The following procedure is required by the Web Form Designer
		// Do not modify it using the code editor.
		private void InitializeComponent(){   
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void bt_Click(object sender, System.EventArgs e){
			// Runs the script attached to this column by its ID, using the eci set in InitControl.
			new PageInfo(Page).RunScript(eci.ID(index), false, false, true, null, true);
		}

		private ExtendedColumnInfo eci=null;
	}
}
