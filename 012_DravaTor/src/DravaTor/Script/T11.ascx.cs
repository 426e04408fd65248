/*
 * A user control that edits a goto-line script step: an expression plus a target line picked from
 * a page-supplied line list. FillControl loads row i of the C.Script, Save writes the chosen line
 * into sngscript through the caller's command, and delete removes the step at once.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class T11 : System.Web.UI.UserControl
	{
		protected Literal lID;
		protected HtmlTable Table1;
		protected Literal lLine;
		protected Label Label1;
		protected ImageButton ibDelete;
		protected DropDownList ddl;
		protected Label lbl;
		protected Literal l;
		protected ExpressionBuilder eb;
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
			// On postback the posted line is selected again in ddl.
			if (Page.IsPostBack)
			{
				C.Controls.ddl_SelectValue(ddl, C.Controls.ddl_SelectedValue(ddl));
			}
			lLine.Text = Dictionary.GotoLine;
		}
		public void FillControl(C.Script script, int i, int form,
			DropDownList ddlLine)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;
			
			C.Controls.ddl_Init(ddl);	
			// ddl is initialised first, then the saved target line is selected, with options taken
			// from ddlLine and script collected in l.
			C.Controls.ddl_SelectValue(ddl, script.Line(i).ToString(),
				ddlLine, l);

			l.Text = Client.JavaScript(l.Text);
			// lID keeps the row id used by Save and delete on later postbacks.
			lID.Text = script.ID(i).ToString();
		}
		public void Save(SqlCommand cmd)
		{
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			// The selected value is stored as the line number.
			ds.Add("line", C.Controls.ddl_SelectedValue(ddl));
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
