/*
 * Click-to-edit text: a label shows the HTML-encoded text, while a hidden text box holds the text
 * itself. Clicking the label hides it, then shows and focuses the box. Leaving the box hides it
 * again and copies its value into the label. On every load the label is refilled from the box, so
 * after a postback it shows the submitted text.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.Script
{
	public class Comment : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Label lbl;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				//register event
				lbl.Attributes["onmousedown"] = Client.CancelBubble();

				lbl.Attributes["onclick"] = "this.style.display = jsDisplay(false); document.forms[0]."
					+ tb.ClientID + ".style.display = jsDisplay(true); document.forms[0]." + tb.ClientID + ".focus();";

				tb.Attributes["onblur"] = "this.style.display = jsDisplay(false); document.all." + lbl.ClientID + ".innerHTML = this.value; "
					+ "document.all." + lbl.ClientID + ".style.display = jsDisplay(true);";

				// The box starts hidden so that only the label shows.
				tb.Style["display"] = DravaTor.C.Controls.Display(false);
			}

			lbl.Text = System.Web.HttpUtility.HtmlEncode(tb.Text);
		}

		public int Width
		{
			set
			{
				lbl.Width = tb.Width = Unit.Pixel(value);
			}
		}

		public int PaddingLeft
		{	
			set
			{
				lbl.Style["padding-left"] = value + "px";
			}
		}

		public string Value
		{
			get
			{
				return tb.Text;
			}
			set
			{
				// Empty text becomes "..." so the label still has something to click; the box then
				// also holds "...", which Value returns.
				if (value == "")
					value = "...";

				tb.Text = value; lbl.Text = System.Web.HttpUtility.HtmlEncode(value);
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
