/*
 * Edits one sngscript row in a user control. FillControl copies entry i of a Script into the vxc,
 * qb and c controls and keeps the row's ID in lID; Save writes them back to that row through a
 * DataSaver on the caller's command; the delete button removes the row and redirects.
 */
namespace DravaTor.ScriptDesigner
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;

	///		<summary>
	///		Zusammenfassung für T0.
	///		</summary>
	public class T0 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;

		protected Comment c;
		protected VariableXColumn vxc;
		protected System.Web.UI.WebControls.Literal l;

		protected DravaTor.QueryBuilder qb;

		private DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Reuses the Script's open connection, script.conn, for the query control.
		/// </summary>
		internal void FillControl(DravaTor.C.Script script, int i, int form, Literal ddlVXC)
		{
			script.SetupFirst(this.Table1, i, this.lbl, this.ibDelete);
			this.vxc.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, this.l);
			this.qb.Query = script.Query(i);
			this.qb.FillControl_Script("ScriptQuery", form, script.conn);
			this.qb.Width = 183;
			this.c.Value = script.Comment(i);
			this.c.Width = 508;
			// Wrapped after vxc has been passed l, so its text is complete.
			this.l.Text = Client.JavaScript(this.l.Text);
			// lID is the only place the row ID is kept; Save and ibDelete_Click both parse it
			// back.
			this.lID.Text = script.ID(i).ToString();
		}

		#region Web-Form-Designer generierter Code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
			//
			InitializeComponent();
			base.OnInit(e);
			this.user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		///		Erforderliche Methode für die Designerunterstützung. 
		///		Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public void Save(DbCommand cmd)
		{
			int id = Parser.ToInt32(this.lID.Text);
			// qb is updated before qb.Query is read, so the saved query value reflects that
			// update.
			this.qb.Update(cmd.Connection);
			DataSaver ds = new DataSaver("sngscript", id, cmd);
			ds.Add("var1", this.vxc.Variable);
			ds.Add("col1", this.vxc.Column);
			ds.Add("query", this.qb.Query);
			ds.Add("comment", this.c.Value);
			ds.Execute();
		}

		/// <summary>
		/// Does nothing unless the user has administrator rights and Sys.Demo is false. The hosting
		/// page must be a DravaTor.Script.Script, or the casts throw; its scroll position goes into
		/// the redirect URL.
		/// </summary>
		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (this.user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
				DravaTor.C.Script2.Delete(Parser.ToInt32(this.lID.Text), null, conn);
				DravaTor.C.QueryBuilder.ClearCache(true, conn);
				DravaTor.C.Script.ClearCache(true, conn);
				conn.Close(); conn.Dispose();
				this.Response.Redirect(DragDrop.Url(((DravaTor.Script.Script)this.Page).ScrollX, ((DravaTor.Script.Script)this.Page).ScrollY));
			}
		}
	}
}
