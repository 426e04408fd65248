/*
 * Shows a link that opens the MailBuilder popup for the e-mail id held in tb, and relabels itself
 * after the popup reports back. Fill builds the link from tb's and lbtUpdate's client ids. The
 * popup then writes the id into tb and clicks lbtUpdate, whose postback calls Update.
 */
using System;

using System.Web.UI;
using System.Web.UI.WebControls;

namespace DravaTor.Script
{
	public class MailBuilder : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.LinkButton lbtUpdate;
		protected System.Web.UI.WebControls.HyperLink hl;
		protected System.Web.UI.WebControls.TextBox tb;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		private void InitializeComponent()
		{
			this.lbtUpdate.Click += new System.EventHandler(this.lbtUpdate_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		public int eMail
		{
			get{return DravaTor.C.Parser.ToInt32(tb.Text);}
			set {tb.Text=value.ToString();}
		}

		public void Fill(int nForm)
		{
			// The quote-closing concatenation makes the browser read the id from tb at click time,
			// not when the link is built.
			hl.NavigateUrl="javascript:" + DravaTor.C.Client.Open(global::System.Config.Root + "Script/MailBuilder.aspx?id=' + document.forms[0]." + tb.ClientID + ".value + '&form=" + nForm + "&tb=" + tb.ClientID + "&update=" + lbtUpdate.ClientID);
			Update();
		}

		private void Update()
		{
			// A zero id shows the new-e-mail caption; any other id shows the edit caption.
			if(DravaTor.C.Parser.ToInt32(tb.Text)==0) hl.Text = DravaTor.C.Dictionary.Get("Nový e-mail", "New e-mail", "Neue e-Mail", "Nouvel e-mail");
			else hl.Text = DravaTor.C.Dictionary.Get("Upravit e-mail", "Edit e-mail", "e-Mail bearbeiten", "Editer e-mail");
		}

		private void lbtUpdate_Click(object sender, EventArgs e)
		{
			Update();
		}
	}
}
