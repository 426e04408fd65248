/*
 * Stores and edits a user's filter conditions for a query in the smultiselect table. Each
 * condition row holds opening brackets, a column, an operator, a value, closing brackets and an
 * and/or link. Sys.QS_ID sets the scope: when it is nonzero, rows belong to that one column and
 * have a null type, and when it is zero, rows cover the whole query and have type 0. LoadGrid
 * fills an editable grid from a condition table, SaveGrid reads the grid back into a fresh table,
 * and Save replaces the stored rows with that table inside one transaction.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Management;

namespace DravaTor.C
{
    public class Multiselect
    {
        /// <summary>
        /// Marker text: when a saved column filter's selected text equals it, Save writes the
        /// condition string into that filter's selected value.
        /// </summary>
        public const string ListItemText = "(...)";

        /// <summary>
        /// Reads the conditions tied to one column, meaning rows whose type is null and whose
        /// column matches; this is the scope Save deletes when Sys.QS_ID is nonzero.
        /// </summary>
        public static DataTable Get (int user, int query, int column, SqlConnection conn)
        {
            return Sys.DT ("SELECT * FROM [smultiselect] WHERE [user] = " + user + " AND [query] = " + query + " AND [type] IS NULL AND [column] = " + column, conn);
        }

        /// <summary>
        /// Reads the query-wide conditions, which are stored with type 0, whatever their column.
        /// </summary>
        public static DataTable Get (int user, int query, SqlConnection conn)
        {
            return Sys.DT ("SELECT * FROM [smultiselect] WHERE [user] = " + user + " AND [query] = " + query + " AND [type] = 0", conn);
        }

        /// <summary>
        /// Replaces the current user's stored conditions for the current query with the rows of
        /// conditions, and in column scope also updates the gcid row of susers_vfc. Every write
        /// shares one transaction, so a failure rolls back the delete as well as the row writes.
        /// Opens and disposes its own connection.
        /// </summary>
        public static void Save (DataTable conditions, string condition)
        {
            SqlConnection conn = new SqlConnection (Conn.ConnectionString);
            conn.Open ();

            DataSaver ds;
            User user = User.Current;
            int gcid = Parser.ToInt32 (HttpContext.Current.Request.QueryString ["gcid"]);
            // The gcid row is read before the transaction starts, and the end of the method relies
            // on it.
            DataTable dt = Sys.DT ("SELECT * FROM [susers_vfc] WHERE [id] = " + gcid, conn);

            SqlTransaction st = conn.BeginTransaction ();
            SqlCommand sc = new SqlCommand ();
            sc.Connection = conn;
            sc.Transaction = st;

            try
            {
                // The delete scope mirrors the two Get overloads, so only rows of the same scope
                // are replaced: one column's rows with a null type, or the query-wide rows with
                // type 0.
                if (Sys.QS_ID != 0)
                    sc.CommandText = "DELETE FROM [smultiselect] WHERE [user] = " + user.ID + " AND [query] = " + QueryBuilder.QS + " AND [type] IS NULL AND [column] = " + Sys.QS_ID;
                else
                    sc.CommandText = "DELETE FROM [smultiselect] WHERE [user] = " + user.ID + " AND [query] = " + QueryBuilder.QS + " AND [type] = 0";
                sc.ExecuteNonQuery ();

                for (int i = 0; i < conditions.Rows.Count; i++)
                {
                    // Each row gets its own DataSaver with id 0, built on the shared command, so
                    // its write runs inside the same transaction.
                    ds = new DataSaver ("smultiselect", 0, sc);

                    ds.Add ("user", conditions.Rows [i] ["user"]);
                    ds.Add ("query", conditions.Rows [i] ["query"]);
                    // Only query-wide rows get type 0; column-scoped rows leave the type out,
                    // which matches the IS NULL filter used to read and delete them.
                    if (Sys.QS_ID == 0) ds.Add ("type", 0);
                    ds.Add ("brackets_a", conditions.Rows [i] ["brackets_a"]);
                    ds.Add ("column", conditions.Rows [i] ["column"]);
                    ds.Add ("operator", conditions.Rows [i] ["operator"]);
                    ds.Add ("value", conditions.Rows [i] ["value"]);
                    ds.Add ("brackets_b", conditions.Rows [i] ["brackets_b"]);
                    ds.Add ("andor", conditions.Rows [i] ["andor"]);
                    ds.Execute ();
                }

                if (Sys.QS_ID != 0)
                {
                    ds = new DataSaver ("susers_vfc", gcid, sc);

                    ds.Add ("user", user.ID);
                    // If no susers_vfc row matches gcid, Rows[0] throws here and the catch rolls
                    // back all earlier writes.
                    if (dt.Rows [0] ["selectedtext"].ToString () == ListItemText) ds.Add ("selectedvalue", condition);
                    // The mobile value is overwritten only when its text is the marker and its
                    // current value is not "-1".
                    if (dt.Rows [0] ["selectedtext_mobile"].ToString () == ListItemText && dt.Rows [0] ["selectedvalue_mobile"].ToString () != "-1") ds.Add ("selectedvalue_mobile", condition);

                    ds.Execute ();
                }

                st.Commit ();
            }
            catch (Exception ex)
            {
                // Cleanup is repeated here because the dispose calls after the try block are not
                // reached when the exception is rethrown.
                st.Rollback ();

                sc.Dispose ();
                conn.Close ();
                conn.Dispose ();

                throw ex;
            }

            sc.Dispose ();
            conn.Close ();
            conn.Dispose ();
        }

        /// <summary>
        /// Binds conditions to dg, then walks the grid items and the table rows by the same index,
        /// so item i must match row i. Each row's drop-downs are initialised and set from the row's
        /// stored values, with the matching template list and the row's literal passed along.
        /// </summary>
        public static void LoadGrid (DataGrid dg, DataTable conditions, SqlConnection conn, Label lblNoConditions, DropDownList ddlBrackets_A, DropDownList ddlColumn, DropDownList ddlOperator, DropDownList ddlBrackets_B, DropDownList ddlAndOr)
        {
            dg.DataSource = conditions;
            dg.DataBind ();

            lblNoConditions.Visible = conditions.Rows.Count == 0;
            // When nothing is bound, this returns before the drag-and-drop setup and the column
            // lookup.
            if (dg.Items.Count == 0) return;

            DragDrop.Setup (dg, null);

            // When Sys.QS_ID resolves to a column (ci.ID is nonzero), every row is fixed to that
            // column, so its name appears in a text box and the column list is hidden.
            ColumnInfo ci = new ColumnInfo (Sys.QS_ID, true, conn);

            for (int i = 0; i < dg.Items.Count; i++)
            {
                Literal l = (Literal) dg.Items [i].FindControl ("l");

                DropDownList ddl = (DropDownList) dg.Items [i].FindControl ("braA");
                Controls.ddl_Init (ddl);
                Controls.ddl_SelectValue (ddl, conditions.Rows [i] ["brackets_a"], ddlBrackets_A, l);

                TextBox tb = (TextBox) dg.Items [i].FindControl ("tbColumn");
                ddl = (DropDownList) dg.Items [i].FindControl ("c");
                if (ci.ID != 0)
                {
                    tb.Text = ci.Name;
                    ddl.Visible = false;
                }
                else
                {
                    tb.Visible = false;
                    Controls.ddl_Init (ddl);
                    Controls.ddl_SelectValue (ddl, conditions.Rows [i] ["column"], ddlColumn, l);
                }

                ddl = (DropDownList) dg.Items [i].FindControl ("ope");
                Controls.ddl_Init (ddl);
                // The operator code decides whether the value box is visible. Codes 1 to 8 (Equals
                // to LessOrEqual) take a value, and 9 to 12 do not; for example, IsDefined (9)
                // hides the box.
                int o = Parser.ToInt32 (Controls.ddl_SelectValue (ddl, conditions.Rows [i] ["operator"], ddlOperator, l));

                tb = (TextBox) dg.Items [i].FindControl ("v");
                tb.Text = conditions.Rows [i] ["value"].ToString ();
                tb.Style ["visibility"] = Controls.Visibility (o >= 1 && o <= 8);
                // On the client the same range check uses selectedIndex rather than the item
                // value. The two agree only while the item at index n carries code n. The handler
                // is appended to any existing onchange script.
                ddl.Attributes ["onchange"] += "document.forms[0]." + tb.ClientID + ".style.visibility = jsVisibility(this.selectedIndex >= " + 1 + " && this.selectedIndex <= " + 8 + ");";

                ddl = (DropDownList) dg.Items [i].FindControl ("braB");
                Controls.ddl_Init (ddl);
                Controls.ddl_SelectValue (ddl, conditions.Rows [i] ["brackets_b"], ddlBrackets_B, l);

                ddl = (DropDownList) dg.Items [i].FindControl ("ao");
                Controls.ddl_Init (ddl);
                Controls.ddl_SelectValue (ddl, conditions.Rows [i] ["andor"], ddlAndOr, l);

                ImageButton ib = (ImageButton) dg.Items [i].FindControl ("d");
                ib.ToolTip = Dictionary.DeleteCondition;
                Client.ActivateDelete (ib, Dictionary.Get ("podmínku", "condition", "Bedingung", "condition"));

                // Wraps the literal's text with Client.JavaScript once all of the row's controls
                // have been set.
                l.Text = Client.JavaScript (l.Text);
            }
        }

        /// <summary>
        /// Rebuilds a condition table from the posted grid values. The result has no database rows,
        /// only one new row per grid item, in grid order.
        /// </summary>
        public static DataTable SaveGrid (DataGrid dg)
        {
            string value;
            int o;

            // This select only supplies smultiselect's column layout; its rows are cleared
            // straight away.
            DataTable conditions = Sys.DT ("SELECT * FROM [smultiselect] WHERE [column] = 0");
            conditions.Rows.Clear ();

            for (int i = 0; i < dg.Items.Count; i++)
            {
                DataRow dr = conditions.NewRow ();
                dr ["user"] = User.Current.ID;
                dr ["query"] = QueryBuilder.QS;

                DropDownList ddl = (DropDownList) dg.Items [i].FindControl ("braA");
                // Reselects the posted value so the list keeps the user's choice when it renders
                // again, and then stores it as an integer.
                Controls.ddl_SelectValue (ddl, value = Controls.ddl_SelectedValue (ddl));
                dr ["brackets_a"] = Parser.ToInt32 (value);

                // In column scope the column comes from Sys.QS_ID, because the column list is
                // hidden in that case.
                if (Sys.QS_ID != 0)
                {
                    dr ["column"] = Sys.QS_ID;
                }
                else
                {
                    ddl = (DropDownList) dg.Items [i].FindControl ("c");
                    Controls.ddl_SelectValue (ddl, value = Controls.ddl_SelectedValue (ddl));
                    dr ["column"] = Parser.ToInt32 (value);
                }

                ddl = (DropDownList) dg.Items [i].FindControl ("ope");
                Controls.ddl_SelectValue (ddl, value = Controls.ddl_SelectedValue (ddl));
                dr ["operator"] = o = Parser.ToInt32 (value);

                TextBox tb = (TextBox) dg.Items [i].FindControl ("v");
                dr ["value"] = tb.Text;
                // Reapplies the value box visibility for the posted operator, using the same 1 to
                // 8 rule as LoadGrid.
                tb.Style ["visibility"] = Controls.Visibility (o >= 1 && o <= 8);

                ddl = (DropDownList) dg.Items [i].FindControl ("braB");
                Controls.ddl_SelectValue (ddl, value = Controls.ddl_SelectedValue (ddl));
                dr ["brackets_b"] = Parser.ToInt32 (value);

                ddl = (DropDownList) dg.Items [i].FindControl ("ao");
                Controls.ddl_SelectValue (ddl, value = Controls.ddl_SelectedValue (ddl));
                dr ["andor"] = Parser.ToInt32 (value);

                conditions.Rows.Add (dr);
            }

            return conditions;
        }
    }
}
