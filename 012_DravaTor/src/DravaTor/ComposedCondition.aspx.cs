/*
 * Edits a list of search conditions in a pop-up window and hands the result back to the opener
 * page. Each row holds opening brackets, a column, an operator, closing brackets and an AND/OR
 * link, edited in a DataGrid through literal templates filled on every load. Every event handler
 * follows the same round trip: SaveGrid reads the grid into a DataTable, the handler changes that
 * table, and LoadGrid redraws the grid. Saving builds the SQL condition and runs a test query with
 * it. If the query succeeds, the rows are stored and the opener is updated, in one of three ways
 * chosen by QS.ID and the query string.
 */
using System; 
using System.Data; 
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class ComposedCondition : System.Web.UI.Page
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
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.WebControls.Literal braA, c, ope, braB, ao, ddjs;
		protected System.Web.UI.WebControls.CheckBox chb;	  	
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected DragDrop DragDrop1;

		private DravaTor.C.User user; 
		/// <summary>
		/// Session key under which this page keeps its view state on the server instead of in the
		/// page.
		/// </summary>
		private const string vsname = "VSCC";

		/// <summary>
		/// Because view state lives in Session[vsname], two windows of this page in one session
		/// share, and can overwrite, the same slot.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{return Session[vsname];}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{Session[vsname] = viewState;}

		private void Page_Load(object sender, System.EventArgs e)
		{
			DbConnection dc = new DbConnection(DravaTor.C.Conn.ConnectionString);
			dc.Open();
			DravaTor.C.QueryBuilder qs = new DravaTor.C.QueryBuilder(DravaTor.C.QS.QID, user, dc);			
			// The templates are filled on postbacks too, before any handler runs LoadGrid, so the
			// grid's drop-down templates are always populated.
			DravaTor.C.QueryBuilder.FillBracketsA(braA);
			// The checkbox switches the column list between all columns and only active ones;
			// chb_CheckedChanged later reloads the grid so the new list applies.
			DravaTor.C.QueryBuilder.FillColumn(c, qs, qs.FormInfo.ID, 0, qs.Joins, false, true, false, false, chb.Checked ? DravaTor.C.QueryBuilder.ColumnType.All : DravaTor.C.QueryBuilder.ColumnType.All_Active, Parser.ToBool(Request.QueryString["de"]), user, dc);
			DravaTor.C.QueryBuilder.FillOperator(ope, false, user);
			DravaTor.C.QueryBuilder.FillBracketsB(braB);
			DravaTor.C.QueryBuilder.FillAndOr(ao, user);		
			if (!Page.IsPostBack)
			{
				// A non-zero QS.ID means the page edits a stored filter: its conditions are loaded
				// instead of the user's general ones, and the button reads "Save" instead of
				// "Search".
				int filterid = DravaTor.C.QS.ID;
				lblEmpty.Text = user.Dictionary[660]; // Pridej podminku pro vyhledavani
				btCondition.Text = user.Dictionary[32]; // Pridat podminku
				C.Client.SetWaitButton(ToolbarTable, 0, btCondition, lblWait, user);
				btSave.Text = filterid == 0 ? user.Dictionary[21] : user.Dictionary[819]; // Vyhledat / Ulozit
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				C.Client.SetWaitButton(ToolbarTable, 0, chb, lblWait, user); // zobrazit i polozky nedostupne pro vyhledavani
				DragDrop1.InsertNewLineButton = btCondition;
				DataTable dt = filterid == 0 ? C.ComposedCondition.Get(user.ID, qs.ID, dc) : C.ComposedCondition.Get_Filter(user.ID, qs.ID, filterid, dc);  
				// An empty filter is seeded with one row for the column QS.ID, but only when
				// ColumnInfo finds that column (ci.ID != 0). The operator is 3 for string-typed
				// columns and 1 for any other type.
				if (filterid != 0 && dt.Rows.Count == 0) 
				{
					C.ColumnInfo ci = new C.ColumnInfo(filterid, false, dc);
					if (ci.ID != 0)
					{
						DataRow r = dt.NewRow();
						r["columnid"] = filterid;
						r["operator"] = DbType.GetType(ci.Type, ci.Validation) == "String" ? 3 : 1;
						dt.Rows.Add(r);
					}
				}			
				C.ComposedCondition.LoadGrid(dg, dt, user, dc, lblEmpty, braA, c, chb, ope, braB, ao, ddjs);
				C.Controls.ddl_ReduceTemplates(dg, braA, c, ope, braB, ao);
				dt.Dispose();
				dt = null;
				chb.Text = user.Dictionary[415]; // Zobrazit i polozky nedostupne pro vyhledavani
			}
			lTitle.Text = DravaTor.C.ViewFields.Title.Html(user.Dictionary[163], user); // Rozsirene vyhledavani
			// The QueryBuilder and the connection are released before the script is built;
			// handlers that run later open their own connection or pass null to LoadGrid.
			qs.Dispose();
			qs = null;
			dc.Close();
			dc.Dispose();
			StringBuilder js = new StringBuilder();
			Client.JavaScript1(js);
			js.Append("function lo() { docready = true; ");
			js.Append(DravaTor.C.Client.Resize(Table1, false));
			js.Append(" }");
			Client.JavaScript2(js);
			lJavaScript.Text = js.ToString();
			DomLib.Setup(Page);
		}

		/// <summary>
		/// Raised by the DragDrop control's button: the rows are reordered through DragDrop1.Drag
		/// on the table read from the grid, and the grid is redrawn.
		/// </summary>
		private void Button_Click(object sender, EventArgs e)
		{
			DataTable dt = C.ComposedCondition.SaveGrid(dg, user);
			DragDrop1.Drag(dt);
			C.ComposedCondition.LoadGrid(dg, dt, user, null, lblEmpty, braA, c, chb, ope, braB, ao, ddjs);
			dt.Dispose();
			dt = null;
		}


		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, null); // Dostupne polozky
			DragDrop1.Button.Click += new EventHandler(Button_Click);
		}

		private void InitializeComponent()
		{    
			this.dg.ItemCommand += new DataGridCommandEventHandler(this.dg_ItemCommand);
			this.btCondition.Click += new System.EventHandler(this.btCondition_Click);
			this.chb.CheckedChanged += new System.EventHandler(this.chb_CheckedChanged);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
    

		private void dg_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			if (e.CommandName == "Delete") 
			{
				DataTable dt = C.ComposedCondition.SaveGrid(dg, user);
				// ItemIndex matches the row position in the table that SaveGrid returns, so
				// removing at that index drops exactly the row that was clicked.
				dt.Rows.RemoveAt(e.Item.ItemIndex);
				C.ComposedCondition.LoadGrid(dg, dt, user, null, lblEmpty, braA, c, chb, ope, braB, ao, ddjs);
				C.Controls.ddl_ReduceTemplates(dg, braA, c, ope, braB, ao);
				dt.Dispose();
				dt = null;
			}
		}

		private void btCondition_Click(object sender, EventArgs e)
		{  
			DataTable dt = C.ComposedCondition.SaveGrid(dg, user);
			DragDrop1.InsertNewLine(dt, dg);
			C.ComposedCondition.LoadGrid(dg, dt, user, null, lblEmpty, braA, c, chb, ope, braB, ao, ddjs);
			dt.Dispose();
			dt = null;
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// In demo mode Client.Close is called before any saving starts.
			if (DravaTor.C.Sys.Demo)
				DravaTor.C.Client.Close(Response, vsname);
			DataTable dt = C.ComposedCondition.SaveGrid(dg, user);
			DbConnection dc = new DbConnection(DravaTor.C.Conn.ConnectionString);
			dc.Open();
			DravaTor.C.QueryBuilder qs = new DravaTor.C.QueryBuilder(DravaTor.C.QS.QID, user, dc);
			// vytvari podminku
			DravaTor.C.QueryBuilder filter = new DravaTor.C.QueryBuilder(qs.FormInfo.DbName, dt.Rows.Count == 0 ? null : Data.ArrayList(dt), qs.Joins, null, null, user, dc);
			string err = null, cond = filter.DbCondition.ToString();
			if (cond != "")
			{			
				// vyzkousi podminku
				try 
				{
					// The query exists only to see whether the database accepts the condition
					// against this table and its joins; the rows are discarded. Any exception is
					// kept as err and not rethrown.
					DataTable dt2 = Data.Get
					(
						"SELECT * FROM " + qs.FormInfo.DbName + qs.Join + DravaTor.C.QueryBuilder.WHERE(" AND 0=1" + cond, false), dc
					);
					dt2.Dispose();
					dt2 = null;
				}
				catch (System.Exception ex) 
				{ 
					err = ex.Message;
				}
			}
			dc.Close();
			dc.Dispose();
			// The error message shows the SQL without the 0=1 term, followed by the database
			// message; everything is disposed and the method returns without saving.
			if (err != null) 
			{
				DravaTor.C.Client.Error(Page, user.Dictionary[477], "SELECT * FROM " + qs.FormInfo.DbName + qs.Join + DravaTor.C.QueryBuilder.WHERE(cond, false) + "<br><br>" + err, lblMessage);
				qs.Dispose();
				qs = null;
				filter.Dispose();
				filter = null;
				dt.Dispose();
				dt = null;
				return;
			}
			// Saving happens only after the condition passed the test, or when it was empty.
			DravaTor.C.ComposedCondition.Save(dt, user);		
			if (DravaTor.C.QS.ID != 0) 
			{
				// With a "ddl" parameter, the opener's drop-down is updated directly. An empty
				// condition selects its first option. Otherwise a hidden "<id>_ajax" input is
				// created if missing and set to '3', and a new option with value '0' and the
				// localized "Condition" text is added and selected. A change event is then raised
				// on the drop-down.
				if (Request.QueryString["ddl"] != null)
				{
					StringBuilder js = new StringBuilder();
					DravaTor.C.Client.Scripts(js);
					Client.JavaScript1(js);
					Client.Try1(js);
					js.Append("var ddl = opener.document.getElementById('" + Client.Text(Request.QueryString["ddl"]) + "'); ");
					if (cond.Length == 0)
						js.Append("ddl.options[0].selected = true; ");
					else
						js.Append("var input = opener.document.getElementById(ddl.id + '_ajax'), o = opener.document.createElement('option'); if (input == null) { input = opener.document.createElement('input'); input.type = 'hidden'; input.id = ddl.id + '_ajax'; input.name = ddl.id + '_ajax'; ddl.parentNode.appendChild(input); } input.value = '3'; if (ddl.options.add) ddl.options.add(o); else ddl.options[ddl.options.length] = o; o.value = '0'; o.text = '" 
							+ Client.Text(user.Dictionary[213]) /* Podminka */ 
							+ "'; o.selected = true; ");
					js.Append("fireEvent2(ddl, 'change');");
					Client.Try2(js);
					Client.JavaScript2(js);
					Response.Write(js.ToString());
				}
				else
					C.Client.RefreshOpener(Response);
			}
			else 
			{
				StringBuilder js = new StringBuilder();
				Client.JavaScript1(js);
				Client.Try1(js);
				// With no stored filter, the opener's hidden field named by "hf" is set to 'True'
				// and its button named by "bt" is clicked, so the opener runs its own postback.
				js.Append("opener.document.getElementById('" + Client.Text(Request.QueryString["hf"]) + "').value = 'True'; opener.document.getElementById('" + Client.Text(Request.QueryString["bt"]) + "').click();");
				Client.Try2(js);
				Client.JavaScript2(js);
				Response.Write(js.ToString());
			}
			qs.Dispose();
			qs = null;
			filter.Dispose();
			filter = null;
			dt.Dispose();
			dt = null;
			// Reached only on the success path; the error path returned earlier.
			DravaTor.C.Client.Close(Response, vsname);
		}

		/// <summary>
		/// Only redraws the grid, so the column list filled in Page_Load under the new checkbox
		/// state is used.
		/// </summary>
		private void chb_CheckedChanged(object sender, System.EventArgs e)
		{
			DataTable dt = C.ComposedCondition.SaveGrid(dg, user);
			C.ComposedCondition.LoadGrid(dg, dt, user, null, lblEmpty, braA, c, chb, ope, braB, ao, ddjs);
			dt.Dispose();
			dt = null;
		}
	}
}
