/*
 * Shows an error message, built from dictionary entry 169 and extended for type 1 or 2 in the
 * query string, both as a page container and as a script alert, then runs a script that navigates
 * onward.
 */
namespace DravaTor
{
	using System;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using System.Text;
	using DravaTor.C;

	public partial class ConnectionError : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal l;

		DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			StringBuilder sb = new StringBuilder(user.Dictionary[169]);
			switch (Parser.ToInt32(Request.QueryString["type"]))
			{
				case 1: sb.Append(" " + user.Dictionary[1022]); break;
				case 2: sb.Append(" " + user.Dictionary[963]); break;
			}
			string url;
			// AppGroup 0 loads a view page, or reloads the header frame when ViewPage is 0; any
			// other AppGroup loads its portlets page with a wait text.
			if (C.QS.AppGroup == 0)
				url = C.QS.ViewPage != 0 ? "jsWait('ViewPage.aspx?viewpage=" + C.QS.ViewPage + "');" : "parent.header.location = 'Header.aspx';";
			else
				url = "jsWait('Portlets.aspx?appgroup=" + C.QS.AppGroup + "', '" + Client.Text(user.Dictionary[734]) + "');";
				
			l.Text = Email.Message.Container(sb.ToString()) + Client.JavaScript(C.Client.Alert(sb.ToString()) + " " + Client.Try(url));
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			user = C.User.Current;
		}
		
		private void InitializeComponent()
			{ this.Load += new System.EventHandler(this.Page_Load); }
	}
}
