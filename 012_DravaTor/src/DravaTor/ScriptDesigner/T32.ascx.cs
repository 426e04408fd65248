/*
 * Edits a script line that compares a variable/column pick with a value through a chosen operator
 * and carries a link to the select popup. FillControl sets the pick from Var1/Col1, the operator
 * list with its client visibility handler, the value from Var2/Col2/Value2, the popup link with
 * its tooltip, and the comment. Page_Load keeps cell 3's visibility in step with the operator on
 * every request. Save rebuilds the link tooltip from the stored query and writes var1, col1,
 * operator1, var2, col2, value2 and comment. It reads the query column but does not write it.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T32 : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected Comment c;
        protected System.Web.UI.HtmlControls.HtmlSelect ope1;
        protected System.Web.UI.WebControls.HyperLink hl;
        protected VariableXColumn vxc;
        protected System.Web.UI.WebControls.Literal l;
        protected VariableXColumnXValue vcv;
        DravaTor.C.User user;

        // ----- Events -----------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (Page.IsPostBack)
            {
                // On postback the value read from ope1 is selected again, so the visibility rule
                // below works from the posted choice.
                DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1));
            }
            int i = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));

            // Cell 3 of the first row is hidden only when the operator parses to
            // Operator.IsDefined or Operator.IsNotDefined.
            Table1.Rows[0].Cells[3].Style["visibility"] = DravaTor.C.Controls.Visibility(i != Operator.IsDefined && i != Operator.IsNotDefined);
        }

        internal void FillControl(DravaTor.C.Script script, int i, int form, Literal ddlVXC, Literal ddlOperator1, Literal ddlVCV)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);

            // The pick reads the Var1/Col1 slots; Save writes vxc back to var1 and col1, and vcv
            // to var2, col2 and value2.
            vxc.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, l);
            DravaTor.C.Controls.ddl_Init(ope1);
            DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
            // Appends to any existing onchange script. It sets the same cell 3 as Page_Load, so
            // the client and server rules must be kept in agreement.
            ope1.Attributes["onchange"] += DravaTor.C.Client.ID(Table1) + ".rows[0].cells[3].style.visibility = jsVisibility(this.selectedIndex < 10);";
            vcv.FillControl(script.Var2(i), script.Col2(i), 0, script.Value2(i), null, ddlVCV, l);
            hl.Text = user.Dictionary[758] + " = A, B, C...";
            // The popup URL carries the line id and form number; return false keeps the browser
            // from following the link's own target.
            hl.Attributes["onclick"] = DravaTor.C.Client.Open("Select2.aspx?line=" + script.ID(i) + "&form=" + form, DravaTor.C.Client.OpenParameter_Scrollbars) + " return false;";
            hl.Attributes["onmouseover"] = DravaTor.C.ToolTip.OnMouseOver_Updatable(DravaTor.C.Select.Title2(script.ID(i), script.Query(i), user, script.conn));
            c.Value = script.Comment(i);
            c.Width = 337;
            l.Text = Client.JavaScript(l.Text);
            lID.Text = script.ID(i).ToString();
        }

        // ----- Methods -------------------------------------------
        #region Web Form Designer generated code
        override protected void OnInit(System.EventArgs e)
        {
            //
            //CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ibDelete.Click += new System.Web.UI.ImageClickEventHandler(this.ibDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        public void Save(DbCommand cmd)
        {
            int id = Parser.ToInt32(lID.Text);
            // There is no query editor here, so the query is fetched from the sngscript row by id
            // on the caller's connection to rebuild the hover tooltip.
            hl.Attributes["onmouseover"] = DravaTor.C.ToolTip.OnMouseOver_Updatable(DravaTor.C.Select.Title2(id, Data.ExecuteScalar2("SELECT query FROM sngscript WHERE id = " + id, cmd.Connection), user, cmd.Connection));
            DataSaver data = new DataSaver("sngscript", id, cmd);

            data.Add("var1", vxc.Variable);
            data.Add("col1", vxc.Column);
            // Stored as the integer parsed from ope1's selected value, the same conversion
            // Page_Load uses.
            data.Add("operator1", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1)));
            data.Add("var2", vcv.Variable);
            data.Add("col2", vcv.Column);
            data.Add("value2", vcv.Value);
            data.Add("comment", c.Value);
            data.Execute();
        }

        private void ibDelete_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            // ----- Autorisation ?
            if (user.AdministratorRights && DravaTor.C.Sys.Demo == false)
            {
                // ----- Supprimer --------
                DbConnection cnx = new DbConnection(DravaTor.C.Conn.ConnectionString);
                cnx.Open();

                DravaTor.C.Script2.Delete(Parser.ToInt32(lID.Text), null, cnx);
                DravaTor.C.QueryBuilder.ClearCache(true, cnx);
                DravaTor.C.Script.ClearCache(true, cnx);

                cnx.Close();
                cnx.Dispose();

                // Reloads the designer at the host page's scroll offsets; the host must be a
                // DravaTor.Script.Script page.
                Response.Redirect(DravaTor.C.DragDrop.Url(((DravaTor.Script.Script)Page).ScrollX, ((DravaTor.Script.Script)Page).ScrollY));
            }
        }
    }
}
