/*
 * Holds the settings of a form's rich-text editor field, loads them from the cached column row and
 * saves them to scolumns. The constructor goes through the Width and Height setters, so loaded
 * sizes are clamped like edited ones. The comment options are stored in the texttype, hidefooter,
 * filtergroup and symbol columns. NewDbName queues work in a MultipleDataSaver that Save runs
 * first. Save creates a database column, without an index, only when it had to generate a database
 * name. Row copies the settings into a caller's DataRow.
 */
using System;
using System.Collections;
using System.Data;

namespace DravaTor
{
namespace C
{
namespace Columns
{
	#region RichTextBox
	internal class RichTextBox
	{
		/// <summary>
		/// The default types an editor field offers (the numbers of the text box's list: none 0,
		/// query 5).
		/// </summary>
		public enum DefaultTypeEnum
		{
			No = 0,
			Query = 5
		}

		private int id = 0;
		private int form = 0;
		private bool system = false;
		private int sortid = 1000;

		private string name = "";
		private string name2 = "";
		private bool systemname = false;
		private string dbname = null;
		/// <summary>
		/// 470 is also the lowest width the Width setter allows, and 50 the lowest height Height
		/// allows.
		/// </summary>
		private int width = 470;
		private string width2 = "";
		private int height = 200;
		private bool requiredField = false;
		private bool readOnly = false;
		private string onblur = "";
		private string onchange = "";
		private string onclick = "";
		private string onfocus = "";
		private bool snaptoprevious = false;
		/// <summary>
		/// The comment settings map to scolumns as follows: commentauthor to texttype,
		/// commentsortorder to hidefooter, commentbutton to filtergroup, and commenttext to symbol.
		/// </summary>
		private bool comment = false;
		private int commentauthor = 3;
		private string commentsortorder = "ASC";
		private int commentbutton = 0;
		private string commenttext = "";
		private string def = "";
		private string helpText = "";
		private string buttonOnClick = "";
		private ArrayList rights = C.Rights.Default;

		/// <summary>
		/// Created lazily by the NewDbName setter; Save executes it before writing the row.
		/// </summary>
		private MultipleDataSaver onsave = null;

		private int defaultType = 0;
		private int query = 0;
		private bool useEver = false;
		private int helpType = 0;
		private int helpQuery = 0;
		private bool showFilter = false;

		private bool visible = true;

		/// <summary>
		/// An id of 0 keeps the defaults. A missing cache row leaves id at 0, but rights are still
		/// loaded for the given id.
		/// </summary>
		public RichTextBox(int id, DbConnection conn)
		{
			if (id == 0)
				return;

			DataRow row = C.ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);

				this.name = row["name"].ToString();
				this.name2 = row["name2"].ToString();
				this.dbname = row["dbname"].ToString();
				// Uses the property, not the field, so a stored 300 becomes 470 while 600 stays
				// 600.
				this.Width = Parser.ToInt32(row["width"]);
				this.width2 = row["width2"].ToString();
				// Uses the property as well, so a stored height of 20 becomes 50.
				this.Height = Parser.ToInt32(row["height"]);
				this.requiredField = Parser.ToBool(row["requiredfield"]);
				this.readOnly = Parser.ToBool(row["readonly"]);
				this.snaptoprevious = Parser.ToBool(row["snaptoprevious"]);
				this.comment = Parser.ToBool(row["comment"]);
				this.commentauthor = Parser.ToInt32(row["texttype"]);
				this.commentsortorder = row["hidefooter"].ToString();
				// An empty stored sort order falls back to the same "ASC" the field starts with.
				if (this.commentsortorder == "")
					this.commentsortorder = "ASC";
				this.commentbutton = Parser.ToInt32(row["filtergroup"]);
				this.commenttext = row["symbol"].ToString();
				this.defaultType = Parser.ToInt32(row["default_type"]);
				this.def = row["def"].ToString();
				this.query = Parser.ToInt32(row["query"]);
				this.useEver = Parser.ToBool(row["default_useever"]);
				this.helpType = Parser.ToInt32(row["help_type"]);
				this.helpText = row["help_text"].ToString();
				this.helpQuery = Parser.ToInt32(row["helpquery"]);
				this.showFilter = Parser.ToBool(row["showfilter"]);
				this.visible = Parser.ToBool(row["visible"]);
			}
			this.rights = C.ColumnInfo.LoadRights(id, conn);
		}

