/*
 * A popup page edits which portlets sit in each of three columns, plus a refresh interval and an
 * image option, for one user. Administrators can also apply the same layout to chosen users and
 * groups, replacing, adding to or removing from their portlets. View state is kept in Session
 * under vsname, not in the page. Page_Load fills the three list boxes on the first request. Both
 * save buttons write through Save, refresh the opener windows and close through Client.Close with
 * the same session key.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public class Portlets_Config : System.Web.UI.Page
    {
        /// <summary>
        /// Session key for this page's view state; it is also passed to Client.Close when the
        /// window closes.
        /// </summary>
        const string vsname = "VSPC";

        /// <summary>
        /// View state lives in Session under a single key, so there is one copy per session and
        /// each save replaces the previous one.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session[vsname];
        }
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session[vsname] = viewState;
        }

        private void Page_Load(object sender, System.EventArgs e)
        {
            // A user id of 0 falls back to the current user. Here it only picks what is shown;
            // btSave_Click also requires admin rights before saving for another user.
            int userid = Parser.ToInt32(Request.QueryString["user"]);
            if (userid == 0) userid = user.ID;

            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            // user name
            string name = Data.ExecuteScalar
            (
                "SELECT loginname FROM susers WHERE id = 2",
                conn
            );
            if (name.Length == 0) name = "Anonymous";


            if (!Page.IsPostBack)
            {
                btSave.Text = user.Dictionary[819];
                Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);

                bool admin = user.AdministratorRights || user.LikeAdministrator;
                // The assignment both sets the button's visibility and picks the branch. The
                // admin-only save button, its wait handler and the user/group list are set up only
                // when admin is true.
                if (btSave2.Visible = admin)
                {
                    btSave2.Text = user.Dictionary[828];
                    Client.SetWaitButton(ToolbarTable, 0, btSave2, lblWait, user);
                    Rights.FillGroupsUsers(mlbu, conn);
                }

                // Admins get false here, and the same flag goes to Portlets.Get and
                // mlb1.FillControl.
                bool loggedInUser = !admin;
                DataView dv = C.Portlets.Get(userid, user.Language, loggedInUser, conn).DefaultView;

                // One view is filtered for each column in turn. For example, "columnid = 2" leaves
                // only column 2's portlets for mlb2. mlb2 and mlb3 take their available items from
                // mlb1.
                dv.RowFilter = "columnid = " + 1;
                mlb1.FillControl(loggedInUser, user, conn);
                mlb1.Selected = dv;

                dv.RowFilter = "columnid = " + 2;
                mlb2.FillControl(mlb1, user);
                mlb2.Selected = dv;

                dv.RowFilter = "columnid = " + 3;
                mlb3.FillControl(mlb1, user);
                mlb3.Selected = dv;

                ViewPageInfo.ddl_FillInterval(ddlInterval, user);
                // Preselects the stored refresh interval for the edited user.
                DravaTor.C.Controls.ddl_SelectValue(ddlInterval, C.Portlets.RefreshInterval(userid, conn).ToString());

                chbImage.Text = user.Dictionary[94];
                chbImage.Checked = C.Portlets.ShowImage(userid, conn);

                // The values 0, 1 and 2 follow the order of the Type enum (Replace, Add, Remove),
                // because btSave2_Click casts SelectedIndex straight to Type. Replace is
                // preselected.
                rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[783]), "0"));
                rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[37]), "1"));
                rbl.Items.Add(new ListItem(Html.InNobr(user.Dictionary[1169]), "2"));
                rbl.Items[0].Selected = true;

                dv.Table.Dispose();
                dv.Dispose(); dv = null;
            }
            conn.Close();
            conn.Dispose();

            
            // The title gets a bracketed login name only when the edited user id is 2.
            lTitle.Text = DravaTor.C.ViewFields.Title.Html(user.Join(" ", user.Dictionary[710], userid == 2 ? "(" + name + ")" : ""), user);

            // main
            DravaTor.C.Controls.Fill(lblInterval, user.Dictionary[776], ddlInterval);
            DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
            DravaTor.C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
            lImage.Text = user.Dictionary[893];
            DravaTor.C.Controls.Fill(lblUsers, user.Dictionary[828], mlbu);
            

            // javascript

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            Client.JavaScript1(sb);

            Client.Images(sb, true, false, null, false, user);

            // Emits a client function lo that sets docready and then runs the resize script for
            // Table1.
            sb.Append("function lo() { docready = true; ");
            sb.Append(Client.Resize(Table1, false));
            sb.Append(" }");

            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();

            DomLib.Setup(Page);
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            // user is set in OnInit so it is ready for Page_Load and the click handlers. The
            // user/group panel Table3 is shown only to admins.
            user = DravaTor.C.User.Current;
            
            Table3.Visible = user.AdministratorRights || user.LikeAdministrator;
            
            // column headers
            DravaTor.C.HeaderTable.Init
            (
                Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                new string[]
                {
                    user.Dictionary[152] + " 1",
                    user.Dictionary[152] + " 2",
                    user.Dictionary[152] + " 3",
                    user.Dictionary[705],
                    user.Dictionary[828]
                },
                new HtmlTable[]
                {
                    mlb1.Table,
                    mlb2.Table,
                    mlb3.Table,
                    Table2,
                    Table3
                },
                TableButtons
            );
        }

        
        /// <summary>
        /// The member order must match the radio list values, because an index from the list is
        /// cast to Type.
        /// </summary>
        enum Type
        {
            Replace,
            Add,
            Remove
        }
        
        /// <summary>
        /// Writes the three columns' current selections for every user id in items. Replace clears
        /// each user's portlets and then inserts, Add inserts without clearing, and Remove deletes
        /// matching portlets from each column. It then stores interval and image settings for the
        /// same users. When rebuildRights is true, items first goes through Rights.SeparateUsers
        /// and RebuildRights runs at the end.
        /// </summary>
        void Save(ArrayList items, bool rebuildRights, Type type)
        {
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            if (rebuildRights)
            {
                items = Rights.SeparateUsers(items, conn);
            }

            DataView dv1 = mlb1.Selected;
            DataView dv2 = mlb2.Selected;
            DataView dv3 = mlb3.Selected;

            int portal = Sys.ActivePortal;
            // Add and Remove shift sort ids by 1000, so an added portlet with sortid 3 is stored
            // as 1003 and sorts after existing rows whose sortid is below 1000.
            int sortOffset = type == Type.Replace ? 0 : 1000;
            

            DbCommand cmd = new DbCommand(conn);
            try
            {
                // Entries equal to 0 are skipped here and in the settings loop below.
                foreach (int userid in items) if (userid != 0)
                {
                    if (type == Type.Replace || type == Type.Add)
                    {
                        if (type == Type.Replace)
                        {
                            // Replace removes all of the user's portlet rows before reinserting
                            // the chosen ones.
                            cmd.CommandText = "DELETE FROM sportlets WHERE userid = " + userid;
                            cmd.ExecuteNonQuery();
                        }

                        foreach (DataRowView drv in dv1)
                        {
                            C.Portlets.Add(userid, portal, 1, sortOffset + ((int)drv["sortid"]), (int)drv["viewfield"], drv["name"].ToString(), cmd);
                        }
                        foreach (DataRowView drv in dv2)
                        {
                            C.Portlets.Add(userid, portal, 2, sortOffset + ((int)drv["sortid"]), (int)drv["viewfield"], drv["name"].ToString(), cmd);
                        }
                        foreach (DataRowView drv in dv3)
                        {
                            C.Portlets.Add(userid, portal, 3, sortOffset + ((int)drv["sortid"]), (int)drv["viewfield"], drv["name"].ToString(), cmd);
                        }
                    }
                    else if (type == Type.Remove)
                    {
                        // Remove deletes by user, column and viewfield, so only portlets listed in
                        // that column are removed.
                        foreach (DataRowView drv in dv1)
                        {
                            cmd.CommandText = "DELETE FROM sportlets WHERE userid = " + userid + " AND columnid = 1 AND viewfield = " + drv["viewfield"];
                            cmd.ExecuteNonQuery();
                        }
                        foreach (DataRowView drv in dv2)
                        {
                            cmd.CommandText = "DELETE FROM sportlets WHERE userid = " + userid + " AND columnid = 2 AND viewfield = " + drv["viewfield"];
                            cmd.ExecuteNonQuery();
                        }
                        foreach (DataRowView drv in dv3)
                        {
                            cmd.CommandText = "DELETE FROM sportlets WHERE userid = " + userid + " AND columnid = 3 AND viewfield = " + drv["viewfield"];
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex) { cmd.ThrowException(ex, conn); }

            // Settings are saved for each user after the portlet loop and outside its try block,
            // all through the same command.
            foreach (int userid in items) if (userid != 0)
            {
                C.Portlets.SaveUserSettings(userid, Parser.ToInt32(ddlInterval.SelectedValue), chbImage.Checked, user, cmd);
            }
            cmd.Dispose();

            dv1.Table.Dispose();
            dv1.Dispose(); dv1 = null;

            dv2.Table.Dispose();
            dv2.Dispose(); dv2 = null;

            dv3.Table.Dispose();
            dv3.Dispose(); dv3 = null;

            conn.Close();
            conn.Dispose();

            // RebuildRights runs only after the connection has been closed.
            if (rebuildRights)
            {
                new ViewFieldInfo2().RebuildRights();
            }
        }

        private void btSave_Click(object sender, System.EventArgs e)
        {
            // In demo mode nothing is saved, but the window still closes.
            if (!Sys.Demo)
            {
                int userid = Parser.ToInt32(Request.QueryString["user"]);
                // Non-admins always save their own layout, whatever user the query string names.
                if (userid == 0 || !(user.AdministratorRights || user.LikeAdministrator)) userid = user.ID;

                ArrayList items = new ArrayList();
                items.Add(userid);

                Save(items, false, Type.Replace);

                Client.RefreshOpener(Response, null);
                Client.RefreshOpener(Response, "main");
            }

            Client.Close(Response, vsname);
        }

        private void btSave2_Click(object sender, System.EventArgs e)
        {
            if (!Sys.Demo)
            {
                // The selected radio index picks Replace, Add or Remove.
                Save(mlbu.Selected, true, (Type)rbl.SelectedIndex);

                Client.RefreshOpener(Response, null);
                Client.RefreshOpener(Response, "main");
            }

            Client.Close(Response, vsname);
        }

        #region Web Form Designer generated code
        
        private void InitializeComponent()
        {
            this.btSave2.Click += new System.EventHandler(this.btSave2_Click);
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        protected Label lblWait;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected HtmlTable Table1;
        protected Label lblHeaderJavaScript;
        protected HtmlInputHidden hfHeader;
        protected HtmlTable ToolbarTable;
        protected MultiListBox_ViewField mlb1;
        protected MultiListBox_ViewField mlb2;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblInterval;
        protected System.Web.UI.WebControls.DropDownList ddlInterval;
        protected HtmlTable Table2;
        protected Literal lTitle;
        protected CheckBox chbImage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
        protected MultiListBox_ViewField mlb3;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblUsers;
        protected Button btSave;
        protected Button btSave2;
        protected HtmlTable TableButtons;
        protected MultiListBox mlbu;
        protected HtmlTable Table3;
        protected Literal lImage;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
        protected RadioButtonList rbl;
        protected Literal lJavaScript;
        protected RequiredFieldValidator rfvInterval;

        DravaTor.C.User user;
    }
}
