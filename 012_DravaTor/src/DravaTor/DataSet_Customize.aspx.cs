/*
 * Lets a user view and change display settings for one data set, named by the dataset query-string
 * value, and lets administrators copy the same settings to every user. On first load Page_Load
 * labels the options, fills the records-per-page list and a grid of related queries, then reads
 * the current user's susers_vf row to preset the controls. Both save buttons call Save, which
 * writes one susers_vf row per target user through DataSaver, then refreshes the opener and closes
 * the window. View state is kept in the session under one fixed key instead of in the page.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;
using DravaTor.C.ViewFields;
using Button = System.Web.UI.WebControls.Button;
using DataGrid = System.Web.UI.WebControls.DataGrid;

namespace DravaTor
{
	public class DataSet_Customize: Page
	{
		protected CheckBox chbShowFooter;
		protected HtmlTable Table1;
		protected CheckBox chbShowUpperToolbar;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table2;
		protected Label lblHeaderJavaScript;
		protected CheckBox chbUseFilterAtOnce;
		protected CheckBox chbShowFilters;
		protected HtmlTable Table4;
		protected HtmlTable Table3;
		protected CheckBox chbBrowse;
		protected Label lblRpp;
		protected DropDownList ddlRpp;
		protected CheckBox chbShowDataSource;
		protected DataGrid dg;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Button btSaveToAllUsers;
		protected Label lblOptions1;
		protected Label lblOptions2;
		protected Label lblOptions3;
		protected CheckBox chbShowToolTip;
		protected Literal lTitleText;
		protected Literal lJavaScript;
		protected Literal lTitle;

		/// <summary>
		/// Returns the view state stored by SavePageStateToPersistenceMedium. Because the session
		/// key is fixed, two copies of this page open in one session share the same slot, and the
		/// later save replaces the earlier one.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["ViewState_DataSet_Customize"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["ViewState_DataSet_Customize"] = viewState;
			// Emits an empty __VIEWSTATE hidden field, so the form still carries the field while
			// the real state stays in the session.
			RegisterHiddenField("__VIEWSTATE", "");
		}
		/// <summary>
		/// Page_Load treats a value of 0 as no data set and hides the whole form.
		/// </summary>
		private int DataSetID
		{
			get
			{
				return Parser.ToInt32(Request.QueryString["dataset"]);
			}
		}
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// Everything below runs only when a data set id is present. With 0 the main table
				// is hidden and nothing is loaded.
				Table1.Visible = DataSetID != 0;
				if (Table1.Visible)
				{
					User user = C.User.Current;
					C.ViewFields.DataSet iv = new C.ViewFields.DataSet(DataSetID);
					lTitleText.Text = Dictionary.Get("Nastavení DataSetu \"" + iv.Name + "\"", "Customize DataSet \"" + iv.Name + "\"", "DataSet \"" + iv.Name + "\" anpassen", "Réglage de DataSet \"" + iv.Name + "\"");
					
					chbShowFilters.Text = Dictionary.ShowFilters;
					chbUseFilterAtOnce.Text = Dictionary.UseFilterAtOnce;
					chbBrowse.Text = Dictionary.ShowDetails;
					chbShowToolTip.Text = Dictionary.ShowToolTip;
					chbShowUpperToolbar.Text = Dictionary.ShowUpperToolbar;
					chbShowFooter.Text = Dictionary.ShowFooter;
					chbShowDataSource.Text = Dictionary.ShowDataSource;
					
					btSave.Text = Dictionary.Save;
					Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);
				
					btSaveToAllUsers.Visible = user.Administrator;
					if (btSaveToAllUsers.Visible)
					{
						btSaveToAllUsers.Text = Dictionary.SaveToAll;
						Client.SetWaitButton(ToolbarTable, 0, btSaveToAllUsers, lblWait);
					}
					
					// Builds the choices 1, 5, 10, 20 … 100, because the loop adds index*10 for
					// index 1 to 10. It preselects 10, which stays in place when the user has no
					// stored row.
					ddlRpp.Items.Add("1");
					ddlRpp.Items.Add("5");
					for (int index = 1; index <= 10; index++)
						ddlRpp.Items.Add((index*10).ToString());
					DravaTor.C.Controls.ddl_SelectValue(ddlRpp, "10");
					
					SqlConnection conn = new SqlConnection(Conn.ConnectionString);
					conn.Open();
					
					DataTable dt = ViewFieldInfo.Relations(DataSetID, C.User.Current, conn);
					dg.DataSource = dt;
					dg.DataBind();
					// Grid items and DataTable rows are paired by index, so each grid item must
					// show the dt row at the same position. Each button opens
					// DataGrid_Customize.aspx for its row's query id, with the row name escaped
					// for JavaScript.
					for (int index = 0; index < dg.Items.Count; index++)
					{
						HtmlInputButton bt = (HtmlInputButton)dg.Items[index].FindControl("bt");
						bt.Value = Dictionary.Customize;
						bt.Attributes["onclick"] = Client.NewWindow("DataGrid_Customize.aspx?qid=" + dt.Rows[index]["query"] + "&title=" + Client.FormatJS(dt.Rows[index]["name"].ToString()));
					}

					// Reads the current user's stored settings with the same VF_Condition that
					// Save uses to find the row. If no row exists, the controls keep the defaults
					// set above.
					SqlDataReader dr = new SqlCommand("SELECT * FROM [susers_vf] WHERE [user] = " + user.ID + " AND " + ColumnInfo2.VF_Condition(DataSetID, 0, 0), conn).ExecuteReader();
					if (dr.Read())
					{
						C.Controls.ddl_SelectValue(ddlRpp, dr["recordsperpage"].ToString());
						chbShowFilters.Checked = Parser.ToBool(dr["showfilters"]);
						chbUseFilterAtOnce.Checked = Parser.ToBool(dr["usefilteratonce"]);
						chbBrowse.Checked = Parser.ToBool(dr["browse"]);
						chbShowToolTip.Checked = Parser.ToBool(dr["showtooltip"]);
						chbShowUpperToolbar.Checked = Parser.ToBool(dr["showuppertoolbar"]);
						chbShowFooter.Checked = Parser.ToBool(dr["showfooter"]);
						chbShowDataSource.Checked = Parser.ToBool(dr["showdatasource"]);
					}
					dr.Close();
					
					conn.Close();
				}
			}
			// Runs on every request, including postbacks. On a postback, lTitleText.Text comes
			// back from view state, which here lives in the session.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);

			lblRpp.Text = "<nobr>" + Dictionary.RecordsPerPage;
			
			lblOptions1.Text = lblOptions2.Text = lblOptions3.Text = Dictionary.Options;
			
			// The client-side jsOnLoad shows or hides the third row of Table2 to match the Show
			// filters checkbox and resizes the window. The next line applies the same rule on the
			// server, so the first render already matches.
			lJavaScript.Text = C.Client.JavaScript("function jsOnLoad() { " + Table2.ClientID + ".rows(2).style.display = jsDisplay(document.forms[0]." + chbShowFilters.ClientID + ".checked); " + C.Client.ResizeTo_Script(Table1) + " } ");
			Table2.Rows[2].Style["display"] = C.Controls.Display(chbShowFilters.Checked);
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			
			// The tab captions and the panels are passed as two arrays in the same order: General,
			// DataSource and Other alongside Table2, Table3 and Table4.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] {Dictionary.General, Dictionary.DataSource, Dictionary.Other}, new HtmlTable[] {Table2, Table3, Table4}, null);
		}
		
		///		<summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		///		</summary>
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btSaveToAllUsers.Click += new System.EventHandler(this.btSaveToAllUsers_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		/// <summary>
		/// Selects the target users: every row of susers when allUsers is true, otherwise only the
		/// current user. For each user it looks up the susers_vf row for this data set and hands
		/// its id to DataSaver, where 0 marks a user with no row yet. Checkbox states are stored as
		/// the strings "True" or "False". currentpageindex is written only when id is 0, so an
		/// existing row keeps its page position.
		/// </summary>
		private void Save(bool allUsers)
		{
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();

			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;

			DataTable dt = Sys.DT("SELECT [id] FROM [susers]" + (allUsers ? "" : " WHERE [id] = " + C.User.Current.ID), conn);
			for (int index = 0; index < dt.Rows.Count; index++)
			{
				int user = (int)dt.Rows[index]["id"];
				cmd.CommandText = "SELECT [id] FROM [susers_vf] WHERE [user] = " + user + " AND " + ColumnInfo2.VF_Condition(DataSetID, 0, 0);
				int id = Parser.ToInt32(cmd.ExecuteScalar());
				DataSaver ds = new DataSaver("susers_vf", id, cmd);
					ds.Add("user", user);
					ds.Add("dataset", DataSetID);
					if (id == 0)
						ds.Add("currentpageindex", 0);
					ds.Add("recordsperpage", Parser.ToInt32(ddlRpp.SelectedValue));
					ds.Add("showfilters", chbShowFilters.Checked.ToString());
					ds.Add("usefilteratonce", chbUseFilterAtOnce.Checked.ToString());
					ds.Add("browse", chbBrowse.Checked.ToString());
					ds.Add("showtooltip", chbShowToolTip.Checked.ToString());
					ds.Add("showuppertoolbar", chbShowUpperToolbar.Checked.ToString());
					ds.Add("showfooter", chbShowFooter.Checked.ToString());
					ds.Add("showdatasource", chbShowDataSource.Checked.ToString());
				ds.Execute();
			}

			cmd.Dispose();

			conn.Close();
		}
		/// <summary>
		/// In demo mode nothing is saved and the opener is not refreshed, but the window still
		/// closes.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (!Sys.WebDemo) { Save(false); Client.RefreshOpener(null); }
			Client.CloseWindow();
		}
		/// <summary>
		/// Works like btSave_Click, except that Save(true) writes the settings for every user in
		/// susers.
		/// </summary>
		private void btSaveToAllUsers_Click(object sender, System.EventArgs e)
		{
			if (!Sys.WebDemo) { Save(true); Client.RefreshOpener(null); }
			Client.CloseWindow();			
		}
	}
}
