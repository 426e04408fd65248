/*
 * A web page whose Load handler always throws a plain Exception, so every request to it ends in an
 * unhandled error.
 */
using System;

namespace DravaTor.Error
{
	public class Error : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			throw new Exception();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
