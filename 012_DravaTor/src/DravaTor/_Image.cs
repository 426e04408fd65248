/*
 * Manages a column that stores an integer attachment id, shown either as a file link or as an
 * image preview, with upload, new, edit and delete buttons. InitControl copies the settings from
 * eci: the mode digit from the first character of Default, the raw default, the hide flags, the
 * connection and the user. FillControl sets up the buttons. Update runs on every Load and after
 * each button handler. It reads the current id from tb and tb2 through Attachment.GetValue and
 * redraws the preview, button visibility, help texts and padding. An id of 0 means no attachment.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor{
	public class _Image : System.Web.UI.UserControl{
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lHelp0;
		protected System.Web.UI.WebControls.Literal lBR;
		protected System.Web.UI.WebControls.Button btEdit;
		protected System.Web.UI.WebControls.TextBox tb2;
		protected System.Web.UI.WebControls.Button btNew;
		protected System.Web.UI.WebControls.Label l;
		protected System.Web.UI.HtmlControls.HtmlInputFile file;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.HtmlControls.HtmlAnchor p;
		protected System.Web.UI.WebControls.Literal lHelp1;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.WebControls.Button btUpload;
		protected System.Web.UI.WebControls.Literal lUpload;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;

		private void Page_Load(object sender, System.EventArgs e){
			Update();
		}

		/// <summary>
		/// Empty on purpose here: this control writes no default into the data source.
		/// </summary>
		internal void LoadDefaultValue(ExtendedColumnInfo eci, int i, int id){
		}

		internal void SetValue(int value){
			tb.Text=value.ToString();
			// The original value is recorded only on the first request, so later postbacks keep
			// the initial baseline.
			if (!Page.IsPostBack) Attachment.SaveOriginalValue(tb);
		}
		internal void SetValue(ExtendedColumnInfo eci, int i){
			SetValue(Parser.ToInt32(eci.ds.Get(eci.DbName(i))));
		}

		public int GetValue(bool onsave){
			return Attachment.GetValue(tb, tb2, onsave, user);
		}

		/// <summary>
		/// If Default is empty or its first character is not a number, the caught exception leaves
		/// type unchanged (0 initially), which selects file mode in Update. RequiredField hides the
		/// New button, ReadOnly hides Delete and Hidden hides Edit.
		/// </summary>
		internal void InitControl(ExtendedColumnInfo eci, int i){
			eci.SaveControl(i, tb.ClientID, Table1.ClientID, lbl.ClientID);
			try{
				type=Parser.ToInt32(eci.Default(i).Substring(0, 1));
			}catch{}
			def=eci.Default(i);
			hidenew=eci.RequiredField(i);
			hidedelete=eci.ReadOnly(i);
			hideedit=eci.Hidden(i);
			conn=eci.conn;
			user=eci.user;
		}

		internal void FillControl(ExtendedColumnInfo eci, int i, bool saveEnabled){
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, file);
			eci.SetupPicker(null, i, p, imp, null, 0, false);
			eci.SetupHelp(i, lHelp0, false, null, false);
			eci.SetupHelp(i, lHelp1, true, f2, false);
			// Without save rights the whole button table is hidden, and the button setup below is
			// skipped.
			if (!saveEnabled){
				Table2.Visible=false;
				return;
			}
			Client.SetupFile(file, lUpload, btUpload, btNew, hidenew, btDelete, user);
			// Choosing a file clicks the upload button automatically, through onpropertychange in
			// IE and onchange in the other detected browsers.
			if (DomLib.IsIE) file.Attributes["onpropertychange"]=Client.ClickButton(btUpload); else
				if (DomLib.IsGecko || DomLib.IsSafari || DomLib.IsOpera)
					file.Attributes["onchange"]=Client.ClickButton(btUpload);
			if (btNew.Visible){
				btNew.Text=user.Join("", user.Dictionary[617], "...");
				btNew.Attributes["onclick"]=Attachment.New(0, "image", tb2);
			}
			btDelete.Text=user.Join("", user.Dictionary[778], "...");
			Client.ActivateDelete(btDelete, user.Dictionary[439], user);
			btEdit.Text=user.Join("", user.Dictionary[576], "...");
			if (hideedit) DravaTor.C.Controls.SetDisplay(btEdit.Style, false);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e){
			InitializeComponent();
			base.OnInit(e);
		}
		// NOTE: The following procedure is required by the Web Form Designer
		// Do not modify it using the code editor.
		private void InitializeComponent(){   
			this.btUpload.Click += new System.EventHandler(this.btUpload_Click);
			this.btNew.Click += new System.EventHandler(this.btNew_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public void Update(){
			// GetValue(false) reads the id currently held in tb and tb2.
			int i=GetValue(false);
			int d0;
			string[] info=Attachment.Info(i, conn);
			tb.Attributes["title"]=info==null ? "" : info[0];
			tb.Attributes["contentType"]=info==null ? "" : info[1];
			// File mode is used for type 0 or TIFF content, and image mode otherwise. In image
			// mode, def fields 1 and 2 are passed as integers to IMG. For example, "1;200;150"
			// gives type 1 and passes 200 and 150.
			if (type==0 || tb.Attributes["contentType"]=="image/tiff"){
				Attachment.FILE(i, l, btEdit, tb, tb2, user, conn);
				if (i!=0){
					// Only file mode with an attachment gets 4px top padding in the value cell.
					// All other cases get 0.
					d0=4;
					Table2.Style["margin-top"]="2px";
				}else{
					d0=0;
					Table2.Style["margin-top"]="0px";
				}
			}else{
				string[] s=def.Split(';');
				Attachment.IMG(i, Parser.ToInt32(Parser.ToString(s, 1)), Parser.ToInt32(Parser.ToString(s, 2)), l, btEdit, tb, tb2, user, conn);
				if (i!=0){
					d0=0;
					Table2.Style["margin-top"]="2px";
				}else{
					d0=0;
					Table2.Style["margin-top"]="0px";
				}
			}
			Table1.Rows[1].Cells[2].Style["padding-top"]=d0+"px";

			// Delete appears only when an attachment exists and the column is not read-only.
			// lHelp0 shows when there is an attachment and lHelp1 when there is none. The line
			// break shows only when lHelp0 is visible and has text.
			btDelete.Visible=i!=0 && !hidedelete;
			lHelp0.Visible=i!=0;
			lHelp1.Visible=i==0;
			lBR.Visible=lHelp0.Visible && lHelp0.Text!="";

			// Column 3 is hidden with visibility rather than display while an attachment exists,
			// so the table keeps its width.
			for (int d1=0;d1<Table1.Rows.Count;d1++){
				if (i==0){
					Table1.Rows[d1].Cells[3].Style.Remove("visibility");
				}else{
					Table1.Rows[d1].Cells[3].Style["visibility"]=DravaTor.C.Controls.Visibility(false);
				}
			}
		}

		private void btUpload_Click(object sender, System.EventArgs e){
			// A missing or zero-length upload is ignored and leaves the value unchanged.
			if (file.PostedFile!=null && file.PostedFile.ContentLength!=0){
				Attachment.SetValue(Attachment.Add(file, System.Config.RootPath, conn), tb, tb2);
				Update();
			}
		}

		private void btNew_Click(object sender, System.EventArgs e){
			bool isLoaded=false;
			// Create takes tb2's text and reports through isLoaded. If it stays false, the edit
			// button is clicked on client load.
			Attachment.SetValue(Attachment.Create(tb2.Text, ref isLoaded, Page, null, null, user, conn), tb, tb2);
			Update();
			if (!isLoaded) lJavaScript.Text=Client.JavaScript_OnLoad(Client.ClickButton(btEdit));
		}

		private void btDelete_Click(object sender, System.EventArgs e){
			// Setting the id to 0 clears the attachment, and Update then shows the empty state.
			Attachment.SetValue(0, tb, tb2);
			Update();
		}

		private int type;
		private string def;
		private bool hidenew, hidedelete, hideedit;
		private DbConnection conn;
		private User user;
	}
}
