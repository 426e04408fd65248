/*
 * On first load, shows the current user a not-enough-licenses message in that user's language. It
 * also passes the same message, in the system language, to InformAdministrator together with the
 * user's settings; postbacks repeat neither step.
 */
namespace DravaTor
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls; 
	
	/// <summary>
	///    Oznámí uživateli, že není dostatek licencí, a informuje o tom administrátora.
	/// </summary>
	public class Licenses : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lbl;  

		
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!this.Page.IsPostBack)
			{
				lbl.Text = C.Dictionary.NotEnoughLicenses(C.User.Current.Language);
				C.Sys.InformAdministrator(C.Dictionary.NotEnoughLicenses(C.Sys.Language), C.User.Current.Settings);
			}
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
