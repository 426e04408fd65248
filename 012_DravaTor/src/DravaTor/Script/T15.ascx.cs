/*
 * A user control for a save-back-to-database step that targets one variable. FillControl selects
 * the step's variable from a page-supplied variable list. Save writes the chosen variable number
 * back to the sngscript row, and delete removes the step at once.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class T15 : System.Web.UI.UserControl
	{
		protected Literal lID;
		protected Label lbl, lblText1, lblText2;
		protected HtmlTable Table1;
		protected DropDownList ddl;
		protected Literal l;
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
			if (Page.IsPostBack)
			{
				// On postback the posted variable is selected again in ddl.
				C.Controls.ddl_SelectValue(ddl, C.Controls.ddl_SelectedValue(ddl));
			}
			// Dictionary.Get returns the caption for the current language.
			lblText1.Text = Dictionary.Get("Ulož&nbsp;", "Save&nbsp;", "", "Sauve&nbsp;");
			lblText2.Text = "&nbsp;" +
				Dictionary.Get("zpět do databáze", "back to database",
				"zurück in die Datenbank speichern", "dans la base des données de nouveau");
		}
		public void FillControl(C.Script script, int i,
			DropDownList ddlVariable)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);
			
			C.Controls.ddl_Init(ddl);
			// Variable list values carry a "V" prefix, so the saved number is prefixed before it
			// is matched; for example, 12 becomes "V12".
			C.Controls.ddl_SelectValue(ddl, "V" + script.Var1(i), ddlVariable, l);

			l.Text = Client.JavaScript(l.Text);
			// lID keeps the row id used by Save and delete.
			lID.Text = script.ID(i).ToString();
		}
		public void Save(SqlCommand cmd)
		{
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			// Substring(1) strips the "V" prefix, so "V12" is saved as 12. The selected value must
			// be at least one character long, or Substring throws.
			ds.Add("var1", C.Controls.ddl_SelectedValue(ddl).Substring(1));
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
