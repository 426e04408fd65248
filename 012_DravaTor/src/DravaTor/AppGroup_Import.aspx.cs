/*
 * Builds the administrator page that uploads an exported file and imports it into the active
 * portal. On first load it sets checkbox captions, links the wait display and a resize to the
 * upload button, and switches the form to multipart/form-data. The upload handler saves the posted
 * file to a temporary path and builds an Import that treats the file as zip when its extension is
 * ".zip". It then runs Execute with the owner, history, rights and links options, refreshes the
 * opener's header and calls Client.Close. Failures leave the page open with a message in
 * lblMessage.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
public class AppGroup_Import : System.Web.UI.Page
{
 protected HtmlTable Table1;
 protected CheckBox chbOwner;
 protected HtmlGenericControl lblSelect;
 protected Label lblMessage;
 protected Literal lTitle;
 protected Table HeaderTable;
 protected Label lblHeaderJavaScript;
 protected HtmlTable Table2;
 protected Label lblWait;
 protected HtmlTable Table4;
 protected HtmlGenericControl lblOptions;
 protected CheckBox chbHistory;
 protected HtmlInputFile file;
 protected Literal lUpload;
 protected Button btUpload;
 protected CheckBox chbRights;
 protected CheckBox chbLinks;
 protected Literal lJavaScript;
 protected HtmlInputHidden hfHeader;

 protected override object LoadPageStateFromPersistenceMedium()
 {
  return DravaTor.Web.ViewState.Decompress(Page);
 }
 protected override void SavePageStateToPersistenceMedium(object viewState)
 {
  DravaTor.Web.ViewState.Compress(Page, viewState);
 }

 private User user;

  private void Page_Load(object sender, System.EventArgs e)
  {
   if (!user.AdministratorRights)
    Client.Close(Response);
   if (!Page.IsPostBack)
   {
    chbOwner.Text = user.Dictionary[434];
    chbHistory.Text = user.Dictionary[444];
    chbRights.Text = user.Dictionary[1101];
    chbLinks.Text = user.Dictionary[1167];

	Client.SetWaitButton(Table2, 5, file, lUpload, btUpload, lblWait, user);
	// The resize script is appended after the button's existing onclick, so the handler set by
	// SetWaitButton runs first.
	C.Controls.bt_OnClick(btUpload, btUpload.Attributes["onclick"] + Client.Resize(Table1));
    // Multipart encoding is needed for the file input's content to arrive in PostedFile.
    foreach (Control c in Page.Controls)
	 if (c is HtmlForm)
	 {
  	  HtmlForm form = (HtmlForm)c;
      form.Enctype="multipart/form-data";
	 }
   }
   lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[442], user);
   C.Controls.Fill(lblOptions, user.Dictionary[705]);
   C.Controls.Fill(lblSelect, user.Dictionary[853], file);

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
  InitializeComponent();
  base.OnInit(e);

  user = C.User.Current;
  C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[1] {user.Dictionary[385] }, new HtmlTable[1] {Table2});
 }

 private void InitializeComponent()
 {
  this.btUpload.Click += new EventHandler(this.btUpload_Click);
  this.Load += new System.EventHandler(this.Page_Load);
 }

 private void btUpload_Click(object sender, System.EventArgs e)
 {
  // Rights are checked again on the click, and the click is also refused while Sys.Demo is set.
  if (!user.AdministratorRights || Sys.Demo)
   Client.Close(Response);
  // A missing or zero-length upload shows an error and returns without creating a temporary file.
  if (file.PostedFile != null && file.PostedFile.ContentLength != 0)
   {
    string temppath = Path.GetTempFileName();
    file.PostedFile.SaveAs(temppath);
    try
    {
   	 // The extension test is an exact, case-sensitive match, so ".ZIP" is not treated as zip.
   	 Import import = new Import(temppath, Path.GetExtension(file.PostedFile.FileName) == ".zip", true, user, user.Dictionary);
 	 DbConnection conn = new DbConnection(Conn.ConnectionString);
 	 conn.Open();
 	 try
 	 {
	  import.Execute(Sys.ActivePortal, 0, chbOwner.Checked ? user : null, chbHistory.Checked, chbRights.Checked, chbLinks.Checked, false, System.Config.RootPath, Sys.Developer, conn);
 	 }
 	 catch (Exception exc)
 	 {
 	  throw exc;
 	 }
 	 finally
 	 {
 	  import.Dispose();
 	  // The finally block disposes the import and closes the connection whether Execute returns or
 	  // throws.
 	  conn.Close();
 	  conn.Dispose();
 	 }
     // The opener is refreshed only when Execute returned without an exception.
     Client.RefreshOpener(Response, "header");
    }
    catch (Exception exc)
    {
     // Messages beginning with "IMPORT" go straight into the label as formatted text; all others
     // go through Client.Error.
     if (exc.Message.StartsWith("IMPORT"))
      lblMessage.Text = user.FormatPlainText(exc.Message);
     else
      Client.Error(Page, exc.Message, lblMessage);
     // Returning here skips Client.Close, so the page stays open and the message can be read.
     return;
    }
   }
   else
   {
    Client.Error(Page, user.Dictionary[480], lblMessage);
    return;
   }
  Client.Close(Response);
 }
}
}
