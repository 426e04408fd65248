/*
 * A link plus a text box that holds a mail definition's numeric id. Fill sets the link text and a
 * click script that opens the MailBuilder popup. The popup receives the id, line, form and the
 * client IDs of the text box and link, so it can write results back. Update sets the link's
 * tooltip to the mail's title, or to a placeholder when the id is 0. The user is captured in
 * OnInit, so Fill and Update rely on initialisation having run first.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor.ScriptDesigner {
public class MailBuilder : System.Web.UI.UserControl {
    protected System.Web.UI.WebControls.HyperLink hl;
    protected System.Web.UI.WebControls.TextBox tb;

    private C.User user;

    private void Page_Load(object sender, System.EventArgs e) {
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

    public int Value {
        get {
            // The id is parsed from the text box's text on each read.
            return Parser.ToInt32(tb.Text);
        }
        set {
            tb.Text = value.ToString();
        }
    }

    public void Fill(int line, int form, DbConnection conn) {
        hl.Text = user.Dictionary[860];
        // The id is read from the text box on the client when the link is clicked, not taken from
        // the value at render time.
        hl.Attributes["onclick"] = C.Client.Open(Config.Dots2Root + "Script/MailBuilder.aspx?id=' + " + C.Client.ID(tb) + ".value + '&line=" + line + "&form=" + form + "&tb=" + tb.ClientID + "&hl=" + hl.ClientID) + " return false;";
        Update(conn);
    }

    public void Update(DbConnection conn) {
        int id = Value;
        // An id of 0 means no mail is chosen yet, so the tooltip shows dictionary entry 492 in
        // upper case instead of a title.
        if (id == 0) {
            hl.Attributes["onmouseover"] = C.ToolTip.OnMouseOver_Updatable(Html.InNobr(Parser.ToUpper(user.Dictionary[492], true)));
        }
        else {
            hl.Attributes["onmouseover"] = C.ToolTip.OnMouseOver_Updatable(C.MailBuilder.Title(id, user, conn));
        }
    }
}
}
