/*
 * Holds a form's rich-text block: its text, kept in the val column, plus position, system flag and
 * rights. It loads these from the cached column row and saves them to scolumns without any
 * database name or database column.
 */
using System.Collections;
using System.Data;

namespace DravaTor
{
namespace C
{
namespace Columns
{
	#region RichText
	internal class RichText
	{
		private int id = 0;
		private int form = 0;
		private bool system = false;
		private int sortid = 1000;

		private string text = "";

		private ArrayList rights = C.Rights.Default;

		/// <summary>
		/// An id of 0 skips loading and keeps the defaults. A missing cache row leaves id at 0
		/// while rights are still loaded for the given id.
		/// </summary>
		public RichText(int id, DbConnection conn)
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

				this.text = row["val"].ToString();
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
		public string Text
		{
			get {return this.text;}
			set {this.text = value;}
		}
		public ArrayList Rights
		{
			get {return this.rights;}
			set {this.rights = value;}
		}

		public int Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("scolumns", this.id, cmd);
			ds.Add("system", this.system.ToString());
			ds.Add("form", this.form);
			ds.Add("sortid", this.sortid);
			ds.Add("type", "RichText");
			ds.Add("val", this.text);
			// visible is always stored as True, since this type has no visibility setting.
			ds.Add("visible", true.ToString());

			// The returned id replaces id before the rights are saved under it.
			this.id = ds.Execute();

			C.Rights.Save_Column(this.id, this.rights, cmd);

			return this.id;
		}
	}
	#endregion RichText
}
}
}
