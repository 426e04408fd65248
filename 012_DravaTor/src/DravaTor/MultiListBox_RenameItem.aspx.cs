/*
 * A popup page that renames an item in a list box on its opener window, mostly through generated
 * browser script. The query string supplies the title, the validator message, the opener list box
 * id (lb) and the opener button id (bt). On first load, script copies the opener's selected option
 * value into hf and its text into tb. Saving calls renameItem in the browser and runs server
 * validation on postback.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Text;
	using DravaTor.C;

	/// <summary>
	///		Summary description for MultiListBox_RenameItem.
	/// </summary>
	public class MultiListBox_RenameItem : System.Web.UI.Page
	{
		protected Label lblWait;
		protected TextBox tb;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected HtmlInputHidden hf;
		protected Literal lTitle;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected Literal lJavaScript;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected RequiredFieldValidator rfv;
		protected Table HeaderTable;

		/// <summary>
		///		User
		/// </summary>
		C.User user;

		/// <summary>
		///		On Load Page State
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() {return Web.ViewState.Decompress(Page);}

		/// <summary>
		///		On Save Page State
		/// </summary>
		protected override void SavePageStateToPersistenceMedium(object viewState) {Web.ViewState.Compress(Page, viewState);}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				C.Client.ActivateClick(C.Client.Event.Set, tb, null, btSave);
				btSave.Text = user.Dictionary[781];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				// Reads the onclick already set by SetWaitButton and appends renameItem(), so the
				// earlier script runs first.
				C.Controls.bt_OnClick(btSave, btSave.Attributes["onclick"] + " renameItem();");
			}

			lTitle.Text = C.ViewFields.Title.Html(Request.QueryString["title"], user);

			C.Controls.Fill(rfv, Request.QueryString["error"]);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			// renameItem leaves an empty name alone. Otherwise it finds the first opener option
			// whose value equals hf, sets its text to tb, clicks the opener button given by bt,
			// and closes the window.
			sb.Append("function renameItem() { if (" + C.Client.ID(tb) + ".value == '') return; ");
			Client.Try1(sb);
			sb.Append("var lb = opener.document.getElementById('" + Client.Text(Request.QueryString["lb"]) + "'); for (var i = 0; i < lb.options.length; i++) if (lb.options[i].value == " + C.Client.ID(hf) + ".value) { innerText2(lb.options[i], " + C.Client.ID(tb) + ".value); opener.document.getElementById('" + Client.Text(Request.QueryString["bt"]) + "').click(); break; } window.close();");
			Client.Try2(sb);
			sb.Append(" } ");

			// Only the first load seeds hf and tb from the opener's selection; on postback the
			// posted values are kept rather than reset.
			if (!Page.IsPostBack)
			{
				Client.Try1(sb);
				sb.Append("var lb = opener.document.getElementById('" + Client.Text(Request.QueryString["lb"]) + "'); " + C.Client.ID(hf) + ".value = ddl_SelectedItem_Value(lb); " + C.Client.ID(tb) + ".value = ddl_SelectedItem_Text(lb);");
				Client.Try2(sb);
			}

			sb.Append(Client.Focus(tb));
			sb.Append("function lo() { docready = true; " + C.Client.Resize(Table1, false) + " }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			C.Validation.Setup(vs, user); 
			vs.HeaderText = "";
			DomLib.Setup(Page);
		}

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// user must be set before HeaderTable.Init, which reads the header caption from
			// user.Dictionary.
			user = C.User.Current;
			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {user.Dictionary[385]}, new HtmlTable[] {Table2}, null);
		}

		/// <summary>
		///		Required method for ASP.NET Web Form Designer support, do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// Both outcomes end the handler here, because the rename itself is done by the browser
			// script.
			if (!C.Validation.Validate(Page, vs, vsjs))
				return;
		}
	}
}
