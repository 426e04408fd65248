/*
 * Edits a Script entry made of eb, a free-text exception in tb and a column chosen in ddl.
 * FillControl copies the entry's exception and col3 into those controls. Save writes eb and then
 * those two fields to the sngscript row keyed by lID. Delete clears both caches and then redirects
 * back to the same scroll position.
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
	public class T12 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.WebControls.TextBox					tb;
		protected System.Web.UI.WebControls.ImageButton				ibDelete;
		protected System.Web.UI.HtmlControls.HtmlSelect				ddl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected System.Web.UI.WebControls.Literal l;
		protected ExpressionBuilder eb;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Page.IsPostBack)
			{
				// On postback the posted ddl value is selected again, so Save reads the user's
				// column.
				C.Controls.ddl_SelectValue(ddl, C.Controls.ddl_SelectedValue(ddl));
			}
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form, System.Web.UI.WebControls.Literal ddlColumn)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;

			// The exception text goes straight into the TextBox, and Save writes back whatever is
			// in tb.Text.
			tb.Text = script.Exception(i);
			C.Controls.ddl_Init(ddl);
			// Col3 is stored as a number and compared as text, so 7 selects the option whose value
			// is "7".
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
			int id					= Parser.ToInt32(lID.Text);
			eb.Update(id, cmd.Connection);

			DataSaver ds			= new DataSaver("sngscript", id, cmd);
			ds.Add("exception",		tb.Text);
			// The selected column is parsed back to an integer before it is saved to col3.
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

				// Both caches are cleared on the same connection after the delete.
				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();
				Response.Redirect(C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
