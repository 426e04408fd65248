using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;
using DravaTor.Email;

namespace DravaTor
{
	/// <summary>
	/// Page that shows only the message of dictionary entry 975.
	/// </summary>
	public class Deleted : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal l;
		User user;

		#region Page_Load
		void Page_Load(object sender, System.EventArgs e)
		{
			l.Text = Message.Container(user.Dictionary[975]);
			
			DomLib.Setup(Page);
		}
		#endregion

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
			// user is set before Page_Load reads its dictionary.
			user = C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
