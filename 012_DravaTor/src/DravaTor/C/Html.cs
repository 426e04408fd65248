/*
 * Renders small HTML pieces and fills #name# placeholders in HTML and plain-text templates. The
 * template methods load results through PrintColumn and find the part to repeat: the table row
 * around a placeholder, or the first run of adjacent placeholder lines. They emit one copy per
 * data row and substitute values through Replace, which hands any @suffix to Format. After the
 * rows, the DataTable overload of Replace fills date, filter and identifier values, and
 * PrintColumn is disposed.
 */
using System;
using System.Data;
using System.Text;

namespace DravaTor.C
{
    public class Html
    {
    public static string Back(string href, string value, string title, User user)
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("<img src=\"Images/Back.");
        sb.Append(DomLib.IsIE56 ? "gif" : "png");
        sb.Append("\" width=\"21\" height=\"17\" style=\"margin-right:4px\" align=\"left\" border=\"0\"><a class=\"la\" href=\"");
        sb.Append(href);
        sb.Append("\" title=\"");
        sb.Append(title);
        sb.Append("\"");
        // For non-administrators, an exitForm result of false cancels the click and keeps the
        // page.
        if (!user.AdministratorRights)
            sb.Append(" onclick=\"if (!exitForm()) return false;\"");
        sb.Append(">");
        sb.Append(value);
        sb.Append("</a>");
        return sb.ToString();
    }

    /// <summary>
    /// Same back link, but href is loaded into the parent frame named by frame through script. The
    /// script returns false to stop the anchor's own navigation.
    /// </summary>
    public static string Back(string frame, string href, string value, string title, User user)
    {
        StringBuilder sb = new StringBuilder();

        sb.Append("<img src=\"Images/Back.");
        sb.Append(DomLib.IsIE56 ? "gif" : "png");
        sb.Append("\" width=\"21\" height=\"17\" style=\"margin-right:4px\" align=\"left\" border=\"0\"><a class=\"la\" href=\"javascript:\" title=\"");
        sb.Append(title);
        sb.Append("\" onclick=\"");
        DravaTor.C.Client.Try1(sb);

        if (!user.AdministratorRights)
            sb.Append("if (!exitForm()) return false; ");

        sb.Append("var url = parent.main.location.toString(); ");
        sb.Append("parent.");
        sb.Append(frame);
        sb.Append(".location = '");
        sb.Append(href);
        sb.Append("'; return false;");
        DravaTor.C.Client.Try2(sb);
        sb.Append("\">");
        sb.Append(value);
        sb.Append("</a>");
        return sb.ToString();
    }

    public static string RequiredField(string value)
    {
        return DravaTor.C.Html.InNobr("* " + value);
    }

    public static string FormatTitle(User user)
    {
        string name = DravaTor.C.Sys.Name2(user);
        if (name.Length == 0)
            name = "NET Genium";
        return FormatTitle(name, user);
    }

    public static string FormatTitle(object value, User user)
    {
        // Only angle brackets are removed, so the title cannot open a tag; other characters,
        // entities included, pass through. A null value throws on ToString.
        return value.ToString().Replace("<", "").Replace(">", "");
    }

