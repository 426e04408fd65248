/*
 * Lets an administrator pick which groups and users are covered by access rights, and saves that
 * choice in one transaction. OnInit takes the current user and sets up the header before Load
 * runs, since every later step reads that user. On the first request, Page_Load fills the
 * MultiListBox with the available groups and users and with the saved selection. Later requests
 * rely on the control's view state, which is compressed and decompressed through Web.ViewState.
 * The Save button writes the selection back and then closes the window.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Text;
using DravaTor.C;

namespace DravaTor
{
    public class AccessRights : Page
    {
        protected HtmlTable Table1;
        protected Literal lTitle;
        protected Table HeaderTable;
        protected Label lblWait;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected Label lblHeaderJavaScript;
        protected HtmlInputHidden hfHeader;
        protected HtmlGenericControl lblRights;
        protected HtmlTable Table2;
        protected Literal lJavaScript;
        protected MultiListBox mlb;

        private C.User user;

        /// <summary>
        /// View state is read back through the same Web.ViewState helper that writes it below, so
        /// the two overrides must change together.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Web.ViewState.Decompress(Page);
        }

        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Web.ViewState.Compress(Page, viewState);
        }

        void Page_Load(object sender, EventArgs e)
        {
            // Only administrators may use this page; everyone else gets C.Client.Close.
            if (!user.AdministratorRights)
            {
                C.Client.Close(Response);
            }

            // The list data is loaded only on the first request, so a postback keeps the user's
            // edits from view state.
            if (!Page.IsPostBack)
            {
                DbConnection conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();

                btSave.Text = user.Dictionary[819];

                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

                DataTable dt = C.Rights.GroupsUsers(false, true, conn);
                mlb.SetAvailable(dt);
                // Restricts the selection to entries supplied by SetAvailable above.
                mlb.AllowNonExistingItems = false;
                mlb.Selected = C.Rights.Load_GroupsUsers(conn);
                dt.Dispose(); dt = null;

                conn.Close();
                conn.Dispose();
            }

            // Title, rights label and script are rebuilt on every request, postbacks included.
            lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[1021], user);
            C.Controls.Fill(lblRights, user.Dictionary[807], mlb);

            StringBuilder sb = new StringBuilder();

            Client.JavaScript1(sb);
            C.Client.Images(sb, true, false, null, false, user);

            // The client script gets an lo() function that sets docready and resizes Table1,
            // placed between the JavaScript1 and JavaScript2 blocks.
            sb.Append("function lo() { docready = true; ");
            sb.Append(C.Client.Resize(Table1, false));
            sb.Append(" }");
            
            Client.JavaScript2(sb);

            lJavaScript.Text = sb.ToString();

            DomLib.Setup(this.Page);
        }
  
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            // The user is assigned in OnInit, so it is already set when Page_Load and btSave_Click
            // read it.
            user = C.User.Current;

            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, null);
        }

        private void InitializeComponent()
        {
            this.btSave.Click += new EventHandler(btSave_Click);
            this.Load += new EventHandler(Page_Load);
        }

        private void btSave_Click(object sender, EventArgs e)
        {
            // Saving is also refused in demo mode, not only for non-administrators.
            if (!user.AdministratorRights || C.Sys.Demo)
            {
                C.Client.Close(Response);
            }

            DbConnection cnn = new DbConnection(C.Conn.ConnectionString);
            cnn.Open();
            DbCommand cmd = new DbCommand(cnn);
            // The whole selection is saved in one transaction: on any exception it is rolled back
            // and the error goes to cmd.ThrowException, so no partial rights are stored.
            cmd.Transaction = cnn.BeginTransaction();
            try
            {
                C.Rights.Save_GroupsUsers(mlb.Selected, cmd);
                cmd.Transaction.Commit();
            }
            catch (Exception err)
            {
                cmd.Transaction.Rollback();
                cmd.ThrowException(err, cnn);
            }
            cmd.Dispose();

            cnn.Close();
            cnn.Dispose();

            C.Client.Close(Response);
        }
    }
}