		public int ID
		{
			get {return this.id;}
		}
		public int Form
		{
			set {this.form = value;}
		}
		public int SortID
		{
			get {return this.sortid;}
			set {this.sortid = value;}
		}
		public bool System
		{
			get {return this.system;}
			set {this.system = value;}
		}
		public bool SystemName
		{
			set {this.systemname = value;}
		}
		public string Name
		{
			get {return this.name;}
			set {this.name = value;}
		}
		public string Name2
		{
			get {return this.name2;}
			set {this.name2 = value;}
		}
		public string DbName
		{
			get {return this.dbname;}
			set {this.dbname = value;}
		}
		public string NewDbName
		{
			set {
				if (this.onsave == null)
					this.onsave = new MultipleDataSaver();
				// Passes false for the index flag, since this type has no index settings.
				C.ColumnInfo.SetNewDbName(this.id, "RichTextBox", null, false, this.form, ref this.dbname, value, ref this.onblur, ref this.onchange, ref this.onclick, ref this.onfocus, ref this.buttonOnClick, this.onsave, null);
			}
		}
		public int Width
		{
			get {return this.width;}
			// Raises anything below the minimum; for example, 300 becomes 470.
			set {this.width = (value < 470) ? 470 : value;}
		}
		public string Width2
		{
			get {return this.width2;}
			set {this.width2 = value;}
		}
		public int Height
		{
			get {return this.height;}
			// Raises anything below the minimum; for example, 20 becomes 50.
			set {this.height = (value < 50) ? 50 : value;}
		}
		public bool RequiredField
		{
			get {return this.requiredField;}
			set {this.requiredField = value;}
		}
		public bool ReadOnly
		{
			get {return this.readOnly;}
			set {this.readOnly = value;}
		}
		public bool Comment
		{
			get {return this.comment;}
			set {this.comment = value;}
		}
		public int CommentAuthor
		{
			get {return this.commentauthor;}
			set {this.commentauthor = value;}
		}
		public string CommentSortOrder
		{
			get {return this.commentsortorder;}
			set {this.commentsortorder = value;}
		}
		public int CommentButton
		{
			get {return this.commentbutton;}
			set {this.commentbutton = value;}
		}
		public string CommentText
		{
			get {return this.commenttext;}
			set {this.commenttext = value;}
		}
		public bool SnapToPrevious
		{
			get {return this.snaptoprevious;}
			set {this.snaptoprevious = value;}
		}
		public int DefaultType
		{
			get {return this.defaultType;}
			set {this.defaultType = value;}
		}
		public string Default
		{
			get {return this.def;}
			set {this.def = value;}
		}
		public int Query
		{
			get {return this.query;}
			set {this.query = value;}
		}
		public bool UseEver
		{
			get {return this.useEver;}
			set {this.useEver = value;}
		}
		public int HelpType
		{
			get {return this.helpType;}
			set {this.helpType = value;}
		}
		public string HelpText
		{
			get {return this.helpText;}
			set {this.helpText = value;}
		}
		public int HelpQuery
		{
			get {return this.helpQuery;}
			set {this.helpQuery = value;}
		}
		public bool ShowFilter
		{
			get {return this.showFilter;}
			set {this.showFilter = value;}
		}
		public ArrayList Rights
		{
			get {return this.rights;}
			set {this.rights = value;}
		}
		public bool Visible
		{
			get {return this.visible;}
			set {this.visible = value;}
		}

