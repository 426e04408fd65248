/*
 * Renders one column of an ExtendedColumnInfo form as a multi-line text box, with optional
 * comment, picker, button and help parts. OnInit wires the handlers. InitControl must run before
 * load: it stores the column object and its index, and adds a required-field validator when
 * needed. FillControl then configures the box. Page_Load uses the stored column to set up
 * snapshots and, for zero-width columns, copies the text into label v. The hidden field hf carries
 * the box's scroll position through the session between requests.
 */
namespace DravaTor {
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using DravaTor.C;
	using DravaTor.C.Columns;
	using Button = System.Web.UI.WebControls.Button;
	using TextBox = System.Web.UI.WebControls.TextBox;
	
	public class _TextArea : UserControl  {
		DravaTor.C.ExtendedColumnInfo eci = null;
		int index;
		
		protected TextBox tb;
		protected Button bt;
		protected Literal lHelp;
		protected Button btComment;
		protected Literal f0;
		protected Literal f1;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected HtmlAnchor p;
		protected HtmlImage imp;
		protected HtmlGenericControl lbl;
		protected Label v;
		protected HtmlInputHidden hf;
		protected Literal snap;
		protected Literal snap2;
		protected Literal f2;
		protected Literal lComment;
		protected Literal js;
		protected HtmlAnchor a;
		
		void Page_Load(object sender, EventArgs e) {
			// eci is set only by InitControl, so without that call the load step does nothing.
			if (eci==null) return;
			eci.SetupSnap(index,snap,snap2,Table1,f0,f1,lHelp);
			// A zero-width box is hidden, so v shows its text after unsafe tags are removed, with
			// CRLF turned into <br>; "a\r\nb" becomes "a<br>b".
			if (eci.Width(index)==0) v.Text=eci.user.RemoveUnsafeTags(tb.Text).Replace ("\r\n","<br>");
		}
		
		public HtmlTable _Table2 { get { return Table2; } }

		internal void LoadDefaultValue(DravaTor.C.ExtendedColumnInfo eci,int i,int id) {
			// The default is written for a new record (id 0), or always when the column asks for
			// that.
			if (id==0 || eci.Default_UseEver(i)) {
				eci.ds.Set(eci.DbName(i),eci.DefaultValue(i,null,null,null));
			}
		}
		internal void SetValue(string value) { tb.Text=value; }
		
		internal void SetValue(DravaTor.C.ExtendedColumnInfo eci,int i) { SetValue(eci.ds.Get(eci.DbName(i)).ToString()); }
		public string GetValue() { return eci.user.RemoveUnsafeTags(tb.Text); }

		/// <summary>
		/// The key includes the hidden field's client ID, so each instance gets its own session
		/// slot.
		/// </summary>
		internal string ScrollTopID { get { return "ScrollTop:"+hf.ClientID; } }
		
		internal void SaveScrollTopToSession() {
			Session[ScrollTopID]=hf.Value;
		}
		
		internal void InitControl(DravaTor.C.ExtendedColumnInfo eci,int i) {
			eci.SaveControl(i,tb.ClientID,Table1.ClientID,lbl.ClientID);
			this.eci=eci;
			index=i;
			if (eci.RequiredField(i)) Table2.Rows[0].Cells[0].Controls.Add(Validation.RequiredField(tb,eci.Name(i)));
		}
		
