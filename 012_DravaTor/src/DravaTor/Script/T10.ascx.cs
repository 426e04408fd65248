/*
 * A user control that edits one script line: an expression, a variable or column target, a first
 * value and an optional second value joined by an operator. FillControl copies row i of a C.Script
 * into the controls, drawing list options from template lists supplied by the page. Save writes
 * the edits back to that row of sngscript, using the id kept in lID and the caller's command.
 * Delete removes the line immediately and redirects, keeping the scroll position.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class T10 : System.Web.UI.UserControl
	{
		protected Literal lID;
		protected HtmlTable Table1;
		protected Label Label1;
		protected ImageButton ibDelete;
		protected DropDownList ope2;
		protected Label lbl;
		protected VariableXColumn vxc;
		protected VariableXColumnXValue vcv1;
		protected VariableXColumnXValue vcv2;
		protected Literal l;
		protected ExpressionBuilder eb;
		#region Web Form Designer

		//// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		private void Page_Load(object sender, System.EventArgs e)
		{
			// On postback the posted operator is selected again before the visibility check below
			// reads it.
			if (Page.IsPostBack)
			{
				C.Controls.ddl_SelectValue(ope2, C.Controls.ddl_SelectedValue(ope2));
			}
			int ope = Parser.ToInt32(C.Controls.ddl_SelectedValue(ope2));
			// Cell 7, which holds the second value, is shown only when the operator is not 0. This
			// matches the onchange script that FillControl attaches.
			Table1.Rows[0].Cells[7].Style["display"] =
				C.Controls.Display(ope != 0);
		}
		public void FillControl(C.Script script, int i, int form,
			DropDownList ddlVariable, DropDownList ddlVXC,
			DropDownList ddlVCV, DropDownList ddlOperator2)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;
			
			vxc.FillControl(script.Var1(i), script.Col1(i),
				(script.Action == -1) ? ddlVariable : ddlVXC, l);
			vcv1.FillControl(script.Var3(i), script.Col3(i), script.Value3(i),
				ddlVCV, l);
			C.Controls.ddl_Init(ope2);
			C.Controls.ddl_SelectValue(ope2, script.Operator2(i).ToString(),
				ddlOperator2, l);
			// The script is appended with +=, so any onchange handler already present is kept.
			ope2.Attributes["onchange"] +=
				Table1.ClientID + ".rows(0).cells(7).style.display = " + 
				"jsDisplay(this.selectedIndex != 0);";
			
			vcv2.FillControl(script.Var4(i), script.Col4(i), script.Value4(i),
				ddlVCV, l);

			l.Text = Client.JavaScript(l.Text);
			// lID holds the row id that Save and delete read on later postbacks.
			lID.Text = script.ID(i).ToString();
		}
		/// <summary>
		/// The caller's cmd is reused so this line's write joins whatever transaction that command
		/// carries.
		/// </summary>
		public void Save(SqlCommand cmd)
		{
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			ds.Add("var1", vxc.Variable);
			ds.Add("col1", vxc.Column);
			ds.Add("var3", vcv1.Variable);
			ds.Add("col3", vcv1.Column);
			ds.Add("value3", vcv1.Value);
			ds.Add("operator2", C.Controls.ddl_SelectedValue(ope2));
			ds.Add("var4", vcv2.Variable);
			ds.Add("col4", vcv2.Column);
			ds.Add("value4", vcv2.Value);
			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			// The cast requires the hosting page to be Script; the redirect reloads it at the
			// current scroll offsets.
			Response.Redirect(C.DragDrop.URL(((Script)Page).ScrollX, ((Script)Page).ScrollY));
		}
	}
}
