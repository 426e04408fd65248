/*
 * Renders the administrator tools for one application entry in a list: an edit link, a copy button
 * and an export link, with a tooltip menu. The parent calls Fill with the application id and type;
 * type -1 marks a separator, whose edit link opens Separator_Modify and whose copy and export
 * controls are hidden. Both copy buttons call Copy, which exports the application and imports it
 * again into its own group, then redirects to the group's application list. Fill returns the
 * ClientID of AppTextTable when that entry is the one selected in the query string, and otherwise
 * returns null.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
public class App_Tools : System.Web.UI.UserControl
{
 /// <summary>
 /// Set in OnInit and used by Copy; Fill works with the user passed in as a parameter.
 /// </summary>
 private User user;

 private void Page_Load(object sender, EventArgs e)
 { }
 /// <summary>
 /// Gives the containing page access to div0.
 /// </summary>
 public HtmlGenericControl Tools
 {
  get
  {
   return div0;
  }
 }
 internal string Fill(int app, int type, string name, HtmlImage imAppPlus, HtmlTable AppTable, HtmlTable AppTextTable, User user, DbConnection conn)
 {
  // A null AppTable hides Table1, but the edit, copy and export controls are still prepared.
  if (AppTable == null)
   Table1.Visible = false;

  string s = null;
  if (user.AdministratorRights)
  {
   hl.Text = user.Dictionary[992];
   // The tooltip script is appended to the existing onclick, so the earlier handler still runs
   // first.
   t.Attributes["onclick"] = t.Attributes["onclick"] + ToolTip.OnClick(div, 0);

   if (type == -1)
   {
    if (DomLib.IsIE56)
     hlEdit.ImageUrl = "Images/DataGrid/Customise.gif";
    hlEdit.ToolTip = user.Join("", user.Dictionary[586], "...");
    hlEdit.Attributes["onclick"] = Client.Open("Separator_Modify.aspx?app=" + app) + " return false;";
   }
   else
   {
    if (DomLib.IsIE56)
     hlEdit.ImageUrl = "Images/DataGrid/Customise.gif";
    hlEdit.ToolTip = user.Join("", user.Dictionary[299], "...");
    hlEdit.Attributes["onclick"] = Client.Open("App_Modify.aspx?app=" + app) + " return false;";
   }
   // On IE a double-click runs the same script as a single click.
   if (DomLib.IsIE)
    hlEdit.Attributes["ondblclick"] = hlEdit.Attributes["onclick"];

   // Copy is shown for every type but -1 and enabled unless the app id is 1 or Sys.Demo is set.
   // For app 1 the button stays visible but is drawn at 20 percent opacity, through a filter on IE
   // and the opacity style elsewhere.
   if (btCopy.Visible = (type != -1))
   {
    btCopy.ToolTip = user.Dictionary[182];
    btCopy.CommandArgument = app.ToString();
    // ConfirmClick ties btCopy to btCopy2 and puts the application name into the confirmation
    // text.
    if (btCopy.Enabled = (app != 1 && !Sys.Demo))
	 Client.ConfirmClick(btCopy, btCopy2, string.Format(user.Dictionary[186], name), user);
    else
    {
	 if (DomLib.IsIE)
      btCopy.Style["filter"] = "alpha(opacity=20)";
	 else
 	  btCopy.Style["opacity"] = "0.2";
    }
   }

   AppInfo appinfo = new AppInfo(app, conn);
   if (hlExport.Visible = (type != -1))
   {
    hlExport.ToolTip = user.Dictionary[1129];
    // Sys.DenyExport disables the export link and dims it the same way as a disabled copy button.
    if (hlExport.Enabled = !Sys.DenyExport)
	 hlExport.Attributes["onclick"] = Client.Open("App_Export.aspx?app=" + app) + " return false;";
    else
    {
	 if (DomLib.IsIE)
      hlExport.Style["filter"] = "alpha(opacity=20)";
	 else
 	  hlExport.Style["opacity"] = "0.2";
    }
   }

   // The entry is expanded only when app equals QS.App and the query string's type is "app". It
   // then gets a shown AppTable, a minus icon and the "smi" class, and its text table's id is
   // returned.
   if (app == QS.App && Parser.ToString(Request.QueryString["type"]) == "app")
   {
    if (AppTable != null)
     C.Controls.SetDisplay(AppTable.Style, true);
    if (imAppPlus != null)
     imAppPlus.Src = "Images/Minus.gif";
    if (AppTextTable != null)
    {
     AppTextTable.Attributes["class"] = "smi";
     s = AppTextTable.ClientID;
    }
   }
  }
  else
   Table1.Visible = div.Visible = false;
  return s;
 }


                #region Web Form Designer generated code
                /// <summary>
                /// Code required for designer support - do not modify
                /// the contents of this method with the code editor.
                /// </summary>
                protected override void OnInit(EventArgs e)
                {
		                //
		                // CODEGEN: This call is required by the ASP.NET Web Form Designer.
						//
		                InitializeComponent();
		                base.OnInit(e);

 // Set after base.OnInit, before Load and the click events run.
 user = User.Current;
				}

				/// <summary>
				/// Required method for Designer support - do not modify
				/// the contents of this method with the code editor.
				/// </summary>
				private void InitializeComponent()
				{    
				 this.btCopy.Click += new ImageClickEventHandler(btCopy_Click);
				 this.btCopy2.Click += new EventHandler(btCopy2_Click);
				 this.Load += new EventHandler(Page_Load);
				}
				#endregion

 /// <summary>
 /// The image button and the confirmation button both call Copy, so the copy logic exists only
 /// there.
 /// </summary>
 private void btCopy_Click(object sender, ImageClickEventArgs e)
 {
  Copy();
 }
 private void btCopy2_Click(object sender, EventArgs e)
 {
  Copy();
 }

		protected HyperLink hlExport;
  protected ImageButton btCopy;
  protected HtmlGenericControl div;
  protected HyperLink hl;
  protected HtmlTable Table1;
  protected HtmlTable t;
  protected HtmlGenericControl div0;
  protected Button btCopy2;
  protected HyperLink hlEdit;

 private void Copy()
 {
  // The application id comes back from the CommandArgument that Fill stored on btCopy.
  AppInfo appinfo = new AppInfo(Parser.ToInt32(btCopy.CommandArgument), null);
  // For non-administrators or in demo mode no copy is made, but the redirect below still runs.
  if (user.AdministratorRights && !Sys.Demo)
  {
 	DbConnection conn = new DbConnection(Conn.ConnectionString);
 	conn.Open();
   string rootpath = System.Config.RootPath;
   DataSet dataset;
   // The export result is passed straight to Import as its source, with false for the zip flag.
   // Execute then places the copy in the same group as the source application, with the current
   // user as owner.
   Import import = new Import(AppExport.App(appinfo.ID, true, true, true, false, false, rootpath, user.Language, Sys.Language, out dataset, conn), false, true, user, user.Dictionary);
   foreach (DataTable dt in dataset.Tables)
	dt.Dispose();
   dataset.Dispose();
   dataset = null;
   import.Execute(Sys.ActivePortal, appinfo.AppGroupInfo.ID, user, true, true, true, false, rootpath, Sys.Developer, conn);
   conn.Close();
   conn.Dispose();
  }
  // Passing true ends the response after the redirect to the source application's group.
  Response.Redirect("Apps.aspx?appgroup=" + appinfo.AppGroupInfo.ID, true);
 }
}
}