		internal void FillControl(DravaTor.C.ExtendedColumnInfo eci,int i,bool saveEnabled) {
			eci.SetupFirst(Table1,Table2,f0,f1,a,lbl,i);
			DravaTor.C.Controls.Fill(lbl,tb);
			
			// Only the control at tab index 1 gets focus on load; the post-increment gives each
			// later control the next index.
			if (eci.TabIndex==1) eci.conn.ClientEvents.OnLoad.Append(Client.Focus(tb));
			tb.TabIndex=eci.TabIndex++;
			// The width is assigned and tested in one step: zero hides the box and keeps v updated
			// on change, while a nonzero width hides the cell that holds v.
			if ((tb.Width=eci.Width(i))==0) {
				tb.Attributes["onchange"]+=Client.ID(v)+".innerHTML = replaceAll(this.value, '\\r\\n', '<br>');";
				DravaTor.C.Controls.SetDisplay(tb.Style,false);
			} else Table2.Rows[0].Cells[1].Visible=false;
			
			tb.Rows=eci.Rows(i)>0?eci.Rows(i):new DravaTor.C.Columns.TextArea(0,null).Rows;
			// The height is 12 pixels per row plus 2 on each side, so 5 rows give 64 pixels.
			tb.Height=Unit.Pixel(2+tb.Rows*12+2);
			tb.ReadOnly=eci.ReadOnly(i);
			
			bool b=false;
			if (eci.Hidden(i)) { if (eci.adminmode) lbl.InnerHtml="<i>"+lbl.InnerHtml+"</i>"; else { DravaTor.C.Controls.SetDisplay(Table1.Style,false); b=true; }}
           
			if (eci.Comment(i)){
				tb.Attributes["readonly"]="readonly";
				// HideFooter is read here as a sort order, and any value other than ASC or DESC
				// becomes ASC.
				string sortOrder=eci.HideFooter(i);if (sortOrder!="ASC" && sortOrder!="DESC") sortOrder="ASC";
                lComment.Visible = btComment.Visible = true;
                btComment.Text=eci.FilterGroup(i)==0?eci.user.Dictionary[621]:eci.Symbol(i);
				btComment.Attributes["onclick"]=Client.Open("Comment.aspx?tb="+tb.ClientID+"&author="+eci.TextType(i)+"&sortorder="+sortOrder)+" return false;";
			}
			
           
			var scrollTopID=ScrollTopID;
			// The stored position is read once and then cleared, so an old value is not reused
			// later.
			if (Session[scrollTopID]!=null) { hf.Value=Session[scrollTopID].ToString();  Session[scrollTopID]=null; }
			scrollTopID=Client.ID(hf)+".value = this.scrollTop;";
			// Under IE the position is saved on every scroll; other browsers save it only when
			// focus or the mouse leaves the box.
			if (DomLib.IsIE) tb.Attributes["onscroll"]+=scrollTopID;
			else { 
				tb.Attributes["onblur"]+=scrollTopID; 
				tb.Attributes["onmouseout"]+=scrollTopID;
			}
			eci.conn.ClientEvents.OnLoad.Append(Client.ID(tb)+".scrollTop = "+Client.ID(hf)+".value;");
 
           
			// scrollTopID is reused as a scratch string, and empty handler scripts are not
			// appended.
			if ((scrollTopID=eci.ReplaceVariables(eci.OnBlur(i),true)).Length>0) tb.Attributes["onblur"]+=scrollTopID;
			if ((scrollTopID=eci.ReplaceVariables(eci.OnChange(i),true)).Length>0) tb.Attributes["onchange"]+=scrollTopID;
			if ((scrollTopID=eci.ReplaceVariables(eci.OnClick(i),true)).Length>0) tb.Attributes["onclick"]+=scrollTopID;
			if ((scrollTopID=eci.ReplaceVariables(eci.OnFocus(i),true)).Length>0) tb.Attributes["onfocus"]+=scrollTopID;
			
			eci.SetupPicker(tb,i,p,imp,Table2,2,b);
			eci.SetupButton(i,bt,Table2,3,js);
			eci.SetupHelp(i,lHelp,true,f2,b);

			if (eci.ds.FormInfo.DbName=="ng_webovastranka" && eci.DbName(i)=="ng_prostytext" || (eci.Default(i).ToLower().IndexOf("#treepicker#")>=0))
				lHelp.Text="<a class=\"lf\" href=\"javascript:\" onclick=\""+Client.Open("TreePicker.aspx?tb="+tb.ClientID+"&viewpage="+QS.ViewPage)+" return false;\">"+eci.user.Dictionary[467]+"...</a> "+(lHelp.Text.StartsWith("<ul")?"<br><br>":"")+lHelp.Text;
			
			// When saving is off, the picker and button cells, the comment button and the box
			// itself are all disabled.
			if (!saveEnabled) Table2.Rows[0].Cells[3].Visible=Table2.Rows[0].Cells[2].Visible=btComment.Visible=tb.Enabled=false;
			Update(eci,i);
		}
		
		internal void Update(DravaTor.C.ExtendedColumnInfo eci,int i) {
        }

		override protected void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {
			bt.Click+=new EventHandler(bt_Click);
			Load+=new EventHandler(this.Page_Load);
		}
		
		void bt_Click(object sender, EventArgs e) {
           // Runs the script tied to this column's ID, using the stored index.
           new PageInfo(Page).RunScript(eci.ID(index),false,false,true,null,true);

		}

	}
}