    /// <summary>
    /// Replaces each prefix#name# or prefix#name@format# whose name equals dbname with value run
    /// through Format, and returns whether any replacement happened. With test set, s stays
    /// unchanged and the first match returns true. An empty prefix matches bare #name#, but skips
    /// one preceded by a datagrid, calendar, planner or chart qualifier of another component.
    /// </summary>
    public static bool Replace(ref string s, string prefix, string dbname, string value, string type, int index, bool test,
        System.Data.DataRow variables, User user)
    {
        int pos = 0;
        int pos2;
        int pos3, count;
        string name;
        string reformat;
        string indexkey;
        bool replaced = false;

        while (pos < s.Length && (pos = s.IndexOf(prefix + '#', pos)) != -1)
        {
            if ((pos2 = s.IndexOf('#', pos + prefix.Length + 1)) != -1) // hladanie ukoncovacieho #
            {
                if (prefix == "") // #nazov# alebo #nazov@reformat#
                {
                    count = 0;
                    // Walks back from the opening '#' until three '#' are counted. For
                    // "#datagrid3#.#name#" the opening '#' is at 12 and the walk stops at 0.
                    // indexkey becomes "#datagrid3#." and then "datagrid3"; with type DataGrid and
                    // index 2 this differs from "datagrid2", so the placeholder is skipped.
                    for (pos3 = pos; pos3 >= 0; pos3--)
                    {
                        if (s[pos3] == '#')
                        {
                            count++;
                            if (count == 3)
                                break;
                        }
                    }
                    if (count == 3 && pos - pos3 > 3)
                    {
                        indexkey = s.Substring(pos3, pos - pos3); // #datagrid12#.
                        if (indexkey.StartsWith("#") && indexkey.EndsWith("#."))
                        {
                            indexkey = indexkey.Substring(1, indexkey.Length - 3);
                            if (indexkey.StartsWith("datagrid") || indexkey.StartsWith("calendar") || indexkey.StartsWith("planner") || indexkey.StartsWith("chart"))
                            {
                                if (indexkey != type.ToLower() + index)
                                {
                                    pos++;
                                    continue;
                                }
                            }
                        }
                    }
                }

                // For prefix "#datagrid2#." and text "#datagrid2#.#due@d#", name is "due" and "d"
                // is kept as the format.
                name = s.Substring(pos + prefix.Length + 1, pos2 - pos - prefix.Length - 1); // z #FormDB:nazov# vytiahne nazov fieldu
                reformat = null;
                indexkey = null;
                if ((pos3 = name.IndexOf('@')) != -1) // #FormDB:nazov@F1# -> reformat #FormDB:nazov# alebo #FormTable:nazov@F1# -> reformat
                {
                    indexkey = name.Substring(pos3 + 1);
                    name = name.Substring(0, pos3);
                }
                // Names compare exactly, case included. A placeholder with another name is left in
                // place, and scanning resumes one character further.
                if (name == dbname) // nazov
                {
                    if (test)
                        return true;
                    reformat = Format(value, indexkey, variables, user);
                    replaced = true;
                }
                if (reformat != null) // nazov bol nalezeny, treba urobit nahradu
                {
                    // pos is set to the last inserted character, so the pos++ below resumes just
                    // after the inserted text and never rescans it. An empty result leaves pos on
                    // the text that followed.
                    s = s.Substring(0, pos) + reformat + s.Substring(pos2 + 1);
                    pos += reformat.Length - 1;
                }
            }
            pos++;
        }
        return replaced;
    }

    /// <summary>
    /// Each shared value is replaced twice: once with the component qualifier, such as
    /// #datagrid2#., and once with #*#. for forms or bare otherwise. identifiers is filled only
    /// when data is given.
    /// </summary>
    public static void Replace(ref string value, System.Data.DataTable data, System.Data.DataRow variables,
        string date1, string date2, string filters, string type, int index, User user, bool form, bool join)
    {
        Html.Replace(ref value, "#" + type.ToLower() + index + "#.", "date1", date1, type, index, false, variables, user);
        Html.Replace(ref value, form ? "#*#." : "", "date1", date1, type, index, false, variables, user);
        Html.Replace(ref value, "#" + type.ToLower() + index + "#.", "date2", date2, type, index, false, variables, user);
        Html.Replace(ref value, form ? "#*#." : "", "date2", date2, type, index, false, variables, user);
        // Filters are split at tab characters. A and B separated by a tab give f0 = A, f1 = B and
        // filters = "A, B"; an empty filters string still yields one empty f0.
        string[] filtersA = filters.Split(Convert.ToChar(9));
        for (int i = 0; i < filtersA.Length; i++)
        {
            Html.Replace(ref value, "#" + type.ToLower() + index + "#.", "f" + i, filtersA[i], type, index, false, variables, user);
            Html.Replace(ref value, form ? "#*#." : "", "f" + i, filtersA[i], type, index, false, variables, user);
        }
        Html.Replace(ref value, "#" + type.ToLower() + index + "#.", "filters", String.Join(", ", filtersA), type, index, false, variables, user);
        Html.Replace(ref value, form ? "#*#." : "", "filters", String.Join(", ", filtersA), type, index, false, variables, user);
        if (data != null)
        {
            string identifiers = PrintColumn.Identifiers(data); // #Username# alebo #datagrid2#.#Username#
            Html.Replace(ref value, "#" + type.ToLower() + index + "#.", "identifiers", identifiers, type, index, false, variables, user);
            Html.Replace(ref value, form ? "#*#." : "", "identifiers", identifiers, type, index, false, variables, user);
        }
    }

