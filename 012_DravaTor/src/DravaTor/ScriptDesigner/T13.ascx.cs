/*
 * Edits a Script entry that carries an email setting edited through em, alongside eb. FillControl
 * sets em.Value from the entry and then fills em for this entry and form. Save updates eb and em
 * and writes em.Value to the email field of the sngscript row keyed by lID. ibDelete_Click removes
 * the row.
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
	public class T13 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.WebControls.ImageButton				ibDelete;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected MailBuilder em;
		protected System.Web.UI.WebControls.Literal					lEmail;
		protected ExpressionBuilder eb;

		private User user;

		/// <summary>
		/// Left empty because em keeps no dropdown selection that would need restoring on postback.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;

			// em.Value is set before em.Fill, so Fill runs with the stored value already in place.
			em.Value = script.eMail(i);
			em.Fill(script.ID(i), form, script.conn);
			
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

			eb.Update(id, cmd.Connection);

			// em.Update runs before em.Value is read, so the saved email field reflects that
			// update.
			em.Update(cmd.Connection);

			DataSaver ds			= new DataSaver("sngscript", id, cmd);
			ds.Add("email",			em.Value);
			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

				// The id comes from lID, which FillControl set when the row was built.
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
