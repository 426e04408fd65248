/*
 * A user control for a delete-record step whose records are picked by a query chosen in a
 * QueryBuilder. FillControl loads row i's query into the builder in its DeleteQuery mode for the
 * form. Save stores the chosen query id back to sngscript, and delete removes the step at once.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class T17 : System.Web.UI.UserControl
	{
		protected HtmlTable Table1;
		protected Literal lID;
		protected Label lblText, lbl;
		protected ImageButton ibDelete;
		protected QueryBuilder qb;
		#region Web Form Designer

		//// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		private void Page_Load(object sender, System.EventArgs e)
		{
			lblText.Text = "<nobr>&nbsp;- " + Dictionary.DeleteRecord;
		}
		public void FillControl(C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			// Query must be set before FillControl, so the builder opens on the saved query.
			qb.Query = script.Query(i);
			qb.FillControl("DeleteQuery", form);
			// lID keeps the row id for Save and delete.
			lID.Text = script.ID(i).ToString();
		}
		public void Save(SqlCommand cmd)
		{
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			// Only the query is written, through the caller's command.
			ds.Add("query", qb.Query);
			ds.Execute();
		}
		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Script2.DeleteLine(Parser.ToInt32(lID.Text));
			// The cast requires the hosting page to be Script; the redirect keeps the scroll
			// position.
			Response.Redirect(C.DragDrop.URL(((Script)Page).ScrollX, ((Script)Page).ScrollY));
		}
	}
}
