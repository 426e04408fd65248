/*
 * Lets a user choose and order the columns shown in a tree for the query named by "qid". On the
 * first request it fills a MultiListBox with the columns available on that query's form, plus the
 * internal id and space entries. It then preselects the user's current detail columns. Saving
 * rewrites the user's rows in [susers_vfc], or every user's rows for an administrator, with one
 * transaction per user. An all-users save then calls RebuildRights. View state is kept in the
 * session rather than in the page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Tree_Customize
	/// </summary>
	public class Tree_Customize : System.Web.UI.Page
	{
		#region Controls
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btSaveToAllUsers;
		protected System.Web.UI.WebControls.Label lblColumns;
		protected Literal lTitleText;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected MultiListBox mlb;

		#endregion

		#region ViewState
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// Reads back the view state saved under a fixed session key; every window of this page
			// in the same session shares this one slot.
			return Session["ViewState_Tree_Customize"];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["ViewState_Tree_Customize"] = viewState;

			// Remove __VIEWSTATE HiddenField
			RegisterHiddenField("__VIEWSTATE", "");
		}
		#endregion


		private int nQID
		{
			get
			{
				// A qid that parses to 0 is treated as missing, which hides the form.
				return Parser.ToInt32(Request.QueryString["qid"]);
			}
		}

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// With no query id, the form is hidden and nothing is loaded from the database.
				Table1.Visible = nQID != 0;
				if (Table1.Visible)
				{
					SqlConnection conn = new SqlConnection(Conn.ConnectionString);
					conn.Open();
					User user = DravaTor.C.User.Current;

					#region Init Controls
					// Buttons
					btSave.Text = Dictionary.Save;
					Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

					// Only administrators get the button that applies the layout to all users.
					btSaveToAllUsers.Visible = user.Administrator;
					if (btSaveToAllUsers.Visible)
					{
						btSaveToAllUsers.Text = Dictionary.SaveToAll;
						Client.SetWaitButton(ToolbarTable, 0, btSaveToAllUsers, lblWait);
					}

					// The available columns come from the form behind the query.
					mlb.Available = ColumnInfo2.Get(new C.QueryBuilder(nQID, false, conn).FormInfo.ID, true, true, true, conn);
					mlb.InsertInternalIDToAvailable();
					mlb.InsertSpaceToAvailable();
					mlb.Width = 400;
					// Preselects the current user's columns in their stored order, as returned by
					// C2.
					mlb.Selected = C2(user, conn);

					conn.Close();
					conn.Dispose();
					#endregion

				}
			}
			lTitle.Text = C.ViewFields.Title.Html(Dictionary.CustomizeTree, C.User.Current);
			lblColumns.Text = Dictionary.Columns;
		}
		#endregion

		#region Web Form Designer
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			// Table Header
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { Dictionary.Details }, new HtmlTable[] { Table2 }, null);
		}

		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btSaveToAllUsers.Click += new System.EventHandler(this.btSaveToAllUsers_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Format
		#region Save
		private void Save(bool allUsers)
		{
			SqlConnection conn = new SqlConnection(Conn.ConnectionString);
			conn.Open();
			User user = DravaTor.C.User.Current;

			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			// An all-users save takes every row of [susers]; otherwise only the current user's id
			// is used.
			DataTable dt = Sys.DT("SELECT [id] FROM [susers]" + 
				(allUsers ? "" : (" WHERE [id] = " + user.ID)), conn);

			for (int i = 0; i < dt.Rows.Count; i++)
			{
				int userid = ((int)dt.Rows[i]["id"]);
				// Every user gets the same selection.
				string[] sa = mlb.Selected;
				// Skips the rewrite only for the current user when the stored list equals the
				// selection in the same order; "a;b" against "b;a" still rewrites.
				bool identical = userid == user.ID && string.Join(";", C2(user, conn)) == string.Join(";", sa);

				SqlTransaction tr = conn.BeginTransaction();
				cmd.Transaction = tr;
				try
				{
					if (!identical)
					{
						// Deletes the user's existing rows for this query that match
						// VFC_Condition, then inserts the selection with sortid 1..n, history 0
						// and type 2.
						cmd.CommandText = "DELETE FROM [susers_vfc] WHERE [user] = " + userid + " AND " + ColumnInfo2.VFC_Condition(nQID, 0);
						cmd.ExecuteNonQuery();
						for (int j = 0; j < sa.Length; j++)
						{
							cmd.CommandText = "INSERT INTO [susers_vfc] ([user], [query], [history], [sortid], [type], [column]) " +
								"VALUES (" + userid + ", " + nQID + ", 0, " + (j + 1) + ", 2, @column)";
							// Cleared before each insert so the command carries a single @column
							// parameter; clearing again after the loop leaves none for the next
							// DELETE.
							cmd.Parameters.Clear();
							cmd.Parameters.AddWithValue("@column", sa[j]);
							cmd.ExecuteNonQuery();
						}
						cmd.Parameters.Clear();
					}
					tr.Commit();
				}
				catch (Exception ex)
				{
					// Only the current user's transaction is rolled back; users handled earlier in
					// the loop stay committed.
					tr.Rollback();
					cmd.Dispose();
					conn.Close();
					conn.Dispose();
					throw ex;
				}
			}
			cmd.Dispose();
			conn.Close();
			conn.Dispose();
			// Runs only after an all-users save, once every user's rows are written.
			if (allUsers) new ColumnInfo2().RebuildRights();
		}
		#endregion
		#region btSave_Click
		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (!Sys.WebDemo) 
			{
				// Demo mode skips saving and refreshing and only closes the window.
				Save(false);	// save to current user
				Client.RefreshOpener(null);
			}

			// Close
			Client.CloseWindow();
		}
		#endregion
		#region btSaveToAllUsers_Click
		private void btSaveToAllUsers_Click(object sender, System.EventArgs e)
		{
			if (!Sys.WebDemo) 
			{
				// Same flow as btSave_Click, but it writes the selection for every user.
				Save(true);		// save to all users
				Client.RefreshOpener(null);
			}

			// Close
			Client.CloseWindow();
		}
		#endregion
		#region C2
		private string[] C2(User user, SqlConnection conn)
		{
			// Returns the values of the "columnid" field from the user's detail columns for this
			// query.
			return Parser.ToArray(ColumnInfo2.DetailColumns(nQID, user, conn), "columnid");
		}
		#endregion
		#endregion
	}
}
