/*
 * Renders a compact list of records from a query builder in one of three ways: a statistics grid,
 * a plain label/value block, or an HTML grid with paging. A caller first runs one of the
 * InitControl overloads to bind the query builder and per-field settings, then FillControl.
 * FillControl builds a base SQL condition, stores it in ViewState and calls the private Update.
 * Update runs the query, writes the HTML and a per-control `_Go` script into literals, and marks
 * the request as refreshed. Refresh, paging and PreRender handlers call Update again on postbacks.
 * Page_Load reads qb, so InitControl must run before Load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor {
	public class _LiteDataGrid : UserControl
	{
		// {{{ชืืช <Page Designer>
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
		protected System.Web.UI.WebControls.ImageButton ibRefresh;
		protected System.Web.UI.WebControls.Literal l;
		protected HtmlGrid						  dg;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.WebControls.Literal lXml;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.DropDownList rpp;
		protected ImageButton imfp;
		protected ImageButton impp;
		protected ImageButton imnp;
		protected ImageButton imlp;
		protected System.Web.UI.WebControls.Literal lPage;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.HyperLink hlSortOrder;
		protected System.Web.UI.WebControls.Button btRefresh;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal html;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal lCount;
		protected System.Web.UI.WebControls.ImageButton ibDataSource;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		/// <summary>
		/// Called from OnInit before base.OnInit, so every handler, including the Load handler, is
		/// attached before those events fire.
		/// </summary>
		private void InitializeComponent()
		{
			ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(ibRefresh_Click);
			rpp.SelectedIndexChanged += new System.EventHandler(this.rpp_SelectedIndexChanged);
			imfp.Click += new System.Web.UI.ImageClickEventHandler(imfp_Click);
			impp.Click += new System.Web.UI.ImageClickEventHandler(impp_Click);
			imnp.Click += new System.Web.UI.ImageClickEventHandler(imnp_Click);
			imlp.Click += new System.Web.UI.ImageClickEventHandler(imlp_Click);
			btRefresh.Click += new System.EventHandler(btRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		// }}}ชืืช <Page Designer>

		private int id;
		/// <summary>
		/// Position of this field in the column info; the plain-text layout looks at the types of
		/// the neighbouring columns through it.
		/// </summary>
		private int index;
		/// <summary>
		/// Default page size; the column overload replaces it with Rows(i), falling back to 10 when
		/// that is 0.
		/// </summary>
		private int pagesize = 10;
		internal C.QueryBuilder qb;

		private string name;
		/// <summary>
		/// Text after the second '|' of the raw name. Page_Load appends it to the client script
		/// when Table1 is hidden, and when it is set an empty result hides Table1.
		/// </summary>
		private string name2;

		

		DbConnection conn;
		User user;


        /// <summary>
        /// Stays true until the first Update finishes; together with !IsPostBack it gates the
        /// one-time toolbar setup and the detection of editable columns.
        /// </summary>
        private bool firstCall = true;
		private bool showgrid;
		private bool showfooter;
		private bool filltimegaps;
		private bool denyopen;
		/// <summary>
		/// Set only by the column overload from HideFooter; switches Update from the grid to the
		/// label/value block.
		/// </summary>
		private bool plaintext;

		/// <summary>
		/// Null when the control was set up from an ExtendedViewFieldInfo; Page_Load and
		/// ibRefresh_Click test it to choose the column path.
		/// </summary>
		private ExtendedColumnInfo eci = null;

		private void Page_Load(object sender, System.EventArgs e)
		{

			if (eci != null)
			{
				eci.SetupSnap(index, snap, snap2, Table1, f0, null, null);
			}

			if (!plaintext)
			{
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);
				// Both client variables point at the generated table, whose id Update writes as
				// ClientID + "_dg"; e.g. ClientID "x1" and qb.ID 5 give var Q5 = 'x1_dg'.
				sb.Append("var Q"); sb.Append(qb.ID); sb.Append(" = '"); sb.Append(this.ClientID); sb.Append("_dg'; ");
				sb.Append("var DG"); sb.Append(id); sb.Append(" = '"); sb.Append(this.ClientID); sb.Append("_dg';");
				Client.JavaScript2(sb);
				if (name2 != null && !Table1.Visible)
				{
					sb.Append(name2);
				}
				// Prepended so these definitions come before any script already placed in snap2.
				snap2.Text = sb.ToString() + snap2.Text;
			}
		}

		public HtmlTable _Table2
		{
			get { return Table2; }
		}
		public string Query{
			// Kept encoded in the "query" attribute of h4 rather than a field; the setter passes
			// the text through Keep before Encode.
			get { return HfValue.Decode(h4.Attributes["query"]); }
			set { h4.Attributes["query"] = HfValue.Encode(C.HfValue.Keep(value)); }
		}
		public string XmlPath{
			get { return lXml.Text; }
			set { lXml.Text = value; }
		}
		/// <summary>
		/// Kept in ViewState under "sc" so refresh and paging handlers can call Update(bool) on a
		/// postback without rebuilding the condition.
		/// </summary>
		private string SystemCondition
		{
			get { return Parser.ToString(ViewState["sc"]); }
			set { ViewState["sc"] = value; }
		}

		/// <summary>
		/// This overload leaves eci null, index 0, plaintext false and pagesize 10, so the result
		/// always renders as a grid.
		/// </summary>
		internal void InitControl(C.QueryBuilder qb, ExtendedViewFieldInfo evi, int i) {
			this.id = evi.ID(i);
			this.qb = qb;
			this.name = evi.Name(i);
			this.showgrid = evi.ShowGrid(i);
			this.showfooter = evi.ShowFooter(i);
			this.filltimegaps = evi.FillTimeGaps(i);
			this.denyopen = evi.DenyOpen(i);

			conn = evi.conn;
			user = evi.user;
			AnalyzeName();
		}
		internal void InitControl(C.QueryBuilder qb, ExtendedColumnInfo eci, int i) {
			this.eci = eci;
			this.id = eci.ID(i);
			this.index = i;
			this.qb = qb;
			this.name = eci.Name(i);
			this.showgrid = eci.ShowGrid(i);
			this.showfooter = eci.ShowFooter(i);
			this.filltimegaps = eci.FillTimeGaps(i);
			this.denyopen = eci.DenyOpen(i);
			this.plaintext = Parser.ToBool(eci.HideFooter(i));
			this.pagesize = eci.Rows(i);
			if (pagesize == 0)
				pagesize = 10;
			// Hands the client id of Table1 to the column info under index i.
			eci.SaveControl(i, Table1.ClientID);

			conn = eci.conn;
			user = eci.user;
			AnalyzeName();
		}
		/// <summary>
		/// Only for users without administrator rights, a name shaped like "|caption|rest" is
		/// split. For example "|Orders|xyz" gives name "Orders" and name2 "xyz". Without a second
		/// '|', or with 2 characters or fewer, the name stays as it is.
		/// </summary>
		internal void AnalyzeName()
		{
			if (!user.AdministratorRights && name.Length > 2 && name.StartsWith("|"))
			{
				int i = name.IndexOf('|', 1);
				if (i != -1)
				{
					name2 = name.Substring(i + 1);
					name = name.Substring(1, i - 1);
				}
			}
		}

		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			// Hides the second cell of every row of Table1 before SetupFirst lays out the header.
			foreach (HtmlTableRow tr in Table1.Rows)
			{
				tr.Cells[1].Visible = false;
			}
			evi.SetupFirst(Table1, null, this.a, i);

			// Width is applied only when non-zero; an empty Table2 width later makes PseudoHeader
			// true in the statistics path.
			if (evi.Width(i) != 0)
				Table2.Width = evi.Width(i).ToString();
			
			Update(evi, i, false);
		}

		internal void FillControl(ExtendedColumnInfo eci, int i)
		{
			Table1.Rows[1].Cells[2].Style["padding-left"] = "4px";
			eci.SetupFirst(Table1, this.a, this.lbl, i);

			if (eci.Width(i) != 0)
				Table2.Width = eci.Width(i).ToString();
			
			Update(eci, i, QS.ID, false);
		}
		internal void Update(ExtendedViewFieldInfo evi, int i, bool beforePrint)
		{
			// For sheets, a condition pid = 0 on the form's table is appended to the shared
			// condition.
			SystemCondition = qb.DbCondition.ToString()
				+ (evi.Sheets(i) 
				? " AND "+qb.FormInfo.DbName+".pid = 0" 
				: "");

			Update(beforePrint);
		}
		
		internal void Update(ExtendedColumnInfo eci, int i, int id, bool beforePrint)
		{
			// Refreshes qb.DbCondition before its text is copied into SystemCondition.
			qb.UpdateCondition();
			SystemCondition = qb.DbCondition.ToString()
				+ (eci.ReadOnly(i)
				? qb.GetCondition_ShowNestedOnly(QS.Form, id)
				: "");

			Update(beforePrint);
		}

		/// <summary>
		/// Stored in ViewState as a string and read back through Parser.ToBool. Set on the first
		/// render when an editable column of a listed type is included; PreRender reads it on
		/// postbacks.
		/// </summary>
		private bool ContainsAjaxControls
		{
			get { return Parser.ToBool(this.ViewState["ContainsAjaxControls"]); }
			set { this.ViewState["ContainsAjaxControls"] = value.ToString(); }
		}

		private void Update(bool beforePrint)
		{
			// Set first so that PreRender of the same request sees that a refresh already ran.
			this.uptodate = true;

			// One-time setup only for the first call of a non-postback request; later requests
			// keep the settings made here.
			if (firstCall && !this.Page.IsPostBack)
			{
				// Plain text without statistics needs no toolbar. In admin mode only the caption
				// is shown and Table2 is hidden; otherwise all of Table1 is hidden. plaintext is
				// set only by the column overload, so eci is non-null here.
				if (plaintext && !qb.Statistics)
				{
					if (eci.adminmode)
					{
						this.Table2.Visible = false;
						StringBuilder sb = new StringBuilder();
						sb.Append("<div style=\"padding-top:3px;padding-bottom:3px;\">");
						sb.Append(name);
						sb.Append("</div>");
						lJavaScript.Text = sb.ToString();
					}
					else
					{
						Table1.Visible = false;
					}
				}
				else
				{

					Client.InitMenuTable(MenuTable, null, true, conn);
					ibRefresh.ToolTip = user.Dictionary[773];
					dg.CurrentPageIndex = 0;
					dg.PageSize = pagesize;
					C.QueryBuilder.FillRpp(rpp, dg.PageSize);
					// Choosing a size clicks btRefresh on the client, and its handler re-runs
					// Update.
					rpp.Attributes["onchange"] = Client.ddl_ClickButton(btRefresh);
					C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, firstCall);
					imfp.ToolTip = user.Dictionary[357];
					impp.ToolTip = user.Dictionary[747];
					imnp.ToolTip = user.Dictionary[645];
					imlp.ToolTip = user.Dictionary[507];

					if (!qb.Statistics)
					{
						// The sort-order link appears only for forms that are not views and when
						// SortOrder allows it; it opens a popup with the query and form ids.
						this.hlSortOrder.Visible = !qb.FormInfo.View && C.DataGrid_Control.SortOrder(qb, conn);
						if (this.hlSortOrder.Visible)
						{
							hlSortOrder.ToolTip = user.Join("", user.Dictionary[917], "...");
							hlSortOrder.Attributes["onclick"] =
								Client.Open(
								C.HfValue.Url("DataGrid_SortOrder.aspx?qid=" + qb.ID + "&form=" + qb.FormInfo.ID, h4))
								+ " return false;";
						}
					}
				}
			}
			// Declared outside the branches so the final visibility check and the disposal see
			// whichever table was loaded. It stays null if the statistics fill throws before
			// assigning it.
			DataTable dt = null;

			if (qb.Statistics)
			{
				// In statistics mode the query builder's condition is replaced by the stored
				// condition alone.
				qb.DbCondition = new StringBuilder();
				qb.DbCondition.Append(SystemCondition);

				h4.InnerHtml = Html.InNobr(name);
				bool PseudoHeader = (Table2.Width.Length == 0);

				StringBuilder sb = new StringBuilder();
				try
				{
					// Before printing, a temp file path is created once and kept in lXml, so later
					// calls reuse the same file.
					if (beforePrint && XmlPath.Length == 0)
                    {
						Temp.Add(XmlPath = System.IO.Path.GetTempFileName(), conn);
					}
                    sb.Append(dg.FillDataGrid2(
						qb, dt = qb.DataTable(false, filltimegaps, lblMessage), h4,
						false, showgrid, showfooter, beforePrint ? XmlPath : null,
						PseudoHeader, lCount, Table2.Rows[2], lPage, imfp, impp, imnp, imlp,
                        lblMessage, user, conn));
				}
				catch (Exception ex)
				{
					sb.Append(ex.Message);
				}

				Client.JavaScript1(sb);
				sb.Append("function ");
				sb.Append(h4.ClientID);
				sb.Append("_Go(id, e) { cancelBubble2(e); var url = '");
				// The placeholder "' + id + '" is embedded in a JavaScript string, so the script
				// concatenates the record id passed to `_Go`. On Form pages the URL goes through
				// jsSaveForm, otherwise through jsWait with a message.
				sb.Append(FormPath.Url(qb.FormInfo.ID, "' + id + '"));
				sb.Append("' + scrollUrl2(); return ");
				if (this.Page is Form)
					sb.Append("jsSaveForm(url, e);");
				else
				{
					sb.Append("jsWait(url, '");
					sb.Append(Client.Text(user.Dictionary[734]));
					sb.Append("');");
				}
                sb.Append(" }");
				Client.JavaScript2(sb);

				l.Text = sb.ToString();
			}

			else
			{
				// Color

				if (qb.ColorColumnInfo.ID != 0)
					qb.Include(qb.ColorColumnInfo);

				// identifikatory a vlastnici

				qb.IncludeIds();
				// Ids are required because every rendering path reads dv[..]["id"] for the open
				// links.
				qb.IncludeOwners();

				// do dotazu se pridaji sloupce, ktere jsou v datagridu
				DataTable dtDefaultColumns = DefaultColumns.Get(qb, user, conn);
				// Each default column is added to the query. On the first render, an editable
				// TextBox, ListBox, Radio, CheckBox or ForeignKey column, or a ComboBox outside
				// edit mode, marks the control as containing AJAX controls.
				foreach (DataRow dr in dtDefaultColumns.Rows)
				{
					qb.Include(dr);
					if (firstCall && !this.Page.IsPostBack && 
						Parser.ToBool(dr["allowchanges"]))
					{
						if (dr["type"].ToString() == "TextBox" || 
							dr["type"].ToString() == "ComboBox" && !Parser.ToBool(dr["editmode"]) ||
							dr["type"].ToString() == "ListBox" || 
							dr["type"].ToString() == "Radio" || 
							dr["type"].ToString() == "CheckBox" || 
							dr["type"].ToString() == "ForeignKey")
						{
							ContainsAjaxControls = true;
						}
					}
				}

				// The stored query text uses true for the second argument, while the data itself
				// is loaded with the false variant below.
				Query = qb.GetQuery(0, true, SystemCondition, qb.SortColumnInfo, qb.SortDirection);

				string noItemsAvailable = null;
				try
				{
					dt = Data.Get_Infinite(
						qb.GetQuery(0, false, SystemCondition, qb.SortColumnInfo, qb.SortDirection),
						conn);
					// The query duration is exposed on h4 as the queryTime attribute.
					h4.Attributes["queryTime"] = user.FormatTimeSpan(conn.LastQueryDuration);

					if (dt.Rows.Count == 0) 
						noItemsAvailable = user.Dictionary[661];


				}
				catch (Exception Me)
				{
					// On failure an empty table is used and the error text takes the place of the
					// "no items" message in the empty row.
					dt = new DataTable();
					noItemsAvailable = Me.Message;
				}
				

				// Duplicate entries are removed from the loaded table when the query is distinct.
				if (qb.Distinct) DataSaverSynchro.DistinctEntries(dt);

				TimeSpan timespan = conn.LastQueryDuration;

				// The user condition and the sort are applied over dt; paging and the rows use dv,
				// while the footer is computed from dt.DefaultView.
				DataView dv = qb.DataView(dt, qb.ViewUserCondition.ToString(), qb.SortColumnInfo, null, qb.SortDirection);

				if (plaintext)
				{
					StringBuilder sb = new StringBuilder();


					#region  vypis

					if (dv.Count != 0)
					{
						// When the previous column is a zero-width ForeignKey, or the one before
						// that is one and a Button sits between them, all records go into one
						// value cell. In that layout records are separated by spacer divs, and
						// each record's non-empty values are joined by <br>.
						if (index > 0 && eci.Type(index - 1) == "ForeignKey" && eci.Width(index - 1) == 0
							|| index > 1 && eci.Type(index - 2) == "ForeignKey" && eci.Width(index - 2) == 0 && eci.Type(index - 1) == "Button")
						{
							C.Columns.HTML.BeginTable(sb, eci, true);
							C.Columns.HTML.BeginLabel(sb, eci);
							sb.Append("&nbsp;");
							C.Columns.HTML.BeginValue(sb, true, true);
							for (int j = 0; j < dv.Count; j++)
							{
								if (j != 0) sb.Append("<div style=\"width:1px;height:4px\"></div>");

								if (!denyopen)
								{
									sb.Append("<a href=\"javascript:\" class=\"lf\" onclick=\"return ");
									sb.Append(h4.ClientID);
									sb.Append("_Go(");
									sb.Append(dv[j]["id"]);
									sb.Append(", event);\" title=\"");
									sb.Append(String.Format(user.Dictionary[1074], dv[j]["id"]));
									sb.Append("\">");
								}
								// Despite its name, this becomes true once a value has been
								// written, so <br> comes before every value except the first.
								bool IsFirst = false;
								foreach (DataRow dc in dtDefaultColumns.Rows)
								{
									string value = Parser2.FormatValue(Parser2.ValueStyle.Grid, qb, dv[j].Row, dc, user, conn);
									if (value.Length != 0 && value != "<span id=0></span>")
									{
										if (IsFirst)
											sb.Append("<br>");
										IsFirst = true;
										sb.Append(value);
									}
								}
								if (!denyopen)
								{
									sb.Append("</a>");
								}
							}
							C.Columns.HTML.BeginHelp(sb, eci);
							sb.Append("&nbsp;");
							C.Columns.HTML.EndRow(sb);
							C.Columns.HTML.EndTable(sb);
						}
						else
						{
							// The first row is skipped unless this is column 0 or 1 and the next
							// column is a Tab.
							bool skipFirstTr = !((index == 0
								|| index == 1)
								&& eci.Count > index + 1
								&& eci.Type(index + 1) == "Tab");

							for (int j = 0; j < dv.Count; j++)
							{
								C.Columns.HTML.BeginTable(sb, eci, skipFirstTr);
								bool OpenRecord = !denyopen;
								// Every record after the first starts with a blank
								// label/value/help row as a spacer.
								if (j != 0)
								{
									C.Columns.HTML.BeginLabel(sb, eci);
									sb.Append("&nbsp;");

									C.Columns.HTML.BeginValue(sb, true, false);
									sb.Append("&nbsp;");

									C.Columns.HTML.BeginHelp(sb, eci);
									sb.Append("&nbsp;");

									C.Columns.HTML.EndRow(sb);
								}
								for (int k = 0; k < dtDefaultColumns.Rows.Count; k++)
								{

									C.Columns.HTML.BeginLabel(sb, eci);
									sb.Append(Html.InNobr(dtDefaultColumns.Rows[k]["name"].ToString()));
									// The last argument is true only for the very last value of
									// the very last record.
									C.Columns.HTML.BeginValue(sb, true, j == dv.Count - 1 && k == dtDefaultColumns.Rows.Count - 1);

									string value = Parser2.FormatValue(Parser2.ValueStyle.Grid, qb, dv[j].Row, dtDefaultColumns.Rows[k], user, conn);
									if (qb.FulltextWords != null)
									{
										value = SearchAnalyzer.FulltextResult(value, qb.FulltextWords);
									}

									// Only the first non-empty, non-attachment value of a record
									// becomes a link, because OpenRecord is cleared after it is
									// used.
									if (OpenRecord && value.Length != 0 && !NgType.IsAttachment(dtDefaultColumns.Rows[k]["type"].ToString()))
									{
										sb.Append("<a href=\"javascript:\" class=\"lf\" onclick=\"return ");
										sb.Append(h4.ClientID);
										sb.Append("_Go(");
										sb.Append(dv[j]["id"]);
										sb.Append(", event);\" title=\"");
										sb.Append(String.Format(user.Dictionary[1074], dv[j]["id"]));
										sb.Append("\">");
									}
									sb.Append(value.Length == 0 || value == "<span id=0></span>" ? "&nbsp;" : value);
									if (OpenRecord && value.Length != 0 && !NgType.IsAttachment(dtDefaultColumns.Rows[k]["type"].ToString()))
									{
										sb.Append("</a>");
										OpenRecord = false;
									}

									C.Columns.HTML.BeginHelp(sb, eci);
									sb.Append("&nbsp;");
									C.Columns.HTML.EndRow(sb);
								}
								C.Columns.HTML.EndTable(sb);
							}
						}
					}
					#endregion

					if (!denyopen)
					{
						Client.JavaScript1(sb);
						sb.Append("function ");
						sb.Append(h4.ClientID);
						sb.Append("_Go(id, e) { cancelBubble2(e); var url = '");
						sb.Append(FormPath.Url(qb.FormInfo.ID, "' + id + '"));
						sb.Append("' + scrollUrl2(); return ");
						if (this.Page is Form)
							sb.Append("jsSaveForm(url, e);");
						else
						{
							sb.Append("jsWait(url, '");
							sb.Append(Client.Text(user.Dictionary[734]));
							sb.Append("');");
						}
                        sb.Append(" }");
						Client.JavaScript2(sb);
					}

					this.html.Text = sb.ToString();
				}
				else
				{
					// Rows to skip for the current page, e.g. page index 2 with size 10 skips 20.
					// If that passes the row count, for instance after rows were filtered away,
					// paging falls back to the first page.
					int offset = dg.CurrentPageIndex * dg.PageSize;

					if (offset >= dv.Count)
						offset = dg.CurrentPageIndex = 0;

					// Ceiling division: 25 rows at size 10 give 2 + 1 = 3 pages, and 20 rows give
					// 2.
					dg.PageCount = dv.Count / dg.PageSize + (dv.Count % dg.PageSize == 0 ? 0 : 1);

					#region Wohnmobil

					string bsColor = Parser.ToString(Parser.ToColor(new PageInfo(this.Page).CSS.Grid_HorizontalLine_Color));

					StringBuilder sb = new StringBuilder();
					sb.Append("<table id=\"");
					sb.Append(this.ClientID);
					// rowsCount holds the total rows loaded into dt, before the user condition
					// filters dv.
					sb.Append("_dg\" cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" rowsCount=\"");
					sb.Append(dt.Rows.Count);
					sb.Append("\">");
					// vlozeni jmen sloupcu, ktere jsou odeslany v dataGridu

					sb.Append("<tr>");
					// The header has a leading empty cell for the open/colour column, then one
					// cell per column. With showgrid, right borders separate columns but not after
					// the last one.
					sb.Append("<td class=\"gr gfc\"");
					if (showgrid && dtDefaultColumns.Rows.Count != 0)
					{
						sb.Append(" style=\"border-right: ");
						sb.Append("#e6e6e6");
						sb.Append(" 1px solid\"");
					}
					sb.Append("></td>");
					for (int i = 0; i < dtDefaultColumns.Rows.Count; i++)
					{
						sb.Append("<td class=\"gr gfc\"");
						if (showgrid && i != dtDefaultColumns.Rows.Count - 1)
						{
							sb.Append(" style=\"border-right: ");
							sb.Append("#e6e6e6");
							sb.Append(" 1px solid\"");
						}
						sb.Append(">");
						// A short name is shown with the full name as its tooltip; quotes are
						// escaped so the title attribute stays intact.
						if (dtDefaultColumns.Rows[i]["name2"].ToString().Length != 0)
						{
							sb.Append("<nobr><span title=\"");
							sb.Append(dtDefaultColumns.Rows[i]["name"].ToString().Replace("\"", "&quot;"));
							sb.Append("\">");
							sb.Append(dtDefaultColumns.Rows[i]["name2"]);
							sb.Append("</span></nobr>");
						}
						else
						{
							sb.Append("<nobr>");
							sb.Append(dtDefaultColumns.Rows[i]["name"]);
							sb.Append("</nobr>");
						}
						sb.Append("</td>");
					}
					sb.Append("</tr>");

					if (dv.Count == 0)
					{
						sb.Append("<tr><td style=\"border-top: ");
						sb.Append(bsColor);
						sb.Append(" 1px solid;\" class=gempty colSpan=");
						// The span of 1 + column count covers the leading cell plus every data
						// column.
						sb.Append(1 + dtDefaultColumns.Rows.Count);
						sb.Append(">");
						sb.Append("<nobr>");
						sb.Append(noItemsAvailable);
						sb.Append("</nobr>");
						sb.Append("</td></tr>");
					}
					else
					{
						int PageSize = dg.PageSize;
						int Count = 0;
						for (int i = 0; i < dv.Count; i++)
						{
							// The loop first consumes offset rows, then renders rows until
							// PageSize of them are written; Count is the number written on this
							// page.
							if (PageSize != 0 && Count == PageSize)
							{
								break;
							}
							if (offset > 0)
							{
								offset--;
							}
							else
							{
								bool ColoredRow = false;
								bool Bold = false;
								string color = null;
								// The colour value "B" means bold with no swatch, and "N" means
								// neither. Any other value is a colour, with a leading "B" also
								// making the row bold; e.g. "B" + X is bold with the colour parsed
								// from X.
								if (qb.ColorColumnInfo.ID != 0)
								{
									color = dv[i][qb.ColorColumnInfo.Alias].ToString();
									if (color == "B")
									{
										Bold = true;
										// nepokracovat
									}
									else if (color == "N")
									{
										// nepokracovat
									}
									else
									{
										if (color.StartsWith("B"))
										{
											color = color.Substring(1);
											Bold = true;
										}

										color = Parser.ToString(Parser.ToColor(color));
										ColoredRow = true;
									}
								}
								sb.Append("<tr><td class=\"gr gfc\" vAlign=\"top\" style=\"");
								if (Count == 0)
								{
									sb.Append("border-top: ");
									sb.Append(bsColor);
									sb.Append(" 1px solid;");
								}
								if (showgrid && dtDefaultColumns.Rows.Count != 0)
								{
									sb.Append("border-right: ");
									sb.Append("#e6e6e6");
									sb.Append(" 1px solid;");
								}
								sb.Append("\">");

								if (ColoredRow)
								{
									sb.Append(
										"<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td class=\"gfc2\"><div class=\"gd\" style=\"background-color:");
									sb.Append(color);
									sb.Append("\">&nbsp;</div></td>");
								}
								// With opening denied there is no magnifier link, and &nbsp; keeps
								// the cell non-empty unless a swatch is already there.
								if (denyopen)
								{
									if (!ColoredRow)
									{
										sb.Append("&nbsp;");
									}
								}
								else
								{
									if (ColoredRow)
									{
										sb.Append("<td>");
									}
									sb.Append("<a href=\"javascript:\" onclick=\"return ");
									sb.Append(h4.ClientID);
									sb.Append("_Go(");
									sb.Append(dv[i]["id"]);
									sb.Append(
										", event);\" title=\"");
									sb.Append(String.Format(user.Dictionary[1074], dv[i]["id"]));
									sb.Append(
										"\"><img src=\"Images/Glass.gif\" width=\"13\" height=\"12\" border=\"0\" onmouseover=\"glov(this);\" onmouseout=\"glou(this);\"></a>");
									if (ColoredRow)
									{
										sb.Append("</td>");
									}
								}
								if (ColoredRow)
								{
									sb.Append("</tr></table>");
								}

								sb.Append("</td>");

								for (int j = 0; j < dtDefaultColumns.Rows.Count; j++)
								{
									sb.Append("<td class=\"");
									// The alternating class follows i, the index in dv, not Count;
									// on a page starting at row 10 the first row gets "gi".
									sb.Append(i % 2 == 0 ? "gi" : "gai");
									sb.Append("\" vAlign=\"top\"");
									// Alignment is applied only to columns that resolve to Double
									// and to AutoSum columns.
									if (DbType.GetType(dtDefaultColumns.Rows[j]["type"].ToString(),
												dtDefaultColumns.Rows[j]["validation"].ToString()) == "Double" ||
										dtDefaultColumns.Rows[j]["type"].ToString() == "AutoSum")
									{
										sb.Append(dg.Align(Parser.ToInt32(dtDefaultColumns.Rows[j]["alignment"])));
									}
									sb.Append(" style=\"");
									if (Count == 0)
									{
										sb.Append("border-top: ");
										sb.Append(bsColor);
										sb.Append(" 1px solid;");
									}
									if (showgrid && j != dtDefaultColumns.Rows.Count - 1)
									{
										sb.Append("border-right: ");
										sb.Append("#e6e6e6");
										sb.Append(" 1px solid;");
									}
									if (Bold)
									{
										sb.Append("font-weight: bold;");
									}
									// With ColorText, the row colour is also applied to the text.
									if (ColoredRow && qb.ColorText)
									{
										sb.Append("color: ");
										sb.Append(color);
										sb.Append(";");
									}
									sb.Append("\">");
									string value = Parser2.FormatValue(Parser2.ValueStyle.Grid, qb, dv[i].Row,
										dtDefaultColumns.Rows[j], user, conn);
									if (qb.FulltextWords != null)
									{
										value = SearchAnalyzer.FulltextResult(value, qb.FulltextWords);
									}
									sb.Append(value.Length == 0 || value == "<span id=0></span>" ? "&nbsp;" : value);
									sb.Append("</td>");
								}
								sb.Append("</tr>");
								Count++;
							}
						}

						#region pata

						if (showfooter)
						{
							sb.Append("<tr><td class=\"gf\" vAlign=\"top\" style=\"");
							if (showgrid && dtDefaultColumns.Rows.Count != 0)
							{
								sb.Append("BORDER-RIGHT: ");
								sb.Append("#e6e6e6");
								sb.Append(" 1px solid;");
							}
							sb.Append("\"><nobr>" + "<img src=\"Images/Sum.gif\" title=\"");
							sb.Append(user.Dictionary[939]);
							sb.Append(
								"\" width=\"11\" height=\"9\" border=\"0\" style=\"margin-top: 1px; margin-left: -1px\"></nobr></td>");
							for (int i = 0; i < dtDefaultColumns.Rows.Count; i++)
							{
								sb.Append("<td class=\"gf\" vAlign=\"top\"");
								sb.Append(dg.Align(Parser.ToInt32(dtDefaultColumns.Rows[i]["alignment"])));
								sb.Append(" style=\"");
								if (showgrid && i != dtDefaultColumns.Rows.Count - 1)
								{
									sb.Append("BORDER-RIGHT: ");
									sb.Append("#e6e6e6");
									sb.Append(" 1px solid;");
								}
								sb.Append("\"><nobr>");
								// Footer values are calculated over dt.DefaultView, not over just
								// the rows shown on this page.
								sb.Append(C.DataGrid_Control.CalculateFooter(dt.DefaultView, dtDefaultColumns.Rows[i], user));
								sb.Append("</nobr></td>");
							}
							sb.Append("</tr>");
						}

						#endregion

					}
					sb.Append("</table>");


					Client.JavaScript1(sb);
					sb.Append("function ");
					sb.Append(h4.ClientID);
					sb.Append("_Go(id, e) { cancelBubble2(e); var url = '");
					sb.Append(FormPath.Url(qb.FormInfo.ID, "' + id + '"));
					sb.Append("' + scrollUrl2(); return ");
					if (this.Page is Form)
						sb.Append("jsSaveForm(url, e);");
					else
					{
						sb.Append("jsWait(url, '");
						sb.Append(Client.Text(user.Dictionary[734]));
						sb.Append("');");
					}
                    sb.Append(" }");
					Client.JavaScript2(sb);

					l.Text = sb.ToString();

					string captionname = name;
					if (qb.FulltextWords != null)
					{
						// With fulltext search, the caption also shows the query duration.
						captionname =
						user.Join(" / ", captionname, user.FormatTimeSpan(timespan));
					}

					h4.InnerHtml = Html.InNobr(captionname);

					lCount.Text = user.Join(" / ", dv.Count, dv.Count);
					lPage.Text = user.Join(" ", user.Dictionary[717], user.Join(" / ", dg.CurrentPageIndex + 1,
						dg.PageCount == 0 ? 1 : dg.PageCount));

					// The paging row is shown only when there are more rows than one page.
					// First/previous are disabled on page 0, and next/last on the last page.
					Table2.Rows[2].Visible =
					dv.Count > dg.PageSize;
					if (Table2.Rows[2].Visible)
					{
						imfp.Enabled = impp.Enabled = dg.CurrentPageIndex != 0;
						imlp.Enabled = imnp.Enabled = !(dg.PageCount == 0
							|| dg.CurrentPageIndex == dg.PageCount - 1);
					}
					#endregion
				}

				// The views are disposed after rendering; the HTML has already been written into
				// strings.
				dv.Dispose();
				dv = null;

				dtDefaultColumns.Dispose();
				dtDefaultColumns = null;
			}

			if (!plaintext)
			{
				// The table is hidden only when name2 is set and a loaded table is empty; a null
				// dt from a failed statistics fill leaves it visible.
				if (this.name2 != null && dt != null && dt.Rows.Count == 0)
				{
					this.Table1.Visible = false;
				}
				else
				{
					this.Table1.Visible = true;
				}
			}

			if (dt != null)
			{
				dt.Dispose();
				dt = null;
			}
			firstCall = false;
		}

		
		/// <summary>
		/// Besides wiring the designer handlers, this hooks the grid's inner link button and
		/// PreRender so postbacks can trigger a refresh.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			dg.lbt.Click += new EventHandler(lbt_Click);
			PreRender += new EventHandler(_LiteDataGrid_PreRender);
		}

        public override void Dispose()
        {
            base.Dispose();

            // The query builder is disposed with the control and cleared so it is not disposed
            // twice.
            if (qb != null)
            {
                qb.Dispose();
                qb = null;
            }
        }

		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			Update(false);
		}
		/// <summary>
		/// On the column path, the hosting page must be a Form. Its posted values are read first,
		/// and the condition is rebuilt with the form's current record id; otherwise the stored
		/// condition is reused.
		/// </summary>
		private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			
			if (eci != null)
			{
				Form form = (Form)this.Page;
				form.GetValuesFromForm(false);
				Update(eci, index, form.nID, false);
			}
			else
				Update(false);
		}
		private void lbt_Click(object sender, System.EventArgs e) {
			Update(false);
		}
		/// <summary>
		/// Only sets the page size; rendering happens through the btRefresh click that the
		/// dropdown's onchange script triggers.
		/// </summary>
		private void rpp_SelectedIndexChanged(object sender, System.EventArgs e) {
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
		}

		private void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			dg.CurrentPageIndex = 0;
			Update(false);
		}
		private void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			if (dg.CurrentPageIndex > 0) dg.CurrentPageIndex--;
			Update(false);
		}
		private void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			// No upper bound here; Update falls back to the first page when the offset passes the
			// row count.
			dg.CurrentPageIndex++;
			Update(false);
		}
		private void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			// Uses the page count computed by the last render.
			dg.CurrentPageIndex = dg.PageCount - 1;
			Update(false);
		}
		
		private void _LiteDataGrid_PreRender(object sender, EventArgs e)
		{
			// On postbacks of controls with editable columns, a refresh runs only if no handler
			// already ran Update in this request, and only for a positive user id.
			if (this.Page.IsPostBack && ContainsAjaxControls && !uptodate)
			{
				if (user.ID > 0)
				{
					Update(false);
				}
			}
		}
		/// <summary>
		/// Reset on each request; Update sets it, and PreRender reads it to avoid rendering twice.
		/// </summary>
		bool uptodate = false;
	}

}
