/*
 * Holds the settings of a multi-line text input column, loaded from ColumnInfo's cache and saved
 * to "scolumns". Several comment settings are kept in columns with unrelated names ("texttype",
 * "hidefooter", "filtergroup", "symbol"), so the constructor and Save must keep the same mapping.
 * Setting NewDbName queues rename work in onsave, which Save runs before it writes the row. When
 * no database name is known, Save derives a unique one from the translated display name. After the
 * write it creates the matching physical column, and then it stores the rights.
 */
using System;
using System.Data;

namespace DravaTor.C.Columns
{
	internal class TextArea
	{
		private int id;
		private int form;
		
		private bool system;
		private bool systemname;
		private bool snaptoprevious;

		/// <summary>
		/// Stays null only when nothing was loaded. A loaded row always yields a string, because a
		/// DBNull value turns into "". That null is what makes Save generate a name and create the
		/// column.
		/// </summary>
		private string dbname;

		/// <summary>
		/// Null until NewDbName is first set. It collects the pending work that Save runs first.
		/// </summary>
		private MultipleDataSaver onsave;

		private int commentauthor;
		private int commentbutton;
		private bool requiredField;
		private bool readOnly;
		private bool hidden;
		private bool comment;

		private int defaultType;
		private int query;
		private bool useEver;
		
		private int helpType;
		private int helpQuery;
		private bool showFilter;

		private int sortid = 1000;
		
		private string name = "";
		private string name2 = "";
		private string width = "400";
		private string width2 = "";
		private string commentsortorder = "ASC";
		private string commenttext = "";
		private int rows = 5;
		private string def = "";
		
		private string onblur = "";
		private string onchange = "";
		private string onclick = "";
		private string onfocus = "";
		
		private string helpText = "";
		private string buttonTitle = "";
		private string buttonOnClick = "";
		private string buttonWidth = "";
		
		private System.Collections.ArrayList rights = DravaTor.C.Rights.Default;
		private bool visible = true;
		private string pickerToolTip = "";
		
