/*
 * Runs a popup that assigns a value to one column of a form and then writes the result back into
 * fields of the window that opened it. OnInit opens a DbConnection and loads the column named by
 * the ID query value. It wraps that column in an ExtendedColumnInfo, adds a title and a line
 * space, lays them out and builds the controls. Page_Load fills those controls on the first
 * request and emits sizing CSS and client script. btSave_Click validates, writes the chosen value
 * into the opener and closes the window, and Form2_Unload disposes what OnInit created.
 */
using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Threading;
using C = DravaTor.C;
using DravaTor.C;

namespace DravaTor
{
	public partial class Form2 : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Literal title;
		protected System.Web.UI.WebControls.PlaceHolder ph;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfv;
		protected System.Web.UI.WebControls.Literal style;

		private C.ExtendedColumnInfo eci;
		/// <summary>
		/// Opened in OnInit and used by Page_Load and the column objects; Form2_Unload closes and
		/// disposes it.
		/// </summary>
		private DbConnection conn;
		private C.User user;
		private C.ColumnInfo ci;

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
			title.Text = user.Dictionary[79];
			if (!this.Page.IsPostBack)
			{
				// Views, and columns where AllowMultipleAssignment rejects the type and flags, get
				// the window closed; btSave_Click repeats the same test before writing to the
				// opener.
				if (ci.FormInfo.View || !C.ColumnInfo.AllowMultipleAssignment(ci.Type == "ForeignKey" || ci.MultipleAssignment, ci.Type, ci.ReadOnly, ci.Hidden))
				{
					C.Client.Close(Response);
				}
					
				btSave.Text = user.Dictionary[819];
				C.Controls.bt_OnClick(btSave, "if (!confirm2('" + user.Dictionary[80] + "')) return false;");
				C.Client.SetWaitButton(ToolbarTable, 1, btSave, lblWait, user);

				// The saver is stored on eci so FillControls can use it and so Form2_Unload can
				// dispose it.
				C.DataSaverSynchro ds = new C.DataSaverSynchro(ci.FormInfo.ID, 0, user, conn);
				eci.ds = ds;
				eci.FillControls(this.Page, 0, true);

				StringBuilder sb = new StringBuilder();
				// Classes f0 and f1 take the widths measured into eci.max[0] and eci.max[1]; f2 is
				// fixed at 200px.
				sb.Append("<style type=\"text/css\">.f0 { width: ");
				sb.Append(eci.max[0]);
				sb.Append("px; height: 1px; line-height: 1px; font-size: 1px; } .f1 { width: ");
				sb.Append(eci.max[1]);
				sb.Append("px; height: 1px; line-height: 1px; font-size: 1px; } .f2 { width: 200px; height: 1px; line-height: 1px; font-size: 1px; }</style>");
				style.Text = sb.ToString();

				// With client validation on, the page alerts and closes itself if the validator
				// script (Page_ClientValidate) did not load.
				if (DomLib.ClientValidation)
				{
					conn.ClientEvents.OnLoad.Append("if (typeof(Page_ClientValidate) == 'undefined') { ");
					conn.ClientEvents.OnLoad.Append(C.Client.Alert(user.Dictionary[1048]));
					conn.ClientEvents.OnLoad.Append(" window.close(); }");
				}

				conn.ClientEvents.OnLoad.Append("jsResizeWindow(");
				// The window width is 800 when the two measured widths sum past 500, else 600; for
				// example 300 + 250 = 550 gives 800, while 200 + 300 = 500 gives 600.
				conn.ClientEvents.OnLoad.Append(eci.max[0] + eci.max[1] > 500 ? 800 : 600);
				conn.ClientEvents.OnLoad.Append(", offsetTop2(");
				conn.ClientEvents.OnLoad.Append(C.Client.ID(ToolbarTable));
				conn.ClientEvents.OnLoad.Append(", true) - jsN(document.body.topMargin), 8, 8, 8, 8, false, false); ");
				conn.ClientEvents.OnLoad.Append(DomLib.IsGecko ? "window.scrollbars.visible = true;" : "document.body.scroll = 'yes';");
				conn.ClientEvents.Register(lJavaScript);

				sb = new StringBuilder();
				Client.JavaScript1(sb);
				C.Client.Images(sb, true, false, null, false, user);
				Client.JavaScript2(sb);
				// The += keeps any text the literal already holds.
				lJavaScript.Text += sb.ToString();
			}
			// These run on postbacks too, so validation summary and DOM setup apply on every
			// request.
			C.Validation.Setup(vs, user);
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

			// The connection is opened here because the column objects below need it to build
			// their controls. Controls made in OnInit exist before view state is restored, so they
			// survive postbacks.
			conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			user = C.User.Current;
			user.Preview = true;
			Thread.CurrentThread.CurrentCulture = Parser.DateCulture;
			C.Client.RegisterDateSeparator(this.Page, user);

			ci = new C.ColumnInfo(C.QS.ID, true, conn);
			eci = new C.ExtendedColumnInfo(ci.ID, user, conn);
			eci.InfoColumn = eci.multipleAssignment = true;

			// A title column with ID -1 and SortID 1 is inserted at position 0, and a line space
			// with ID -2 and SortID 3 is appended. AnalyzeLayout then runs over the full set.
			C.Columns.Title ti = new C.Columns.Title(0, null);
			ti.ID = -1;
			ti.SortID = 1;
			ti.Text = Html.InNobr(user.Dictionary[79]);
			eci.InsertAt(ti, 0);

			C.Columns.Space space = new C.Columns.Space(0, null);
			space.ID = -2;
			space.SortID = 3;
			space.Line = true;			
			eci.Add(space);

			eci.AnalyzeLayout();
			eci.InitControls(this.Page, ph, ToolbarTable, null);

			// Unload is wired on every request, so the disposal below always gets its chance to
			// run.
			Unload += new System.EventHandler(Form2_Unload);
		}

		private void Form2_Unload(object sender, System.EventArgs e)
		{
			if (eci != null)
			{
				if (eci.ds != null)
				{
					eci.ds.Dispose();
					eci.ds = null;
				}
				eci.Dispose();
				eci = null;
			}
			// The IsDisposed check skips Close and Dispose when the connection was already
			// disposed.
			if (!conn.IsDisposed)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btSave_Click(object sender, System.EventArgs e)
		{
			// A failed validation stops here; demo mode goes straight to Close.
			if (!C.Validation.Validate(this.Page, vs, vsjs)) return;
			if (C.Sys.Demo) C.Client.Close(Response);
				
			if (!ci.FormInfo.View && C.ColumnInfo.AllowMultipleAssignment(ci.Type == "ForeignKey" || ci.MultipleAssignment, ci.Type, ci.ReadOnly, ci.Hidden))
			{
				// The opener element IDs come from the hfCCh_ID, hfCCh_Value and btCCh query
				// values, with null treated as empty. The script sets the first element to the
				// column ID and the second to the value of control set 1, then clicks the button;
				// Client.Text escapes the inserted strings and Client.Try wraps the whole script.
				Response.Write(Client.JavaScript(Client.Try("opener.document.getElementById('" + Client.Text(Request.QueryString["hfCCh_ID"] ?? "") + "').value = '" + ci.ID + "'; opener.document.getElementById('" + Client.Text(Request.QueryString["hfCCh_Value"] ?? "") + "').value = '" + Client.Text(eci.GetValue(this.Page, 1, true).ToString()) + "'; opener.document.getElementById('" + Client.Text(Request.QueryString["btCCh"] ?? "") + "').click();")));
			}
			C.Client.Close(Response);
		}
	}
}
