using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// User control that shows a query's rows as a paged grid inside a portlet. InitControl
	/// supplies the query builder, connection, user and columns on every request; FillControl then
	/// runs the query and binds either a multi-row grid (dg) or a one-record label/value grid
	/// (dg2). Paging, sorting and page-size handlers set save and call FillControl again. Settings
	/// that must survive postbacks live in ViewState.
	/// </summary>
	public class PortletDataGrid : System.Web.UI.UserControl
	{
		protected HtmlTable t0;
		protected HtmlTable t1;
		protected Literal lNoEntry;
		protected Literal lPage;
		protected ImageButton imfp;
		protected ImageButton impp;
		protected ImageButton imnp;
		protected ImageButton imlp;
		protected HtmlTable t2;
		protected DataGrid dg;
		protected HyperLink hlCustomise;
		protected ImageButton ibRefresh;
		protected HyperLink hlNew;
		protected DataGrid dg2;
		protected DropDownList rpp;
		protected Literal l;
		protected Literal lCount;
		protected HtmlGenericControl h4;

		/// <summary>
		/// Portlet row id taken from the portlet data row; it goes into the customise URL.
		/// </summary>
		private int id;
		private ViewFieldInfo vfi;
		private C.QueryBuilder qb;
		private DbConnection conn;
		private User user;
		/// <summary>
		/// Grid columns built from portletcolumns (kind 1). Entry k renders into dg cell k+1,
		/// because dg column 0 is the marker column.
		/// </summary>
		private System.Collections.ArrayList PortletColumns;
		/// <summary>
		/// Raw column table kept so FillControl can build the tooltip detail columns (kind 2) from
		/// it.
		/// </summary>
		private System.Collections.Hashtable portletcolumns;
		/// <summary>
		/// Set at the start of FillControl, so PreRender does not fill the grid a second time in
		/// the same request.
		/// </summary>
		bool uptodate;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only on the first request in flat design: hides the second cell of the first header
			// row and the whole second row of t0.
			if (!Page.IsPostBack && Sys.FlatDesign) {
				t0.Rows[0].Cells[1].Visible = t0.Rows[1].Visible = false;
			}
		}

		private C.DataGrid_Control Settings()
		{
			// A new wrapper over the same ViewState and grid is made on each call, so no sort
			// state is held here.
			return new C.DataGrid_Control(ViewState, dg, user);
		}

		// Properties of control
		private bool ContainsAjaxControls {
			get {
				// Stored as a string and parsed back, like the properties below. It is set only by
				// the first FillControl of a non-postback request, and it drives the refill in
				// PreRender.
				return Parser.ToBool(ViewState["ContainsAjaxControls"]);
			}
			set {
				ViewState["ContainsAjaxControls"] = value.ToString();
			}
		}
		private string SystemCondition {
			get {
				// Holds qb.DbCondition as text from the first request. Postbacks query with this
				// stored text, not with a newly built condition.
				return Parser.ToString(ViewState["sc"]);
			}
			set {
				ViewState["sc"] = value;
			}
		}
		public int vf { // Id of [susers_portlet]
			get {
				// 0 means no settings row is known, and the save step in FillControl is skipped.
				return Parser.ToInt32(ViewState["vf"]);
			}
			set {
				ViewState["vf"] = value.ToString();
			}
		}
		// Properties for the save-actions back into database
		public int SortColumn {
			get {
				return Parser.ToInt32(ViewState["sci"]);
			}
			set {
				ViewState["sci"] = value.ToString();
			}
		}
		public string SortDirection {
			get {
				// Passed to the query and the DataView. It also names the sort arrow image,
				// Images/<SortDirection>.gif, in the header.
				return Parser.ToString(ViewState["sdir"]);
			}
			set {
				ViewState["sdir"] = value;
			}
		}
		public int TitleColumn {
			get {
				return Parser.ToInt32(ViewState["tci"]);
			}
			set {
				ViewState["tci"] = value.ToString();
			}
		}
		public bool ShowFilters {
			get {
				return Parser.ToBool(ViewState["sf"]);
			}
			set {
				ViewState["sf"] = value.ToString();
			}
		}
		public bool UseFilterAtOnce {
			get {
				return Parser.ToBool(ViewState["ufao"]);
			}
			set {
				ViewState["ufao"] = value.ToString();
			}
		}
		public bool ShowGrid {
			get {
				return Parser.ToBool(ViewState["sg"]);
			}
			set {
				ViewState["sg"] = value.ToString();
			}
		}
		public bool ShowDetails {
			get {
				return Parser.ToBool(ViewState["sd"]);
			}
			set {
				ViewState["sd"] = value.ToString();
			}
		}
		public bool ShowToolTip {
			get {
				return Parser.ToBool(ViewState["st"]);
			}
			set {
				ViewState["st"] = value.ToString();
			}
		}
		public bool ShowUpperToolbar {
			get {
				return Parser.ToBool(ViewState["sut"]);
			}
			set {
				ViewState["sut"] = value.ToString();
			}
		}
		public bool ShowFooter {
			get {
				return Parser.ToBool(ViewState["sfo"]);
			}
			set {
				ViewState["sfo"] = value.ToString();
			}
		}
		public bool ShowDataSource {
			get {
				return Parser.ToBool(ViewState["sds"]);
			}
			set {
				ViewState["sds"] = value.ToString();
			}
		}
		public bool NoData {
			get {
				return Parser.ToBool(ViewState["nd"]);
			}
			set {
				ViewState["nd"] = value.ToString();
			}
		}
		public int LastDetail_ID {
			get {
				return Parser.ToInt32(ViewState["ld"]);
			}
			set {
				ViewState["ld"] = value.ToString();
			}
		}
		public int LastDetail_ID2 {
			get {
				return Parser.ToInt32(ViewState["ld2"]);
			}
			set {
				ViewState["ld2"] = value.ToString();
			}
		}
		public int LastDetail_Form {
			get {
				return Parser.ToInt32(ViewState["ldf"]);
			}
			set {
				ViewState["ldf"] = value.ToString();
			}
		}
		public int LastDetail_Form2 {
			get {
				return Parser.ToInt32(ViewState["ldf2"]);
			}
			set {
				ViewState["ldf2"] = value.ToString();
			}
		}
		public int LeftPadding {
			get {
				return Parser.ToInt32(ViewState["lp"]);
			}
			set {
				ViewState["lp"] = value.ToString();
			}
		}

		/// <summary>
		/// Must run on every request before FillControl, because qb, conn, user and the column
		/// lists are plain fields and are not kept between requests.
		/// </summary>
		internal void InitControl(System.Data.DataRow portlet, ViewFieldInfo vfi, System.Collections.Hashtable portletcolumns, C.QueryBuilder qb, User user, DbConnection conn)
		{
			h4.EnableViewState = false;
			h4.InnerHtml = Html.InNobr(portlet["name"].ToString());

			if (Parser.ToInt32(portlet["columnid"]) == 3) lPage.Visible = false;
			id = (int)portlet["id"];
			this.vfi = vfi;
			this.qb = qb;
			this.conn = conn;
			this.user = user;
			this.portletcolumns = portletcolumns;
			this.PortletColumns = ColumnInfo.PortletColumns(portletcolumns, qb, 1, true, user, conn);
			// Keeps one marker column plus one column per portlet column. Example: 3 portlet
			// columns and 6 declared columns removes index 4 twice, which leaves 4 columns.
			while (dg.Columns.Count > this.PortletColumns.Count + 1) {
				dg.Columns.RemoveAt(this.PortletColumns.Count + 1); // Remove user defined columns
			}
		}

		private bool save = false;
		private bool firstCall = true;

		/// <summary>
		/// On the first request it loads or creates the user's settings row and sets up links,
		/// tooltips and script. On any call it saves the paging/sort state when save is set. It
		/// then builds and runs the query and renders the current page. usersettings is read only
		/// on a first request; the handlers pass null.
		/// </summary>
		internal void FillControl(System.Collections.Hashtable usersettings)
		{
			this.uptodate = true;

			DbCommand cmd = new DbCommand(conn);
			if (!Page.IsPostBack) {
				// InitControl
				Client.InitMenuTable(t2, null, true, this.conn);

				dg.DataSource = new bool[0]; // No Data
				dg.DataBind();

				this.SortColumn = qb.SortColumnInfo.ID;
				this.SortDirection = qb.SortDirection;
				this.SystemCondition = qb.DbCondition.ToString();
				vf = 0;
				// Looks up this user's saved settings for qb.ID. If found, it restores page, page
				// size, sort and tooltip state. If not, it inserts a row with the current defaults
				// and keeps the new id in vf.
				System.Data.DataRow dr = Data.DataRow(usersettings, qb.ID);
				if (dr != null) {
					vf = (int)dr["id"];
					dg.CurrentPageIndex = C.DataGrid_Control.ParsePageIndex(dr["currentpageindex"]);
					dg.PageSize = C.DataGrid_Control.ParsePageSize(dr["recordsperpage"]);
					this.SortColumn = Parser.ToInt32(dr["sortcolumn"]);
					this.SortDirection = dr["sortdirection"].ToString();
					this.ShowToolTip = Parser.ToBool(dr["showtooltip"]);
				} else {
					DataSaver ds = new DataSaver("susers_portlet", 0, cmd);
					ds.Add("userid", user.ID);
					ds.Add("query", qb.ID);
					ds.Add("currentpageindex", dg.CurrentPageIndex);
					ds.Add("recordsperpage", dg.PageSize);
					ds.Add("sortcolumn", this.SortColumn);
					ds.Add("sortdirection", this.SortDirection);
					ds.Add("showtooltip", this.ShowToolTip.ToString());
					vf = ds.Execute();
				}

				hlNew.Visible = this.vfi.NewRecord;
				if (hlNew.Visible) {
					hlNew.ToolTip = user.Join("", new object[] {user.Dictionary[623], "..."});
					// Opens a blank record by calling the script function below with id 0.
					hlNew.Attributes["onclick"] = dg.ClientID + "_Go(0, event); return false;";
				}
				if (DomLib.IsIE56) hlCustomise.ImageUrl = "Images/DataGrid/Customise.gif";
				hlCustomise.ToolTip = user.Dictionary[219];
				// The dc flag is true only when customisation is denied and the user has no
				// administrator rights.
				hlCustomise.Attributes["onclick"] = Client.Open("PortletDataGrid_Customise.aspx?id=" + this.id + "&qid=" + this.qb.ID + "&dc=" + (this.vfi.DenyCustomization && !this.user.AdministratorRights) + "") + " return false;";
				ibRefresh.ToolTip = user.Dictionary[773];
				this.lNoEntry.Text = Html.InNobr(user.Dictionary[661]);
				C.QueryBuilder.FillRpp(rpp, dg.PageSize);
				DravaTor.C.Controls.ddl_InitResizing(rpp, conn.ClientEvents, true);
				// Emits <ClientID>_Go(id, e), which opens Form.aspx for this query's form with the
				// record id, app group and scroll position. The ClientID prefix keeps several
				// portlets on one page from clashing.
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				Client.JavaScript1(sb);
				sb.Append("function ");
				sb.Append(dg.ClientID);
				sb.Append("_Go(id, e) { cancelBubble2(e); return jsWait('Form.aspx?form=");
				sb.Append(this.qb.FormInfo.ID.ToString());
				sb.Append("&id=' + id + '&appgroup=");
				sb.Append(QS.AppGroup);
				sb.Append("' + scrollUrl2()); }");
				Client.JavaScript2(sb);
				l.Text = sb.ToString();
				imfp.ToolTip = user.Dictionary[357];
				impp.ToolTip = user.Dictionary[747];
				imnp.ToolTip = user.Dictionary[645];
				imlp.ToolTip = user.Dictionary[507];
			}
			// save is set by the event handlers before they call FillControl. The current page,
			// size, sort and tooltip flag are written back to the existing settings row.
			if (save && vf != 0) {
				DataSaver ds = new DataSaver("susers_portlet", vf, cmd);
				ds.Add("currentpageindex", dg.CurrentPageIndex);
				ds.Add("recordsperpage", dg.PageSize);
				ds.Add("sortcolumn", this.SortColumn);
				ds.Add("sortdirection", this.SortDirection);
				ds.Add("showtooltip", this.ShowToolTip.ToString());
				ds.Execute();
			}
			cmd.Dispose();

			if (qb.ColorColumnInfo.ID != 0) qb.Include(qb.ColorColumnInfo);
			qb.IncludeIds();
			foreach (System.Data.DataRow c in this.PortletColumns) {
				qb.Include(c);
				// Checked only on the first non-postback call. Editable TextBox, ListBox, Radio,
				// CheckBox and ForeignKey columns qualify, and ComboBox columns qualify only when
				// editmode is off.
				if (this.firstCall && !Page.IsPostBack && Parser.ToBool(c["allowchanges"]) && (c["type"].ToString() == "TextBox" || (c["type"].ToString() == "ComboBox" && !Parser.ToBool(c["editmode"])) || c["type"].ToString() == "ListBox" || c["type"].ToString() == "Radio" || c["type"].ToString() == "CheckBox" || c["type"].ToString() == "ForeignKey")) ContainsAjaxControls = true;
			}

			System.Collections.ArrayList details = null;
			if (ShowToolTip) {
				// Tooltip columns (kind 2) and owner fields are added to the same query, so each
				// row carries its detail data.
				details = ColumnInfo.PortletColumns(portletcolumns, qb, 2, true, user, conn);
				qb.IncludeOwners();
				foreach (System.Data.DataRow c in details) qb.Include(c);
			}
			ColumnInfo SortColumnInfo = new ColumnInfo(SortColumn, true, conn);
			System.Data.DataTable dt;
			try {
				dt = Data.Get_Infinite(qb.GetQuery(0, false, SystemCondition, SortColumnInfo, SortDirection), conn);
				h4.Attributes["queryTime"] = user.FormatTimeSpan(conn.LastQueryDuration);
			} catch (System.Exception exception) {
				// On a query error the message replaces the grid and nothing is bound. uptodate is
				// already true, so PreRender will not retry.
				ShowError(exception.Message);
				return;
			}
			if (qb.Distinct) DataSaverSynchro.DistinctEntries(dt);
			System.Data.DataView dv = qb.DataView(dt, qb.ViewUserCondition.ToString(), SortColumnInfo, null, SortDirection);
			int i = dg.CurrentPageIndex * dg.PageSize;
			// Example: page 3 with page size 10 gives i = 30. If the view has only 25 rows, both
			// the page and i fall back to 0.
			if (i >= dv.Count) dg.CurrentPageIndex = i = 0; // Sync SQL-View and PageIndex
			dg.DataSource = dv;
			dg.DataBind();

			int j;
			System.Data.DataRow column;
			// With a page size of 1 and at least one row, record i is shown as label/value pairs
			// in dg2 and dg is hidden.
			if (dg.PageSize == 1 && dv.Count != 0) {
				int id = Parser.ToInt32(dv[i]["id"]);
				bool swatch = false, bold = false;
				string color = null;
				// Colour codes: "B" means bold only and "N" means nothing. A leading "B" means
				// bold, with the rest parsed as the colour. Any other value is a colour, and a
				// swatch is drawn.
				if (qb.ColorColumnInfo.ID != 0) {
					color = dv[i][qb.ColorColumnInfo.Alias].ToString();
					if (color == "B") bold = true;
					else if (color != "N") {
						if (color.StartsWith("B")) {
							color = color.Substring(1);
							bold = true;
						}
						color = Parser.ToString(Parser.ToColor(color));
						swatch = true;
					}
				}
				dg.Visible = false;
				dg2.Visible = true;
				// An array of column-count length only sets how many items dg2 creates, one per
				// portlet column.
				dg2.DataSource = new bool[this.PortletColumns.Count];
				dg2.DataBind();

				for (j = 0; j < dg2.Items.Count; j++) {
					column = (System.Data.DataRow)this.PortletColumns[j];
					// The swatch, chat controls and open link go only in the first item, so they
					// appear once per record.
					if (j == 0) {
						if (swatch) {
							Literal div = (Literal)dg2.Items[j].FindControl("div");
							div.Text = "<td class=gfc2><div class=gd style=\"background-color:" + color + "\">&nbsp;</div></td>";
						}
						if (user.ID != 2) {
							// System entry Chat
							if (qb.FormInfo.ID == 1 || qb.FormInfo.ID == 2) {
								Literal div = (Literal)dg2.Items[j].FindControl("div2");
								div.Text = C.Chat.Controls(qb.FormInfo.ID, id, vfi.DenyOpen, user);
							}
						}
					}

					// In dg2, cell 1 holds the label and cell 2 holds the value.
					if (bold) dg2.Items[j].Cells[1].Style["font-weight"] = dg2.Items[j].Cells[2].Style["font-weight"] = "bold";
					// Same color for both columns
					if (swatch && qb.ColorText) dg2.Items[j].Cells[1].Style["color"] = dg2.Items[j].Cells[2].Style["color"] = color;

					HtmlAnchor a = (HtmlAnchor)dg2.Items[j].FindControl("a");
					a.Visible = j == 0 && !vfi.DenyOpen;
					if (a.Visible) {
						a.Title = string.Format(user.Dictionary[1074], id);
						a.Attributes["onclick"] = "return " + dg.ClientID + "_Go(" + id + ", event);";
					}

					// A non-empty name2 is used as the label, and the full name becomes its
					// tooltip.
					if (column["name2"].ToString().Length != 0) {
						dg2.Items[j].Cells[1].Text = Html.InNobr(column["name2"].ToString());
						dg2.Items[j].Cells[1].ToolTip = column["name"].ToString();
					} else {
						dg2.Items[j].Cells[1].Text = Html.InNobr(column["name"].ToString());
					}
					dg2.Items[j].Cells[2].Text = Parser2.FormatValue(dv[i], column, false, false, false, false, user, conn);
				}
				if (ShowToolTip) {
					dg2.Attributes["onmouseover"] = "gfc_ov(this, event);";
					Details d = new Details(qb, dv[i].Row, null, details, false, false, true, null, user, conn);
					if (d.Text.Length != 0) dg2.Attributes["onmouseover"] = ToolTip.OnMouseOver_Detail(d.Title, d.Text);
				}
				dg2.Columns[dg2.Columns.Count - 1].ItemStyle.Width = System.Web.UI.WebControls.Unit.Percentage(100);
				// The marker column widens from 28 to 46 pixels when a swatch is drawn. The value
				// column takes the remaining width.
				dg2.Columns[0].ItemStyle.Width = System.Web.UI.WebControls.Unit.Pixel(swatch ? 46 : 28);
			} else {
				dg.Visible = true;
				dg2.Visible = false;
				bool swatch = false;
				// Item j on the current page maps to view row i + j, where i is the page start
				// computed above.
				for (j = 0; j < dg.Items.Count; j++) {
					int id = Parser.ToInt32(dv[i + j]["id"]);
					if (qb.ColorColumnInfo.ID != 0) {
						string color = dv[i + j][qb.ColorColumnInfo.Alias].ToString();
						if (color == "B") {
							// Cell indexes start at 1 to skip the marker column in cell 0.
							for (int k = 0; k < dg.Columns.Count - 1; k++) {
								dg.Items[j].Cells[k + 1].Style["font-weight"] = "bold";
							}
						} else if (color != "N") {
							if (color.StartsWith("B")) {
								color = color.Substring(1);
								for (int k = 0; k < dg.Columns.Count - 1; k++) {
									dg.Items[j].Cells[k + 1].Style["font-weight"] = "bold";
								}
							}
							Literal div = (Literal)dg.Items[j].FindControl("div");
							// The converted colour is assigned back inline, so the text colour
							// below uses the same value as the swatch.
							div.Text = "<td class=gfc2><div class=gd style=\"background-color:" + (color = Parser.ToString(Parser.ToColor(color))) + "\">&nbsp;</div></td>";
							if (qb.ColorText) {
								for (int k = 0; k < dg.Columns.Count - 1; k++) {
									dg.Items[j].Cells[k + 1].Style["color"] = color;
								}
							}
							// swatch records that at least one row has a colour swatch, which widens
							// the marker column from 28 to 46 pixels.
							swatch = true;
						}
					}
					if (user.ID != 2) {
						// System entry Chat
						if (qb.FormInfo.ID == 1 || qb.FormInfo.ID == 2) {
							Literal div = (Literal)dg.Items[j].FindControl("div2");
							div.Text = C.Chat.Controls(qb.FormInfo.ID, id, vfi.DenyOpen, user);
						}
					}
					HtmlAnchor a = (HtmlAnchor)dg.Items[j].FindControl("a");
					a.Visible = !vfi.DenyOpen;
					if (a.Visible) {
						a.Title = string.Format(user.Dictionary[1074], id);
						a.Attributes["onclick"] = "return " + dg.ClientID + "_Go(" + id + ", event);";
					}
					for (int k = 0; k < dg.Columns.Count - 1; k++) {
						// Portlet column k fills cell k+1. This relies on InitControl having
						// trimmed dg to PortletColumns.Count + 1 columns.
						dg.Items[j].Cells[k + 1].Text = Parser2.FormatValue(dv[i + j], (System.Data.DataRow)this.PortletColumns[k], false, false, false, false, user, conn);
					}
					if (ShowToolTip) {
						dg.Items[j].Cells[0].Attributes["onmouseover"] = "gfc_ov(this, event);";
						Details d = new Details(qb, dv[i + j].Row, null, details, false, false, true, null, user, conn);
						// Cell 0 gets the generic handler. The whole row gets a detail tooltip
						// only when the detail text is non-empty.
						if (d.Text.Length != 0) dg.Items[j].Attributes["onmouseover"] = ToolTip.OnMouseOver_Detail(d.Title, d.Text);
					}
				}

				// Sets up the header link of each data column: label, sort arrow on the active
				// sort column, and sort command.
				for (j = 0; j < dg.Columns.Count - 1; j++) {
					column = (System.Data.DataRow)this.PortletColumns[j];
					LinkButton linkButton = C.DataGrid_Control.FindLinkButton(j + 1, true, dg);
					if (column["name2"].ToString().Length != 0) {
						linkButton.Text = column["name2"].ToString();
						linkButton.ToolTip = column["name"].ToString();
					} else {
						linkButton.Text = column["name"].ToString();
					}
					if ((int)column["columnid"] == SortColumnInfo.ID) {
						linkButton.Text = linkButton.Text + " <img src=\"" + System.Config.Root + "Images/" + SortDirection + ".gif\" width=\"7\" height=\"4\" border=\"0\">";
					}
					switch (column["type"].ToString()) {
						case "TextArea":
						case "RichTextBox":
						case "MultiListBox":
						case "File":
						case "Image":
							// These types get an empty CommandName, so dg_ItemCommand ignores
							// clicks on their headers.
							linkButton.CommandName = "";
							break;
						default:
							linkButton.CommandName = "sort";
							linkButton.CommandArgument = column["columnid"].ToString();
							break;
					}
					// Alignment applies only to numeric (Double) or AutoSum columns. 1 centres, 2
					// right-aligns, and any other value keeps the default.
					if (DbType.GetType(column["type"].ToString(), column["validation"].ToString()) == "Double" || column["type"].ToString() == "AutoSum") {
						switch (Parser.ToInt32(column["alignment"])) {
							case 1:
								dg.Columns[j + 1].ItemStyle.HorizontalAlign = dg.Columns[j + 1].FooterStyle.HorizontalAlign = HorizontalAlign.Center;
								break;
							case 2:
								dg.Columns[j + 1].ItemStyle.HorizontalAlign = dg.Columns[j + 1].FooterStyle.HorizontalAlign = HorizontalAlign.Right;
								break;
						}
					}
				}
				// The marker column is hidden only when there is no swatch, no chat controls,
				// opening is denied and exactly one data column exists.
				if (swatch || (user.ID != 2 && (qb.FormInfo.ID == 1 || qb.FormInfo.ID == 2)) || (!vfi.DenyOpen || dg.Columns.Count != 2)) {
					dg.Columns[0].ItemStyle.Width = System.Web.UI.WebControls.Unit.Pixel(swatch ? 46 : 28);
				} else {
					dg.Columns[0].Visible = false;
				}
			}
			lCount.Text = user.Join(" / ", new object[] {dv.Count, dv.Count});
			t1.Rows[3].Visible = dv.Count > dg.PageSize;
			// A PageCount of 0 is shown as 1, so the label reads "1 / 1" rather than "1 / 0".
			if (t1.Rows[3].Visible) lPage.Text = user.Join(" ", new object[] {user.Dictionary[717], user.Join(" / ", new object[] {dg.CurrentPageIndex + 1, dg.PageCount == 0 ? 1 : dg.PageCount})});
			impp.Enabled = imfp.Enabled = (dg.CurrentPageIndex != 0);
			// Next and last stay disabled on the last page and when there are no pages.
			imlp.Enabled = imnp.Enabled = (dg.PageCount != 0 && dg.CurrentPageIndex != (dg.PageCount - 1));
			// Shows the no-entries row when the view is empty and gives every header the matching
			// style.
			t1.Rows[2].Visible = dv.Count == 0;
			if (t1.Rows[2].Visible) {
				for (int i2 = 0; i2 < dg.Columns.Count; i2++) {
					dg.Columns[i2].HeaderStyle.CssClass = "gr gfc";
				}
			}
			// Non-administrators do not see an empty portlet when its view page is set to hide
			// empty portlets.
			if (dv.Count == 0 && !user.AdministratorRights && ViewPageInfo.GetHidePortletIfEmpty(vfi.ViewPage, conn)) Visible = false;
			dv.Dispose();
			dv = null;
			dt.Dispose();
			dt = null;
			// Later calls on this instance skip the editable-column scan.
			this.firstCall = false;
		}

		void ShowError(string message)
		{
			// Hides the new and refresh controls and rows 1 and 3 of t1. The error then shows in
			// the row used for "no entries".
			hlNew.Visible = ibRefresh.Visible = t1.Rows[1].Visible = t1.Rows[3].Visible = false;
			this.lNoEntry.Text = Client.ErrorLabel(message, "");
			t1.Rows[2].Visible = true;
		}

		#region Web Form Designer generated code
		override protected void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// PreRender is hooked here so the grid can be refilled late in a postback (see
			// PortletDataGrid_PreRender).
			this.PreRender += new System.EventHandler(this.PortletDataGrid_PreRender);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ibRefresh.Click += new System.Web.UI.ImageClickEventHandler(this.ibRefresh_Click);
			this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.rpp.SelectedIndexChanged += new System.EventHandler(this.rpp_SelectedIndexChanged);
			this.imfp.Click += new System.Web.UI.ImageClickEventHandler(this.imfp_Click);
			this.impp.Click += new System.Web.UI.ImageClickEventHandler(this.impp_Click);
			this.imnp.Click += new System.Web.UI.ImageClickEventHandler(this.imnp_Click);
			this.imlp.Click += new System.Web.UI.ImageClickEventHandler(this.imlp_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public override void Dispose()
		{
			base.Dispose();
			// qb belongs to this control once InitControl has run, so it is disposed here and
			// cleared.
			if (qb != null) {
				qb.Dispose();
				qb = null;
			}
		}

		private void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if (e.CommandName == "sort") {
				// SwapSort updates the stored sort state before the refill. save makes FillControl
				// persist it.
				Settings().SwapSort(e);
				save = true;
				FillControl(null);
			}
		}

		private void ibRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			FillControl(null);
		}

		private void imfp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			dg.CurrentPageIndex = 0;
			save = true;
			FillControl(null);
		}

		private void impp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Stays at 0 on the first page.
			if (dg.CurrentPageIndex > 0) dg.CurrentPageIndex--;
			save = true;
			FillControl(null);
		}

		private void imnp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// An index past the data is reset to 0 by FillControl when the page start reaches the
			// row count.
			dg.CurrentPageIndex ++;
			save = true;
			FillControl(null);
		}

		private void imlp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Uses PageCount from the grid's last binding.
			dg.CurrentPageIndex = dg.PageCount - 1;
			save = true;
			FillControl(null);
		}

		private void rpp_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The page index is kept. If it now points past the rows, FillControl resets it to 0.
			dg.PageSize = C.DataGrid_Control.ParsePageSize(rpp.SelectedValue);
			save = true;
			FillControl(null);
		}

		private void PortletDataGrid_PreRender(object sender, EventArgs e)
		{
			// Refills on postbacks that reached no grid handler, but only for grids with editable
			// columns, a user id above 0, and no fill yet in this request.
			if (Page.IsPostBack && ContainsAjaxControls && !this.uptodate && user.ID > 0) FillControl(null);
		}
	}
}
