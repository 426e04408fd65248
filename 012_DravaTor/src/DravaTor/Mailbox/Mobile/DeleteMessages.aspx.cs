/*
 * Lets a mobile user tick several messages on one mailbox page and delete them. Page_Load fills
 * the selection list only on the first request, so the ticks posted back are still there when
 * lbt_Click reads them. lbt_Click passes the ticked values to Wap.FillEmail and then redirects to
 * the list at the resulting page index.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.MobileControls;
using System.Web.UI.MobileControls.Adapters;
using System.Data.Common;
using System.Text;
using DravaTor;
using DravaTor.C;

namespace DravaTor.Mailbox.Mobile
{
	public class DeleteMessages : MobilePage
	{
		protected Link hlBack;
		protected System.Web.UI.MobileControls.Form form;
		protected Command lbt;
		protected TextView lbl;
		protected SelectionList list;

		User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			form.Title = user.Dictionary[445];

			int pageIndex = 0;
			if(Request.QueryString["pi"] != null)
			{
				pageIndex = C.DataGrid_Control.ParsePageIndex(Request.QueryString["pi"]);
			}

			// Refilling on postback would reset the selections before lbt_Click runs, because Load
			// comes before the click event.
			if(!this.Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
				// A null delete list asks FillEmail only to fill the list and return any text for
				// the label.
				lbl.Text = Wap.FillEmail(null, list, ref pageIndex, user, conn);
				lbl.Visible = lbl.Text.Length != 0;
				conn.Close();
				conn.Dispose();
			}

			lbt.Text = user.Dictionary[272];

			hlBack.Text = user.Join("", new object[] { user.Dictionary[91], "..." });
			// The back link keeps the current page index.
			hlBack.NavigateUrl = "Default.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "&pi=" + pageIndex;
		}

		protected override void Render(HtmlTextWriter output)
		{
			StringBuilder sb = new StringBuilder();
			MobileTextWriter textWriter = (MobileTextWriter)base.Adapter.CreateTextWriter(new System.IO.StringWriter(sb));

			base.Render(textWriter);

			DomLib.RenderMobilePage(output, sb);
		}

		#region "Web Form Designer generated code"
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbt.Click += new System.EventHandler(this.lbt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void lbt_Click(object sender, System.EventArgs e)
		{
			ArrayList toDelete = new ArrayList();
			// Collects the values of the ticked items, which identify the messages to delete.
			foreach(MobileListItem item in list.Items)
			{
				if(item.Selected)
				{
					toDelete.Add(item.Value);
				}
			}

			int pageIndex = 0;
			if(Request.QueryString["pi"] != null)
			{
				pageIndex = C.DataGrid_Control.ParsePageIndex(Request.QueryString["pi"]);
			}

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();
			// The same FillEmail call deletes when given a list, and may adjust pageIndex, for
			// example after a page empties.
			Wap.FillEmail(toDelete, list, ref pageIndex, user, conn);
			conn.Close();
			conn.Dispose();

			// Redirects with the possibly updated index so the list opens on a page that still
			// exists.
			RedirectToMobilePage("Default.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "&pi=" + pageIndex);
		}
	}
}
