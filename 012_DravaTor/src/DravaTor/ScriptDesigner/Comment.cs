/*
 * An inline-editable text label. A div shows the HTML-encoded text. Clicking the div hides it and
 * shows a text box. When the box loses focus it hides itself and copies its value back into the
 * div. The client scripts are attached only on the first request, but the div is refilled from the
 * text box on every load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;

namespace DravaTor.ScriptDesigner {
public class Comment : System.Web.UI.UserControl {
    protected System.Web.UI.HtmlControls.HtmlGenericControl div;
    protected System.Web.UI.WebControls.TextBox tb;

    private void Page_Load(object sender, System.EventArgs e) {
        if (!this.Page.IsPostBack) {
            div.Attributes["onclick"] = "this.style.display = 'none'; var tb = " + C.Client.ID(tb) + "; tb.style.display = ''; tb.focus();";
            // If the text box has a skipBlur property set, the handler does nothing. Otherwise it
            // swaps back to the div and shows the typed text there.
            tb.Attributes["onblur"] = "if (this.skipBlur == null) { this.style.display = 'none'; var div = " + C.Client.ID(div) + "; div.innerHTML = this.value; div.style.display = ''; }";
            // The text box starts hidden, so the div is the first thing the user sees.
            C.Controls.SetDisplay(tb.Style, false);
        }
        // This also runs on postbacks, so the div matches the text the text box posted back.
        div.InnerHtml = HttpUtility.HtmlEncode(tb.Text);
    }

    public int Width {
        set {
            // The same width is applied to both elements, so switching between them does not
            // change the layout.
            div.Style["WIDTH"] = value + "px";
            tb.Width = System.Web.UI.WebControls.Unit.Pixel(value);
        }
    }

    public int PaddingLeft {
        set {
            div.Style["PADDING-LEFT"] = value + "px";
        }
    }

    public string Value {
        get {
            return tb.Text;
        }
        set {
            // An empty string is stored as "...", which keeps the div visible and clickable. The
            // getter then returns "..." rather than "".
            tb.Text = value == "" ? "..." : value;
            div.InnerHtml = HttpUtility.HtmlEncode(tb.Text);
        }
    }

    protected override void OnInit(System.EventArgs e) {
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        InitializeComponent();
        base.OnInit(e);
    }
        
    /// <summary>
    ///		Required method for Designer support - do not modify
    ///		the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {    
        this.Load += new System.EventHandler(this.Page_Load);
    }
}
}
