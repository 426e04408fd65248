/*
 * Defines a tab column, which marks where a tab starts or ends. The constructor loads the settings
 * from ColumnInfo's cache: the caption comes from "def" and the style from "default_type". Save
 * writes these values to "scolumns", takes the id returned by the write, and then stores the
 * rights under that id. Row builds a DataRow with the same values.
 */
using System.Data;

namespace DravaTor.C.Columns
{
	internal class Tab
	{
		/// <summary>
		/// These two values are what Style holds and what is stored in the "default_type" column.
		/// </summary>
		public const int Style_StartTab = 0;
		public const int Style_FinishTab = 1;

		private int id;
		private int form;
		
		private bool system;
		
		private int sortid = 1000;
		private int style = DravaTor.C.Columns.Tab.Style_StartTab;
		private string text = "";
		
		private System.Collections.ArrayList rights = DravaTor.C.Rights.Default;

		public Tab(int id, DbConnection conn)
		{
			if (id == 0) return;
			DataRow row = ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);
				this.text = row["def"].ToString();
				// Any integer is accepted here, and nothing limits it to Style_StartTab or
				// Style_FinishTab.
				this.style = Parser.ToInt32(row["default_type"]);
			}		
			this.rights = ColumnInfo.LoadRights(id, conn);
		}

		public int ID
		{
			get { return id; }
			set { id = value; }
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

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public int Style
		{
			get { return style; }
			set { style = value; }
		}

		public System.Collections.ArrayList Rights
		{
			get { return rights; }
			set { rights = value; }
		}

		public int Save(DbCommand cmd)
		{
			DataSaver saver = new DataSaver("scolumns", id, cmd);
			
			saver.Add("system", system.ToString());
			saver.Add("form", form);
			saver.Add("sortid", sortid);
			saver.Add("type", "Tab");
			saver.Add("def", text);
			saver.Add("default_type", style);
			saver.Add("visible", true.ToString());

			// The rights must be saved after this line, because the id can change here when the
			// row is first inserted.
			id = saver.Execute();

			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			
			return id;

		}

		public DataRow Row(DataTable columns)
		{
			DataRow row = columns.NewRow();

			row["id"] = id;
			row["system"] = system;
			row["form"] = form;
			row["sortid"] = sortid;
			row["type"] = "Tab";
			row["def"] = text;
			row["default_type"] = style;
			row["visible"] = true.ToString();

			return row;
		}
	}
}
