/*
 * Renders a printable view from a DataSet read with its schema. The location and the viewpage,
 * form and id numbers come from query values that C.Security.QS reads with the print key.
 * Template.Print does the rendering. Outside developer mode, any error is written into the literal
 * l instead of being thrown.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
    public class Print : System.Web.UI.Page
    {
        private void Page_Load(object sender, System.EventArgs e)
        {
            // server
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();

            // The thread culture is set to the date culture before Run, so parsing and formatting
            // inside it use that culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = Parser.DateCulture;

            // run
            if (Sys.Developer)
            {
                // In developer mode exceptions are not caught and propagate out of Page_Load.
                Run(conn);
            }
            else
            {
                try
                {
                    Run(conn);
                }
                catch (Exception ex)
                {
                    // Shows the dictionary error text, the exception message and its stack trace
                    // inside a div with class h.
                    l.Text = user.Join(" ", user.Dictionary[754], ex.Message) + "<div class=\"h\">" + ex.StackTrace + "</div>";
                }
            }

            // dispose server 
            if (!conn.IsDisposed)
            {
                // The connection is closed only if it has not already been disposed.
                conn.Close();
                conn.Dispose();
            }

            DomLib.Setup(Page);
        }

        void Run(DbConnection conn)
        {
            DataSet ds = new DataSet();
            // Given a string, DataSet.ReadXml treats it as a file path or URL, and ReadSchema also
            // applies any inline schema.
            ds.ReadXml(C.Security.QS("temp", C.Security.key_Print), XmlReadMode.ReadSchema);

            string js = null;
            Template.Print
            (
                Page, ds, null, null, ref js,
                Parser.ToInt32(C.Security.QS("viewpage", C.Security.key_Print)),
                Parser.ToInt32(C.Security.QS("form", C.Security.key_Print)),
                Parser.ToInt32(C.Security.QS("id", C.Security.key_Print)),
                user, conn
            );

            // Each table is disposed before the DataSet itself.
            foreach (DataTable dt in ds.Tables)
            {
                dt.Dispose();
            }
            ds.Dispose(); ds = null;
        }

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);

            user = DravaTor.C.User.Current;

        }
        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        protected Literal l;

        DravaTor.C.User user;
    }
}
