/*
 * Builds a pop-up window where the user types a comment, which client-side script then writes into
 * a text box on the opener page named by the "tb" query parameter. The author label is the login
 * name when the "author" parameter parses to 0, and the display name otherwise. Page_Load
 * generates insertComment(), which checks that tb is not empty, stamps the text with the author
 * and the client's Now(), and writes it into the opener's box. It then raises a change event on
 * that box and closes the window. The server-side button click only runs validation.
 */
using System; 
using System.Text; 
using System.Web; 
using System.Web.UI; 
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class Comment : System.Web.UI.Page
	{
		protected HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvComment;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;

		/// <summary>
		/// Assigned in OnInit after base.OnInit; Page_Load reads it later in the lifecycle, so it
		/// is already set there.
		/// </summary>
		private DravaTor.C.User user;	

		protected override object LoadPageStateFromPersistenceMedium()
		{return DravaTor.Web.ViewState.Decompress(Page);}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{DravaTor.Web.ViewState.Compress(Page, viewState);}	


		private void Page_Load(object sender, System.EventArgs e)
		{
			DravaTor.C.Client.RegisterDateSeparator(Page, user);
			// urci autora 
			// author = 0 : prihlasovaci jmeno
			// author = 1 : jmeno uzivatele
			string author = Parser.ToInt32(Request.QueryString["author"]) == 0 ? user.LoginName : user.Name;
			if (!Page.IsPostBack) 
			{		
				btSave.Text = user.Dictionary[461]; // Pridat
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				// Appending to the existing onclick keeps whatever SetWaitButton placed there,
				// then runs insertComment(); this is done only on the first request because the
				// attribute is kept across postbacks.
				DravaTor.C.Controls.bt_OnClick(btSave, btSave.Attributes["onclick"] + " insertComment();");
			}
			lTitle.Text = DravaTor.C.ViewFields.Title.Html(user.Dictionary[621], user); // Novy komentar 
			DravaTor.C.Controls.Fill(rfvComment, user.Dictionary[462]); // Insertni text komentare

			// The script is rebuilt on every request, postbacks included, so insertComment() is
			// always present on the rendered page.
			StringBuilder js = new StringBuilder();
			Client.JavaScript1(js);
			js.Append("function insertComment() { if (");
			js.Append(DravaTor.C.Client.ID(tb));
			js.Append(".value == '') return; ");
			Client.Try1(js);
			js.Append("var tb = opener.document.getElementById('");
			js.Append(Client.Text(Request.QueryString["tb"]));
			js.Append("'); ");
			// With opener text "Old" and author "X", ASC gives "Old\r\n\r\nX, <now>\r\n<comment>",
			// and any other sortorder gives "X, <now>\r\n<comment>\r\n\r\nOld". The blank-line
			// separator is left out when the opener box is empty.
			if (Request.QueryString["sortorder"] == "ASC") 
			{
				js.Append("tb.value = (tb.value == '' ? '' : tb.value + '\\r\\n\\r\\n') + '");
				js.Append(Client.Text(author)); 
				js.Append(", ' + Now() + '\\r\\n' + ");
				js.Append(DravaTor.C.Client.ID(tb));
				js.Append(".value; ");
			}
			else 
			{
				js.Append("tb.value = '");
				js.Append(Client.Text(author)); 
				js.Append(", ' + Now() + '\\r\\n' + ");
				js.Append(DravaTor.C.Client.ID(tb));
				js.Append(".value + (tb.value == '' ? '' : '\\r\\n\\r\\n' + tb.value); ");
			}
			js.Append("fireEvent2(tb, 'change'); window.close();");
			Client.Try2(js);
			js.Append(" } ");
			js.Append(Client.Focus(tb));
			js.Append("function lo() { docready = true; ");
			js.Append(DravaTor.C.Client.Resize(Table1, false));
			js.Append(" }");
			Client.JavaScript2(js);
			lJavaScript.Text = js.ToString();
			DravaTor.C.Validation.Setup(vs, user);
			vs.HeaderText = "";
			DomLib.Setup(Page);
		}


		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new String[] { user.Dictionary[159] }, new HtmlTable[] { Table2 }, null);
		}
		
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Nothing is stored here; when validation passes the method simply returns.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (!DravaTor.C.Validation.Validate(Page, vs, vsjs))
				return;
		}
	}
}
