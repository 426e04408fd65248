/*
 * Builds the data and client script for a three-level picker of app group, app and category.
 * FillControl loads groups and apps into drop-down lists, then has Categories put the categories
 * of every listed app into one list while writing JavaScript arrays keyed by each app's row
 * position. All script is written into one StringBuilder between the calls to Client.JavaScript1
 * and JavaScript2, so the order of the calls sets the order of the script.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace DravaTor.C
{
    class CategoryPicker
    {
        public static DataTable Categories(DataTable apps, StringBuilder sb, bool translate, User user, DbConnection conn)
        {
            DataTable aCategories = new DataTable();
            aCategories.Columns.Add("id", typeof(int));
            aCategories.Columns.Add("name");
            // Row id 0 is always first, so the list keeps a root choice even when no app has
            // categories.
            aCategories.Rows.Add(0, "(Root)");
            sb.Append("var jsApp = new Array(); var jsCategoriesID = new Array(); var jsCategoriesName = new Array();");
            for (int j = 0; j < apps.Rows.Count; j++)
            {
                StringBuilder sbID = new StringBuilder();
                StringBuilder sbName = new StringBuilder();
                DataTable tCategory = CategoryInfo.Get((int)apps.Rows[j]["id"], translate, user, conn);
                foreach (DataRow Category in tCategory.Rows)
                {
                    // Rows are added without a duplicate check, so a category returned for two
                    // apps appears twice.
                    aCategories.Rows.Add(Category["id"], Category["name"]);
                    // The separator goes only between entries, so an app with no categories writes
                    // empty strings.
                    if (sbID.Length != 0)
                    {
                        sbID.Append(";");
                        sbName.Append(";");
                    }

                    sbID.Append(Category["id"]);
                    // Names lose ";" before encoding, so the client split stays aligned with the
                    // ids: "A;B" becomes "AB".
                    sbName.Append(HttpUtility.JavaScriptStringEncode(Category["name"].ToString().Replace(";", "").Replace("\"", "'")));
                }
                // Index j follows the row order of apps, so a position in jsApp matches the same
                // position in both category arrays.
                sb.Append(" jsApp[" + j + "] = \"" + apps.Rows[j]["id"] + "\"; jsCategoriesID[" + j + "] = \"" + sbID + "\"; jsCategoriesName[" + j + "] = \"" + sbName + "\";");

                tCategory.Dispose();
                tCategory = null;
            }

            return aCategories;
        }

        public static void FillControl(DropDownList ddlAppGroups, int nAppGroup, DropDownList ddlApps, int nApp, DropDownList ddlCategories, int nCategory, Literal l, HtmlTable table, User user, DbConnection conn)
        {
            DataTable aAppGroup = AppGroupInfo.Get(user, conn);
            StringBuilder sb = new StringBuilder();
            DravaTor.C.Client.JavaScript1(sb);

            Controls.ddl_Fill(ddlAppGroups, nAppGroup.ToString(), aAppGroup);

            DataTable tApp = ViewPagePicker.Apps(aAppGroup, true, sb, user, conn);
            Controls.ddl_Fill(ddlApps, nApp.ToString(), tApp);
            // On change, the handler calls the client filter and then, once the page is ready,
            // resizes the table after 100 ms.
            ddlAppGroups.Attributes["onchange"] = "jsFilterApps_CategoryPicker(this, " + DravaTor.C.Client.ID(ddlApps) + ", " + DravaTor.C.Client.ID(ddlCategories) + "); if (docready) setTimeout('" + DravaTor.C.Client.Resize(table, true) + "', 100);";

            DataTable tCategories = DravaTor.C.CategoryPicker.Categories(tApp, sb, true, user, conn);
            Controls.ddl_Fill(ddlCategories, nCategory.ToString(), tCategories);
            ddlApps.Attributes["onchange"] = "jsFilterCategories_CategoryPicker(this, " + DravaTor.C.Client.ID(ddlCategories) + "); if (docready) setTimeout('" + DravaTor.C.Client.Resize(table, true) + "', 100);";

            // This runs at page load, so the lists start out filtered for the selected group.
            sb.Append(" jsFilterApps_CategoryPicker(");
            sb.Append(DravaTor.C.Client.ID(ddlAppGroups));
            sb.Append(", ");
            sb.Append(DravaTor.C.Client.ID(ddlApps));
            sb.Append(", ");
            sb.Append(DravaTor.C.Client.ID(ddlCategories));
            sb.Append(");");

            DravaTor.C.Client.JavaScript2(sb);
            l.Text += sb.ToString();

            aAppGroup.Dispose();
            aAppGroup = null;
            tApp.Dispose();
            tApp = null;
            tCategories.Dispose();
            tCategories = null;
        }
    }
}
