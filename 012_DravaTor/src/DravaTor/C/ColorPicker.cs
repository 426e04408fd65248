/*
 * Links a text box to a color picker page and keeps the box tinted with the color it holds. It
 * also loads the stored palette and reads an edited palette back from a grid. SetupTextBox wires
 * the anchor and the box's script, and Colors gives both the palette and the table shape that
 * SaveGrid refills.
 */
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

namespace DravaTor.C {
internal class ColorPicker {
    
    public static void SetupTextBox(TextBox tb, HtmlAnchor a, HtmlImage im, Literal l, bool IsPostBack, DravaTor.C.User user) {
        // The quote-and-plus pieces close the script string, so the box's value is read when the
        // anchor is clicked, not when the page is rendered. The trailing return false cancels the
        // anchor's own navigation.
        a.Attributes["onclick"] = Client.Open(System.Config.Dots2Root + "ColorPicker.aspx?tb=" + tb.ClientID + "&color=' + " + Client.ID(tb) + ".value + '") + " return false;";
        a.Title = user.Join("", user.Dictionary[149], "...");
        StringBuilder sb = new StringBuilder();
        DravaTor.C.Client.JavaScript1(sb);
        sb.Append(Client.ID(tb));
        sb.Append(".style.backgroundColor = Color2Hex(");
        sb.Append(Client.ID(tb));
        sb.Append(".value);");
        DravaTor.C.Client.JavaScript2(sb);
        // Appended with += so script already in the literal is kept.
        l.Text += sb.ToString();
        tb.Attributes["onchange"] += "this.style.backgroundColor = Color2Hex(this.value);";
        tb.MaxLength = 11;
    }
    
    public static DataTable Colors() {
        return Data.Get("SELECT color FROM scolorpicker ORDER BY id", Conn.ConnectionString);
    }
    
    /// <summary>
    /// Reads the current colors from the grid into a table shaped like the Colors table.
    /// </summary>
    /// <returns>Returns the new set of colors (including blanks).</returns>
    public static DataTable SaveGrid(DataGrid dg) {
        // Colors is queried here only for its column layout, so its rows are dropped at once.
        DataTable colors          = Colors();
        colors.Rows.Clear();
        foreach (DataGridItem dgi in dg.Items) {
            DataRow dr            = colors.NewRow();
            dr["color"]           = ((TextBox)dgi.FindControl("tb")).Text;
            colors.Rows.Add(dr);
        }
        return colors;
    }
}

} // End of namespace DravaTor.C
