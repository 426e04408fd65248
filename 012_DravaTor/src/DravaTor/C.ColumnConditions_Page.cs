/*
 * Admin-only dialog that edits a list of column conditions, where each row holds an opening
 * bracket, column, operator, closing bracket and an and/or choice, in the DataGrid dg. Rows arrive
 * from the opener through HfTable1 and go back through it on save. Each editing action makes the
 * same round trip: it reads the grid into a DataTable with SaveGrid_ColumnConditions, changes the
 * table by deleting, inserting or dragging, and rebinds with LoadGrid_ColumnConditions. View state
 * is kept in Session, not in the page. Before returning, the built condition is tried in a SELECT
 * on the form's table, so a condition the database rejects is reported and not sent.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.VisualBasic;
namespace DravaTor
{
	public class ColumnConditions_Page : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btCondition;
		protected DragDrop DragDrop1;
		protected System.Web.UI.WebControls.Label lblEmpty;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.DropDownList braA;
		protected System.Web.UI.WebControls.DropDownList ope;
		protected System.Web.UI.WebControls.DropDownList braB;
		protected System.Web.UI.WebControls.DropDownList ao;
		protected System.Web.UI.WebControls.DropDownList c;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected HfTable HfTable1;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;

		/// <summary>
		/// Because the Session key is fixed, every open instance of this page in one session reads
		/// and writes the same state.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["ViewState_ColumnConditions"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["ViewState_ColumnConditions"] = viewState;
			// The real state stays in Session; the page only emits an empty __VIEWSTATE field.
			RegisterHiddenField("__VIEWSTATE",""); 
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (! (Table1.Visible = C.User.Current.Administrator)) return; // admin

			SqlConnection conn = new SqlConnection(C.Conn.ConnectionString);
			conn.Open();
			
			// fill controls
			C.QueryBuilder.FillBracketsA(braA);
			// The column choices come from the form C.FormInfo.QS, read over the connection opened
			// just above.
			C.QueryBuilder.FillColumn(c, C.FormInfo.QS, true, false, conn);
			C.QueryBuilder.FillOperator(ope, false);
			C.QueryBuilder.FillBracketsB(braB);
			C.QueryBuilder.FillAndOr(ao);

			if (! Page.IsPostBack)
			{
				// Only the first load takes rows from the opener; later requests work from the
				// grid's own state.
				HfTable1.GetFromOpener(true);

				lblEmpty.Text = C.Dictionary.NoConditions;

				btCondition.Text = C.Dictionary.AddCondition;
				C.Client.SetWaitButton(ToolbarTable, 0, btCondition, lblWait);
				btSave.Text = C.Dictionary.Save;
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				DragDrop1.InsertNewLineButton = btCondition;

				// ddl_ReduceTemplates follows each full reload of the grid (first load, delete and
				// opener load); the insert and drag handlers do not call it.
				C.Controls.ddl_ReduceTemplates(dg, new DropDownList[] { braA, c, ope, braB, ao});
			}

			lTitle.Text = C.ViewFields.Title.Html(C.Dictionary.Conditions, C.User.Current);

			conn.Close();
			conn.Dispose();
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { C.Dictionary.General }, new HtmlTable[] { Table2 }, Table3);
			DragDrop1.lbt.Click += new System.EventHandler(lbt_Click);
			HfTable1.Button.Click += new EventHandler(lbt1_Click);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.dg.ItemCommand += new DataGridCommandEventHandler(this.dg_ItemCommand);
			this.btCondition.Click += new System.EventHandler(this.btCondition_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (e.CommandName == "Delete")
			{
				DataTable dt = C.QueryBuilder2.SaveGrid_ColumnConditions(dg);
				// The removed row is the one at the clicked item's index, which assumes the grid
				// items and the DataTable rows are in the same order.
				dt.Rows.RemoveAt(e.Item.ItemIndex);

				C.QueryBuilder2.LoadGrid_ColumnConditions(dg, dt, lblEmpty, braA, c, ope, braB, ao);

				C.Controls.ddl_ReduceTemplates(dg, new DropDownList[] { braA, c, ope, braB, ao});
			}
		}

		private void btCondition_Click(object sender, System.EventArgs e)
		{
			DataTable dt = C.QueryBuilder2.SaveGrid_ColumnConditions(dg);
			// DragDrop1 receives both the table and the grid to add the new row, and the result is
			// rebound right after.
			DragDrop1.InsertNewLine(dt, dg);
			C.QueryBuilder2.LoadGrid_ColumnConditions(dg, dt, lblEmpty, braA, c, ope, braB, ao);

		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (! C.User.Current.Administrator) return; // admin
      if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }

			DataTable t = C.QueryBuilder2.SaveGrid_ColumnConditions(dg);

			// test sql
			C.FormInfo f = new C.FormInfo(C.FormInfo.QS, (SqlConnection)null);
			string sql = new C.QueryBuilder(f.DbName, t, (SqlConnection)null).GetCondition(false, null);
			// An empty condition is not tested and is sent to the opener as is.
			if (sql != "")
				try { C.Sys.DT("SELECT * FROM [" + f.DbName + "] WHERE 0=0" + sql); }
				catch (Exception Ex) { C.Client.Error(lblMessage.Text = C.Dictionary.InvalidCondition, sql + ": " + Ex.Message); return; }

			// The same table that passed the test is returned to the opener.
			HfTable1.SendToOpener(Response, t, false, null, null);
			C.Client.CloseWindow();
		}

		private void lbt_Click(object sender, EventArgs e)
		{
			DataTable dt = C.QueryBuilder2.SaveGrid_ColumnConditions(dg);
			// This is the postback from DragDrop1's link button: the grid is read, handed to
			// DragDrop1.Drag and rebound.
			DragDrop1.Drag(dt);
			C.QueryBuilder2.LoadGrid_ColumnConditions(dg, dt, lblEmpty, braA, c, ope, braB, ao);
		}

		private void lbt1_Click(object sender, EventArgs e)
		{
			// The handler for HfTable1's button loads the grid from HfTable1.Value and replaces
			// the rows it held.
			C.QueryBuilder2.LoadGrid_ColumnConditions(dg, HfTable1.Value, lblEmpty, braA, c, ope, braB, ao);
			C.Controls.ddl_ReduceTemplates(dg, new DropDownList[] { braA, c, ope, braB, ao});
		}
}
}
