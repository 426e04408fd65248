/*
 * Renders an administrator's overview page for one app, built from C.QS.App. It shows the app
 * tools, a back link to the app group, and, for apps of a type other than -1, the forms and
 * category/view-page sections. Non-administrators see none of the tables, and no database work is
 * done for them. On the first request without a refresh parameter, the main frame may be
 * redirected to the portlets of this app. OnInit sets the user before Page_Load reads it.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DravaTor.C;

namespace DravaTor
{
    public class App_Page : Page
    {
        protected HtmlTable Table1;
        protected Literal lJavaScript;
        protected Literal lApp;
        protected Literal lForms;
        protected Literal lImages;
        protected App_Tools t;
        protected App_Forms f;
        protected Literal lViewPages;
        protected HtmlTable Table2;
        protected HtmlTable Table3;
        protected HtmlTable MainTable;
        protected Literal lBack;
        protected App_Categories c;

        private C.User user;

        void Page_Load(object sender, EventArgs e)
        {
            // The tables keep no view state, so their content and visibility are set again on
            // every request.
            Table1.EnableViewState = Table2.EnableViewState = Table3.EnableViewState = false;

            Table1.Visible = Table2.Visible = Table3.Visible = user.AdministratorRights;

            if (Table1.Visible)
            {
                // Nothing assigns selectedTable in this method, so the client variable
                // selectedTable is written as null.
                string selectedTable = null;

                DbConnection conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();

                C.AppInfo cs = new C.AppInfo(C.QS.App, conn);

                // Adding refresh to the query string skips the redirect of the main frame to
                // Portlets.aspx, as does a postback.
                if (!Page.IsPostBack && Request.QueryString["refresh"] == null)
                {
                    C.Client.RedirectIfNeeded(Page, "main", "Portlets.aspx?appgroup=" + cs.AppGroup + "&app=" + cs.ID);
                }

                string appname = user.Translate(cs.Name);

                // Type -1 apps are labelled with Dictionary[867]; any other type gets
                // Dictionary[63] followed by the translated app name.
                lApp.Text = C.ToolTip.Title(cs.Type == -1 ? user.Dictionary[867] : user.Join(" ", user.Dictionary[63], appname), null, C.Client.ID(t.Tools), false);

                t.Fill(cs.ID, cs.Type, appname, null, null, null, user, conn);

                lBack.Text = C.Html.Back("Apps.aspx?appgroup=" + cs.AppGroupInfo.ID, user.Join("<br>", user.Dictionary[95], "<b>" + user.Translate(cs.AppGroupInfo.Name) + "</b>") + "...", user.Join(" ", user.Dictionary[96], user.Translate(cs.AppGroupInfo.Name)) + "...", user);

                // Type -1 apps show only the tools and the back link, because the forms and
                // view-page tables are hidden.
                if (cs.Type == -1)
                {
                    Table2.Visible = Table3.Visible = false;
                }
                else
                {
                    lForms.Text = C.ToolTip.Title(user.Dictionary[305], null, C.Client.ID(f.Tools), false);
                    f.Fill(cs.ID, null, null, user, conn);

                    lViewPages.Text = C.ToolTip.Title(user.Dictionary[1041], null, C.Client.ID(c.Tools), false);
                    c.Fill(cs.ID, null, null, null, user, conn);
                }

                StringBuilder sb = new StringBuilder();
                Client.JavaScript1(sb);
                // The image script is given the menu body back colour read from the database, so
                // it must run before the connection is closed.
                C.Client.Images(sb, false, false, CSS.MenuBodyBackColor_Hex(conn), false, user);
                C.Client.OnMouseWheel(sb);
                Client.JavaScript2(sb);

                lImages.Text = sb.ToString();
                lJavaScript.Text = Client.JavaScript("var selectedTable = " + (selectedTable == null ? "null" : C.Client.ID(selectedTable)) + ";");
                
                conn.Close();
                conn.Dispose();
            }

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
