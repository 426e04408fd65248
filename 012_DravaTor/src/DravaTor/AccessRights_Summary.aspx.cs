/*
 * Builds a read-only HTML tree of access rights for administrators, in a single table string
 * placed in Literal l. The tree starts from one app group or one app and goes down through forms
 * and their fields, then through categories, view pages and their view fields. Each entry is
 * written with a Rights2 call that takes a type, an indent level and a label, then its rights,
 * then a closing call. The int level counter goes up on the way into each nested loop and down on
 * the way out, so it is back at zero after each app. A group summary from Rights2 is added before
 * the table is closed.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Text;
using DravaTor.C;

namespace DravaTor
{
    public class AccessRights_Summary : Page
    {
        protected Literal l;
        protected HtmlTable Table1;
        protected HtmlGenericControl h4;
        protected Literal title;

        private C.User user;

        void Page_Load(object sender, EventArgs e)
        {
            // Non-administrators get an empty page, because the method returns before anything is
            // written to l.
            if (!user.AdministratorRights)
            {
                return;
            }

            title.Text = h4.InnerText = user.Join(" - ", user.Dictionary[807], C.Dictionary.ToLower(user.Dictionary[940], user.Language));

            StringBuilder sb = new StringBuilder();
            sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\">");
            int level = 0;
            
            DataTable dt, f, dt3, dt4;
            Hashtable groups;
            C.Rights2 r;

            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
            conn.Open();

            // The groups lookup is built once and passed to every rights call, so each entry
            // resolves group names from the same table.
            dt = C.Rights.GroupsUsers(true, false, conn);
            groups = Data.Hashtable(dt);

            r = new C.Rights2(conn);

            // When AppGroup is nonzero, the rows come from AppInfo.Get for that group; otherwise
            // AppInfo.GetOne returns the single App.
            f = C.QS.AppGroup != 0 ? C.AppInfo.Get(C.QS.AppGroup, false, user, conn) : C.AppInfo.GetOne(C.QS.App, user, conn);

            foreach (DataRow dr in f.Rows)
            {
                // Type -1 rows get only one Single entry with their rights and no nested forms or
                // view pages.
                if (Parser.ToInt32(dr["type"]) == -1) // first page;
                {
                    r.tr(sb, C.Rights.Type.Single, level, user.Dictionary[867]);
                    r.rights(sb, C.AppInfo.LoadRights((int)dr["id"], conn), groups, user);
                    r.tr2(sb);
                }
                else
                {
                    // Trace of level for one app: the app is written at 0, the Forms header at 1,
                    // each form at 2 and its fields at 3. The View pages header is written at 1, a
                    // named category at 2 with its view pages at 3 and their fields at 4.
                    // Uncategorised view pages sit at 2 with their fields at 3.
                    r.tr(sb, C.Rights.Type.Group, level, user.Join(" ", user.Dictionary[63], user.InDoubleQuotes(dr["name"], true)));
                    r.rights(sb, C.AppInfo.LoadRights((int)dr["id"], conn), groups, user);
                    r.tr2(sb);
                    level++;

                    dt3 = C.FormInfo.Get((int)dr["id"], user.Language, conn);

                    // The header is marked Function when the app has no forms and Group otherwise;
                    // the same rule is used for every parent entry below.
                    r.tr(sb, dt3.Rows.Count == 0 ? C.Rights.Type.Function : C.Rights.Type.Group, level, "<b>" + user.Dictionary[305] + "</b>");
                    r.tr2(sb);
                    level++;

                    foreach (DataRow dr2 in dt3.Rows)
                    {
                        dt4 = C.ColumnInfo.Get((int)dr2["id"], false, true, false, user, conn);

                        r.tr(sb, dt4.Rows.Count == 0 ? C.Rights.Type.Function : C.Rights.Type.Group, level, user.Join(" ", user.Dictionary[303], user.InDoubleQuotes(user.Translate(dr2["name"]), true)));
                        r.rights(sb, C.FormInfo.LoadRights((int)dr2["id"], conn), groups, user, true, false);
                        r.tr2(sb);
                        level++;

                        foreach (DataRow dr3 in dt4.Rows)
                        {
                            // Title and Tab fields are labelled from the def column and all other
                            // fields from name. Tab rows are shown in bold.
                            string name = dr3["type"].ToString() != "Title" && dr3["type"].ToString() != "Tab" ? "name" : "def";
                            bool bold = dr3["type"].ToString() == "Tab";

                            r.tr(sb, C.Rights.Type.Function, level, user.Join(" ", dr3["type"], dr3[name].ToString().Length == 0 ? "" : "(" + user.Translate(dr3[name]) + ")"), bold, bold);
                            r.rights(sb, C.ColumnInfo.LoadRights((int)dr3["id"], conn), groups, user, bold, bold);
                            r.tr2(sb);
                        }

                        level--;
                        dt4.Dispose(); dt4 = null;
                    }

                    level--;
                    dt3.Dispose(); dt3 = null;

                    DataTable categories = C.CategoryInfo.Get((int)dr["id"], true, user, conn);
                    DataTable viewpages = C.ViewPageInfo.Get((int)dr["id"], user, conn);
                    
                    // When the category table comes back with no columns at all, id and name are
                    // added so the synthetic row below can be created.
                    if (categories.Rows.Count == 0 && categories.Columns.Count == 0)
                    {
                        categories.Columns.Add("id", typeof(int));
                        categories.Columns.Add("name");
                    }
                    
                    // The header counts view pages for the whole app, so it is marked Group if
                    // there are any view pages or any categories.
                    r.tr(sb, viewpages.Rows.Count == 0 && categories.Rows.Count == 0 ? C.Rights.Type.Function : C.Rights.Type.Group, level, "<b>" + user.Dictionary[1041] + "</b>"); // viewpages;
                    r.tr2(sb);
                    viewpages.Dispose(); viewpages = null;

                    // A row with id 0 is appended so that view pages without a category are listed
                    // after the real categories.
                    DataRow dr5 = categories.NewRow(); // noncategories;
                    dr5["id"] = 0;
                    dr5["name"] = "";
                    categories.Rows.Add(dr5);

                    foreach (DataRow cat in categories.Rows)
                    {
                        viewpages = C.ViewPageInfo.Get((int)dr["id"], (int)cat["id"], false, true, user, conn);

                        // The id 0 entry has no category row and no extra indent, so its view
                        // pages sit one level higher than those of named categories.
                        if ((int)cat["id"] != 0) // not noncategories;
                        {
                            level++;

                            r.tr(sb, viewpages.Rows.Count == 0 ? C.Rights.Type.Function : C.Rights.Type.Group, level, user.Join(" ", user.Dictionary[127], user.InDoubleQuotes(user.Translate(cat["name"]), true)));
                            r.rights(sb, C.CategoryInfo.LoadRights((int)cat["id"], conn), groups, user);
                            r.tr2(sb);
                        }

                        level++;

                        foreach (DataRow dr2 in viewpages.Rows)
                        {
                            dt4 = C.ViewFieldInfo.Get((int)dr2["id"], true, user, conn);

                            r.tr(sb, dt4.Rows.Count == 0 ? C.Rights.Type.Function : C.Rights.Type.Group, level, user.Join(" ", user.Dictionary[1038], user.InDoubleQuotes(user.Translate(dr2["name"]), true)));
                            r.rights(sb, C.ViewPageInfo.LoadRights((int)dr2["id"], conn), groups, user);
                            r.tr2(sb);
                            level++;

                            foreach (DataRow dr3 in dt4.Rows)
                            {
                                string name = dr3["type"].ToString() != "Title" && dr3["type"].ToString() != "Tab" ? "name" : "def";
                                bool bold = dr3["type"].ToString() == "Tab";

                                r.tr(sb, C.Rights.Type.Function, level, user.Join(" ", dr3["type"], dr3[name].ToString().Length == 0 ? "" : "(" + user.Translate(dr3[name]) + ")"), bold, bold);
                                r.rights(sb, C.ViewFieldInfo.LoadRights((int)dr3["id"], conn), groups, user, bold, bold);
                                r.tr2(sb);
                            }

                            level--;
                            dt4.Dispose(); dt4 = null;
                        }

                        level--;
                        // This undoes the extra level++ taken only for named categories; without
                        // it the indent would drift after each category.
                        if ((int)cat["id"] != 0) // not noncategories;
                        {
                            level--; // categories;
                        }

                        viewpages.Dispose(); viewpages = null;
                    }
                    level--;
                    categories.Dispose(); categories = null;
                }
            }

            // The group summary is appended after every app tree and inside the same table, before
            // the closing tag.
            r.Summary_Groups(sb, true, user, conn);
            
            sb.Append("</table>");
            l.Text = sb.ToString();
            dt.Dispose(); dt = null;
            f.Dispose(); f = null;

            conn.Close();
            conn.Dispose();

            DomLib.Setup(this.Page);
        }
  
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            user = C.User.Current;
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }
}