		public TextArea(int id, DbConnection conn)
		{
			if (id == 0) return;
			DataRow row = ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);
				this.name = row["name"].ToString();
				this.name2 = row["name2"].ToString();
				this.dbname = row["dbname"].ToString();
				this.width = row["width"].ToString();
				this.width2 = row["width2"].ToString();
				this.rows = Parser.ToInt32(row["rows"]);
				this.requiredField = Parser.ToBool(row["requiredfield"]);
				this.readOnly = Parser.ToBool(row["readonly"]);
				this.hidden = Parser.ToBool(row["hidden"]);
				this.snaptoprevious = Parser.ToBool(row["snaptoprevious"]);
				this.comment = Parser.ToBool(row["comment"]);
				this.commentauthor = Parser.ToInt32(row["texttype"]);
				// An empty stored value falls back to "ASC", matching the field's initial value.
				this.commentsortorder = row["hidefooter"].ToString();
				if (this.commentsortorder == "") this.commentsortorder = "ASC";
				this.commentbutton = Parser.ToInt32(row["filtergroup"]);
				this.commenttext = row["symbol"].ToString();
				this.defaultType = Parser.ToInt32(row["default_type"]);
				this.def = row["def"].ToString();
				this.query = Parser.ToInt32(row["query"]);
				this.useEver = Parser.ToBool(row["default_useever"]);
				this.onblur = row["onblur"].ToString();
				this.onchange = row["onchange"].ToString();
				this.onclick = row["onclick"].ToString();
				this.onfocus = row["onfocus"].ToString();
				this.helpType = Parser.ToInt32(row["help_type"]);
				this.helpText = row["help_text"].ToString();
				this.helpQuery = Parser.ToInt32(row["helpquery"]);
				this.buttonTitle = row["button_title"].ToString();
				this.buttonOnClick = row["button_onclick"].ToString();
				this.buttonWidth = row["button_width"].ToString();
				this.showFilter = Parser.ToBool(row["showfilter"]);
				this.visible = Parser.ToBool(row["visible"]);
				this.pickerToolTip = row["pickertooltip"].ToString();
			}
			this.rights = ColumnInfo.LoadRights(id, conn);
		}

		/// <summary>
		/// Read-only here. Only Save changes id, taking the value from DataSaver.Execute.
		/// </summary>
		public int ID
		{
			get { return id; }
		}
		
		public int Form
		{
			set { form = value; }
		}
		
		public int SortID
		{
			get { return sortid; }
			set { sortid = value; }
		}

		public bool System
		{
			get { return system; }
			set { system = value; }
		}

		public bool SystemName
		{
			// Write-only. Save passes its negation to DbColumn.UniqueName when it generates a
			// name.
			set { systemname = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Name2
		{
			get { return name2; }
			set { name2 = value; }
		}

		public string DbName
		{
			get { return dbname; }
			set { dbname = value; }
		}

		public string NewDbName
		{
			set 
			{
				if (onsave == null) onsave = new MultipleDataSaver();
				// dbname and the script fields are passed by ref, so this call can change them on
				// this object. id and form are read at call time, so Form must be set before
				// NewDbName.
				ColumnInfo.SetNewDbName(id, "TextArea", null, false, form, ref dbname, value, ref onblur, ref onchange, ref onclick, ref onfocus, ref buttonOnClick, onsave, null);
			}
		}
		
		public string Width
		{
			get { return width; }
			set { width = value; }
		}

		public string Width2
		{
			get { return width2; }
			set { width2 = value; }
		}

		public int Rows
		{
			get { return rows; }
			set { rows = value; }
		}

		public bool RequiredField
		{
			get { return requiredField; }
			set { requiredField = value; }
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; }
		}

		public bool Hidden
		{
			get { return hidden; }
			set { hidden = value; }
		}

		public bool Comment
		{
			get { return comment; }
			set { comment = value; }
		}

		public int CommentAuthor
		{
			get { return commentauthor; }
			set { commentauthor = value; }
		}

		public string CommentSortOrder
		{
			get { return commentsortorder; }
			set { commentsortorder = value; }
		}

		public int CommentButton
		{
			get { return commentbutton; }
			set { commentbutton = value; }
		}

		public string CommentText
		{
			get { return commenttext; }
			set { commenttext = value; }
		}

		
		public bool SnapToPrevious
		{
			get { return snaptoprevious; }
			set { snaptoprevious = value; }
		}

		public int DefaultType
		{
			get { return defaultType; }
			set { defaultType = value; }
		}

		public string Default
		{
			get { return def; }
			set { def = value; }
		}


		public int Query
		{
			get { return query; }
			set { query = value; }
		}


		public bool UseEver
		{
			get { return useEver; }
			set { useEver = value; }
		}

		public string OnBlur
		{
			get { return onblur; }
			set { onblur = value; }
		}

		public string OnChange
		{
			get { return onchange; }
			set { onchange = value; }
		}

		public string OnClick
		{
			get { return onclick; }
			set { onclick = value; }
		}

		public string OnFocus
		{
			get { return onfocus; }
			set { onfocus = value; }
		}



		public int HelpType
		{
			get { return helpType; }
			set { helpType = value; }
		}

		public string HelpText
		{
			get { return helpText; }
			set { helpText = value; }
		}

		public int HelpQuery
		{
			get { return helpQuery; }
			set { helpQuery = value; }
		}

		public string ButtonTitle
		{
			get { return buttonTitle; }
			set { buttonTitle = value; }
		}
			
		public string ButtonOnClick
		{
			get { return buttonOnClick; }
			set { buttonOnClick = value; }
		}

		public string ButtonWidth
		{
			get { return buttonWidth; }
			set { buttonWidth = value; }
		}		
		
		public bool ShowFilter
		{
			get { return showFilter; }
			set { showFilter = value; }
		}

		public System.Collections.ArrayList Rights
		{
			get { return rights; }
			set { rights = value; }
		}

		public bool Visible
		{
			get { return visible; }
			set { visible = value; }
		}

		public string PickerToolTip
		{
			get { return pickerToolTip; }
			set { pickerToolTip = value; }
		}

		public int Save(string language, DbCommand cmd)
		{
			// Queued rename work runs before the column row itself is written.
			if (onsave != null) onsave.Execute(cmd);
			
			// This local shadows the field form, so the code below uses this.form for the form id.
			FormInfo form = null;

			DataSaver saver = new DataSaver("scolumns", id, cmd);
			
			saver.Add("system", system.ToString());
			saver.Add("form", this.form);
			saver.Add("sortid", sortid);
			saver.Add("type", "TextArea");
			saver.Add("name", name);
			saver.Add("name2", name2);

			if (dbname == null) 
			{
				form = new FormInfo(this.form, null); // Load current page and take the table name
				// The assignment inside the argument also stores the generated name in the dbname
				// field. That stored name is the one later passed to ColumnInfo.Create.
				saver.Add("dbname", dbname = DbColumn.UniqueName(global::DravaTor.DravaTorDictionary.Translate(name, language), form.DbName, systemname == false, cmd));
			}
			else
			{
				saver.Add("dbname", dbname);
			}	
			// An empty width is stored as NULL, and any other width is stored as its text.
			if (width == "") saver.Add("width", DBNull.Value);
			else saver.Add("width", width);

			// This local shadows the field. For example, "250" is stored as 250, while "0" gives 0
			// and is stored as NULL.
			int width2 = Parser.ToInt32(this.width2);

			if (width2 == 0) saver.Add("width2", DBNull.Value);
			else saver.Add("width2", width2);
			

			saver.Add("rows", rows);
			saver.Add("requiredfield", requiredField.ToString());
			saver.Add("readonly", readOnly.ToString());
			saver.Add("hidden", hidden.ToString());
			saver.Add("snaptoprevious", snaptoprevious.ToString());
			saver.Add("comment", comment.ToString());
			
			saver.Add("texttype", commentauthor);
			
			saver.Add("hidefooter", commentsortorder);
			saver.Add("filtergroup", commentbutton);
			saver.Add("symbol", commenttext);

			saver.Add("default_type", defaultType);
			saver.Add("def", def);
			saver.Add("query", query);
			saver.Add("default_useever", useEver.ToString());
			
			saver.Add("onblur", onblur);
			saver.Add("onchange", onchange);
			saver.Add("onclick", onclick);
			saver.Add("onfocus", onfocus);
			
			saver.Add("help_type", helpType);
			saver.Add("help_text", helpText);
			saver.Add("helpquery", helpQuery);
			
			saver.Add("button_title", buttonTitle);
			saver.Add("button_onclick", buttonOnClick);
			// Like width, an empty button width becomes NULL.
			if (buttonWidth == "") saver.Add("button_width", DBNull.Value);
			else saver.Add("button_width", buttonWidth);
			
			saver.Add("showfilter", showFilter.ToString());
			saver.Add("visible", visible.ToString());
			saver.Add("pickertooltip", pickerToolTip);

			id = saver.Execute();

			// form is non-null only when a name was generated above. In that case the physical
			// column is created in the form's table under the new id and name, using its own saver
			// that runs at once.
			if (form != null) 
			{
				MultipleDataSaver saver2 = new MultipleDataSaver();
				ColumnInfo.Create(form.ID, form.DbName, id, this.dbname, DbType.Get("TextArea", null, 0, cmd.Driver), false, null, cmd, saver2);
				saver2.Execute(cmd);
			}
			
			// The rights are saved last, under the id returned by Execute.
			DravaTor.C.Rights.Save_Column(id, rights, cmd);

			return id;
		}
	}
}
