/*
 * Renders the start page of an e-learning course. Page_Load checks the licence and opens one
 * database connection. It then loads the course row, its lessons, pages, tests, questions and
 * settings, and passes them to the static Eval. Eval fills the page's literals, buttons, links and
 * images. Eval turns file and image columns into download links, expands configured detail lines
 * against the course row and each lesson row into HTML tables, and adds one header item per
 * lesson. An export flag makes Eval link to numbered static HTML files instead of aspx pages.
 * Page_Load disposes every table, view and the connection after Eval returns.
 */
namespace DravaTor.Elearning
{
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor;
using DravaTor.C;
using DravaTor.C.Moduls;
using Client = DravaTor.C.Client;
using Html = DravaTor.C.Html;


public class Default : Page
{
    protected Button btBack;
    protected Button btCourse;
    protected Literal style;
    protected Literal images;
    protected HtmlGenericControl footer;
    protected Literal content;
    protected HtmlImage imCourse;
    protected HtmlImage imBack;
    protected HtmlAnchor hl1;
    protected HtmlAnchor hl2;
    protected Literal onload;
    protected Literal header;
    /// <summary>
    /// Set in OnInit before the Load handler is attached, so Page_Load and Eval can use it without
    /// a null check.
    /// </summary>
    User user;

    void Page_Load(object sender, EventArgs e)
    {
        // Response.Redirect(string) ends the response, so nothing below runs for an unlicensed
        // installation.
        if (!Elearning.Licence) Response.Redirect("Licences.aspx");
        int style = Sys.Elearning;
        this.style.Text = Elearning.Style(style, "");
        int appgroup = QS.AppGroup;
        int viewpage = QS.ViewPage;
        int course = Elearning.QS_Course;
        // For non-administrators, registers a script for the parent frame's menu. If the menu URL
        // contains "course=<id>&", the menu reloads Apps.aspx with the appgroup and viewpage read
        // from that URL and an empty refresh parameter.
        if (!user.AdministratorRights) Page.RegisterClientScriptBlock("Navigator", Client.JavaScript(Client.Try("var s = 'course=" + course + "&', url = parent.menu.location.toString(); if (url.indexOf(s) != -1) parent.menu.location = '../Apps.aspx?appgroup=' + queryString('appgroup', url) + '&viewpage=' + queryString('viewpage', url) + '&refresh=';")));
        DbConnection conn = new DbConnection(Conn.ConnectionString);
        conn.Open();
        conn.Register(null, null, Page, null, user);
        DataTable data = Data.Get("SELECT * FROM ng_elkurz WHERE id = " + course, conn);
        // With no matching course row, the code releases everything opened so far and redirects.
        // The redirect ends the request, so Eval never reads data.Rows[0] from an empty table.
        if (data.Rows.Count == 0)
        {
            data.Dispose();
            data = null;
            conn.Close();
            conn.Dispose();
            Response.Redirect("../Deleted.aspx");
        }
        // Eval reuses btCourse.Enabled as the switch for every lesson link and for the start
        // button.
        btCourse.Enabled = Elearning.IsMyCourse(course, user, conn);
        // Lessons are ordered by ng_lekce, and Eval keeps this order for both the lesson detail
        // tables and the header items.
        DataTable lessons = Data.Get("SELECT * FROM ng_ellekce WHERE pid = " + course + " ORDER BY ng_lekce", conn);
        DataView pages = Elearning.Pages(course, conn);
        DataView tests = Elearning.Tests(course, conn);
        DataView questions = Elearning.Questions(course, conn);
        DbRow settings = Elearning.Settings(conn);
        // The XML config is loaded only when there is no settings row. Eval reads its detail
        // templates from whichever of the two is non-null.
        XmlConfig config = settings == null ? Elearning.GetConfig() : null;
        // Export is false, so links use the "../" prefix and aspx URLs, and no export directory
        // list is passed.
        Eval(false, appgroup, viewpage, course, style, settings, config, data, lessons, pages, tests, questions, header, content, images, hl1, imBack, btBack, hl2, imCourse, btCourse, footer, null, user, conn);
        if (config != null)
        {
            config.Dispose();
            config = null;
        }
        data.Dispose();
        data = null;
        lessons.Dispose();
        lessons = null;
        // Each view's Table is disposed together with the view, so the backing tables are released
        // too.
        pages.Table.Dispose();
        pages.Dispose();
        pages = null;
        tests.Table.Dispose();
        tests.Dispose();
        tests = null;
        questions.Table.Dispose();
        questions.Dispose();
        questions = null;
        conn.Close();
        conn.Dispose();
        onload.Text = Elearning.OnLoad(style);
        DomLib.Setup(Page);
    }

