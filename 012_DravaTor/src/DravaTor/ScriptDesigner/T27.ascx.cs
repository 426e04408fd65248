/*
 * Edits a script line that holds a variable comparison and a link to a NewRecord.aspx popup.
 * FillControl fills the variable, operator and value controls from line i, wires the link and sets
 * its tooltip. Save refreshes the tooltip and writes the six comparison columns back to the
 * sngscript row. Page_Load re-applies the posted operator and hides cell 3 of Table1 for IsDefined
 * and IsNotDefined.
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
	public class T27 : System.Web.UI.UserControl
	{
        protected Literal lID;
        protected HtmlTable Table1;
        protected ImageButton ibDelete;
        protected HtmlSelect ope1;
        protected HtmlGenericControl lbl;
        protected VariableXColumn vxc;
        protected VariableXColumnXValue vcv;
        protected HyperLink hl;
        protected Literal l;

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
            if (Page.IsPostBack)
            {
                DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1));
            }
            int ope = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));
            // Cell 3 is hidden for IsDefined and IsNotDefined only.
            Table1.Rows[0].Cells[3].Style["visibility"] = DravaTor.C.Controls.Visibility(ope != (int)Ope.IsDefined && ope != (int)Ope.IsNotDefined);
        }

        /// <summary>
        /// form only goes into the popup URL. The three Literals and l are passed to the fill
        /// helpers, and l is wrapped by Client.JavaScript near the end.
        /// </summary>
        internal void FillControl(C.Script script, int i, int form, Literal ddlVXC, Literal ddlOperator1, Literal ddlVCV)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);
            vxc.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, l);
            DravaTor.C.Controls.ddl_Init(ope1);
            DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
            // Appended, not assigned, so any existing onchange script on ope1 is kept.
            ope1.Attributes["onchange"] += Client.ID(Table1) + ".rows[0].cells[3].style.visibility = jsVisibility(this.selectedIndex < 10);";
            vcv.FillControl(script.Var2(i), script.Col2(i), 0, script.Value2(i), null, ddlVCV, l);
            hl.Text = user.Dictionary[623];
            hl.Attributes["onclick"] = Client.Open("NewRecord.aspx?line=" + script.ID(i) + "&form=" + form + "&hl=" + hl.ClientID, Client.OpenParameter_Scrollbars) + " return false;";
            // The tooltip text comes from NewRecord.Title_Line for this line, read over the
            // script's connection.
            hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(NewRecord.Title_Line(script.ID(i), user, script.conn));
            l.Text = Client.JavaScript(l.Text);
            lID.Text = script.ID(i).ToString();
        }

        public void Save(DbCommand cmd)
        {
            // The tooltip is rebuilt from the id on the command's connection before the columns
            // are written.
            int id = Parser.ToInt32(lID.Text);
            hl.Attributes["onmouseover"] = ToolTip.OnMouseOver_Updatable(NewRecord.Title_Line(id, user, cmd.Connection));
            DataSaver ds = new DataSaver("sngscript", id, cmd);
            ds.Add("var1", vxc.Variable);
            ds.Add("col1", vxc.Column);
            ds.Add("operator1", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1)));
            ds.Add("var2", vcv.Variable);
            ds.Add("col2", vcv.Column);
            ds.Add("value2", vcv.Value);
            ds.Execute();
        }

        private void ibDelete_Click(object sender, ImageClickEventArgs e)
        {
            // Runs only for administrators and when Sys.Demo is false. Response.Redirect ends the
            // request, so the connection is closed first.
            if (user.AdministratorRights && !Sys.Demo)
            {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                Script2.Delete(Parser.ToInt32(lID.Text), null, conn);
                C.QueryBuilder.ClearCache(true, conn);
                C.Script.ClearCache(true, conn);
                conn.Close();
                conn.Dispose();
                Response.Redirect(C.DragDrop.Url(((Script.Script)Page).ScrollX, ((Script.Script)Page).ScrollY));
            }
        }

	}
}
