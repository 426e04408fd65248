/*
 * Builds the administrator page that exports selected application groups as a downloadable file.
 * On first load it sets captions, drops system groups whose company column is not 2, binds the
 * rest to a checkbox list and preselects the group from the query string. On every request it
 * rebuilds the title, the section labels and a client script whose lo function marks the document
 * ready and resizes Table1. The export button gathers the checked values, runs AppExport.AppGroup
 * on an open connection and hands the returned string to Attachment.Flush under a chosen file
 * name.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
public class AppGroup_Export : System.Web.UI.Page
{
 protected HtmlTable Table1;
 protected Label lblWait;
 protected CheckBox chbFiles;
 protected CheckBox chbData;
 protected Literal lTitle;
 protected Table HeaderTable;
 protected HtmlTable ToolbarTable;
 protected Label lblHeaderJavaScript;
 protected HtmlInputHidden hfHeader;
 protected Button btExport;
 protected HtmlGenericControl lblOptions;
 protected HtmlGenericControl lblAppGroups;
 protected CheckBoxList chb;
 protected Label lblMessage;
 protected CheckBox chbExportAsDemo;
 protected Literal l;
 protected Literal lJavaScript;
 protected HtmlTable Table2;

 /// <summary>
 /// View state is read back through Decompress, which pairs with Compress in the save override
 /// below, so the two must change together.
 /// </summary>
 protected override object LoadPageStateFromPersistenceMedium()
 {
  return DravaTor.Web.ViewState.Decompress(Page);
 }
 protected override void SavePageStateToPersistenceMedium(object viewState)
 {
  DravaTor.Web.ViewState.Compress(Page, viewState);
 }

 /// <summary>
 /// Assigned in OnInit from C.User.Current, so it is set before Page_Load and the click handler
 /// read it.
 /// </summary>
 private User user;

  private void Page_Load(object sender, System.EventArgs e)
  {
   if (!user.AdministratorRights)
    Client.Close(Response);
   if (!Page.IsPostBack)
   {
    chbData.Text = user.Dictionary[447];
    // The client-side script keeps the files checkbox usable only while the data checkbox is
    // checked; unchecking data sets chbFiles.disabled to true.
    chbData.Attributes["onclick"] = Client.ID(chbFiles) + ".disabled = !this.checked;";
    chbFiles.Text = user.Dictionary[446];
    btExport.Text = user.Dictionary[332];
    Client.SetWaitButton(ToolbarTable, 0, btExport, lblWait, user);
    DataTable dt = AppGroupInfo.Get(user, null);
    // Removing a row moves the later rows down one place, so i is stepped back to test the same
    // index again.
    for (int i = 0; i < dt.Rows.Count; i++)
     if (Parser.ToBool(dt.Rows[i]["system"]) && Parser.ToInt32(dt.Rows[i]["company"]) != 2)
     {
      dt.Rows.RemoveAt(i);
      i--;
     }
    chb.DataSource = dt;
    chb.DataBind();
    // Binding makes one item per remaining row in the same order, so item i and row i describe the
    // same group.
    for (int i = 0; i < chb.Items.Count; i++)
     if (dt.Rows[i]["id"].ToString() == QS.AppGroup.ToString())
      chb.Items[i].Selected = true;
    // The assignment shows row 4 only when Sys.Developer is true, and the demo captions are filled
    // only in that case.
    if (Table2.Rows[4].Visible = Sys.Developer)
    {
     chbExportAsDemo.Text = user.Dictionary[336];
	 l.Text = user.Dictionary[337];
    }
    dt.Dispose();
    dt = null;
   }
   // Runs on postbacks too, so the title and labels are rebuilt on every request.
   lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[334], user);
   C.Controls.Fill(lblAppGroups, user.Dictionary[68]);
   C.Controls.Fill(lblOptions, user.Dictionary[705]);

// JavaScript1 and JavaScript2 wrap the lo function, so the appends must stay between those two
// calls.
System.Text.StringBuilder sb = new System.Text.StringBuilder();
Client.JavaScript1(sb);
sb.Append("function lo() { docready = true; ");
sb.Append(Client.Resize(Table1));
sb.Append(" }");
Client.JavaScript2(sb);
lJavaScript.Text = sb.ToString();

	DomLib.Setup(Page);
  }

 protected override void OnInit(EventArgs e)
 {
  // Handlers are wired before base.OnInit, and user is read afterwards but still before Load
  // fires.
  InitializeComponent();
  base.OnInit(e);

  user = C.User.Current;
  C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[1] {user.Dictionary[385] }, new HtmlTable[1] {Table2});
 }

 private void InitializeComponent()
 {
  this.btExport.Click += new EventHandler(this.btExport_Click);
  this.Load += new System.EventHandler(this.Page_Load);
 }

 private void btExport_Click(object sender, System.EventArgs e)
 {
  System.Collections.ArrayList aList = new System.Collections.ArrayList();
  for (int i = 0; i < chb.Items.Count; i++)
   if (chb.Items[i].Selected)
     aList.Add(chb.Items[i].Value);
  // With nothing selected the error is shown and no connection is opened.
  if (aList.Count == 0)
  {
   Client.Error(Page, user.Dictionary[847], lblMessage);
   return;
  }

  DbConnection conn = new DbConnection(Conn.ConnectionString);
  conn.Open();
  AppGroupInfo appgroupinfo = new AppGroupInfo(QS.AppGroup, conn);
  DataSet ds;
  string result = AppExport.AppGroup(aList, chbData.Checked, chbFiles.Checked, false, chbExportAsDemo.Checked, System.Config.RootPath, user.Language, Sys.Language, out ds, conn);
  foreach (DataTable dt in ds.Tables)
   dt.Dispose();
  ds.Dispose();
  ds = null;

  // A demo export is named "Demo", then Sys.Language, then ".zip"; any other export uses the
  // translated name of the query-string group plus ".ngg", even when several groups are selected.
  Attachment.Flush(Page, result, chbExportAsDemo.Checked ? "Demo" + Sys.Language + ".zip" : user.Translate(appgroupinfo.Name) + ".ngg", conn);
 }
}
}
