/*
 * Edits one user's favorites list and lets administrators write it to chosen users and groups.
 * Page_Load loads the target user's favorites into mlb on first load and, for administrators,
 * fills mlbu and shows a second save button; view state is kept in Session under vsname rather
 * than in the page. Both save buttons call Save, which rewrites sfavorites rows per user according
 * to the Type mode, then call C.Client.RefreshOpener and C.Client.Close.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	public class Favorites_Config : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblUsers;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.WebControls.Button btSave2;
		protected System.Web.UI.HtmlControls.HtmlTable TableButtons;
		protected MultiListBox_ViewPage mlb;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.RadioButtonList rbl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfv;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected MultiListBox mlbu;



		/// <summary>
		/// Session key holding this page's view state; it is also passed to C.Client.Close.
		/// </summary>
		private const string vsname = "VSFC";
		private DravaTor.C.User user;



		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session[vsname];
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session[vsname] = viewState;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			int userId = Parser.ToInt32(Request.QueryString["user"]);

			// When the user parameter gives 0, the page edits the current user's favorites.
			if(userId == 0) {userId = user.ID;}

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			string anonText = Data.ExecuteScalar("SELECT loginname FROM susers WHERE id = 2", conn);
			// User id 2 is labelled in the title with its login name, which defaults to
			// "Anonymous" when empty.
			if(anonText.Length == 0) {anonText = "Anonymous";}
			
			

			if(!Page.IsPostBack)
			{
				btSave.Text = user.Dictionary[819];
				C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

				bool adminRights;
				if(btSave2.Visible = adminRights = (user.AdministratorRights || user.LikeAdministrator))
				{
					btSave2.Text = user.Dictionary[828];
					C.Client.SetWaitButton(ToolbarTable, 0, btSave2, lblWait, user);

					C.Rights.FillGroupsUsers(mlbu, conn);
				}



				DataTable dt = C.Favorites.Get(userId);
				// Administrators see the stored names untranslated; others see them in their own
				// language.
				if(!adminRights) {C.Dictionary.TranslateNames(dt, user.Language);}
				mlb.Selected = dt;
				dt.Dispose(); dt = null;



				rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[782]), "0"));
				rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[33]), "1"));
				rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[1168]), "2"));
				// Item values 0, 1 and 2 follow the Type enum order, which btSave2_Click relies on
				// when it casts the selected index.
				rbl.Items[0].Selected = true;
			}



			conn.Close(); conn.Dispose();



			lTitle.Text = C.ViewFields.Title.Html(user.Join(" ", user.Dictionary[709], userId == 2 ? "(" + anonText + ")" : ""), user);

			C.Controls.Fill(lblUsers, user.Dictionary[828], mlbu);
			C.Controls.Fill(lblOptions, user.Dictionary[705], null);



			StringBuilder sb = new StringBuilder();

			Client.JavaScript1(sb);
			C.Client.Images(sb, true, false, null, false, user);

			sb.Append("function lo() { docready = true; ");
			sb.Append(C.Client.Resize(Table1, false));
			sb.Append(" }");

			Client.JavaScript2(sb);

			lJavaScript.Text = sb.ToString();



			DomLib.Setup(Page);
		}
		
		protected override void OnInit(System.EventArgs e)
		{
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;

			Table2.Visible = user.AdministratorRights || user.LikeAdministrator;

			C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
				new string[]{user.Dictionary[385], user.Dictionary[828]},
				new HtmlTable[]{mlb.Table, Table2},
				TableButtons);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			btSave2.Click += new System.EventHandler(this.btSave2_Click);
			btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Values must stay in step with the order of the rbl items.
		/// </summary>
		enum Type {Replace = 0, Add = 1, Remove = 2}

		/// <summary>
		/// Writes the favorites in mlb for each user id in items. Replace deletes the user's rows
		/// first and keeps the sort ids; Add inserts with sort ids raised by 1000, so sortid 3
		/// becomes 1003; Remove deletes the user's rows for each listed viewpage. With
		/// rebuildRights, the ids first go through C.Rights.SeparateUsers, and view page rights are
		/// rebuilt after the connection is closed.
		/// </summary>
		private void Save(ArrayList items, bool rebuildRights, Type type)
		{
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();

			if(rebuildRights)
			{
				items = C.Rights.SeparateUsers(items, conn);
			}

			DataTable dt = mlb.Selected;
			int activePortal = C.Sys.ActivePortal;
			int diff = type == Type.Replace ? 0 : 1000;

			DbCommand command = new DbCommand(conn);
			try
			{
				foreach(int userId in items)
				{
					// An id of 0 is skipped.
					if(userId == 0) {continue;}

					if(type == Type.Replace || type == Type.Add)
					{
						if(type == Type.Replace)
						{
							command.CommandText = "DELETE FROM sfavorites WHERE userid = " + userId;
							command.ExecuteNonQuery();
						}
					
						foreach(DataRow dr in dt.Rows)
						{
							C.Favorites.Add(userId, activePortal, diff + (int)dr["sortid"], (int)dr["viewpage"], dr["name"].ToString(), command);
						}
					}
					else if(type == Type.Remove)
					{
						foreach(DataRow dr in dt.Rows)
						{
							command.CommandText = "DELETE FROM sfavorites WHERE userid = " + userId + " AND viewpage = " + dr["viewpage"];
							command.ExecuteNonQuery();
						}
					}
				}
			}
			catch(Exception exc) {command.ThrowException(exc, conn);}
			command.Dispose();
			dt.Dispose(); dt = null;
			conn.Close(); conn.Dispose();



			if(rebuildRights)
			{
				new C.ViewPageInfo2().RebuildRights();
			}
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if(!C.Sys.Demo)
			{
				int userId = Parser.ToInt32(Request.QueryString["user"]);

				// The user parameter is honored only for administrators; anyone else always saves
				// their own list.
				if(userId == 0 || !(user.AdministratorRights || user.LikeAdministrator)) {userId = user.ID;}

				ArrayList list = new ArrayList(); list.Add(userId);
				Save(list, false, Type.Replace);

				C.Client.RefreshOpener(Response, null);
			}
		
			// Close runs even in demo mode, where nothing is saved.
			C.Client.Close(Response, vsname);
		}

		private void btSave2_Click(object sender, System.EventArgs e)
		{
			if(!C.Sys.Demo)
			{
				// The radio index is cast directly to Type, so 0 replaces, 1 adds and 2 removes.
				Save(mlbu.Selected, true, (Type)rbl.SelectedIndex);

				C.Client.RefreshOpener(Response, null);
			}
		
			C.Client.Close(Response, vsname);
		}
	}
}