    /// <summary>
    /// A null format returns value untouched. Otherwise value, with tags stripped, must parse as a
    /// date, and any failure in parsing or formatting returns the original value through the empty
    /// catch.
    /// </summary>
    public static string Format(string value, string format, System.Data.DataRow variables, User user)
    {
        if (format != null)
        {
            try
            {
                DateTime dt = Parser.ToDateTime2(DravaTor.C.Html.RemoveTags(value));

                switch (format)
                {
                    case "dph1":
                        return DravaTor.Finance.DPH.ngdph("1", user.FormatDate(dt));

                    case "dph2":
                        return DravaTor.Finance.DPH.ngdph("2", user.FormatDate(dt));

                    case "w":
                        return Parser.ToWeek(dt).ToString();

                    case "ww":
                        return Parser.FormatInt32(Parser.ToWeek(dt)); // pre jednociferne cisla pridaj aj nulu (01, 02, atd.)

                    case "www":
                        return Parser.FormatWeek(dt);
                }

                // dph1 or dph2 followed by a name reads that column of variables and passes it
                // with the date to VAT.Rates. dph1 takes element 1 and dph2 takes element 0;
                // without a matching column, control falls through to date formatting.
                if (variables != null)
                {
                    if (format.StartsWith("dph1"))
                    {
                        string rateVariable1 = format.Substring(4);
                        if (variables.Table.Columns.Contains(rateVariable1))
                        {
                            return DravaTor.Finance.VAT.Rates(variables[rateVariable1].ToString(), dt)[1].ToString();
                        }
                    }
                    if (format.StartsWith("dph2"))
                    {
                        string rateVariable2 = format.Substring(4);
                        if (variables.Table.Columns.Contains(rateVariable2))
                        {
                            return DravaTor.Finance.VAT.Rates(variables[rateVariable2].ToString(), dt)[0].ToString();
                        }
                    }
                }
                // Any other text is a .NET date format applied in the user's culture; an empty
                // format means "D", the long date pattern.
                return dt.ToString(format == "" ? "D" : format, user.Culture);
            }
            catch
            {
            }
        }

        return value;
    }

    /// <summary>
    /// Looks from n for a placeholder qualified by formdbname, then by the component, then #*#.#
    /// for forms or any '#'. It returns the text from the nearest preceding "&lt;tr" to the end of
    /// the next "&lt;/tr&gt;", both matched without case, and sets n and length to its position and
    /// size. For "&lt;table&gt;&lt;tr&gt;&lt;td&gt;#name#&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;"
    /// without form: '#' is at 15, start is 7, end is 26, and length is 24, which covers the whole
    /// row. Returns null when no placeholder or enclosing row is found.
    /// </summary>
    private static string Tr(string html, string formdbname, bool form, string type, int index,
        ref int n, out int length)
    {
        length = 0;
        int pos = html.IndexOf("#" + formdbname + "#.#", n);
        if (pos == -1)
            pos = html.IndexOf("#" + type.ToLower() + index + "#.#", n);
        if (pos == -1)
            pos = form ? html.IndexOf("#*#.#", n) : html.IndexOf("#", n);

        if (pos != -1)
        {
            int start = html.Substring(0, pos).ToLower().LastIndexOf("<tr");
            int end = html.ToLower().IndexOf("</tr>", pos);
            if (start != -1 && end != -1)
                return html.Substring(n = start, length = end - start + 5);
        }

        return null;
    }

