/*
 * Edits a row holding a condition and a line number. The condition is a variable or column, an
 * operator, and a second variable, column or typed value; the line number is picked in ddl.
 * FillControl loads the stored values into these controls and keeps the row ID in lID, and Save
 * writes all seven fields back to that sngscript record. Page_Load reselects both lists on
 * postback, hides the operand cell for IsDefined and IsNotDefined, and sets the lLine label.
 * Administrators outside demo mode can delete the row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	// Skip/Jump.
	public class T8 : UserControl
	{
		// EMEMS. Begin.
		protected Literal  lID;
		protected HtmlTable Table1;
		protected Literal lLine;
		protected ImageButton ibDelete;
		protected HtmlGenericControl lbl;
		protected HtmlSelect ope1;
		protected HtmlSelect ddl;
		protected VariableXColumn vxc;
		protected Literal l;
		protected VariableXColumnXValue vcv;
		// EMEMS. End.

		private DravaTor.C.User user;

		private void Page_Load(object sender, EventArgs e)
		{
			// Both drop-downs are reselected to their posted values on postback, so the user's
			// choices survive the round trip.
			if (Page.IsPostBack) {DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1)); DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Controls.ddl_SelectedValue(ddl));}

			int i = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));
 
			// The fourth cell of the first row is shown for every operator except IsDefined and
			// IsNotDefined.
			Table1.Rows[0].Cells[3].Style["visibility"] = DravaTor.C.Controls.Visibility(i != Operator.IsDefined && i != Operator.IsNotDefined);
			// lLine gets entry 388 of the user's dictionary on every load, not only on the first
			// request.
			lLine.Text = user.Dictionary[388];
		}

		internal void FillControl(DravaTor.C.Script script, int i, Literal ddlVXC, Literal ddlOperator1, Literal ddlVCV, Literal ddlLine)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			vxc.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, l);
			DravaTor.C.Controls.ddl_Init(ope1); DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l); 
			// The appended client handler hides or shows the same cell when the selected index is
			// below 10. Script already in onchange runs first.
			ope1.Attributes["onchange"] += DravaTor.C.Client.ID(Table1) + ".rows[0].cells[3].style.visibility = jsVisibility(this.selectedIndex < 10);";
			vcv.FillControl(script.Var2(i), script.Col2(i), 0, script.Value2(i), null, ddlVCV, l);
			// The stored line number is matched by its string form against the list values, with
			// ddlLine as the template and l collecting output.
			DravaTor.C.Controls.ddl_Init(ddl); DravaTor.C.Controls.ddl_SelectValue(ddl, script.Line(i).ToString(), ddlLine, l);
			// l is wrapped by Client.JavaScript only after all three fills have added to it.
			l.Text = Client.JavaScript(l.Text);

			lID.Text = script.ID(i).ToString();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
		}

		private void InitializeComponent()
		{   
			this.ibDelete.Click += new ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion

		public void Save(DbCommand cmd)
		{
			// Both list values are parsed to int by Parser.ToInt32 before being written. This Save
			// has no e-mail step.
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			ds.Add("var1", vxc.Variable);
			ds.Add("col1", vxc.Column);
			ds.Add("operator1", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1)));
			ds.Add("var2", vcv.Variable);
			ds.Add("col2", vcv.Column);
			ds.Add("value2", vcv.Value);
			ds.Add("line", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ddl)));
			ds.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			// Deletion requires administrator rights and Sys.Demo being false; otherwise nothing
			// happens.
			if (user.AdministratorRights && !DravaTor.C.Sys.Demo)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();

				DravaTor.C.Script2.Delete(Parser.ToInt32(lID.Text), null, conn); DravaTor.C.QueryBuilder.ClearCache(true, conn); DravaTor.C.Script.ClearCache(true, conn);
				conn.Close(); conn.Dispose();

				// The hosting page must be a Script.Script, or this cast throws.
				Response.Redirect(DravaTor.C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
