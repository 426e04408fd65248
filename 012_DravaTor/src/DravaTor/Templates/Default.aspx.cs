/*
 * Serves a page where a user enters a password and then uploads replacement template files. On the
 * first click, while Table1 is visible, the entered text is encrypted with the key and IV from
 * DravaTor.C.Security and compared with templatespassword of the scompanies row with id 1. On a
 * match, Template.Get() is listed in the grid with a file input per row, and the encrypted text
 * stays in the pwd Literal. The second click checks pwd against the stored value again and saves
 * each matching upload under the Templates folder. View state is compressed through
 * DravaTor.Web.ViewState.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.Templates
{
	public class Default : Page
	{
		// EMSC. Begin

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
		protected Label lblMessage;
		protected _Title title;

		// EMSC. End.

		private DravaTor.C.User user;

		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		private void ShowError(string message)
		{
			// Hides the title, the password table, the grid and Table2, so the message placed in l
			// is all that remains.
			title.Visible = Table1.Visible = dg.Visible = Table2.Visible = false;

			l.Text = DravaTor.Email.Message.Container(message);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				foreach (Control ob in Page.Controls)
				if (ob is HtmlForm) {HtmlForm hf = (HtmlForm) ob; hf.Enctype = "multipart/form-data";}
			}

			title.FillControl(user.Dictionary[756], 0, 0); title.SetUserMode();

			DravaTor.C.Controls.Fill(lPassword, user.Dictionary[725], tb);

			lHelp.Text = user.Dictionary[1001] + Client.JavaScript(Client.Focus(tb));

			// The onclick handler replaces the caption, widens the button to 140px and disables it
			// 200 ms later; the delay lets the click submit, since a disabled button posts no
			// click.
			DravaTor.C.Client.ActivateClick(DravaTor.C.Client.Event.Set, tb, null, bt); bt.Attributes["onclick"] = "this.value = '" + user.Dictionary[734] + "'; this.style.width = '140px'; setTimeout('" + DravaTor.C.Client.ID(bt, true) + ".disabled = true;', 200);"; DomLib.Setup(Page);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
		}

		private void InitializeComponent()
		{   
			this.bt.Click += new EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion

		private void bt_Click(object sender, EventArgs e)
		{
			// Table1 is visible until the password is accepted; a match hides it, so the next
			// click takes the upload branch.
			if (Table1.Visible)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();

				string password = Data.ExecuteScalar("SELECT templatespassword FROM scompanies WHERE id = 1", conn);

				conn.Close(); conn.Dispose();

				// An empty entry is rejected without encrypting. Otherwise the encrypted text is
				// stored in pwd before the comparison, so the encrypted text, not the plain entry,
				// travels to the upload step.
				if (tb.Text.Length != 0)
				if ((pwd.Text = Security.Encrypt(tb.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV)) == password)
				{
					ArrayList list = DravaTor.C.Template.Get();

					// With no templates the error view is shown, but the title is made visible
					// again.
					if (list.Count == 0) {ShowError(user.Dictionary[676]); title.Visible = true; return;}

					Table1.Visible = false; 

					dg.DataSource = list; dg.DataBind();
					dg.Columns[0].ItemStyle.CssClass = "fl"; dg.Columns[2].ItemStyle.CssClass = "fr";

					for (int i = 0; i < list.Count; i++) 
					{
						// The first item's Literal injects table markup with a 120-pixel spacer
						// image, so that row's first cell gets its padding from the markup instead
						// of the style set on later rows.
						if (i == 0) {((Literal) dg.Items[i].FindControl("l")).Text = "<img src=../Images/1x1.gif width=120 height=1></td></tr><tr><td class=fl align=right style=\"padding-left: 10px; padding-right: 4px\">";}
						else {dg.Items[i].Cells[0].Attributes["style"] = "padding-left: 10px; padding-right: 4px";}

						dg.Items[i].Cells[2].Attributes["style"] = "padding-left: 4px; padding-right: 10px; width: 100%";
					}

					// Once rendered, im and im2 take the widths of the first cell of row 0 and the
					// second cell of row 1 of the grid.
					l.Text = Client.JavaScript(DravaTor.C.Client.ID(im) + ".width = " + DravaTor.C.Client.ID(dg) + ".rows[0].cells[0].offsetWidth; " + DravaTor.C.Client.ID(im2) + ".width = " + DravaTor.C.Client.ID(dg) + ".rows[1].cells[1].offsetWidth;");
			
					return;
				}

				DravaTor.C.Client.Error(Page, user.Dictionary[486], lblMessage);
			}
			else
			{
				try
				{
					// If Decrypt throws on the posted pwd value, the catch below shows the
					// exception message in place of the page.
					Security.Decrypt(pwd.Text, DravaTor.C.Security.key_Password, DravaTor.C.Security.IV);

					DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
					conn.Open();

					string password = Data.ExecuteScalar("SELECT templatespassword FROM scompanies WHERE id = 1", conn);

					conn.Close(); conn.Dispose();

					// pwd holds the encrypted text, so it is compared directly with the stored
					// value; an empty pwd is refused.
					if (pwd.Text.Length == 0 || pwd.Text != password)
					{
						DravaTor.C.Client.Error(Page, user.Dictionary[486], lblMessage);
						return;
					}

					foreach (DataGridItem ob in dg.Items)
					{
						HtmlInputFile f = (HtmlInputFile) ob.FindControl("file");

						if (f.PostedFile.ContentLength != 0) 
						{
							HyperLink hl = (HyperLink) ob.FindControl("hl");

							// A file is saved only when its name, with any client path dropped and
							// compared case-insensitively, equals its row's link text. It is
							// written under RootPath's Templates folder with the link text as its
							// name.
							if (System.IO.Path.GetFileName(f.PostedFile.FileName).ToLower() == hl.Text.ToLower())
							{
								f.PostedFile.SaveAs(System.Config.RootPath + "Templates\\" + hl.Text);
							}
						}
					}
	
					l.Text = user.Dictionary[348];

					// The confirmation script focuses the window, alerts the message and closes
					// the window.
					ShowError(l.Text + Client.JavaScript("window.focus(); " + DravaTor.C.Client.Alert(l.Text) + " window.close();"));
				}
				catch (Exception ex) {ShowError(ex.Message);}
			}
		}
	}
}
