/*
 * Admin editor for a map view field. OnInit resolves the user, builds a four-tab header and hooks
 * the query builder's button. On the first request, Page_Load fills the form from the record named
 * by the query-string ID. LoadColumns reads the columns of the chosen query, restricts the
 * longitude, latitude, marker and line lists by column type, and preselects saved defaults. Save
 * stores the map and rewrites the query's sdefaultcolumns rows in one transaction, using the same
 * numeric type codes that LoadColumns reads back.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ViewFields
{
	public class Map : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.TextBox tbName;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblQuery;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvQuery;
        protected System.Web.UI.WebControls.RangeValidator rvQuery;
        protected MultiListBox mlb1;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btDelete;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.HtmlControls.HtmlTable Table6;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns1;
        protected System.Web.UI.HtmlControls.HtmlTable Table4;
        protected MultiListBox Rights1;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
        protected System.Web.UI.HtmlControls.HtmlTable Table7;
        protected QueryBuilder qb1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
        protected System.Web.UI.WebControls.TextBox tbWidth;
        protected System.Web.UI.WebControls.RangeValidator rvWidth;
        protected System.Web.UI.WebControls.CheckBox chbDenyOpen;
        protected System.Web.UI.WebControls.DropDownList ddlLocation;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblLocation;
        protected System.Web.UI.WebControls.TextBox tbHeight;
        protected System.Web.UI.WebControls.RangeValidator rvHeight;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvLongitude;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvLatitude;
        protected System.Web.UI.WebControls.DropDownList ddlLongitude;
        protected System.Web.UI.WebControls.DropDownList ddlLatitude;
        protected System.Web.UI.WebControls.DropDownList ddlZoom;
        protected System.Web.UI.WebControls.DropDownList ddlLine;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblLine;
        protected System.Web.UI.WebControls.DropDownList ddlMarker;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblMarker;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblHeight;
        
        private C.User user;
        
        
        /// <summary>
        /// State persistence uses the same Decompress/Compress pair as JavaScript_Control; both
        /// overrides must change together.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(this.Page); }
        protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(this.Page, viewState); }
        
        /// <summary>
        /// user comes from OnInit. On the first request the map record is loaded and the form,
        /// query builder and column lists are filled over one shared connection. Captions,
        /// validators and script below run on every request.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!user.AdministratorRights) C.Client.Close(Response);

            if (!Page.IsPostBack) {
                DbConnection conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();

                chbDenyOpen.Text = user.Dictionary[278];

                btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250];
                C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

                C.ViewFields.Map map = new C.ViewFields.Map(C.QS.ID, conn);

                // Delete is offered only for a saved (non-zero ID) map that is not flagged System.
                if (map.ID != 0 && !map.System) C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);

                tbName.Text = map.Name;
                tbWidth.Text = map.Width;
                tbHeight.Text = map.Height;
                // Selects the zoom entry whose value equals map.Zoom as text; a zoom of 5 selects
                // the item with value "5".
                C.Controls.ddl_SelectValue(ddlZoom, map.Zoom.ToString());
                qb1.Query = map.Query;
                chbDenyOpen.Checked = map.DenyOpen;

                // A new map (ID 0) inherits the rights of the view page from the query string; an
                // existing one keeps its own.
                Rights1.Selected = map.ID == 0 ? C.ViewPageInfo.LoadRights(C.QS.ViewPage, conn) : map.Rights;

                // The query builder is pointed at the current view page and filled before
                // LoadColumns runs. LoadColumns reads qb1.Query, so the query must already be
                // assigned above.
                qb1.DefaultViewPage = C.QS.ViewPage;
                qb1.FillControl_ViewPage("Map", conn);

                // Passing the open connection makes LoadColumns reuse it instead of opening and
                // closing its own.
                LoadColumns(conn);
                C.ViewFieldInfo.FillRightsControl(Rights1, conn);
                C.ViewFieldInfo.FillAdministration(map.ID, ddlLocation, user, conn);

                conn.Close();
                conn.Dispose();
            }

            lTitle.Text = C.ViewFields.Title.Html("Map", user);

            C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
            C.Controls.Fill(rfvName, user.Dictionary[602]);
            C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
            C.Controls.Fill(rvWidth, user.Dictionary[1056]);
            C.Controls.Fill(lblHeight, user.Dictionary[408], tbHeight);
            C.Controls.Fill(rvHeight, user.Dictionary[408]);
            C.Controls.Fill(lblQuery, C.Html.RequiredField(user.Dictionary[232]), qb1);
            C.Controls.Fill(rfvQuery, user.Dictionary[232]);
            C.Controls.Fill(rvQuery, user.Dictionary[232]);
            // Both query validators target the text box inside the query builder, addressed by its
            // UniqueID, because the builder control itself is not the input.
            rfvQuery.ControlToValidate = rvQuery.ControlToValidate = qb1.Query_TextBox.UniqueID;
            C.Controls.Fill(rfvLongitude, "Longitude");
            C.Controls.Fill(rfvLatitude, "Latitude");
            C.Controls.Fill(lblMarker, user.Dictionary[1142], null);
            C.Controls.Fill(lblLine, user.Dictionary[1140], null);
            C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
            C.Controls.Fill(lblColumns1, user.Dictionary[155], null);
            C.Controls.Fill(lblRights, user.Dictionary[807], null);
            C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);

            C.Validation.Setup(vs, user);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            
            Client.JavaScript1(sb);
            C.Client.Images(sb, true, false, null, false, user);

            sb.Append(Client.Focus(tbName));
            sb.Append("function lo() { docready = true; "); sb.Append(C.Client.Resize(Table1, false)); sb.Append(" }");
            
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();

            DomLib.Setup(Page);
        }
        
        /// <summary>
        /// Rebuilds the longitude, latitude, marker and line lists and the extra-column list from
        /// the columns of qb1.Query, then reselects the saved defaults. With a null conn it opens
        /// and later closes its own connection; otherwise the caller keeps ownership of the
        /// connection.
        /// </summary>
        internal void LoadColumns(DbConnection conn)
        {
            bool closeConn = conn == null;

            if (closeConn) {
                conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();
            }

            C.QueryBuilder QB = new C.QueryBuilder(qb1.Query, user, conn);
            DataTable columns = C.ColumnInfo.Get(QB, true, false, user, conn);
            DataTable defaultColumns = C.DefaultColumns.Get(QB, user, conn);

            C.Controls.ddl_Fill(ddlLongitude, "", columns);
            C.Controls.ddl_Fill(ddlLatitude, "", columns);
            C.Controls.ddl_Fill(ddlMarker, "", columns);
            // Marker and line are optional. A blank item with value "0" at the top means none, and
            // Save skips the insert for that value.
            ddlMarker.Items.Insert(0, new ListItem("", "0"));
            C.Controls.ddl_Fill(ddlLine, "", columns);
            ddlLine.Items.Insert(0, new ListItem("", "0"));
            mlb1.SetAvailable(columns);

            // Filters each list by column type. Only Double columns stay in longitude and
            // latitude, Double and Date columns are removed from line, and marker keeps only
            // columns whose raw type is Image. For example, a Double column appears in longitude
            // and latitude but not in line.
            foreach (DataRow column in columns.Rows) {
                string type = DbType.GetType(column["type"].ToString(), column["validation"].ToString());

                if (type != "Double") {
                    ddlLongitude.Items.Remove(ddlLongitude.Items.FindByValue(column["id"].ToString()));
                    ddlLatitude.Items.Remove(ddlLatitude.Items.FindByValue(column["id"].ToString()));
                } else
                    ddlLine.Items.Remove(ddlLine.Items.FindByValue(column["id"].ToString()));

                if (type == "Date")
                    ddlLine.Items.Remove(ddlLine.Items.FindByValue(column["id"].ToString()));

                if (column["type"].ToString() != "Image")
                    ddlMarker.Items.Remove(ddlMarker.Items.FindByValue(column["id"].ToString()));
            }

            ArrayList al = new ArrayList();

            // Maps each saved default by its ctype code to a control, matching the codes Save
            // writes: 0 longitude, 1 latitude, 4 marker, 3 line, and 2 for extra columns in mlb1.
            // Other codes are ignored.
            foreach (DataRow column in defaultColumns.Rows) {
                switch (Parser.ToInt32(column["ctype"])) {
                case 0: C.Controls.ddl_SelectValue(ddlLongitude, column["columnid"].ToString()); break;
                case 1: C.Controls.ddl_SelectValue(ddlLatitude, column["columnid"].ToString()); break;
                case 4: C.Controls.ddl_SelectValue(ddlMarker, column["columnid"].ToString()); break;
                case 3: C.Controls.ddl_SelectValue(ddlLine, column["columnid"].ToString()); break;
                case 2: al.Add(column["columnid"].ToString()); break;
                }
            }

            // Extra columns are collected first and applied as one list, since several rows can
            // carry code 2.
            mlb1.Selected = al;

            // The query builder and both tables are disposed before the connection is closed when
            // this method owns it.
            QB.Dispose(); QB = null;
            columns.Dispose(); columns = null;
            defaultColumns.Dispose(); defaultColumns = null;

            if (closeConn) {
                conn.Close();
                conn.Dispose();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            user = C.User.Current;

            // The fourth tab shows only for an existing map. The four captions pair by position
            // with Table2, Table4, Table6 and Table7.
            Table7.Visible = C.QS.ID != 0;

            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[993], user.Dictionary[807], user.Dictionary[45] },
                new HtmlTable[] { Table2, Table4, Table6, Table7 }, null);

            // Attached in OnInit so the handler exists before postback events fire. Clicking the
            // query builder's button reloads the column lists for the newly chosen query.
            qb1.Button.Click += new System.EventHandler(Button_Click);
        }

        private void InitializeComponent()
        {
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Saves the map and its default columns in one transaction and returns the stored ID.
        /// Without admin rights or in demo mode it writes nothing and returns the query-string ID.
        /// </summary>
        private int Save()
        {
            int ID = C.QS.ID;

            if (!user.AdministratorRights || C.Sys.Demo) return ID;

            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
            conn.Open();

            C.ViewFields.Map map = new C.ViewFields.Map(ID, conn);
            map.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
            map.Name = tbName.Text;
            map.Width = tbWidth.Text;
            map.Height = tbHeight.Text;
            map.Zoom = Parser.ToInt32(ddlZoom.SelectedValue);
            map.Query = qb1.Query;
            map.DenyOpen = chbDenyOpen.Checked;
            map.Rights = Rights1.Selected;

            DbCommand cmd = new DbCommand(conn);
            cmd.Transaction = conn.BeginTransaction();

            try {
                ID = map.Save(cmd);

                // Existing default-column rows for this query are removed first, so the inserts
                // below fully replace them.
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + qb1.Query;
                cmd.ExecuteNonQuery();

                // Longitude and latitude are always written, as sortid 2 with type 0 and sortid 3
                // with type 1. Marker (type 4, sortid 4) and line (type 3, sortid 5) follow only
                // when their value is not "0".
                cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 2, " + 0 + ", " + Parser.ToInt32(ddlLongitude.SelectedValue) + ")";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 3, " + 1 + ", " + Parser.ToInt32(ddlLatitude.SelectedValue) + ")";
                cmd.ExecuteNonQuery();

                if (Parser.ToInt32(ddlMarker.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 4, " + 4 + ", " + Parser.ToInt32(ddlMarker.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }

                if (Parser.ToInt32(ddlLine.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", 5, " + 3 + ", " + Parser.ToInt32(ddlLine.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }

                // Each selected extra column is written as type 2 with sortid i+1, so three
                // selections get sortids 1, 2 and 3 in list order.
                ArrayList columns = mlb1.Selected;

                for (int i = 0; i < columns.Count; i++) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + qb1.Query + ", " + (i + 1) + ", " + 2 + ", " + Parser.ToInt32(columns[i]) + ")";
                    cmd.ExecuteNonQuery();
                }

                cmd.Transaction.Commit();

                // Caches for view fields and default columns are cleared only after a successful
                // commit.
                C.ViewFieldInfo.ClearCache(true, conn);
                C.DefaultColumns.ClearCache(true, conn);
            } catch (Exception ex) {
                // A failure in map.Save or in any default-column statement rolls back all of them,
                // so the map and its rows change together.
                cmd.Transaction.Rollback();
                cmd.ThrowException(ex, conn);
            }

            cmd.Dispose();

            // Only a newly created map is passed to DragDrop.SaveNewViewField, using the ID
            // returned by map.Save.
            if (C.QS.ID == 0) C.DragDrop.SaveNewViewField(ID, user, conn);

            conn.Close();
            conn.Dispose();

            return ID;
        }

        private void btSave_Click(object sender, System.EventArgs e)
        {
            // If server validation fails, the page re-renders with the summary and nothing is
            // saved or closed.
            if (!DravaTor.C.Validation.Validate(Page, vs, vsjs)) return;

            if (user.AdministratorRights && !C.Sys.Demo) {
                Save();
                C.Client.RefreshOpener(Response, "main");
            }

            C.Client.Close(Response);
        }

        private void btDelete_Click(object sender, System.EventArgs e)
        {
            if (user.AdministratorRights && !C.Sys.Demo) {
                DbConnection conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();

                MultipleDataSaver m = new MultipleDataSaver();
                // Deletion goes through a MultipleDataSaver that is executed right after. The
                // view-field and script caches are then cleared.
                C.ViewFieldInfo.Delete(C.QS.ID, null, false, m, conn);
                m.Execute(conn);

                C.ViewFieldInfo.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);

                conn.Close();
                conn.Dispose();

                C.Client.RefreshOpener(Response, "main");
            }

            C.Client.Close(Response);
        }

        private void Button_Click(object sender, EventArgs e)
        {
            // Passes null so LoadColumns opens its own connection for this postback and lists the
            // columns of the query now chosen in qb1.
            LoadColumns(null);
        }
    }
}
