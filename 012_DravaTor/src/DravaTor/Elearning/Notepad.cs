/*
 * Lets a user edit and save personal notes for one course in a rich text box, using rows in
 * ng_elpoznamky keyed by user id and QS_Course. On the first request, Page_Load loads the note
 * through GetData and sets the title, and the client script is rebuilt on every request.
 * btSave_Click saves the note through DataSaver unless Sys.Demo is set, and then closes the window
 * in either case. View state goes through compress and decompress helpers.
 */
using System;
using System.Text;
using System.Data;
using DravaTor.C;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.Elearning
{
	public class Notepad : System.Web.UI.Page
	{
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected Literal lTitle;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Literal lJavaScript;
		protected HtmlTable Table1___;
		protected DravaTor.RichTextBox rtb;

		User user;

		/// <summary>
		/// View state is not kept in the default way but routed through ViewState.Decompress and
		/// ViewState.Compress.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() {return DravaTor.Web.ViewState.Decompress(Page);}
		protected override void SavePageStateToPersistenceMedium(object viewState) {DravaTor.Web.ViewState.Compress(Page, viewState);}
		private void Page_Load(object sender, System.EventArgs e)
		{
			lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[673], user);
			// The database is only read on the first request; on postback rtb is not reloaded, so
			// the edited text reaches btSave_Click.
			if(!IsPostBack)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();
				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				DataTable comps = GetData(conn);
				// When no note exists, GetData supplies a new row whose DBNull value renders as an
				// empty string.
				rtb.Value = comps.Rows[0]["ng_poznamky"].ToString();
				rtb.Width = 750;
				rtb.Height = 364;

				comps = Data.Get("SELECT * FROM ng_elkurz WHERE id = " + DravaTor.C.Moduls.Elearning.QS_Course, conn);
				// If the course row exists, the generic title is replaced by one that includes the
				// course name.
				if(comps.Rows.Count != 0) lTitle.Text = C.ViewFields.Title.Html(user.Format(user.Dictionary[673] + " ke kurzu @", comps.Rows[0]["ng_kurz"]), user);
				comps.Dispose();
				comps = null;

				conn.Close();
				conn.Dispose();
			}

			StringBuilder javaScript = new StringBuilder();
			Client.JavaScript1(javaScript);
			javaScript.Append(rtb.ClientFocus(true));
			Client.Images_RichTextBox(javaScript);
			javaScript.Append("function lo() { docready = true; ");
			javaScript.Append(Client.Resize(Table1___, false));
			javaScript.Append(" }");
			Client.JavaScript2(javaScript);
			lJavaScript.Text = javaScript.ToString();
			DomLib.Setup(Page);
		}

		/// <summary>
		/// Always returns at least one row, adding an unsaved blank row when the user has no note
		/// for this course, so callers can read Rows[0] without checking.
		/// </summary>
		private DataTable GetData(DbConnection conn)
		{
			DataTable t = Data.Get("SELECT id, ng_poznamky FROM ng_elpoznamky WHERE pid = " + user.ID + " AND ng_kurz = " + DravaTor.C.Moduls.Elearning.QS_Course, conn);
			if(t.Rows.Count == 0) t.Rows.Add(t.NewRow());
			return t;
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
			// The header table is set up in OnInit after user is assigned, because the tab caption
			// comes from user.Dictionary.
			DravaTor.C.HeaderTable.Init(Table1___, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {user.Dictionary[674]}, new HtmlTable[] {rtb.Table}, null);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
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
			if(!Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				DbCommand comm = new DbCommand(conn);
				DataTable comps = GetData(conn);
				// DataSaver is given the id from the existing note row, or from the blank
				// placeholder row when the user has no note yet.
				DataSaver s = new DataSaver("ng_elpoznamky", Parser.ToInt32(comps.Rows[0]["id"]), comm);
				s.Add("pform", 1);
				s.Add("pid", user.ID);
				s.Add("ng_kurz", DravaTor.C.Moduls.Elearning.QS_Course);
				s.Add("ng_poznamky", rtb.Value);
				s.Execute();
				comm.Dispose();
				comps.Dispose();
				comps = null;
				conn.Close();
				conn.Dispose();
			}
			// The window is closed whether or not anything was saved.
			Client.Close(Response);
		}
	}
}
