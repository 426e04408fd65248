/*
 * Collects uploaded files in a server directory and lists them in a grid with a delete button for
 * each. The directory path is kept in the dir label's text, so it persists across postbacks and
 * stays empty until the first upload. InitControl must run before Page_Load, which reads user.
 * FillControl and both event handlers end in Update, which rebuilds the grid from the directory.
 * GetValue reports the full paths of the files currently in the directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class _Attachment : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label dir;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected System.Web.UI.HtmlControls.HtmlInputFile file;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Label lEmpty;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Button btUpload;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		private DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// On the first request, the file input gets the script from Client.ClickButton for
				// btUpload, so choosing a file posts it at once. IE gets it as onpropertychange
				// and the other detected browsers as onchange.
				DravaTor.C.Client.SetupFile(file, lUpload, btUpload, null, false, null, user);
				if (DomLib.IsIE)
					file.Attributes["onpropertychange"] = DravaTor.C.Client.ClickButton(btUpload);
				else if (DomLib.IsGecko || DomLib.IsSafari || DomLib.IsOpera)
					file.Attributes["onchange"] = DravaTor.C.Client.ClickButton(btUpload);
			}
			lEmpty.Text = Html.InNobr("(" + user.Dictionary[655] + ")");
		}

		#region Web Form Designer generated code
		protected override void OnInit(System.EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.dg.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg_ItemCommand);
			this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btUpload_Click(object sender, System.EventArgs e)
		{
			if (file.PostedFile != null && file.PostedFile.ContentLength != 0)
			{
				// The temp directory is created on the first non-empty upload. The Directory
				// setter adds the trailing backslash that the concatenation below needs.
				if (Directory.Length == 0)
					Directory = DravaTor.C.Temp.CreateTempDirectory(true);
				file.PostedFile.SaveAs(C.Files.UniquePath(Directory + Path.GetFileName(file.PostedFile.FileName)));
				Update();
			}
		}

		private void dg_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			try
			{
				// The argument is the bare name set in Update. GetFileName drops any directory
				// part, so only a file directly in Directory is deleted. Errors are ignored and
				// the list is still refreshed.
				string name = Path.GetFileName(Convert.ToString(e.CommandArgument));
				if (name.Length != 0)
					File.Delete(Directory + name);
			}
			catch {}
			Update();
		}

		#region Implementation of Value, Directory
		public string Directory
		{
			get { return dir.Text; }
			set
			{
				// For example, a value ending in "temp" becomes "temp\".
				if (!value.EndsWith("\\"))
					value += '\\';
				dir.Text = value;
			}
		}

		public object GetValue()
		{
			ArrayList result = new ArrayList();
			if (Directory.Length != 0)
			{
				string[] f = System.IO.Directory.GetFiles(Directory);
				foreach (string ff in f)
					result.Add(ff);
			}
			return result;
		}
		#endregion

		#region Setup control methods

		/// <summary>
		/// Stores the user that Page_Load and Update read, so it has to run before them.
		/// </summary>
		internal void InitControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			eci.SaveControl(i, Table1.ClientID);
			user = eci.user;
		}

		internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, null, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, file);
			Update();
		}

		void Update()
		{
			// The assignments inside the conditions hide the grid and stop when there is no
			// directory or no file.
			if (!(dg.Visible = Directory.Length != 0))
				return;

			string[] files = System.IO.Directory.GetFiles(Directory);
			if (!(dg.Visible = files.Length != 0))
				return;

			dg.DataSource = files;
			dg.DataBind();

			// Row i matches files[i] because the grid was just bound to that array. Each button's
			// CommandArgument is the name that dg_ItemCommand appends to Directory.
			for (int i = 0; i < files.Length; i++)
			{
				string name = Path.GetFileName(files[i]);
				Label l = (Label)dg.Items[i].FindControl("l");
				l.Text = Html.InNobr(DravaTor.C.Attachment.FileLink(files[i], name, "../", user));
				System.Web.UI.WebControls.Button bt = (System.Web.UI.WebControls.Button)dg.Items[i].FindControl("bt");
				bt.Text = user.Join("", user.Dictionary[778], "...");
				bt.CommandArgument = name;
				bt.Style["margin-left"] = "0px";
				DravaTor.C.Client.ActivateDelete(bt, user.Dictionary[346], user);
			}

			// Reached only when at least one file exists.
			Table2.EnableViewState = false;
			Table2.Visible = false;
		}

		#endregion
	}
}
