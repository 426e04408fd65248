/*
 * Renders one form column as a checkbox, loads and saves its value, and wires its client scripts.
 * InitControl must run first: it registers the client IDs with eci, stores eci and the column
 * index, and sets the chb_Display flag that FillControl reads. FillControl then builds the layout,
 * tab order and the read-only and hidden states. When the column's onclick contains
 * "chb_Display(", the checkbox becomes a bold header row whose onclick also runs on client load.
 * The checked state maps to eci.Default(i): checked submits that value, and unchecked submits an
 * empty string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor{
	public class _CheckBox : System.Web.UI.UserControl{
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.WebControls.CheckBox chb;
		protected System.Web.UI.WebControls.Literal lHelp;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlAnchor p;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.WebControls.Literal js;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		private int index;
		/// <summary>
		/// Set in InitControl and read in FillControl, so InitControl must be called before
		/// FillControl.
		/// </summary>
		private bool chb_Display;

		/// <summary>
		/// eci stays null until InitControl runs, so SetupSnap is skipped for an instance that was
		/// never initialised.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e){
			if (eci!=null){
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
			}
		}

		public HtmlTable _Table2{
			get{
				return Table2;
			}
		}

		/// <summary>
		/// Writes a default only for a new record (id 0) or when Default_UseEver is set. Type 0
		/// stores Default(i) only if Checked(i) and otherwise stores "". Type 5 stores
		/// QueryValue(i), and any other type stores "".
		/// </summary>
		internal void LoadDefaultValue(ExtendedColumnInfo eci, int i, int id){
			if (id==0 || eci.Default_UseEver(i)){
				string v="";
				switch (eci.DefaultType(i)){
					case 0: if (eci.Checked(i)) v=eci.Default(i); break;
					case 5: v=eci.QueryValue(i); break;
				}
				eci.ds.Set(eci.DbName(i), v);
			}
		}

		/// <summary>
		/// Holds the value submitted when the box is checked, kept in a custom "chv" attribute.
		/// FillControl sets it from eci.Default(i).
		/// </summary>
		private string CheckedValue{
			get{
				return chb.Attributes["chv"];
			}
			set{
				chb.Attributes["chv"]=value;
			}
		}

		internal void SetValue(ExtendedColumnInfo eci, int i, string value){
			// The box is checked only on an exact string match. With Default "Y", a stored "Y"
			// checks it, while "y" or "" leaves it unchecked.
			chb.Checked=(value==eci.Default(i));
		}
		internal void SetValue(ExtendedColumnInfo eci, int i){
			SetValue(eci, i, eci.ds.Get(eci.DbName(i)).ToString());
		}

		public string GetValue(){
			// An unchecked box yields "", which matches the empty default that LoadDefaultValue
			// writes.
			return chb.Checked ? CheckedValue : "";
		}

		internal void InitControl(ExtendedColumnInfo eci, int i){
			// The assignment inside the condition also stores the flag. In display mode the cell's
			// class is dropped and no table or label IDs are registered.
			if (chb_Display=eci.OnClick(i).IndexOf("chb_Display(")!=-1){
				Table1.Rows[1].Cells[2].Attributes.Remove("class");
				eci.SaveControl(i, chb.ClientID, null, null);
			}else{
				eci.SaveControl(i, chb.ClientID, Table1.ClientID, lbl.ClientID);
			}
			this.eci=eci;
			this.index=i;
		}

		internal void FillControl(ExtendedColumnInfo eci, int i, bool saveEnabled){
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, chb);
			CheckedValue=eci.Default(i);
			// Only the first control in tab order requests focus on load. The post-increment then
			// gives the next control the next index.
			if (eci.TabIndex==1) eci.conn.ClientEvents.OnLoad.Append(Client.Focus(chb));
			chb.TabIndex=eci.TabIndex++;
			// v algoritmu GeckoRenderAlignments (Render.js) je chyba, ktera znemoznuje spravne centrovat checkbox do tabulky
			if (DomLib.IsGecko || DomLib.IsOpera) chb.Style["top"]="1px"; else
				if (DomLib.IsSafari) chb.Style["top"]="0px";

			// Read-only is applied through client script that disables the element, not through
			// the server-side Enabled property.
			if (eci.ReadOnly(i)) lJavaScript.Text+=Client.JavaScript(Client.ID(chb)+".disabled = true;");
			bool notVisible=false;
			// A hidden column stays visible in admin mode with an italic label. Otherwise its
			// table is hidden and notVisible is passed on to the picker and help setup.
			if (eci.Hidden(i)){
				if (eci.adminmode){
					lbl.InnerHtml="<i>"+lbl.InnerHtml+"</i>";
				}else{
					DravaTor.C.Controls.SetDisplay(Table1.Style, false);
					notVisible=true;
				}
			}

			string onclick=eci.ReplaceVariables(eci.OnClick(i), true);
			if (onclick.Length!=0) chb.Attributes["onclick"]=onclick;

			// Display mode hides cells 1 and 3 of every row and styles Table2 as a title bar
			// coloured from Form_Title_BackColor.
			if (chb_Display && onclick.Length!=0){
				foreach (HtmlTableRow tr in Table1.Rows) tr.Cells[1].Visible=tr.Cells[3].Visible=false;
				Table1.Rows[1].Cells[2].Width="100%";	// kvuli filtrum

				if (eci.adminmode){
					Table2.Attributes["onmousedown"]="";
					chb.Attributes["onmousedown"]="cancelBubble2(event);";
				}
				Table2.Width="100%";
				Table2.Attributes["class"]="fl";
				Table2.Style["margin-top"]="3px";
				Table2.Style["margin-bottom"]="4px";
				Table2.Rows[0].Cells[0].Style["background-color"]=
					Parser.ToString(Parser.ToColor(eci.css.Form_Title_BackColor));
				Table2.Rows[0].Cells[0].Style["padding"]="1px 0px 1px 4px";
				chb.Text="&nbsp;"+eci.Name(i);
				// For example, a column named "Options" becomes "&nbsp;Options...", and a name
				// already ending in "..." is left as it is.
				if (!chb.Text.EndsWith("...")) chb.Text+="...";
				chb.Font.Bold=true;

				// The appended load script sits between Try1 and Try2. Every "this" in onclick is
				// replaced with the checkbox reference, so the handler runs once at load to apply
				// the initial state.
				Client.Try1(eci.conn.ClientEvents.OnLoad);
				if (eci.ReadOnly(i)) eci.conn.ClientEvents.OnLoad.Append(Client.ID(chb)+".disabled = true;");
				eci.conn.ClientEvents.OnLoad.Append(
					onclick.Replace("this", Client.ID(chb))
				);
				Client.Try2(eci.conn.ClientEvents.OnLoad);
			}

			eci.SetupPicker(null, i, p, imp, Table2, 1, notVisible);
			eci.SetupButton(i, bt, Table2, 2, js);
			eci.SetupHelp(i, lHelp, true, f2, notVisible);
			// When saving is not allowed, the checkbox is disabled and the picker and button cells
			// of Table2 are hidden.
			if (!saveEnabled) chb.Enabled=Table2.Rows[0].Cells[1].Visible=Table2.Rows[0].Cells[2].Visible=false;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e){
			InitializeComponent();
			base.OnInit(e);
		}
		// NOTE: The following procedure is required by the Web Form Designer
		// Do not modify it using the code editor.
		private void InitializeComponent(){   
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion


		private void bt_Click(object sender, System.EventArgs e){
			// Runs the script attached to this column by its ID. This needs eci, which is set in
			// InitControl.
			new PageInfo(Page).RunScript(eci.ID(index), false, false, true, null, true);
		}

		private ExtendedColumnInfo eci=null;
	}
}
