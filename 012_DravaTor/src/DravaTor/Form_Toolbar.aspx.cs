/*
 * Builds the administrator toolbar frame for one form. It holds a title, edit, copy and back
 * links, link and export counts, and a launcher for each column type. Non-administrators get both
 * tables hidden, and nothing else is loaded for them. For administrators, Page_Load opens a
 * connection, reads the FormInfo named by the form query value, fills every link, emits the menu
 * script and closes the connection. The three postback handlers re-check rights and demo mode
 * before acting. They then copy the form, or create a schedule or watcher from the hidden field
 * filled by client script, and refresh the main frame.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using C = DravaTor.C;
using DravaTor.Web;
using DravaTor.C;

namespace DravaTor
{
	public partial class Form_Toolbar : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.HyperLink hlEdit;
		protected System.Web.UI.WebControls.HyperLink hlTextArea;
		protected System.Web.UI.WebControls.HyperLink hlListBox;
		protected System.Web.UI.WebControls.HyperLink hlRadio;
		protected System.Web.UI.WebControls.HyperLink hlFile;
		protected System.Web.UI.WebControls.HyperLink hlImage;
		protected System.Web.UI.WebControls.HyperLink hlButton;
		protected System.Web.UI.WebControls.HyperLink hlHTML;
		protected System.Web.UI.WebControls.HyperLink hlJavaScript;
		protected System.Web.UI.WebControls.HyperLink hlCheckBox;
		protected System.Web.UI.WebControls.HyperLink hlSpace;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.HyperLink hlLinks;
		protected System.Web.UI.WebControls.HyperLink hlDatePicker;
		protected System.Web.UI.WebControls.HyperLink hlTextBox;
		protected System.Web.UI.WebControls.HyperLink hlAutoSum;
		protected System.Web.UI.WebControls.HyperLink hlRichText;
		protected System.Web.UI.WebControls.HyperLink hlRichTextBox;
		protected System.Web.UI.WebControls.HyperLink hlTitle;
		protected System.Web.UI.WebControls.HyperLink hlComboBox;
		protected System.Web.UI.WebControls.HyperLink hlMultiListBox;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.WebControls.LinkButton lbtSchedule;
		protected System.Web.UI.WebControls.HyperLink hlExport;
		protected System.Web.UI.WebControls.LinkButton lbtWatcher;
		protected System.Web.UI.WebControls.HyperLink hlCalendar;
		protected System.Web.UI.WebControls.Label lblControls;
		protected System.Web.UI.WebControls.HyperLink hlForeignKey;
		protected System.Web.UI.WebControls.HyperLink hlDataGrid;
		protected System.Web.UI.WebControls.HyperLink hlLiteDataGrid;
		protected System.Web.UI.HtmlControls.HtmlTable MainTable;
		protected System.Web.UI.WebControls.HyperLink hlTab;
		protected System.Web.UI.WebControls.Literal lForm;
		protected System.Web.UI.WebControls.ImageButton btCopy;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div0;
		protected System.Web.UI.HtmlControls.HtmlGenericControl div;
		protected System.Web.UI.WebControls.Literal lBack;
		protected System.Web.UI.WebControls.HyperLink hlMap;
		protected System.Web.UI.WebControls.HyperLink hlTimeTable;
		protected System.Web.UI.WebControls.HyperLink hlHistory;

		/// <summary>
		/// Taken from C.User.Current in OnInit, so it is set before Page_Load and the click
		/// handlers run.
		/// </summary>
		private C.User user;

		/// <summary>
		/// View state is read back through DravaTor.Web.ViewState.Decompress, so it must stay
		/// paired with the Compress call in SavePageStateToPersistenceMedium.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// On a first request with no refresh query value, RedirectIfNeeded decides whether the
			// main frame is sent to Form.aspx for this form.
			if (!this.Page.IsPostBack && Request.QueryString["refresh"] == null)
				C.Client.RedirectIfNeeded(this.Page, "main", "Form.aspx?form=" + C.QS.Form);

			// View state is off for both tables, so their visibility is recomputed from
			// AdministratorRights on each request rather than restored.
			Table1.EnableViewState = Table2.EnableViewState = false;
			bool admin = (Table1.Visible = Table2.Visible = user.AdministratorRights);
			// Non-administrators return before any database work, so the connection below is
			// opened only for administrators.
			if (!admin) return;

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			C.FormInfo fi = new C.FormInfo(C.QS.Form, conn);
			string name = user.Translate(fi.Name);
			string title = name;
			// Views show their name in italics, followed by a bracketed dictionary suffix.
			if (fi.View) title = "<i>" + user.Join(" ", name, "(" + user.Dictionary[1037] + ")") + "</i>";
			lForm.Text = C.ToolTip.Title(user.Join(" ", user.Dictionary[303], title), null, C.Client.ID(div0), false);

			if (DomLib.IsIE56) hlEdit.ImageUrl = "Images/DataGrid/Customise.gif";
			hlEdit.ToolTip = user.Join("", user.Join(" ", user.Dictionary[579], "ID " + fi.ID), "...");
			// The onclick opens Form_Modify for this form and returns false so the link itself
			// does not navigate.
			hlEdit.Attributes["onclick"] = "" + C.Client.Open("Form_Modify.aspx?form=" + fi.ID) + " return false;";
			btCopy.ToolTip = user.Dictionary[183];
			// The assignment inside the condition both enables the button and picks the branch.
			// System forms and demo mode get a disabled button drawn at 20 percent opacity, using
			// the filter syntax when IsIE is set and CSS opacity otherwise.
			if (btCopy.Enabled = (!fi.System && !C.Sys.Demo))
			{
				C.Client.ConfirmClick(btCopy, string.Format(user.Dictionary[187], name), user);
			}
			else
			{
				if (DomLib.IsIE)
					btCopy.Style["filter"] = "alpha(opacity=20)";
				else
					btCopy.Style["opacity"] = "0.2";
			}
			// When Navigator is 0, the back link goes to Apps.aspx with app group, app and type.
			// Any other value uses App.aspx with app and type only.
			lBack.Text = C.Html.Back((C.Sys.Navigator == 0 ? "Apps.aspx?appgroup=" + fi.AppInfo.AppGroupInfo.ID + "&app=" + fi.AppInfo.ID + "&type=forms" : "App.aspx?app=" + fi.AppInfo.ID + "&type=forms"), user.Join("", user.Join("<br>", user.Dictionary[95], "<b>" + user.Translate(fi.AppInfo.Name) + "</b>"), "..."), user.Join("", user.Join(" ", user.Dictionary[97], user.Translate(fi.AppInfo.Name)), "..."), user);

			// Both counts are read through the open connection and shown in brackets after the
			// label.
			hlLinks.Text = user.Join(" ", user.Dictionary[946], "(" + C.Links.Count(fi.ID, conn) + ")");
			hlLinks.NavigateUrl = "Links.aspx?form=" + fi.ID;
			hlExport.Text = user.Join(" ", user.Dictionary[230], "(" + C.Export.Count(fi.ID, conn) + ")");
			hlExport.NavigateUrl = "Export.aspx?form=" + fi.ID;

			this.lblControls.Text = user.Dictionary[178];
			// Each launcher opens Columns/<type>.aspx with id=0 and this form's ID, passed through
			// DragDrop.ddmi, and returns false to cancel the link. Every launcher uses tooltip
			// 1138 except hlMap, which uses 1139.
			hlTextBox.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/TextBox.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlTextBox.ToolTip = user.Dictionary[1138];
			
			hlTextArea.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/TextArea.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlTextArea.ToolTip = user.Dictionary[1138];
			
			hlRichTextBox.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/RichTextBox.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlRichTextBox.ToolTip = user.Dictionary[1138];
			hlComboBox.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/ComboBox.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlComboBox.ToolTip = user.Dictionary[1138];
			
			hlListBox.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/ListBox.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlListBox.ToolTip = user.Dictionary[1138];
			
			hlMultiListBox.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/MultiListBox.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlMultiListBox.ToolTip = user.Dictionary[1138];
			hlRadio.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Radio.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlRadio.ToolTip = user.Dictionary[1138];
			hlCheckBox.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/CheckBox.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlCheckBox.ToolTip = user.Dictionary[1138];
			hlForeignKey.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/ForeignKey.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlForeignKey.ToolTip = user.Dictionary[1138];
			hlFile.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/File.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlFile.ToolTip = user.Dictionary[1138];
			hlImage.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Image.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlImage.ToolTip = user.Dictionary[1138];
			hlDatePicker.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/DatePicker.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlDatePicker.ToolTip = user.Dictionary[1138];
			// Schedule and watcher are LinkButtons that post back. Once the user confirms, the
			// client copies parent.main.document.ddmi into hf, and the click handler reads it as
			// hf.Value.
			lbtSchedule.Attributes["onclick"] = "if (!confirm2('" + Client.Text(user.Dictionary[204]) + "')) return false; " + C.Client.ID(hf) + ".value = parent.main.document.ddmi;";
			lbtSchedule.ToolTip = user.Dictionary[1138];
			lbtWatcher.Attributes["onclick"] = "if (!confirm2('" + Client.Text(user.Dictionary[206]) + "')) return false; " + C.Client.ID(hf) + ".value = parent.main.document.ddmi;";
			lbtWatcher.ToolTip = user.Dictionary[1138];
			hlAutoSum.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/AutoSum.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlAutoSum.ToolTip = user.Dictionary[1138];
			hlHistory.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/History.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlHistory.ToolTip = user.Dictionary[1138];
			hlTitle.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Title.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlTitle.ToolTip = user.Dictionary[1138];
			hlTab.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Tab.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlTab.ToolTip = user.Dictionary[1138];
			hlRichText.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/RichText.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlRichText.ToolTip = user.Dictionary[1138];
			hlDataGrid.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/DataGrid.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlDataGrid.ToolTip = user.Dictionary[1138];
			hlLiteDataGrid.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/LiteDataGrid.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlLiteDataGrid.ToolTip = user.Dictionary[1138];
			hlCalendar.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Calendar.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlCalendar.ToolTip = user.Dictionary[1138];
			hlTimeTable.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/TimeTable.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlTimeTable.ToolTip = user.Dictionary[1138];
			hlMap.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Map.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlMap.ToolTip = user.Dictionary[1139];
			hlButton.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Button.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlButton.ToolTip = user.Dictionary[1138];
			hlHTML.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/HTML.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlHTML.ToolTip = user.Dictionary[1138];
			hlJavaScript.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/JavaScript.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlJavaScript.ToolTip = user.Dictionary[1138];
			hlSpace.Attributes["onclick"] = C.Client.Open(C.DragDrop.ddmi("Columns/Space.aspx?id=0&form=" + fi.ID)) + " return false;";
			hlSpace.ToolTip = user.Dictionary[1138];

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			// The image script takes the menu background colour read through the connection, and
			// the result replaces any text in the literal.
			C.Client.Images(sb, false, true, CSS.MenuBodyBackColor_Hex(conn), false, user);
			C.Client.OnMouseWheel(sb);
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			// The connection is local to this Page_Load and is closed only after the last lookup
			// that needs it.
			conn.Close();
			conn.Dispose();
			DomLib.Setup(this.Page);
		}
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
		}
		private void InitializeComponent()
		{
			this.btCopy.Click += new System.Web.UI.ImageClickEventHandler(this.btCopy_Click);
			this.lbtSchedule.Click += new System.EventHandler(this.lbtSchedule_Click);
			this.lbtWatcher.Click += new System.EventHandler(this.lblWatcher_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btCopy_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Handlers run after Page_Load and repeat the rights and demo checks, so a postback
			// cannot act on a form for a non-administrator or in demo mode.
			if (!user.AdministratorRights || C.Sys.Demo) return;
			// The value from CopyForm.Execute becomes the form query value, so the toolbar reloads
			// for it.
			Response.Redirect("Form_ToolBar.aspx?form=" + new C.CopyForm().Execute(C.QS.Form, user));
		}

		private void lbtSchedule_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights || C.Sys.Demo) return;
			// hf.Value holds the ddmi value the client copied from the main frame before posting;
			// the main frame is refreshed after the schedule is created.
			C.Columns.Schedule.Create(C.QS.Form, hf.Value);
			C.Client.Refresh(this.Page, "main");
		}

		private void lblWatcher_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights || C.Sys.Demo) return;
			// This follows the same flow as the schedule handler but creates a watcher instead.
			C.Columns.Watcher.Create(C.QS.Form, hf.Value);
			C.Client.Refresh(this.Page, "main");
		}
	}
}
