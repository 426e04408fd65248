/*
 * Edits a Script entry that holds an exception text in tb and a column chosen in ddl. Unlike T12,
 * it has no eb. FillControl copies exception and col3 into the controls. Save writes both to the
 * sngscript row keyed by lID. ibDelete_Click deletes the row and redirects.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DbCommand = DravaTor.DbCommand;
using DbConnection = DravaTor.DbConnection;
using DbDataReader = DravaTor.DbDataReader;

namespace DravaTor.ScriptDesigner
{
	public class T16 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.WebControls.TextBox					tb;
		protected System.Web.UI.WebControls.ImageButton				ibDelete;
		protected System.Web.UI.HtmlControls.HtmlSelect				ddl;
		protected System.Web.UI.WebControls.Literal					l;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Page.IsPostBack)
			{
				// The posted column is selected again on postback so Save gets the user's choice.
				C.Controls.ddl_SelectValue(ddl, C.Controls.ddl_SelectedValue(ddl));
			}
		}

		internal void FillControl(DravaTor.C.Script script, int i, System.Web.UI.WebControls.Literal ddlColumn)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			// The exception text is copied into tb as it is stored.
			tb.Text = script.Exception(i);

			C.Controls.ddl_Init(ddl);
			// Col3 is matched as a string against the option values. ddlColumn and l are passed
			// through, and l is then run through Client.JavaScript.
			C.Controls.ddl_SelectValue(ddl, script.Col3(i).ToString(), ddlColumn, l);

			l.Text		= Client.JavaScript(l.Text);
			lID.Text	= script.ID(i).ToString();

		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user					= User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public void Save(DbCommand cmd)
		{
			// Only the exception and col3 fields are written, and no other child control is
			// updated first.
			DataSaver ds			= new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			ds.Add("exception",		tb.Text);
			ds.Add("col3",			Parser.ToInt32(C.Controls.ddl_SelectedValue(ddl)));
			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

				Script2.Delete(Parser.ToInt32(lID.Text), null, conn);

				// Both caches are cleared after the delete.
				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();
				Response.Redirect(C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
