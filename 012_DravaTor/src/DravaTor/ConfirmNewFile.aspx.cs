/*
 * Shows a dialog that asks for the name of a new file and returns it through window.returnValue as
 * an array: true and the chosen name, or false and an empty string. The "file" type offers
 * document kinds plus any templates listed for the current column that exist on disk; any other
 * type offers only image formats. The OK button's script puts the final name together on the
 * client from the text box, the selected radio button and the template list. Nothing is posted
 * back.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class ConfirmNewFile : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.WebControls.Button btOK;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblType;
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblTemplates;
		protected System.Web.UI.WebControls.Literal l2;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.DropDownList ddl;
		protected System.Web.UI.WebControls.Literal l3;
		protected System.Web.UI.WebControls.Button btCancel;

		protected override object LoadPageStateFromPersistenceMedium()
		{return DravaTor.Web.ViewState.Decompress(Page);}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{DravaTor.Web.ViewState.Compress(Page, viewState);}

		private void Page_Load(object sender, System.EventArgs e)
		{
			DravaTor.C.User user = DravaTor.C.User.Current; 
			// The column is looked up from QS.ID with no connection; its Values field holds the
			// template file names.
			ColumnInfo ci = new ColumnInfo(QS.ID, true, (DbConnection)null);
			DravaTor.C.Controls.Fill(lblName, user.Dictionary[602], tb);
			DravaTor.C.Controls.Fill(lblType, user.Dictionary[1000], null);
			DravaTor.C.Controls.Fill(lblTemplates, user.Dictionary[969], null);
			StringBuilder sb = new StringBuilder();				
			sb.Append("<table class=\"rbl\" cellSpacing=\"0\" cellPadding=\"0\" style=\"font-family:Tahoma,Helvetica,Arial;font-size:11px;\">");
			string type = Request.QueryString["type"];
			string name, extension;
			switch (type) 
			{
				case "file":
					if (ci.ID != 0 && ci.Values != "")
					{
						string path = System.Config.RootPath + "Templates\\";
						// Template names are separated by tab characters, and only names that
						// exist as files under the Templates folder are offered.
						string[] templates = ci.Values.Split(System.Convert.ToChar(9));
						foreach (string template in templates)
						{
							if (System.IO.File.Exists(path + template))
								ddl.Items.Add(System.Convert.ToChar(9) + template);
						}
						if (ddl.Items.Count != 0) 
						{
							Table2.Rows[1].Cells[1].Style["padding-bottom"] = "4px";
							C.Controls.ddl_Init(ddl);
							ddl.Attributes["onmousedown"] = "rbl_6.checked = true;";
							ddl.Style["margin-top"] = "2px";
							// When templates exist, an extra radio button rbl_6 with value "T" is
							// shown beside the list and starts checked; mousedown on the list also
							// checks it.
							l2.Text = "<table class=\"rbl\" cellSpacing=\"0\" cellPadding=\"0\" style=\"font-family:Tahoma,Helvetica,Arial;font-size:11px;\"><tr><td vAlign=\"top\"><input id=\"rbl_6\" type=\"radio\" name=\"rbl\" value=\"T\"" + (ddl.Items.Count != 0 ? " checked=checked" : "") + "></td><td>";
							l3.Text = "</td></tr></table>";
						}
					}
					// The plain "other" option rbl_0 starts checked only when no template was
					// found, so exactly one radio button is checked at first.
					sb.Append("<tr><td><input id=\"rbl_0\" type=\"radio\" name=\"rbl\" value=\"\"" + (ddl.Items.Count == 0 ? " checked=checked" : "") + "><label for=\"rbl_0\">" + user.Join("", user.Dictionary[1019], "...") + "</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_1\" type=\"radio\" name=\"rbl\" value=\".bmp\"><label for=\"rbl_1\">" + user.Dictionary[108] /* Obrazek */ + "</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_2\" type=\"radio\" name=\"rbl\" value=\".doc\"><label for=\"rbl_2\">" + user.Dictionary[1058] /* Text z procesoru */ + "</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_3\" type=\"radio\" name=\"rbl\" value=\".xls\"><label for=\"rbl_3\">" + user.Dictionary[324] /* Tabulka */ + "</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_4\" type=\"radio\" name=\"rbl\" value=\".ppt\"><label for=\"rbl_4\">" + user.Dictionary[742] /* Prezentace */ + "</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_5\" type=\"radio\" name=\"rbl\" value=\".dwg\"><label for=\"rbl_5\">" + user.Dictionary[85] /* DWG */ + "</label></td></tr>");
					sb.Append("</table>");
					l.Text = sb.ToString();
					name = user.Dictionary[345]; // Nova datova polozka
					extension = ".txt";
					break;
				default:
					sb.Append("<tr><td><input id=\"rbl_0\" type=\"radio\" name=\"rbl\" value=\"\" checked=checked><label for=\"rbl_0\">" + user.Join("", user.Dictionary[1019], "...") + "</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_1\" type=\"radio\" name=\"rbl\" value=\".bmp\"><label for=\"rbl_1\">BMP</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_2\" type=\"radio\" name=\"rbl\" value=\".gif\"><label for=\"rbl_2\">GIF</label></td></tr>");
					sb.Append("<tr><td><input id=\"rbl_3\" type=\"radio\" name=\"rbl\" value=\".jpg\"><label for=\"rbl_3\">JPEG</label></td></tr>");
					sb.Append("</table>");
					l.Text = sb.ToString();
					name = user.Dictionary[438]; // Novy obrazek
					extension = ".bmp";
					break;
			}		
			// The template row of Table2 is shown only when at least one template was added.
			Table2.Rows[2].Visible = ddl.Items.Count != 0;
			C.Client.ActivateClick(C.Client.Event.Set, tb, null, btOK);
			// On OK with option "T", the selected template name is returned as typed in the list.
			// Otherwise an empty name, or one that starts with '.', is prefixed with the default
			// name, and the selected extension is appended. A trailing '.' is removed, and if no
			// '.' remains the default extension is added. Examples: "report" with ".doc" gives
			// "report.doc", and "a." with the empty option gives "a" then "a.txt".
			btOK.Attributes["onclick"] = "var s = " + C.Client.ID(tb) + ".value, s2 = rbl_SelectedItem_Value(rbl); if (s2 == 'T') s = ddl_SelectedItem_Value(" + C.Client.ID(ddl) + "); else { if (s == '' || s.indexOf('.') == 0) s = '" + name + "' + s; s += s2; if (s.lastIndexOf('.') == s.length - 1) s = s.substring(0, s.length - 1); if (s.indexOf('.') == -1) s += '" + extension + "'; } window.returnValue = new Array(true, s); window.close(); return false;";
			btCancel.Text = user.Dictionary[120];
			btCancel.Attributes["onclick"] = "window.close(); return false;";
			DravaTor.C.Controls.SetGradient(Table1.Rows[1].Cells[0].Style);
			// Sets the default result, so closing the window without OK, including through Cancel,
			// returns false and an empty name.
			lJavaScript.Text = Client.JavaScript("window.returnValue = new Array(false, '');");
			ClientEvents ce = new ClientEvents();
			ce.OnLoad.Append(DravaTor.C.Client.Resize(Table1, 0, 0, 0, 0, true, true));
			ce.Register(lJavaScript);
			DomLib.Setup(Page);
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
