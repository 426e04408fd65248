/*
 * Edits a script line that combines a variable/column pick, a comparison operator with a value, a
 * query, and a second variable/column/value triple. FillControl loads each part from line i and
 * wires the operator list so the browser hides or shows cell 3 of the first row. Page_Load applies
 * the same rule on the server on every request. Save updates the QueryBuilder, then writes
 * var3/col3, operator1, var2/col2/value2, query, var1/col1/value1 and comment to sngscript.
 * Deletion is limited to administrators outside demo mode.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T30 : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected Comment c;
        protected VariableXColumnXValue vcv2;
        protected System.Web.UI.WebControls.Literal l;
        protected System.Web.UI.HtmlControls.HtmlSelect ope1;
        protected VariableXColumn vxc;
        protected VariableXColumnXValue vcv1;
        protected QueryBuilder qb;
        DravaTor.C.User user;

        // ----- Events -----------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (Page.IsPostBack)
            {
                // On postback the value read from ope1 is selected again through ddl_SelectValue,
                // before the visibility rule below reads it.
                DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1));
            }
            // Cell 3 of the first row is hidden when the parsed operator equals Operator.IsDefined
            // or Operator.IsNotDefined, and visible for any other operator.
            int i = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));

            Table1.Rows[0].Cells[3].Style["visibility"] = DravaTor.C.Controls.Visibility(i != Operator.IsDefined && i != Operator.IsNotDefined);
        }

        internal void FillControl(DravaTor.C.Script script, int i, int form, Literal ddlVXC, Literal ddlOperator1, Literal ddlVCV)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);

            // vxc is filled from the Var3/Col3 slots and vcv2 from Var1/Col1/Value1; Save writes
            // each control back to those same columns, so the pairing must stay matched.
            vxc.FillControl(script.Var3(i), script.Col3(i), 0, ddlVXC, l);
            DravaTor.C.Controls.ddl_Init(ope1);
            // The stored operator number is turned into a string to match the option values; the
            // page-level list ddlOperator1 and the literal l are passed along with it.
            DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
            // += appends to any onchange script already on the list. This client test on
            // selectedIndex sets the same cell as the server rule in Page_Load, so the two must
            // change together if the operator list changes.
            ope1.Attributes["onchange"] += DravaTor.C.Client.ID(Table1) + ".rows[0].cells[3].style.visibility = jsVisibility(this.selectedIndex < 10);";
            vcv1.FillControl(script.Var2(i), script.Col2(i), 0, script.Value2(i), null, ddlVCV, l);
            qb.Query = script.Query(i);
            qb.FillControl_Script("ScriptQuery", form, script.conn);
            vcv2.FillControl(script.Var1(i), script.Col1(i), 0, script.Value1(i), null, ddlVCV, l);
            c.Value = script.Comment(i);
            c.Width = 150;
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
            qb.Update(cmd.Connection);
            DataSaver data = new DataSaver("sngscript", id, cmd);

            data.Add("var3", vxc.Variable);
            data.Add("col3", vxc.Column);
            // The operator is stored as the integer parsed from ope1's selected value, the same
            // conversion Page_Load uses for visibility.
            data.Add("operator1", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1)));
            data.Add("var2", vcv1.Variable);
            data.Add("col2", vcv1.Column);
            data.Add("value2", vcv1.Value);
            data.Add("query", qb.Query);
            data.Add("var1", vcv2.Variable);
            data.Add("col1", vcv2.Column);
            data.Add("value1", vcv2.Value);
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

                // Reloads the designer at the scroll offsets of the host page, which must be a
                // DravaTor.Script.Script for the cast to succeed.
                Response.Redirect(DravaTor.C.DragDrop.Url(((DravaTor.Script.Script)Page).ScrollX, ((DravaTor.Script.Script)Page).ScrollY));
            }
        }
    }
}
