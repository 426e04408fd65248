/*
 * Shows a Script entry as a link that opens NewRecord.aspx for this entry in a new window. The
 * tooltip shows the entry's line title. No fields of the entry are edited here: Save only rebuilds
 * the tooltip, and ibDelete_Click removes the sngscript row keyed by lID.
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
	public class T14 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.WebControls.HyperLink				hl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected System.Web.UI.WebControls.ImageButton ibDelete;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			hl.Text		= user.Dictionary[623];
			// The popup URL carries the entry id as line, the form number and hl's client id. The
			// trailing return false stops the link from also following its own href.
			hl.Attributes["onclick"]		= C.Client.Open("NewRecord.aspx?line=" + script.ID(i) + "&form=" + form + "&hl=" + hl.ClientID, C.Client.OpenParameter_Scrollbars) + " return false;";
			// The tooltip is built from C.NewRecord.Title_Line for this entry, using the script's
			// connection.
			hl.Attributes["onmouseover"]	= C.ToolTip.OnMouseOver_Updatable(C.NewRecord.Title_Line(script.ID(i), user, script.conn));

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

		/// <summary>
		/// Writes nothing to the database. It refreshes the tooltip through cmd.Connection so it
		/// matches changes made in the popup.
		/// </summary>
		public void Save(DbCommand cmd)
		{
			int id						= Parser.ToInt32(lID.Text);

			hl.Attributes["onmouseover"] = C.ToolTip.OnMouseOver_Updatable(C.NewRecord.Title_Line(id, user, cmd.Connection));
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

				// The id is parsed from lID before the delete.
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
