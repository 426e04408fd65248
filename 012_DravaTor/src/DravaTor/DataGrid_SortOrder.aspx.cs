/*
 * Lets a user pick records and store their chosen order as numbers in an integer field of the
 * current form. On first load it fills two dropdowns from the form's column info. ddl picks the
 * display column, with a leading "(…)" item of value "0" that stands for all export columns
 * joined. ddl2 picks the column that receives the order. bt_Click runs the query held in HfValue1
 * and loads id/name pairs into mlb. btSave_Click then writes each selected item's 1-based position
 * into the ddl2 column and saves.
 */
namespace DravaTor
{
	using System;
	using System.Text;
	using System.Data;
	using System.Collections;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;

	public class DataGrid_SortOrder : Page
	{
		protected HtmlTable Table1;
		protected HtmlGenericControl lblText;
		protected HtmlTable Table2;
		protected RequiredFieldValidator rfv;
		protected RequiredFieldValidator rfv2;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected MultiListBox mlb;
		protected ImageButton bt;
		protected DropDownList ddl;
		protected DropDownList ddl2;
		protected HtmlGenericControl lblSortOrder;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected Literal lJavaScript;
		protected HfValue HfValue1;
		private C.User user;

		/// <summary>
		/// Page state goes through Web.ViewState's Decompress and Compress in place of the base
		/// class storage.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium () => Web.ViewState.Decompress (Page);
		protected override void SavePageStateToPersistenceMedium (object viewState) => Web.ViewState.Compress (Page, viewState);
		void Page_Load (object sender, EventArgs e)
		{
			if (!Page.IsPostBack) {
				// Runs on the first request only, because view state carries these values across
				// postbacks.
				bt.ToolTip = user.Dictionary [697];
				btSave.Text = user.Dictionary [819];
				C.Client.SetWaitButton (ToolbarTable, 0, btSave, lblWait, user);
				DataTable dt = C.ColumnInfo.Get (C.QS.Form, true, false, true, user, null);
				ddl.DataSource = ddl2.DataSource = dt;
				ddl.DataBind ();
				ddl2.DataBind ();
				ddl.Items.Insert (0, new ListItem ('(' + user.Dictionary [49] + ')', "0"));
				foreach (DataRow dr in dt.Rows) {
					// ddl2 keeps a column only if its type is TextBox, its validation is Integer
					// and editmode is true. Attachment columns are dropped from ddl.
					if (dr ["type"].ToString () != "TextBox" || dr ["validation"].ToString () != "Integer" || !Parser.ToBool (dr ["editmode"]))
						ddl2.Items.Remove (ddl2.Items.FindByValue (dr ["dbname"].ToString ()));
					if (NgType.IsAttachment (dr ["type"].ToString ()))
						ddl.Items.Remove (ddl.Items.FindByValue (dr ["dbname"].ToString ()));
					}
				// The ddl2 row is shown only when ddl2 holds more than one item. Rows 2 and 3 stay
				// hidden until bt_Click reveals them.
				Table2.Rows [1].Visible = ddl2.Items.Count > 1;
				Table2.Rows [2].Visible = Table2.Rows [3].Visible = false;
				mlb.DenyMove = true;
				mlb.Rows = 30;
				dt.Dispose ();
				dt = null;
				}
			// Titles, labels and validator texts are set on every request, postbacks included.
			lTitle.Text = C.ViewFields.Title.Html (user.Dictionary [917], user);
			C.Controls.Fill (lblText, C.Html.RequiredField (user.Dictionary [971]), ddl);
			C.Controls.Fill (rfv, user.Dictionary [971]);
			C.Controls.Fill (lblSortOrder, C.Html.RequiredField (user.Dictionary [917]), ddl2);
			C.Controls.Fill (rfv2, user.Dictionary [917]);
			mlb.SetMaxWidth ();
			C.Validation.Setup (vs, user);
			StringBuilder s = new StringBuilder ();
			Client.JavaScript1 (s);
			C.Client.Images (s, true, false, null, false, user);
			// The emitted lo function sets docready and then adds the resize script for Table1.
			s.Append ("function lo() { docready = true; ");
			s.Append (C.Client.Resize (Table1, false));
			s.Append (" }");
			Client.JavaScript2 (s);
			lJavaScript.Text = s.ToString ();
			DomLib.Setup (Page);
			}
		protected override void OnInit (EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent ();
			base.OnInit (e);
			// user is set here, before Page_Load reads it. HeaderTable.Init comes after it because
			// it uses user.Dictionary.
			user = C.User.Current;
			C.HeaderTable.Init (Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string [] { user.Dictionary [385] }, new HtmlTable [] { Table2 }, null);
			}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			this.bt.Click += new System.Web.UI.ImageClickEventHandler (this.bt_Click);
			this.btSave.Click += new System.EventHandler (this.btSave_Click);
			this.Load += new System.EventHandler (this.Page_Load);
		}
		
