/*
 * Runs an administrator-only licence page that shows the current licence and lets the
 * administrator build an encrypted registration request, upload a license.txt file and activate
 * it. OnInit loads the current user and sets up the two header tabs, and the licence tab appears
 * only when a licence string exists. Page_Load fills the controls and scripts. On the first
 * request it also switches the form to multipart encoding so the file input can post content. The
 * request button saves company and email in cookies, encrypts the request and sends it to the
 * browser as an .eml download. An upload saves license.txt and then calls the activate handler,
 * which clears application state.
 */
using System;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;
using DravaTor.Web;
using Moduls = DravaTor.C.Moduls;

namespace DravaTor
{
	public class Register : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblCompany;
		protected System.Web.UI.WebControls.TextBox tbCompany;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblEmail;
		protected System.Web.UI.WebControls.TextBox tbEmail;
		protected RegularExpressionValidator revEmail;
		protected RequiredFieldValidator rfvEmail;
		protected RequiredFieldValidator rfvCompany;
		protected System.Web.UI.WebControls.Button btCreateRequest;
		protected System.Web.UI.WebControls.Button btActivate;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblProductKey;
		protected System.Web.UI.WebControls.TextBox tbProductKey;
		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.HtmlControls.HtmlGenericControl h;
		protected System.Web.UI.WebControls.Button btUpload;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl2;
		protected System.Web.UI.HtmlControls.HtmlInputFile file;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.TextBox tbLicenceKey;
		protected System.Web.UI.WebControls.TextBox tbLicenceKey2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblLicenceKey;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblLicenceKey2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		/// <summary>
		/// Assigned in OnInit, which runs before Page_Load and the click handlers that read it.
		/// </summary>
		User user;

		protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(Page, viewState); }

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Users without administrator rights are sent to Client.Close before any control is
			// filled.
			if (!user.AdministratorRights)
			{
				Client.Close(Response);
			}

			if (!Page.IsPostBack)
			{
				{
					HtmlForm form;
					// Without multipart/form-data the HtmlInputFile would post no file content;
					// only top-level page controls are checked for the form.
					foreach (Control control in Page.Controls)
						if (control is HtmlForm)
						{
							form = (HtmlForm)control;
							form.Enctype = "multipart/form-data";
						}
				}

				Client.SetWaitButton(ToolbarTable, 0, file, lUpload, btUpload, lblWait, user);
				Client.SetWaitButton(ToolbarTable, 0, btUpload, lblWait, user);

				btCreateRequest.Text = user.Dictionary[202];
				// The click first shows an alert with dictionary entry 203 before the postback.
				btCreateRequest.Attributes["onclick"] = Client.Alert(user.Dictionary[203]);
				Client.SetWaitButton(ToolbarTable, 0, btCreateRequest, lblWait, user);

				// The displayed request licence is computed from LoginManagement.Max() and each
				// module's Licence value.
				tbLicenceKey.Text = DravaTor.C.Licence.Get
				(
					LoginManagement.Max(),
					Moduls.Mail.Licence,
					Moduls.OfficeExcel.Licence,
					Moduls.Word.Licence,
					Moduls.Pdf.Licence,
					Moduls.Chart.Licence,
					Moduls.Elearning.Licence,
					Moduls.FileUpload.Licence,
					Moduls.Gallery.Licence,
                    user
                );

				string path = Config.RootPath + @"Config\license.txt";
				tbLicenceKey2.Text = Parser.ToString(Sys.Licence);
				btActivate.Text = user.Dictionary[22];
				// Activate is enabled only when Config\license.txt exists and its text differs
				// from the installed licence in tbLicenceKey2; with no file it stays disabled.
				btActivate.Enabled = File.Exists(path) && Files.Read(path) != tbLicenceKey2.Text;

				Client.SetWaitButton(ToolbarTable, 0, btActivate, lblWait, user);

				// The cookies written by btCreateRequest_Click prefill company and email on later
				// visits.
				if (Request.Cookies["RegisterCompany"] != null)
					tbCompany.Text = Request.Cookies["RegisterCompany"].Value;

				if (Request.Cookies["RegisterEmail"] != null)
					tbEmail.Text = Request.Cookies["RegisterEmail"].Value;
			}

			// Runs on every request, postbacks included; entry 527 is used while there is no
			// licence, 630 otherwise.
			lTitle.Text = C.ViewFields.Title.Html
			(
				user.Dictionary[Sys.NoLicence ? 527 : 630],
				user
			);

			DravaTor.C.Controls.Fill(lblCompany, Html.RequiredField(user.Dictionary[162]), tbCompany);
			DravaTor.C.Controls.Fill(rfvCompany, user.Dictionary[162]);

			DravaTor.C.Controls.Fill(lblEmail, Html.RequiredField(user.Dictionary[311]), tbEmail);
			DravaTor.C.Controls.Fill(lblProductKey, "Product Key", tbProductKey);
			DravaTor.C.Controls.Fill(rfvEmail, user.Dictionary[311]);
			DravaTor.C.Controls.Fill(revEmail, user.Dictionary[311]);

			DravaTor.C.Controls.Fill(lblLicenceKey, user.Dictionary[526], tbLicenceKey);
			DravaTor.C.Controls.Fill(lblLicenceKey2, user.Dictionary[28], tbLicenceKey2);
			DravaTor.C.Controls.Fill(lbl2, user.Dictionary[22] + ":&nbsp;", file);

			Validation.Setup(vs, user);

			{
				// lo() marks the document ready and resizes Table1 on the client.
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);
				sb.Append("function lo() { docready = true; ");
				sb.Append(Client.Resize(Table1, false));
				sb.Append(" }");
				Client.JavaScript2(sb);
				lJavaScript.Text = sb.ToString();
				DomLib.Setup(Page);
			}
		}

		protected override void OnInit(System.EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
			// Computed in OnInit so HeaderTable.Init pairs the tab titles 385 and 28 with Table2
			// and Table3.
			Table3.Visible = Parser.ToString(Sys.Licence).Length != 0;
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[28] }, new HtmlTable[] { Table2, Table3 }, null);
		}

		private void InitializeComponent()
		{
			this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
			this.btCreateRequest.Click += new System.EventHandler(this.btCreateRequest_Click);
			this.btActivate.Click += new System.EventHandler(this.btActivate_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btUpload_Click(object sender, System.EventArgs e)
		{
			if (Sys.Demo)
				Client.Close(Response);

			if (user.AdministratorRights)
			{
				if (file.PostedFile != null)
				{
					// An empty upload does nothing and shows no message.
					if (file.PostedFile.ContentLength != 0)
					{
						try
						{
							// Only a file named license.txt, compared case-insensitively after
							// ToLower, is saved into the Config folder; any other name shows error
							// 482 and stops.
							string fileName = System.IO.Path.GetFileName(file.PostedFile.FileName).ToLower();
							if (fileName == "license.txt")
								file.PostedFile.SaveAs(Config.RootPath + @"Config\" + fileName);
							else
							{
								Client.Error(Page, user.Dictionary[482], lblMessage);
								return;
							}
						}
						catch (Exception ex)
						{
							// A failed save shows the exception text in lblMessage and skips
							// activation.
							Client.Error(Page, ex.Message, lblMessage);
							return;
						}

						// After a successful save, activation runs directly, the same as pressing
						// Activate.
						btActivate_Click(sender, e);
					}
				}
			}
		}

		private void btCreateRequest_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
			{
				Client.Close(Response);
			}

			if (!Validation.Validate(Page, vs, vsjs))
			{
				return;
			}

			// DateTime.MaxValue expiry keeps both cookies so Page_Load can prefill the fields next
			// time.
			Response.Cookies["RegisterCompany"].Value = tbCompany.Text;
			Response.Cookies["RegisterCompany"].Expires = DateTime.MaxValue;
			Response.Cookies["RegisterEmail"].Value = tbEmail.Text;
			Response.Cookies["RegisterEmail"].Expires = DateTime.MaxValue;

			// Seven fields are joined with char 8 as separator: MAC, empty, company, empty, email,
			// empty, product key. A product key of "-" is sent as empty. The result is encrypted
			// with the request key and IV.
			string encryptText = Security.Encrypt(
			(  
				C.Licence.MAC() +
				Convert.ToChar(8) +
				"" +
				Convert.ToChar(8) +
				tbCompany.Text +
				Convert.ToChar(8) +
				"" +
				Convert.ToChar(8) +
				tbEmail.Text +
				Convert.ToChar(8) +
				"" +
				Convert.ToChar(8) +
				(tbProductKey.Text == "-" ? "" : tbProductKey.Text)
			),
			C.Security.key_Request, C.Security.IV);

			// Builds an HTML table that holds the encrypted text in a read-only textarea using the
			// application's font settings.
			DetailTable dt = new DetailTable(user);
			dt.AddHeader(user.Dictionary[139]);
			dt.AddRow();
			dt.AddRow(user.Dictionary[789], 
				@"<textarea rows=5 style=""width:400px; font-family: " + CSS.FontFamily(null) + @"; font-size: " + CSS.FontSize((DbConnection)null) + @"; color: #333333;"" readonly=readonly>" + encryptText + "</textarea>",
				"width:100px;padding-top:7px", "", false
			);

			// The MIME message goes to the entered email with subject entry 527 and the table as
			// HTML body. It is saved to a temp file and sent to the browser as register.eml.
			Independentsoft.Email.Mime.Message msg = new Independentsoft.Email.Mime.Message();
			msg.From.EmailAddress = "license@dravator.example";
			msg.To.Add(tbEmail.Text);
			msg.Subject = user.Dictionary[527];
			msg.HtmlBody = dt.Html();

			string path = System.IO.Path.GetTempFileName();
			msg.Save(path);

			Attachment.Flush(Page, path, @"register.eml", null);
		}

		private void btActivate_Click(object sender, System.EventArgs e)
		{
			if (!user.AdministratorRights)
			{
				Client.Close(Response);
			}

			// Clears HttpApplicationState for the whole application, not only for this user.
			Application.Clear();

			// The response is a script that shows info message 141 and then tries to close the
			// opener's top window.
			StringBuilder sb = new StringBuilder();
			Client.Scripts(sb);
			Client.JavaScript1(sb);
			sb.Append(Client.Alert(user.Dictionary[141], Client.Icon.Info));
			Client.Try1(sb);
			sb.Append("opener.top.close();");
			Client.Try2(sb);
			Client.JavaScript2(sb);

			Response.Write(sb.ToString());
			Client.Close(Response);
		}
	}
}
