/*
 * Edits a list of filter conditions for the form named by the query string, held as grid rows that
 * each handler reads into a DataTable with SaveGrid, changes, and rebinds with LoadGrid. Page_Load
 * refills the five template dropdowns on every request before any handler runs, and loads stored
 * conditions only on first load, choosing the lookup by C.Sys.QS_ID. Saving turns the rows into a
 * condition string, test-runs it against the form's table and stores it. It then either refreshes
 * the opener or, when QS_ID is zero, sets the opener's hidden field and clicks its button. View
 * state is kept in Session rather than in the page.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;


	public class Multiselect : System.Web.UI.Page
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
		protected System.Web.UI.WebControls.Label lblEmpty;
		protected System.Web.UI.WebControls.Button btCondition;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.DropDownList Dropdownlist1;
		protected System.Web.UI.WebControls.DropDownList Dropdownlist2;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.DropDownList braA, c, ope, braB, ao;
		protected DragDrop DragDrop1;


		// LoadPageStateFromPersistenceMediom a SavePageStateFromPersistenceMediom
		// umožní uchovat ViewState i po zavolání metody Response.Redirect
		// používá se stránkami, které jsou v náhledu (preview) otevírány do popup okna
		protected override object LoadPageStateFromPersistenceMedium()
		{ 
			// Every Multiselect page in one session uses this fixed key, so a postback gets
			// whatever state was saved last in the session.
			return Session["ViewState_Multiselect"]; 
		}


		protected override void SavePageStateToPersistenceMedium (object viewState)
		{ 
			Session["ViewState_Multiselect"] = viewState; 
			// The form still carries a __VIEWSTATE field, but empty, since the state itself stays
			// in Session.
			RegisterHiddenField("__VIEWSTATE", "");
		}
		

		private void Page_Load(object sender, System.EventArgs e)
		{
			// vytvoøit spojení
			SqlConnection conn = new SqlConnection(C.Conn.ConnectionString);
      // One connection serves the dropdown fills and the first-load grid load and is closed at the
      // end of this method; the handlers pass null to LoadGrid instead.
      conn.Open();

			// naplnit selecty
			C.QueryBuilder qb = new C.QueryBuilder(C.QueryBuilder.QS, false, conn);
      // These fills run on postbacks too, because the handlers rebind the grid with the same
      // dropdowns after Page_Load.
      C.QueryBuilder.FillBracketsA(braA);
      C.QueryBuilder.FillColumn(c, qb.FormInfo.ID, false, true, conn);
      C.QueryBuilder.FillOperator(ope, false);
      C.QueryBuilder.FillBracketsB(braB);
			C.QueryBuilder.FillAndOr(ao);

			// pøi prvním naètení stránky èást stránky naplnit daty
			if (!this.Page.IsPostBack) 
			{ 
				lblEmpty.Text = C.Dictionary.NoConditions;
				btCondition.Text = C.Dictionary.AddCondition;
				C.Client.SetWaitButton(ToolbarTable, 0, btCondition, lblWait);
				// A zero QS_ID labels the button Activate and, at save, takes the opener-signal
				// path instead of a refresh.
				btSave.Text = C.Sys.QS_ID == 0 ? C.Dictionary.Activate : C.Dictionary.Save;
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				// nastavit tlaèítko pro vložení nového øádku pro DragDrop
				DragDrop1.InsertNewLineButton = btCondition;

				// zjistit, zda už není nìco nadefinováno
				DataTable dt;
				// QS_ID picks which Get overload runs: without an id when zero, with it otherwise.
				if (C.Sys.QS_ID == 0) 
					dt = C.Multiselect.Get(C.User.Current.ID, qb.ID, conn);
				else
					dt = C.Multiselect.Get(C.User.Current.ID, qb.ID, C.Sys.QS_ID, conn);

				// naplnit DataGrid definovanými podmínkami
				C.Multiselect.LoadGrid(dg, dt, conn, lblEmpty, braA, c, ope, braB, ao);
				// Runs after the first-load bind and after a delete, but not after adding or
				// dragging a row.
				C.Controls.ddl_ReduceTemplates(dg, new DropDownList[] { braA, c, ope, braB, ao });				
			}

			// naplnit titulek
			lTitle.Text = C.ViewFields.Title.Html(C.Dictionary.Multiselect, C.User.Current);

			conn.Close();
			conn.Dispose();
		}


		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] {C.Dictionary.General}, new HtmlTable[] {Table2}, null );
			// Attached in OnInit on every request so the DragDrop link's click reaches lbt_Click
			// on postback.
			DragDrop1.lbt.Click += new System.EventHandler(this.lbt_Click);
		}

		
		private void InitializeComponent()
		{    
			this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.btCondition.Click += new System.EventHandler(this.btCondition_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}


		// Vymazat podmínku
		private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			// pokud je to delete
			if (e.CommandName == "Delete") 
			{ 
				DataTable dt = C.Multiselect.SaveGrid(dg); 
				// The row is removed by the clicked item's index, which relies on SaveGrid
				// returning rows in grid order.
				dt.Rows.RemoveAt(e.Item.ItemIndex); 
				C.Multiselect.LoadGrid(dg, dt, null, lblEmpty, braA, c, ope, braB, ao);
				C.Controls.ddl_ReduceTemplates(dg, new DropDownList[] { braA, c, ope, braB, ao });				
			}
		}
		
		
		// Pøidat podmínku
		private void btCondition_Click(object sender, System.EventArgs e)
		{ 
			DataTable dt = C.Multiselect.SaveGrid(dg); 
			// InsertNewLine receives dt, and the grid is rebound from that same table.
			DragDrop1.InsertNewLine(dt, dg);
			C.Multiselect.LoadGrid(dg, dt, null, lblEmpty, braA, c, ope, braB, ao);
		}
		
		
		// Uložit 
		private void btSave_Click(object sender, System.EventArgs e)
		{ 
			// In demo mode nothing is validated or stored; the window just closes.
			if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }
			
			DataTable dt = C.Multiselect.SaveGrid(dg);

			// vytvoøit GetCondition
			C.QueryBuilder qb = new C.QueryBuilder(C.QueryBuilder.QS, false, null);
			// qb supplies the form's table name, and oqb builds the condition text from the grid
			// rows.
			C.QueryBuilder oqb = new C.QueryBuilder(qb.FormInfo.DbName, dt, null);
			String Condition = oqb.GetCondition(false, null);

			// ovìøit syntax pøíkazu Condition
			if (Condition != "")
			{
				try
				{
					// The 0=0 gives the appended text a true left side, so the test query succeeds
					// only if Condition starts with a connector and is valid for this table; an
					// empty Condition skips the test.
					C.Sys.DT("SELECT * FROM [" + qb.FormInfo.DbName + "] WHERE 0=0" + Condition); 
				}
				catch (Exception ex)			
				{
					// A failing test shows the message, keeps the window open and stores nothing.
					C.Client.Error(lblMessage.Text = C.Dictionary.InvalidCondition, Condition + ": " + ex.Message);
					return;
				}
			}
	
			// uložit podmínky Multiselect 
			C.Multiselect.Save(dt, Condition);

			// obnovit okno Table nebo klouznout vlevo
			if (C.Sys.QS_ID != 0)
				C.Client.RefreshOpener(null);
			else
				C.Client.JavaScript_Void("try { opener.document.forms[0]['" + JsString(Request.QueryString["hf"]) + "'].value = 'True'; opener.document.all['" + JsString(Request.QueryString["ib"]) + "'].click(); } catch (e) {}");

			// zavøít okno
			C.Client.CloseWindow();
		}

		
		private static string JsString(string s)
		{
			if (s == null) return "";
			System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
			foreach (char ch in s)
			{
				if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9') || ch == '_' || ch == '$')
					sb.Append(ch);
				else
					sb.Append("\\u" + ((int)ch).ToString("x4"));
			}
			return sb.ToString();
		}


		// Pøemístìní podmínky automaticky po Drag
		private void lbt_Click(object sender, System.EventArgs e)
		{ 
			DataTable dt = C.Multiselect.SaveGrid(dg);
			// Drag is given dt, and the grid is then rebound from that same table.
			DragDrop1.Drag(dt);
			C.Multiselect.LoadGrid(dg, dt, null, lblEmpty, braA, c, ope, braB, ao);
		}
	}
}
