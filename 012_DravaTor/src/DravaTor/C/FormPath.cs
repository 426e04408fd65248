/*
 * Builds links to Form.aspx and manages the "path" query parameter, a semicolon-separated stack of
 * form;record pairs. Next pushes a pair onto the current path, and Back pops the last pair and
 * returns what remains. App group, view page and picker values from the current query string are
 * carried into new links.
 */
using System;
using DravaTor;

namespace DravaTor.C
{
	/// <summary>
	/// Path between forms
	/// </summary>
	internal class FormPath
	{
		/// <summary>
		/// Url to form page
		/// </summary>
		public static String Url(object form, object id)
		{
            System.Text.StringBuilder url = new System.Text.StringBuilder();
			url.Append("Form.aspx?form=" );
			url.Append(form);
            // A record id of "0" is left out of the link.
            if (id.ToString() != "0") { url.Append("&id="); url.Append(id); }
            int cc = C.QS.AppGroup;
            if (cc != 0) { url.Append("&appgroup="); url.Append(cc); }
            cc = C.QS.ViewPage;
            if (cc != 0) { url.Append("&viewpage="); url.Append(cc); }

            // Picker context carries over only when a picker parameter is present; id3 and pid3
            // are copied with it.
            if (System.Config.QueryString("picker") != null)
            {
                url.Append("&picker="); url.Append(System.Config.QueryString("picker"));
                url.Append("&id3="); url.Append(System.Config.QueryString("id3"));
                url.Append("&pid3="); url.Append(System.Config.QueryString("pid3"));
            }

            return url.ToString();
		}

		/// <summary>
		/// Creates new path
		/// </summary>
		public static String Next(int form, object id)
		{
            string qs = Parser.ToString(System.Config.QueryString("path"));
            System.Text.StringBuilder url = new System.Text.StringBuilder();
			url.Append("&path=" );
			url.Append(qs);
            // Example: path "3;15" and Next(7, 22) give "&path=3;15;7;22"; an empty path gives
            // "&path=7;22".
            if (qs.Length != 0) url.Append(";");
			url.Append(form);
			url.Append(";" );
			url.Append(id);
            return url.ToString();
        }

		/// <summary>
		/// Gets form and record ID from previous path
		/// </summary>
		public static String Back(out int pform, out int pid, DbConnection conn)
		{
            if (Parser.ToString(System.Config.QueryString("path")) == "")
            {
                pform = pid = 0;
                return "";
            }

		    string[] p = System.Config.QueryString("path").Split(';');
            
            pform = Parser.ToInt32(p[p.Length - 2]);
            // The last two entries are the previous form and record; the record id goes through
            // Data.IdAfterSynchro for that form.
            pid = Data.IdAfterSynchro(Parser.ToInt32(p[p.Length - 1]), pform, conn);

            if (p.Length == 2)
                return "";
            
            // Example: "3;15;7;22" sets pform 7, takes pid from 22 and returns "3;15".
            string[] p2 = new string[p.Length - 2];
            for (int a = 0; a < p2.Length; a++)
                p2[a] = p[a];
            
            return String.Join(";", p2);
        }
    }
}
