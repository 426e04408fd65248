/*
 * Shows one page of the current user's mailbox on a mobile device. The page index comes from the
 * "pi" query value and the list text comes from Wap.FillEmail, which also reports the page count
 * and whether the new-message link should be shown. The pager, the title suffix and the links are
 * built from those results, and Render passes the finished markup through DomLib.
 */
using System;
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
	public class Default : MobilePage
	{
		protected System.Web.UI.MobileControls.Form form;
		protected TextView links;
		protected TextView back;
		protected TextView pages;
		protected TextView lbl;

		User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Localised text is looked up by number in user.Dictionary throughout.
			form.Title = user.Dictionary[445];

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			int pageIndex = 0;
			int pageCount = 1;
			bool noNewMessage = true;

			if(Request.QueryString["pi"] != null)
			{
				pageIndex = C.DataGrid_Control.ParsePageIndex(Request.QueryString["pi"]);
			}

			// FillEmail returns the list markup and, by ref, sets noNewMessage, pageCount and
			// possibly a corrected pageIndex.
			lbl.Text = Wap.FillEmail(null, null, ref noNewMessage, ref pageIndex, ref pageCount, user, conn);
			// An empty result means nothing to list, so a message is shown and the pager is
			// hidden.
			if(lbl.Text.Length == 0)
			{
				lbl.Text = user.Dictionary[665];
				pages.Visible = false;
			}
			else if(pageCount == 1)
			{
				pages.Visible = false;
			}
			else
			{
				// The page number shown is 1-based: pageIndex 2 adds "… 3" to the title.
				form.Title = user.Join(" - ", new object[] {
					form.Title,
					user.Join(" ", new object[] { user.Dictionary[717], pageIndex + 1 }) });
			}

			if(pages.Visible)
			{
				pages.Text = Wap.Pages(pageIndex, pageCount, "Default.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage, user);
			}

			StringBuilder links = new StringBuilder();
			// The first link reloads the same page index.
			links.Append("<br><a href=\"Default.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "&pi=" + pageIndex + "\">" + user.Dictionary[773] + "</a>");
			if(noNewMessage)
			{
				links.Append("<br><a href=\"NewMessage.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "\">" + user.Dictionary[199] + "</a>");
			}
			links.Append("<br><a href=\"DeleteMessages.aspx?" + DravaTor.C.Mobile.Base + "&vp=" + DravaTor.C.Mobile.ViewPage + "&pi=" + pageIndex + "\">" + user.Dictionary[269] + "</a>");
			this.links.Text = links.ToString();

			// When an app or category is selected, the back link names that app. Otherwise it uses
			// the generic label.
			back.Text = "<br><a href=\"../../Mobile/Default.aspx?" + DravaTor.C.Mobile.Base + "\">" +
				(DravaTor.C.Mobile.App != 0 || DravaTor.C.Mobile.Category != 0 ?
					user.Join("", new object[] { user.Join(" ", new object[] { user.Dictionary[95], user.Translate(new ViewPageInfo(DravaTor.C.Mobile.ViewPage, null).AppInfo.Name) }), "..." }) :
					user.Join("", new object[] { user.Dictionary[91], "..." })) +
				"</a>";

			conn.Close();
			conn.Dispose();
		}

		/// <summary>
		/// Renders into a buffer through the adapter's mobile writer, then hands the buffer to
		/// DomLib to write the real output.
		/// </summary>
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
