/*
 * Holds one HTML view field: a name (default "HTML"), a body text and a portlet flag. They are
 * read from the cached sviewfields row for a nonzero id and written back by Save with the type tag
 * "HTML", and Save stores the returned id before saving the rights under it.
 */
using System.Data;
using System.Collections;

namespace DravaTor.C.ViewFields
{
	/// <summary>
	/// Summary description for HTML.
	/// </summary>
	internal class HTML
	{
		private int id;
		private int viewpage;
		private bool system;
		private int sortid = 1000;
		private string name = "HTML";
		private string text = "";
		private bool portlet;
		private ArrayList rights = DravaTor.C.Rights.Default;
		/// <summary>
		/// Конструктор
		/// </summary>
		public HTML(int id, DbConnection conn)
		{
			// For id 0 the name stays "HTML", the text stays empty and the rights stay at
			// Rights.Default.
			if ( id == 0 )
				return;
			DataRow row = ViewFieldInfo.FromCache(id,conn);
			if ( row != null )
			{
				this.id = id;
				system = Parser.ToBool(row["system"]);
				viewpage = Parser.ToInt32(row["viewpage"]);
				sortid = Parser.ToInt32(row["sortid"]);
				name = row["name"].ToString();
				// The body text lives in the def column, and Save writes Text back there.
				text = row["def"].ToString();
				portlet = Parser.ToBool(row["portlet"]);
			}
			// Called with the requested id even when the row lookup returned null, leaving this.id
			// at 0.
			rights = ViewFieldInfo.LoadRights(id,conn);
		}
		/// <summary>
		/// Идентификатор
		/// </summary>
		public int ID
		{
			get { return id; }
		}
		/// <summary>
		/// Код страницы
		/// </summary>
		public int ViewPage
		{
			// Write-only: the page code can be set here but is read only by Save.
			set
			{
				this.viewpage = value;
			}
		}
		/// <summary>
		/// Системный тип
		/// </summary>
		public bool System
		{
			get
			{
				return system;
			}
			set
			{
				this.system = value;
			}
		}
		/// <summary>
		/// Название поля
		/// </summary>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				this.name = value;
			}
		}
		/// <summary>
		/// Текст данного поля
		/// </summary>
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				this.text = value;
			}
		}
		/// <summary>
		/// Стиль портлета
		/// </summary>
		public bool Portlet
		{
			get
			{
				return portlet;
			}
			set
			{
				this.portlet = value;
			}
		}
		/// <summary>
		/// Права на запрос
		/// </summary>
		public ArrayList Rights
		{
			get
			{
				return rights;
			}
			set
			{
				this.rights = value;
			}
		}
		/// <summary>
		/// Сохранение
		/// </summary>
		/// <returns>Ид</returns>
		public int Save(DbCommand cmd)
		{
			DataSaver saver = new DataSaver("sviewfields",id,cmd);
			saver.Add("system", system.ToString());
			saver.Add("viewpage", viewpage);
			saver.Add("sortid", sortid);
			saver.Add("type", "HTML");
			saver.Add("name", name);
			saver.Add("def", text);
			saver.Add("portlet", portlet.ToString());
			// Capturing the id here means the rights below, and any later Save, use the stored
			// record's id.
			this.id = saver.Execute();

			DravaTor.C.Rights.Save_ViewField(this.id, rights, cmd);
			return id;
		}
	}
}
