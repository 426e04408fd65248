/*
 * Lets an administrator create, edit or delete one row of the slinkedservers table from a popup
 * window. On first load, a nonzero C.Servers.QS loads that row into the form: name, URL, intranet
 * URL, decrypted password and language. A zero QS leaves the form blank. Saving first
 * authenticates against the entered URL with the encrypted password, and writes the row only if
 * that call throws nothing; it then refreshes the opener and closes the window. Captions and
 * validator messages are set on every request, while field values rely on view state after the
 * first load.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// Pøidání nového, ev. zavolání editace souèasného záznamu typu "vzdálený (linked) server". 
	/// </summary>
	public class LinkedServer_Edit : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tbPassword;
		protected System.Web.UI.WebControls.Label lblPassword;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.WebControls.Label lblSystemMessage;
		protected System.Web.UI.WebControls.Label lblURL;
		protected System.Web.UI.WebControls.TextBox tbURL;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvURL;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblIntranetURL;
		protected System.Web.UI.WebControls.TextBox tbIntranetURL;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvIntranetURL;
		protected System.Web.UI.WebControls.Label lblLanguage;
		protected System.Web.UI.WebControls.DropDownList ddlLanguage;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.Literal lPassword;
		protected System.Web.UI.WebControls.Literal lJavaScript;


		private void Page_Load(object sender, System.EventArgs e)
		{ 
			// The assignment both hides the form from non-administrators and gates the rest of the
			// method, so for them no captions, title or focus script are set.
			if (!(Table1.Visible = C.User.Current.Administrator))
				return;

			if (!this.Page.IsPostBack)
			{
				btSave.Text = C.Dictionary.Save;
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
				btDelete.Text = C.Dictionary.Delete;
				C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait);
				// A QS of zero takes the new-record branch: only the title changes and every field
				// keeps its empty default.
				if (C.Servers.QS == 0)
				{
					lTitleText.Text = C.Dictionary.Get(	"Nový server", 
																							"New server",
																							"Neuer Server",
																							"Nouveau serveur");
				}
				else
				{
					lTitleText.Text = C.Dictionary.Get(	"Upravit server", 
																							"Edit server",
																							"Server bearbeiten",
																							"Editer serveur");
					// Rows[0] below assumes the query returns a row for this id; an id with no
					// matching row makes the indexing throw.
					DataTable d = C.Sys.DT("SELECT * FROM [slinkedservers] WHERE [id] = " + C.Servers.QS);
					C.Client.ActivateDelete(btDelete, C.Dictionary.Get(	"server", 
																															"server",
																															"Server",
																															"serveur"));
					tbName.Text = d.Rows[0]["name"].ToString();
					tbURL.Text = d.Rows[0]["url"].ToString();
					tbIntranetURL.Text = d.Rows[0]["intraneturl"].ToString();
					// Decrypted with the same key used to encrypt at save, so the stored value
					// round-trips; if decryption throws, the box stays empty and the page still
					// loads.
					try { tbPassword.Text = C.Security.Decrypt(d.Rows[0]["password"].ToString(), C.Security.key_Password); } catch {}
					C.Controls.ddl_SelectValue(ddlLanguage, d.Rows[0]["language"].ToString());
				}
			}

			// Runs on every request and reads lTitleText, which on postbacks still holds the value
			// set on first load.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);

			// Each chained assignment gives the label and its validator the same text, so the
			// validation summary names fields exactly as the form does.
			lblName.Text = rfvName.ErrorMessage = C.Dictionary.Name;
			lblURL.Text = rfvURL.ErrorMessage = "URL";
			lblIntranetURL.Text = rfvIntranetURL.ErrorMessage = "Intranet URL";
			lblPassword.Text = C.Dictionary.Password;
			lPassword.Text = 	C.Dictionary.Get(	"Zadejte administrátorské heslo NET Genium serveru, k nemuž se chcete připojit", 
																		"Enter administrator password of remote NET Genium server",
																			"Geben Sie das Administratorpasswort des NET Genium Servers an, zu dem Sie eine Verbindung herstellen möchten",
																		"Saisissez le mot de passe administrateur du serveur NET Genium auquel vous voulez connecter");
			lblLanguage.Text = C.Dictionary.Language;
			
			ValidationSummary1.HeaderText = C.Dictionary.GetValidationSummary();
			
			lJavaScript.Text = C.Client.Focus(tbName);
		}


		override protected void OnInit(EventArgs e)
		{
			// InitializeComponent runs before base.OnInit so the Load handler is attached before
			// the Load event fires; the header setup pairs one caption with the single table
			// Table2.
			InitializeComponent();
			base.OnInit(e);
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] {C.Dictionary.General}, new HtmlTable[] {Table2}, null ); 
		}
		
		
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		
		private void btSave_Click(object sender, System.EventArgs e)
		{ 
			// In demo mode the window just closes, and neither the remote check nor the save runs.
			if (C.Sys.WebDemo) { C.Client.CloseWindow(); return; }
			
			
			// ovìøit funkènost vzdáleného serveru
			bool remoteOK = true;
			try
			{
				C.WebServiceAuthentication wsa = new C.WebServiceAuthentication();
				// The password is sent encrypted with the same key used for the stored column, so
				// the check uses exactly the value that will be saved.
				wsa.Password = C.Security.Encrypt(tbPassword.Text, C.Security.key_Password);		
				C.WebService ws = new C.WebService(tbURL.Text);
				ws.WebServiceAuthenticationValue = wsa;
				ws.AuthenticateRequest();
			}
			catch (Exception ex)
			{
				// Any exception, whether from the URL or the authentication, keeps the window
				// open, shows both the localized and the raw message and skips the save.
				remoteOK = false;
				lblMessage.Text = C.Dictionary.LinkedServerError(tbName.Text);
				lblSystemMessage.Text = ex.Message;
			}
			if (remoteOK == true)
			{ 
				// The row is identified by the same QS that chose the load branch on first load.
				C.DataSaver DS = new C.DataSaver("slinkedservers", C.Servers.QS, (DbCommand)null);
				DS.Add("name", tbName.Text);
				DS.Add("url", tbURL.Text);
				DS.Add("intraneturl", tbIntranetURL.Text);
				DS.Add("password", C.Security.Encrypt(tbPassword.Text, C.Security.key_Password));
				DS.Add("language", ddlLanguage.SelectedValue);
				DS.Execute();

				// The opener is refreshed before this window closes so it shows the saved row.
				C.Client.RefreshOpener(null);
				C.Client.CloseWindow();
			}
		}
		
		
		private void btDelete_Click(object sender, System.EventArgs e)
		{ 
			// Demo mode skips the delete but still closes the window.
			if (!C.Sys.WebDemo)
			{
				C.MultipleCommand Command = new C.MultipleCommand();
				C.Servers.Delete(C.Servers.QS, Command);
				Command.Execute();
				C.Client.RefreshOpener(null);
			}
			C.Client.CloseWindow();
		}
	}
}
