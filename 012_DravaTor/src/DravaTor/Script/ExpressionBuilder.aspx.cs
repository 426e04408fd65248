/*
 * Edits a list of expression conditions in a grid whose row editors are the bracket,
 * column/variable, operator and and/or dropdowns. Every postback handler follows the same cycle:
 * SaveGrid snapshots the grid into a DataTable, the table is changed, and LoadGrid rebinds it with
 * the dropdowns as row templates. Rows come from the opener window through HfTable1 when
 * Script2.QS is 0, and otherwise from the database. btSave sends them back along the same route.
 * View state is held in the session rather than in the page.
 */
using System;
using System.Data.SqlClient;
using System.Data;

using DravaTor;
using DravaTor.C;

using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.Script
{
	public class ExpressionBuilder_Page : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblEmpty;
		protected System.Web.UI.WebControls.Button btCondition;
		protected DragDrop DragDrop1;
		protected System.Web.UI.WebControls.DropDownList braA;
		protected System.Web.UI.WebControls.DropDownList ope;
		protected System.Web.UI.WebControls.DropDownList braB;
		protected System.Web.UI.WebControls.DropDownList ao;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.DropDownList cl;
		protected System.Web.UI.WebControls.DropDownList cr;
		protected HfTable HfTable1;

		/// <summary>
		/// View state is kept in Session under the full request URL, query string included, so
		/// windows opened with the same URL share and overwrite one entry.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() 
		{
			return Session[Request.Url.ToString()];
		}
		protected override void SavePageStateToPersistenceMedium(object viewState) 
		{
			Session[Request.Url.ToString()]=viewState;
			// The hidden __VIEWSTATE field is emitted empty because the real state is held
			// server-side.
			RegisterHiddenField("__VIEWSTATE", "");
		}

		/// <summary>
		/// Parsed from the "count" query value; btSave_Click compares it with the saved row count.
		/// </summary>
		private int Count
		{
			get {return DravaTor.C.Parser.ToInt32(Request.QueryString["count"]);}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Assigns the administrator flag to Table1.Visible and tests it in one step;
			// non-administrators get a hidden editor and no database work.
			if(!(Table1.Visible=DravaTor.C.User.Current.Administrator)) return;

			SqlConnection cn=new SqlConnection(Conn.ConnectionString);
			cn.Open();

			// The dropdowns are filled on every request, postbacks included, because each handler
			// passes them to LoadGrid as row templates.
			C.ExpressionBuilder.FillBracketsA(braA);
			C.ExpressionBuilder.FillVariableXColumn(cl, FormInfo.QS, false, cn);
			C.ExpressionBuilder.FillOperator(ope);
			C.ExpressionBuilder.FillVariableXColumn(cr, FormInfo.QS, true, cn);
			C.ExpressionBuilder.FillBracketsB(braB);
			C.ExpressionBuilder.FillAndOr(ao);

			if(!this.Page.IsPostBack) 
			{
				lblEmpty.Text = Dictionary.NoConditions;

				btCondition.Text = Dictionary.AddCondition;
				Client.SetWaitButton(ToolbarTable, 0, btCondition, lblWait);
				btSave.Text = Dictionary.Save;
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				DragDrop1.InsertNewLineButton=btCondition;
				// A zero Script2.QS means there is no stored expression, so the rows are requested
				// from the opener window instead of loaded from the database.
				if(Script2.QS==0)
					HfTable1.GetFromOpener(true);
				else
					C.ExpressionBuilder.LoadGrid(dg, C.ExpressionBuilder.LoadData(Script2.QS, cn), FormInfo.QS, lblEmpty, braA, cl, ope, cr, braB, ao);

				DravaTor.C.Controls.ddl_ReduceTemplates(dg, braA, cl, ope, cr, braB, ao);
			}

			lTitle.Text=DravaTor.C.ViewFields.Title.Html(Dictionary.Expression, C.User.Current);
			
			cn.Close();
			cn.Dispose();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[]{Dictionary.Conditions}, new HtmlTable[]{Table2}, null);

			// The DragDrop link and HfTable1's button are wired here rather than in
			// InitializeComponent; both handlers rebind the grid.
			DragDrop1.lbt.Click += new EventHandler(lbt_Click);
			HfTable1.Button.Click += new EventHandler(lbt1_Click);
		}
		private void InitializeComponent()
		{
			dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.btCondition.Click += new System.EventHandler(this.btCondition_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			if(e.CommandName=="Delete")
			{
				// The grid is snapshotted before the row at the item's index is removed, so
				// unsaved edits in the other rows survive the rebind.
				DataTable dt=C.ExpressionBuilder.SaveGrid(dg);
				dt.Rows.RemoveAt(e.Item.ItemIndex);
				C.ExpressionBuilder.LoadGrid(dg, dt, FormInfo.QS, lblEmpty, braA, cl, ope, cr, braB, ao);

				DravaTor.C.Controls.ddl_ReduceTemplates(dg, braA, cl, ope, cr, braB, ao);
			}
		}
		private void btCondition_Click(object sender, System.EventArgs e)
		{
			DataTable dt=C.ExpressionBuilder.SaveGrid(dg);
			DragDrop1.InsertNewLine(dt, dg);
			C.ExpressionBuilder.LoadGrid(dg, dt, FormInfo.QS, lblEmpty, braA, cl, ope, cr, braB, ao);
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if(Sys.WebDemo) {Client.CloseWindow(); return;}

			DataTable dt=C.ExpressionBuilder.SaveGrid(dg);
			if(Script2.QS==0)
				HfTable1.SendToOpener(Response, dt, false, null, null);
			else
			{
				C.ExpressionBuilder.Save(Script2.QS, dt);
				// The opener is told only when the condition count crosses zero. With count=0 and
				// 3 saved rows, its tb field receives '3' and its update control is clicked. With
				// count=2 and 5 rows, nothing is sent.
				if(Count==0 && dt.Rows.Count!=0 || Count!=0 && dt.Rows.Count==0) Client.JavaScript_Void("try { opener.document.forms[0]['" + JsString(Request.QueryString["tb"]) + "'].value = '" + dt.Rows.Count + "'; opener.document.all['" + JsString(Request.QueryString["update"]) + "'].click(); } catch (e) {}");
			}

			Client.CloseWindow();
		}

		private static string JsString(string s)
		{
			if(s==null) return "";
			System.Text.StringBuilder sb=new System.Text.StringBuilder(s.Length);
			foreach(char ch in s)
			{
				if(ch=='\\' || ch=='\'' || ch=='"' || ch<' ' || ch=='<' || ch=='>' || ch=='&' || ch=='\u2028' || ch=='\u2029') sb.Append("\\u" + ((int)ch).ToString("x4"));
				else sb.Append(ch);
			}
			return sb.ToString();
		}

		private void lbt_Click(object sender, EventArgs e)
		{
			DataTable dt=C.ExpressionBuilder.SaveGrid(dg);
			DragDrop1.Drag(dt);
			C.ExpressionBuilder.LoadGrid(dg, dt, FormInfo.QS, lblEmpty, braA, cl, ope, cr, braB, ao);
		}

		/// <summary>
		/// HfTable1.Value holds the table received from the opener, rebound here with the same
		/// templates as the first load.
		/// </summary>
		private void lbt1_Click(object sender, EventArgs e)
		{
			C.ExpressionBuilder.LoadGrid(dg, HfTable1.Value, FormInfo.QS, lblEmpty, braA, cl, ope, cr, braB, ao);
			DravaTor.C.Controls.ddl_ReduceTemplates(dg, braA, cl, ope, cr, braB, ao);
		}
	}
}
