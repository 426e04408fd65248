/*
 * Edits a Script entry with a condition and a query. The condition is a variable and column in
 * vxc1, an operator in ope1, and a compared variable, column and value in vcv1. The query is
 * edited in qb. FillControl loads all of these from the entry, and Save updates qb and then writes
 * the seven fields to the sngscript row keyed by lID. Cell 3 of Table1 holds the compared value
 * and is hidden for the IsDefined and IsNotDefined operators, on the server in Page_Load and in
 * the browser on change.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DbCommand = DravaTor.DbCommand;
using DbConnection = DravaTor.DbConnection;
using DbDataReader = DravaTor.DbDataReader;

namespace DravaTor.ScriptDesigner
{
	public class T19 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.WebControls.ImageButton				ibDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected System.Web.UI.HtmlControls.HtmlSelect				ope1;
		protected VariableXColumn									vxc1;
		protected VariableXColumnXValue								vcv1;
		protected System.Web.UI.WebControls.Literal					l;
		protected QueryBuilder										qb;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Page.IsPostBack)
			{
				// On postback the posted operator is selected again, so the visibility test below
				// uses it.
				C.Controls.ddl_SelectValue(ope1, C.Controls.ddl_SelectedValue(ope1));
			}

			int opeValue			= Parser.ToInt32(C.Controls.ddl_SelectedValue(ope1));
			// Cell 3 uses visibility rather than display, so it keeps its space when hidden. It is
			// hidden only when the operator is Operator.IsDefined or Operator.IsNotDefined, which
			// take no compared value.
			Table1.Rows[0].Cells[3].Style["visibility"] = C.Controls.Visibility(opeValue != Operator.IsDefined && opeValue != Operator.IsNotDefined);
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form, System.Web.UI.WebControls.Literal ddlVXC, System.Web.UI.WebControls.Literal ddlOperator1, System.Web.UI.WebControls.Literal ddlVCV)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			vxc1.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, l);

			C.Controls.ddl_Init(ope1);
			C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
			
			// The browser rule tests selectedIndex < 10 rather than the operator value tested in
			// Page_Load. It is appended to any existing onchange script.
			ope1.Attributes["onchange"]				+= C.Client.ID(Table1) + ".rows[0].cells[3].style.visibility = jsVisibility(this.selectedIndex < 10);";
			
			vcv1.FillControl(script.Var2(i), script.Col2(i), 0, script.Value2(i), null, ddlVCV, l);

			// OverrideText and Query are set before FillControl_Script, and Width is set
			// afterward.
			qb.OverrideText	= user.Dictionary[258];
			qb.Query		= script.Query(i);
			qb.FillControl_Script("DeleteQuery", form, script.conn);
			qb.Width		= 167;

			l.Text = Client.JavaScript(l.Text);
			lID.Text = script.ID(i).ToString();

		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user					= User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(DbCommand cmd)
		{
			int id						= Parser.ToInt32(lID.Text);

			// qb is updated before the save, so the query field gets qb.Query after that update.
			qb.Update(cmd.Connection);

			DataSaver ds			= new DataSaver("sngscript", id, cmd);
			ds.Add("var1",			vxc1.Variable);
			ds.Add("col1",			vxc1.Column);
			ds.Add("operator1",		Parser.ToInt32(C.Controls.ddl_SelectedValue(ope1)));
			ds.Add("var2",			vcv1.Variable);
			ds.Add("col2",			vcv1.Column);
			ds.Add("value2",		vcv1.Value);
			ds.Add("query",			qb.Query);
			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Only administrators outside demo mode can delete the entry.
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

				Script2.Delete(Parser.ToInt32(lID.Text), null, conn);

				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();
				Response.Redirect(C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
