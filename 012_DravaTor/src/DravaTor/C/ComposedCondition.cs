/*
 * Loads, shows and saves filter conditions kept in smultiselect for one user and query. Conditions
 * bound to a single column have type NULL and are picked by columnid, while composed conditions
 * have type 0. A nonzero QS.ID selects the per-column set and zero selects the composed set, in
 * every method that reads it. The usual order is Get or Get_Filter, then LoadGrid, then editing in
 * the page, then SaveGrid, then Save.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;

namespace DravaTor.C {

internal class ComposedCondition {

    /// <summary>
    /// Returns only the column ids of column-bound conditions, in id order.
    /// </summary>
    public static DataTable Get_Filter(int user, int query, DbConnection conn) {
        return Data.Get("SELECT columnid FROM smultiselect WHERE userid = " + user + " AND query = " + query + " AND type IS NULL ORDER BY id", conn);
    }

    public static DataTable Get_Filter(int user, int query, int column, DbConnection conn) {
        return Data.Get("SELECT * FROM smultiselect WHERE userid = " + user + " AND query = " + query + " AND type IS NULL AND columnid = " + column + " ORDER BY id", conn);
    }

    public static DataTable Get(int user, int query, DbConnection conn) {
        return Data.Get("SELECT * FROM smultiselect WHERE userid = " + user + " AND query = " + query + " AND type = 0 ORDER BY id", conn);
    }

    /// <summary>
    /// Replaces the stored set with the given rows by deleting and then inserting inside one
    /// transaction. If any insert fails, the delete is undone too and the old set remains. The rows
    /// must carry the columns that SaveGrid fills. Inserted userid and query come from the rows,
    /// while the delete uses user.ID and QS.QID.
    /// </summary>
    public static void Save(DataTable conditions, User user) {
        DbConnection conn               = new DbConnection(Conn.ConnectionString);
        conn.Open();
        Parser.ToInt32(System.Config.QueryString("gcid"));
        DbCommand cmd                   = new DbCommand(conn);
        cmd.Transaction                 = conn.BeginTransaction();
        try {
            // A nonzero QS.ID deletes only that column's conditions, and zero deletes the composed
            // set.
            if (QS.ID != 0)
                cmd.CommandText         = "DELETE FROM smultiselect WHERE userid = " + user.ID + " AND query = " + QS.QID + " AND type IS NULL AND columnid = " + QS.ID;
            else
                cmd.CommandText         = "DELETE FROM smultiselect WHERE userid = " + user.ID + " AND query = " + QS.QID + " AND type = 0";
            cmd.ExecuteNonQuery();
            for (int i = 0; i < conditions.Rows.Count; i++) {
                DataRow dr              = conditions.Rows[i];
                // Each row gets a new DataSaver on the shared command, so every insert runs inside
                // the same transaction as the delete.
                DataSaver ds            = new DataSaver("smultiselect", 0, cmd);
                ds.Add("userid", dr["userid"]);
                ds.Add("query", dr["query"]);
                // Only composed rows write type. Per-column rows omit it, matching the type IS
                // NULL lookups.
                if (QS.ID == 0)
                    ds.Add("type", 0);
                ds.Add("brackets_a", dr["brackets_a"]);
                ds.Add("columnid", dr["columnid"]);
                ds.Add("operator", dr["operator"]);
                ds.Add("value", dr["value"]);
                ds.Add("brackets_b", dr["brackets_b"]);
                ds.Add("andor", dr["andor"]);
                ds.Execute();
            }
            cmd.Transaction.Commit();
        } catch (Exception ex) {
            // Rollback comes before ThrowException, so nothing from this call is left in the
            // database.
            cmd.Transaction.Rollback();
            cmd.ThrowException(ex, new DbConnection[] { conn });
        }
        cmd.Dispose();
        conn.Close();
        conn.Dispose();
    }

    /// <summary>
    /// Binds the conditions, then walks grid items and table rows by the same index i. This relies
    /// on DataBind making one item per row, in order. Each dropdown is initialised and then set
    /// from the stored value. The shared literals and the row's literal l are handed to
    /// ddl_SelectValue, and l is wrapped as script at the end of each row.
    /// </summary>
    public static void LoadGrid(DataGrid dg, DataTable conditions, User user, DbConnection conn, Label lblNoConditions, Literal ddlBrackets_A, Literal ddlColumn, CheckBox chb, Literal ddlOperator, Literal ddlBrackets_B, Literal ddlAndOr, Literal ddjs) {
        dg.DataSource                   = conditions;
        dg.DataBind();
        // The label follows the table's row count, and the early return below follows the grid's
        // item count.
        lblNoConditions.Visible         = conditions.Rows.Count == 0;
        if (dg.Items.Count == 0) {
            chb.Visible                 = false;
            return;
        }
        // The checkbox is shown only for composed conditions.
        chb.Visible                     = QS.ID == 0;
        DragDrop.Setup(dg, (Button)null, ddjs);
        ColumnInfo column               = new ColumnInfo(QS.ID, true, conn);
        for (int i = 0; i < dg.Items.Count; i++) {
            DataGridItem item           = dg.Items[i];
            DataRow dr                  = conditions.Rows[i];
            Literal l                   = (Literal)item.FindControl("l");

            HtmlSelect ddl              = (HtmlSelect)item.FindControl("braA");
            Controls.ddl_Init(ddl);
            Controls.ddl_SelectValue(ddl, dr["brackets_a"], ddlBrackets_A, l);

            TextBox tb                  = (TextBox)item.FindControl("tb");
            ddl                         = (HtmlSelect)item.FindControl("c");
            // When the ColumnInfo built from QS.ID has a nonzero ID, the column is fixed: its
            // translated name appears in a text box and the column dropdown is hidden.
            if (column.ID != 0) {
                tb.Text                 = user.Translate(column.Name);
                ddl.Visible             = false;
            } else {
                tb.Visible              = false;
                Controls.ddl_Init(ddl);
                Controls.ddl_SelectValue(ddl, dr["columnid"], ddlColumn, l);
            }

            ddl                         = (HtmlSelect)item.FindControl("ope");
            Controls.ddl_Init(ddl);
            int op                      = Parser.ToInt32(Controls.ddl_SelectValue(ddl, dr["operator"], ddlOperator, l));
            tb                          = (TextBox)item.FindControl("v");
            tb.Text                     = dr["value"].ToString();
            // The value box is visible only for operators 1–8, 13 and 14. For example, op 9 hides
            // it and op 13 shows it.
            tb.Style["visibility"]      = Controls.Visibility(op >= 1 && op <= 8 || op == 13 || op == 14);
            // In the browser, visibility is recomputed on change from the selected index, showing
            // the box for indexes 1 through 10.
            ddl.Attributes["onchange"] += Client.ID(tb) + ".style.visibility = jsVisibility(this.selectedIndex > 0 && this.selectedIndex < 11);";

            ddl                         = (HtmlSelect)item.FindControl("braB");
            Controls.ddl_Init(ddl);
            Controls.ddl_SelectValue(ddl, dr["brackets_b"], ddlBrackets_B, l);

            ddl                         = (HtmlSelect)item.FindControl("ao");
            Controls.ddl_Init(ddl);
            Controls.ddl_SelectValue(ddl, dr["andor"], ddlAndOr, l);

            ImageButton ib              = (ImageButton)item.FindControl("d");
            ib.ToolTip                  = user.Dictionary[254];
            Client.ActivateDelete(ib, user.Dictionary[165], user);
            l.Text                      = DravaTor.C.Client.JavaScript(l.Text);
        }
    }

    public static DataTable SaveGrid(DataGrid dg, User user) {
        // The query is used only to get the smultiselect layout, and its rows are cleared.
        DataTable conditions            = Data.Get("SELECT * FROM smultiselect WHERE columnid = 0", Conn.ConnectionString);
        conditions.Rows.Clear();
        for (int i = 0; i < dg.Items.Count; i++) {
            DataGridItem item           = dg.Items[i];
            DataRow dr                  = conditions.NewRow();
            dr["userid"]                = user.ID;
            dr["query"]                 = QS.QID;

            HtmlSelect ddl              = (HtmlSelect)item.FindControl("braA");
            string value                = Controls.ddl_SelectedValue(ddl);
            // Re-selecting the posted value makes the grid show the user's choice again after
            // postback, before the value is parsed to an int.
            Controls.ddl_SelectValue(ddl, value);
            dr["brackets_a"]            = Parser.ToInt32(value);

            // In per-column mode, columnid is forced to QS.ID and no column dropdown is read.
            if (QS.ID != 0) {
                dr["columnid"]          = QS.ID;
            } else {
                ddl                     = (HtmlSelect)item.FindControl("c");
                value                   = Controls.ddl_SelectedValue(ddl);
                Controls.ddl_SelectValue(ddl, value);
                dr["columnid"]          = Parser.ToInt32(value);
            }

            ddl                         = (HtmlSelect)item.FindControl("ope");
            value                       = Controls.ddl_SelectedValue(ddl);
            Controls.ddl_SelectValue(ddl, value);
            int op                      = Parser.ToInt32(value);
            dr["operator"]              = op;

            TextBox tb                  = (TextBox)item.FindControl("v");
            dr["value"]                 = tb.Text;
            // Visibility is reapplied on the server with the same operator rule as LoadGrid.
            tb.Style["visibility"]      = Controls.Visibility(op >= 1 && op <= 8 || op == 13 || op == 14);

            ddl                         = (HtmlSelect)item.FindControl("braB");
            value                       = Controls.ddl_SelectedValue(ddl);
            Controls.ddl_SelectValue(ddl, value);
            dr["brackets_b"]            = Parser.ToInt32(value);

            ddl                         = (HtmlSelect)item.FindControl("ao");
            value                       = Controls.ddl_SelectedValue(ddl);
            Controls.ddl_SelectValue(ddl, value);
            dr["andor"]                 = Parser.ToInt32(value);

            conditions.Rows.Add(dr);
        }
        return conditions;
    }
}

} // End of namespace DravaTor.C
