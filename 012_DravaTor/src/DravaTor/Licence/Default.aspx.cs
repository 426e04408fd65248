/*
 * Issues and reads back encrypted licence strings, behind a one-time code that is mailed out when
 * the page is first opened. bt_Click checks the code typed into tbCode and swaps Table1 for
 * Table2, which holds the licence form. btRequest_Click fills the form from an encrypted request
 * and btLicence_Click fills it from an existing licence. Both may also pull stored values from
 * ng_licence by MAC. bt2_Click turns the form back into a licence string, saves it to ng_licence,
 * mails a summary and sends the licence as a text file download.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Threading;
using System.Management;
using System.Data.Common;
using DravaTor;
using DravaTor.C;
using DravaTor.Web;
using Page = System.Web.UI.Page;

namespace DravaTor.Licence
{
	public class Default : Page
	{
		const string from = "licence.manager@mail.example";
		/// <summary>
		/// Kept encrypted and decrypted with key_LicenceManager and the shared IV each time it is
		/// added as a mail recipient, as is cc below.
		/// </summary>
		const string to = "HJ4jQytruj8cfe3FvZvgrnAdPRFJ0Lda1/4eAM+YOWA=";
		const string cc = "xCP6poWOEj6BayvGseXI3N5VFeYp/dLQQeRSmPEc9Lw=";

		protected TextBox tbMAC;
		protected RequiredFieldValidator rfvCount;
		protected Literal l;
		protected TextBox tbCode;
		protected Button btRequest;
		protected CheckBox chbOfficeExcel;
		protected CheckBox chbOfficeWord;
		protected CheckBox chbFileUpload;
		protected Button btLicence;
		protected TextBox tb;
		protected CheckBox chbOfficeMail;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected Label lblCode;
		protected Button bt2;
		protected Button bt;
		protected Literal lFocus;
		protected TextBox tbCompany;
		protected TextBox tbEmail;
		protected CheckBox chbGallery;
		protected TextBox tbValidUntil;
		protected RangeValidator rvValidUntil;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected TextBox tbProductKey;
		/// <summary>
		/// View state goes through DravaTor.Web.ViewState in both directions, so the two overrides
		/// must stay a matched pair.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() { return DravaTor.Web.ViewState.Decompress(Page); }
		protected override void SavePageStateToPersistenceMedium(object viewState) { DravaTor.Web.ViewState.Compress(Page, viewState); }
		protected CheckBox chbOfficeChart;
		protected CheckBox chbOfficeElearning;
		protected CheckBox chbOfficePdf;
		protected TextBox tbCount;
		protected RangeValidator rvCount;
		protected TextBox tbCount2;
		protected RangeValidator rvCount2;
		protected _Title title;

		/// <summary>
		/// Set in OnInit; supplies mail settings, validation setup and the save context.
		/// </summary>
		User user;

		#region "Web Form Designer generated code"
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// With the thread culture set here, the date that btRequest_Click reads from the
			// database is written into tbValidUntil in the same culture that bt2_Click later
			// parses it with.
			Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
			
			user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.btRequest.Click += new System.EventHandler(this.btRequest_Click);
			this.btLicence.Click += new System.EventHandler(this.btLicence_Click);
			this.bt2.Click += new System.EventHandler(this.bt2_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// history.forward() sends the browser forward again whenever the user steps back onto
			// this page.
			Page.RegisterClientScriptBlock("history.forward", Client.JavaScript("history.forward();"));

			title.FillControl("Licence Manager", 0, 0);
			title.SetUserMode();
			
			// The code is issued once, on the first GET; postbacks reuse the one held in lblCode.
			if(!Page.IsPostBack)
			{
				string code = DravaTor.C.Security.GetTempPassword();
				Table2.Visible = false;
				Client.ActivateClick(Client.Event.Set, tbCode, null, bt);
				// Only the encrypted code is kept in the hidden label, and its Text persists
				// across postbacks. bt_Click decrypts it again with the same key and IV to
				// compare.
				lblCode.Text = DravaTor.C.Security.Encrypt(code, DravaTor.C.Security.key_LicenceManager, DravaTor.C.Security.IV);
				lblCode.Visible = false;

				Independentsoft.Email.Mime.Message m = new Independentsoft.Email.Mime.Message();
				m.From.EmailAddress = from;
				m.To.Add(DravaTor.C.Security.Decrypt(to, DravaTor.C.Security.key_LicenceManager, DravaTor.C.Security.IV));
				m.Cc.Add(DravaTor.C.Security.Decrypt(cc, DravaTor.C.Security.key_LicenceManager, DravaTor.C.Security.IV));
				m.Subject = "Autentizacni kod";
				// The plain code goes only into the mail body and is never written to the page.
				m.Body = code;
				Smtp.Send(m, null, null, user.Settings, null);
						
				// The alert tells the user, in Czech, that the code will be delivered to their
				// mobile phone.
				l.Text = Client.JavaScript(DravaTor.C.Client.Alert("Autentizační kód vám bude doručen na váš mobilní telefon."));
				lFocus.Text = Client.JavaScript(Client.Focus(tbCode));
			}
			
			DravaTor.C.Validation.Setup(vs, user);
			DomLib.Setup(Page);
		}

		private void bt_Click(object sender, System.EventArgs e)
		{
			// The input is trimmed before comparing. If no code was stored, the empty lblCode text
			// rejects the input even when both sides match.
			if(tbCode.Text.Trim() != DravaTor.C.Security.Decrypt(lblCode.Text, DravaTor.C.Security.key_LicenceManager, DravaTor.C.Security.IV) || lblCode.Text.Length == 0)
			{
				l.Text = Client.JavaScript(DravaTor.C.Client.Alert("Váš autentizační kód je chybný."));
				lFocus.Text = Client.JavaScript(Client.Focus(tbCode));
				return;
			}

			// Table2 holds the licence form and stays hidden until the code matches.
			Table1.Visible = false;
			Table2.Visible = true;
			lFocus.Text = Client.JavaScript(Client.Focus(tbMAC));
		}

		private void btRequest_Click(object sender, System.EventArgs e)
		{
			lFocus.Text = Client.JavaScript(Client.Focus(tb));

			tb.Text = tb.Text.Trim();
			if(tb.Text != "")
			{
				try
				{
					// A request is decrypted with key_Request and not with the licence key. Any
					// failure here or a missing field falls through to the "request not valid"
					// alert.
					string s = DravaTor.C.Security.Decrypt(tb.Text, DravaTor.C.Security.key_Request, DravaTor.C.Security.IV);
					// Fields are separated by character 8 and only the even slots are read. For
					// "M\bx\bFirm\by\bmail" this gives MAC "M", company "Firm" and e-mail "mail".
					string[] a = s.Split(Convert.ToChar(8));
					tbMAC.Text = a[0];
					tbCompany.Text = a[2];
					tbEmail.Text = a[4];

					// The product key is optional and is read only when the request has at least
					// seven parts.
					if(a.Length > 6)
					{
						tbProductKey.Text = a[6];
					}
					
					// The stored row is looked up only when the request comes from a different MAC
					// than the one Licence.MAC() returns.
					if(tbMAC.Text != DravaTor.C.Licence.MAC())
					{
						DbConnection conn = new DbConnection(Conn.ConnectionString);
						conn.Open();

						try
						{
							DataTable tab = Data.Get(
								"SELECT ng_pocetlicenci, ng_pocetexternichlicenci, ng_omezenaplatnost, ng_mail, ng_excel, ng_word, ng_pdf, ng_chart, ng_elearning, ng_fileupload, ng_gallery " +
								"FROM ng_licence " +
								"WHERE ng_mac = " + ParserSql.ToString(tbMAC.Text),
								conn);

							if(tab.Rows.Count != 0)
							{
								tbCount.Text = tab.Rows[0]["ng_pocetlicenci"].ToString();
								tbCount2.Text = tab.Rows[0]["ng_pocetexternichlicenci"].ToString();
								tbValidUntil.Text = tab.Rows[0]["ng_omezenaplatnost"].ToString();
								// A flag counts as set when its column holds any non-empty text.
								// bt2_Click writes "Ano" or "" to match this.
								chbOfficeMail.Checked = tab.Rows[0]["ng_mail"].ToString().Length != 0;
								chbOfficeExcel.Checked = tab.Rows[0]["ng_excel"].ToString().Length != 0;
								chbOfficeWord.Checked = tab.Rows[0]["ng_word"].ToString().Length != 0;
								chbOfficePdf.Checked = tab.Rows[0]["ng_pdf"].ToString().Length != 0;
								chbOfficeChart.Checked = tab.Rows[0]["ng_chart"].ToString().Length != 0;
								chbOfficeElearning.Checked = tab.Rows[0]["ng_elearning"].ToString().Length != 0;
								chbFileUpload.Checked = tab.Rows[0]["ng_fileupload"].ToString().Length != 0;
								chbGallery.Checked = tab.Rows[0]["ng_gallery"].ToString().Length != 0;
							}

							tab.Dispose();
							tab = null;
						}
						catch
						{
						}

						conn.Close();
						conn.Dispose();
					}

					// Clears the pasted request so the field is ready for the next one.
					tb.Text = "";
					lFocus.Text = Client.JavaScript(Client.Focus(tbCount));
				}
				catch
				{
					l.Text = Client.JavaScript(DravaTor.C.Client.Alert("Žádost není platná."));
				}
			}
		}

		private void btLicence_Click(object sender, System.EventArgs e)
		{
			lFocus.Text = Client.JavaScript(Client.Focus(tb));

			tb.Text = tb.Text.Trim();
			if(tb.Text != "")
			{
				try
				{
					// Decrypts with key_Licence, the same key bt2_Click uses to build the string.
					string s = DravaTor.C.Security.Decrypt(tb.Text, DravaTor.C.Security.key_Licence, DravaTor.C.Security.IV);
					// The layout is MAC;count;optional tokens. For "AB;25;EXTERNAL5;OfficeWord"
					// the count is 25, the external count is 5 and Word is checked.
					string[] a = s.Split(';');
					tbMAC.Text = a[0];
					tbCount.Text = a[1];
					// The licence carries no company, e-mail or product key. These are cleared so
					// values from an earlier fill do not survive when the database has no row.
					tbCompany.Text = tbEmail.Text = tbProductKey.Text = tbCount2.Text = tbValidUntil.Text = "";
					for(int i=2; i<a.Length; i++)
					{
						if(a[i].StartsWith("EXTERNAL"))
						{
							// Substring(8) drops the "EXTERNAL" prefix. Only the first such token
							// is used.
							tbCount2.Text = a[i].Substring(8);
							break;
						}
					}
					for(int i=2; i<a.Length; i++)
					{
						if(a[i].StartsWith("VALIDUNTIL"))
						{
							// Substring(10) drops the "VALIDUNTIL" prefix.
							tbValidUntil.Text = a[i].Substring(10);
							break;
						}
					}
					// All flags are reset first, so only the tokens present in this licence end up
					// checked.
					chbOfficeMail.Checked = chbOfficeExcel.Checked = chbOfficeWord.Checked = chbOfficePdf.Checked = chbOfficeChart.Checked = chbOfficeElearning.Checked = chbFileUpload.Checked = chbGallery.Checked = false;
					for(int i=2; i<a.Length; i++)
					{
						switch(a[i])
						{
							case "OfficeMail": chbOfficeMail.Checked = true; break;
							case "OfficeExcel": chbOfficeExcel.Checked = true; break;
							case "OfficeWord": chbOfficeWord.Checked = true; break;
							case "OfficePdf": chbOfficePdf.Checked = true; break;
							case "OfficeChart": chbOfficeChart.Checked = true; break;
							case "OfficeElearning": chbOfficeElearning.Checked = true; break;
							case "FileUpload": chbFileUpload.Checked = true; break;
							case "Gallery": chbGallery.Checked = true; break;
						}
					}

					DbConnection conn = new DbConnection(Conn.ConnectionString);
					conn.Open();
					// The company, e-mail and product key come from the stored row for this MAC.
					// If there is no row, they stay blank.
					DbCommand comm = new DbCommand("SELECT ng_firma, ng_email, ng_productkey FROM ng_licence WHERE ng_mac = " + ParserSql.ToString(tbMAC.Text), conn);
					try
					{
						DbDataReader reader = comm.ExecuteReader();
						if(reader.Read())
						{
							tbCompany.Text = reader[0].ToString();
							tbEmail.Text = reader[1].ToString();
							tbProductKey.Text = reader[2].ToString();
						}
						reader.Close();
					}
					catch
					{
					}
					comm.Dispose();
					conn.Close();
					conn.Dispose();

					tb.Text = "";
					lFocus.Text = Client.JavaScript(Client.Focus(tbCount));
				}
				catch
				{
					l.Text = Client.JavaScript(DravaTor.C.Client.Alert("Licence není platná."));
				}
			}
		}

		private void bt2_Click(object sender, System.EventArgs e)
		{
			// Builds the same ';' layout that btLicence_Click parses: MAC, count, optional
			// EXTERNAL and VALIDUNTIL, then one token per checked feature. Empty optional fields
			// are left out entirely.
			string fullLicence = DravaTor.C.Security.Encrypt(
				tbMAC.Text +
				";" + tbCount.Text +
				(tbCount2.Text.Length != 0 ? ";EXTERNAL" + tbCount2.Text : "") +
				(tbValidUntil.Text.Length != 0 ? ";VALIDUNTIL" + tbValidUntil.Text : "") +
				(chbOfficeMail.Checked ? ";OfficeMail" : "") +
				(chbOfficeExcel.Checked ? ";OfficeExcel" : "") +
				(chbOfficeWord.Checked ? ";OfficeWord" : "") +
				(chbOfficePdf.Checked ? ";OfficePdf" : "") +
				(chbOfficeChart.Checked ? ";OfficeChart" : "") +
				(chbOfficeElearning.Checked ? ";OfficeElearning" : "") +
				(chbFileUpload.Checked ? ";FileUpload" : "") +
				(chbGallery.Checked ? ";Gallery" : ""),
				DravaTor.C.Security.key_Licence, DravaTor.C.Security.IV);

			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				{
					DbCommand comm = new DbCommand(conn);
					FormInfo fiLicence = new FormInfo("ng_licence", conn);
					// Saving is attempted only when a form for ng_licence is found. The mail and
					// the download below happen either way.
					if(fiLicence.ID != 0)
					{
						try
						{
							// The record id is looked up by MAC, so a repeat licence for the same
							// MAC goes to that row.
							DataSaverSynchro ds = new DataSaverSynchro(fiLicence.ID, Data.ExecuteScalar2(
								"SELECT id FROM ng_licence WHERE ng_mac = " + ParserSql.ToString(tbMAC.Text), conn),
								user, conn);
							ds.Set("ng_mac", tbMAC.Text);
							ds.Set("ng_firma", tbCompany.Text);
							ds.Set("ng_email", tbEmail.Text);
							ds.Set("ng_productkey", tbProductKey.Text);
							ds.Set("ng_pocetlicenci", tbCount.Text);
							// The external count and the end date are written only when filled in.
							// Otherwise the columns are not set.
							if(tbCount2.Text.Length != 0)
							{
								ds.Set("ng_pocetexternichlicenci", Parser.ToInt32(tbCount2.Text));
							}
							if(tbValidUntil.Text.Length != 0)
							{
								// Parsed with Parser.DateCulture, the culture the rest of the page
								// uses for dates.
								ds.Set("ng_omezenaplatnost", DateTime.Parse(tbValidUntil.Text, Parser.DateCulture));
							}
							ds.Set("ng_mail", chbOfficeMail.Checked ? "Ano" : "");
							ds.Set("ng_excel", chbOfficeExcel.Checked ? "Ano" : "");
							ds.Set("ng_word", chbOfficeWord.Checked ? "Ano" : "");
							ds.Set("ng_pdf", chbOfficePdf.Checked ? "Ano" : "");
							ds.Set("ng_chart", chbOfficeChart.Checked ? "Ano" : "");
							ds.Set("ng_elearning", chbOfficeElearning.Checked ? "Ano" : "");
							ds.Set("ng_fileupload", chbFileUpload.Checked ? "Ano" : "");
							ds.Set("ng_gallery", chbGallery.Checked ? "Ano" : "");
							ds.Set("ng_licencniklic", fullLicence);
							ds.Save(false, null, comm, conn);
							ds.Dispose();
							ds = null;
						}
						catch
						{
						}
					}
					comm.Dispose();
				}

				// Diacritics are removed from the company name before it goes into the mail
				// subject.
				string company = DbName.RemoveDiacritics(tbCompany.Text);
				string password = null;
				Independentsoft.Email.Mime.Message m = new Independentsoft.Email.Mime.Message();
				m.From.EmailAddress = from;
				m.To.Add(DravaTor.C.Security.Decrypt(to, DravaTor.C.Security.key_LicenceManager, DravaTor.C.Security.IV));
				// The subject is the MAC, followed by the company in brackets when there is one.
				m.Subject = company.Length != 0 ? user.Join(" ", new object[] { tbMAC.Text, "(" + company + ")" }) : tbMAC.Text;
				// The body is produced by Licence.Get from the two counts and the feature flags,
				// not from fullLicence.
				m.Body = DravaTor.C.Licence.Get(new int[] { Parser.ToInt32(tbCount.Text), Parser.ToInt32(tbCount2.Text) },
					chbOfficeMail.Checked, chbOfficeExcel.Checked, chbOfficeWord.Checked, chbOfficePdf.Checked, chbOfficeChart.Checked, chbOfficeElearning.Checked, chbFileUpload.Checked, chbGallery.Checked, user);
				Smtp.Send(m, null, null, user.Settings, null);

				// Sends the encrypted licence to the browser as license.txt. When a ViewPage is
				// set in the query string, its URL is passed along as well.
				Template.Flush(Page, null, Template.FlushType.Text, fullLicence, ref password, ".txt", "license.txt", true, 0, QS.ViewPage == 0 ? null : "../ViewPage.aspx?viewpage=" + QS.ViewPage, user, conn, null);
			}
		}
	}
}
