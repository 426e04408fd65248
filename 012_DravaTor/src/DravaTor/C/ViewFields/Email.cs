/*
 * Holds the settings of one e-mail view field. The constructor fills them from the cached
 * sviewfields row for a nonzero id and then loads the rights. The properties let callers change
 * the settings. Save writes them back with the type tag "eMail" and then saves the rights under
 * the id the write returned. Booleans go to the database as the strings "True" or "False".
 */
using System;
using System.Data;
using System.Collections;

namespace DravaTor.C.ViewFields
{
	/// <summary>
	/// Summary description for Email.
	/// </summary>
	internal class Email
	{
		/// <summary>
		/// The two groups of index constants below reuse the values 0 to 3, so 0 is ColumnFrom in
		/// one group and ColumnName in the other. ColumnText is 5 and ColumnDetails is 4.
		/// </summary>
		public const int ColumnFrom = 0;
		public const int ColumnDate = 1;
		public const int ColumnTo = 2;
		public const int ColumnSubject = 3;
		public const int ColumnText = 5;
		public const int ColumnDetails = 4;
		public const int Type_Default = 0;
		public const int Type_UserDefined = 1;
		public const int ColumnName = 0;
		public const int ColumnEmail = 1;
		public const int ColumnMobile = 3;
		public const int ColumnHelp = 2;
		private int id;
		private int viewpage;
		private bool system;
		private int query;

		private int type;
		private int query2;
		private bool timeSpan;
		private bool showToolTip;
		/// <summary>
		/// Stays 1000 for a new field, because Save writes it but no property sets it.
		/// </summary>
		private int sortid = 1000;
		private ArrayList rights = DravaTor.C.Rights.Default;
		/// <summary>
		/// Конструктор
		/// </summary>
		public Email(int id, DbConnection conn)
		{
			// An id of 0 skips both lookups, so every field keeps its initializer, including the
			// default rights.
			if ( id == 0 )
				return;
			DataRow row = ViewFieldInfo.FromCache(id,conn);
			if ( row != null )
			{
				this.id = id;
				system = Parser.ToBool(row["system"]);
				viewpage = Parser.ToInt32(row["viewpage"]);
				sortid = Parser.ToInt32(row["sortid"]);
				
				query = Parser.ToInt32(row["query"]);
				
				// The texttype column feeds Type and showfooter feeds TimeSpan, and Save writes
				// them back to the same columns.
				type = Parser.ToInt32(row["texttype"]);
				query2 = Parser.ToInt32(row["query2"]);
				timeSpan = Parser.ToBool(row["showfooter"]);
				showToolTip = Parser.ToBool(row["showtooltip"]);
			}
			// Called with the requested id even when no row was found, in which case this.id stays
			// 0.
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
		/// Ссылка на запрос
		/// </summary>
		public int Query
		{
			get
			{
				return query;
			}
			set
			{
				this.query = value;
			}
		}

		/// <summary>
		/// Вид записки
		/// </summary>
		public int Type
		{
			get
			{
				return type;
			}
			set
			{
				this.type = value;
			}
		}
		/// <summary>
		/// Ссылка на запрос
		/// </summary>
		public int Query2
		{
			get
			{
				return query2;
			}
			set
			{
				this.query2 = value;
			}
		}

		/// <summary>
		/// Отображение всего временного диапазона
		/// </summary>
		public bool TimeSpan
		{
			get
			{
				return timeSpan;
			}
			set
			{
				this.timeSpan = value;
			}
		}
		/// <summary>
		/// Отображение информации в виде всплывающей подсказки
		/// </summary>
		public bool ShowToolTip
		{
			get
			{
				return showToolTip;
			}
			set
			{
				this.showToolTip = value;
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
			saver.Add("type", "eMail");
			saver.Add("query", query);
			saver.Add("texttype", type);
			saver.Add("query2", query2);
			saver.Add("showfooter", timeSpan.ToString());
			saver.Add("showtooltip", showToolTip.ToString());
			// The id from Execute replaces the field before the rights are saved, so a new field's
			// rights attach to its fresh id rather than 0.
			this.id = saver.Execute();

			DravaTor.C.Rights.Save_ViewField(this.id, rights, cmd);
			return id;
		}
	}
}
