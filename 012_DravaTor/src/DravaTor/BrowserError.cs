/*
 * Shows an error page: Load fills the literal l with Message.Container applied to entry 113 of the
 * current user's dictionary.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Data.SqlClient;
	using System.ComponentModel;
	using DravaTor.C;
	using DravaTor.Email;
	using DravaTor.Web;
	using DravaTor;

	/// <summary>
	/// OnInit stores User.Current after base initialization, so user is set before Page_Load reads
	/// its dictionary.
	/// </summary>
	public class BrowserError : System.Web.UI.Page
	{
		// Form Web Controls
		protected System.Web.UI.WebControls.Literal l;

		// User
		private User user;

		// Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Load Page
			l.Text = Message.Container(user.Dictionary[113]);
		}

		// Init
		protected override void OnInit(EventArgs e)
		{
			// Initialize
			InitializeComponent();

			// Base
			base.OnInit(e);

			// User
			user = DravaTor.C.User.Current;
		}

		//
		// Initialize Events
		//
		private void InitializeComponent()
		{
			// LoadEvent
			this.Load += new System.EventHandler(this.Page_Load);
		}
		
	}
}