    /// <summary>
    /// Renders the course page into the given controls. The caller keeps ownership of all tables
    /// and views. data must hold at least one row, and config must be non-null when settings is
    /// null. questions may be null, but pages and tests are not checked. The data and lessons
    /// tables are changed in place: their file columns end up holding HTML strings.
    /// </summary>
    internal static void Eval(
        bool export,
        int appgroup,
        int viewpage,
        int course,
        int style,
        DbRow settings,
        XmlConfig config,
        DataTable data,
        DataTable lessons,
        DataView pages,
        DataView tests,
        DataView questions,
        Literal header,
        Literal content,
        Literal images,
        HtmlAnchor hl1,
        HtmlImage imBack,
        Button btBack,
        HtmlAnchor hl2,
        HtmlImage imCourse,
        Button btCourse,
        HtmlGenericControl footer,
        ArrayList exportDirs,
        User user,
        DbConnection conn)
    {
        // In export mode the prefix is empty, so image and link paths become relative to the
        // exported file.
        string prefix = export ? "" : "../";
        string title;
        string s2;
        int i;
        // The page title formats a dictionary entry with the course name from the first course
        // row.
        title = user.Format(user.Dictionary[1054], data.Rows[0]["ng_kurz"]);
        StringBuilder course_d = new StringBuilder();
        StringBuilder l = new StringBuilder();
        StringBuilder js = new StringBuilder();
        // js is opened here, collects script from every HeaderItem and Image call, and is closed
        // at the end before going into images.Text.
        Client.JavaScript1(js);
        // t lists the database names of the course form's File and Image columns.
        DataTable t = Data.Get("SELECT dbname FROM scolumns WHERE form = " + Data.FormId("ng_elkurz", conn) + " AND (type = 'File' OR type = 'Image')", conn);
        foreach (DataRow r in t.Rows)
        {
            // Each such column is swapped for a fresh "x" column with a copy of its values, and
            // the copy takes over the name. The new column is untyped, so it can hold the HTML
            // link that replaces the numeric file id below.
            data.Columns.Add("x");
            foreach (DataRow r2 in data.Rows) r2["x"] = r2[r[0].ToString()];
            data.Columns.Remove(r[0].ToString());
            data.Columns["x"].ColumnName = r[0].ToString();
        }
        foreach (DataRow r in data.Rows)
            foreach (DataRow r2 in t.Rows)
            {
                // A file id of zero becomes an empty string. Otherwise Elearning.Info is asked for
                // the file's details.
                int fileid = Parser.ToInt32(r[r2[0].ToString()]);
                if (fileid == 0)
                {
                    r[r2[0].ToString()] = "";
                    continue;
                }
                // A null result also becomes empty text. Otherwise element 2 is the href and
                // element 0, HTML-encoded, is the link text.
                string[] i2 = Elearning.Info(fileid, prefix, exportDirs, conn);
                if (i2 == null)
                {
                    r[r2[0].ToString()] = "";
                    continue;
                }
                StringBuilder l2 = new StringBuilder();
                l2.Append("<a href=\"");
                l2.Append(i2[2]);
                l2.Append("\" class=\"lf\" target=\"_blank\">");
                l2.Append(Html.Encode(i2[0]));
                l2.Append("</a>");
                r[r2[0].ToString()] = l2.ToString();
            }
        string[] detail;
        // Course detail lines come from the config entry "coursedetails", or from the settings
        // field trimmed and split on newlines.
        if (settings == null)
            detail = config["coursedetails", 0];
        else
            detail = settings["ng_vychozipopiskurzu"].ToString().Trim().Split('\n');
        foreach (string s in detail)
        {
            // A line with a colon becomes a label/value row. The text before the first colon is
            // translated as the label, and the rest is evaluated by StringAnalyzer against the
            // course row. For example, "A: B" gives the label Translate("A") and the evaluated
            // "B". A line without a colon fills both columns.
            if ((i = s.IndexOf(':')) != -1)
            {
                l.Append("<tr><td align=\"right\" valign=\"top\">");
                l.Append("<nobr>");
                l.Append(user.Translate(s.Substring(0,i).Trim()));
                l.Append("</nobr>");
                l.Append("</td><td width=\"100%\" valign=\"top\" style=\"padding-left:10px\">");
                s2 = s.Substring(i + 1).Trim();
                StringAnalyzer.Eval(ref s2, data, null, null, null, null, false, false, user, conn);
                l.Append(s2);
                l.Append("</td></tr>");
            }
            else
            {
                l.Append("<tr><td width=\"100%\" valign=\"top\" colspan=\"2\">");
                s2 = s;
                StringAnalyzer.Eval(ref s2, data, null, null, null, null, false, false, user, conn);
                l.Append(s2);
                l.Append("</td></tr>");
            }
        }
        // The course table is emitted only if at least one detail line was produced. The 1x1
        // spacer images give the label column a width of 120 pixels.
        if (l.Length != 0)
        {
            course_d.Append("<table cellSpacing=\"0\" cellPadding=\"0\">");
            course_d.Append("<tr><td><img src=\"");
            course_d.Append(prefix);
            course_d.Append("Images/1x1.gif\" width=\"120\" height=\"1\"></td><td><img src=\"");
            course_d.Append(prefix);
            course_d.Append("Images/1x1.gif\" width=\"1\" height=\"1\"></td></tr>");
            course_d.Append(l);
            course_d.Append("</table>");
        }
        StringBuilder s3 = new StringBuilder();
        s3.Append(Elearning.HeaderStart(style));
        // The header always starts with an Introduction item without a link.
        s3.Append(Elearning.HeaderItem(style, prefix, null, "Introduction", user.Dictionary[476], true, js, user));
        t = Data.Get("SELECT dbname FROM scolumns WHERE form = " + Data.FormId("ng_ellekce", conn) + " AND (type = 'File' OR type = 'Image')", conn);
        foreach (DataRow r in t.Rows)
        {
            lessons.Columns.Add("x");
            foreach (DataRow r2 in lessons.Rows) r2["x"] = r2[r[0].ToString()];
            lessons.Columns.Remove(r[0].ToString());
            lessons.Columns["x"].ColumnName = r[0].ToString();
        }
        foreach (DataRow r in lessons.Rows)
        {
            // Filtering both views to the current lesson number makes their Count values below
            // describe this lesson only.
            pages.RowFilter = "lesson = " + (int)r["ng_lekce"];
            if (questions != null) questions.RowFilter = "lesson = " + ParserSql.ToString(((int)r["ng_lekce"]).ToString());
            foreach (DataRow r2 in t.Rows)
            {
                int fileid = Parser.ToInt32(r[r2[0].ToString()]);
                if (fileid == 0)
                {
                    r[r2[0].ToString()] = "";
                    continue;
                }
                string[] i2 = Elearning.Info(fileid, prefix, exportDirs, conn);
                if (i2 == null)
                {
                    r[r2[0].ToString()] = "";
                    continue;
                }
                StringBuilder l2 = new StringBuilder();
                l2.Append("<a href=\"");
                l2.Append(i2[2]);
                l2.Append("\" class=\"lf\" target=\"_blank\">");
                l2.Append(Html.Encode(i2[0]));
                l2.Append("</a>");
                r[r2[0].ToString()] = l2.ToString();
            }
            // data now points to a one-row clone holding just this lesson, so lesson templates
            // evaluate against it. Only the parameter is reassigned; the caller's course table
            // stays as it was.
            data = lessons.Clone();
            data.Rows.Add(r.ItemArray);
            l = new StringBuilder();
            if (settings == null)
                detail = config["lessondetails", 0];
            else
                detail = settings["ng_vychozipopislekce"].ToString().Trim().Split('\n');
            // Unlike course lines, lesson lines without a colon are skipped.
            for (int n = 0; n < detail.Length; n++)
            {
                string s = detail[n];
                if ((i = s.IndexOf(':')) != -1)
                {
                    l.Append("<tr><td align=\"right\" vAlign=\"top\">");
                    l.Append("<nobr>");
                    l.Append(user.Translate(s.Substring(0,i).Trim()));
                    l.Append("</nobr>");
                    l.Append("</td><td width=\"100%\" vAlign=\"top\" style=\"padding-left:10px\">");
                    s2 = s.Substring(i + 1).Trim();
                    StringAnalyzer.Eval(ref s2, data, null, null, null, null, false, false, user, conn);
                    while (s2.EndsWith(", ")) s2 = s2.Substring(0, s2.Length - 2);
                    // Only the value of the first line becomes a link, and only for an enabled
                    // course whose lesson has pages or questions. The target is Course.aspx when
                    // there are pages, otherwise Test.aspx, or the lesson's "00.html" when
                    // exporting. If the value holds markup, only the text before the first '<' is
                    // wrapped. For example, "Intro <i>x</i>" becomes a link on "Intro", then a
                    // space and "<i>x</i>".
                    if (n == 0 && btCourse.Enabled && (pages.Count != 0 || questions != null && questions.Count != 0))
                    {
                        string url0 = "<a href=\"" + (!export ? (pages.Count != 0 ? "Course" : "Test") + ".aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + (int)r["ng_lekce"] : Parser.FormatInt32((int)r["ng_lekce"]) + "/00.html") + "\" class=\"lf\" onclick=\"jsWait();\">";
                        if ((i = s2.IndexOf('<')) == -1)
                            s2 = url0 + s2 + "</a>";
                        else
                            s2 = url0 + s2.Substring(0, i).Trim() + "</a> " + s2.Substring(i);
                    }
                    l.Append(s2);
                    l.Append("</td></tr>");
                }
            }
            // Configures the start button at most once, for the first qualifying lesson, because
            // it is made visible right away.
            if (btCourse.Enabled && (pages.Count != 0 || questions != null && questions.Count != 0))
            {
                if (!btCourse.Visible)
                {
                    // The online link adds page=0 when the lesson has pages.
                    string href = !export ? (pages.Count != 0 ? "Course" : "Test") + ".aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + (int)r["ng_lekce"] + (pages.Count != 0 ? "&page=0" : "") : Parser.FormatInt32((int)r["ng_lekce"]) + "/00.html";
                    btCourse.Visible = true;
                    btCourse.Text = user.Dictionary[812];
                    btCourse.Attributes["onclick"] = "return jsWait('" + href + "');";
                }
            }
            if (l.Length != 0)
            {
                course_d.Append("<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" style=\"margin-top: 16px\">");
                course_d.Append("<tr><td><img src=\"");
                course_d.Append(prefix);
                course_d.Append("Images/1x1.gif\" width=\"120\" height=\"1\"></td><td><img src=\"");
                course_d.Append(prefix);
                course_d.Append("Images/1x1.gif\" width=\"1\" height=\"1\"></td></tr>");
                course_d.Append("<tr><td colspan=\"2\" style=\"padding-bottom: 4px\"><b>");
                // The heading is the dictionary word plus the lesson number for lessons with pages
                // or without questions. Question-only lessons take one of two dictionary entries,
                // chosen by whether the course has exactly one test.
                course_d.Append(pages.Count != 0 || questions == null || questions.Count == 0 ? user.Join(" ", user.Dictionary[523], (int)r["ng_lekce"]) : user.Dictionary[tests.Count == 1 ? 970 : 107]);
                course_d.Append("</b></td></tr>");
                course_d.Append(l);
                course_d.Append("</table>");
            }
            s3.Append(Elearning.HeaderSeparator(style, prefix, export));
            if (export)
            {
                // The export header links to the lesson's "00.html". Its image key is "Test" or
                // "BigTest" for question-only lessons, and otherwise "l" plus the formatted lesson
                // number.
                s3.Append(Elearning.HeaderItem(style, prefix, btCourse.Enabled && (pages.Count != 0 || questions != null && questions.Count != 0) ? Parser.FormatInt32((int)r["ng_lekce"]) + "/00.html" : null, pages.Count == 0 && questions != null && questions.Count != 0 ? (tests.Count == 1 ? "Test" : "BigTest") : "l" + Parser.FormatInt32((int)r["ng_lekce"]), pages.Count != 0 || questions == null || questions.Count == 0 ? user.Join(" ", user.Dictionary[523], (int)r["ng_lekce"]) : user.Dictionary[tests.Count == 1 ? 970 : 107], false, js, user));
            }
            else
            {
                // The online header item has no link when the course is not enabled or the lesson
                // has neither pages nor questions.
                s3.Append(Elearning.HeaderItem(style, prefix, !btCourse.Enabled || pages.Count == 0 && (questions == null || questions.Count == 0) ? null : (pages.Count != 0 ? "Course" : "Test") + ".aspx?appgroup=" + appgroup + "&viewpage=" + viewpage + "&course=" + course + "&lesson=" + (int)r["ng_lekce"], pages.Count == 0 && questions != null && questions.Count != 0 ? (tests.Count == 1 ? "Test" : "BigTest") : "l" + Parser.FormatInt32((int)r["ng_lekce"]), pages.Count != 0 || questions == null || questions.Count == 0 ? user.Join(" ", user.Dictionary[523], (int)r["ng_lekce"]) : user.Dictionary[tests.Count == 1 ? 970 : 107], false, js, user));
            }
        }
        s3.Append(Elearning.HeaderEnd(style, prefix));
        header.Text = s3.ToString();
        // The back button shows only when appgroup or viewpage is non-zero. It returns to
        // Portlets.aspx if appgroup is set, otherwise to ViewPage.aspx, always via "../"
        // regardless of export.
        if ((btBack.Visible = appgroup != 0 || viewpage != 0))
        {
            btBack.Text = user.Join(" ", user.Dictionary[95], user.Dictionary[600]);
            btBack.Attributes["onclick"] = "return jsWait('../" + (appgroup != 0 ? "Portlets.aspx?appgroup=" + appgroup : "ViewPage.aspx?viewpage=" + viewpage) + "');";
        }
        // The detail tables built above are wrapped between the two content fragments for this
        // style.
        content.Text = Elearning.Content1(style, "E-Learning", title, 0) + course_d.ToString() + Elearning.Content2(style, prefix);
        string[] myLessons = new string[] { "MyCourses", "RunCourse" };
        // In style 0, the image links hl1 and hl2 take over the buttons' onclick and text, and the
        // buttons are hidden with display:none. Other styles hide the footer instead.
        if (style == 0)
        {
            if (btBack.Visible)
            {
                hl1.HRef = "javascript:";
                hl1.Attributes["onclick"] = btBack.Attributes["onclick"];
                hl1.Title = btBack.Text;
                Elearning.Image(imBack, myLessons[0], prefix, true, false, js, user);
            }
            else
                imBack.Src = prefix + "Images/Elearning/Previous.png";
            hl2.HRef = "javascript:";
            hl2.Attributes["onclick"] = btCourse.Attributes["onclick"];
            hl2.Title = btCourse.Text;
            Elearning.Image(imCourse, myLessons[1], prefix, true, false, js, user);
            btBack.Style["display"] = btCourse.Style["display"] = "none";
        }
        else
            footer.Visible = false;
        // Closes the script opened at the start, after every image and header call has added to
        // it.
        Client.JavaScript2(js);
        images.Text = js.ToString();
    }

    /// <summary>
    /// InitializeComponent attaches the Load handler before base.OnInit runs, and the current user
    /// is resolved here so it is ready before Load fires.
    /// </summary>
    override protected void OnInit(EventArgs e)
    {
        InitializeComponent();
        base.OnInit(e);
        user = DravaTor.C.User.Current;
    }

    private void InitializeComponent()
    {
        Load += new EventHandler(Page_Load);
    }
}
}
