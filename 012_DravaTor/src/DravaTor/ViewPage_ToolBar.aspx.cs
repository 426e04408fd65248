/*
 * Builds the administrator toolbar for one view page shown in a frame. On a first request without
 * a "refresh" key it may move the page into the "main" frame. Only users with administrator rights
 * see the tool tables. For them, Page_Load loads the view page's info over one database connection
 * and sets up the title tooltip, the edit link, the copy button, the back link, the placeholder
 * links that open ViewFields editors, and the client script. OnInit attaches the handlers and
 * reads the current user before Load runs, so Page_Load and btCopy_Click share that user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using DravaTor;
using C = DravaTor.C;
using DravaTor.C;

namespace DravaTor
{
  /// <summary>
  /// Code-behind whose protected fields are bound to the page's markup controls by ID, so renaming
  /// a field means renaming the control too.
  /// </summary>
  public class ViewPage_ToolBar : System.Web.UI.Page
  {
    protected HyperLink hlEdit;
    protected HtmlTable Table1;
    protected HyperLink hlSpace;
    protected HyperLink hlJavaScript;
    protected HyperLink hlHTML;
    protected HyperLink hlButton;
    protected HyperLink hlDataGrid;
    protected HtmlTable Table2;
    protected HyperLink hlRichText;
    protected HyperLink hlTextBox;
    protected Literal lJavaScript;
    protected HyperLink hlDataSet;
    protected HyperLink hlCalendar;
    protected HyperLink hlNews;
    protected HyperLink hlHistory;
    protected HyperLink hlChart;
    protected HtmlTable Table3;
    protected HyperLink hlTree;
    protected HyperLink hlEmail;
    protected HyperLink hlTimeTable;
    protected Label lblControls;
    protected HtmlTable MainTable;
    protected HyperLink hlPlanner;
    protected HyperLink hlTab;
    protected Literal lViewPage;
    protected ImageButton btCopy;
    protected Literal lBack;
    protected HtmlGenericControl div0;
    protected HtmlGenericControl div;
    protected HyperLink hlMap;
    protected HyperLink hlTitle;
    /// <summary>
    /// Set in OnInit from C.User.Current; Page_Load and btCopy_Click read it without a null check.
    /// </summary>
    private C.User user;

    /// <summary>
    /// View state is read back through the compressing ViewState helper, so it must stay paired
    /// with SavePageStateToPersistenceMedium, which writes it in that form.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium()
    {
      return DravaTor.Web.ViewState.Decompress(Page);
    }
    protected override void SavePageStateToPersistenceMedium(object viewState)
    {
      DravaTor.Web.ViewState.Compress(Page, viewState);
    }

    private void Page_Load(object sender, System.EventArgs e)
    {
      // Postbacks and requests carrying any "refresh" value skip the frame check; the redirect
      // target keeps the current viewpage query value.
      if (!Page.IsPostBack && (Request.QueryString["refresh"] == null))
      {
        C.Client.RedirectIfNeeded(Page, "main", "ViewPage.aspx?viewpage=" + C.QS.ViewPage); // Falls noch nicht erledigt, sorgt dafür, dass die Seite nicht im frame "toolbar", sondern im frame "main" aufgerufen wird
      }

      // ================================================================
      Table1.EnableViewState = Table2.EnableViewState = false; // không chuyển ViewState (quá lớn), vì 2 cái này chỉ dành cho người điều hành

      // ================================================================
      Table1.Visible = Table2.Visible = user.AdministratorRights; // Nur für Administratoren sichtbar
      // Non-administrators stop here, so no connection is opened, no link is wired and
      // DomLib.Setup is not called for them.
      if (!Table2.Visible) return;

      // ================================================================
      DbConnection conn = new DbConnection(C.Conn.ConnectionString);
      conn.Open();

      // All later links, tooltips and the back URL take their IDs and names from this one info
      // object.
      C.ViewPageInfo viewpageinfo = new C.ViewPageInfo(C.QS.ViewPage, conn);
      string title = user.Translate(viewpageinfo.Name); // Bereits hier stehen, für Tooltip wichtig
      // title0 is the display form, possibly wrapped in italics; the plain title is kept for the
      // copy confirmation text.
      string title0 = title;
      if (viewpageinfo.OnlyForPortlet) title0 = "<i>" + user.Join(" ", title, "(" + user.Dictionary[741] + ")") + "</i>"; // | Nur für Portlet

      // ----------------------------------------------------------------
      // lViewPage
      //
      lViewPage.Text = C.ToolTip.Title(user.Join(" ", user.Dictionary[1038], title0), null, C.Client.ID(div0), false);

      // ----------------------------------------------------------------
      // Table2: System-Seiten noch löschen und Kopieren verbieten
      //
      if (viewpageinfo.Type != 0) Table2.Visible = false; // Falls System-Seite, dann Tools ausblenden

      // ----------------------------------------------------------------
      // Menü-Kopfzeile bearbeiten
      //
      if (DomLib.IsIE56) hlEdit.ImageUrl = "Images/DataGrid/Customise.gif";
      // The tooltip shows dictionary text 588 together with the view page ID, so administrators
      // can tell pages with equal names apart.
      hlEdit.ToolTip = user.Join("", user.Join(" ", user.Dictionary[588], "ID " + viewpageinfo.ID), "..."); // Ansicht ...
      // The trailing " return false;" stops the browser from following the hyperlink's own URL, so
      // only the popup opens.
      hlEdit.Attributes["onclick"] = C.Client.Open("ViewPage_Modify.aspx?viewpage=" + viewpageinfo.ID) + " return false;";

      // The tooltip is set even when the button ends up disabled and faded below.
      btCopy.ToolTip = user.Dictionary[184];

      // Copying is off for system view pages and in demo mode; btCopy_Click checks demo mode again
      // on the server.
      bool button_copy_enable = !viewpageinfo.System && !C.Sys.Demo;
      btCopy.Enabled = button_copy_enable;
      // Dictionary text 188 is a format string whose placeholder receives the plain,
      // untranslated-markup title.
      if (button_copy_enable) C.Client.ConfirmClick(btCopy, string.Format(user.Dictionary[188], title), user); // Diese ... kopieren
      else
        if (DomLib.IsIE) btCopy.Style["filter"] = "alpha(opacity=20)";
        else btCopy.Style["opacity"] = "0.2";

      // ----------------------------------------------------------------
      // "Zurück-Link": <== zu App links
      //
      lBack.Text = C.Html.Back((C.Sys.Navigator == 0 ? "Apps.aspx?appgroup=" + viewpageinfo.AppInfo.AppGroupInfo.ID + "&app=" + viewpageinfo.AppInfo.ID + "&category=" + viewpageinfo.Category + "&type=viewpages" // altes Navigator
            : "App.aspx?app=" + viewpageinfo.AppInfo.ID + "&category=" + viewpageinfo.Category + "&type=viewpages"), // kurz: "zu App ..." App = kann aber auch Abruf oder Einstellungen sein
        user.Join("", user.Join("<br>", user.Dictionary[95], "<b>" + user.Translate(viewpageinfo.AppInfo.Name) + "</b>"), "..."), // Zu der App ....
        user.Join("", user.Join(" ", user.Dictionary[97], user.Translate(viewpageinfo.AppInfo.Name)), "..."), // Zu der App ....
        user);
      // ----------------------------------------------------------------
      // Tools
      //
      lblControls.Text = user.Dictionary[178];

      // Every placeholder link follows this pattern: the editor page opens with id=0 and the
      // current viewpage ID, wrapped by C.DragDrop.ddmi and opened through C.Client.Open. Adding a
      // field type means adding a control field and a matching pair of lines like these.
      hlTextBox.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/TextBox.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      // All placeholder links share tooltip text 1139.
      hlTextBox.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlTitle.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Title.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlTitle.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlTab.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Tab.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlTab.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlRichText.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/RichText.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlRichText.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlHistory.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/History.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlHistory.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlDataGrid.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/DataGrid.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlDataGrid.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlDataSet.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/DataSet.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlDataSet.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlCalendar.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Calendar.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlCalendar.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlTimeTable.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/TimeTable.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlTimeTable.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlPlanner.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Planner.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlPlanner.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlChart.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Chart.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlChart.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlMap.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Map.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlMap.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlNews.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/News.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlNews.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlTree.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Tree.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlTree.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlEmail.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Email.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlEmail.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlButton.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Button.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlButton.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlHTML.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/HTML.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlHTML.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      hlJavaScript.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/JavaScript.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlJavaScript.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      // Space is the last link wired; the Mail row visibility below depends on Table3's row order
      // in the markup.
      hlSpace.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("ViewFields/Space.aspx?id=0&viewpage=" + viewpageinfo.ID)) + " return false;";
      hlSpace.ToolTip = user.Dictionary[1139]; // Platzhalter einfügen

      // ----------------------------------------------------------------
      // Mail
      //
      Table3.Rows[14].Visible = C.Moduls.Mail.Licence; // Nur mit Mail-Lizenz

      // ----------------------------------------------------------------
      // JavaScript-Teil: Bilder und Mouse_Wheel schreiben
      //
      StringBuilder sb = new StringBuilder();
      // JavaScript1 and JavaScript2 bracket the script: the image and mouse-wheel parts are
      // written between them, and the whole string is emitted as raw text by lJavaScript.
      Client.JavaScript1(sb);
      // This call reads the menu background colour through conn, so it must run before the
      // connection is closed below.
      C.Client.Images(sb, false, true, CSS.MenuBodyBackColor_Hex(conn), false, user);
      DravaTor.C.Client.OnMouseWheel(sb);
      Client.JavaScript2(sb);
      lJavaScript.Text = sb.ToString();

      // ----------------------------------------------------------------
      // Allgemein
      //
      conn.Close();
      // The connection opened at the start is closed only here, at the end of the administrator
      // path.
      conn.Dispose();
      // Runs last, after every control on the page has been configured.
      DomLib.Setup(Page);
    }

    /// <summary>
    /// InitializeComponent attaches the Load and copy handlers before base.OnInit; user is read
    /// afterwards but still before any Load handler runs.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      InitializeComponent();
      base.OnInit(e);
      user = C.User.Current;
    }
    private void InitializeComponent()
    {
      btCopy.Click += new System.Web.UI.ImageClickEventHandler(btCopy_Click);
      Load += new System.EventHandler(Page_Load);
    }
    /// <summary>
    /// Rights and demo mode are checked again on the server because a disabled button does not stop
    /// a crafted postback. After copying, the toolbar reloads for the ID that Execute returns for
    /// the copy.
    /// </summary>
    private void btCopy_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        Response.Redirect("ViewPage_ToolBar.aspx?viewpage=" + new C.CopyViewPage().Execute(C.QS.ViewPage, user));
      }
    }
  }
}
