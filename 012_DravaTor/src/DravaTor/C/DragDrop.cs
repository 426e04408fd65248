/*
 * Supports reordering rows by drag and drop. Setup marks HTML tables or grid rows with ddid
 * attributes and mouse-down handlers for the client script. Save turns a moved item and its drop
 * target into a new id order, which SortOrder.SaveIDs writes. The target of the last move is kept
 * in the session. SaveNewColumn and SaveNewViewField place a new column or view field through the
 * same Save, clearing caches before and after.
 */
using System;
using System.Web;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace DravaTor.C
{
    class DragDrop
    {
        /// <summary>
        /// A target id that means after the last item: Save then appends the moved item at the end.
        /// </summary>
        public const int LastID = -1;

        public static int ActiveItem
        {
            get { return Parser.ToInt32(HttpContext.Current.Session["DD_ActiveItem"]); }
            set { HttpContext.Current.Session["DD_ActiveItem"] = value; }
        }

        public static void SelectItem(HtmlTable table, ClientEvents events)
        {
            ActiveItem = 0;
            events.OnLoad.Append("dd_Click(");
            events.OnLoad.Append(Client.ID(table));
            events.OnLoad.Append(");");
        }

        public static void Setup(HtmlTable table, int id, ClientEvents events)
        {
            table.Attributes["onmousedown"] = "dd_Down(this, event);";
            table.Attributes["ddid"] = id.ToString();
            events.DragDropObjects.Add(Client.ID(table));
        }

        public static void Setup(DataGrid dg, Button bt, Literal ddjs)
        {
            //remove existing
            string findme = "var dg = " + Client.ID(dg) + "; if (dg != null) dg.ddobjects = ";
            // The script sets the grid's rows as its ddobjects, e.g. for two items: var dg = <id>;
            // if (dg != null) dg.ddobjects = new Array(dg.rows[0], dg.rows[1]);
            StringBuilder js = new StringBuilder();
            Client.JavaScript1(js);
            js.Append(findme);
            //add new
            js.Append("new Array(");
            int i;
            for (i = 0; i < dg.Items.Count; i++) {
                dg.Items[i].Attributes["onmousedown"] = "dd_Down(this, event, " + Client.ID(dg) + ".ddobjects);";
                // ddid is one-based, while the script's dg.rows index is zero-based.
                dg.Items[i].Attributes["ddid"] = Convert.ToString(i + 1);
                if (i != 0) {
                    js.Append(", ");
                }
                js.Append("dg.rows[" + i + "]");
                if (bt != null) {
                    dg.Items[i].Attributes["Command"] = bt.ID;
                }
            }
            // An earlier script for this grid is cut out, from the last '<' before findme to the
            // first '>' after it, so a repeated Setup replaces it instead of adding a second copy;
            // this holds only while no '<' or '>' lies in between.
            int i2 = ddjs.Text.IndexOf(findme);
            if (i2 != -1) {
                ddjs.Text = ddjs.Text.Substring(0, ddjs.Text.LastIndexOf('<', i2)) + ddjs.Text.Substring(ddjs.Text.IndexOf('>', i2) + 1);
            }
            js.Append(");");
            Client.JavaScript2(js);
            ddjs.Text += js.ToString();
        }

        public static string Url(HtmlInputHidden hfScrollX, HtmlInputHidden hfScrollY)
        {
            NameValueCollection nvc = new NameValueCollection(HttpContext.Current.Request.QueryString);
            // Set replaces any existing sx and sy values; the other query string entries are kept.
            nvc.Set("sx", hfScrollX.Value);
            nvc.Set("sy", hfScrollY.Value);
            return HttpContext.Current.Request.FilePath + "?" + Parser.ToString(nvc);
        }

        public static string ddmi(string url)
        {
            // The result is meant to sit inside a single-quoted JavaScript string, so the client's
            // document.ddmi is inserted when the script runs; url must already carry a query
            // string.
            return url + "&ddmi=' + parent.main.document.ddmi + '";
        }

        public static void Save(string movingItem, string activeItem, string tabledbname, DataTable items, bool rememberPosition, DbConnection conn)
        {
            int mid = Parser.ToInt32(movingItem);
            int aid = Parser.ToInt32(activeItem);
            int dbid;
            ArrayList ar = new ArrayList();
            // Example: ids 10, 20, 30, 40 with mid 40 and aid 20 give 10, 40, 20, 30. If aid
            // matches no row and isn't LastID, mid is left out; a mid not found in items is only
            // inserted.
            foreach (DataRow row in items.Rows) {
                dbid = (int)row["id"];
                if (dbid == aid) {
                    ar.Add(mid);
                }
                if (dbid != mid) {
                    ar.Add(dbid);
                }
            }
            if (aid == DragDrop.LastID) {
                ar.Add(mid);
            }

            SortOrder.SaveIDs(tabledbname, ar, conn);
            if (rememberPosition) {
                ActiveItem = aid;
            }
        }

        public static void SaveNewColumn(int id, User user, DbConnection conn)
        {
            // Clearing before reading lets the new column appear in the list; clearing afterwards
            // makes later reads see the saved order.
            ColumnInfo.ClearCache(true, conn);
            DataTable columns = ColumnInfo.Get(QS.Form, false, true, false, user, conn);

            Save(id.ToString(), Config.QueryString("ddmi"), "scolumns", columns, true, conn);

            columns.Dispose(); columns = null;
            ColumnInfo.ClearCache(true, conn);
        }

        public static void SaveNewColumn(int id, string ddmi, User user, DbConnection conn)
        {
            ColumnInfo.ClearCache(true, conn);
            DataTable columns = ColumnInfo.Get(QS.Form, false, true, false, user, conn);

            Save(id.ToString(), ddmi, "scolumns", columns, true, conn);

            columns.Dispose(); columns = null;
            ColumnInfo.ClearCache(true, conn);
        }

        public static void SaveNewViewField(int id, User user, DbConnection conn)
        {
            ViewFieldInfo.ClearCache(true, conn);
            DataTable viewFields = ViewFieldInfo.Get(QS.ViewPage, conn);

            Save(id.ToString(), Config.QueryString("ddmi"), "sviewfields", viewFields, true, conn);

            viewFields.Dispose(); viewFields = null;
            ViewFieldInfo.ClearCache(true, conn);
        }
    }
}
