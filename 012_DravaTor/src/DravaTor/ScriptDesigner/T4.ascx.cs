/*
 * Edits a script line that pairs one variable with a validation choice and a comment. FillControl
 * selects the variable in ddl, using a "V" prefix on its number, and the validation in val; both
 * lists take their options from page-level literals. Page_Load selects both posted values again on
 * postback. Save strips the prefix, parses the number, falls back to "String" when no validation
 * is chosen, and writes var1, validation and comment to the sngscript row named by lID.
 */
using DravaTor.C;
namespace DravaTor.ScriptDesigner
{
    using System;
    using System.Web.UI.WebControls;

    public class T4 : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lID;
        protected System.Web.UI.WebControls.ImageButton ibDelete;
        protected System.Web.UI.HtmlControls.HtmlSelect ddl;
        protected System.Web.UI.HtmlControls.HtmlSelect val;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
        protected System.Web.UI.WebControls.Literal l;
        protected Comment c;
        DravaTor.C.User user;

        // ----- Events -----------------------------------------------------
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (Page.IsPostBack)
            {
                // On postback each list's posted value is selected again, so Save reads what the
                // user chose.
                DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Controls.ddl_SelectedValue(ddl));
                DravaTor.C.Controls.ddl_SelectValue(val, DravaTor.C.Controls.ddl_SelectedValue(val));
            }
        }

        internal void FillControl(DravaTor.C.Script script, int i, Literal ddlVariable, Literal ddlValidation)
        {
            script.SetupFirst(Table1, i, lbl, ibDelete);

            DravaTor.C.Controls.ddl_Init(ddl);
            // Option values put a V before the variable number, so variable 7 is selected as "V7";
            // Save removes that first character again.
            DravaTor.C.Controls.ddl_SelectValue(ddl, "V" + script.Var1(i), ddlVariable, l);
            DravaTor.C.Controls.ddl_Init(val);
            // The stored validation name is selected as is; the options come from ddlValidation.
            DravaTor.C.Controls.ddl_SelectValue(val, script.Validation(i), ddlValidation, l);
            c.Value = script.Comment(i);
            c.Width = 508;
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
            string variable = DravaTor.C.Controls.ddl_SelectedValue(ddl);
            string validation = Parser.ToString(DravaTor.C.Controls.ddl_SelectedValue(val));

            // Drops the V prefix: "V7" becomes "7", which is parsed to 7 below. An empty selection
            // stays empty and goes to Parser.ToInt32 unchanged.
            if (variable.Length > 0) variable = variable.Substring(1);
            // With no validation selected, "String" is stored in place of an empty value.
            if (validation.Length == 0) validation = "String";

            // The row id comes from lID, which FillControl set from the script line's id.
            DataSaver data = new DataSaver("sngscript", Parser.ToInt32(lID.Text), cmd);
            data.Add("var1", Parser.ToInt32(variable));
            data.Add("validation", validation);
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
