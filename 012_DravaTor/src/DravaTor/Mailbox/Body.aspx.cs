using System;
using System.Web.UI;

namespace DravaTor.Mailbox
{
    public class Body : Page
    {
        /// <summary>
        /// Writes the session value "mbody" as the whole response and then ends it. When that value
        /// is absent, the response is empty.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e)
        {
            Response.Clear();
            if (Session["mbody"] != null)
                Response.Write(Session["mbody"].ToString());
            Response.End();
        }

        #region Web Form Designer generated code
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Erforderliche Methode für die Designeruntertsützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
    }
}
