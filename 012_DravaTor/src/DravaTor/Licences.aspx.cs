/*
 * Shows dictionary entry 677, wrapped by Email.Message.Container, in literal l; the current user
 * is captured in OnInit before Page_Load reads it.
 */
using System;
using Literal = System.Web.UI.WebControls.Literal;

namespace DravaTor
{
	public class Licences : System.Web.UI.Page
	{
		protected Literal l;
		private C.User user;
		private void Page_Load(object sender, EventArgs e)
		{
			l.Text = Email.Message.Container(user.Dictionary[677]);
			DomLib.Setup(Page);
		}
		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			this.user = C.User.Current;
		}
		private void InitializeComponent()
		{
			Page.Load += Page_Load;
		}
	}
}
