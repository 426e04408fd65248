/*
 * Edits per-user display settings for one dataset (records per page and several show/hide options)
 * that are stored in susers_vf rows keyed by userid and dataset. On the first request, Page_Load
 * takes the dataset id from the query string, fills captions from the user's dictionary, and binds
 * the related queries to a grid whose buttons open DataGrid_Customise.aspx. It then loads the
 * current user's saved row into the controls. The two save handlers write the same control values
 * through Save, either for the current user or for users picked in mlbu. Page view state is kept
 * in Session under vsname, and that key is also passed to Client.Close when the window closes.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class DataSet_Customise : Page
	{
		/// <summary>
		/// Session key for this page's view state, also handed to C.Client.Close by both save
		/// handlers.
		/// </summary>
		const string vsname = "VSDSC";
		protected CheckBox chbShowFooter;
		protected HtmlTable Table1;
		protected Literal lRefreshFilter;
		protected CheckBox chbShowUpperToolbar;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table2;
		protected Label lblHeaderJavaScript;
		protected CheckBox chbRefreshFilter;
		protected CheckBox chbShowFilters;
		protected HtmlTable Table4;
		protected HtmlTable Table3;
		protected CheckBox chbShowDetails;
		protected HtmlGenericControl lblRpp;
		protected DropDownList ddlRpp;
		protected CheckBox chbShowDataSource;
		protected DataGrid dg;
		protected Label lblWait;
		protected HtmlTable ToolbarTable;
		protected HtmlGenericControl lblOptions1;
		protected HtmlGenericControl lblOptions2;
		protected HtmlGenericControl lblOptions3;
		protected CheckBox chbShowToolTip;
		protected Literal lTitleText;
		protected Literal lJavaScript;
		protected HtmlGenericControl lblUsers;
		protected Button btSave;
		protected Button btSave2;
		protected HtmlTable TableButtons;
		protected Literal lTitle;
		protected HtmlTable Table5;
		protected RequiredFieldValidator rfvRpp;
		protected MultiListBox mlbu;
		private C.User user;

		/// <summary>
		/// View state lives in Session instead of the rendered page. Both overrides use the same
		/// key, so state saved on one request is what the next postback reads back.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium () => Session [vsname];
		protected override void SavePageStateToPersistenceMedium (object viewState) => Session [vsname] = viewState;
		/// <summary>
		/// Parsed again on every access. Page_Load treats zero as no dataset.
		/// </summary>
		int DataSetID { get => Parser.ToInt32 (Request.QueryString ["dataset"]); }
		void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack) {
				// The assignment both sets Table1's visibility and picks the branch. With no
				// dataset nothing is loaded, but the code after this block still runs.
				if ((Table1.Visible = DataSetID != 0)) {
					DbConnection conn = new DbConnection (C.Conn.ConnectionString);
					conn.Open ();
					C.ViewFields.DataSet ds = new C.ViewFields.DataSet (DataSetID, conn);
					lTitleText.Text = string.Format(user.Dictionary[223], ds.Name);
					chbShowFilters.Text = user.Dictionary[886];
					chbRefreshFilter.Text = user.Dictionary[774];
					chbShowDetails.Text = user.Dictionary [883];
					chbShowToolTip.Text = user.Dictionary [903];
					chbShowUpperToolbar.Text = user.Dictionary [904];
					chbShowFooter.Text = user.Dictionary[900];
					chbShowDataSource.Text = user.Dictionary[881];
					btSave.Text = user.Dictionary[819];
					C.Client.SetWaitButton (ToolbarTable, 0, btSave, lblWait, user);
					// Only administrators, or users flagged LikeAdministrator, get the second save
					// button and a filled user/group list.
					if ((btSave2.Visible = user.AdministratorRights || user.LikeAdministrator)) {
						btSave2.Text = user.Dictionary [828];
						C.Client.SetWaitButton (ToolbarTable, 0, btSave2, lblWait, user);
						C.Rights.FillGroupsUsers (mlbu, conn);
						}
					C.QueryBuilder.FillRpp (ddlRpp, 10);

					DataTable dt = C.ViewFieldInfo.Relations (DataSetID, user, conn);
					dg.DataSource = dt;
					dg.DataBind ();
					// Grid item i is matched to dt.Rows[i], so this relies on the grid showing the
					// table's rows one to one and in order.
					for (int i = 0; i < dg.Items.Count; i++) {
						HtmlInputButton bt = (HtmlInputButton) dg.Items [i].FindControl ("bt");
						bt.Value = user.Dictionary [216];
						bt.Attributes ["onclick"] = C.Client.Open ("DataGrid_Customise.aspx?qid=" + dt.Rows [i] ["query"] + "&title=" + Client.Text (dt.Rows [i] ["name"].ToString ()));
						}
					// Only the current user's row is read. If there is none, the controls keep
					// their initial values, including the records-per-page list filled with 10
					// above.
					DbCommand c = new DbCommand ("SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND dataset = " + DataSetID, conn);
					DbDataReader dr = c.ExecuteReader ();
					if (dr.Read ()) {
						C.Controls.ddl_SelectValue (ddlRpp, dr ["recordsperpage"].ToString ());
						chbShowFilters.Checked = Parser.ToBool (dr ["showfilters"]);
						chbRefreshFilter.Checked = Parser.ToBool (dr ["usefilteratonce"]);
						chbShowDetails.Checked = Parser.ToBool (dr ["showdetails"]);
						chbShowToolTip.Checked = Parser.ToBool (dr ["showtooltip"]);
						chbShowUpperToolbar.Checked = Parser.ToBool (dr ["showuppertoolbar"]);
						chbShowFooter.Checked = Parser.ToBool (dr ["showfooter"]);
						chbShowDataSource.Checked = Parser.ToBool (dr ["showdatasource"]);
						}
					dr.Close ();
					c.Dispose ();
					dt.Dispose ();
					dt = null;
					conn.Close ();
					conn.Dispose ();
					}
				}
			// Runs on postbacks as well, so labels and the client script are rebuilt on every
			// request.
			lTitle.Text = C.ViewFields.Title.Html (lTitleText.Text, user);
			C.Controls.Fill (lblRpp, user.Dictionary[767], ddlRpp);
			C.Controls.Fill (lblOptions1, user.Dictionary [705], null);
			C.Controls.Fill (lblOptions2, user.Dictionary [705], null);
			C.Controls.Fill (lblOptions3, user.Dictionary [705], null);
			lRefreshFilter.Text = user.Dictionary[775];
			C.Controls.Fill (lblUsers, user.Dictionary [828], mlbu);
			System.Text.StringBuilder s = new System.Text.StringBuilder ();
			Client.JavaScript1 (s);

			C.Client.Images (s, true, false, null, false, user);

			// Defines the client onload function lo. It shows or hides the third row of Table2 to
			// match the filter checkbox, then resizes Table1.
			s.Append ("function lo() { docready = true; ");
			s.Append (C.Client.ID (Table2));
			s.Append (".rows[2].style.display = jsDisplay(");
			s.Append (C.Client.ID (chbShowFilters));
			s.Append (".checked); ");
			s.Append(C.Client.Resize(Table1, false));
			s.Append(" }");

			Client.JavaScript2 (s);
			lJavaScript.Text = s.ToString ();
			// Applies the same row visibility on the server, so the first render matches what lo
			// would set.
			C.Controls.SetDisplay (Table2.Rows [2].Style, chbShowFilters.Checked);
			DomLib.Setup (Page);
			}

		protected override void OnInit(EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);
			user = C.User.Current;
			// Table5, the user/group section, is hidden for non-administrators. The four captions
			// passed next are paired in order with Table2 through Table5.
			Table5.Visible = user.AdministratorRights || user.LikeAdministrator;
			C.HeaderTable.Init (Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string [] { user.Dictionary [385], user.Dictionary [232], user.Dictionary [711], user.Dictionary [828] }, new HtmlTable [] { Table2, Table3, Table4, Table5 }, TableButtons);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btSave2.Click += new System.EventHandler (this.btSave2_Click);
			this.btSave.Click += new System.EventHandler (this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			}

		/// <summary>
		/// Each non-zero id in items gets its own row, updated if one exists and inserted
		/// otherwise. Checkbox states are stored as the strings produced by bool.ToString.
		/// </summary>
		void Save (ArrayList items, bool rebuildRights)
		{
			DbConnection conn = new DbConnection (C.Conn.ConnectionString);
			conn.Open ();
			// The list is replaced by the result of C.Rights.SeparateUsers, which is given the
			// open connection.
			if (rebuildRights)
				items = C.Rights.SeparateUsers (items, conn);
			DbCommand c = new DbCommand (conn);
			foreach (int i in items) {
				if (i != 0) {
					c.CommandText = "SELECT id FROM susers_vf WHERE userid = " + i + " AND dataset = " + DataSetID;
					// An id of 0 means no row was found, so DataSaver is given 0 and the new row
					// also gets currentpageindex 0.
					int id = c.ExecuteScalar2 ();
					DataSaver saver = new DataSaver ("susers_vf", id, c);
					saver.Add ("userid", i);
					saver.Add ("dataset", DataSetID);
					if (id == 0)
						saver.Add ("currentpageindex", 0);
					saver.Add ("recordsperpage", Parser.ToInt32 (ddlRpp.SelectedValue));
					saver.Add ("showfilters", chbShowFilters.Checked.ToString ());
					saver.Add ("usefilteratonce", chbRefreshFilter.Checked.ToString ());
					saver.Add ("showdetails", chbShowDetails.Checked.ToString ());
					saver.Add ("showtooltip", chbShowToolTip.Checked.ToString ());
					saver.Add ("showuppertoolbar", chbShowUpperToolbar.Checked.ToString ());
					saver.Add ("showfooter", chbShowFooter.Checked.ToString ());
					saver.Add ("showdatasource", chbShowDataSource.Checked.ToString ());
					saver.Execute ();
					}
				}
			c.Dispose ();
			conn.Close ();
			conn.Dispose ();
			}

		/// <summary>
		/// Saves for the current user only. In demo mode nothing is written and the opener is not
		/// refreshed, but the window still closes.
		/// </summary>
		void btSave_Click (object sender, EventArgs e)
		{
			if (!C.Sys.Demo) {
				ArrayList items = new ArrayList ();
				items.Add (user.ID);
				Save (items, false);
				C.Client.RefreshOpener (Response, null);
				}
			C.Client.Close (Response, vsname);
			}

		/// <summary>
		/// Applies the same settings to every id selected in mlbu, after they pass through
		/// SeparateUsers.
		/// </summary>
		void btSave2_Click (object sender, EventArgs e)
		{
			if (!C.Sys.Demo) {
				Save (mlbu.Selected, true);
				C.Client.RefreshOpener (Response, null);
				}
			C.Client.Close (Response, vsname);
			}
		}
	}
