/*
 * Edits one entry of a DravaTor.C.Script, the one at index i, inside a table row. FillControl
 * loads the entry's stored values into the child controls. Save writes them back to the sngscript
 * row whose id is held in lID. ibDelete_Click deletes that row. Page_Load and an onchange handler
 * added in FillControl each show or hide cell 7 of Table1 from the ope2 choice, once on the server
 * and once in the browser.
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
	public class T10 : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal					lID;
		protected System.Web.UI.HtmlControls.HtmlTable				Table1;
		protected System.Web.UI.WebControls.ImageButton				ibDelete;
		protected System.Web.UI.HtmlControls.HtmlSelect				ope2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl		lbl;
		protected VariableXColumn									vxc;
		protected VariableXColumnXValue								vcv1, vcv2;
		protected System.Web.UI.WebControls.Literal l;
		protected ExpressionBuilder eb;

		private User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// On postback the value posted for ope2 is selected again, so the display test below
			// sees the user's current choice.
			if(Page.IsPostBack)
			{
				C.Controls.ddl_SelectValue(ope2, C.Controls.ddl_SelectedValue(ope2));
			}

			// Cell 7 is shown only for a nonzero operator value: a selected value of 0 hides it,
			// and a value of 2 shows it.
			int opeValue			= Parser.ToInt32(C.Controls.ddl_SelectedValue(ope2));
			C.Controls.SetDisplay(Table1.Rows[0].Cells[7].Style, !(opeValue == 0));
		}

		internal void FillControl(DravaTor.C.Script script, int i, int form, System.Web.UI.WebControls.Literal ddlVariable, System.Web.UI.WebControls.Literal ddlVXC, System.Web.UI.WebControls.Literal ddlVCV, System.Web.UI.WebControls.Literal ddlOperator2)
		{
			script.SetupFirst(Table1, i, lbl, ibDelete);

			eb.FillControl(form, script.ID(i), script.conn);
			eb.Width = 452;

			vxc.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, l);

			vcv1.FillControl(script.Var3(i), script.Col3(i), 0, script.Value3(i), null, ddlVCV, l);
			
			C.Controls.ddl_Init(ope2);
			C.Controls.ddl_SelectValue(ope2, script.Operator2(i).ToString(), ddlOperator2, l);
			
			// The += appends to any onchange script already present. The browser tests
			// selectedIndex rather than the value tested in Page_Load.
			ope2.Attributes["onchange"]				+= C.Client.ID(Table1) + ".rows[0].cells[7].style.display = jsDisplay(this.selectedIndex != 0);";

			vcv2.FillControl(script.Var4(i), script.Col4(i), 0, script.Value4(i), null, ddlVCV, l);

			// This runs after every child FillControl and ddl_SelectValue call that was given l,
			// so it acts on everything they added.
			l.Text = Client.JavaScript(l.Text);
			lID.Text = script.ID(i).ToString();

		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so the Click and Load handlers are attached
		/// before Load fires. user is set here for Page_Load and ibDelete_Click.
		/// </summary>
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
			int id						= Parser.ToInt32(lID.Text);

			// eb.Update runs on the command's connection before DataSaver writes the nine fields
			// to the same id.
			eb.Update(id, cmd.Connection);

			DataSaver ds				= new DataSaver("sngscript", id, cmd);
			ds.Add("var1",				vxc.Variable);
			ds.Add("col1",				vxc.Column);
			ds.Add("var3",				vcv1.Variable);
			ds.Add("col3",				vcv1.Column);
			ds.Add("value3",			vcv1.Value);
			ds.Add("operator2",			Parser.ToInt32(C.Controls.ddl_SelectedValue(ope2)));
			ds.Add("var4",				vcv2.Variable);
			ds.Add("col4",				vcv2.Column);
			ds.Add("value4",			vcv2.Value);

			ds.Execute();
		}

		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Deletion needs administrator rights and must be outside demo mode; otherwise the
			// click has no effect.
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn		= new DbConnection(Conn.ConnectionString);
				conn.Open();

				Script2.Delete(Parser.ToInt32(lID.Text), null, conn);

				C.QueryBuilder.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);
				// The connection is closed before Response.Redirect, which ends the request.
				conn.Close();
				conn.Dispose();
				// The hosting page must be a Script.Script, because its ScrollX and ScrollY go
				// into the redirect URL; any other page makes the cast throw.
				Response.Redirect(C.DragDrop.Url(((Script.Script) Page).ScrollX, ((Script.Script) Page).ScrollY));
			}
		}
	}
}
