/*
 * A page prints one calendar, timetable or planner view field. OnInit opens a connection, loads
 * the user control named after the view field type, gives it the ID C0 and initialises it with the
 * user's susers_vf rows. On the first request, Page_Load finds that control by ID, fills it,
 * writes the client scripts and queues window.print() on load. The Unload handler releases the
 * table and the connection opened in OnInit.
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
    public class PrintControl : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                title.Text = Html.FormatTitle(user.Translate(vfi.Name), user);
                // Found by the ID set in OnInit; its concrete type matches vfi.Type.
                Control control = ph.FindControl("C0");

                // Types other than the three listed get no FillControl call.
                switch (vfi.Type)
                {
                    case "Calendar":
                        ((_Calendar)control).FillControl(new ViewPageInfo(vfi.ViewPage, conn).App, null);
                        break;
                    case "TimeTable":
                        ((_TimeTable)control).FillControl(null);
                        break;
                    case "Planner":
                        ((_Planner)control).FillControl();
                        break;
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                Client.JavaScript1(sb);
                Client.Images(sb, false, true, null, false, user);
                Client.JavaScript2(sb);

                lJavaScript.Text += sb.ToString();
                
                // window.print() is queued into the connection's client OnLoad events and then
                // registered into lJavaScript.
                conn.ClientEvents.OnLoad.Append("window.print();");
                conn.ClientEvents.Register(lJavaScript);
            }
            DomLib.Setup(Page);
        }
        
        private void PrintControl_Unload(object sender, System.EventArgs e)
        {
            // Disposes the susers_vf table loaded in OnInit, then the connection if it is still
            // open.
            if (users_vf_table != null)
            {
                users_vf_table.Dispose();
                users_vf_table = null;
            }

            // close server
            if (!conn.IsDisposed)
            {
                conn.Close();
                conn.Dispose();
            }
        }

        #region Web Form Designer generated code
        internal DbConnection conn;

        ViewFieldInfo vfi;
        DataTable users_vf_table;
        System.Collections.Hashtable users_vf;

        internal User user;

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            // Opened here and kept open through Load; it is closed only in the Unload handler.
            conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            user = DravaTor.C.User.Current;

            System.Threading.Thread.CurrentThread.CurrentCulture = Parser.DateCulture;

            Client.RegisterDateSeparator(Page, user);

            vfi = new ViewFieldInfo(Parser.ToInt32(C.Security.QS("id", C.Security.key_Print)), conn);

            // The control file is "_" plus the type, so a Planner view field loads
            // "_Planner.ascx".
            Control control = Page.LoadControl("_" + vfi.Type + ".ascx");
            control.ID = "C0";
            ph.Controls.Add(control);

            // Builds a hashtable keyed by the query column from this user's susers_vf rows for the
            // view field's query; the table is kept so Unload can dispose it.
            users_vf = Data.Hashtable
            (
                users_vf_table = Data.Get("SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND query = " + vfi.Query, conn),
                "query"
            );

            // Each supported type gets its own InitControl signature; any other type is loaded but
            // left uninitialised.
            switch (vfi.Type)
            {
                case "Calendar":
                    ((_Calendar)control).InitControl(vfi.ID, vfi.Query, user.Translate(vfi.Name), vfi.MultiCalendar, vfi.HideHolidays, users_vf, user, conn);
                    break;
                case "TimeTable":
                    ((_TimeTable)control).InitControl(vfi.ID, vfi.Query, user.Translate(vfi.Name), Parser.ToString(Parser.ToColor(vfi.Default)), vfi.TextType, vfi.DefaultType, vfi.Query1, users_vf, user, conn);
                    break;
                case "Planner":
                    ((_Planner)control).InitControl(vfi.ID, vfi.Query, user.Translate(vfi.Name), vfi.Width, vfi.Symbol, vfi.Enable3D, vfi.TextType, vfi.Query1, vfi.Default, vfi.CopyRows, vfi.Pdf, users_vf, user, conn);
                    break;
            }
            
            // Registered last, after the control and connection are set up.
            Unload += new EventHandler(PrintControl_Unload);
        }
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        protected Literal lJavaScript, title;
        protected PlaceHolder ph;
    }
}
