/*
 * Edits a script line built from five variable/column slots: a first pick compared through ope1
 * with a value, a second pick and value, and a third value that shows only when ope2 is non-zero.
 * FillControl loads every slot and both operators from line i and wires client handlers that hide
 * or show cells 3 and 9 of the first row. Page_Load applies the same rules on the server on every
 * request. Save writes all slots, both operators and their values to sngscript using the id in
 * lID. There is no comment control, so no comment column is written.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T5 : System.Web.UI.UserControl
    {
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected System.Web.UI.HtmlControls.HtmlSelect ope1;
        protected VariableXColumn vxc1;
        protected VariableXColumn vxc2;
        protected VariableXColumnXValue vcv1;
        protected VariableXColumnXValue vcv2;
        protected System.Web.UI.HtmlControls.HtmlSelect ope2;
        protected System.Web.UI.WebControls.Literal l;
        protected VariableXColumnXValue vcv3;
        DravaTor.C.User user;

        // ----- Events -----------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (Page.IsPostBack)
            {
                // On postback both operator lists have their posted values selected again before
                // the visibility rules read them.
                DravaTor.C.Controls.ddl_SelectValue(ope1, DravaTor.C.Controls.ddl_SelectedValue(ope1));
                DravaTor.C.Controls.ddl_SelectValue(ope2, DravaTor.C.Controls.ddl_SelectedValue(ope2));
            }
            int i = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1));
            int j = Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope2));

            // Cell 3 is hidden when ope1 parses to Operator.IsDefined or Operator.IsNotDefined and
            // shown for any other operator.
            Table1.Rows[0].Cells[3].Style["visibility"] = DravaTor.C.Controls.Visibility(i != Operator.IsDefined && i != Operator.IsNotDefined);
            // Cell 9 depends only on ope2: a value of 0 hides it, and any other value, for example
            // 1, shows it.
            Table1.Rows[0].Cells[9].Style["visibility"] = DravaTor.C.Controls.Visibility(j != 0);
        }

        internal void FillControl(DravaTor.C.Script script, int i, Literal ddlVariable, Literal ddlVXC, Literal ddlOperator1, Literal ddlVCV, Literal ddlOperator2)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);

            // Slot mapping: vxc1 takes Var1/Col1, vcv1 Var2/Col2/Value2, vxc2 Var3/Col3, vcv2
            // Var4/Col4/Value4 and vcv3 Var5/Col5/Value5. Save writes the same pairs back.
            vxc1.FillControl(script.Var1(i), script.Col1(i), 0, ddlVXC, l);
            DravaTor.C.Controls.ddl_Init(ope1);
            DravaTor.C.Controls.ddl_SelectValue(ope1, script.Operator1(i).ToString(), ddlOperator1, l);
            // Appends a client rule for cell 3 that must be kept in step with the server rule in
            // Page_Load.
            ope1.Attributes["onchange"] += DravaTor.C.Client.ID(Table1) + ".rows[0].cells[3].style.visibility = jsVisibility(this.selectedIndex < 10);";
            vcv1.FillControl(script.Var2(i), script.Col2(i), 0, script.Value2(i), null, ddlVCV, l);
            vxc2.FillControl(script.Var3(i), script.Col3(i), 0, ddlVXC, l);
            vcv2.FillControl(script.Var4(i), script.Col4(i), 0, script.Value4(i), null, ddlVCV, l);
            DravaTor.C.Controls.ddl_Init(ope2);
            DravaTor.C.Controls.ddl_SelectValue(ope2, script.Operator2(i).ToString(), ddlOperator2, l);
            // The client rule tests selectedIndex != 0 while the server tests the parsed value !=
            // 0; the two agree when the first option of ope2 carries value 0.
            ope2.Attributes["onchange"] += DravaTor.C.Client.ID(Table1) + ".rows[0].cells[9].style.visibility = jsVisibility(this.selectedIndex != 0);";
            vcv3.FillControl(script.Var5(i), script.Col5(i), 0, script.Value5(i), null, ddlVCV, l);
            // Runs after every fill call that was given l, so all the text they left there is
            // wrapped together.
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
            // One DataSaver row update carries all fifteen columns, keyed by the id stored in lID.
            DataSaver data = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);

            data.Add("var1", vxc1.Variable);
            data.Add("col1", vxc1.Column);
            data.Add("operator1", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope1)));
            data.Add("var2", vcv1.Variable);
            data.Add("col2", vcv1.Column);
            data.Add("value2", vcv1.Value);
            data.Add("var3", vxc2.Variable);
            data.Add("col3", vxc2.Column);
            data.Add("var4", vcv2.Variable);
            data.Add("col4", vcv2.Column);
            data.Add("value4", vcv2.Value);
            // ope2 is stored as its parsed integer, the same value Page_Load tests against 0 for
            // cell 9.
            data.Add("operator2", Parser.ToInt32(DravaTor.C.Controls.ddl_SelectedValue(ope2)));
            data.Add("var5", vcv3.Variable);
            data.Add("col5", vcv3.Column);
            data.Add("value5", vcv3.Value);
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

                // Reloads the designer at the host page's scroll offsets; the cast requires a
                // DravaTor.Script.Script host page.
                Response.Redirect(DravaTor.C.DragDrop.Url(((DravaTor.Script.Script)Page).ScrollX, ((DravaTor.Script.Script)Page).ScrollY));
            }
        }
    }
}
