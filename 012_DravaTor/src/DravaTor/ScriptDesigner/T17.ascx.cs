/*
 * Edits a Script entry that holds only a query, edited through qb. FillControl gives qb the
 * entry's stored query and label text and then fills it in "DeleteQuery" mode. Save updates qb on
 * the command's connection and writes qb.Query to the query field of the sngscript row keyed by
 * lID. ibDelete_Click removes the row.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DbCommand = DravaTor.DbCommand;
using DbConnection = DravaTor.DbConnection;
using DbDataReader = DravaTor.DbDataReader;

namespace DravaTor.ScriptDesigner
{
	public class T17 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected QueryBuilder qb;

		private User user;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			// OverrideText and Query are set before FillControl_Script, so the fill uses the
			// stored query.
			qb.OverrideText	= user.Dictionary[258];
			qb.Query		= script.Query(i);
			qb.FillControl_Script("DeleteQuery", form, script.conn);
			
			lID.Text		= script.ID(i).ToString();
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

			// qb.Update runs before qb.Query is read, so the saved query is the value after the
			// update.
			qb.Update(cmd.Connection);

			DataSaver ds			= new DataSaver("sngscript", id, cmd);
			ds.Add("query",			qb.Query);
			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

				// The id is taken from lID before the delete.
				Script2.Delete(Parser.ToInt32(lID.Text), null, conn);

				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				conn.Close();
				conn.Dispose();
				Response.Redirect(C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
