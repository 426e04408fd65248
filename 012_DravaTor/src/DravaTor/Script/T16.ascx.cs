/*
 * A user control that edits a step with no expression builder, made of free exception text and a
 * column from a page-supplied list. FillControl loads row i of the C.Script into the controls.
 * Save writes both values back to that sngscript row through the caller's command, and delete
 * removes the step immediately.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class T16 : System.Web.UI.UserControl
	{
		protected Literal lID;
		protected HtmlTable Table1;
		protected TextBox tb;
		protected ImageButton ibDelete;
		protected DropDownList ddl;
		protected Literal l;
		protected Label lbl;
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
			if (Page.IsPostBack)
			{
				// On postback the posted column is selected again in ddl.
				C.Controls.ddl_SelectValue(ddl, C.Controls.ddl_SelectedValue(ddl));
			}
		}
		public void FillControl(C.Script script, int i,
			DropDownList ddlColumn)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			
			tb.Text = script.Exception(i);

			C.Controls.ddl_Init(ddl);	
			// The saved column id is selected as a string, with options copied from ddlColumn.
			C.Controls.ddl_SelectValue(ddl, script.Col3(i).ToString(), ddlColumn, l);

			l.Text = Client.JavaScript(l.Text);
			// lID keeps the row id used by Save and delete on later postbacks.
			lID.Text = script.ID(i).ToString();
		}
		public void Save(SqlCommand cmd)
		{
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			// Both fields go to the same row through the caller's command, which keeps them in its
			// transaction.
			ds.Add("exception", tb.Text);
			ds.Add("col3", C.Controls.ddl_SelectedValue(ddl));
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
