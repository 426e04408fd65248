/*
 * Keeps a page's horizontal and vertical scroll position and selected tab across requests.
 * InitScript picks the values from the query string, from saved per-user rows, or from one-shot
 * session entries, puts them into hidden fields, and registers client script. That script scrolls
 * the window on load and writes the live position back into the fields on every scroll. The Save_*
 * methods persist posted values per user and view page (susers_viewpages) or per form
 * (susers_tables), writing only the columns that changed. SaveToSession hands the field values to
 * the next InitScript call through the session.
 */
namespace DravaTor.C
{
    class Scroll
    {
        public static void InitScript(System.Web.UI.HtmlControls.HtmlInputHidden hfX, System.Web.UI.HtmlControls.HtmlInputHidden hfY, System.Web.UI.HtmlControls.HtmlInputHidden hfTab, ClientEvents events, int viewpage, User user, DbConnection conn)
        {
            string s;
            string x = System.Config.QueryString("sx"), y = System.Config.QueryString("sy"), tab = System.Config.QueryString("tab");

            // Saved values are loaded only for a real view page and only when the query string
            // gives neither sx nor sy. If no row is found, x and y stay null and tab keeps its
            // query value.
            if ((viewpage != 0) && (x == null) && (y == null))
            {
                DbCommand dc = new DbCommand("SELECT scrollx, scrolly, tab FROM susers_viewpages WHERE userid = " + user.ID + " AND viewpage = " + viewpage, conn);
                DbDataReader dr = dc.ExecuteReader();
                if (dr.Read())
                {
                    x = dr["scrollx"].ToString();
                    y = dr["scrolly"].ToString();
                    tab = dr["tab"].ToString();
                }
                dr.Close();
                dc.Dispose();
            }
            else
            {
                s = "ScrollX";
                if (System.Web.HttpContext.Current.Session[s] != null)
                {
                    x = System.Web.HttpContext.Current.Session[s].ToString();
                    // Each session entry is cleared after it is read, so a value stored by
                    // SaveToSession takes effect once and then overrides the query string only on
                    // that request.
                    System.Web.HttpContext.Current.Session[s] = null;
                }
                s = "ScrollY";
                if (System.Web.HttpContext.Current.Session[s] != null)
                {
                    y = System.Web.HttpContext.Current.Session[s].ToString();
                    System.Web.HttpContext.Current.Session[s] = null;
                }
                s = "Tab";
                if (System.Web.HttpContext.Current.Session[s] != null)
                {
                    tab = System.Web.HttpContext.Current.Session[s].ToString();
                    System.Web.HttpContext.Current.Session[s] = null;
                }
            }

            // Parser.ToInt32 turns missing or non-numeric input into the field's number, and hfTab
            // is optional here.
            hfX.Value = Parser.ToInt32(x).ToString();
            hfY.Value = Parser.ToInt32(y).ToString();
            if (hfTab != null) hfTab.Value = Parser.ToInt32(tab).ToString();

            // The 100 ms delay and the denyscroll flag both guard the restore, and a position of
            // 0,0 triggers no scroll at all.
            events.OnLoad.Append("if (!denyscroll) setTimeout(function() { var x = jsN(");
            events.OnLoad.Append(Client.ID(hfX));
            events.OnLoad.Append(".value), y = jsN(");
            events.OnLoad.Append(Client.ID(hfY));
            events.OnLoad.Append(".value); if (x > 0 || y > 0) window.scrollTo(x, y); }, 100);");
            // Every scroll copies the current offsets into the hidden fields, so the position is
            // posted back with the form.
            events.OnScroll.Append(Client.ID(hfX));
            events.OnScroll.Append(".value = scrollLeft2(); ");
            events.OnScroll.Append(Client.ID(hfY));
            events.OnScroll.Append(".value = scrollTop2();");
        }

