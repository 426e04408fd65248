/*
 * A user control for a new-record step that shows only a link opening NewRecord.aspx for this line
 * and form. It has no editable fields, so Save writes nothing, and delete removes the step
 * immediately and redirects.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class T14 : System.Web.UI.UserControl
	{
		protected Literal lID;
		protected HtmlTable Table1;
		protected HyperLink hl;
		protected Label lbl;
		protected ImageButton ibDelete;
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
		}
		public void FillControl(C.Script script, int i, int form)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			hl.Text = Dictionary.NewRecord;
			// The line id and the form number are passed in the query string, so the new-record
			// page can tell which step and form it serves.
			hl.NavigateUrl = Client.NewWindow(
				"NewRecord.aspx?line=" + script.ID(i) + "&form=" + form);
			// lID keeps the row id that the delete handler needs.
			lID.Text = script.ID(i).ToString();
		}
		/// <summary>
		/// Save does nothing because the step has no editable fields.
		/// </summary>
		public void Save(SqlCommand cmd)
		{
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
