/*
 * Edits a comment row of a script. FillControl puts the stored comment into the Comment control at
 * width 994 with no left padding and keeps the row ID in lID. Save writes the comment column of
 * that sngscript record. ibDelete_Click lets administrators outside demo mode delete the row,
 * clear the query and script caches, and return to the page's scroll position.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	// Comment.
	public class T9 : UserControl
	{
		// EMEMS. Begin.
		protected HtmlTable Table1;
		protected Literal lID;
		protected ImageButton ibDelete;
		protected HtmlGenericControl lbl;
		protected Comment c;
		// EMEMS. End.
	
		private DravaTor.C.User user;

		private void Page_Load(object sender, EventArgs e)
		{
		}

		internal void FillControl(DravaTor.C.Script script, int i)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			c.Value = script.Comment(i);
			// Width and padding are set on every fill, after the value.
			c.Width = 994; c.PaddingLeft = 0;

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
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			ds.Add("comment", c.Value);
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

				// The hosting page must be a Script.Script, or the cast throws.
				Response.Redirect(DravaTor.C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