        public static void Save_ViewPage(int x, int y, int tab, int viewpage, User user, DbConnection conn)
        {
            bool update_x, update_y, update_tab;
            int id;
            DbCommand dc = new DbCommand("SELECT id, scrollx, scrolly, tab FROM susers_viewpages WHERE userid = " + user.ID + " AND viewpage = " + viewpage, conn);
            DbDataReader dr = dc.ExecuteReader();

            // Existing row: only columns whose stored value differs are written. For example, with
            // stored 120/40/2 and input 120/300/2, only scrolly is set to 300, and with nothing
            // changed no write happens.
            if (dr.Read())
            {
                id = (int)dr["id"];
                update_x = (x != Parser.ToInt32(dr["scrollx"]));
                update_y = (y != Parser.ToInt32(dr["scrolly"]));
                update_tab = (tab != Parser.ToInt32(dr["tab"]));
                // The reader is closed before DataSaver, which is given the same command, runs its
                // save.
                dr.Close();
                if (update_x || update_y || update_tab)
                {
                    DataSaver ds = new DataSaver("susers_viewpages", id, dc);
                    if (update_x) ds.Add("scrollx", x);
                    if (update_y) ds.Add("scrolly", y);
                    if (update_tab) ds.Add("tab", tab);
                    ds.Execute();
                }
            }
            else
            {
                dr.Close();
                // With no row, id 0 is passed along with the userid and viewpage key columns plus
                // all three values.
                DataSaver ds = new DataSaver("susers_viewpages", 0, dc);
                ds.Add("userid", user.ID);
                ds.Add("viewpage", viewpage);
                ds.Add("scrollx", x);
                ds.Add("scrolly", y);
                ds.Add("tab", tab);
                ds.Execute();
            }
            dc.Dispose();
        }

        /// <summary>
        /// Tab-only variant, so a row it creates stores no scroll columns.
        /// </summary>
        public static void Save_ViewPage(int tab, int viewpage, User user, DbConnection conn)
        {
            bool update_tab;
            int id;
            DbCommand dc = new DbCommand("SELECT id, tab FROM susers_viewpages WHERE userid = " + user.ID + " AND viewpage = " + viewpage, conn);
            DbDataReader dr = dc.ExecuteReader();

            if (dr.Read())
            {
                id = (int)dr["id"];
                update_tab = (tab != Parser.ToInt32(dr["tab"]));
                dr.Close();
                if (update_tab)
                {
                    DataSaver ds = new DataSaver("susers_viewpages", id, dc);
                    ds.Add("tab", tab);
                    ds.Execute();
                }
            }
            else
            {
                dr.Close();
                DataSaver ds = new DataSaver("susers_viewpages", 0, dc);
                ds.Add("userid", user.ID);
                ds.Add("viewpage", viewpage);
                ds.Add("tab", tab);
                ds.Execute();
            }
            dc.Dispose();
        }

        /// <summary>
        /// Same compare-then-write logic as Save_ViewPage, but keyed by form in susers_tables.
        /// </summary>
        public static void Save_Form(int x, int y, int tab, int form, User user, DbConnection conn)
        {
            bool update_x, update_y, update_tab;
            int id;
            DbCommand dc = new DbCommand("SELECT id, scrollx, scrolly, tab FROM susers_tables WHERE userid = " + user.ID + " AND form = " + form, conn);
            DbDataReader dr = dc.ExecuteReader();

            if (dr.Read())
            {
                id = (int)dr["id"];
                update_x = (x != Parser.ToInt32(dr["scrollx"]));
                update_y = (y != Parser.ToInt32(dr["scrolly"]));
                update_tab = (tab != Parser.ToInt32(dr["tab"]));
                dr.Close();
                if (update_x || update_y || update_tab)
                {
                    DataSaver ds = new DataSaver("susers_tables", id, dc);
                    if (update_x) ds.Add("scrollx", x);
                    if (update_y) ds.Add("scrolly", y);
                    if (update_tab) ds.Add("tab", tab);
                    ds.Execute();
                }
            }
            else
            {
                dr.Close();
                DataSaver ds = new DataSaver("susers_tables", 0, dc);
                ds.Add("userid", user.ID);
                ds.Add("form", form);
                ds.Add("scrollx", x);
                ds.Add("scrolly", y);
                ds.Add("tab", tab);
                ds.Execute();
            }
            dc.Dispose();
        }

        /// <summary>
        /// Unlike InitScript, all three fields are read here, so hfTab must be supplied; the stored
        /// values are consumed by the session branch of InitScript.
        /// </summary>
        public static void SaveToSession(System.Web.UI.HtmlControls.HtmlInputHidden hfX, System.Web.UI.HtmlControls.HtmlInputHidden hfY, System.Web.UI.HtmlControls.HtmlInputHidden hfTab)
        {
            System.Web.HttpContext.Current.Session["ScrollX"] = hfX.Value;
            System.Web.HttpContext.Current.Session["ScrollY"] = hfY.Value;
            System.Web.HttpContext.Current.Session["Tab"] = hfTab.Value;
        }
    }
}
