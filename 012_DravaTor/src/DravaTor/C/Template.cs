using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web.UI;

namespace DravaTor.C
{
	/// <summary>
	/// Print templates (the files in the web root's Templates folder) and printing through them.
	///
	/// A print is described by a config DataSet: table "config", one row with the button's
	/// settings (CreateConfig) and, per grid of the page (InsertControls), the query, dates,
	/// filters, index and XML path under "vf&lt;id&gt;_..." (view fields) or "c&lt;id&gt;_..."
	/// (form columns); table "variables", one row with the script's variables A, B, ...
	/// (InsertVariables). Print fills the template: a record's values for #form#.#column# (and
	/// #*#.#column#) markers, the variables for #A# markers, the grids for #datagridN#. markers.
	/// </summary>
	class Template
	{
		public enum FlushType { Text }

		/// <summary>
		/// The names of the template files, sorted (the folder's own pages, Default.aspx and
		/// Print.aspx with their code, are no templates).
		/// </summary>
		public static ArrayList Get()
		{
			ArrayList list = new ArrayList();
			string dir = System.Config.RootPath + "Templates\\";
			if (Directory.Exists(dir))
				foreach (string file in Directory.GetFiles(dir))
					if (!file.EndsWith(".aspx") && !file.EndsWith(".aspx.cs"))
						list.Add(Path.GetFileName(file));
			list.Sort(StringComparer.OrdinalIgnoreCase);
			return list;
		}

		public static DataSet CreateConfig(string name, string template, int sheet, bool copyrows, bool alternatecolor, bool byvalues, bool sheets, int detail, bool pdf, bool email, int form)
		{
			DataSet config = new DataSet("config");
			DataTable t = config.Tables.Add("config");
			object[] values = new object[] { name, template, sheet, copyrows, alternatecolor, byvalues, sheets, detail, pdf, email, form };
			string[] names = new string[] { "name", "template", "sheet", "copyrows", "alternatecolor", "byvalues", "sheets", "detail", "pdf", "email", "form" };
			for (int i = 0; i < names.Length; i++)
				t.Columns.Add(names[i], values[i] == null ? typeof(string) : values[i].GetType());
			t.Rows.Add(values);
			return config;
		}

		/// <summary>
		/// The values of the script's variables, named A, B, ... as the script designer names them.
		/// </summary>
		public static void InsertVariables(DataSet config, Script script)
		{
			DataTable t = config.Tables.Add("variables");
			ScriptVariable.CopyToDataTable(script.variables, t, script.user);
		}

		private static void Add(DataRow row, string key, object value)
		{
			if (!row.Table.Columns.Contains(key)) row.Table.Columns.Add(key);
			row[key] = value == null ? "" : value.ToString();
		}

		private static void InsertControl(DataRow row, string prefix, int id, Control control, int index)
		{
			_DataGrid dg = control as _DataGrid;
			if (dg == null) return;
			Add(row, prefix + id + "_query", dg.Query);
			Add(row, prefix + id + "_date1", dg.Date1 == DateTime.MinValue ? "" : dg.Date1.ToString(Parser.DateFormat));
			Add(row, prefix + id + "_date2", dg.Date2 == DateTime.MinValue ? "" : dg.Date2.ToString(Parser.DateFormat));
			Add(row, prefix + id + "_filters", dg.Filters);
			Add(row, prefix + id + "_index", index);
			Add(row, prefix + id + "_xmlpath", "");
		}

		/// <summary>
		/// The state of the grids of a view page: each DataGrid gets its index among them (from 1).
		/// </summary>
		public static void InsertControls(DataSet config, ExtendedViewFieldInfo evi, System.Web.UI.Page page)
		{
			DataRow row = config.Tables["config"].Rows[0];
			int index = 0;
			for (int i = 0; i < evi.Count; i++)
				if (evi.Type(i) == "DataGrid")
					InsertControl(row, "vf", evi.ID(i), page.FindControl("C" + i), ++index);
		}

		public static void InsertControls(DataSet config, ExtendedColumnInfo eci, System.Web.UI.Page page)
		{
			DataRow row = config.Tables["config"].Rows[0];
			int index = 0;
			for (int i = 0; i < eci.Count; i++)
				if (eci.Type(i) == "DataGrid")
					InsertControl(row, "c", eci.ID(i), page.FindControl("C" + i), ++index);
		}

		/// <summary>
		/// The stored state of a grid ("" and 0 for a grid not stored).
		/// </summary>
		public static void GetQuery(string prefix, int id, out string query, out string date1, out string date2, out string filters, out int index, out string xmlpath, DataRow config)
		{
			string key = prefix + id + "_";
			query = Value(config, key + "query");
			date1 = Value(config, key + "date1");
			date2 = Value(config, key + "date2");
			filters = Value(config, key + "filters");
			index = Parser.ToInt32(Value(config, key + "index"));
			xmlpath = Value(config, key + "xmlpath");
		}

