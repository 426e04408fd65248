/*
 * Sends one SMS from a popup window over two requests. The first request decrypts the query string
 * into the literal qs, shows its fourth field, loads gateway values into set1, set2 and im2, and
 * waits for input in tb. qs keeps the decrypted text across the postback, so btOK_Click can split
 * it again and call SendSms with the fields, tb and the gateway values. The handler then shows the
 * cleaned reply in l2, hides the input table and Cancel button, and leaves btOK only closing the
 * window.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;

	public partial class ConfirmSMS : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.WebControls.Button btOK;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Image im2;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Literal set1;
		protected System.Web.UI.WebControls.Literal set2;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.Literal l2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblCode;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblMessage;
		protected System.Web.UI.WebControls.Label lbl;
		protected System.Web.UI.WebControls.Literal qs;
		protected System.Web.UI.WebControls.Button btCancel;

		/// <summary>
		/// Set in OnInit, which runs before Load, so both handlers can read user.Dictionary.
		/// </summary>
		DravaTor.C.User user;

		/// <summary>
		/// View state goes through DravaTor.Web.ViewState in both directions; load and save must
		/// stay paired or postbacks cannot restore the page.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
			{ return DravaTor.Web.ViewState.Decompress(this.Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState)
			{ DravaTor.Web.ViewState.Compress(this.Page, viewState); }

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!this.Page.IsPostBack)
			{
				qs.Text = C.Security.DecryptQueryString(C.Security.key_Download);
				// Fields are separated by character code 8, so index 3 is the fourth field;
				// encoding before replacing line breaks leaves the added <br> tags as the only
				// markup.
				lbl.Text = Server.HtmlEncode(qs.Text.Split(Convert.ToChar(8))[3]).Replace("\r\n", "<br>");

				C.MobileNumber.LoadGateway(set1, set2, im2);

				C.Client.ActivateClick(C.Client.Event.Set, tb, null, btOK);
				// The button is disabled 200 ms later instead of at once, because a disabled
				// submit button is not posted and its Click event would not be raised.
				btOK.Attributes["onclick"] = "this.value = '" + user.Dictionary[734] + "'; this.style.width = '140px'; setTimeout('" + C.Client.ID(btOK, true) + ".disabled = true;', 200);";
			}

			C.Controls.Fill(lblMessage, user.Dictionary[566], null);
			C.Controls.Fill(lblCode, user.Dictionary[168], tb);

			btCancel.Text = user.Dictionary[120];
			btCancel.Attributes["onclick"] = "window.close(); return false;";

			C.Controls.SetGradient(Table1.Rows[1].Cells[0].Style);

			ClientEvents cs1 = new ClientEvents();
			cs1.OnLoad.Append(C.Client.Resize(Table1, 0, 0, 0, 0, true, false));
			cs1.OnLoad.Append(Client.Focus(tb));
			cs1.Register(l);

			DomLib.Setup(Page);
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
		}
		
		private void InitializeComponent()
			{ this.btOK.Click += new System.EventHandler(this.btOK_Click); this.Load += new System.EventHandler(this.Page_Load); }

		private void btOK_Click(object sender, System.EventArgs e)
		{
			int i;

			string s = qs.Text;
			string[] ss = s.Split(Convert.ToChar(8));
			C.MobileNumber number = C.MobileNumber.Eval(ss[0], ss[1]);
			// When Eval returns null for fields 0 and 1, a default MobileNumber sends instead.
			if (number == null) number = new C.MobileNumber();
			string result = number.SendSms(C.MobileNumber.Eval("", ss[2]), ss[3], tb.Text, set1.Text, set2.Text);

			// Cuts the reply around the text CONTENT COLUMN: pass 0 keeps what follows the first
			// '>' after the marker, and pass 1 keeps everything up to and including the '>' after
			// the next marker. For 'a<x CONTENT COLUMN>body<y CONTENT COLUMN>z' this leaves
			// 'body<y CONTENT COLUMN>'; without a marker the reply is kept whole.
			for (int j = 0; j < 2; j++)
			{
				i = result.IndexOf("CONTENT COLUMN");
				if (i == -1) break;
				i = result.IndexOf('>', i);
				if (i != -1) result = (j == 0 ? result.Substring(i + 1) : result.Substring(0, i + 1));
			}

			l2.Text = Html.RemoveTags(result).Replace("Reklama", "").Replace("&nbsp;", "").Trim(); 

			Table3.Visible = btCancel.Visible = false;
			btOK.Attributes["onclick"] = "window.close(); return false;";

			ClientEvents cs = new ClientEvents();
			cs.OnLoad.Append(C.Client.Resize(Table1, 0, 0, 0, 0, true, false));
			cs.OnLoad.Append(Client.Focus(btOK));
			cs.Register(l);
		}
	}
}
