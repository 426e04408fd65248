/*
 * Builds the HTML for a spacer column and holds that column's settings. The static helpers return
 * image markup whose paths start at Config.Dots2Root. Left and Right fall back to a one-cell table
 * styled by a CSS class when DomLib.IsIE56 is true. An instance loads its settings from
 * ColumnInfo's cache and writes them to "scolumns" through DataSaver. Row copies the same values
 * into a DataRow. Save saves the rights only after the row is written, because that write is what
 * yields the id they are stored under.
 */
using System.Data;

namespace DravaTor.C.Columns
{
	internal class Space
	{
		private int id;
		private int form;
		
		private bool system;

		private bool line;
		
		public static string HtmlTable(string className)
		{
			// The look of the table comes from the CSS class passed in, which is inserted as
			// given. The only cell holds a 1x1 image, so the cell is never empty.
			return "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" class=\"" + className + "\">" + 
				   "<tr><td><img src=\"" + global::System.Config.Dots2Root + "Images/1x1.gif\" width=\"1\" height=\"1\"></td></tr></table>";
		}

		public static string Left()
		{
			// The PNG has a width attribute of 100, but the inline style width:100% overrides it,
			// so the image stretches to fill its container.
			if (DomLib.IsIE56 == false)
			{
				return "<img src=\"" + global::System.Config.Dots2Root + "Images/Space_Left.png\" width=\"100\" height=\"16\" style=\"width: 100%\">";
			}
			else
			{
				return DravaTor.C.Columns.Space.HtmlTable("Space_Left");
			}
		}

		public static string Middle()
		{
			return "<img src=\"" + global::System.Config.Dots2Root + "Images/Space.gif\" width=\"1\" height=\"16\" style=\"width: 100%\">";
		}
		
		public static string Middle_Blank()
		{
			return "<img src=\"" + global::System.Config.Dots2Root + "Images/Space_Blank.gif\" width=\"1\" height=\"16\" style=\"width: 100%\">";

		}

		public static string Right()
		{
			if (DomLib.IsIE56 == false)
			{
				return "<img src=\"" + global::System.Config.Dots2Root + "Images/Space_Right.png\" width=\"100\" height=\"16\" style=\"width: 100%\">";
			}
			else
			{
				return DravaTor.C.Columns.Space.HtmlTable("Space_Right");
			}
		}

		public static string Right_White()
		{
			// In this branch the markup is the same as Right's. Only the fallback's CSS class
			// (Space_Right_White) differs.
			if (DomLib.IsIE56 == false)
			{
				return "<img src=\"" + global::System.Config.Dots2Root + "Images/Space_Right.png\" width=\"100\" height=\"16\" style=\"width: 100%\">";
			}
			else
			{
				return DravaTor.C.Columns.Space.HtmlTable("Space_Right_White");
			}
		}

		/// <summary>
		/// Puts a separator line into three literals: left end, middle and right end (as the line
		/// style 3 of the space control).
		/// </summary>
		public static void RegisterHTML(System.Web.UI.WebControls.Literal l1, System.Web.UI.WebControls.Literal l2, System.Web.UI.WebControls.Literal l3)
		{
			l1.Text = Left();
			l2.Text = Middle();
			l3.Text = Right();
		}

		// Default values
		int sortid = 1000;
		System.Collections.ArrayList rights = DravaTor.C.Rights.Default;

		public Space(int id, DbConnection conn)
		{
			// When id is 0, nothing is loaded: sortid stays 1000, the flags stay false and rights
			// keeps the Rights.Default value.
			if (id == 0) return;
			DataRow row = ColumnInfo.FromCache(id, conn);
			if (row != null)
			{
				this.id = id;
				this.system = Parser.ToBool(row["system"]);
				this.form = Parser.ToInt32(row["form"]);
				this.sortid = Parser.ToInt32(row["sortid"]);
				// The line flag is stored in the shared "def" column. Save and Row write it back
				// there as the text of line.ToString().
				this.line = Parser.ToBool(row["def"]);
			}
			// This runs for every nonzero id, even when the cache returns no row. In that case the
			// id field stays 0, but the rights still come from the given id.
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

		public bool Line
		{
			get { return line; }
			set { line = value; }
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
			saver.Add("type", "Space");
			saver.Add("def", line.ToString());
			saver.Add("visible", true.ToString());

			// The id returned by Execute replaces the stored one. The rights must be saved after
			// this, so they are keyed to that id.
			id = saver.Execute();

			DravaTor.C.Rights.Save_Column(id, rights, cmd);
			
			return id;
		}

		public DataRow Row(DataTable columns)
		{
			DataRow row = columns.NewRow();

			row["id"] = id;
			// Here system stays a bool, while Save writes it as text. The "def" and "visible"
			// values are strings in both places.
			row["system"] = system;
			row["form"] = form;
			row["sortid"] = sortid;
			row["type"] = "Space";
			row["def"] = line.ToString();
			row["visible"] = true.ToString();

			return row;
		}
	}
}
