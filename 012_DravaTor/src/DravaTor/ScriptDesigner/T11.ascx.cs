/*
 * Edits a Script entry that holds a line choice. FillControl selects the stored line in ddl and
 * sets up eb for the entry, and Save writes eb and then the chosen line to the sngscript row whose
 * id is in lID. ibDelete_Click deletes that row for administrators outside demo mode. It then
 * returns to the designer at the same scroll position.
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
	public class T11 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.WebControls.Literal					lLine;
		protected System.Web.UI.WebControls.ImageButton			ibDelete;
		protected System.Web.UI.HtmlControls.HtmlSelect				ddl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected System.Web.UI.WebControls.Literal l;
		protected ExpressionBuilder eb;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Page.IsPostBack)
			{
				// Selecting the posted value again on postback keeps ddl in step with what the
				// user chose before Save reads it.
				C.Controls.ddl_SelectValue(ddl, C.Controls.ddl_SelectedValue(ddl));
			}

			// user is already set because OnInit runs before the Load event.
			lLine.Text	= user.Dictionary[388];
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form, System.Web.UI.WebControls.Literal ddlLine)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;

			C.Controls.ddl_Init(ddl);
			// The stored line number is turned into a string to match an option value. ddlLine and
			// l are passed along with it.
			C.Controls.ddl_SelectValue(ddl, script.Line(i).ToString(), ddlLine, l);

			l.Text = Client.JavaScript(l.Text);
			lID.Text = script.ID(i).ToString();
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
			// The id read back from lID is the one FillControl wrote. eb is updated first, and
			// then the line field is written through the same command.
			eb.Update(id, cmd.Connection);

			DataSaver ds			= new DataSaver("sngscript", id, cmd);
			ds.Add("line",			Parser.ToInt32(C.Controls.ddl_SelectedValue(ddl)));
			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				// A separate connection is opened here because no command is passed to a click
				// handler.
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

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
