/*
 * Lets a user upload files to destinations tied to a password, through a two-step web page and
 * through a SOAP service. Each path builds a C.Moduls.FileUpload from the password. Its Count, ID,
 * FileName and Dir entries describe the expected uploads, and each received file goes to the
 * static FileUpload.Save with that entry's options. The page keeps the password encrypted in a
 * literal between postbacks, and the FileUpload objects are disposed once used.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Services;
using System.Web.Services.Protocols;
using DravaTor;
using DravaTor.C;

namespace DravaTor.FileUpload
{
	/// <summary>
	/// The first postback checks the password and lists one file input per expected file. The
	/// second postback stores whatever files were posted.
	/// </summary>
	public class Default : Page
	{
		protected DataGrid dg;
		protected Button bt;
		protected Literal lHelp;
		protected TextBox tb;
		protected HtmlImage im;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected Literal pwd;
		protected Literal l;
		protected HtmlImage im2;
		protected HtmlGenericControl lPassword;
		protected _Title title;
		private C.User user;

		/// <summary>
		/// Load and save both go through Web.ViewState, so these two overrides must stay paired.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Web.ViewState.Compress(Page, viewState);
		}

		/// <summary>
		/// Hides every part of the form and leaves only the message, so it also ends the page after
		/// a successful upload.
		/// </summary>
		private void ShowError(string message)
		{
			title.Visible = Table1.Visible = dg.Visible = Table2.Visible = false;
			l.Text = Email.Message.Container(message);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (!C.Moduls.FileUpload.Licence)
			{
				ShowError(string.Format(user.Dictionary[65], "FileUpload"));
				return;
			}

			// File inputs need multipart encoding. The attribute is set on the first request only
			// and is carried through postbacks by view state.
			if (!Page.IsPostBack)
				foreach (Control control in Page.Controls)
					if (control is HtmlForm)
					{
						HtmlForm form = (HtmlForm) control;
						form.Enctype = "multipart/form-data";
					}

			title.FillControl("FileUpload", 0, 0);
			title.SetUserMode();

			C.Controls.Fill(lPassword, user.Dictionary[725], tb);
			lHelp.Text = user.Dictionary[315] + Client.JavaScript(Client.Focus(tb));

			C.Client.ActivateClick(C.Client.Event.Set, tb, null, bt);

			// The 200 ms delay lets the click's postback start before the button is disabled,
			// because a disabled button would not be submitted.
			bt.Attributes["onclick"] = "this.value = '" + user.Dictionary[734] + "'; this.style.width = '140px'; setTimeout('" + C.Client.ID(bt, true) + ".disabled = true;', 200);";
			DomLib.Setup(Page);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			// Read after base.OnInit, before Page_Load and the click handler use its dictionary.
			user = C.User.Current;
		}

		private void InitializeComponent()
		{
			bt.Click += new EventHandler(bt_Click);
			Load += new EventHandler(Page_Load);
		}

		private void bt_Click(object sender, EventArgs e)
		{
			// Table1's visibility persists in view state and tells which step this is: visible
			// means the password has not been accepted yet.
			if (Table1.Visible)
			{
				// The encrypted password is kept in the pwd literal so the second postback can
				// rebuild the same list of entries.
				pwd.Text = Security.Encrypt(tb.Text, C.Security.key_Signature, C.Security.IV);

				C.Moduls.FileUpload file = new C.Moduls.FileUpload(tb.Text, null);
				// Zero entries means the password matched nothing, so Table1 stays visible and the
				// user can try again.
				if (file.Count != 0)
				{
					Table1.Visible = false;
					
					dg.DataSource = file.DataTable;
					dg.DataBind();

					dg.Columns[0].ItemStyle.CssClass = "fl";
					dg.Columns[2].ItemStyle.CssClass = "fr";

					for (int i = 0; i < file.Count; i++)
					{
						// The first row's literal adds a spacer image and opens a new row and
						// cell. The other rows get the same padding set directly on their first
						// cell.
						if (i == 0)
							((Literal) dg.Items[i].FindControl("l")).Text = "<img src=../Images/1x1.gif width=120 height=1></td></tr><tr><td class=fl align=right style=\"padding-left: 10px; padding-right: 4px\">";
						else
							dg.Items[i].Cells[0].Attributes["style"] = "padding-left: 10px; padding-right: 4px";
						
						dg.Items[i].Cells[2].Attributes["style"] = "padding-left: 4px; padding-right: 10px; width: 100%";
						Label label = (Label) dg.Items[i].FindControl("id");
						// The entry ID is stored in the row so that the second step can find the
						// entry again.
						label.Text = "" + file.ID(i);

						HtmlGenericControl filename = (HtmlGenericControl) dg.Items[i].FindControl("filename");
						filename.InnerText = file.FileName(i);
												
						C.Controls.Fill(filename, (HtmlInputFile) dg.Items[i].FindControl("file"));

						label = (Label) dg.Items[i].FindControl("dir");
						label.Text = user.Join(" ", file.Dir(i, false), file.Unzip(i) ? "(Unzip)" : "");
					}

					// The script sizes im and im2 to the rendered widths of the grid's first
					// cells.
					l.Text =
					    Client.JavaScript(C.Client.ID(im) + ".width = " + C.Client.ID(dg) + ".rows[0].cells[0].offsetWidth; " +
					    C.Client.ID(im2) + ".width = " + C.Client.ID(dg) + ".rows[1].cells[1].offsetWidth;");
				}

				file.Dispose();
				file = null;
				return;
			}

			try
			{
				C.Moduls.FileUpload file = new C.Moduls.FileUpload(Security.Decrypt(pwd.Text, C.Security.key_Signature, C.Security.IV), null);
				foreach (DataGridItem item in dg.Items)
				{
					HtmlGenericControl filename = (HtmlGenericControl) item.FindControl("filename");
					HtmlInputFile infile = (HtmlInputFile) item.FindControl("file");
					// A row is used only if its upload is non-empty and the client file name
					// matches the expected name, ignoring case. For example, the expected
					// "Report.zip" matches a posted "C:\docs\report.ZIP", whose file name is
					// "report.ZIP".
					if (infile.PostedFile.ContentLength != 0 && System.IO.Path.GetFileName(infile.PostedFile.FileName).ToLower() == filename.InnerText.ToLower())
					{
						int id = Parser.ToInt32(((Label) item.FindControl("id")).Text);

						for (int j = 0; j < file.Count; j++)
							if (file.ID(j) == id)
							{
								// The upload is written to a new temp file whose path goes to
								// Save. The date is null here, while the web service passes one
								// through.
								string source = System.IO.Path.GetTempFileName();
								infile.PostedFile.SaveAs(source);

								C.Moduls.FileUpload.Save(source, file.Dir(j, true),
									file.FileName(j), null, file.Unzip(j), file.Email(j), file.BindWith(j), file.Copy(j));
								break;
							}
					}
				}

				l.Text = user.Dictionary[348];
				// The success text replaces the form, and the script alerts it and closes the
				// window.
				ShowError(l.Text + Client.JavaScript("window.focus(); " + C.Client.Alert(l.Text) + " window.close();"));
				
				file.Dispose();
				file = null;
			}
			catch (Exception ex)
			{
				ShowError(ex.Message);
			}
		}
	}

	/// <summary>
	/// A SOAP service for the same uploads; the password comes from the Authentication SOAP header.
	/// </summary>
	[WebService(Namespace="http://www.dravator.com/webservices/")]
	public class WebService : System.Web.Services.WebService
	{
		public WebServiceAuthentication Authentication;
		private System.ComponentModel.IContainer components = null;

		public WebService() { InitializeComponent(); }

		private void InitializeComponent() { }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Throws unless the header carries a password, the module is licensed, and the password
		/// yields at least one entry.
		/// </summary>
		private void Authenticate()
		{
			if (Authentication.Password == null)
				throw new Exception("Authentication is required...");

			if (!C.Moduls.FileUpload.Licence)
				throw new Exception(string.Format(new DravaTor.DravaTorDictionary2(C.Sys.Language)[65], "FileUpload"));

			C.Moduls.FileUpload file = new C.Moduls.FileUpload(Authentication.Password, null);
			if (file.Count == 0)
			{
				file.Dispose();
				file = null;
				throw new Exception("Authentication failed...");
			}

			file.Dispose();
			file = null;
		}

		/// <summary>
		/// Returns one line per entry in the form ID|Dir(i, true)+FileName|Date|Unzip|Copy. The
		/// lines are joined by '\n' with no trailing newline.
		/// </summary>
		[SoapHeader("Authentication"), WebMethod]
		public string Get()
		{
			Authenticate();

			System.Text.StringBuilder text = new System.Text.StringBuilder();
			C.Moduls.FileUpload file = new C.Moduls.FileUpload(Authentication.Password, null);

			for (int i = 0; i < file.Count; i++)
			{
				if (text.Length != 0) text.Append('\n');
				text.Append(
					file.ID(i) + "|" + file.Dir(i, true) + file.FileName(i) + "|" +
					file.Date(i) + "|" + file.Unzip(i) + "|" + file.Copy(i)
					);
			}

			file.Dispose();
			file = null;
			return text.ToString();
		}

		[WebMethod, SoapHeader("Authentication")]
		public void Save(int id, byte[] source, string date)
		{
			Authenticate();

			C.Moduls.FileUpload file = new C.Moduls.FileUpload(Authentication.Password, null);
			for (int i = 0; i < file.Count; i++)
				if (file.ID(i) == id)
				{
					string tempfile = System.IO.Path.GetTempFileName();
					// The bytes are written to a temp file so Save receives a path, just as on the
					// page.
					C.Files.WriteStream(tempfile, source);

					C.Moduls.FileUpload.Save(tempfile, file.Dir(i, true), file.FileName(i),
						date, file.Unzip(i), file.Email(i), file.BindWith(i), file.Copy(i));
					break;
				}

			file.Dispose();
			file = null;
		}
	}
}
