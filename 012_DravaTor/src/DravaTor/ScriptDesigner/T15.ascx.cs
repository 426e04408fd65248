/*
 * Edits a Script entry that stores one variable. Option values in ddl carry a "V" prefix before
 * the variable number. FillControl adds the prefix when it selects the stored variable, and Save
 * strips it before writing var1 to the sngscript row keyed by lID. Page_Load fills the two labels
 * from the user's dictionary, and ibDelete_Click removes the row.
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
	public class T15 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected System.Web.UI.HtmlControls.HtmlSelect ddl;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.Label lblText1;
		protected System.Web.UI.WebControls.Label lblText2;
		protected System.Web.UI.WebControls.ImageButton ibDelete;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(Page.IsPostBack)
			{
				// On postback the posted variable is selected again so Save reads it.
				C.Controls.ddl_SelectValue(ddl, C.Controls.ddl_SelectedValue(ddl));
			}
			lblText1.Text = user.Dictionary[840];
			// The leading non-breaking space separates this label from the control before it.
			lblText2.Text = "&nbsp;" + user.Dictionary[99];
		}

		internal void FillControl(DravaTor.C.Script script, int i, System.Web.UI.WebControls.Literal ddlVariable)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			C.Controls.ddl_Init(ddl);
			// The stored variable number is prefixed with "V" to match the option values, so 12
			// selects "V12".
			C.Controls.ddl_SelectValue(ddl, "V" + script.Var1(i), ddlVariable, l);

			l.Text = Client.JavaScript(l.Text);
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
			string variable			= C.Controls.ddl_SelectedValue(ddl);
			if(variable.Length > 0)
			{
				// Removes the one-character prefix: "V12" becomes "12", which is then parsed to
				// 12. An empty selection is left as it is.
				variable = variable.Substring(1);
			}

			DataSaver ds			= new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
			ds.Add("var1",			Parser.ToInt32(variable));
			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

				// The delete uses the id stored in lID.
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
