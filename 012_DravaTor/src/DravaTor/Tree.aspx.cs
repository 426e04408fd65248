/*
 * Shows the records of one query as a tree inside a user control, set up per column index i of an
 * ExtendedViewFieldInfo. InitControl must run first: it copies settings and builds the
 * QueryBuilder that every later step reads. FillControl then restores the saved view row (search
 * text, last selected item), wires toolbar links and client scripts, and ends with an initial
 * Update. Update runs the query, applies filter and search, puts the string from Tree.Get into l,
 * fills the detail pane and writes search text and selected id back to the susers_vf row. Postback
 * handlers change state (search text, parent, sort position) and call Update again, while the
 * selected id travels between requests in hf through the id property.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Text;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
	public class _Tree : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Label l;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal vf;
		protected System.Web.UI.HtmlControls.HtmlInputHidden mi;
		protected System.Web.UI.HtmlControls.HtmlInputHidden ai;
		protected System.Web.UI.WebControls.ImageButton impp;
		protected System.Web.UI.WebControls.ImageButton imnp;
		protected System.Web.UI.WebControls.ImageButton impr;
		protected System.Web.UI.WebControls.ImageButton imnr;
		protected System.Web.UI.WebControls.ImageButton imdr;
		protected System.Web.UI.WebControls.ImageButton imur;
		protected System.Web.UI.WebControls.HyperLink hlNew;
		protected System.Web.UI.WebControls.HyperLink hlCustomise;
		protected System.Web.UI.WebControls.ImageButton ibRefresh;
		protected System.Web.UI.WebControls.HyperLink hlSearch;
		protected System.Web.UI.WebControls.Button btCancelSearch;
		protected System.Web.UI.WebControls.Button btSearch;
		protected System.Web.UI.WebControls.TextBox tbSearch;
		protected System.Web.UI.WebControls.Literal lSearch;
		protected System.Web.UI.HtmlControls.HtmlTable SearchTable;
		protected System.Web.UI.HtmlControls.HtmlTable MenuTable;
		protected System.Web.UI.WebControls.CheckBoxList chbs;
		protected System.Web.UI.WebControls.HyperLink hlOpen;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h4;
		protected System.Web.UI.WebControls.DataList dl;
		protected System.Web.UI.WebControls.Literal lCount;
		protected System.Web.UI.WebControls.HyperLink hlSortOrder;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf2;
		protected System.Web.UI.WebControls.Literal ddjs;
		protected System.Web.UI.WebControls.Button bt2;
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.Label lblDetails2;
		protected System.Web.UI.WebControls.Literal Detail2;
		protected System.Web.UI.HtmlControls.HtmlTable TableDetails2;
		protected System.Web.UI.HtmlControls.HtmlTable TableDetails1;
		protected System.Web.UI.WebControls.Label lblDetails1;
		protected System.Web.UI.WebControls.Literal Detail1;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		/// <summary>
		/// Settings are set only by InitControl and read by FillControl, Update and the handlers,
		/// so any call before InitControl sees defaults and a null qb.
		/// </summary>
		private string name;
		private int type;
		private int alignment;
		private C.QueryBuilder qb;
		private Hashtable users_vf;
		private Hashtable users_vfc;
		private DbConnection conn;
		private User user;
		private bool denydragdrop;
		private bool denyopen;
		private bool newrecord;
		private bool activatesearch;
		private bool showdetails;
		private bool showdetailsintree;
		private bool showtooltip;
		private bool expandall;
		private bool details1;

		/// <summary>
		/// Stays null until InitControl, which is why FillControl tests evi != null before using
		/// OpenTab or hfTab.
		/// </summary>
		private ExtendedViewFieldInfo evi = null;
		/// <summary>
		/// Set only by imnr_Click just before Update and passed on to Tree.Get.
		/// </summary>
		private bool unroll = false;
		/// <summary>
		/// Passed to FilterAnalyzer and fa.Save so they can tell the first build from later ones.
		/// It is cleared only after a successful build, so a failed query keeps it true.
		/// </summary>
		private bool firstCall = true;

		public _Tree()
		{
		}

		/// <summary>
		/// On postback, a rebuild runs only if a dl item's "ddl" dropdown caused it. The break
		/// stops a second rebuild when several items exist.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				foreach (DataListItem di in dl.Items)
				{
					DropDownList ddl = (DropDownList) di.FindControl("ddl");
					if (Client.IsPostBack(ddl))
					{
						Update(false);
						break;
					}
				}
			}
		}

		public HtmlTable _Table1
		{
			get { return Table1; }
		}

		public HtmlTable _Table2
		{
			get { return Table2; }
		}

		/// <summary>
		/// Copies column i's settings from evi and builds qb from evi.Query(i).
		/// </summary>
		internal void InitControl(ExtendedViewFieldInfo evi, int i)
		{
			this.evi = evi;
			name = evi.Name(i);
			type = evi.DefaultType(i);
			alignment = evi.TextType(i);
			qb = new C.QueryBuilder(evi.Query(i), false, evi, evi.user, evi.conn, true);
			users_vf = evi.users_vf;
			users_vfc = evi.users_vfc;
			conn = evi.conn;
			user = evi.user;
			denydragdrop = evi.AlternateColor(i);
			denyopen = evi.DenyOpen(i);
			// A "new" link is offered only when the query's form is the tree column's own form.
			// Otherwise a child created from the link would belong to a different form.
			newrecord = evi.NewRecord(i) && qb.FormInfo.ID == qb.ColumnInfo.FormInfo.ID;
			activatesearch = evi.ActivateSearch(i);
			showdetails = evi.ShowDetails(i);
			showdetailsintree = evi.ShowGrid(i);
			showtooltip = evi.ShowToolTip(i);
			expandall = evi.Sheets(i);
			// Alignment 0 selects TableDetails1/Detail1 for details; any other value selects
			// TableDetails2/Detail2.
			details1 = alignment == 0;
		}

		/// <summary>
		/// Fills the control for the first time after InitControl and finishes with Update(evi,
		/// true), the only path that fills chbs.
		/// </summary>
		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			evi.SetupFirst(Table1, null, a, i);
		
			// A saved row for this query restores vf, the search text and the last selected item.
			DataRow drvf = Data.DataRow(users_vf, qb.ID);
			if (drvf != null)
			{
				vf.Text = drvf["id"].ToString();
				tbSearch.Text = drvf["search"].ToString();
				// The last selection is restored only when details, grid or tooltip are shown or
				// the tree is not fully expanded; otherwise hf starts at 0 and nothing is
				// preselected.
				hf.Value = showdetails || showdetailsintree || showtooltip || !expandall ? Parser.ToInt32(drvf["lastdetail"]).ToString() : "0";
			}
			else
			{
				// Without a saved row, a susers_vf row is written for this user and query with id
				// 0. Execute's result is kept in vf.Text, and Update passes it back to DataSaver
				// to store search and lastdetail.
				DbCommand cmd = new DbCommand(conn);
				DataSaver ds = new DataSaver("susers_vf", 0, cmd);
				ds.Add("userid", evi.user.ID);
				ds.Add("query", qb.ID);
				vf.Text = ds.Execute().ToString();
				hf.Value = "0";
				cmd.Dispose();
			}
			
			Client.InitMenuTable(MenuTable, null, true, conn);
			
			hlNew.Visible = newrecord;
			if (newrecord)
			{
				hlNew.ToolTip = user.Join("", user.Dictionary[623], "...");
				// The script reads hf when clicked. With id 0 the new-record URL has no parent;
				// otherwise pform and pid are added so the record is created under the selected
				// item.
				hlNew.Attributes["onclick"] = "var id = jsN(" + Client.ID(hf) + ".value); " +
					"return jsWait('" + FormPath.Url(qb.FormInfo.ID,
					@"' + (id == 0 ? '' : '&pform=" + qb.FormInfo.ID + @"&pid=' + id) + '"
					) +
					"&vf=" + vf.Text + @"' + scrollUrl2(), '" + Client.Text(user.Dictionary[734]) + "');";
			}
			
			hlOpen.Visible = !denyopen;
			if (!denyopen)
			{
				hlOpen.ToolTip = user.Dictionary[583];
				// The URL is completed with hf's value at click time, so it opens whatever item
				// the client last selected.
				hlOpen.Attributes["onclick"] = "return jsWait('" + FormPath.Url(qb.FormInfo.ID, @"' + " + Client.ID(hf) + @".value + '") +
					"&vf=" + vf.Text + @"' + scrollUrl2(), '" + Client.Text(user.Dictionary[734]) + "');";
			}

			hlCustomise.Visible = showdetails || showdetailsintree || showtooltip;
			if (showdetails || showdetailsintree || showtooltip)
			{
				if (DomLib.IsIE56) hlCustomise.ImageUrl = "Images/DataGrid/Customise.gif";
				hlCustomise.ToolTip = user.Join("", user.Dictionary[222], "...");
				hlCustomise.Attributes["onclick"] = Client.Open(Config.Dots2Root + "Tree_Customise.aspx?qid=" + qb.ID) + " return false;";
			}
			
			ibRefresh.ToolTip = user.Dictionary[773];
			
			hlSearch.ToolTip = user.Join("", user.Dictionary[843], "...");
			// Toggles Table3's second row, the search row also shown or hidden at the end of
			// Update, and focuses tbSearch when it opens.
			hlSearch.Attributes["onclick"] =
				"var t = " + Client.ID(Table3) + "; " +
				"if (t.rows[1].style.display == '') t.rows[1].style.display = 'none'; " +
				"else { t.rows[1].style.display = ''; " + Client.ID(tbSearch) + ".focus(); } return false;";
			
			C.DataGrid_Control.SetupSearch(tbSearch, lSearch, btSearch, btCancelSearch, null, user);
			
			hlSortOrder.Visible = !qb.FormInfo.View && C.DataGrid_Control.SortOrder(qb, conn);
			if (hlSortOrder.Visible)
			{
				hlSortOrder.ToolTip = user.Join("", user.Dictionary[917], "...");
				hlSortOrder.Attributes["onclick"] =
					Client.Open(C.HfValue.Url("Tree_SortOrder.aspx?qid=" + qb.ID + "&form=" + qb.FormInfo.ID +
					"&id=' + " + Client.ID(hf) + ".value + '", h4)) + " return false;";
			}

			// Row 3 of Table3 holds the navigation buttons and is shown only when details are
			// shown or the tree is not fully expanded.
			Table3.Rows[3].Visible = showdetails || !expandall;
			if (showdetails || !expandall)
			{
				impp.Attributes["onclick"] = "tr_Roll(" + Client.ID(l) + ", event); return false;";
				impp.ToolTip = user.Dictionary[142];
				imnp.ToolTip = user.Dictionary[330];
				impr.Attributes["onclick"] = "tr_Back(" + Client.ID(l) + "); return false;";
				impr.ToolTip = user.Dictionary[1012];
				imnr.Attributes["onclick"] = "tr_Next(" + Client.ID(l) + ", event); return false;";
				imnr.ToolTip = user.Dictionary[294];
				// Uses the same test as Swap (integer sort column with ID above 1), so up/down
				// appear only where Swap can renumber.
				imur.Visible = imdr.Visible = !qb.FormInfo.View && qb.SortColumnInfo.ID > 1 && qb.SortColumnInfo.DbType == "Integer";
				if (imur.Visible)
				{
					imur.Attributes["onclick"] = "return tr_CheckMove(" + Client.ID(l) + ", 'up');";
					imur.ToolTip = user.Dictionary[596];
					imdr.Attributes["onclick"] = "return tr_CheckMove(" + Client.ID(l) + ", 'down');";
					imdr.ToolTip = user.Dictionary[593];
				}
			}

			if (alignment == 1)
			{
				// Right margin in pixels: 33 for an administrator outside preview, otherwise 10,
				// plus 10 when evi.OpenTab. For example, an administrator with an open tab gets
				// 43.
				int right = (user.AdministratorRights && !user.Preview ? 33 : 10) + (evi != null && evi.OpenTab ? 10 : 0);
				StringBuilder sb = new StringBuilder();
				// t.Moving guards against stacking timers on rapid scroll events. The first resize
				// runs with delay 0; once t.Moved is set, later ones wait 1000 ms.
				sb.Append("var t = " + Client.ID(Table3) + "; if (t.Moving == null) { t.Moving = true; " +
					"var n = 0; if (t.Moved) n = 1000; setTimeout('");
				Client.Try1(sb);
				if (showdetails || !expandall)
				{
					// When the navigation row exists, the chained assignment gives Table4 the same
					// width as MenuTable and shifts impp by the scroll offset.
					sb.Append("var t = " + Client.ID(Table4, true) + "; " + Client.ID(impp, true) +
						".style.marginLeft = scrollLeft2() + \"px\"; t.width = ");
				}
				// Width is min(scrollLeft2() + clientWidth − right, Table3.offsetWidth − 2). For
				// example, scroll 0, client 1000, right 10 and table 800 give 798.
				sb.Append(Client.ID(MenuTable, true) + ".width = Math.min(scrollLeft2() + " +
					"document.body.clientWidth - " + right + ", " + Client.ID(Table3, true) + ".offsetWidth - 2); " +
					"t.Moving = null; t.Moved = true;");
				Client.Try2(sb);
				sb.Append("', n); }");
				// The same script runs on scroll and on load; the load copy is wrapped in
				// Client.Try1/Try2.
				conn.ClientEvents.OnScroll.Append(sb);
				Client.Try1(conn.ClientEvents.OnLoad);
				conn.ClientEvents.OnLoad.Append(sb);
				Client.Try2(conn.ClientEvents.OnLoad);
			}

			StringBuilder js = new StringBuilder();
			Client.JavaScript1(js);
			// Hidden fields and buttons are hung on the l element so client tree functions can
			// reach them. The _Go, _Go2 and _New functions are prefixed with l.ClientID to keep
			// names distinct per control instance. _Go2 stores the id in hf and clicks bt, which
			// posts back to bt_Click and rebuilds.
			js.Append("var l = " + Client.ID(l) + "; " +
				"l.hf = " + Client.ID(hf) + "; " +
				"l.hf2 = " + Client.ID(hf2) + "; " +
				"l.bt = " + Client.ID(bt) + "; " +
				"l.details = " + Client.ID(details1 ? TableDetails1 : TableDetails2) + "; " +
				"l.mi = " + Client.ID(mi) + "; " +
				"l.ai = " + Client.ID(ai) + "; " +
				"l.bt2 = " + Client.ID(bt2) + "; " +
				"l.hl = " + Client.ID(hlOpen) + "; " +
				"l.mq = '" + Client.Text(user.Dictionary[595]) + "'; " +
				"l.al = " + alignment + "; " +
				"function " + l.ClientID + "_Go(id, prevId, e) { cancelBubble2(e); " +
				"return jsWait('" + FormPath.Url(qb.FormInfo.ID, @"' + id + '") + "&id_=' + prevId + '&vf=" +
				vf.Text + @"&vftype=Tree' + scrollUrl2(), '" + Client.Text(user.Dictionary[734]) + "'); }" +
				"function " + l.ClientID + "_Go2(id, e) { cancelBubble2(e); " +
				Client.ID(hf) + ".value = id; " + Client.ClickButton(bt) + " return false; }" +
				"function " + l.ClientID + "_New(id, e) { cancelBubble2(e); " +
				@"return jsWait('" + FormPath.Url(qb.FormInfo.ID, 0) + "&pform=" + qb.FormInfo.ID +
				"&pid=' + id + '&vf=" + vf.Text +
				@"' + scrollUrl2(), '" + Client.Text(user.Dictionary[734]) + "'); }");
			if (activatesearch && evi != null)
			{
				// Focuses the search box on load only once per page (searchActivated) and only
				// when the tab hidden field equals evi.ActiveTab.
				conn.ClientEvents.OnLoad.Append("if (!searchActivated && " + "jsN(" + Client.ID(evi.hfTab) + ".value) == " + evi.ActiveTab + ") " +
					"{ searchActivated = true; " + Client.Focus(tbSearch) + " }");
			}
			Client.JavaScript2(js);
			lJavaScript.Text = js.ToString();
			
			if (showdetails)
			{
				(details1 ? lblDetails1 : lblDetails2).Text = user.Dictionary[283];
			}
			
			// When no side detail column is needed, Table2's first cell takes the full width.
			if (!showdetails || !details1)
			{
				Table2.Rows[0].Cells[0].Width = "100%";
				Table2.Rows[0].Cells[1].Width = "0%";
			}

			Update(evi, true);
		}


		/// <summary>
		/// Builds the tree from scratch on each call; onload is true only for the first build from
		/// FillControl.
		/// </summary>
		private void Update(bool onload)
		{
			TreePickerInfo tpi = new TreePickerInfo(qb.FormInfo.ID, QS.ViewPage);
			DbCommand cmd = new DbCommand(conn);
			// Each checkbox value is an index into this list, so the list must come back in the
			// same order on every call.
			ArrayList DetailColumns = ColumnInfo.Columns(users_vfc, qb, 2, true, false, false, user, conn);
			// Only the first build adds checkbox items, so calling Update(true) twice would
			// duplicate them.
			if (onload)
			{
				if (showdetails || showdetailsintree || showtooltip)
				{
					for (int i = 0; i < DetailColumns.Count; i++)
					{
						DataRow dr = (DataRow) DetailColumns[i];
						// Skips columns without a db name, hidden columns and the tree's own
						// column; the tree's own column is always searched through
						// sa.Include(qb.ColumnInfo).
						if (dr["dbname"].ToString() != "" && Parser.ToBool(dr["visible"]) && Parser.ToInt32(dr["columnid"]) != qb.ColumnInfo.ID)
						{
							ListItem li = new ListItem(Html.InNobr(dr["name"].ToString()), i.ToString());
							li.Selected = Parser.ToBool(dr["search"]);
							chbs.Items.Add(li);
						}
					}
				}
			}
			
			if (qb.ColorColumnInfo.ID != 0)
			{
				qb.Include(qb.ColorColumnInfo);
			}
			// The parent id is selected as "pid"; idAlias also builds the root-only condition
			// stored in h4's query attribute.
			string idAlias = qb.FormInfo.DbName + ".pid";
			qb.Include(idAlias, "pid");
			qb.IncludeIds();
			qb.IncludeOwners();
			qb.Include(qb.ColumnInfo);
			if (showdetailsintree || showtooltip)
			{
				foreach (DataRow dr in DetailColumns) qb.Include(dr);
			}

			FilterAnalyzer fa = new FilterAnalyzer(qb, dl, null, null, firstCall, user, conn);
			fa.AllowAjax = !DomLib.IsOperaMini;

			SearchAnalyzer sa = new SearchAnalyzer();
			{
				// Trims the search text and writes it back; the cancel button shows exactly when
				// the text is non-empty. The tree column and every ticked column are searched, and
				// each checkbox state is saved, ticked or not.
				if ((btCancelSearch.Visible = (tbSearch.Text = tbSearch.Text.Trim()) != ""))
				{
					sa.Include(qb.ColumnInfo, qb);
					for (int i = 0; i < chbs.Items.Count; i++)
					{
						int ui = Parser.ToInt32(chbs.Items[i].Value);
						if (chbs.Items[i].Selected)
						{
							sa.Include((DataRow) DetailColumns[ui]);
						}
						GridColumns.Save_Search((DataRow) DetailColumns[ui], chbs.Items[i].Selected, cmd);
					}
					sa.Eval(tbSearch.Text, qb, user);
				}
				
				// The search row stays open while a search is active or when activatesearch is
				// set.
				DravaTor.C.Controls.SetDisplay(Table3.Rows[1].Style, btCancelSearch.Visible || activatesearch);
				
				// The query kept on h4 is limited to top-level rows, where pid is NULL or 0.
				h4.Attributes["query"] = C.HfValue.Keep(qb.GetQuery(0, true, qb.DbCondition.ToString() + qb.DbUserCondition.ToString() + " AND (" + idAlias + " IS NULL OR " + idAlias + " = 0)", qb.SortColumnInfo, qb.SortDirection));
				
				DataTable dt;
				try
				{
					// The full query result feeds the tree; the time is recorded in h4's queryTime
					// attribute.
					dt = Data.Get_Infinite(qb.GetQuery(0, false, qb.DbCondition.ToString(), qb.SortColumnInfo, qb.SortDirection), conn);
					h4.Attributes["queryTime"] = user.FormatTimeSpan(conn.LastQueryDuration);
				}
				catch (Exception ex)
				{
					// On a query error the title shows only the name and the message goes into l.
					// The id setter resets hf and hides hlOpen, and nothing is saved.
					h4.InnerHtml = Html.InNobr(name);
					l.Text = ex.Message;
					id = 0;
					cmd.Dispose();
					return;
				}
				
				if (qb.Distinct)
				{
					DataSaverSynchro.DistinctEntries(dt);
				}
				
				if (btCancelSearch.Visible)
				{
					sa.Eval2(tbSearch.Text, dt, qb, qb.DbCondition.ToString(), qb.SortColumnInfo, qb.SortDirection, user, conn);
				}
				
				// With an integer sort column, qb.ColumnInfo is passed as an extra argument;
				// otherwise null is passed.
				DataView ndv = qb.DataView(dt, qb.ViewUserCondition.ToString(),
					qb.SortColumnInfo, qb.SortColumnInfo.ID > 1 && qb.SortColumnInfo.DbType == "Integer" ? qb.ColumnInfo : null, qb.SortDirection);

				DataView ndv2 = null;
				// A second view exists only when the search produced a condition; it goes to
				// Tree.Get and supplies the match count in the title.
				if (sa.DbCondition != "")
				{
					ndv2 = new DataView(dt, C.QueryBuilder.WHERE(qb.ViewUserCondition.ToString() + sa.ViewCondition, true), "", DataViewRowState.Unchanged | DataViewRowState.Added | DataViewRowState.ModifiedCurrent);
				}

				StringBuilder sb = new StringBuilder();
				Tree myTree = new Tree(qb, ndv, l.ClientID,
					!denydragdrop && qb.FormInfo.ID == qb.ColumnInfo.FormInfo.ID, denyopen, newrecord, alignment, showdetails,
					showdetailsintree, showtooltip, expandall, new PageInfo(Page).CSS, DetailColumns, user, conn);
				// Tree.Get receives the current hf id. Its SelectedID is written back through the
				// id setter, so hf and hlOpen's display follow the tree's choice.
				l.Text = myTree.Get(id, unroll, type, ndv2, null, sb);
				id = myTree.SelectedID;
				
				// Appends Table3's cell to the object list from Tree.Get, with a comma if the list
				// is not empty: "x, y" becomes "x, y, cell".
				if (sb.Length != 0) sb.Append(", ");
				sb.Append(Client.ID(Table3) + ".rows[2].cells[0]");
				StringBuilder js = new StringBuilder();
				Client.JavaScript1(js);
				js.Append(Client.ID(l) + ".trobjects = new Array(" + sb + ");");
				Client.JavaScript2(js);
				ddjs.Text = js.ToString();

				h4.InnerHtml = Html.InNobr(ndv2 == null ? name : SearchAnalyzer.Title(name, ndv2.Count, user));
				// Shows visible rows over loaded rows, for example "12 / 40".
				lCount.Text = user.Join(" / ",
					ndv.Count, ndv.Table.Rows.Count);
				
				if (details1)
				{
					TableDetails1.Visible = showdetails && myTree.ShowDetailsForSelectedItem;
					TableDetails2.Visible = false;
				}
				else
				{
					TableDetails1.Visible = false;
					TableDetails2.Visible = showdetails && myTree.ShowDetailsForSelectedItem;
				}
				
				// With grid or tooltip columns already in the main query, the selected row is
				// taken from dt; otherwise FillDetail runs its own query for the selected id.
				if (showdetails && myTree.ShowDetailsForSelectedItem)
				{
					if (showdetailsintree || showtooltip)
					{
						foreach (DataRowView drv in dt.DefaultView)
						{
							if ((int) drv["id"] == myTree.SelectedID)
							{
								Details d = new Details(qb, drv.Row, null, DetailColumns, false, false, true, tpi, user, conn);
								(details1 ? Detail1 : Detail2).Text = d.Text == "" ? "" : "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + d.Text + "</table>";
								break;
							}
						}
					}
					else
					{
						FillDetail(myTree.SelectedID, qb, DetailColumns, tpi);
					}
				}

				fa.Save(dl, ndv, conn.ClientEvents, firstCall, cmd);

				// Updates the row created or found in FillControl with the current search text and
				// selection.
				DataSaver ds = new DataSaver("susers_vf", Parser.ToInt32(vf.Text), cmd);
				ds.Add("search", tbSearch.Text);
				ds.Add("lastdetail", myTree.SelectedID);
				ds.Execute();

				cmd.Dispose();
				sa.Dispose(); sa = null;
				ndv.Dispose(); ndv = null;
				if (ndv2 != null) { ndv2.Dispose(); ndv2 = null; }
				dt.Dispose(); dt = null;

				firstCall = false;
			}
		}

		/// <summary>
		/// Includes the detail columns in qb and loads the single row whose id matches. No row
		/// clears the pane, and an error message is shown inside the table markup.
		/// </summary>
		private void FillDetail(int id, C.QueryBuilder qb, ArrayList DetailColumns, TreePickerInfo tpi)
		{
			foreach (DataRow dr in DetailColumns) qb.Include(dr);
			try
			{
				DataTable dt = Data.Get(qb.GetQuery(0, false, " AND " + qb.FormInfo.DbName + ".id = " + id, null, null), conn);
				if (dt.Rows.Count != 0)
				{
					Details d = new Details(qb, dt.Rows[0], null, DetailColumns, false, false, true, tpi, user, conn);
					(details1 ? Detail1 : Detail2).Text = d.Text == "" ? "" : "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + d.Text + "</table>";
				}
				else (details1 ? Detail1 : Detail2).Text = "";
				dt.Dispose(); dt = null;
			}
			catch (Exception ex)
			{
				(details1 ? Detail1 : Detail2).Text = "<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\">" + ex.Message + "</table>";
			}
		}

		/// <summary>
		/// Ignores evi and delegates to Update(onload).
		/// </summary>
		internal void Update(ExtendedViewFieldInfo evi, bool onload)
		{
			Update(onload);
		}

		/// <summary>
		/// Getter parses hf, so a missing or non-numeric value comes through Parser.ToInt32. Setter
		/// also shows hlOpen only for a non-zero id.
		/// </summary>
		private int id
		{
			get { return Parser.ToInt32(hf.Value); }
			set
			{
				hf.Value = value.ToString();
				DravaTor.C.Controls.SetDisplay(hlOpen.Style, value != 0);
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the handlers are attached before Load
		/// fires.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.btSearch.Click += new System.EventHandler(this.btSearch_Click);
			this.btCancelSearch.Click += new System.EventHandler(this.btCancelSearch_Click);
			this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnr_Click);
			this.imur.Click += new System.Web.UI.ImageClickEventHandler(this.imur_Click);
			this.imdr.Click += new System.Web.UI.ImageClickEventHandler(this.imdr_Click);
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.bt2.Click += new System.EventHandler(this.bt2_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// qb is nulled after disposal so a second Dispose call skips it.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (qb != null)
			{
				qb.Dispose();
				qb = null;
			}
		}

		/// <summary>
		/// Also handles imnp.Click. It sets unroll for the single Update it triggers.
		/// </summary>
		private void imnr_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			unroll = true;
			Update(false);
		}

		private void imur_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Swap(-1);
		}

		private void imdr_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Swap(1);
		}

		/// <summary>
		/// Renumbers the selected item's siblings 1..n in their current order, then swaps its
		/// number with a neighbour's. For example, siblings [7, 9, 4] with id 9 give swap = 1.
		/// Direction −1 sets 7→2 and 9→1 (order 9, 7, 4); direction 1 sets 4→2 and 9→3. Saving and
		/// rebuilding happen only when a move is possible, but the SynchroThread starts in every
		/// case.
		/// </summary>
		private void Swap(int direction)
		{
			// Узнаем что делать
			int swap = -1;
			if (qb.SortColumnInfo.ID > 1 && qb.SortColumnInfo.DbType == "Integer")
			{
				// Получаем данные
				DataSaverSynchro dss = new DataSaverSynchro(qb.FormInfo.ID, id, user, conn);
				// An id of 0 means the selected record was not loaded, so nothing is renumbered.
				if ((int) dss.Get("id") != 0)
				{
					// Siblings share the selected record's pid and are ordered by the sort column,
					// then by id, so equal sort values still get a fixed order.
					dss = new DataSaverSynchro(qb.FormInfo.ID,
						"SELECT * FROM " + qb.FormInfo.DbName + C.QueryBuilder.WHERE(qb.DbCondition.ToString() + " AND pid = " + dss.nPID(0), false) + C.QueryBuilder.ORDERBY(qb.SortColumnInfo.DbName, qb.SortColumnInfo.DbType == "Date", qb.FormInfo.DbName + ".id", qb.SortDirection), user, conn);
					for (int i = 0; i < dss.Count; i++)
					{
						dss.Set(i, qb.SortColumnInfo.DbName, i + 1);
						if ((int) dss.Get(i, "id") == id) swap = i;
					}
	
					if (swap != -1)
					{
						if (direction == -1 && swap > 0)
						{
							dss.Set(swap - 1, qb.SortColumnInfo.DbName, swap + 1);
							dss.Set(swap, qb.SortColumnInfo.DbName, swap);
							dss.Save(false, null, null, conn);
							Update(false);
						}
						else if (direction == 1 && swap < dss.Count - 1)
						{
							dss.Set(swap + 1, qb.SortColumnInfo.DbName, swap + 1);
							dss.Set(swap, qb.SortColumnInfo.DbName, swap + 2);
							dss.Save(false, null, null, conn);
							Update(false);
						}
					}
				}
				dss.Dispose(); dss = null;
			}
			SynchroThread st = new SynchroThread("Tree/Swap", user, conn);
			st.Start();
		}

		private void bt_Click(object sender, System.EventArgs e)
		{
			Update(false);
		}

		/// <summary>
		/// Reads the moved record's id from mi.Value and the target from ai.Value. A target of 0
		/// clears PForm and PID, placing the record at the top level, where pid = 0 matches the
		/// root condition; otherwise PForm is the tree's form and PID is the target id.
		/// </summary>
		private void bt2_Click(object sender, System.EventArgs e)
		{
			// Подменяем Parent ID точка был перенесена
			int moved = Parser.ToInt32(mi.Value);
			int after = Parser.ToInt32(ai.Value);
			DataSaverSynchro ds = new DataSaverSynchro(qb.FormInfo.ID, moved, user, conn);
			if (after == 0)
			{
				ds.PForm = 0;
				ds.PID = 0;
			}
			else
			{
				ds.PForm = qb.FormInfo.ID;
				ds.PID = after;
			}
			ds.Save(false, null, null, conn);
			Update(false);
			SynchroThread st = new SynchroThread("Tree/Move", user, conn);
			st.Start();
		}

		private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Update(false);
		}

		private void btSearch_Click(object sender, System.EventArgs e)
		{
			Update(false);
		}

		private void btCancelSearch_Click(object sender, System.EventArgs e)
		{
			// Clearing the text makes Update hide the cancel button, skip the search and save an
			// empty search.
			tbSearch.Text = "";
			Update(false);
		}
	}
}
