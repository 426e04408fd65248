/*
 * Shows a Yes/No dialog whose message comes from window.dialogArguments. The result goes back
 * through window.returnValue as an array: document.wxdif, document.wydif, and true or false for
 * the button pressed. Both buttons return false from onclick, so the page never posts back.
 */
using System; 
using System.Web;
using System.Web.UI; 
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class Confirm : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.WebControls.Button btYes;
		protected System.Web.UI.WebControls.Button btNo;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Label lbl;
		private DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// A "delete" type swaps the dialog's image for the bin icon; any other type keeps the
			// image set in the markup.
			if (Request.QueryString["type"] == "delete") 
				im.Src = "Images/Bin.gif";
			// The message is written into the page by script at render time, with each "\n" turned
			// into "<br>"; with no dialog argument nothing is written.
			lbl.Text = Client.JavaScript("var s = window.dialogArguments; if (s != null) { s = s.toString(); while (s.indexOf('\\n') != -1) s = s.replace('\\n', '<br>'); document.write(s); }");
			btYes.Text = user.Dictionary[1063];
			btYes.Attributes["onclick"] = "window.returnValue = new Array(document.wxdif, document.wydif, true); window.close(); return false;";
			btNo.Text = user.Dictionary[653];
			btNo.Attributes["onclick"] = "window.returnValue = new Array(document.wxdif, document.wydif, false); window.close(); return false;";
			DravaTor.C.Controls.SetGradient(Table1.Rows[1].Cells[0].Style);
			ClientEvents ce = new ClientEvents();
			ce.OnLoad.Append(DravaTor.C.Client.Resize(Table1, 0, 0, 0, 0, true, true));
			ce.Register(lJavaScript);
			DomLib.Setup(Page);
		}


		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
			// Set after base.OnInit; Page_Load, which runs later, reads the dictionary from it.
			user = DravaTor.C.User.Current;
		}
		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
