/*
 * Runs a load test from a web page. A button click deletes the previous CSV log and then starts as
 * many background threads as the text box asks for. If the check box is set, each thread opens its
 * own SQL connection and holds it for about ten seconds. During that time it reads one name from
 * [scolumns] and appends a line to the shared log. The threads share nothing but the log path, and
 * the page reports OK without waiting for them.
 */
using System;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor
{
    /// <summary>
    /// ThreadTest
    /// </summary>
    public class ThreadTest : System.Web.UI.Page
    {
        #region Controls
        protected System.Web.UI.WebControls.TextBox tb;
        protected System.Web.UI.WebControls.CheckBox chb;
        protected System.Web.UI.WebControls.Button bt;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Label lbl;
        #endregion

        #region Page_Load
        private void Page_Load(object sender, System.EventArgs e)
        {
        }
        #endregion

        #region Web Form Designer
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.bt.Click += new System.EventHandler(this.bt_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion


        #region Run
        private void bt_Click(object sender, EventArgs e)
        {
            // Every thread writes to this one file, so deleting it first keeps lines from an
            // earlier run out of the new results.
            string path = global::System.Config.RootPath + @"Logs\SQLTest.csv";
            if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            // The loop starts no threads when this count is zero or negative.
            int pocet = Parser.ToInt32(tb.Text);
            for (int i = 0; i < pocet; i++)
            {
                // Passing null instead of a connection string makes the thread skip all database
                // work and log only its index and the time.
                TestThread tt = new TestThread(i, chb.Checked ? Conn.ConnectionString : null, path);
                tt.Start();
            }
            // Start only launches the thread, so the page hides the form and shows OK while the
            // threads are still running.
            Table2.Visible = false;
            lbl.Text = "OK";
        }
        #endregion
    }
    #region TestThread
    class TestThread
    {
        private int index;
        /// <summary>
        /// Stays null when no connection string is given; otherwise this instance owns the
        /// connection and disposes it at the end of Execute.
        /// </summary>
        private System.Data.SqlClient.SqlConnection conn = null;
        private string path;
        #region TestThread
        public TestThread(int index, string connectionString, string path)
        {
            this.index = index;
            if (connectionString != null) conn = new SqlConnection(connectionString);
            this.path = path;
        }
        #endregion

        #region Execute
        private void Execute()
        {
            try
            {
            if (conn != null) conn.Open();
            // The waits before and after the query keep every connection open for about ten
            // seconds, so connections from all threads are open at the same time.
            System.Threading.Thread.Sleep(5000);
            if (conn != null)
            {
                int maxID = Parser.ToInt32(new SqlCommand("SELECT MAX(id) FROM [scolumns]", conn).ExecuteScalar());
                int id = index + 1;
                while (maxID > 0 && id > maxID) id -= maxID;
                // If no row matches, the third field of the CSV line is left empty.
                System.Data.DataTable dt = Sys.DT("SELECT name FROM [scolumns] WHERE [id] = " + id, conn);
                Log(index + ";" + DateTime.Now + ";" + (dt.Rows.Count == 0 ? "" : dt.Rows[0][0]));
            }
            else Log(index + ";" + DateTime.Now);
            System.Threading.Thread.Sleep(5000);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed Open, is logged with its message in place of the
                // name; the finally block still closes the connection.
                Log(index + ";" + DateTime.Now + ";" + ex.Message);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }
        }
        #endregion

        #region Start
        public void Start()
        {
            System.Threading.Thread newThread = new System.Threading.Thread(new System.Threading.ThreadStart(Execute));
            newThread.Start();
        }
        #endregion

        #region Log
        private void Log(string text)
        {
            // Tries the write up to three times, pausing 100 ms after each exception; after the
            // third failure the line is dropped without an error.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    Files.WriteLine(path, text);
                }
                catch
                {
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                // Leaves the loop after the first write that succeeds.
                break;
            }
        }
        #endregion
    }
    #endregion
}
