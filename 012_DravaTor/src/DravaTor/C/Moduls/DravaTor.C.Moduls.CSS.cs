/*
 * Generates the site's stylesheets and skin bitmaps from one stored color layout, and installs the
 * database module that edits those layouts. Fourteen "R,G,B" color strings start at built-in
 * defaults. Load overwrites them from the first slayout row whose SaveAsActiveLayout is non-empty.
 * Save(browser) turns them into one stylesheet per browser variant, lets an external hook replace
 * the text, and writes the file. Save() does that for four variants, then writes two e-learning
 * stylesheets, copies logos, draws bitmaps and writes a wait page. Load must run before Save for
 * stored colors to apply; the constructor's save flag decides whether Load also resolves logo
 * files for Save() to copy.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

using DravaTor;

namespace DravaTor.C.Moduls
{
    /// <summary>
    /// Instances hold a mutable copy of one layout's colors, and the static members read or write
    /// slayout rows directly. DravaTor.CSS, used throughout, is a separate type: this class has no
    /// Browser, FontFamily, FontSize or FileName2 member.
    /// </summary>
    class CSS
    {
        public const string VerticalLineColor = "#e6e6e6";

        /// <summary>
        /// Column names of the slayout table. Each equals the matching instance field's name
        /// without the leading c. They serve as DataRow column names in Load, as DbName of the
        /// color textboxes in CreateModul, and as keys in CreateLayout, so changing one renames the
        /// database column in all three places.
        /// </summary>
        public const string cHeader_Top_BackColor       = "Header_Top_BackColor";
        public const string cHeader_Bottom_BackColor    = "Header_Bottom_BackColor";
        public const string cHeader_AppGroups_BackColor = "Header_AppGroups_BackColor";
        public const string cHeader_VLine_BackColor     = "Header_VLine_BackColor";
        
        public const string cMenu_BackColor         = "Menu_BackColor";
        public const string cMenu_Title_Color       = "Menu_Title_Color";
        public const string cMenu_Title_BackColor   = "Menu_Title_BackColor";
        public const string cMenu_AdminText_Color   = "Menu_AdminText_Color";

        public const string cForm_Title_BackColor   = "Form_Title_BackColor";
        public const string cForm_Left_BackColor    = "Form_Left_BackColor";
        public const string cForm_Right_BackColor   = "Form_Right_BackColor";

        public const string cGrid_Title_BackColor       = "Grid_Title_BackColor";
        public const string cGrid_Header_BackColor      = "Grid_Header_BackColor";
        public const string cGrid_HorizontalLine_Color  = "Grid_HorizontalLine_Color";

        /// <summary>
        /// Built-in defaults, each a comma-separated red,green,blue string turned into a color by
        /// Parser.ToColor where it is used. They stay in effect when no active layout row exists.
        /// CreateDefaultLayout stores them as the first layout, and CreateModul uses them as the
        /// color textboxes' defaults.
        /// </summary>
        public string Header_Top_BackColor       = "251,209,177";
        public string Header_Bottom_BackColor    = "247,189,149";
        public string Header_AppGroups_BackColor = "172,171,176";
        public string Header_VLine_BackColor     = "217,229,243";

        public string Menu_BackColor       = "255,249,241";
        public string Menu_Title_Color     = "234,255,255";
        public string Menu_Title_BackColor = "95,148,199";
        public string Menu_AdminText_Color = "95,148,199";

        public string Form_Title_BackColor = "255,249,241";
        public string Form_Left_BackColor  = "247,247,247";
        public string Form_Right_BackColor = "255,249,241";

        public string Grid_Title_BackColor       = "217,229,243";
        public string Grid_Header_BackColor      = "255,249,241";
        public string Grid_HorizontalLine_Color  = "95,148,199";

        /// <summary>
        /// Copied from Config.RootPath at construction and concatenated directly with relative
        /// names such as "Images\\Down.bmp", with no separator inserted between the two.
        /// </summary>
        string rootpath;
        /// <summary>
        /// Only read by the Load overloads: when true they resolve the logo attachment ids into
        /// pathA and pathB for Save() to copy.
        /// </summary>
        bool save;
        /// <summary>
        /// Scratch holder for the logo attachment id while Load tests it against 0 and passes it to
        /// Attachment.FilePath.
        /// </summary>
        int n;
        /// <summary>
        /// Full source paths of the two logo files; null means Save() copies nothing for that logo.
        /// Load sets them when save is true, and CreateModul sets pathA from the attachment it
        /// adds.
        /// </summary>
        string pathA = null;
        string pathB = null;

        /// <summary>
        /// Shared declaration block: Save(browser) emits it as the "Main" class, and WaitPage
        /// reuses it as the wait page's body style with the margin replaced.
        /// </summary>
        private const string main = "margin: 12px 5px 15px 10px; background-color: white; overflow: hidden;";

        /// <summary>
        /// Leaves every color at its built-in default; no database access happens here.
        /// CreateDefaultLayout relies on this to store the defaults.
        /// </summary>
        public CSS(bool save)
        {
            this.save = save;
            rootpath  = Config.RootPath;
        }

        /// <summary>
        /// Loads the active layout at once. A null conn makes Load open and close its own
        /// connection.
        /// </summary>
        public CSS(bool save, DbConnection conn)
        {
            this.save = save;
            rootpath  = Config.RootPath;
            
            Load(conn);
        }

        /// <summary>
        /// Clears the same "slayout" cache key that FromCache reads through Cache.UseCache and
        /// Cache.DataTable, passing the caller's disableCacheForAWhile flag through to Cache.Clear.
        /// </summary>
        public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
        {
            Cache.Clear("slayout", 0, disableCacheForAWhile, conn);
        }

        /// <summary>
        /// Finds the active layout: the first row whose SaveAsActiveLayout is not the empty string.
        /// CreateLayout writes dictionary[1063] there for the active layout and "" otherwise.
        /// Returns null when no row qualifies. If several rows are marked active, only the first
        /// row returned is used.
        /// </summary>
        public static DataRow FromCache(DbConnection conn)
        {
            DataTable dt;
            if (Cache.UseCache("slayout", 0, conn))
            {
                // Cached path: the cached slayout table is filtered with the same condition as the
                // direct query below, with "id" passed as the last string argument.
                dt = Cache.DataTable("slayout", 0, "NOT SaveAsActiveLayout = ''", "id", conn);
                if (dt.Rows.Count != 0) return dt.Rows[0];
            }
            else
            {
                // Uncached path: the same filter runs as a direct query on conn.
                dt = Data.Get("SELECT * FROM slayout WHERE NOT SaveAsActiveLayout = ''", conn);
                if (dt.Rows.Count != 0) return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Builds the relative URL of a logo that Save() copies into Images. Example: with an
        /// active row whose logoA is 42 and whose attachment path ends in ".png", ImageUrl("logoA")
        /// gives "Images/LogoA.png". Any dbname other than "logoA" yields the "B" name while still
        /// reading row[dbname]. It returns null when there is no active row or the id is 0.
        /// </summary>
        public static string ImageUrl(string dbname, DbConnection conn)
        {
            DataRow row = FromCache(conn);
            int n = row == null ? 0 : Parser.ToInt32(row[dbname]);
            // The extension comes from Attachment.FilePath with Config.RootPath, the same kind of
            // path Load stores in pathA and pathB, so the URL names the file that Save() writes as
            // "Images\\LogoA" plus that extension.
            if (n != 0) return "Images/Logo" + (dbname == "logoA" ? "A" : "B") + Path.GetExtension(Attachment.FilePath(n, Config.RootPath, conn));
            return null;
        }

        /// <summary>
        /// Emits a boxed CSS comment only when Sys.Developer is set; otherwise it returns "", so
        /// section banners are left out of the generated files.
        /// </summary>
        string Comment(string text)
        {
            if (!Sys.Developer) return "";
            return "/* ----------------------------------------------------------------------------------\r\n------ " + text + "\r\n---------------------------------------------------------------------------------- */\r\n";
        }

        /// <summary>
        /// Formats one CSS rule. When system is false the name gets a leading dot, making it a
        /// class selector. Example outside developer mode: Style(false, "h", "display: none;")
        /// returns ".h { display: none; } ". With system true the name is used as given, as in
        /// "a.l:hover" or "body".
        /// </summary>
        string Style(bool system, string name, string value)
        {
            StringBuilder sb = new StringBuilder();
            if (!system) sb.Append(".");
            sb.Append(name);
            if (Sys.Developer)
            {
                sb.Append("\r\n{\r\n\t");
                // Only "; " splits declarations onto new lines. The last declaration ends in ";"
                // with no following space, so it stays on the final line before the closing brace.
                // Example: "margin: 0px; font-size: 16px;" becomes two tab-indented lines.
                sb.Append(value.Replace("; ", ";\r\n\t"));
                sb.Append("\r\n}\r\n\r\n");
            }
            else
            {
                sb.Append(" { " + value + " } ");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds the HTML of the wait page, which shows a bar image sliding across the page above
        /// an optional message. dots2root is prefixed to the image URL, and a null value appends
        /// nothing, as does a null body. Save() writes the result with both set to null as
        /// "__Wait.htm" in the root.
        /// </summary>
        public string WaitPage(string dots2root, string body)
        {
            // The rule text is passed through the same "DravaTor.CSS" hook as the stylesheets, so
            // the page body follows any rewriting that hook applies to "Main".
            string content = "Main { " + main + " }";
            try
            {
                string output = ExternalFunctions.ngef("DravaTor.CSS", new string[] { content, DravaTor.CSS.Browser.Default.ToString() }, false, null, null);
                // Only an output that starts with "OK" plus CRLF replaces the text. The prefix is
                // 4 characters, so Substring(4) keeps the rest. Any exception, including a null
                // output, is swallowed, and the unmodified rule is kept.
                if (output.StartsWith("OK\r\n")) content = output.Substring(4);
            }
            catch { }
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><body onload=\"setInterval('Move()', 10);\" onselectstart=\"return false\" style=\"");
            // Cuts the 7-character "Main { " prefix and the 2-character " }" suffix. For "Main { X
            // }" the length is 9 plus the length of X, so Substring(7, Length - 9) returns X. This
            // holds only if the hook's output keeps that wrapper. The outer margin is then set to
            // zero for the page.
            sb.Append(content.Substring(7, content.Length - 9).Replace("margin: 12px 5px 15px 10px;", "margin: 0px 0px 0px 0px;"));
            sb.Append("\"><img id=\"im\" src=\"");
            sb.Append(dots2root);
            // The 300 by 5 size matches the bitmap Save() draws as "Images/__Wait.bmp". Absolute
            // positioning lets Move() shift it by changing style.left.
            sb.Append("Images/__Wait.bmp\" width=\"300\" height=\"5\" border=\"0\" style=\"position: absolute\"><span style=\"position: absolute; top: 14px; left: 10px; font-family: ");
            sb.Append(DravaTor.CSS.FontFamily(null));
            sb.Append("; font-size: ");
            sb.Append(DravaTor.CSS.FontSize(null));
            sb.Append("; color: #333333;\">");
            Client.JavaScript1(sb);
            // Called every 10 ms by the onload interval. Each call moves the bar 2 px to the
            // right. Once its left edge passes the body's width, it restarts at minus its own
            // width, just off the left edge, so the bar loops.
            sb.Append("function Move() { var im = document.getElementById('im'), n = im.offsetLeft + 2; if (n > document.body.clientWidth) n = - im.offsetWidth; im.style.left = n + 'px'; } ");
            Client.Try1(sb);
            // Writes the parent frame's pleaseWait text into the span when it is defined; the
            // check on typeof keeps the page working when it is not.
            sb.Append("if (typeof(parent.header.document.pleaseWait) != 'undefined') document.write(parent.header.document.pleaseWait);");
            Client.Try2(sb);
            Client.JavaScript2(sb);
            sb.Append("</span>");
            sb.Append(body);
            sb.Append("</body></html>");
            return sb.ToString();
        }

        /// <summary>
        /// Builds and writes the stylesheet for one browser variant. Fonts, sizes and grid colors
        /// come from DravaTor.CSS, and the layout colors come from this instance. The rules are
        /// appended in sections, the whole text goes through the external hook, and the result is
        /// written to rootpath plus DravaTor.CSS.FileName2(browser). A write failure is logged, not
        /// thrown.
        /// </summary>
        public void Save(DravaTor.CSS.Browser browser)
        {
            string FontFamily      = DravaTor.CSS.FontFamily(null);
            // Gecko and Safari pass "10px" as the first argument, and the other variants pass
            // "xx-small".
            string FontSize        = DravaTor.CSS.FontSize(browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Safari ? "10px" : "xx-small", null);
            // Numeric form of the font size, used below for control heights. For example, a value
            // of 10 gives 18px for FontSize2 + 8 and 21px for FontSize2 + 11.
            int FontSize2          = DravaTor.CSS.FontSize2(FontSize);
            // Only MSIE gets the "hand" cursor keyword; all other variants get "pointer".
            string hand            = browser == DravaTor.CSS.Browser.MSIE ? "hand"   : "pointer";
            string FileName        = null;
            bool FlatDesign        = Sys.FlatDesign;
            // One-row design is chosen only when the top header, bottom header, menu and
            // vertical-line colors are equal strings. The test compares text, so "255,249,241" and
            // "255, 249, 241" count as different. The result switches the Header, Menu and
            // MenuBody rules below and the menu width.
            bool oneRowDesign      = Header_Top_BackColor == Header_Bottom_BackColor && Header_Top_BackColor == Menu_BackColor && Header_Top_BackColor == Header_VLine_BackColor;
            // Colors from DravaTor.CSS settings go through Parser.ToColor and Parser.ToString.
            // This is the same round trip applied to every stored layout color in the rules below,
            // so all of them are emitted in one textual form.
            string FormBackColor   = Parser.ToString(Parser.ToColor(DravaTor.CSS.FooterColor(null)));
            string GridColor1      = Parser.ToString(Parser.ToColor(DravaTor.CSS.ngef("GridColor1", "250,250,250", null)));
            string GridColor2      = Parser.ToString(Parser.ToColor(DravaTor.CSS.ngef("GridColor2", "245,245,245", null)));
            string MenuBodyBackColor = DravaTor.CSS.MenuBodyBackColor_Hex(null);

            // The builder starts with the "Common" banner, which is empty outside developer mode.
            StringBuilder sb = new StringBuilder(Comment("Common"));
            sb.Append(Style(false, "s", "font-family: " + FontFamily + "; font-size: " + FontSize + ";"));
            // The extra select rule is only emitted for Gecko and Safari. It fixes the height, for
            // example 18px when FontSize2 is 10.
            if (browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Safari) sb.Append(Style(true, "select.s", "font-family: " + FontFamily + "; font-size: " + FontSize + "; padding-top: 1px; height: " + (FontSize2 + 8) + "px;"));
            sb.Append(Style(false, "sa", "font-family: " + FontFamily + "; font-size: " + FontSize + "; color: " + Parser.ToString(Parser.ToColor(Menu_AdminText_Color)) + ";"));
            sb.Append(Style(false, "m4", "font-family: " + FontFamily + "; font-size: " + FontSize + "; margin-left: 4px;"));
            sb.Append(Style(false, "vs", "font-family: " + FontFamily + "; font-size: " + FontSize + "; color: #ff8080; position: relative; top: 4px; padding-top: 4px;"));

            sb.Append(Style(false, "h", "display: none;"));

            sb.Append(Style(true, "body", "font-family: " + FontFamily + "; font-size: " + FontSize + ";"));

            sb.Append(Style(true, "h1", "margin: 0px; font-size: 16px;"));
            sb.Append(Style(true, "h2", "margin: 0px; font-size: " + FontSize + ";"));
            sb.Append(Style(true, "h3", "margin: 0px; font-size: " + FontSize + ";"));
            sb.Append(Style(true, "h4", "margin: 0px 20px 0px 0px; font-size: " + FontSize + ";"));
            sb.Append(Style(true, "p", "margin: 0px;"));
            sb.Append(Style(true, "ul", "margin: 0px 0px 0px 16px; padding: 0px;"));
            sb.Append(Style(true, "ol", "margin: 0px 0px 0px 22px; padding: 0px;"));
            sb.Append(Style(true, "td", "font-family: " + FontFamily + "; font-size: " + FontSize + "; color: #333333;"));
            sb.Append(Style(true, "blockquote.forum", "border: #7f9db9 1px dotted; padding: 2px 12px 2px 6px; margin: 6px 0px;"));

            sb.Append(Style(false, "td1", "padding: 3px 9px 3px 0px;"));
            sb.Append(Style(false, "td2", "padding: 2px 0px 2px 0px;"));
            sb.Append(Style(false, "td3", "padding: 2px 10px 2px 10px;"));
            // Text box rule trace: Gecko uses the computed font size, and every other variant uses
            // "1em". Gecko, Opera and Safari also get 1px vertical margins, 1px top padding and a
            // height of FontSize2 + 8. Default and MSIE get only the font declarations.
            sb.Append(Style(false, "tb", "font-family: " + FontFamily + "; font-size: " + (browser == DravaTor.CSS.Browser.Gecko ? FontSize : "1em") + ";" + (browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Opera || browser == DravaTor.CSS.Browser.Safari ? " margin-top: 1px; margin-bottom: 1px; padding-top: 1px; height: " + (FontSize2 + 8) + "px;" : "")));
            // Text area rule: Safari gets a 1px top margin, Opera 2px top padding, Gecko 1px top
            // padding, and any other variant no extra spacing.
            sb.Append(Style(false, "ta", "font-family: " + FontFamily + "; font-size: " + (browser == DravaTor.CSS.Browser.Gecko ? FontSize : "1em") + ";" + (browser == DravaTor.CSS.Browser.Safari ? " margin-top: 1px;" :( browser == DravaTor.CSS.Browser.Opera ? " padding-top: 2px;" : (browser == DravaTor.CSS.Browser.Gecko ? " padding-top: 1px;" : "" )))));
            sb.Append(Style(false, "rtb", "font-family: " + FontFamily + "; font-size: " + FontSize + "; border: #7f9db9 1px solid; padding: 2px;"));

            sb.Append(Style(false, "ddl", "font-family: " + FontFamily + "; font-size: " + FontSize + "; margin-top: 1px; margin-bottom: 1px;" + (browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Opera || browser == DravaTor.CSS.Browser.Safari ? " padding-top: 1px; height: " + (FontSize2 + 8) + "px;" : "")));

            sb.Append(Style(false, "lb", "font-family: " + FontFamily + "; font-size: " + FontSize + ";"));
            // Radio list offsets per variant: Safari gets -1px top and -3px left, Opera 2px and
            // -1px, and every other variant -2px and -4px.
            sb.Append(Style(false, "rbl", "margin-top: " + (browser == DravaTor.CSS.Browser.Safari ? "-1px" : (browser == DravaTor.CSS.Browser.Opera ? "2px" : "-2px")) + "; margin-left: " + (browser == DravaTor.CSS.Browser.Safari ? "-3px" : (browser == DravaTor.CSS.Browser.Opera ? "-1px" : "-4px")) + ";"));
            // Check box offsets per variant: Safari gets top 2px and left -3px, Opera top 3px and
            // left -1px, Gecko top -1px and left -4px, and the rest only left -4px. The "chbl"
            // rule below repeats the same offsets and adds 20px right padding.
            sb.Append(Style(false, "chb", "position: relative;" + (browser == DravaTor.CSS.Browser.Safari ? " top: 2px; left: -3px;" : (browser == DravaTor.CSS.Browser.Opera ? " top: 3px; left: -1px;" : (browser == DravaTor.CSS.Browser.Gecko ? " top: -1px; left: -4px;" : " left: -4px;")))));
            sb.Append(Style(false, "chbl", "position: relative;" + (browser == DravaTor.CSS.Browser.Safari ? " top: 2px; left: -3px;" : (browser == DravaTor.CSS.Browser.Opera ? " top: 3px; left: -1px;" : (browser == DravaTor.CSS.Browser.Gecko ? " top: -1px; left: -4px;" : " left: -4px;"))) + " padding-right: 20px;"));
            // Gecko and Safari get no margin. Opera gets 0px 0px 0px -1px. Every other variant
            // gets -4px -3px -2px -4px. The "htmlchb4" rule follows the same split with a 4px gap
            // on the right.
            sb.Append(Style(false, "htmlchb", "margin: " + (browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Safari ? "0px;" : (browser != DravaTor.CSS.Browser.Opera ? "-4px -3px -2px -4px;" : "0px 0px 0px -1px;"))));
            sb.Append(Style(false, "htmlchb4", "margin: " + (browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Safari ? "0px 4px 0px 0px;" : (browser != DravaTor.CSS.Browser.Opera ? "-4px 1px -2px -4px;" : "0px 4px 0px -1px;"))));

            // Button rule trace: a font family starting with "Verdana" keeps that family at 10px,
            // and any other family is replaced by Tahoma at 11px. Safari then gets height
            // FontSize2 + 11, and Gecko gets that height plus 3px bottom padding. Opera gets 1px
            // top and 2px bottom padding; Default and MSIE get 1px top and 1px bottom.
            sb.Append(Style(false, "bt", (FontFamily.StartsWith("Verdana") ? "font-family: " + FontFamily + "; font-size: 10px;" : "font-family: Tahoma,Helvetica,Arial; font-size: 11px;") + (browser == DravaTor.CSS.Browser.Safari ? " height: " + (FontSize2 + 11) + "px;" : (browser == DravaTor.CSS.Browser.Gecko ? " padding-bottom: 3px; height: " + (FontSize2 + 11) + "px;" : " padding-top: 1px; padding-bottom: " + (browser == DravaTor.CSS.Browser.Opera || browser == DravaTor.CSS.Browser.Safari ? "2" : "1") + "px;"))));
            sb.Append(Style(false, "btf", "font-family: 'Microsoft Sans Serif'; font-size: 11px; width: 0px; height: " + (FontSize2 + 8) + "px; margin-left: -9px; border-top: #848a94 1px solid; border-bottom: #848a94 1px solid; border-right: #848a94 1px solid; border-left: #848a94 6px solid;"));
            sb.Append(Style(false, "btfd", "font-family: Tahoma,Helvetica,Arial;" + (browser == DravaTor.CSS.Browser.MSIE ? " _font-family: 'Microsoft Sans Serif'; &font-family: 'Microsoft Sans Serif';" : "") + " font-size: 11px; height: " + (FontSize2 + 8) + "px; margin-top: 1px; margin-left: 4px; border: #848a94 1px solid;" + (browser == DravaTor.CSS.Browser.Gecko ? " padding-bottom: 3px;" : "")));

            sb.Append(Style(false, "btm0", (FontFamily.StartsWith("Verdana") ? "font-family: " + FontFamily + "; font-size: 1em;" : "font-family: Tahoma,Helvetica,Arial; font-size: 11px;") + (browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Safari ? " height: " + (FontSize2 + 9) + "px;" : "")));
            sb.Append(Style(false, "btm4", (FontFamily.StartsWith("Verdana") ? "font-family: " + FontFamily + "; font-size: 1em;" : "font-family: Tahoma,Helvetica,Arial; font-size: 11px;") + " margin-left: 4px;" + (browser == DravaTor.CSS.Browser.Gecko || browser == DravaTor.CSS.Browser.Safari ? " height: " + (FontSize2 + 9) + "px;" : "")));

            sb.Append(Style(false, "ib", "cursor: " + hand + ";"));
            sb.Append(Style(false, "cp", "border-top: #aca899 1px solid; border-right: #aca899 1px solid; border-bottom: #aca899 1px solid; border-left: #aca899 1px solid; cursor: " + hand + ";"));
            sb.Append(Style(false, "cp2", "width: 14px; height: 15px;"));

            sb.Append(Comment("Hyperlinks"));
            sb.Append(Style(true, "a", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.l:active", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.l:link", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.l:visited", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.l:hover", "text-decoration: underline; color: #333333;"));
            sb.Append(Style(true, "a.l2", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.la:active", "text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_AdminText_Color)) + ";"));
            sb.Append(Style(true, "a.la:link", "text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_AdminText_Color)) + ";"));
            sb.Append(Style(true, "a.la:visited", "text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_AdminText_Color)) + ";"));
            sb.Append(Style(true, "a.la:hover", "text-decoration: underline; color: " + Parser.ToString(Parser.ToColor(Menu_AdminText_Color)) + ";"));
            sb.Append(Style(true, "a.la2", "text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_AdminText_Color)) + ";"));
            sb.Append(Style(true, "a.lf:active", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true, "a.lf:link", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true, "a.lf:visited", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true, "a.lf:hover", "text-decoration: underline; color: #333333;"));
            sb.Append(Style(true, "a.lb:active", "font-size: 8px; text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_Title_Color)) + ";"));
            sb.Append(Style(true, "a.lb:link", "font-size: 8px; text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_Title_Color)) + ";"));
            sb.Append(Style(true, "a.lb:visited", "font-size: 8px; text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_Title_Color)) + ";"));
            sb.Append(Style(true, "a.lb:hover", "font-size: 8px; text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Header_Top_BackColor)) + ";"));
            
            sb.Append(Style(true, "a.lb2", "text-decoration: none; color: " + Parser.ToString(Parser.ToColor(Menu_Title_Color)) + ";"));
            sb.Append(Style(true, "a.lb22", "text-decoration: none; color: white;"));

            sb.Append(Comment("Header.aspx"));
            // Gecko gets a 1px upward shift. It is appended to "hs" and to the "lh" and "lh2" link
            // rules, but not to the "lhl" rules.
            string s = browser == DravaTor.CSS.Browser.Gecko ? " position: relative; top: -1px;" : "";
            sb.Append(Style(false, "hs", "font-family: " + FontFamily + "; font-size: " + FontSize + "; color: white;" + s));
            sb.Append(Style(true,  "a.lh:active", "text-decoration: none; font-size: 11px; color: #333333;" + s));
            sb.Append(Style(true,  "a.lh:link", "text-decoration: none; font-size: 11px; color: #333333;" + s));
            sb.Append(Style(true,  "a.lh:visited", "text-decoration: none; font-size: 11px; color: #333333;" + s));
            sb.Append(Style(true,  "a.lh:hover", "text-decoration: underline; font-size: 11px; color: #333333;" + s));
            sb.Append(Style(true,  "a.lh2:active", "text-decoration: none; font-size: 11px; color: white;" + s));
            sb.Append(Style(true,  "a.lh2:link", "text-decoration: none; font-size: 11px; color: white;" + s));
            sb.Append(Style(true,  "a.lh2:visited", "text-decoration: none; font-size: 11px; color: white;" + s));
            sb.Append(Style(true,  "a.lh2:hover", "text-decoration: underline; font-size: 11px; color: white;" + s));
            sb.Append(Style(true,  "a.lhl:active", "text-decoration: none; font-size: 11px; color: #333333;"));
            sb.Append(Style(true,  "a.lhl:link", "text-decoration: none; font-size: 11px; color: #333333;"));
            sb.Append(Style(true,  "a.lhl:visited", "text-decoration: none; font-size: 11px; color: #333333;"));
            sb.Append(Style(true,  "a.lhl:hover", "text-decoration: underline; font-size: 11px; color: #333333;"));

            // The code uses entries 0 to 3 of the HeaderHeight array, read as pixel numbers: 0 is
            // the top padding, 0 plus 1 the top height, and 2 and 3 the margin and height of the
            // app-group and logout areas.
            string[] xy = DravaTor.CSS.HeaderHeight(null);
            int menu = DravaTor.CSS.MenuWidth(null);
            // Two-row design ignores the configured menu width and uses 180. This matches the
            // pixel columns Save() draws into MenuBackGround.bmp for that design.
            if (!oneRowDesign) menu = 180;
            sb.Append(Style(false, "Header", "margin: 0px 0px 0px 0px; background-color: " + Parser.ToString(Parser.ToColor(Header_Top_BackColor)) + ";"));
            sb.Append(Style(false, "Header2", ""));
            // Height is the sum of the first two entries. Example: entries "4" and "20" give
            // "padding-top: 4px; height: 24px;".
            sb.Append(Style(false, "Header_Top", "padding-top: " + xy[0] + "px; height: " + (Parser.ToInt32(xy[0]) + Parser.ToInt32(xy[1])) + "px;"));
            // One-row design leaves the bottom header without its own color or border and gives
            // the vertical line only a width. The two-row branch adds the bottom color, dividing
            // borders and a colored 6px vertical line with a dark right edge.
            if (oneRowDesign)
            {
                sb.Append(Style(false, "Header_Bottom", ""));
                sb.Append(Style(false, "Header_Bottom_Border", "padding-left: 10px; padding-right: 10px;"));
                sb.Append(Style(false, "Header_AppGroups", "background-color: " + Parser.ToString(Parser.ToColor(Header_AppGroups_BackColor)) + "; margin-top: " + xy[2] + "px; height: " + xy[3] + "px;"));
                sb.Append(Style(false, "Header_Logout", "margin-top: " + xy[2] + "px; height: " + xy[3] + "px;"));
                sb.Append(Style(false, "Header_VLine", "width: 8px;"));
                sb.Append(Style(false, "Menu_Width", "width: " + menu + "px;"));
            }
            else
            {
                sb.Append(Style(false, "Header_Bottom", "background-color: " + Parser.ToString(Parser.ToColor(Header_Bottom_BackColor)) + ";"));
                sb.Append(Style(false, "Header_Bottom_Border", "padding-left: 10px; padding-right: 10px; border-bottom: #737373 1px solid;"));
                sb.Append(Style(false, "Header_AppGroups", "background-color: " + Parser.ToString(Parser.ToColor(Header_AppGroups_BackColor)) + "; margin-top: " + xy[2] + "px; height: " + xy[3] + "px; border-top: white 1px solid; border-right: white 1px solid; border-left: white 1px solid;"));
                sb.Append(Style(false, "Header_Logout", "margin-top: " + xy[2] + "px; height: " + xy[3] + "px;"));
                sb.Append(Style(false, "Header_VLine", "background-color: " + Parser.ToString(Parser.ToColor(Header_VLine_BackColor)) + "; width: 6px; border-right: #3f444a 1px solid;"));
                // In two-row design the menu column is 8px narrower than the fixed 180px, so
                // 172px.
                sb.Append(Style(false, "Menu_Width", "width: " + (menu - 8) + "px;"));
            }

            sb.Append(Comment("Apps.aspx: Window"));
            // With Sys.FlatDesign set, window, menu, grid and tooltip rules drop their gray
            // borders and title color and keep only colors and padding.
            sb.Append(Style(false, "WindowTitle", "font-weight: bold;" + (FlatDesign ? "" : " color: #848A94;")));
            sb.Append(Style(false, "WindowTitleTD", "background-color: " + Parser.ToString(Parser.ToColor(Grid_Title_BackColor)) + "; padding: 1px 5px 1px 5px;" + (FlatDesign ? "" : " border-top: #848a94 1px solid; border-bottom: #848a94 1px solid; border-right: #848a94 1px solid; border-left: #848a94 6px solid;")));
            sb.Append(Style(false, "WindowBodyTD", "background-color: " + FormBackColor + "; padding: 5px;" + (FlatDesign ? "" : " border-bottom: #848a94 1px solid; border-right: #848a94 1px solid; border-left: #848a94 1px solid;")));
            sb.Append(Style(false, "WindowBodyTD_NoPadding", "background-color: " + FormBackColor + ";" + (FlatDesign ? "" : " border-bottom: #848a94 1px solid; border-right: #848a94 1px solid; border-left: #848a94 1px solid;")));

            sb.Append(Comment("Apps.aspx: Menu"));
            // Two-row design paints the menu column with MenuBackGround.bmp repeated vertically.
            // Save() draws that 1-pixel-high bitmap from Menu_BackColor, white,
            // Header_VLine_BackColor and a dark edge. One-row design uses a plain top-header color
            // instead.
            if (oneRowDesign)
                sb.Append(Style(false, "Menu", "margin: 0px 0px 0px 0px; background-color: " + Parser.ToString(Parser.ToColor(Header_Top_BackColor)) + ";"));
            else
                sb.Append(Style(false, "Menu", "margin: 0px 0px 0px 0px; background-color: #ffffff; background-image: url(Images/MenuBackGround.bmp); background-repeat: repeat-y;"));
            sb.Append(Style(false, "Menu2", ""));
            sb.Append(Style(true, "a.lm:active", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.lm:link", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.lm:visited", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true, "a.lm:hover", "text-decoration: underline; color: #333333;"));
            sb.Append(Style(true, "a.lmi", "text-decoration: none; color: #333333;"));

            sb.Append(Style(false, "MenuTable", "width: 169px; margin-bottom: 15px;" + (FlatDesign ? "" : " border-bottom: #848a94 1px solid; border-left: #848a94 1px solid;")));
            sb.Append(Style(false, "MenuTable2", "width: 169px; margin-bottom: 15px; border-bottom: " + Parser.ToString(Parser.ToColor(Header_Bottom_BackColor)) + " 1px solid; border-left: " + Parser.ToString(Parser.ToColor(Header_Bottom_BackColor)) + " 1px solid;"));
            sb.Append(Style(false, "MenuTitleTD", "font-weight: bold; color: " + Parser.ToString(Parser.ToColor(Menu_Title_Color)) + "; background-color: " + Parser.ToString(Parser.ToColor(Menu_Title_BackColor)) + "; padding: 2px 0px 2px 4px;"));
            sb.Append(Style(false, "MenuTitleTD2", "font-weight: bold; color: #848a94; background-color: " + Parser.ToString(Parser.ToColor(Header_Bottom_BackColor)) + "; padding: 2px 0px 2px 4px;"));
            sb.Append(Style(false, "MenuTitleTD_R", "background-color: " + Parser.ToString(Parser.ToColor(Menu_Title_BackColor)) + "; width: 7px;"));
            sb.Append(Style(false, "MenuTitleTD2_R", "background-color: " + Parser.ToString(Parser.ToColor(Header_Bottom_BackColor)) + "; width: 7px;"));
            sb.Append(Style(false, "MenuBodyTD", "background-color: " + MenuBodyBackColor + "; padding: 3px 0px 3px 5px;" + (FlatDesign ? "" : " border-top: white 1px solid;")));
            // Only the one-row design colors the right-hand menu cells. In two-row design they
            // carry just the width, so the background image shows through.
            if (oneRowDesign)
            {
                sb.Append(Style(false, "MenuBodyTD_R", "background-color: " + MenuBodyBackColor + "; width: 7px;" + (FlatDesign ? "" : " border-top: white 1px solid;")));
                sb.Append(Style(false, "MenuBodyTD2_R", "background-color: " + MenuBodyBackColor + "; width: 7px;"));
            }
            else
            {
                sb.Append(Style(false, "MenuBodyTD_R", "width: 7px;"));
                sb.Append(Style(false, "MenuBodyTD2_R", "width: 7px;"));
            }
            sb.Append(Style(false, "MenuBodyTD_NoPadding", "background-color: " + MenuBodyBackColor + ";" + (FlatDesign ? "" : " border-top: white 1px solid;")));
            sb.Append(Style(false, "MenuToolbarTD", "background-color: #ebeae4; width: 24px; height: 20px;"));
            // Menu items draw their 1px border in the menu body color, so it blends in. The
            // selected item rule "smi" uses the same padding and a visible gray border, so
            // switching classes keeps the box size.
            sb.Append(Style(false, "mi", "padding: 1px 6px 1px 6px; border: " + MenuBodyBackColor + " 1px solid; cursor: " + hand + ";"));
            sb.Append(Style(false, "midg", "padding: 1px 6px 1px 6px; border: #f7f7f7 1px solid; cursor: " + hand + ";"));
            sb.Append(Style(false, "smi", "padding: 1px 6px 1px 6px; border: #999999 1px solid; cursor: " + hand + "; background-color: white;"));

            sb.Append(Comment("Apps.aspx: Separator"));
            // The gradient filters are added only for MSIE; other variants get the width alone.
            // The same split applies to the "Space" rules below.
            sb.Append(Style(false, "SeparatorB_Left", "width: 100%;" + (browser == DravaTor.CSS.Browser.MSIE ? " filter: progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=#f7f7f7,endcolorstr=#848a94);" : "")));
            sb.Append(Style(false, "SeparatorB_Right", "width: 143px;" + (browser == DravaTor.CSS.Browser.MSIE ? " filter: progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=#848a94,endcolorstr=#f7f7f7);" : "")));
            sb.Append(Style(false, "SeparatorB", "width: 128px;" + (browser == DravaTor.CSS.Browser.MSIE ? " filter: progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=#848a94,endcolorstr=#f7f7f7);" : "")));

            sb.Append(Comment("Form.aspx"));
            // Emits the shared "main" declaration block as the "Main" class; WaitPage derives its
            // body style from the same text.
            sb.Append(Style(false, "Main", main));
            sb.Append(Style(false, "Main2", ""));
            sb.Append(Style(false, "fl", "background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + ";"));
            sb.Append(Style(false, "fr", "background-color: " + Parser.ToString(Parser.ToColor(Form_Right_BackColor)) + ";"));
            sb.Append(Style(false, "fx", "width: 1px; height: 1px; line-height: 1px; font-size: 1px;"));
            sb.Append(Style(false, "ft", "background-color: #919b9c;"));
            sb.Append(Style(false, "fls", "background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + "; padding-left: 10px;"));
            sb.Append(Style(false, "frs", "background-color: " + Parser.ToString(Parser.ToColor(Form_Right_BackColor)) + "; padding-right: 4px;"));
            sb.Append(Style(false, "flg", "padding-top: 4px; vertical-align: top;"));
            sb.Append(Style(false, "flt", "background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + "; font-weight: bold; text-align: right; padding: 4px 4px 0px 4px; vertical-align: top; white-space: nowrap;"));
            sb.Append(Style(false, "flt_chb", "background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + "; font-weight: bold; text-align: right; padding: 6px 4px 0px 4px;"));
            sb.Append(Style(false, "fmt", "padding: 0px 3px 1px 4px;"));
            sb.Append(Style(false, "fmt2", "padding-left: 4px; padding-right: 3px; vertical-align: top;"));
            sb.Append(Style(false, "frt", "background-color: " + Parser.ToString(Parser.ToColor(Form_Right_BackColor)) + "; font-style: italic; padding: 4px 4px 0px 4px; vertical-align: top;"));
            sb.Append(Style(false, "frt2", "font-style: italic; padding: 4px 4px 0px 4px; vertical-align: top;"));

            sb.Append(Comment("Drag&Drop"));
            sb.Append(Style(false, "DragWindow", "background-image: url(Images/DragWindow.png); border: solid 1px #cccccc; position: absolute; display: none; cursor: move;"));
            sb.Append(Style(false, "DragWindowIE56", "background-color: #666666; border: solid 1px #000000;" + (browser == DravaTor.CSS.Browser.MSIE ? " filter: alpha(opacity=20);" : "") + " position: absolute; display: none; cursor: move;"));

            sb.Append(Comment("Dialog"));
            sb.Append(Style(false, "dit", "font-weight: bold; background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + "; width: 100%; padding: 4px 10px 4px 10px; border-top: white 3px solid; border-bottom: white 3px solid;"));
            sb.Append(Style(false, "dil", "font-weight: bold; text-align: right; background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + "; width: 120px; padding: 4px 6px 4px 10px;"));
            sb.Append(Style(false, "dil_chb", "font-weight: bold; text-align: right; background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + "; width: 120px; padding: 6px 6px 2px 10px;"));
            sb.Append(Style(false, "dim", "width: 210px; padding-right: 6px; padding-left: 6px;"));
            sb.Append(Style(false, "dim2", "width: 193px; padding-right: 6px; padding-left: 23px;"));
            sb.Append(Style(false, "dir", "font-style: italic; background-color: " + Parser.ToString(Parser.ToColor(Form_Right_BackColor)) + "; width: 250px; padding: 4px 10px 4px 6px;"));
            sb.Append(Style(false, "dir_chb", "font-style: italic; background-color: " + Parser.ToString(Parser.ToColor(Form_Right_BackColor)) + "; width: 250px; padding: 6px 10px 4px 6px;"));

            sb.Append(Comment("Space"));
            // The MSIE gradients fade between the form's left or right background color and a
            // fixed gray, so they follow the layout colors.
            sb.Append(Style(false, "Space_Left", "width: 100%; margin-top: 8px; margin-bottom: 7px;" + (browser == DravaTor.CSS.Browser.MSIE ? " filter: progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=" + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + ",endcolorstr=#848a94);" : "")));
            sb.Append(Style(false, "Space_Right", "width: 100%; margin-top: 8px; margin-bottom: 7px;" + (browser == DravaTor.CSS.Browser.MSIE ? " filter: progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=#848a94,endcolorstr=" + Parser.ToString(Parser.ToColor(Form_Right_BackColor)) + ");" : "")));
            sb.Append(Style(false, "Space_Right_White", "width: 100%; margin-top: 8px; margin-bottom: 7px;" + (browser == DravaTor.CSS.Browser.MSIE ? " filter: progid:dximagetransform.microsoft.gradient(gradienttype=1,startcolorstr=#848a94,endcolorstr=white);" : "")));

            sb.Append(Comment("Header"));
            sb.Append(Style(false, "HeaderTableTD", "background-image: url(Images/Folders/Background.gif); padding: 2px 8px 2px 8px; border-top: #91a7b4 1px solid; border-bottom: #919b9c 1px solid; cursor: " + hand + ";"));
            sb.Append(Style(false, "HeaderTableTD_Over", "background-image: url(Images/Folders/OverBackground.gif); padding: 3px 8px 3px 8px; cursor: " + hand + ";"));
            sb.Append(Style(false, "HeaderTableTD_Selected", "font-weight: bold; background-color: white; padding: 2px 8px 2px 8px; border-top: #ffc73c 1px solid; border-bottom: white 1px solid; cursor: " + hand + ";"));
            sb.Append(Style(false, "HeaderTableEnd", "border-bottom: #919b9c 1px solid;"));
            sb.Append(Style(false, "HeaderTableBody", "background-color: white; padding: 8px; border-bottom: #919b9c 1px solid; border-right: #919b9c 1px solid; border-left: #919b9c 1px solid;"));

            sb.Append(Comment("Controls: DatePicker"));
            sb.Append(Style(false, "DatePicker_DayStyle", "padding-right: 5px; padding-left: 5px;"));

            sb.Append(Comment("Controls: Title"));
            sb.Append(Style(false, "TitleControlTD", "background-color: " + Parser.ToString(Parser.ToColor(Form_Title_BackColor)) + "; width: 100%; padding-top: 4px; padding-bottom: 4px;" + (FlatDesign ? "" : " border: #999999 1px solid;")));

            sb.Append(Style(false, "ShadowRight", "background-image: url(Images/ShadowRight.gif); background-repeat: repeat-y;"));
            sb.Append(Style(false, "ShadowBottom", "background-image: url(Images/ShadowBottom.gif); background-repeat: repeat-x;"));

            sb.Append(Comment("Controls: DataGrid"));
            sb.Append(Style(false, "g", FlatDesign ? "" : "border-top: #262626 1px solid; border-right: #999999 1px solid; border-bottom: #999999 1px solid; border-left: #262626 1px solid;"));
            sb.Append(Style(false, "gr", "padding: 3px 5px 3px 5px;"));
            sb.Append(Style(false, "gt", "background-color: " + Parser.ToString(Parser.ToColor(Grid_Title_BackColor)) + ";"));
            sb.Append(Style(false, "gt2", "background-color: " + Parser.ToString(Parser.ToColor(Grid_Title_BackColor)) + ";"));
            sb.Append(Style(false, "ghl", "border-bottom: " + Parser.ToString(Parser.ToColor(Grid_HorizontalLine_Color)) + " 1px solid;"));
            sb.Append(Style(false, "ght", "background-color: " + Parser.ToString(Parser.ToColor(Grid_Header_BackColor)) + "; padding-right: 5px; padding-left: 5px; border-bottom: " + Parser.ToString(Parser.ToColor(Grid_HorizontalLine_Color)) + " 1px solid;"));
            sb.Append(Style(false, "gh1", "padding-top: 3px;"));
            sb.Append(Style(false, "gh2", "padding-bottom: 3px;"));
            sb.Append(Style(false, "gfc", "background-color: " + Parser.ToString(Parser.ToColor(Grid_Header_BackColor)) + ";"));
            sb.Append(Style(false, "gfc2", "padding-right: 5px;"));
            // Grid item rows use the two grid colors read from settings at the top. Their height
            // is FontSize2 + 8, the same formula used for text boxes and drop-downs.
            sb.Append(Style(false, "gi", "background-color: " + GridColor1 + "; height: " + (FontSize2 + 8) + "px; padding: 3px 5px 3px 5px;"));
            sb.Append(Style(false, "gai", "background-color: " + GridColor2 + "; height: " + (FontSize2 + 8) + "px; padding: 3px 5px 3px 5px;"));
            sb.Append(Style(false, "gempty", "background-color: " + FormBackColor + "; padding: 3px 5px 3px 5px;"));
            sb.Append(Style(false, "gemptyl", "background-color: " + FormBackColor + "; padding: 3px 5px 3px 5px; border-top: " + Parser.ToString(Parser.ToColor(Grid_HorizontalLine_Color)) + " 1px solid;"));
            sb.Append(Style(false, "gf", "font-weight:bold; background-color: " + FormBackColor + "; padding: 3px 5px 3px 5px;"));
            sb.Append(Style(false, "gf2", "background-color: " + FormBackColor + "; border-top: black 1px solid;"));
            sb.Append(Style(false, "gd", "width: " + (FontSize2 + 8) + "px; height: 100%;"));

            sb.Append(Style(false, "dl", "font-weight: bold; text-align: right; padding: 3px 6px 3px 10px;"));
            sb.Append(Style(false, "dr", "background-color: #f7f7f7; padding: 3px 10px 3px 6px;"));

            sb.Append(Comment("Controls: TimeTable"));
            sb.Append(Style(false, "tti0", "font-family: Arial Narrow," + FontFamily + "; color: #333333; padding: 0px 5px 3px 5px;"));
            sb.Append(Style(false, "tti1", "font-family: Arial Narrow," + FontFamily + "; color: #333333; overflow: hidden; white-space: nowrap; padding: 0px 5px 3px 5px;"));

            sb.Append(Comment("Controls: Planner"));
            sb.Append(Style(false, "pi", "font-family: Arial Narrow," + FontFamily + "; color: #333333; overflow: hidden; white-space: nowrap; padding-left: 4px;"));

            sb.Append(Comment("Controls: Tree"));
            sb.Append(Style(false, "tt", "text-align: center; border-top: #848A94 1px solid; border-left: #848A94 1px solid;"));
            sb.Append(Style(false, "timg0", "padding-top: 2px; padding-right: 2px;"));
            sb.Append(Style(false, "timg1", "text-align: center; padding-top: 2px; padding-bottom: 2px;"));
            // Tree items repeat the menu item pattern: the border uses FormBackColor, so it blends
            // in, and the selected variant "sti" shows a gray border.
            sb.Append(Style(false, "ti", "padding: 1px 6px 1px 6px; border: " + FormBackColor + " 1px solid; cursor: " + hand + ";"));
            sb.Append(Style(false, "sti", "padding: 1px 6px 1px 6px; border: #999999 1px solid; cursor: " + hand + "; background-color: #ffffff;"));

            sb.Append(Comment("DOM Tooltip"));
            sb.Append(Style(true, "div.domTT", FlatDesign ? "" : "border-top: #262626 1px solid; border-right: #999999 1px solid; border-bottom: #999999 1px solid; border-left: #262626 1px solid;"));
            sb.Append(Style(true, "div.domTT .caption", "font-family: " + FontFamily + "; font-weight: bold; font-size: " + FontSize + "; color: gray; background-color: " + Parser.ToString(Parser.ToColor(Grid_Header_BackColor)) + "; padding: 1px 4px 1px 4px; border-bottom: " + Parser.ToString(Parser.ToColor(Grid_HorizontalLine_Color)) + " 1px solid;"));
            sb.Append(Style(true, "div.domTT .contents", "font-family: " + FontFamily + "; font-size: " + FontSize + "; color: #333333; background-color: #f7f7f7; padding: 2px 4px 2px 4px;"));
            sb.Append(Style(true,  "div.domTT_Tools", "border-top: #7f9db9 1px solid; border-right: #7f9db9 6px solid; border-bottom: #7f9db9 1px solid; border-left: #7f9db9 1px solid;"));
            sb.Append(Style(true,  "div.domTT_Tools .caption", ""));
            sb.Append(Style(true,  "div.domTT_Tools .contents", ""));
            sb.Append(Style(true,  "div.domTT_Classic", "border: 1px solid black; background-color: InfoBackground;"));
            sb.Append(Style(true,  "div.domTT_Classic .caption", ""));
            sb.Append(Style(true,  "div.domTT_Classic .contents", "font-family: " + FontFamily + "; font-size: " + FontSize + "; color: InfoText; padding: 2px 4px 2px 4px;"));
            
            // The finished text goes through the external "DravaTor.CSS" function with the
            // variant's name. An output starting with "OK" plus CRLF replaces the text after the
            // 4-character prefix. Any other result, or any exception, leaves the generated text in
            // place.
            string content = sb.ToString();
            try
            {
                string output   = ExternalFunctions.ngef("DravaTor.CSS", new string[] { content, browser.ToString() }, false, null, null);
                if (output.StartsWith("OK\r\n")) content = output.Substring(4);
            }
            catch { }

            try
            {
                // FileName is assigned inside the call so the catch can name the file. If
                // FileName2 throws, FileName is still null and the log shows empty quotes.
                Files.Write(rootpath + (FileName = DravaTor.CSS.FileName2(browser)), content);
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create CSS file '" + FileName + "'! " + ex.Message);
            }
        }

        /// <summary>
        /// Regenerates every generated asset from the current colors: four browser stylesheets, the
        /// e-learning stylesheets A.css and B.css, the two logos, the menu background, two arrow
        /// bitmaps, two gradients, the wait bar and the wait page. Each write has its own try
        /// block, so one failure is logged and the rest still run.
        /// </summary>
        public void Save()
        {
            // Holds the name of the file being written, so each catch can log it.
            string FileName = null;

            // Each variant writes its own file, named by DravaTor.CSS.FileName2.
            Save(DravaTor.CSS.Browser.Default);
            Save(DravaTor.CSS.Browser.Gecko);
            Save(DravaTor.CSS.Browser.Opera);
            Save(DravaTor.CSS.Browser.Safari);

            // Stylesheet for the e-learning pages. Only Form_Left_BackColor is taken from the
            // layout; the remaining colors and sizes are fixed.
            StringBuilder sb = new StringBuilder();
            sb.Append(Style(true,  "html", "height: 100%;"));
            sb.Append(Style(true,  "body", "font-family: Tahoma,Arial; font-size: 13px; color: #333333; background-color: #5f94c7; padding: 0px; margin: 0px; height: 100%;"));
            sb.Append(Style(true,  "td, input", "font-family: Tahoma,Arial; font-size: 13px;"));
            sb.Append(Style(true,  "p", "margin: 0px;"));
            sb.Append(Style(true,  "p.el", "margin: 0px 0px 16px 0px;"));
            sb.Append(Style(true,  "ul", "margin: 0px 0px 0px 16px; padding: 0px;"));
            sb.Append(Style(true,  "ol", "margin: 0px 0px 0px 22px; padding: 0px;"));
            sb.Append(Style(true,  "a", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true,  "a img", "border: 0px;"));
            sb.Append(Style(true,  "a.lf:active", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true,  "a.lf:link", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true,  "a.lf:visited", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true,  "a.lf:hover", "text-decoration: underline; color: #333333;"));
            sb.Append(Style(true,  "#page", "background-color: #5f94c7; height: 100%;"));
            sb.Append(Style(true,  "#content", "height: auto; background-color: #ffffff;"));
            sb.Append(Style(true,  "#content2", "clear: both; padding-left: 43px; width: 816px;"));
            // The image URLs start with "../" because the file is written into the Elearning
            // folder, and CSS resolves url() against the stylesheet's own location.
            sb.Append(Style(true,  "#header", "width: 100%; height: 77px; background: url('../Images/Elearning/Header.png') left top repeat-x;"));
            sb.Append(Style(true,  "#header2", "min-width: 100px; _width: auto; float: left; height: 50px; background: url('../Images/Elearning/Header2.png') left top repeat-x;"));
            sb.Append(Style(true,  "#header2 ul", "margin: 0px 0px 0px 25px; padding: 0px 10px 0px 0px; list-style-type: none; min-width: 100px;"));
            sb.Append(Style(true,  "#header2 ul li", "float: left; margin: 11px 0px 0px 5px;"));
            sb.Append(Style(true,  "#title", "font-weight: bold; margin: 0px 0px 0px 30px; padding: 0px 12px 0px 12px; float: left; height: 37px; width: auto; display: inline; line-height: 37px; background: url('../Images/Elearning/Title.png') left top repeat-x; position: relative; top: -24px;"));
            sb.Append(Style(true,  "#title span#left", "position: absolute; top: 0px; left: 0px; width: 5px; height: 37px; display: block; background: url('../Images/Elearning/TitleLeft.png') left top no-repeat;"));
            sb.Append(Style(true,  "#title span#right", "position: absolute; top: 0px; right: -1px; width: 5px; height: 37px; display: block; background: url('../Images/Elearning/TitleRight.png') left top no-repeat;"));
            sb.Append(Style(true,  "#footer", "height: 104px; width: 100%; position: relative; background: url('../Images/Elearning/Footer.png') left top repeat-x; text-align: right;"));
            sb.Append(Style(true,  "#footer span#left", "width: 13px; height: 4px; display: block; position: absolute; top: 75px; left: 0px; background: url('../Images/Elearning/FooterLeft.png') left top no-repeat;"));
            sb.Append(Style(true,  "#footer span#right", "width: 14px; height: 4px; display: block; position: absolute; top: 75px; right: 0px; background: url('../Images/Elearning/FooterRight.png') left top no-repeat;"));
            sb.Append(Style(true,  "#footer #hl1", "display: block; float: right; width: 169px; height: 60px; position: relative; top: 47px; left: -30px;"));
            sb.Append(Style(true,  "#footer #hl2", "display: block; float: right; width: 182px; height: 60px; position: relative; top: 47px; left: -30px;"));
            // "q" and "rbl" are class rules; the dot comes from Style's false argument. The "rbl"
            // rule here uses fixed offsets instead of the per-variant values used in
            // Save(browser).
            sb.Append(Style(false, "q", "font-weight: bold; margin-bottom: 4px; padding: 3px 3px 3px 3px; background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + ";"));
            sb.Append(Style(false, "rbl", "margin-top: -2px; margin-left: -4px;"));
            sb.Append(Style(false, "cleaner", "clear: both;"));

            try
            {
                Files.Write(rootpath + (FileName = "Elearning\\A.css"), sb.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create CSS file '" + FileName + "'! " + ex.Message);
            }

            // Second e-learning stylesheet. Besides Form_Left_BackColor, it takes the menu title
            // colors for the "title" rule.
            sb = new StringBuilder();
            sb.Append(Style(true,  "body", "font-family: Tahoma,Arial; font-size: 13px; color: #333333; background-color: #f7f7f7; margin-top: 20px; margin-left: 20px;"));
            sb.Append(Style(true,  "td, input", "font-family: Tahoma,Arial; font-size: 13px;"));
            sb.Append(Style(true,  "p", "margin: 0px;"));
            sb.Append(Style(true,  "p.el", "margin: 0px 0px 16px 0px;"));
            sb.Append(Style(true,  "ul", "margin: 0px 0px 0px 16px; padding: 0px;"));
            sb.Append(Style(true,  "ol", "margin: 0px 0px 0px 22px; padding: 0px;"));
            sb.Append(Style(true,  "a", "text-decoration: none; color: #333333;"));
            sb.Append(Style(true,  "a.lf:active", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true,  "a.lf:link", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true,  "a.lf:visited", "text-decoration: none; color: #af8545;"));
            sb.Append(Style(true,  "a.lf:hover", "text-decoration: underline; color: #333333;"));
            sb.Append(Style(true,  "title", "font-weight: bold; color: " + Parser.ToString(Parser.ToColor(Menu_Title_Color)) + "; background-color: " + Parser.ToString(Parser.ToColor(Menu_Title_BackColor)) + ";"));
            sb.Append(Style(false, "q", "font-weight: bold; margin-bottom: 4px; padding: 3px 3px 3px 3px; background-color: " + Parser.ToString(Parser.ToColor(Form_Left_BackColor)) + ";"));
            sb.Append(Style(false, "rbl", "margin-top: -2px; margin-left: -4px;"));

            try
            {
                Files.Write(rootpath + (FileName = "Elearning\\B.css"), sb.ToString());
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create CSS file '" + FileName + "'! " + ex.Message);
            }

            // A logo is copied only when Load (with save set) or CreateModul resolved its path.
            // The target keeps the source extension, which is what ImageUrl rebuilds, and an
            // existing file is overwritten.
            if (pathA != null)
            {
                try
                {
                    File.Copy(pathA, rootpath + (FileName = "Images\\LogoA" + System.IO.Path.GetExtension(pathA)), true);
                }
                catch (Exception ex)
                {
                    Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
                }
            }
            if (pathB != null)
            {
                try
                {
                    File.Copy(pathB, rootpath + (FileName = "Images\\LogoB" + System.IO.Path.GetExtension(pathB)), true);
                }
                catch (Exception ex)
                {
                    Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
                }
            }

            // Same equality test as in Save(browser). It must agree with that test so that the
            // bitmap matches the "Menu" and "Menu_Width" rules written there.
            bool oneRowDesign = Header_Top_BackColor == Header_Bottom_BackColor && Header_Top_BackColor == Menu_BackColor && Header_Top_BackColor == Header_VLine_BackColor;

            int menu = DravaTor.CSS.MenuWidth(null);
            if (!oneRowDesign) menu = 180;
            // One pixel high, because the Menu rule repeats it vertically. Its width is the menu
            // width, or 180 in two-row design.
            Image img = new Bitmap(menu, 1);
            Graphics gc = Graphics.FromImage(img);
            if (oneRowDesign)
            {
                gc.DrawLine(new Pen(Parser.ToColor(Menu_BackColor), 1), 0, 0, img.Width, 0);
            }
            else
            {
                // Two-row columns left to right: Menu_BackColor to about x 171, a white line, the
                // Header_VLine_BackColor strip from 173 to 178, then a dark edge at 179. This fits
                // the 172px Menu_Width and the 6px Header_VLine with its 1px right border.
                gc.DrawLine(new Pen(Parser.ToColor(Menu_BackColor), 1), 0, 0, 171, 0);
                gc.DrawLine(new Pen(Color.White, 1), 172, 0, 173, 0);
                gc.DrawLine(new Pen(Parser.ToColor(Header_VLine_BackColor), 1), 173, 0, 178, 0);
                gc.DrawLine(new Pen(Parser.ToColor("63,68,74"), 1), 179, 0, 180, 0);
            }
            try
            {
                img.Save(rootpath + (FileName = "Images\\MenuBackGround.bmp"), ImageFormat.Bmp);
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
            }
            gc.Dispose();
            img.Dispose();

            // 14 by 12 down arrow in the menu title colors. With x 7 and y 4, the lines cover
            // columns 7–13 on row 4, 8–12 on row 5 and 9–11 on row 6. A vertical stroke at column
            // 10 runs down to row 7 and forms the tip.
            img = new Bitmap(14, 12);
            int x = 7;
            int y = 4;
            Pen p1 = new Pen(Parser.ToColor(Menu_Title_Color), 1);
            Pen p2 = new Pen(Parser.ToColor(Menu_Title_BackColor), 1);
            gc = Graphics.FromImage(img);
            // Each row is filled with the title background first, so the arrow lines are drawn
            // over a solid background.
            for (int i = 0; i < img.Height; i++) gc.DrawLine(p2, 0, i, img.Width - 1, i);
            gc.DrawLine(p1, x + 0, y + 0, x + 6, y + 0);
            gc.DrawLine(p1, x + 1, y + 1, x + 5, y + 1);
            gc.DrawLine(p1, x + 2, y + 2, x + 4, y + 2);
            gc.DrawLine(p1, x + 3, y + 0, x + 3, y + 3);
            try
            {
                img.Save(rootpath + (FileName = "Images\\Down.bmp"), ImageFormat.Bmp);
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
            }
            gc.Dispose();
            img.Dispose();

            // Same arrow shape as Down.bmp, reusing x and y, in white on Header_Bottom_BackColor.
            img = new Bitmap(14, 12);
            p1 = new Pen(Color.White, 1);
            p2 = new Pen(Parser.ToColor(Header_Bottom_BackColor), 1);
            gc = Graphics.FromImage(img);
            for (int i = 0; i < img.Height; i++) gc.DrawLine(p2, 0, i, img.Width - 1, i);
            gc.DrawLine(p1, x + 0, y + 0, x + 6, y + 0);
            gc.DrawLine(p1, x + 1, y + 1, x + 5, y + 1);
            gc.DrawLine(p1, x + 2, y + 2, x + 4, y + 2);
            gc.DrawLine(p1, x + 3, y + 0, x + 3, y + 3);
            try
            {
                img.Save(rootpath + (FileName = "Images\\Down2.bmp"), ImageFormat.Bmp);
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
            }
            gc.Dispose();
            img.Dispose();

            // Two 1-pixel-high horizontal gradients, 350 and 850 pixels wide, between two fixed
            // colors. Every brush, graphics object and bitmap is disposed inside the loop.
            foreach (int w in new int[] { 350, 850 })
            {
                img = new Bitmap(w, 1);
                gc = Graphics.FromImage(img);
                Rectangle rc = new Rectangle(0, 0, img.Width, img.Height);
                Brush gb = new System.Drawing.Drawing2D.LinearGradientBrush(rc, Parser.ToColor("#ece9d8"), Parser.ToColor("#fff9f1"), System.Drawing.Drawing2D.LinearGradientMode.Horizontal);
                gc.FillRectangle(gb, rc);
                try
                {
                    img.Save(rootpath + (FileName = "Images\\Gradient" + w + ".bmp"), ImageFormat.Bmp);
                }
                catch (Exception ex)
                {
                    Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
                }
                gb.Dispose();
                gc.Dispose();
                img.Dispose();
            }

            // Wait bar of 300 by 5 pixels, the size WaitPage gives the image. Both brushes span
            // the first 150 pixels. The left half fades from white to Header_VLine_BackColor.
            img = new Bitmap(300, 5);
            gc = Graphics.FromImage(img);
            Color c = Parser.ToColor(Header_VLine_BackColor);
            Brush wb = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 150, 5), Color.White, c, 0, false);
            // The second brush is also defined over x 0 to 150. It fills x 150 to 300 by tiling,
            // which starts again at the color at x 150. The right half therefore fades back from
            // that color to white, and the bar peaks in the middle.
            Brush cb = new System.Drawing.Drawing2D.LinearGradientBrush(new Rectangle(0, 0, 150, 5), c, Color.White, 0, false);
            gc.FillRectangle(wb, new Rectangle(0, 0, 150, 5));
            gc.FillRectangle(cb, new Rectangle(150, 0, 150, 5));
            try
            {
                img.Save(rootpath + (FileName = "Images\\__Wait.bmp"), ImageFormat.Bmp);
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
            }
            wb.Dispose();
            cb.Dispose();
            gc.Dispose();
            img.Dispose();

            try
            {
                // Both arguments are null, so the image path is just "Images/__Wait.bmp". That
                // path is relative to the root folder, where the page is written.
                Files.Write(rootpath + (FileName = "__Wait.htm"), WaitPage(null, null));
            }
            catch (Exception ex)
            {
                Log.WriteToLogsDirectory("System", "The system cannot create image file '" + FileName + "'! " + ex.Message);
            }
        }


        /// <summary>
        /// Copies the fourteen colors from a row the caller already has. DataRow's indexer throws
        /// when a named column is missing, and a DBNull value becomes "". Logo paths are resolved
        /// through conn2 only when the instance was created with save set.
        /// </summary>
        public void Load(DataRow row, DbConnection conn2)
        {
            Header_Top_BackColor       = row[cHeader_Top_BackColor].ToString();
            Header_Bottom_BackColor    = row[cHeader_Bottom_BackColor].ToString();
            Header_AppGroups_BackColor = row[cHeader_AppGroups_BackColor].ToString();
            Header_VLine_BackColor     = row[cHeader_VLine_BackColor].ToString();
            
            Menu_BackColor       = row[cMenu_BackColor].ToString();
            Menu_Title_Color     = row[cMenu_Title_Color].ToString();
            Menu_Title_BackColor = row[cMenu_Title_BackColor].ToString();
            Menu_AdminText_Color = row[cMenu_AdminText_Color].ToString();

            Form_Title_BackColor = row[cForm_Title_BackColor].ToString();
            Form_Left_BackColor  = row[cForm_Left_BackColor].ToString();
            Form_Right_BackColor = row[cForm_Right_BackColor].ToString();

            Grid_Title_BackColor      = row[cGrid_Title_BackColor].ToString();
            Grid_Header_BackColor     = row[cGrid_Header_BackColor].ToString();
            Grid_HorizontalLine_Color = row[cGrid_HorizontalLine_Color].ToString();

            if (save)
            {
                // A logo id of 0 means no logo, and the path becomes null so Save() skips the
                // copy.
                pathA = (n = Parser.ToInt32(row["logoA"])) == 0 ? null : Attachment.FilePath(n, rootpath, conn2);
                pathB = (n = Parser.ToInt32(row["logoB"])) == 0 ? null : Attachment.FilePath(n, rootpath, conn2);
            }
        }

        /// <summary>
        /// Loads the active layout from FromCache. It fills the same fields as the overload above.
        /// If no row is active, every field keeps its current value.
        /// </summary>
        public void Load(DbConnection conn)
        {
            // A null conn makes this method open its own connection from Conn.ConnectionString and
            // close and dispose it at the end. A connection passed in is left open.
            bool createConnection = conn == null;
            if (createConnection)
            {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }
                        
            DataRow row = FromCache(conn);
            if (row != null)
            {
                Header_Top_BackColor       = row[cHeader_Top_BackColor].ToString();
                Header_Bottom_BackColor    = row[cHeader_Bottom_BackColor].ToString();
                Header_AppGroups_BackColor = row[cHeader_AppGroups_BackColor].ToString();
                Header_VLine_BackColor     = row[cHeader_VLine_BackColor].ToString();
                
                Menu_BackColor       = row[cMenu_BackColor].ToString();
                Menu_Title_Color     = row[cMenu_Title_Color].ToString();
                Menu_Title_BackColor = row[cMenu_Title_BackColor].ToString();
                Menu_AdminText_Color = row[cMenu_AdminText_Color].ToString();

                Form_Title_BackColor = row[cForm_Title_BackColor].ToString();
                Form_Left_BackColor  = row[cForm_Left_BackColor].ToString();
                Form_Right_BackColor = row[cForm_Right_BackColor].ToString();

                Grid_Title_BackColor      = row[cGrid_Title_BackColor].ToString();
                Grid_Header_BackColor     = row[cGrid_Header_BackColor].ToString();
                Grid_HorizontalLine_Color = row[cGrid_HorizontalLine_Color].ToString();

                if (save)
                {
                    pathA = (n = Parser.ToInt32(row["logoA"])) == 0 ? null : Attachment.FilePath(n, rootpath, conn);
                    pathB = (n = Parser.ToInt32(row["logoB"])) == 0 ? null : Attachment.FilePath(n, rootpath, conn);
                }
            }
            
            if (createConnection)
            {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Installs the layout module once: the form with its columns, a list view, the default
        /// logo attachment and an active default layout row. It then writes every asset with
        /// Save(). All work runs through cmd, and the ColumnInfo changes collected in mds run only
        /// after the layout row is inserted.
        /// </summary>
        public void CreateModul(DravaTorDictionary2 dictionary, DbCommand cmd)
        {
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'slayout'";
            // If stables already lists slayout, the method does nothing, so repeated calls do not
            // duplicate the module.
            if (cmd.ExecuteScalar2() == 0)
            {
                #region Modul

                MultipleDataSaver mds = new MultipleDataSaver();

                FormInfo cPage = new FormInfo(FormInfo.User(cmd), true, cmd.Connection);
                FormInfo fi = new FormInfo(0, null);
                fi.System = true;
                fi.App = cPage.AppInfo.ID;
                fi.Name = dictionary[512];
                fi.DbName = "slayout";
                fi.JavaScript = "jsRestart()";

                // indexForm, the value returned by Save, ties every column, title and space below
                // to this form and feeds the view's query.
                int indexForm = fi.Save(Rights.Default, null, cmd);

                FormInfo.Create(fi.ID, fi.DbName, fi.IndexPID, 0, 0, cmd);

                Columns.Title t0 = new Columns.Title(0, null);
                t0.Form = indexForm; t0.Text = dictionary[512];
                t0.Save(cmd);

                Columns.TextBox tb;
                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[602];
                tb.DbName = "name";
                tb.HelpText = dictionary[514];
                // The id returned for the name textbox is kept as rename. The view's grid sorts on
                // it in ascending order and shows it as a default column.
                int rename = tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                Columns.CheckBox cb;
                cb = new Columns.CheckBox(0, dictionary, null);
                cb.System = true;
                cb.Form = indexForm;
                cb.Name = dictionary[823];
                // Its Value, dictionary[1063], is the same text CreateLayout stores for an active
                // layout, and FromCache selects rows where this column is not empty.
                cb.DbName = "SaveAsActiveLayout";
                cb.Value = dictionary[1063];
                cb.MaxLength = 10;
                cb.Checked = false;
                int showload = cb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", cb.ID, cb.DbName, DbType.Get("CheckBox", null, cb.MaxLength, cmd.Driver), cb.Index, cb.IndexColumns, cmd, mds);

                Columns.Space s1 = new Columns.Space(0, null);
                s1.Form = indexForm; s1.Save(cmd);

                Columns.HTML h2 = new Columns.HTML(0, null);
                // This HTML column and the closing one after the script enclose the hidden restart
                // field and the script in a table with display:none.
                h2.Form = indexForm; h2.Name = "System"; h2.Text = "<table style=display:none><tr><td>";
                h2.Save(cmd);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[795];
                // Hidden field that the form's script fills before saving. Its DbName is
                // "restart".
                tb.DbName = "restart";
                tb.MaxLength = 10; tb.RequiredField = false; tb.Hidden = true;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                StringBuilder sb = new StringBuilder();
                // The script's default prompt is dictionary[799] followed by "?". The switch then
                // adds one case for each installed language, taking entry 800 of that language's
                // dictionary. The #language# token is written into the text literally.
                sb.Append("function jsRestart()\r\n{\r\n    var s = '" + dictionary[799] + "?';\r\n    switch (\"#language#\")\r\n    {\r\n");
                foreach (string lang in Language.Get(Config.RootPath))
                {
                    sb.Append("        case \"" + lang + "\": s = \"" + new DravaTorDictionary2(lang)[800] + "\"; break;\r\n");
                }
                // tb still refers to the restart textbox at this point, so the tokens read
                // #restart#. When the layout is saved as active, the field gets the result of
                // confirm2 for the prompt; otherwise it is cleared. The script always returns
                // true.
                sb.Append("    }\r\n    if (#SaveAsActiveLayout#.checked) #" + tb.DbName + "#.value = confirm2(s); else #" + tb.DbName + "#.value = '';\r\n    return true;\r\n}");

                Columns.JavaScript js = new Columns.JavaScript(0, null);
                js.System = true;
                js.Form = indexForm;
                js.Text = sb.ToString();
                js.Save(cmd);

                h2 = new Columns.HTML(0, null);
                h2.Form = indexForm; h2.Name = "System"; h2.Text = "</td></tr></table>";
                h2.Save(cmd);

                t0 = new Columns.Title(0, null);
                t0.Form = indexForm; t0.Style = 1; t0.Text = dictionary[561];
                t0.Save(cmd);

                Columns.Image i3 = new Columns.Image(0, null);
                i3.System = true;
                i3.Form = indexForm;
                i3.Name = dictionary[564];
                i3.DbName = "logoA";
                i3.Default = "100";
                i3.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", i3.ID, i3.DbName, DbType.Get("Image", null, 0, cmd.Driver), i3.Index, i3.IndexColumns, cmd, mds);

                s1 = new Columns.Space(0, null);
                s1.Form = indexForm; s1.Save(cmd);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[565];
                tb.DbName = cHeader_Top_BackColor;
                tb.Width = "80";
                // Eleven characters fit the longest value, "255,255,255". The default is taken
                // from this instance's current field, so a loaded layout changes the module's
                // defaults.
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Header_Top_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[563];
                tb.DbName = cHeader_Bottom_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Header_Bottom_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[562];
                tb.DbName = cHeader_AppGroups_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Header_AppGroups_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                s1 = new Columns.Space(0, null);
                s1.Form = indexForm; s1.Save(cmd);

                t0 = new Columns.Title(0, null);
                t0.Form = indexForm; t0.Style = 1; t0.Text = dictionary[607];
                t0.Save(cmd);

                i3 = new Columns.Image(0, null);
                i3.System = true;
                i3.Form = indexForm;
                i3.Name = dictionary[610];
                i3.DbName = "logoB";
                i3.Default = "100";
                i3.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", i3.ID, i3.DbName, DbType.Get("Image", null, 0, cmd.Driver), i3.Index, i3.IndexColumns, cmd, mds);

                s1 = new Columns.Space(0, null);
                s1.Form = indexForm; s1.Save(cmd);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[609];
                tb.DbName = cMenu_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Menu_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[614];
                tb.DbName = cHeader_VLine_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Header_VLine_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[612];
                tb.DbName = cMenu_Title_Color;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Menu_Title_Color;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[613];
                tb.DbName = cMenu_Title_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Menu_Title_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[608];
                tb.DbName = cMenu_AdminText_Color;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Menu_AdminText_Color;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                s1 = new Columns.Space(0, null);
                s1.Form = indexForm; s1.Save(cmd);

                t0 = new Columns.Title(0, null);
                t0.Form = indexForm; t0.Style = 1; t0.Text = dictionary[303];
                t0.Save(cmd);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[366];
                tb.DbName = cForm_Title_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Form_Title_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[365];
                tb.DbName = cForm_Left_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Form_Left_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[364];
                tb.DbName = cForm_Right_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Form_Right_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                s1 = new Columns.Space(0, null);
                s1.Form = indexForm; s1.Save(cmd);

                t0 = new Columns.Title(0, null);
                t0.Form = indexForm; t0.Style = 1; t0.Text = dictionary[1042];
                t0.Save(cmd);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[962];
                tb.DbName = cGrid_Title_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Grid_Title_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[960];
                tb.DbName = cGrid_Header_BackColor;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Grid_Header_BackColor;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                tb = new Columns.TextBox(0, dictionary, null);
                tb.System = true;
                tb.Form = indexForm;
                tb.Name = dictionary[961];
                tb.DbName = cGrid_HorizontalLine_Color;
                tb.Width = "80";
                tb.MaxLength = 11;
                tb.ColorPicker = true;
                tb.Default = Grid_HorizontalLine_Color;
                tb.Save(null, cmd);
                ColumnInfo.Create(indexForm, "slayout", tb.ID, tb.DbName, DbType.Get("TextBox", tb.Validation, tb.MaxLength, cmd.Driver), tb.Index, tb.IndexColumns, cmd, mds);

                s1 = new Columns.Space(0, null);
                s1.Form = indexForm; s1.Line = true; s1.Save(cmd);

                // List view of layouts with a grid of the form's rows and a button that opens the
                // form.
                ViewPageInfo vp = new ViewPageInfo(0, null);
                vp.App = cPage.AppInfo.ID; vp.Name = dictionary[515];
                int indexView = vp.Save(Rights.Default, cmd);
                
                ViewFields.DataGrid dg = new ViewFields.DataGrid(0, null);
                dg.ViewPage = indexView; dg.Name = dictionary[515];
                // The grid reads from indexForm, sorted ascending on the column id kept in rename.
                dg.Query = QueryBuilder.Save(0, indexForm, 0, rename, "ASC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
                dg.DefaultColumns = new int[] { rename, showload };
                dg.Save(cmd);

                ViewFields.Space vs = new ViewFields.Space(0, null);
                vs.ViewPage = indexView; vs.Line = true;
                vs.Save(cmd);

                ViewFields.Button b = new ViewFields.Button(0, null);
                b.ViewPage = indexView; b.Name = dictionary[629]; b.OnClickType = 1; b.Form = indexForm;
                b.Save(cmd);

                #region Attachment
                // Registers Images\Logo.gif as attachment "DravaTor.gif". Any failure is swallowed
                // and leaves ma at 0, so the default layout then has no logo and pathA stays null.
                string FileName = "DravaTor.gif";
                int ma = 0;
                try
                {
                    ma = Attachment.Add(FileName, rootpath + @"Images\Logo.gif", rootpath, cmd);
                }
                catch { }
                #endregion

                // Setting pathA makes the Save() call below copy this logo into Images. This
                // overload of Attachment.FilePath receives the file name, not a connection.
                pathA = (n = ma) == 0 ? null : Attachment.FilePath(n, rootpath, FileName);

                // Stores the current colors as the active layout named dictionary[245]. The array
                // order must match the indexes CreateLayout reads.
                CreateLayout(dictionary[245], true, ma, 0,
                    new string[] {
                        Header_Top_BackColor, Header_Bottom_BackColor, Header_AppGroups_BackColor, Header_VLine_BackColor,
                        Menu_BackColor, Menu_Title_Color, Menu_Title_BackColor, Menu_AdminText_Color,
                        Form_Title_BackColor, Form_Left_BackColor, Form_Right_BackColor,
                        Grid_Title_BackColor, Grid_Header_BackColor, Grid_HorizontalLine_Color },
                    dictionary, cmd);
                #endregion

                // mds runs only after the layout row is written. Save() comes last and writes the
                // stylesheets and images from this instance's fields.
                CreateLayouts(cmd);
                mds.Execute(cmd);

                Save();
            }
        }

        /// <summary>
        /// Inserts a default active layout from the built-in colors without installing the module.
        /// Unlike CreateModul it writes no stylesheets or images. The logo row goes into sfiles
        /// directly and the file is copied to its attachment path; any failure there is swallowed
        /// and logoA stays 0.
        /// </summary>
        public static void CreateDefaultLayout(DravaTorDictionary2 dictionary, DbCommand cmd)
        {
            CSS layout = new CSS(true);
            
            #region Attachment
            string FileName = "DravaTor.gif";
            int max = 0;
            try
            {
                DataSaver info = new DataSaver("sfiles", 1, true, cmd);
                info.Add("filename", FileName); info.Add("type", Attachment.ContentType(FileName));
                // max is the value Execute returns. It is used both as the logo id in the layout
                // row and to build the attachment file path.
                max = info.Execute();
                File.Copy(layout.rootpath + @"Images\Logo.gif", Attachment.FilePath(max, layout.rootpath, FileName), true);
            }
            catch { }
            #endregion

            CreateLayout(dictionary[245], true, max, 0,
                new string[] {
                    layout.Header_Top_BackColor, layout.Header_Bottom_BackColor, layout.Header_AppGroups_BackColor, layout.Header_VLine_BackColor,
                    layout.Menu_BackColor, layout.Menu_Title_Color, layout.Menu_Title_BackColor, layout.Menu_AdminText_Color,
                    layout.Form_Title_BackColor, layout.Form_Left_BackColor, layout.Form_Right_BackColor,
                    layout.Grid_Title_BackColor, layout.Grid_Header_BackColor, layout.Grid_HorizontalLine_Color },
                dictionary, cmd);
        }

        /// <summary>
        /// Inserts one slayout row. The parent and secondary ids are all 0, and logo ids are stored
        /// as given, with 0 meaning no logo. colors needs at least 14 entries in the fixed order
        /// below; a shorter array throws IndexOutOfRangeException before anything is executed.
        /// </summary>
        private static void CreateLayout(string name, bool active, int logoA, int logoB, string[] colors, DravaTorDictionary2 dictionary, DbCommand cmd)
        {
            DataSaver info;
            info = new DataSaver("slayout", 0, cmd);
            info.Add("pform", 0); info.Add("pid", 0); info.Add("id2", 0); info.Add("pid2", 0);
            info.Add("name", name);
            // An active layout gets dictionary[1063], the checkbox value, and an inactive one gets
            // "". FromCache treats any non-empty value as active.
            info.Add("SaveAsActiveLayout", active ? dictionary[1063] : "");
            info.Add("logoA", logoA); info.Add("logoB", logoB);
            // Index mapping: 0 to 3 header top, bottom, app groups and vertical line; 4 to 7 menu
            // background, title, title background and admin text; 8 to 10 form title, left and
            // right; 11 to 13 grid title, header and horizontal line.
            info.Add(cHeader_Top_BackColor, colors[0]);
            info.Add(cHeader_Bottom_BackColor, colors[1]);
            info.Add(cHeader_AppGroups_BackColor, colors[2]);
            info.Add(cHeader_VLine_BackColor, colors[3]);
            info.Add(cMenu_BackColor, colors[4]);
            info.Add(cMenu_Title_Color, colors[5]);
            info.Add(cMenu_Title_BackColor, colors[6]);
            info.Add(cMenu_AdminText_Color, colors[7]);
            info.Add(cForm_Title_BackColor, colors[8]);
            info.Add(cForm_Left_BackColor, colors[9]);
            info.Add(cForm_Right_BackColor, colors[10]);
            info.Add(cGrid_Title_BackColor, colors[11]);
            info.Add(cGrid_Header_BackColor, colors[12]);
            info.Add(cGrid_HorizontalLine_Color, colors[13]);
            info.Execute();
        }

        public static void CreateLayouts(DbCommand cmd)
        {
        }
    }
}
