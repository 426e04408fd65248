/*
 * Renders a query's rows as markers, and optionally as connected lines, on an OpenLayers map with
 * OpenStreetMap layers. InitControl copies layout and connection settings from either a view-field
 * or a column descriptor. FillControl then sets up the header and calls Update. Update builds the
 * query, loads or creates the user's saved state row (zoom, center, date range), reads the rows
 * and writes a script block plus the map div into l1. Once loaded, the map reports each pan or
 * zoom to SaveMap.aspx under the saved row id. Filter dropdowns and the refresh button call
 * Update(true) again, which also stores the chosen dates.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data;
	using System.Text;
	using System.Collections;
	using System.ComponentModel;
	using System.Drawing;
	using User = DravaTor.C.User;
	using FormPath = DravaTor.C.FormPath;
	using Details = DravaTor.C.Details;
	using FilterAnalyzer = DravaTor.C.FilterAnalyzer;
	using DataSaver = DravaTor.C.DataSaver;
	using Parser = DravaTor.C.Parser;
	using DataSaverSynchro = DravaTor.C.DataSaverSynchro;
	using StringAnalyzer = DravaTor.C.StringAnalyzer;
	using DefaultColumns = DravaTor.C.DefaultColumns;
	using DravaTor.C;

	public class _Map : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.WebControls.DataList dl;
		protected System.Web.UI.WebControls.DropDownList period;
		protected System.Web.UI.HtmlControls.HtmlTable DateTable;
		protected System.Web.UI.HtmlControls.HtmlGenericControl from;
		protected System.Web.UI.HtmlControls.HtmlGenericControl to;
		protected System.Web.UI.WebControls.Literal f0;
		protected DravaTor.DatePicker d1;
		protected System.Web.UI.WebControls.Literal l1;
		protected System.Web.UI.WebControls.Button btRefresh;
		protected System.Web.UI.WebControls.Literal l;
		protected DravaTor.DatePicker d2;

		/// <summary>
		/// Suffix for the client function names and the div id, so several maps on one page stay
		/// apart.
		/// </summary>
		private int id = 0;
		private int query = 0;
		private int width = 0;
		private int height = 0;
		/// <summary>
		/// Starts as the descriptor's TextType and is replaced by the saved currentpageindex when a
		/// state row exists.
		/// </summary>
		private int zoom = 0;
		/// <summary>
		/// When true, markers get no click handler that opens the row's form.
		/// </summary>
		private bool denyopen = false;
		private Hashtable users_vf;
		private User user;
		private DbConnection conn;
		private DravaTor.C.ExtendedViewFieldInfo evi = null;
		private DravaTor.C.ExtendedColumnInfo eci = null;
		/// <summary>
		/// Zero here and in centerLat means no saved center, and Update then computes one from the
		/// rows.
		/// </summary>
		private double centerLon = 0;
		private double centerLat = 0;
		/// <summary>
		/// Cleared at the end of Update, so only the first Update call of this instance counts as
		/// the initial one.
		/// </summary>
		private bool firstCall = true;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The break re-renders at most once, even if several filter dropdowns report a
			// postback.
			if (this.Page.IsPostBack) // po odesl·nÌ
			{
				foreach (DataListItem item in dl.Items)
				{
					DropDownList ddl = (DropDownList)item.FindControl("ddl");
					if (Client.IsPostBack(ddl))
					{
						Update(true);
						break;
					}
				}
			}
			// The labels are set again on every request, so they need no view state.
			from.EnableViewState = to.EnableViewState = false;
			from.InnerText = user.Dictionary[373] + ":";
			to.InnerText = user.Dictionary[985] + ":";
		}

		/// <summary>
		/// Id of the user's susers_vf state row, stored as a string in ViewState so it survives
		/// postbacks.
		/// </summary>
		private int vf // identifikaËnÌ kÛd
		{
			get
			{
				return Parser.ToInt32(this.ViewState["vf"]);
			}

			set
			{
				this.ViewState["vf"] = value.ToString();
			}
		}

		#region Init

		/// <summary>
		/// Hides the second header cell of every row in Table1, copies the settings and registers
		/// the map libraries under the key "Map", so several map controls on one page add them
		/// once.
		/// </summary>
		internal void InitControl(DravaTor.C.ExtendedViewFieldInfo evi, int i)
		{
			foreach (HtmlTableRow row in Table1.Rows)
			{
				// header hidden
				row.Cells[1].Visible = false;
			}

			this.evi = evi;

			id = evi.ID(i);
			query = evi.Query(i);
			width = evi.Width(i);
			height = evi.Height(i);
			zoom = evi.TextType(i);
			denyopen = evi.DenyOpen(i);
			users_vf = evi.users_vf;
			user = evi.user;
			conn = evi.conn;

			this.Page.RegisterClientScriptBlock("Map", "<script src=\"http://www.openlayers.org/api/OpenLayers.js\"></script><script src=\"http://www.openstreetmap.org/openlayers/OpenStreetMap.js\"></script>");
		}

		/// <summary>
		/// Unlike the view-field variant, this keeps the header cells and sets eci, which makes
		/// Update choose the column-based QueryBuilder constructor.
		/// </summary>
		internal void InitControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			this.eci = eci;

			id = eci.ID(i);
			query = eci.Query(i);
			width = eci.Width(i);
			height = eci.Height(i);
			zoom = eci.TextType(i);
			denyopen = eci.DenyOpen(i);
			users_vf = eci.users_vf;
			user = eci.user;
			conn = eci.conn;

			this.Page.RegisterClientScriptBlock("Map", "<script src=\"http://www.openlayers.org/api/OpenLayers.js\"></script><script src=\"http://www.openstreetmap.org/openlayers/OpenStreetMap.js\"></script>");
		}

		#endregion



		#region Fill

		internal void FillControl(DravaTor.C.ExtendedViewFieldInfo evi, int i)
		{
			// The anchor goes in the third argument here, while the column variant passes it in
			// the second.
			evi.SetupFirst(Table1, null, a, i);
			Update(false);
		}

		internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			// padding
			((HtmlControl)Table1.Rows[1].Cells[2]).Style["padding-left"] = "4px";

			eci.SetupFirst(Table1, a, null, i);
			Update(false);
		}

		/// <summary>
		/// save=true also writes the current date range to the state row after rendering.
		/// </summary>
		internal void Update(bool save)
		{
			// Index 0 is longitude, 1 latitude, 2 marker icon and 3 the line grouping column; cols
			// holds database names and titles holds the aliases used in the view.
			string[] cols = new string[4];
			string[] titles = new string[4];

			C.QueryBuilder qb = evi != null ? new C.QueryBuilder(query, false, evi, user, conn, true) : new C.QueryBuilder(query, eci, user, conn, true);
			// An ID of 0 means no query could be built, so a message replaces the map and
			// rendering stops.
			if (qb.ID == 0)
			{
				l1.Text = user.Dictionary[312];
				DateTable.Visible = false;
				qb.Dispose(); qb = null;
				return;
			}

			DbCommand cmd = new DbCommand(conn);

			// The client init call map{id}_Init() is queued into the page's OnLoad script only
			// here.
			if (firstCall && !this.Page.IsPostBack)
			{
				Client.Try1(conn.ClientEvents.OnLoad);
				conn.ClientEvents.OnLoad.Append("map");
				conn.ClientEvents.OnLoad.Append(id);
				conn.ClientEvents.OnLoad.Append("_Init();");
				Client.Try2(conn.ClientEvents.OnLoad);

				// dates
				DateTable.Visible = qb.DateColumnInfo.ID != 0;
				// The date pickers start from the query's From and To expressions; if evaluating
				// or parsing one throws, the empty catch leaves that picker unchanged.
				if (qb.DateColumnInfo.ID != 0)
				{
					d1.Time = d2.Time = false;
					d1.SetDay(1);

					// perioda
					FilterAnalyzer.Fill(period, user);

					try
					{
						string sql = qb.From;
						StringAnalyzer.Eval(ref sql, null, null, null, null, null, false, false, user, conn);
						d1.Value = Parser.ToDateTime2(sql);
					}
					catch
					{
					}

					try
					{
						string sql = qb.To;
						StringAnalyzer.Eval(ref sql, null, null, null, null, null, false, false, user, conn);
						d2.Value = Parser.ToDateTime2(sql);
					}
					catch
					{
					}

					d1.OnChange = d2.OnChange = Client.ClickButton(btRefresh);
					// Choosing a period clicks refresh unless the selected value is '0'.
					period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + Client.ddl_ClickButton(btRefresh) + " } return false;";
				}

				// state
				DataRow state = Data.DataRow(users_vf, qb.ID);
				// An existing row restores zoom, the center stored as "lon;lat" in search (for
				// example "16.5;49.2" gives two tokens), and the dates, with todate used only when
				// qb.SaveTo is set.
				if (state != null) // updatujeme
				{
					vf = (int)state["id"];
					if (state["currentpageindex"] != System.DBNull.Value) zoom = Parser.ToInt32(state["currentpageindex"]);
					string[] tokens = state["search"].ToString().Split(';');
					if (tokens.Length == 2)
					{
						centerLon = Parser.ToDouble(tokens[0]);
						centerLat = Parser.ToDouble(tokens[1]);
					}
					if (state["fromdate"] != System.DBNull.Value && state["todate"] != System.DBNull.Value)
					{
						d1.Value = (DateTime)state["fromdate"];
						if (qb.SaveTo) d2.Value = (DateTime)state["todate"];
					}
				}
				else // inserujeme
				{
					// No state yet, so a row with userid, query and zoom is inserted, and its
					// returned id becomes vf for later saves.
					DataSaver ds = new DataSaver("susers_vf", 0, cmd);
					ds.Add("userid", user.ID);
					ds.Add("query", qb.ID);
					ds.Add("currentpageindex", zoom);
					vf = ds.Execute();
				}
			}
			else // postback eventy
			{
				// On postback, zoom and center are reloaded because the client may have saved them
				// through SaveMap.aspx; the dates come from the posted pickers instead.
				DataRow state = Data.DataRow(users_vf, qb.ID);
				if (state != null) // updatujeme
				{
					if (state["currentpageindex"] != System.DBNull.Value) zoom = Parser.ToInt32(state["currentpageindex"]);
					string[] tokens = state["search"].ToString().Split(';');
					if (tokens.Length == 2)
					{
						centerLon = Parser.ToDouble(tokens[0]);
						centerLat = Parser.ToDouble(tokens[1]);
					}
				}
			}

			if (qb.ColorColumnInfo.ID != 0) qb.Include(qb.ColorColumnInfo);

			// Adds id and owner columns to the query; the marker click handler later reads the
			// "id" column.
			qb.IncludeIds();
			qb.IncludeOwners();
			ArrayList cols2 = new ArrayList();

			// Sorts the default columns by ctype into the four map roles; text columns go to
			// cols2, which feeds the tooltip built by Details.
			DataTable all = DefaultColumns.Get(qb, user, conn);
			foreach (DataRow row in all.Rows)
			{
				int ctype = Parser.ToInt32(row["ctype"]);
				if (ctype == C.ViewFields.Map.ColumnLongitude) // X
				{
					qb.Include(cols[0] = row["dbname2"].ToString(), titles[0] = row["alias"].ToString());
				}
				else if (ctype == C.ViewFields.Map.ColumnLatitude) // Y
				{
					qb.Include(cols[1] = row["dbname2"].ToString(), titles[1] = row["alias"].ToString());
				}
				else if (ctype == C.ViewFields.Map.ColumnMarker) // Ikona
				{
					qb.Include(cols[2] = row["dbname2"].ToString(), titles[2] = row["alias"].ToString());
				}
				else if (ctype == C.ViewFields.Map.ColumnLine) // Tooltip
				{
					qb.Include(cols[3] = row["dbname2"].ToString(), titles[3] = row["alias"].ToString());
				}
				else if (ctype == C.ViewFields.Map.ColumnText) // bod
				{
					cols2.Add(row);
					qb.Include(row);
				}
			}

			// Longitude and latitude are required; without either, a message is shown and nothing
			// is rendered.
			if (cols[0] == null) { l1.Text = user.Join(" ", "Longitude", user.Dictionary[492]); DateTable.Visible = false; qb.Dispose(); qb = null; all.Dispose(); all = null; return; }
			if (cols[1] == null) { l1.Text = user.Join(" ", "Latitude", user.Dictionary[492]); DateTable.Visible = false; qb.Dispose(); qb = null; all.Dispose(); all = null; return; }

			FilterAnalyzer filterg = new FilterAnalyzer(qb, dl, d1, d2, firstCall, user, conn);
			// Period is evaluated into d1 and d2 before the date condition below reads them.
			FilterAnalyzer.Eval(period, d1, d2);
			filterg.AllowAjax = !DomLib.IsOperaMini;

			if (qb.DateColumnInfo.ID != 0)
			{
				qb.IncludeDateCondition(d1.Value, d2.Value);
			}

			DataTable dt;

			// An empty "text" column is added to the result; on failure the exception message
			// replaces the output.
			try { dt = Data.Get_Infinite(qb.GetQuery(0, false, qb.DbCondition.ToString(), qb.SortColumnInfo, qb.SortDirection), conn); dt.Columns.Add("text"); }
			catch (Exception ex) { l1.Text = ex.Message; return; }

			if (qb.Distinct) DataSaverSynchro.DistinctEntries(dt);

			// Appended to the view filter with aliases, so rows missing either coordinate are
			// dropped from the DataView built below.
			qb.ViewUserCondition.Append(" AND " + titles[0] + " IS NOT NULL AND " + titles[1] + " IS NOT NULL");

			StringBuilder sb = new StringBuilder();

			Client.JavaScript1(sb);
			// Paired with Try2 and JavaScript2 after the map code.
			Client.Try1(sb);

			#region Javascript

			// update
			sb.Append("function saveMap" + id + "(e) { if (!docready) return; var lonLat = e.object.center.clone().transform(e.object.projection, e.object.displayProjection); loadUrl('SaveMap.aspx?vf=" + vf + "&zoom=' + e.object.zoom + '&lon=' + lonLat.lon + '&lat=' + lonLat.lat); } ");

			// click object
			sb.Append("function map" + id + "_Go(id, e) { cancelBubble2(e); var url = '" + FormPath.Url(qb.FormInfo.ID, "' + id + '") + "' + scrollUrl2(); return ");
			// Inside a Form page the current form is saved before navigating; on other pages a
			// wait message is shown instead.
			if (this.Page is Form) sb.Append("jsSaveForm(url, e);");
			else sb.Append("jsWait(url, '" + Client.Text(user.Dictionary[734]) + "');");
			sb.Append(" } ");

			// Starts map{id}_Init, whose body runs on to the " }" appended later: three OSM base
			// layers, a vector layer for lines and a markers layer.
			sb.Append("function map" + id + "_Init() { var map = new OpenLayers.Map('map" + id + "', { eventListeners: { 'zoomend': saveMap" + id + ", 'moveend': saveMap" + id + " }, controls:[ new OpenLayers.Control.Navigation(), new OpenLayers.Control.PanZoomBar(), new OpenLayers.Control.LayerSwitcher(), new OpenLayers.Control.Attribution()], maxExtent: new OpenLayers.Bounds(-20037508.34,-20037508.34,20037508.34,20037508.34), maxResolution: 156543.0399, numZoomLevels: 19, units: 'm', projection: new OpenLayers.Projection('EPSG:900913'), displayProjection: new OpenLayers.Projection('EPSG:4326') } ); map.addLayer(new OpenLayers.Layer.OSM.Mapnik('Mapnik')); map.addLayer(new OpenLayers.Layer.OSM.Osmarender('Osmarender')); map.addLayer(new OpenLayers.Layer.OSM.CycleMap('CycleMap')); var layerLines = new OpenLayers.Layer.Vector('" + Client.Text(user.Dictionary[1141]) + "'); map.addLayer(layerLines); var layerMarkers = new OpenLayers.Layer.Markers('" + Client.Text(user.Dictionary[1143]) + "'); map.addLayer(layerMarkers);");

			DataView view = qb.DataView(dt, qb.ViewUserCondition.ToString(), qb.SortColumnInfo, null, qb.SortDirection);

			// At most this many markers are written, counted over the whole view or separately for
			// each line group.
			int rows = 5000;

			// Without a saved center, the mean of all rows is used: rows (16,49) and (18,50) sum
			// to 34 and 99 and give 17 and 49.5. A sum of zero in either coordinate, as with no
			// rows, falls back to fixed values.
			if (centerLon == 0 || centerLat == 0)
			{
				for (int i = 0; i < view.Count; i++)
				{
					centerLon += Parser.ToDouble(view[i][titles[0]]);
					centerLat += Parser.ToDouble(view[i][titles[1]]);
				}

				if (centerLon == 0 || centerLat == 0)
				{
					centerLon = 15.4768055;
					centerLat = 49.8058335;
				}
				else
				{
					centerLon /= view.Count;
					centerLat /= view.Count;
				}
			}

			// Replace(',', '.') keeps the numbers valid JavaScript when the culture writes a
			// decimal comma. addMarker shows the tooltip popup on hover, opens the row on click
			// and, when given a points array, adds the position to it.
			sb.Append("var lonLat = new OpenLayers.LonLat(" + centerLon.ToString().Replace(',', '.') + ", " + centerLat.ToString().Replace(',', '.') + ").transform(map.displayProjection, map.projection), zoom = " + zoom + "; map.setCenter(lonLat, zoom); var popupClass = OpenLayers.Class(OpenLayers.Popup.Anchored, { 'autoSize': true }); function addMarker(layerMarkers, popupClass, lon, lat, icon, tooltip, openId, points) { var lonLat = new OpenLayers.LonLat(lon, lat).transform(layerMarkers.map.displayProjection, layerMarkers.map.projection); var feature = new OpenLayers.Feature(layerMarkers, lonLat); if (icon != null) feature.data.icon = icon; if (tooltip != null) { feature.closeBox = false; feature.popupClass = popupClass; feature.data.popupContentHTML = '<table cellSpacing=0 cellPadding=0 style=\"background-color: #f1f1f1\">' + tooltip + '</table>'; feature.data.overflow = 'hidden'; } var marker = feature.createMarker(); if (tooltip != null) { marker.events.register('mouseover', feature, function(e) { if (this.popup == null) { this.popup = this.createPopup(this.closeBox); this.marker.map.addPopup(this.popup); } else this.popup.show(); OpenLayers.Event.stop(e); }); marker.events.register('mouseout', feature, function(e) { this.popup.hide(); }); } if (openId != null) marker.events.register('click', marker, function(e) { map" + id + "_Go(openId, e); }); layerMarkers.addMarker(marker); if (points != null) points.push(new OpenLayers.Geometry.Point(lonLat.lon, lonLat.lat)); }");

			ArrayList used = new ArrayList();

			// Builds one icon variable per distinct marker value, read as an attachment id.
			if (titles[2] != null)
			{
				ArrayList al = qb.GroupValues(view, titles[2], false);
				foreach (string s in al)
				{
					int id = Parser.ToInt32(s);
					if (id != 0)
					{
						string[] oinfo;
						string k = "mistoInfo_" + id;
						// Info and size are cached in application state by attachment id, shared
						// by all users and requests.
						if (HttpContext.Current.Application[k] == null)
						{
							oinfo = Attachment.Info(id, conn);
							// An id without info is skipped and never added to used, so its rows
							// get a null icon.
							if (oinfo == null) continue;
							HttpContext.Current.Application[k] = oinfo;
						}
						else oinfo = (string[])HttpContext.Current.Application[k];

						Size osize;
						k = "mistoSize_" + id;
						if (HttpContext.Current.Application[k] == null)
						{
							osize = Attachment.ImageSize(id, System.Config.RootPath, conn);
							HttpContext.Current.Application[k] = osize;
						}
						else osize = (Size)HttpContext.Current.Application[k];

						// Square icons are centered on the point; others anchor their bottom-left
						// corner there. A 32x32 icon gets offset (-16,-16) and a 20x40 icon gets
						// (0,-40).
						sb.Append("var icon" + id + " = new OpenLayers.Icon('" + Attachment.Url(id, oinfo[0]) + "', new OpenLayers.Size(" + osize.Width + ", " + osize.Height + "), new OpenLayers.Pixel(" + (osize.Width == osize.Height ? (-(osize.Width / 2)).ToString() : "0") + ", " + (osize.Width == osize.Height ? (-(osize.Height / 2)).ToString() : (-osize.Height).ToString()) + "));");
						used.Add(id);
					}
				}
			}

			// Without a line column, every row in the view becomes a separate marker.
			if (titles[3] == null)
			{
				int j = 0;
				foreach (DataRowView item in view)
				{
					if (j == rows) break; // cutoff			

					Details det = new Details(qb, item.Row, null, cols2, false, false, false, null, user, conn);

					sb.Append("addMarker(layerMarkers, popupClass, " + Parser.ToDouble(item[titles[0]]).ToString().Replace(',', '.') + ", " + Parser.ToDouble(item[titles[1]]).ToString().Replace(',', '.') + ", ");

					if (titles[2] == null) sb.Append("null");
					else
					{
						int id = Parser.ToInt32(item[titles[2]]);
						if (used.Contains(id)) { sb.Append("icon"); sb.Append(id); sb.Append(".clone()"); }
						else sb.Append("null");
					}

					sb.Append(", ");

					// Tooltip HTML comes from the text columns; an empty text gives no popup.
					sb.Append(det == null || det.Text.Length == 0 ? "null" : "'" + Client.Text(det.Text) + "'");

					sb.Append(", ");

					// Passes the row id, or null when opening is denied, so no click handler is
					// registered.
					sb.Append(denyopen ? "null" : item["id"].ToString());

					sb.Append(");");

					j++;
				}
			}
			else
			{
				// Groups rows by the line column value, with DBNull mapped to 0. tooltipsAL keeps
				// the first-seen group order, which the Hashtable does not keep.
				Hashtable tooltips = new Hashtable();
				ArrayList tooltipsAL = new ArrayList();
				foreach (DataRowView item in view)
				{
					object o = item[titles[3]] == System.DBNull.Value ? 0 : item[titles[3]];
					object groupRows = tooltips[o];
					if (groupRows == null)
					{
						ArrayList newGroup = new ArrayList();
						newGroup.Add(item.Row);
						tooltips.Add(o, newGroup);
						tooltipsAL.Add(o);
					}
					else
					{
						((ArrayList)groupRows).Add(item.Row);
					}
				}
				foreach (object o in tooltipsAL)
				{
					sb.Append("var points = [];");

					// The line is red unless a row in the group has a non-transparent color; the
					// last such row's color wins.
					Color lineColor = Color.Red;

					int j = 0;
					foreach (DataRow row in (ArrayList)tooltips[o])
					{
						if (j == rows) break; // cutoff			

						Details det = new Details(qb, row, null, cols2, false, false, false, null, user, conn);

						sb.Append("addMarker(layerMarkers, popupClass, " + Parser.ToDouble(row[titles[0]]).ToString().Replace(',', '.') + ", " + Parser.ToDouble(row[titles[1]]).ToString().Replace(',', '.') + ", ");

						if (titles[2] == null) sb.Append("null");
						else
						{
							int id = Parser.ToInt32(row[titles[2]]);
							if (used.Contains(id)) { sb.Append("icon"); sb.Append(id); sb.Append(".clone()"); }
							else sb.Append("null");
						}

						sb.Append(", ");

						sb.Append(det == null || det.Text.Length == 0 ? "null" : "'" + Client.Text(det.Text) + "'");

						sb.Append(", ");

						sb.Append(denyopen ? "null" : row["id"].ToString());

						sb.Append(", points);"); // tady je pro polyline

						if (qb.ColorColumnInfo.ID != 0)
						{
							Color c = Parser.ToColor(row[qb.ColorColumnInfo.Alias]);
							if (c != Color.Transparent) lineColor = c;
						}

						j++;
					}

					// A line needs at least two points, so a group with one row shows only its
					// marker.
					if (j > 1)
					{
						sb.Append("var lineFeature = new OpenLayers.Feature.Vector(new OpenLayers.Geometry.LineString(points), null, { strokeColor: '" + Parser.ToString(lineColor) + "', strokeWidth: 2, strokeDashstyle: 'solid', pointRadius: 6, pointerEvents: 'visiblePainted' }); layerLines.addFeatures([lineFeature]);");
					}
				}
			}

			sb.Append(" }");

			Client.Try2(sb);
			Client.JavaScript2(sb);

			#endregion

			// Width and height of 0 fall back to 750x500 pixels.
			sb.Append("<div id=\"map" + id + "\" style=\"width:" + (width == 0 ? 750 : width) + "px;height:" + (height == 0 ? 500 : height) + "px;\"></div>");

			l1.Text = sb.ToString();

			filterg.Save(dl, view, conn.ClientEvents, firstCall, cmd);

			// update state
			if (save)
			{
				DataSaver ds = new DataSaver("susers_vf", vf, cmd);
				ds.Add("fromdate", d1.Value);
				ds.Add("todate", d2.Value);
				ds.Execute();
			}

			qb.Dispose(); qb = null;
			all.Dispose(); all = null;
			view.Dispose(); view = null;
			dt.Dispose(); dt = null;
			cmd.Dispose();

			firstCall = false;
		}

		#endregion

		/// <summary>
		/// The descriptor argument is ignored; the settings from InitControl are used.
		/// </summary>
		internal void Update(DravaTor.C.ExtendedViewFieldInfo evi)
		{
			Update(false);
		}

		/// <summary>
		/// Same as the view-field overload: re-renders without saving.
		/// </summary>
		internal void Update(DravaTor.C.ExtendedColumnInfo eci)
		{
			Update(false);
		}

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			// Wires the refresh click and the load handler before base initialization.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		/// <summary>
		/// Re-renders with the current filters and saves the date range.
		/// </summary>
		private void btRefresh_Click(object sender, System.EventArgs e)
		{
			Update(true);
		}
	}
}
