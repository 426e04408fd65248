/*
 * Shows a message dialog whose text is taken from window.dialogArguments on the client, with an
 * info icon when the query string asks for one. When top is set, a timer keeps the window focused
 * every 500 ms; the timer is paused while the pointer is over OK and restarted when it leaves.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DravaTor.C;


namespace DravaTor
{
    public class Alert : Page
    {
        protected HtmlTable Table1;
        protected HtmlImage im;
        protected Button btOK;
        protected Literal lbl;
        protected Literal lJavaScript;

        void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["icon"] == "info")
            {
                im.Src = "Images/Info.gif";
            }

            bool top = Parser.ToBool(Request.QueryString["top"]);

            // The client script turns the dialog argument into a string and replaces each newline
            // with <br> before writing it into the page. If there is no argument, nothing is
            // written.
            lbl.Text = Client.JavaScript((top ? "var n = setInterval('window.focus();', 500); " : "") + "var s = window.dialogArguments; if (s != null) { s = s.toString(); while (s.indexOf('\\n') != -1) s = s.replace('\\n', '<br>'); document.write(s); }");
            
            btOK.Attributes["onclick"] = "new Array(document.wxdif, document.wydif); window.close(); return false;";

            if (top)
            {
                btOK.Attributes["onmouseover"] = "clearInterval(n);";
                btOK.Attributes["onmouseout"] = "n = setInterval('window.focus();', 500);";
            }

            C.Controls.SetGradient(Table1.Rows[1].Cells[0].Style);

            ClientEvents e1 = new ClientEvents();
            // The resize script runs from the client onload event, registered through ClientEvents
            // into lJavaScript.
            e1.OnLoad.Append(C.Client.Resize(Table1, 0, 0, 0, 0, true, true));
            e1.Register(lJavaScript);

            DomLib.Setup(this.Page);
        }

        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new EventHandler(Page_Load);
        }
    }
}