    /// <summary>
    /// Each template row that Tr finds is replaced by one filled copy per result row, and the scan
    /// continues after the copies. An empty result removes the template row.
    /// </summary>
    public static void DataGrid_To_HtmlTemplate(ref string html, QueryBuilder qb, string query,
        string date1, string date2, string filters, string type, int index,
        System.Data.DataRow variables, string xmlpath, User user, DbConnection conn, bool form)
    {
        // a teraz vlozit udaje do vypisu
        PrintColumn print = new PrintColumn(qb, query, type, index, xmlpath, user, conn);
        if (print.data != null)
        {
            // bude sa tu zvyraznovat hladany text? tak zisti z ake slova sa skada ak ide o fulltextove vyhladavanie
            string[] words = Search.FulltextWords(query);

            string tr;
            string name;
            int pos = 0;
            int length;
            while ((tr = Html.Tr(html, qb.FormInfo.DbName, form, type, index, ref pos, out length)) != null)
            {
                StringBuilder sb = new StringBuilder();
                foreach (DataRow row in print.data.Rows)
                {
                    string trs = HtmlTemplate.MaskHeight(tr);
                    if (print.columns != null)
                    {
                        foreach (DataRow rowt in print.columns.Rows)
                        {
                            // Columns are keyed by jdbname when the query has joins, otherwise by
                            // dbname. The substring test only spares needless Replace calls; the
                            // exact match is done in Replace.
                            if (trs.IndexOf(name = rowt[qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"].ToString()) != -1)
                            {
                                // def is written into print.columns itself, so it holds for every
                                // later row.
                                if (rowt["type"].ToString() == "Image")
                                    rowt["def"] = "111"; // vynutim si fotku v mensom rozliseni

                                string value = Parser2.FormatValue(row[name].ToString(), Parser2.GetInfo(qb.FormInfo, qb, row, rowt), rowt, true, null, user, conn);

                                // bude sa tu zvyraznovat hladany text?
                                if (words != null)
                                    value = SearchAnalyzer.FulltextResult(value, words);

                                // The form's table name, the component, and #*#. or bare are tried
                                // as qualifiers in turn.
                                Html.Replace(ref trs, "#" + qb.FormInfo.DbName + "#.", name, value, type, index, false, variables, user);
                                Html.Replace(ref trs, "#" + type.ToLower() + index + "#.", name, value, type, index, false, variables, user);
                                Html.Replace(ref trs, (form ? "#*#." : ""), name, value, type, index, false, variables, user);
                            }
                        }
                    }
                    // Placeholders still left are filled from the result columns by lower-cased
                    // name, using the simpler FormatValue.
                    foreach (DataColumn col in print.data.Columns)
                    {
                        if (trs.IndexOf(name = col.ColumnName.ToLower()) != -1)
                        {
                            string value = Parser2.FormatValue(row[name], user);

                            // bude sa tu zvyraznovat hladany text?
                            if (words != null)
                                value = SearchAnalyzer.FulltextResult(value, words);

                            Html.Replace(ref trs, "#" + type.ToLower() + index + "#.", name, value, type, index, false, variables, user);
                            Html.Replace(ref trs, "", name, value, type, index, false, variables, user);
                        }
                    }
                    sb.Append(trs);
                }
                // pos moves past the generated rows, so unfilled placeholders there are not taken
                // as the next template, which keeps the loop finite.
                html = html.Substring(0, pos) + sb.ToString() + html.Substring(pos + length);
                pos += sb.Length;
            }
        }
        // Runs even when no data came back, in which case identifiers is skipped. It uses
        // print.type and print.index rather than the arguments.
        Html.Replace(ref html, print.data, variables, date1, date2, filters, print.type, print.index, user, form, qb.Joins != null && qb.Joins.Count != 0);
        print.Dispose();
        print = null;
    }

    /// <summary>
    /// The first run of adjacent placeholder lines is repeated once per result row. Lines before
    /// and after are copied, and every line is written with CR LF.
    /// </summary>
    public static void DataGrid_To_TextTemplate(ref string text, QueryBuilder qb, string query,
        string date1, string date2, string filters, string type, int index,
        System.Data.DataRow variables, string xmlpath, User user, DbConnection conn, bool form)
    {
        // a teraz vlozit udaje do vypisu
        PrintColumn print = new PrintColumn(qb, query, type, index, xmlpath, user, conn);
        if (print.data != null)
        {
            StringBuilder out2 = new StringBuilder();
            string[] lines = text.Split('\n');
            int pos = Int32.MaxValue;
            int pos2 = Int32.MinValue;
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];

                // zistit ktore riadky ovplyvni #pole#
                if (form)
                {
                    if (line.IndexOf("#" + qb.FormInfo.DbName + "#.#") == -1 && line.IndexOf("#" + type.ToLower() + index + "#.#") == -1 && line.IndexOf("#*#.#") == -1)
                        continue;
                    if (i < pos)
                        pos = i;
                    if (i > pos2 && (pos2 == Int32.MinValue || i == pos2 + 1))
                        pos2 = i;
                    continue;
                }
                else if (!form)
                {
                    if (line.IndexOf("#") == -1)
                        continue;

                    if (print.columns != null)
                    {
                        foreach (DataRow row in print.columns.Rows)
                        {
                            // A line counts when it holds #name# or #name@ for a defined or result
                            // column; one hit is enough, hence the break.
                            if (line.IndexOf("#" + row[qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"] + "#") == -1)
                                if (line.IndexOf("#" + row[qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"] + "@") == -1)
                                    continue;
                            if (i < pos)
                                pos = i;
                            if (i > pos2 && (pos2 == Int32.MinValue || i == pos2 + 1))
                                pos2 = i;
                            break;
                        }
                    }

                    foreach (DataColumn col in print.data.Columns)
                    {
                        if (line.IndexOf("#" + col.ColumnName.ToLower() + "#") != -1 ||
                            line.IndexOf("#" + col.ColumnName.ToLower() + "@") != -1)
                        {
                            if (i < pos)
                                pos = i;
                            if (i > pos2 && (pos2 == Int32.MinValue || i == pos2 + 1))
                                pos2 = i;
                            break;
                        }
                    }
                }
            }

            string name;
            // With no matching line, text keeps its form, and only the shared values below are
            // filled.
            if (pos != Int32.MaxValue) // ak bol najdeny #pole#
            {
                int nr_of_lines = pos2 - pos + 1; // pocet riadkov na vypisanie = pocet synchronizovanych riadkov
                for (int i = 0; i < pos; i++)
                {
                    string line = lines[i];
                    // Splitting on LF leaves a CR on CR LF lines. It is dropped so each line ends
                    // in exactly one CR LF.
                    if (line.Length > 0 && line[line.Length - 1] == '\r') line = line.Substring(0, line.Length - 1);
                    out2.Append(line + "\r\n");
                }

                foreach (DataRow row in print.data.Rows)
                {
                    for (int k = 0; k < nr_of_lines; k++)
                    {
                        string line = lines[pos + k];
                        if (line.Length > 0 && line[line.Length - 1] == '\r') line = line.Substring(0, line.Length - 1);
                        if (print.columns != null)
                        {
                            foreach (DataRow rowt in print.columns.Rows)
                            {
                                if (line.IndexOf(name = rowt[qb.Joins == null || qb.Joins.Count == 0 ? "dbname" : "jdbname"].ToString()) != -1)
                                {
                                    if (rowt["type"].ToString() == "Image")
                                        rowt["def"] = "111"; // vynutim si fotku v mensom rozliseni
                                    string value = Parser2.FormatValue(row[name].ToString(), Parser2.GetInfo(qb.FormInfo, qb, row, rowt), rowt, false, null, user, conn);
                                    Html.Replace(ref line, "#" + qb.FormInfo.DbName + "#.", name, value, type, index, false, variables, user);
                                    Html.Replace(ref line, "#" + type.ToLower() + index + "#.", name, value, type, index, false, variables, user);
                                    Html.Replace(ref line, (form ? "#*#." : ""), name, value, type, index, false, variables, user);
                                }
                            }
                        }
                        foreach (DataColumn col in print.data.Columns)
                        {
                            if (line.IndexOf(name = col.ColumnName.ToLower()) != -1)
                            {
                                string value = Parser2.FormatValue(row[name], user);
                                Html.Replace(ref line, "#" + type.ToLower() + index + "#.", name, value, type, index, false, variables, user);
                                Html.Replace(ref line, "", name, value, type, index, false, variables, user);
                            }
                        }
                        out2.Append(line + "\r\n");
                    }
                }

                // vypisat aj zvysok textu
                for (int i = pos2 + 1; i < lines.Length; i++)
                {
                    string line = lines[i];
                    if (line.Length > 0 && line[line.Length - 1] == '\r') line = line.Substring(0, line.Length - 1);
                    // Text ending in a line break splits into a last empty element; skipping it
                    // avoids an extra blank line.
                    if (i == lines.Length - 1 && (line == "")) // posledny riadok ktory je prazdny nevypisuj
                        continue;
                    out2.Append(line + "\r\n");
                }
                text = out2.ToString();
            }
        }
        Html.Replace(ref text, print.data, variables, date1, date2, filters, print.type, print.index, user, form, qb.Joins != null && qb.Joins.Count != 0);
        print.Dispose();
        print = null;
    }

    /// <summary>
    /// Fills bare #name# placeholders from every column of variables. Type "" with index -1 makes
    /// Replace skip any placeholder qualified by a datagrid, calendar, planner or chart. Charts
    /// whose #name# appears become image tags sized from their file.
    /// </summary>
    public static void InsertValues(ref string html, System.Data.DataRow variables, System.Data.DataRow charts, User user)
    {
        if (variables != null)
        {
            for (int i = 0; i < variables.Table.Columns.Count; i++)
            {
                Html.Replace(ref html, "", variables.Table.Columns[i].ColumnName, variables[i].ToString(), "", -1, false, variables, user);
            }
        }

        if (charts != null)
        {
            for (int i = 0; i < charts.Table.Columns.Count; i++)
            {
                if (html.IndexOf("#" + charts.Table.Columns[i].ColumnName + "#") != -1)
                {
                    try
                    {
                        // The stored path is opened under Config.RootPath with backslashes, while
                        // src keeps it as is after "../". If the file cannot be loaded, the empty
                        // catch leaves the placeholder in place.
                        System.Drawing.Image chartImage = System.Drawing.Image.FromFile(System.Config.RootPath + charts[i].ToString().Replace("/", "\\"));
                        html = html.Replace("#" + charts.Table.Columns[i].ColumnName + "#", "<img src=\"../" + charts[i] + "\" style=\"position:absolute\" height=" + chartImage.Height + " width=" + chartImage.Width + ">");
                        chartImage.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns plain text. For each b, strong, i, em, u, sub or sup pair, it adds to array {tag
    /// index, start, length}, measured in the tag-free text. Line breaks come from br, closing p
    /// and hr tags, while the input's own CR LF pairs are dropped.
    /// </summary>
    public static string RemoveUnknownTags(string html, ref System.Collections.ArrayList array)
    {
        html = html.Replace("\r\n", "").Replace("&nbsp;", " ");
        html = html.Replace("<BR>", "\n").Replace("<br>", "\n");
        html = html.Replace("</P>", "\n").Replace("</p>", "\n");
        html = html.Replace("<HR>", "\n").Replace("<hr>", "\n");
        if (html.EndsWith("\n"))
            html = html.Substring(0, html.Length - 1);

        int pos;
        int pos2;
        string[] tags = { "b", "strong", "i", "em", "u", "sub", "sup" };
        for (pos = 0; pos < tags.Length; pos++)
        {
            // Kept tags hide behind the ngleft and ngright markers while RemoveTags strips the
            // rest, then come back lower-cased. Tags with attributes do not match and are
            // stripped.
            html = html.Replace("<" + tags[pos].ToUpper() + ">", "ngleft" + tags[pos] + "ngright").Replace("</" + tags[pos].ToUpper() + ">", "ngleft/" + tags[pos] + "ngright");
            html = html.Replace("<" + tags[pos] + ">", "ngleft" + tags[pos] + "ngright").Replace("</" + tags[pos] + ">", "ngleft/" + tags[pos] + "ngright");
        }

        html = DravaTor.C.Html.RemoveTags(html).Replace("ngleft", "<").Replace("ngright", ">");

        // Each tag type is measured on a copy with every other tag stripped. In x<b>yz</b>, <b> is
        // removed at 1 and the closing tag is then found at 3, so {0, 1, 2} points at yz. An
        // opening tag with no closing tag is removed without an entry.
        for (int i = 0; i < tags.Length; i++)
        {
            string html2 = DravaTor.C.Html.RemoveTags(html.Replace("<" + tags[i] + ">", "ngleft" + tags[i] + "ngright").Replace("</" + tags[i] + ">", "ngleft/" + tags[i] + "ngright")).Replace("ngleft", "<").Replace("ngright", ">");
            while ((pos = html2.IndexOf("<" + tags[i] + ">")) != -1)
            {
                html2 = html2.Remove(pos, 2 + tags[i].Length);
                pos2 = html2.IndexOf("</" + tags[i] + ">", pos);
                if (pos2 != -1)
                {
                    html2 = html2.Remove(pos2, 3 + tags[i].Length);
                    array.Add(new int[3] { i, pos, pos2 - pos });
                }
            }
        }

        return DravaTor.C.Html.RemoveTags(html);
    }

    /// <summary>
    /// The text kept on one line.
    /// </summary>
    public static string InNobr(string value)
    {
        return "<nobr>" + value + "</nobr>";
    }

    /// <summary>
    /// The text without its tags; entities stay as they are.
    /// </summary>
    public static string RemoveTags(string value)
    {
        // Removes each run from '<' to the next '>'; a '<' with no later '>' stays.
        return System.Text.RegularExpressions.Regex.Replace(value, "<[^>]*>", "");
    }

    /// <summary>
    /// The markup without what runs script or loads other documents: script and style elements
    /// with their content, frame, object, embed, applet, meta, link and base tags, on...
    /// event attributes and javascript: addresses. Text and other markup stay.
    /// </summary>
    public static string RemoveUnsafeTags(string value)
    {
        System.Text.RegularExpressions.RegexOptions o = System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline;
        // Paired script and style elements go first with their content; the backreference requires
        // a closing tag of the same name.
        value = System.Text.RegularExpressions.Regex.Replace(value, @"<(script|style)\b[^>]*>.*?</\1\s*>", "", o);
        value = System.Text.RegularExpressions.Regex.Replace(value, @"</?(script|style|iframe|frame|frameset|object|embed|applet|meta|link|base)\b[^>]*>", "", o);
        string before;
        // A match consumes the start of its tag, so each pass removes at most one event attribute
        // per tag, and repeating until nothing changes handles the rest. <img onload=a onerror=b>
        // needs two changing passes and a third to confirm.
        do
        {
            before = value;
            value = System.Text.RegularExpressions.Regex.Replace(value, @"(<[^>]*?)\s+on\w+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", "$1", o);
            value = System.Text.RegularExpressions.Regex.Replace(value, @"(<[^>]*?)javascript\s*:", "$1", o);
        }
        while (value != before);
        return value;
    }

    /// <summary>
    /// The text HTML-encoded.
    /// </summary>
    public static string Encode(string value)
    {
        return System.Web.HttpUtility.HtmlEncode(value);
    }

    /// <summary>
    /// Answers an AJAX request with the value alone and ends the response.
    /// </summary>
    public static void FlushAjaxContent(string value)
    {
        System.Web.HttpResponse response = System.Web.HttpContext.Current.Response;
        response.Clear();
        response.ContentType = "text/html";
        response.Write(value);
        // Response.End stops the page by aborting the request thread, so the caller's code after
        // this call does not run.
        response.End();
    }
    }
}
