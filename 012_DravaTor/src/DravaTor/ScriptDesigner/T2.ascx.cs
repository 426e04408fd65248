/*
 * Edits one script line whose sngscript row holds a variable and column, an operator, a second
 * variable, column and value, an exception text and a third column. FillControl loads these from
 * line i of a C.Script into the child controls and keeps the row id in lID. Save reads the same
 * controls back and writes them to that row. On each request Page_Load shows or hides cell 3 of
 * Table1 according to the chosen operator. The delete button removes the line.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor.ScriptDesigner
{
	public class T2 : System.Web.UI.UserControl
	{
        protected Literal lID;
        protected HtmlTable Table1;
        protected TextBox tb;
        protected ImageButton ibDelete;
        protected HtmlGenericControl lbl;
        protected HtmlSelect ope1;
        protected HtmlSelect ddl;
        protected VariableXColumn vxc;
        protected Literal l;
        protected VariableXColumnXValue vcv;

	    protected override void OnInit(EventArgs e)
	    {
	        //
	        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
	        //
	        InitializeComponent();
            base.OnInit(e);
            user = User.Current;
	    }

	    private void InitializeComponent()
		{   
            ibDelete.Click += new ImageClickEventHandler(ibDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        private User user;
        private void Page_Load(object sender, System.EventArgs e)
		{
            // On a postback, each select's posted value is passed back to ddl_SelectValue before
            // the operator is read below.
            if (Page.IsPostBack)
            {
                DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1));
                DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Controls.ddl_SelectedValue(ddl));
            }
            int ope = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));
            // Cell 3 is hidden for IsDefined and IsNotDefined and shown for every other operator; the
            // client script set in FillControl keeps this in step when the operator changes.
            Table1.Rows[0].Cells[3].Style["visibility"] = DravaTor.C.Controls.Visibility(ope != (int)Ope.IsDefined && ope != (int)Ope.IsNotDefined);
		}

        /// <summary>
        /// The four Literal arguments go to the fill helpers together with l. Whatever text l holds
        /// afterwards is wrapped by Client.JavaScript, so that wrapping must stay after the last
        /// helper call.
        /// </summary>
        internal void FillControl(C.Script script, int i, Literal ddlVXC, Literal ddlOperator1, Literal ddlVCV, Literal ddlColumn)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);
            vxc.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, l);
            DravaTor.C.Controls.ddl_Init(ope1);
            DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
            // The client rule shows cell 3 only while selectedIndex is below 10, so the operator
            // list order must keep the IsDefined and IsNotDefined entries at index 10 or later.
            ope1.Attributes["onchange"] += Client.ID(Table1) + ".rows[0].cells[3].style.visibility = jsVisibility(this.selectedIndex < 10);";
            vcv.FillControl(script.Var2(i), script.Col2(i), 0, script.Value2(i), null, ddlVCV, l);
            tb.Text = script.Exception(i);
            DravaTor.C.Controls.ddl_Init(ddl);
            DravaTor.C.Controls.ddl_SelectValue(ddl, script.Col3(i).ToString(), ddlColumn, l);
            l.Text = Client.JavaScript(l.Text);
            // lID carries the sngscript row id to later postbacks, where Save and ibDelete_Click
            // parse it back.
            lID.Text = script.ID(i).ToString();
        }

        /// <summary>
        /// Uses the caller's command. Both select values are stored as integers, and tb supplies
        /// the exception column.
        /// </summary>
        public void Save(DbCommand cmd)
        {
            DataSaver ds = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
            ds.Add("var1", vxc.Variable);
            ds.Add("col1", vxc.Column);
            ds.Add("operator1", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1)));
            ds.Add("var2", vcv.Variable);
            ds.Add("col2", vcv.Column);
            ds.Add("value2", vcv.Value);
            ds.Add("exception", tb.Text);
            ds.Add("col3", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ddl)));
            ds.Execute();
        }

        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            // The click does nothing unless the user has administrator rights and Sys.Demo is
            // false.
            if (user.AdministratorRights && !Sys.Demo)
            {
                // Uses its own connection, not the script's. Both cache clears run on it after the
                // row is deleted and before it is closed.
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                Script2.Delete(Parser.ToInt32(lID.Text), null, conn);
                C.QueryBuilder.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);
                conn.Close();
                conn.Dispose();
                // Response.Redirect ends the request, so the connection is closed before it. The
                // cast throws if the hosting page is not a Script.Script.
                Response.Redirect(C.DragDrop.Url(((Script.Script)Page).ScrollX, ((Script.Script)Page).ScrollY));
            }
        }
	}
}
