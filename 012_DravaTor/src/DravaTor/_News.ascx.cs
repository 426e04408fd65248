namespace DravaTor
{
	using System;
	using System.Web.UI.WebControls;
	using DravaTor.C;

	public partial class _News : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected Div Div1;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		/// 
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// 
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Ovaj poziv je neophodan za dizajner Web forme ASP.NET-a.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// 
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// 
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			// The second setup argument is passed as null because this field has no second table.
			evi.SetupFirst(Table1, null, a, i);

			// The field's default value supplies the feed source, with the connection's client
			// events passed along for the rendered news.
			Div1.FillNews(evi.Default(i), evi.conn.ClientEvents);
		}
	}
}
