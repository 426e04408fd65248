/*
 * Edits one sngscript row in a user control. FillControl loads entry i of a Script into vxc, vcv1,
 * the ope2 drop-down and vcv2 and keeps the row ID in lID; Save writes all of them back through a
 * DataSaver on the caller's command; the delete button removes the row. The sixth cell of Table1's
 * first row is shown only while ope2 has a non-zero selection, kept in step on the server by
 * Page_Load and in the browser by the onchange script.
 */
namespace DravaTor.ScriptDesigner
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;

	///		<summary>
	///		Zusammenfassung für T1.
	///		</summary>
	public class T1 : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lID;
		protected System.Web.UI.WebControls.ImageButton ibDelete;
		protected System.Web.UI.HtmlControls.HtmlSelect ope2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;

		protected VariableXColumn vxc;
		protected VariableXColumnXValue vcv1;
		protected System.Web.UI.WebControls.Literal l;
		protected VariableXColumnXValue vcv2;

		private DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// On postback the posted ope2 value is selected again before it is read, so the cell
			// display follows what the user picked.
			if (this.Page.IsPostBack) DravaTor.C.Controls.ddl_SelectValue(this.ope2, DravaTor.C.Controls.ddl_SelectedValue(this.ope2));
			int ope2 = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(this.ope2));
			// Cell 5 is the sixth cell: value 0 hides it, and any other number shows it.
			DravaTor.C.Controls.SetDisplay(this.Table1.Rows[0].Cells[5].Style, ope2 != 0);
		}

		internal void FillControl(DravaTor.C.Script script, int i, Literal ddlVXC, Literal ddlVCV, Literal ddlOperator2)
		{
			script.SetupFirst(this.Table1, i, this.lbl, this.ibDelete);
			this.vxc.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, this.l);
			this.vcv1.FillControl(script.Var3(i), script.Col3(i), 0, script.Value3(i), null, ddlVCV, this.l);
			DravaTor.C.Controls.ddl_Init(this.ope2);
			DravaTor.C.Controls.ddl_SelectValue(this.ope2, script.Operator2(i).ToString(), ddlOperator2, this.l);
			// += appends to any onchange script already set on ope2; the browser checks
			// selectedIndex != 0, while Page_Load checks for value 0.
			this.ope2.Attributes["onchange"] += Client.ID(this.Table1) + ".rows[0].cells[5].style.display = jsDisplay(this.selectedIndex != 0);";

			// vcv1 and vcv2 receive the same ddlVCV literal.
			this.vcv2.FillControl(script.Var4(i), script.Col4(i), 0, script.Value4(i), null, ddlVCV, this.l);
			this.l.Text = Client.JavaScript(this.l.Text);
			this.lID.Text = script.ID(i).ToString();
		}

		#region Web-Form-Designer generierter Code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
			//
			InitializeComponent();
			base.OnInit(e);
			this.user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		///		Erforderliche Methode für die Designerunterstützung. 
		///		Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Unlike T0, this updates no query control; operator2 is stored as the parsed integer of
		/// the selected value.
		/// </summary>
		public void Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(this.lID.Text), cmd);
			ds.Add("var1", this.vxc.Variable);
			ds.Add("col1", this.vxc.Column);
			ds.Add("var3", this.vcv1.Variable);
			ds.Add("col3", this.vcv1.Column);
			ds.Add("value3", this.vcv1.Value);
			ds.Add("operator2", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(this.ope2)));
			ds.Add("var4", this.vcv2.Variable);
			ds.Add("col4", this.vcv2.Column);
			ds.Add("value4", this.vcv2.Value);
			ds.Execute();
		}

		/// <summary>
		/// Acts only for administrators outside Sys.Demo, clears both caches after deleting, and
		/// expects a DravaTor.Script.Script host page for the scroll values.
		/// </summary>
		private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			if (this.user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
				DravaTor.C.Script2.Delete(Parser.ToInt32(this.lID.Text), null, conn);
				DravaTor.C.QueryBuilder.ClearCache(true, conn);
				DravaTor.C.Script.ClearCache(true, conn);
				conn.Close(); conn.Dispose();
				this.Response.Redirect(DragDrop.Url(((DravaTor.Script.Script)this.Page).ScrollX, ((DravaTor.Script.Script)this.Page).ScrollY));
			}
		}
	}
}
