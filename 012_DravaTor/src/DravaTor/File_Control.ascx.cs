/*
 * Manages one attachment id kept in text box tb (alongside tb2), which the user can fill by
 * uploading a file or creating a new one, or clear with the delete button. The first load sets the
 * form to multipart encoding, makes picking a file click the upload button, sets captions and
 * calls Update. Each button handler opens its own connection, stores a new id through
 * C.Attachment.SetValue, then calls Update to redraw from that id. OnInit assigns user before Load
 * and the click handlers use it.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor;
using DravaTor.C;

namespace DravaTor {
	public class File_Control :
System.Web.UI.UserControl 
{
//Designer
	protected System.Web.UI.WebControls.Button btDelete;
	protected System.Web.UI.HtmlControls.HtmlTable Table1;
	protected System.Web.UI.WebControls.Button btEdit;
	protected System.Web.UI.WebControls.TextBox tb2;
	protected System.Web.UI.WebControls.Button btNew;
	protected System.Web.UI.WebControls.Label l;
	protected System.Web.UI.WebControls.Literal js;
	protected System.Web.UI.HtmlControls.HtmlInputFile file;
	protected System.Web.UI.WebControls.Literal lUpload;
	protected System.Web.UI.WebControls.Button btUpload;
	protected System.Web.UI.WebControls.TextBox tb;
//Fields
	User user;

//Methods
	public void  SetValue(int value) {
		tb.Text =value.ToString();
		// Only the first request records the value as the original; on postbacks this step is
		// skipped.
		if (!Page.IsPostBack) C.Attachment.SaveOriginalValue(tb);
	}

	public int GetValue() {
		return C.Attachment.GetValue(tb, tb2, true, user);
	}

	#region Event handlers

	//Events ---
	private void  Page_Load(object sender, EventArgs e) 
	{
		if (!Page.IsPostBack) {
			foreach (System.Web.UI.Control c in this.Page.Controls) 
				if (c is System.Web.UI.HtmlControls.HtmlForm)
				{
					System.Web.UI.HtmlControls.HtmlForm form = (System.Web.UI.HtmlControls.HtmlForm)c;
					// Without multipart encoding the browser sends no file contents, so PostedFile
					// would carry nothing.
					form.Enctype = "multipart/form-data";
				}

			C.Client.SetupFile(file, lUpload, btUpload, btNew, false, btDelete, user);
			// Choosing a file clicks the upload button at once; IE gets onpropertychange, the
			// other listed browsers get onchange.
			if (DomLib.IsIE) file.Attributes["onpropertychange"] = C.Client.ClickButton(btUpload);
			else if (DomLib.IsGecko || DomLib.IsSafari || DomLib.IsOpera) file.Attributes["onchange"] = C.Client.ClickButton(btUpload);

			//Mygtuku tekstai ir atributai
			if (btNew.Visible) {
				btNew.Text = user.Join("", user.Dictionary[617],"...");
				btNew.Attributes["onclick"] = C.Attachment.New(0, "file", tb2);
			}
			btDelete.Text = user.Join("", user.Dictionary[778], "...");
			C.Client.ActivateDelete(btDelete, user.Dictionary[346], user);
			btEdit.Text = user.Join("", user.Dictionary[576], "...");

			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			Update(conn);
			conn.Close();
			conn.Dispose();
		}
	}

	#endregion

	private void Update(DbConnection conn) {
		// The id is read back from tb and tb2, so callers must call SetValue before Update.
		int id = GetValue();
		C.Attachment.FILE(id, l, btEdit, tb, tb2, user, conn);
		// The first row and the delete button show only while the id is nonzero.
		C.Controls.SetDisplay(Table1.Rows[0].Style, id != 0);
		btDelete.Visible = id != 0;
	}

	protected override void OnInit(EventArgs e) {
		InitializeComponent();
		base.OnInit(e);
		user = User.Current;
	}

	private void InitializeComponent() {
		this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
		this.btNew.Click += new System.EventHandler(this.btNew_Click);
		this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
		this.Load += new System.EventHandler(this.Page_Load);
	}

	private void btUpload_Click(object sender, System.EventArgs e) {
		// Nothing happens when no file was chosen or the file has zero length.
		if (file.PostedFile!=null && file.PostedFile.ContentLength!=0) {
			DbConnection conn = new DbConnection(C.Conn.ConnectionString);
			conn.Open();
			C.Attachment.SetValue(C.Attachment.Add(file, Config.RootPath, conn), tb, tb2);
			Update(conn);
			conn.Close();
			conn.Dispose();
		}
	}

	private void btNew_Click(object sender, System.EventArgs e) {
		DbConnection conn = new DbConnection(C.Conn.ConnectionString);
		conn.Open();
		bool created = false;
		C.Attachment.SetValue(C.Attachment.Create(tb2.Text, ref created, Page, null, null, user, conn), tb, tb2);
		Update(conn);
		// When Create made nothing new, the page's load script clicks the edit button.
		if (!created) js.Text = C.Client.JavaScript_OnLoad(C.Client.ClickButton(btEdit));
		conn.Close();
		conn.Dispose();
	}

	private void btDelete_Click(object sender, System.EventArgs e) {
		DbConnection conn = new DbConnection(C.Conn.ConnectionString);
		conn.Open();
		// Zero clears the attachment, so Update hides the row and the delete button.
		C.Attachment.SetValue(0, tb, tb2);
		Update(conn);
		conn.Close();
		conn.Dispose();
	}
}
}
