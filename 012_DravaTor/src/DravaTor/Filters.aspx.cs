/*
 * Serves AJAX requests that either fill one filter drop-down for a query column or list matches
 * for a typed search. Page_Load takes the query id from QS.QID, or from the did parameter for a
 * detail filter, and checks the condition and search parameters. It then uses one open connection
 * to build QueryBuilder and FilterAnalyzer objects that fill a DropDownList, whose items are
 * written into a StringBuilder. Search requests get up to 20 clickable links. Other requests get
 * the longest item text on the first line, followed by OPTION tags. Whatever was built, even if
 * empty, is sent through Html.FlushAjaxContent.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor {

public class Filters : System.Web.UI.Page
{
	private void Page_Load(object sender, System.EventArgs e) {
		StringBuilder sb = new StringBuilder();
		int qID = QS.QID;
		if (qID != 0) {
			string type = Request.QueryString["type"];
			string condition = Request.QueryString["condition"];
			string search = Request.QueryString["search"];
			// Work goes ahead only when type and condition are present and condition is empty or
			// starts with " AND". Its lower-cased form must contain none of update, delete, alter
			// or drop. Search must be absent, or non-empty and not ending in [*8*]. Otherwise
			// nothing is built and only the OK reply below can follow.
			if (type != null && condition != null && (condition.Length == 0 || condition.StartsWith(" AND")) && 
				condition.ToLower().IndexOf("update") == -1 &&
				condition.ToLower().IndexOf("delete") == -1 &&
				condition.ToLower().IndexOf("alter") == -1 &&
				condition.ToLower().IndexOf("drop") == -1 &&
				(search == null || search.Length != 0 && !search.EndsWith("[*8*]"))) {
				// Each [*8*] marker in search becomes the character with code 8 before it reaches
				// Setup.
				if (search != null) search = search.Replace("[*8*]", Convert.ToChar(8).ToString());
				User user = C.User.Current;
				DbConnection conn = new DbConnection(C.Conn.ConnectionString);
				conn.Open();
				int cID = Parser.ToInt32(Request.QueryString["cid"]);
				int gcID = Parser.ToInt32(Request.QueryString["gcid"]);
				DropDownList ddl = new DropDownList();
				// DataGrid and Filters match gcid against fa.ID of each column, while the Picker
				// branch treats gcid as a zero-based column position. If no column matches, ddl
				// stays empty.
				if (type == "DataGrid" && gcID != 0) {
					C.QueryBuilder qb = new C.QueryBuilder(qID, user, conn);
					FilterAnalyzer fa = new FilterAnalyzer(qb, Data.ArrayList(ColumnInfo.Columns(qb, 1, true, false, false, user, conn)), user, conn);
					fa.DataGrid = true;
					foreach (DataRow c in fa.columns)
						if (fa.ID(c) == gcID) {
							fa.Eval(c);
							fa.SetupFilterCondition(c, qb.DbCondition.ToString());
							fa.Setup(ddl, c, null, false, search); 
							break;
						}
					// Each branch disposes its QueryBuilder before the shared connection is closed
					// below.
					qb.Dispose();
					qb = null;
				}
				else if (type == "Picker" && cID != 0) {
					C.QueryBuilder qb = new C.QueryBuilder(qID, user, conn);
					FilterAnalyzer fa = new FilterAnalyzer(qb, Data.ArrayList(ColumnInfo.PickerColumns(cID, user, conn)), user, conn);
					for (int i = 0; i < fa.columns.Count; i++)
						if (i == gcID) {
							DataRow c = (DataRow)fa.columns[i];
							// The picker's current choice is read from session under
							// Picker{cid}_f_{index}, so cid 5 at position 2 reads Picker5_f_2.
							// Parser.ToString stores it in selectedvalue before Eval.
							c["selectedvalue"] = Parser.ToString(Session["Picker" + cID + "_f_" + i]); //Selected value
							fa.Eval(c);
							fa.SetupFilterCondition(c, qb.DbCondition.ToString());
							fa.Setup(ddl, c, null, false, search);
							break;
						}
					qb.Dispose();
					qb = null;
				}
				else if (type == "Filters") {
					C.QueryBuilder qb = new C.QueryBuilder(qID, user, conn, true);
					FilterAnalyzer fa = new FilterAnalyzer(qb, null, null, null, true, user, conn);
					foreach (DataRow c in fa.columns)
					if (fa.ID(c) == gcID) {
						fa.Eval(c);
						fa.SetupFilterCondition(c, qb.DbCondition.ToString());
						fa.Setup(ddl, c, null, true, search); 
						break;
					}
					qb.Dispose();
					qb = null;
				}
				if (search != null) {
					int i = 0;
					foreach (System.Web.UI.WebControls.ListItem li in ddl.Items) {
						// At most 20 links are written, and the 21st item adds a trailing ellipsis
						// instead. For example, 25 items yield 20 links followed by "<br>...".
						if (i == 20) {sb.Append("<br>..."); break;}
						// Links are separated by <br>, so the first one has none before it.
						if (sb.Length != 0) sb.Append("<br>");
						i++;
						sb.Append("<a class=\"lf\" href=\"javascript:\" onclick=\"return ddl_ajaxSearch3(this, '");
						// The value goes through Client.Text into the single-quoted script
						// argument, while the visible text is HTML-encoded.
						sb.Append(Client.Text(li.Value));
						sb.Append("');\">");
						sb.Append(System.Web.HttpUtility.HtmlEncode(li.Text));
						sb.Append("</a>");
					}
				}
				else {
					string s = "";
					// The longest item text is written on its own line ahead of the options, so
					// items "A" and "Beta" give "Beta". With no items this line is empty.
					foreach (System.Web.UI.WebControls.ListItem li in ddl.Items) if (li.Text.Length > s.Length) s = li.Text;
					sb.Append(System.Web.HttpUtility.HtmlEncode(s));
					sb.Append("\r\n");
					foreach (System.Web.UI.WebControls.ListItem li in ddl.Items) {
						sb.Append("<OPTION value=\"");
						sb.Append(System.Web.HttpUtility.HtmlEncode(li.Value));
						sb.Append("\"");
						if (li.Selected) sb.Append(" selected=\"selected\"");
						sb.Append(">");
						sb.Append(System.Web.HttpUtility.HtmlEncode(li.Text));
						sb.Append("</OPTION>");
					}
					sb.Append("</SELECT>");
				}
				conn.Close();
				conn.Dispose();
			}
			// A search request that produced no links, including one rejected by the checks above,
			// answers OK rather than an empty string.
			if (search != null && sb.Length == 0) sb.Append("OK");
		}
		//Detail filter 
		else if (Request.QueryString["did"] != null) {
			qID = Parser.ToInt32(Request.QueryString["did"]);
			if (qID != 0) {
				string condition = Request.QueryString["condition"];
				string search = Request.QueryString["search"];
				// The detail path applies the same checks but also lets the condition start with
				// [*VS*]. The type parameter is not read here.
				if (condition != null && (condition.Length == 0 || condition.StartsWith(" AND") || condition.StartsWith("[*VS*]")) && 
					condition.ToLower().IndexOf("update") == -1 &&
					condition.ToLower().IndexOf("delete") == -1 &&
					condition.ToLower().IndexOf("alter") == -1 &&
					condition.ToLower().IndexOf("drop") == -1 &&
					(search == null || search.Length != 0 && !search.EndsWith("[*8*]"))) {
					if (search != null) search = search.Replace("[*8*]", Convert.ToChar(8).ToString());
					User user = C.User.Current;
					DbConnection conn = new DbConnection(C.Conn.ConnectionString);
					conn.Open();
					Parser.ToInt32(Request.QueryString["cid"]);
					int gcID = Parser.ToInt32(Request.QueryString["gcid"]);
					DropDownList ddl = new DropDownList();
					if (gcID != 0) {
						DataTable userRelations = ViewFieldInfo.UserRelations(qID, user, conn);
						// One QueryBuilder is built for each user relation row, from its query
						// column, and all of them share conn.
						C.QueryBuilder[] qbs = new C.QueryBuilder[userRelations.Rows.Count];
						for (int i = 0; i < qbs.Length; i++)
							qbs[i] = new C.QueryBuilder((int)userRelations.Rows[i]["query"], user, conn);
						DataSet columns2 = ColumnInfo.Columns(qbs, 1, user, conn);
						ArrayList columns = Data.ArrayList(columns2.Tables["all"]);
						userRelations.Dispose();
						userRelations = null;
						FilterAnalyzer fa = new FilterAnalyzer(null, columns, user, conn);
						fa.qbs = qbs;
						fa.columns2 = columns2;
						foreach (DataRow c in columns)
							if (fa.ID(c) == gcID) {
								for (int i = 0; i < qbs.Length; i++) {
									// For each relation, the analyzer looks up that relation's own
									// column with the same name, and relations without one are
									// skipped. Each found column is evaluated against the combined
									// column and gets its own relation's condition. Only after
									// that is the list filled once.
									DataRow c2 = FilterAnalyzer.Column(c["name"].ToString(), i, columns2);
									if (c2 != null) {
										fa.Eval(c, c2);
										fa.SetupFilterCondition(c2, qbs[i].DbCondition.ToString());
									}
								}
								fa.Setup(ddl, c, null, false, search); 
								break;
							}
						// All per-relation builders are disposed before the connection closes.
						for (int i = 0; i < qbs.Length; i++) qbs[i].Dispose();
						qbs = null;
					}
					if (search != null) {
						int i = 0;
						foreach (System.Web.UI.WebControls.ListItem li in ddl.Items) {
							if (i == 20) {sb.Append("<br>..."); break;}
							if (sb.Length != 0) sb.Append("<br>");
							i++;
							sb.Append("<a class=\"lf\" href=\"javascript:\" onclick=\"return ddl_ajaxSearch3(this, '");
							sb.Append(Client.Text(li.Value));
							sb.Append("');\">");
							sb.Append(System.Web.HttpUtility.HtmlEncode(li.Text));
							sb.Append("</a>");
						}
					}
					else {
						string s = "";
						foreach (System.Web.UI.WebControls.ListItem li in ddl.Items) if (li.Text.Length > s.Length) s = li.Text;
						sb.Append(System.Web.HttpUtility.HtmlEncode(s));
						sb.Append("\r\n");
						foreach (System.Web.UI.WebControls.ListItem li in ddl.Items) {
							sb.Append("<OPTION value=\"");
							sb.Append(System.Web.HttpUtility.HtmlEncode(li.Value));
							sb.Append("\"");
							if (li.Selected) sb.Append(" selected=\"selected\"");
							sb.Append(">");
							sb.Append(System.Web.HttpUtility.HtmlEncode(li.Text));
							sb.Append("</OPTION>");
						}
						sb.Append("</SELECT>");
					}
					conn.Close();
					conn.Dispose();
				}
				if (search != null && sb.Length == 0) sb.Append("OK");
			}
		}
		// Runs for every request, so a zero qid with no did, or a rejected request without search,
		// flushes an empty string.
		Html.FlushAjaxContent(sb.ToString());
	}

	#region Web Form Designer generated code
	override protected void OnInit(EventArgs e) {
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
		//
		InitializeComponent();
		// InitializeComponent hooks Page_Load before the base OnInit runs.
		base.OnInit(e);
	}
		
	///<summary>
	///Required method for Designer support - do not modify
	///the contents of this method with the code editor.
	///</summary>
	private void InitializeComponent() {
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion
}
}
