/*
 * Manages one attachment column whose value is an integer ID kept as text in `tb`, with `tb2`
 * passed along to the Attachment helpers. A value of 0 means no attachment. InitControl copies the
 * column's settings into fields. Upload, New and Delete each store a new ID through
 * C.Attachment.SetValue and then call Update, which redraws the label, buttons, help and spacing
 * from the current value. Page_Load also calls Update on every request, so the display follows
 * whatever GetValue returns.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Net.Mail;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	///		Description résumée de File.
	/// </summary>
	public class _File : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Button btEdit;
		protected System.Web.UI.WebControls.TextBox tb2;
		protected System.Web.UI.WebControls.Literal lHelp0;
		protected System.Web.UI.WebControls.Literal lHelp1;
		protected System.Web.UI.WebControls.Literal lBR;
		protected System.Web.UI.WebControls.Button btNew;
		protected System.Web.UI.WebControls.Label l;
		protected System.Web.UI.HtmlControls.HtmlInputFile file;
		protected System.Web.UI.HtmlControls.HtmlAnchor p;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.WebControls.Button btUpload;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		private int sid;
		private bool copyrows, alternatecolor, byvalues, pdf, hidenew, hidedelete, hideedit;
		private DbConnection conn;
		private DravaTor.C.User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			Update();
		}

		internal void LoadDefaultValue(DravaTor.C.ExtendedColumnInfo eci, int i, int id)
		{
		}

		internal void SetValue(int value)
		{
			tb.Text = value.ToString();
			// The original value is saved only on the first request, not on postbacks.
			if (!this.Page.IsPostBack) C.Attachment.SaveOriginalValue(tb);
		}

		internal void SetValue(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			// Converts the stored column value to an integer ID with Parser.ToInt32.
			SetValue(Parser.ToInt32(eci.ds.Get(eci.DbName(i))));
		}

		public int GetValue(bool onsave)
		{
			return C.Attachment.GetValue(tb, tb2, onsave, user);
		}

		internal void InitControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			eci.SaveControl(i, tb.ClientID, Table1.ClientID, lbl.ClientID);

			sid = eci.ID(i);
			copyrows = eci.CopyRows(i);
			alternatecolor = eci.AlternateColor(i);
			byvalues = eci.ByValues(i);
			pdf = eci.Pdf(i);
			// The hide flags come from other column settings: `hidenew` from RequiredField,
			// `hidedelete` from ReadOnly and `hideedit` from Hidden.
			hidenew = eci.RequiredField(i);
			hidedelete = eci.ReadOnly(i);
			hideedit = eci.Hidden(i);
			conn = eci.conn;
			user = eci.user;
		}

		internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i, bool saveEnabled)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			C.Controls.Fill(lbl, file);

			eci.SetupPicker(null, i, p, imp, null, 0, false);
			eci.SetupHelp(i, lHelp0, false, null, false);
			eci.SetupHelp(i, lHelp1, true, f2, false);

			// Without save rights, Table2 is hidden and the method returns before any upload, new,
			// delete or edit setup.
			if (!saveEnabled)
			{
				Table2.Visible = false;
				return;
			}

			C.Client.SetupFile(file, lUpload, btUpload, btNew, hidenew, btDelete, user);
			// Choosing a file clicks btUpload at once: through `onpropertychange` on IE, and
			// through `onchange` on Gecko, Safari and Opera. Other browsers get no automatic
			// upload.
			if (DomLib.IsIE)
				file.Attributes["onpropertychange"] = C.Client.ClickButton(btUpload);
			else if (DomLib.IsGecko || DomLib.IsSafari || DomLib.IsOpera)
				file.Attributes["onchange"] = C.Client.ClickButton(btUpload);
			// The New button is set up only if SetupFile left it visible.
			if (btNew.Visible)
			{
				btNew.Text = user.Join("", user.Dictionary[617], "...");
				btNew.Attributes["onclick"] = C.Attachment.New(eci.ID(i), "file", tb2);
			}
			btDelete.Text = user.Join("", user.Dictionary[778], "...");
			C.Client.ActivateDelete(btDelete, user.Dictionary[346], user);
			btEdit.Text = user.Join("", user.Dictionary[576], "...");
			if (hideedit) C.Controls.SetDisplay(btEdit.Style, false);
		}

		#region Code généré par le Concepteur Web Form
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN : cet appel est requis par le Concepteur Web Form ASP.NET.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		///		le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
			this.btNew.Click += new System.EventHandler(this.btNew_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public void Update()
		{
			int value = GetValue(false);
			int top_padding;
			string[] info = C.Attachment.Info(value, conn);
			// With no info both attributes are empty; otherwise element 0 becomes the title and
			// element 1 the content type.
			tb.Attributes["title"] = info == null ? "" : info[0];
			tb.Attributes["contentType"] = info == null ? "" : info[1];
			C.Attachment.FILE(value, l, btEdit, tb, tb2, user, conn);

			// With no attachment (0) there is no padding or margin; with one there is 4px
			// padding-top in Table1 and a 2px margin-top on Table2.
			if (value == 0)
			{
				top_padding = 0;
				Table2.Style["margin-top"] = "0px";
			}
			else
			{
				top_padding = 4;
				Table2.Style["margin-top"] = "2px";
			}
			Table1.Rows[1].Cells[2].Style["padding-top"] = top_padding + "px";

			// Delete is shown only when an attachment exists and the column is not read-only.
			btDelete.Visible = value != 0 && !hidedelete;
			lHelp0.Visible = value != 0;
			lHelp1.Visible = value == 0;
			// The line break appears only when the first help text is both shown and not empty.
			lBR.Visible = lHelp0.Visible && lHelp0.Text != "";
			
			// For every row of Table1, column 3 gets its visibility style removed when there is no
			// attachment. Otherwise the style is set from C.Controls.Visibility(false).
			for (int i = 0; i < Table1.Rows.Count; i++)
				if (value == 0)
					Table1.Rows[i].Cells[3].Style.Remove("visibility");
				else
					Table1.Rows[i].Cells[3].Style["visibility"] = C.Controls.Visibility(false);
		}

		private void btUpload_Click(object sender, System.EventArgs e)
		{
			// Does nothing unless a file was posted with more than zero bytes.
			if (file.PostedFile != null && file.PostedFile.ContentLength > 0)
			{
				C.Attachment.SetValue(C.Attachment.Add(file, System.Config.RootPath, conn), tb, tb2);
				Update();
			}
		}
		
		private void btNew_Click(object sender, System.EventArgs e)
		{
			C.PageInfo rc = new C.PageInfo(this.Page);
			// The script is run first; if it returns null, nothing is created.
			C.Script s = rc.RunScript(sid, false, false, false, null, false);
			if (s != null)
			{
				// Builds the template config from the label text and the flags stored in
				// InitControl, then adds the script's variables and the page's controls.
				DataSet d = C.Template.CreateConfig(lbl.InnerText, null, 0, copyrows, alternatecolor, byvalues, false, -1, pdf, false, 0);
				C.Template.InsertVariables(d, s);
				C.Template.InsertControls(d, rc.ExtendedColumnInfo, this.Page);
				bool new_description = false;
				C.Attachment.SetValue(C.Attachment.Create(tb2.Text, ref new_description, this.Page, d, rc.DataSaverSynchro, user, conn), tb, tb2);
				Update();
				// When Create leaves `new_description` false, a load-time script clicks btEdit.
				if (!new_description) lJavaScript.Text = C.Client.JavaScript_OnLoad(C.Client.ClickButton(btEdit));
			}
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			// Storing 0 removes the link to the attachment, and Update then shows the empty state.
			C.Attachment.SetValue(0, tb, tb2);
			Update();
		}
	}
}
