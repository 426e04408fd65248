/*
 * Uploads one image and inserts it into a rich-text editor in the opener window. OnInit loads the
 * current user and builds the tabbed header, and Page_Load sets up the upload form and the resize
 * script. btUpload_Click stores the posted file as an attachment. It then writes a script that
 * calls insertimage on the opener's editor frame and calls Client.Close. The editor element id and
 * a URL prefix come from the lbl and rpp query values, which JsStringContent escapes before they
 * go into script literals.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
	public class RichTextBox_InsertImage : Page
	{
		/// <summary>
		/// Page state is stored through the Decompress/Compress pair of DravaTor.Web.ViewState
		/// instead of the default mechanism, so the two overrides must stay matched for saved state
		/// to be read back.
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
		/// Set in OnInit before Page_Load and btUpload_Click read it.
		/// </summary>
		private DravaTor.C.User user;

		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblSelect;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlInputFile file;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Button btUpload;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!this.Page.IsPostBack)
			{
				DravaTor.C.Client.SetWaitButton(Table2, 0, file, lUpload, btUpload, lblWait, user);
				// Appends the Table1 resize script to the onclick script that SetWaitButton set
				// just above, so these two calls must keep this order.
				DravaTor.C.Controls.bt_OnClick(btUpload, btUpload.Attributes["onclick"] + DravaTor.C.Client.Resize(Table1, false));
				{
					// HtmlInputFile content reaches the server only when the form posts as
					// multipart/form-data, so the form's encoding type is switched here.
					foreach (Control c in Page.Controls) if (c is HtmlForm) { HtmlForm hf = (HtmlForm) c; hf.Enctype = "multipart/form-data"; }
				}
			}
	
			lTitle.Text = DravaTor.C.ViewFields.Title.Html(user.Dictionary[466], user);
			DravaTor.C.Controls.Fill(lblSelect, user.Dictionary[853], file);
	
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
				Client.JavaScript1(sb);
				sb.Append("function lo() { docready = true; ");
				sb.Append(DravaTor.C.Client.Resize(Table1, false));
				sb.Append(" }");
				Client.JavaScript2(sb);
				lJavaScript.Text = sb.ToString();
			}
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
			user = DravaTor.C.User.Current;
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {user.Dictionary[385]}, new System.Web.UI.HtmlControls.HtmlTable[] {Table2}, null);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btUpload_Click(object sender, System.EventArgs e)
		{
			// A missing or zero-length upload writes nothing, and the page stays as it is.
			if (file.PostedFile != null && file.PostedFile.ContentLength != 0)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
				// GetFileName drops any client path, so C:\pics\a.png becomes a.png for the
				// attachment URL.
				string filename = System.IO.Path.GetFileName(file.PostedFile.FileName);
				int id = DravaTor.C.Attachment.Add(file, System.Config.RootPath, conn);
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				DravaTor.C.Client.Scripts(sb);
				Client.JavaScript1(sb);
				Client.Try1(sb);
				sb.Append("var rtb = opener.document.getElementById('");
	    		sb.Append(JsStringContent(Request.QueryString["lbl"]));
				sb.Append("'); rtb.contentWindow.focus(); rtb.contentWindow.document.execCommand('insertimage', false, '");
	    		sb.Append(JsStringContent(Request.QueryString["rpp"]));
				// The image source is the rpp prefix followed by the attachment URL built from the
				// new id and the file name.
				sb.Append(DravaTor.C.Attachment.Url(id, filename));
				sb.Append("'); fireEvent2(rtb, 'blur');");
				Client.Try2(sb);
				Client.JavaScript2(sb);
	    		Response.Write(sb);
				conn.Close();
				conn.Dispose();
				DravaTor.C.Client.Close(Response);
			}
		}

		private static string JsStringContent(string value)
		{
			if (value == null) return string.Empty;
			System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
			foreach (char c in value)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9')) sb.Append(c);
				else sb.Append("\\u").Append(((int) c).ToString("x4"));
			}
			return sb.ToString();
		}
	}
}
