/*
 * A link that opens the expression-builder popup and shows a tooltip summarising the current
 * expression. FillControl attaches the click script, then calls Update, which picks the link text
 * and tooltip depending on whether any expression rows exist. The second FillControl overload
 * works from an in-memory expression list and an HfTable-built URL instead of a saved line. The
 * user is captured in OnInit, so the fill methods depend on initialisation having run first.
 */
using System;
using System.Web;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor.ScriptDesigner {
public class ExpressionBuilder : System.Web.UI.UserControl {
    protected System.Web.UI.WebControls.HyperLink hl;
    protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected System.Web.UI.HtmlControls.HtmlImage im;
    protected System.Web.UI.HtmlControls.HtmlGenericControl div;
    private DravaTor.C.User user;

    private void Page_Load(object sender, System.EventArgs e) {
    }

    public System.Web.UI.WebControls.HyperLink HyperLink {
        get {
            return hl;
        }
    }

    public int Width {
        set {
            // The div is made 20 px narrower than the value given. For example, 200 yields
            // "180px".
            div.Style["WIDTH"] = (value - 20) + "px";
        }
    }

    public int LeftPadding {
        set {
            Table1.Rows[0].Cells[0].Style["padding-left"] = value + "px";
        }
    }

    public bool Enabled {
        set {
            hl.Enabled = value;
            // The link's look follows its state: class "l" when enabled, "l2" when disabled.
            hl.CssClass = value ? "l": "l2";
        }
    }

    protected override void OnInit(System.EventArgs e) {
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        InitializeComponent();
        base.OnInit(e);
        user = DravaTor.C.User.Current;
    }
        
    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {    
        this.Load += new System.EventHandler(this.Page_Load);
    }

    public void FillControl(int form, int line, DbConnection conn) {
        // The click script returns false early when the link has a disabled attribute. Otherwise
        // it opens the popup with the form, the line and this link's client ID, and returns false
        // so the browser does not follow the href.
        hl.Attributes["onclick"] = "var d = this.getAttribute('disabled'); if (d || d == 'disabled') return false; " + C.Client.Open(Config.Dots2Root + "Script/ExpressionBuilder.aspx?form=" + form + "&line=" + line + "&hl=" + hl.ClientID) + " return false;";
        Enabled = line != 0;
        Update(line, conn);
    }

    public void Update(int line, DbConnection conn) {
        ArrayList links = C.ExpressionBuilder.Get(line, conn);
        // A null result means no expression is stored. The link gets text 626, and its tooltip is
        // entry 492 in upper case, kept on one line.
        if (null == links) {
            hl.Text = user.Dictionary[626];
            hl.Attributes["onmouseover"] = C.ToolTip.OnMouseOver_Updatable(Html.InNobr(Parser.ToUpper(user.Dictionary[492], true)));
        }
        else {
            hl.Text = user.Dictionary[578];
            hl.Attributes["onmouseover"] = C.ToolTip.OnMouseOver_Updatable(C.ExpressionBuilder.Title(links, user, conn));
        }
    }

        public void FillControl(int form, ArrayList expressions, DravaTor.HfTable hftable, DbConnection conn) {
        // Only a null list selects text 626; an empty but non-null list selects 578.
        hl.Text = user.Dictionary[expressions == null ? 626: 578];
        // No line parameter is sent here. The URL is built through hftable.URL, so the popup works
        // with data passed through the HfTable rather than a saved line.
        hl.Attributes["onclick"] = "var d = this.getAttribute('disabled'); if (d || d == 'disabled') return false; " + C.Client.Open(hftable.URL("Script/ExpressionBuilder.aspx?form=" + form + "&hl=" + hl.ClientID)) + " return false;";
        hl.Attributes["onmouseover"] = C.ToolTip.OnMouseOver_Updatable(C.ExpressionBuilder.Title(expressions, user, conn));
    }
}
}