		void bt_Click (object sender, ImageClickEventArgs e)
		{
			DbConnection conn = new DbConnection (C.Conn.ConnectionString);
			conn.Open ();
			string q = HfValue1.Value;
			// When a pid query value exists, the text ".pid = 0 " is rewritten. For example,
			// pid=12 turns it into ".pid = 12 ".
			if (Request.QueryString ["pid"] != null)
				q = q.Replace (".pid = 0 ", ".pid = " + Parser.ToInt32 (Request.QueryString ["pid"]) + ' ');
			// If Kept returns false, an empty table is used, so the loop adds nothing and mlb ends
			// up empty.
			DataTable dt = C.HfValue.Kept (HfValue1.Value) ? Data.Get (q, conn) : new DataTable ();
			DataTable ns = new DataTable ();
			// cols is loaded only when the leading "(…)" item of ddl is selected. Otherwise the
			// single selected column is read.
			DataTable cols = ddl.SelectedIndex != 0 ? null : C.Export.GetColumns (new C.QueryBuilder (C.QS.QID, user, conn), false, false, false, user, conn);
			ns.Columns.Add ("id");
			ns.Columns.Add ("name");
			int maxl = 100;
			string s;
			foreach (DataRow dr in dt.Rows) {
				if (cols == null)
					s = dr [ddl.SelectedValue].ToString ();
				else {
					s = "";
					// Column values are joined with " * ". For example, "A" and "B" become "A *
					// B".
					for (int j = 0; j < cols.Rows.Count; j++) {
						if (s.Length != 0)
							s += " * ";
						s += dr [cols.Rows [j] ["dbname"].ToString ()].ToString ();
						}
					}
				// Names over 100 characters are cut to 97 characters plus "...". A 150-character
				// value therefore ends at exactly 100.
				if (s.Length > maxl)
					s = user.Join ("", s.Substring (0, maxl - 3), "...");
				// Line breaks and tags are stripped after truncation, so tag characters count
				// toward the limit.
				ns.Rows.Add (new object [] {dr ["id"], Html.RemoveTags (s.Replace ("\r\n", " "))});
				}
			mlb.SetAvailable (ns);
			mlb.SelectAll ();
			// Loading the list shows it, enables saving and unhides rows 2 and 3.
			mlb.Visible = btSave.Enabled = Table2.Rows [2].Visible = Table2.Rows [3].Visible = true;
			dt.Dispose ();
			dt = null;
			ns.Dispose ();
			ns = null;
			if (cols != null) {
				cols.Dispose ();
				cols = null;
				}
			conn.Close ();
			conn.Dispose ();
			}

		void btSave_Click (object sender, EventArgs e)
		{
			if (!C.Validation.Validate (Page, vs, vsjs))
				return;
			if (C.Sys.Demo)
				C.Client.Close (Response);
			ArrayList items = mlb.Selected;
			if (items.Count != 0) {
				DbConnection conn = new DbConnection (C.Conn.ConnectionString);
				conn.Open ();
				// Loads the form rows whose ids are among the selected items.
				C.DataSaverSynchro synchro = new C.DataSaverSynchro (C.QS.Form, "id IN (" + C.Rights.Ids (items) + ")", user, conn);
				// An item's position in Selected becomes its order value. For example, the third
				// item gets 3. Ids with no matching row are skipped.
				for (int i = 0; i < items.Count; i++) {
					int pr = Parser.ToInt32 (items [i]);
					foreach (DataRow dr in synchro.newdata.Rows) {
						if ((int) dr ["id"] == pr) {
							dr [ddl2.SelectedValue] = i + 1;
							break;
							}
						}
					}

				synchro.Save (false, null, null, conn);
				C.SynchroThread t = new C.SynchroThread ("DataGrid/SortOrder", user, conn);
				t.Start ();
				conn.Close ();
				conn.Dispose ();
				synchro.Dispose ();
				synchro = null;
				}
			// The opener is refreshed and the window closed even when no items were selected.
			C.Client.RefreshOpener (Response, null);
			C.Client.Close (Response);
			}
		}
	}