		public int Save(string language, DbCommand cmd)
		{
			// Queued rename work runs on the same command before the settings row is written.
			if (this.onsave != null)
				this.onsave.Execute(cmd);

			C.FormInfo fi = null;

			DataSaver ds = new DataSaver("scolumns", this.id, cmd);
			ds.Add("system", this.system.ToString());
			ds.Add("form", this.form);
			ds.Add("sortid", this.sortid);
			ds.Add("type", "RichTextBox");
			ds.Add("name", this.name);
			ds.Add("name2", this.name2);
			// With no database name, the translated display name is made unique against the form's
			// table name and kept in dbname. fi becomes non-null so the column is created below.
			if (this.dbname == null)
			{
				fi = new C.FormInfo(this.form, null);
				ds.Add("dbname", this.dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(this.name, language), fi.DbName, !this.systemname, cmd));
			}
			else
			{
				ds.Add("dbname", this.dbname);
			}
			ds.Add("width", this.width);

			// width2 is stored as a number; when it converts to 0 the column gets NULL, so "0"
			// becomes NULL and "80" becomes 80.
			int width2 = Parser.ToInt32(this.width2);
			if (width2 == 0)
				ds.Add("width2", DBNull.Value);
			else
				ds.Add("width2", width2);

			ds.Add("height", this.height);
			ds.Add("requiredfield", this.requiredField.ToString());
			ds.Add("readonly", this.readOnly.ToString());
			ds.Add("snaptoprevious", this.snaptoprevious.ToString());
			ds.Add("comment", this.comment.ToString());
			ds.Add("texttype", this.commentauthor);
			ds.Add("hidefooter", this.commentsortorder);
			ds.Add("filtergroup", this.commentbutton);
			ds.Add("symbol", this.commenttext);
			ds.Add("default_type", this.defaultType);
			ds.Add("def", this.def);
			ds.Add("query", this.query);
			ds.Add("default_useever", this.useEver.ToString());
			ds.Add("help_type", this.helpType);
			ds.Add("help_text", this.helpText);
			ds.Add("helpquery", this.helpQuery);
			ds.Add("showfilter", this.showFilter.ToString());
			ds.Add("visible", this.visible.ToString());

			this.id = ds.Execute();

			// Only a newly named column gets a database column. Its type comes from DbType.Get for
			// "RichTextBox" with length 0, and it has no index.
			if (fi != null)
			{
				MultipleDataSaver mds = new MultipleDataSaver();
				C.ColumnInfo.Create(fi.ID, fi.DbName, this.id, this.dbname, DbType.Get("RichTextBox", null, 0, cmd.Driver), false, null, cmd, mds);
				mds.Execute(cmd);
			}

			C.Rights.Save_Column(this.id, this.rights, cmd);

			return this.id;
		}
		/// <summary>
		/// Builds a row with the values Save writes but does no database work; width2 goes in as
		/// the raw string.
		/// </summary>
		public DataRow Row(DataTable columns)
		{
			DataRow row = columns.NewRow();

			row["id"] = this.id;
			row["system"] = this.system.ToString();
			row["form"] = this.form;
			row["sortid"] = this.sortid;
			row["type"] = "RichTextBox";
			row["name"] = this.name;
			row["name2"] = this.name2;
			row["dbname"] = this.dbname;
			row["width"] = this.width;
			if (this.width2 == "")
				row["width2"] = DBNull.Value;
			else
				row["width2"] = this.width2;
			row["height"] = this.height;
			row["requiredfield"] = this.requiredField.ToString();
			row["readonly"] = this.readOnly.ToString();
			row["snaptoprevious"] = this.snaptoprevious.ToString();
			row["comment"] = this.comment.ToString();
			row["texttype"] = this.commentauthor;
			row["hidefooter"] = this.commentsortorder;
			row["filtergroup"] = this.commentbutton;
			row["symbol"] = this.commenttext;
			row["default_type"] = this.defaultType;
			row["def"] = this.def;
			row["query"] = this.query;
			row["default_useever"] = this.useEver.ToString();
			row["help_type"] = this.helpType;
			row["help_text"] = this.helpText;
			row["helpquery"] = this.helpQuery;
			row["showfilter"] = this.showFilter.ToString();
			row["visible"] = this.visible.ToString();

			return row;
		}
	}
	#endregion RichTextBox
}
}
}