		private static string Value(DataRow row, string column)
		{
			return row != null && row.Table.Columns.Contains(column) ? row[column].ToString() : "";
		}

		private static DataRow Row(DataSet config, string table)
		{
			return config.Tables.Contains(table) && config.Tables[table].Rows.Count != 0 ? config.Tables[table].Rows[0] : null;
		}

		/// <summary>
		/// Fills the template into path (a copy of it, as an attachment is made) or into output (a
		/// file of the caller); an HTML template without either goes to the page. The record id of
		/// the form gives the values (the saver's when it is given), the view page its grids.
		/// Returns the name of the printed file.
		/// </summary>
		public static string Print(System.Web.UI.Page page, DataSet config, DataSaverSynchro dss, string path, ref string output, int viewpage, int form, int id, User user, DbConnection conn)
		{
			DataRow c = config.Tables["config"].Rows[0];
			string template = Value(c, "template");
			string source = path != null ? path : System.Config.RootPath + "Templates\\" + template;
			string target = path != null ? path : output;
			DataRow variables = Row(config, "variables");
			if (form == 0) form = Parser.ToInt32(Value(c, "form"));

			FormInfo fi = form != 0 ? new FormInfo(form, conn) : null;
			DataTable columns = fi != null ? ColumnInfo.Get(form, true, true, false, user, conn) : null;
			DataRow record = null;
			if (fi != null && id != 0)
			{
				if (dss == null) dss = new DataSaverSynchro(form, id, user, conn);
				if (dss.newdata != null && dss.newdata.Rows.Count != 0) record = dss.newdata.Rows[0];
			}

			string extension = Path.GetExtension(template).ToLower();
			if (extension == ".htm" || extension == ".html")
			{
				string html = Files.Read(source);
				if (record != null)
					foreach (DataColumn column in record.Table.Columns)
					{
						string value = Parser.ToString(record[column]);
						Html.Replace(ref html, "#" + fi.DbName + "#.", column.ColumnName, value, "", -1, false, variables, user);
						Html.Replace(ref html, "#*#.", column.ColumnName, value, "", -1, false, variables, user);
					}
				Html.InsertValues(ref html, variables, null, user);
				if (viewpage != 0)
				{
					DataTable viewfields = ViewFieldInfo.Get(viewpage, conn);
					foreach (DataRow vf in viewfields.Rows)
					{
						if (vf["type"].ToString() != "DataGrid") continue;
						string query, date1, date2, filters, xmlpath;
						int index;
						GetQuery("vf", (int)vf["id"], out query, out date1, out date2, out filters, out index, out xmlpath, c);
						if (query.Length == 0) continue;
						QueryBuilder qb = new QueryBuilder(Parser.ToInt32(vf["query"]), user, conn);
						Html.DataGrid_To_HtmlTemplate(ref html, qb, query, date1, date2, filters, "DataGrid", index, variables, xmlpath, user, conn, false);
						qb.Dispose();
					}
				}
				if (target == null)
					page.Response.Write(html);
				else
					Files.Write(target, html);
				return Path.GetFileName(template);
			}

			if (target == null)
			{
				target = output = Path.GetTempFileName();
				Temp.Add(target, conn);
			}
			if (source != target)
				File.Copy(source, target, true);

			if (extension == ".xls" || extension == ".xlsx")
			{
				Moduls.OfficeExcel excel = new Moduls.OfficeExcel(user, conn);
				int sheet = Parser.ToInt32(Value(c, "sheet"));
				excel.Open(target, sheet, sheet != 0);
				Moduls.OfficeExcel.Sheet first = (Moduls.OfficeExcel.Sheet)excel.sheets[0];
				if (record != null)
					excel.InsertValues(first, fi, null, columns, record, "", "", "", "", -1, variables, null);
				else if (viewpage != 0)
					excel.ViewPageDataGrids_To_Template(ViewFieldInfo.Get(viewpage, conn), 1, variables, null, Parser.ToBool(Value(c, "copyrows")), Parser.ToBool(Value(c, "alternatecolor")), Parser.ToBool(Value(c, "byvalues")), c);
				excel.Save(false);
				excel.Dispose();
			}
			else if (extension == ".doc" || extension == ".docx" || extension == ".rtf")
			{
				Moduls.Word word = new Moduls.Word(user, conn);
				word.Open(target);
				word.InsertValues(fi, null, columns, record, "", "", "", variables);
				word.Save(false);
			}
			return Path.GetFileName(template);
		}

		/// <summary>
		/// Sends a text as a file named filename (the extension given) to the browser.
		/// </summary>
		public static void Flush(System.Web.UI.Page page, DataSet config, FlushType type, string value, ref string password, string extension, string filename, bool attachment, int id, string url, User user, DbConnection conn, DataSaverSynchro dss)
		{
			string path = Path.ChangeExtension(Path.GetTempFileName(), extension);
			Files.Write(path, value);
			Attachment.Flush(page, path, filename, conn);
		}
	}
}
