/*
 * Handles a script row whose only editable value is an e-mail address. FillControl loads the
 * address into the MailBuilder and records the row ID in lID. Save updates the builder and writes
 * the email column of that sngscript record. ibDelete_Click lets administrators outside demo mode
 * delete the record, clear the query and script caches, and redirect back to the saved scroll
 * position.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	public class T7 : UserControl
	{
		// EMEMS. Begin.
		protected Literal lID;
		protected HtmlTable Table1;
		protected ImageButton ibDelete;
		protected HtmlGenericControl lbl;
		protected Literal lEmail;
		protected MailBuilder em;
		// EMEMS. End.

		private DravaTor.C.User user;

		private void Page_Load(object sender, EventArgs e)
		{
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			// em.Value is set before em.Fill, which also gets the row ID, the form number and the
			// script's connection.
			em.Value = script.eMail(i); em.Fill(script.ID(i), form, script.conn);

			lID.Text = script.ID(i).ToString();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;
		}

		private void InitializeComponent()
		{   
			this.ibDelete.Click += new ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion

		public void Save(DbCommand cmd)
		{
			// The builder is updated over the command's own connection before the sngscript row is
			// written.
			em.Update(cmd.Connection);

			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			ds.Add("email", em.Value);
			ds.Execute();
		}

		private void ibDelete_Click(object sender, ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !DravaTor.C.Sys.Demo)
			{
				DbConnection conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				conn.Open();

				DravaTor.C.Script2.Delete(Parser.ToInt32(lID.Text), null, conn); DravaTor.C.QueryBuilder.ClearCache(true, conn); DravaTor.C.Script.ClearCache(true, conn);
				conn.Close(); conn.Dispose();

				Response.Redirect(DravaTor.C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
