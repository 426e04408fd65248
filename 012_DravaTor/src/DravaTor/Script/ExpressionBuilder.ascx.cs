/*
 * A link control that opens the ExpressionBuilder page through Client.Open. The line overload
 * stores the number of saved expressions for a line in tb, builds the link with that count and the
 * client IDs of tb and lbtUpdate, and sets the link text. Clicking lbtUpdate reruns Update, so
 * after a postback the text follows tb. The table overload only sets a conditions caption and a
 * URL built by hftable.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DravaTor.C;

namespace DravaTor.Script
{
	public class ExpressionBuilder : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.LinkButton lbtUpdate;
		protected System.Web.UI.WebControls.HyperLink hl;
		protected System.Web.UI.HtmlControls.HtmlImage imExpression;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.TextBox tb;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public int Width
		{
			set
			{
				hl.Width = Unit.Pixel(value - 20);
			}
		}

		public int LeftPadding
		{
			set
			{
				Table1.Rows[0].Cells[0].Style["padding-left"] = value + "px";
			}
		}

		public bool Enabled
		{
			set
			{
				hl.Enabled = value;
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
			this.lbtUpdate.Click += new System.EventHandler(this.lbtUpdate_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public void FillControl(int nForm, int nLine, DbConnection conn)
		{
			// This is the count of sexpressionbuilder rows for the line, kept as text in tb.
			tb.Text = Data.ExecuteScalar("SELECT COUNT(*) FROM [sexpressionbuilder] WHERE [line] = " + nLine, conn).ToString();
			// The quote-and-plus pieces make the script read tb's value when the link is clicked,
			// not the value set here.
			hl.NavigateUrl = "javascript:" + Client.Open(global::System.Config.Root + "Script/ExpressionBuilder.aspx?count=' + document.forms[0]." 
				+ tb.ClientID + ".value + '&form=" + nForm + "&line=" + nLine + "&tb=" + tb.ClientID + "&update=" + lbtUpdate.ClientID);
			// With nLine 0 the link is disabled.
			hl.Enabled = (nLine != 0);
			Update();
		}

		private void Update()
		{
			// A count of 0 gives the new-expression caption and any other count gives the edit
			// caption, each in four languages.
			if (Parser.ToInt32(tb.Text) == 0)
			{
				hl.Text = DravaTor.C.Dictionary.Get("Nový výraz", "New expression", "Neuer Ausdruck", "Nouvelle expression");
			} 
			else 
			{
				hl.Text = DravaTor.C.Dictionary.Get("Upravit výraz", "Edit expression", "Ausdruck bearbeiten", "Editer expression");
			}
		}

		private void lbtUpdate_Click(object sender, System.EventArgs e)
		{
			Update();
		}

		/// <summary>
		/// This overload does not call Update and leaves tb untouched.
		/// </summary>
		public void FillControl(int nForm, HfTable hftable)
		{
			hl.Text = Dictionary.Conditions;
			hl.NavigateUrl = "javascript:" + Client.Open(hftable.URL("Script/ExpressionBuilder.aspx?form=" + nForm));
		}
	}
}
