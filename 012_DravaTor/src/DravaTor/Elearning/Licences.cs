using System;
using DravaTor.Email;
using DravaTor.C;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DravaTor.Elearning
{
	/// <summary>
	/// Shows the licence notice inside a message container.
	/// </summary>
	public class Licences : System.Web.UI.Page
	{
		protected Literal l;

		User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Dictionary entry 65 is a format string whose {0} receives the product name.
			l.Text = Message.Container(String.Format(user.Dictionary[65], "Office E-Learning"));
			DomLib.Setup(Page);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			// Set in OnInit so the user is ready before Page_Load runs.
			user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
