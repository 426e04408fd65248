/*
 * Holds the settings of one history view field: a block bound to a query, with a width and flags
 * for filters, grid, details, tooltip, upper toolbar and footer. The constructor fills them from
 * the cached sviewfields row for a nonzero id and then loads the rights. Save writes every setting
 * back under the type tag "History", takes the record id from DataSaver and then saves the rights
 * under that id. Booleans are stored as "True" or "False" strings, and an empty width is stored as
 * a database null.
 */
using System;
using System.Data;
using System.Collections;


namespace DravaTor.C.ViewFields
{
	/// <summary>
	/// Summary description for History.
	/// </summary>
	internal class History
	{
		private int id;
		private int viewpage;
		private bool system;
		private int query;
		private bool showDetails;
		private bool showToolTip;
		private bool showUpperToolbar;
		private bool showFooter;
		private bool denyCustomization;
		private int sortid = 1000;
		private string name="";
		private string width="";
		/// <summary>
		/// Filters, immediate filtering and the grid start enabled, so a new field (id 0 or no row
		/// found) shows all three; the other flags start false.
		/// </summary>
		private bool showFilters = true;
		private bool useFilterAtOnce = true;
		private bool showGrid = true;
		private ArrayList rights = DravaTor.C.Rights.Default;
		/// <summary>
		/// Конструктор
		/// </summary>
		public History(int id, DbConnection conn)
		{
			// An id of 0 skips both the row lookup and the rights lookup, keeping every
			// initializer above.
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
				query = Parser.ToInt32(row["query"]);
				// Width is taken as text; a null cell gives DBNull, whose ToString is an empty
				// string, and Save turns that back into a null.
				width = row["width"].ToString();
				showFilters = Parser.ToBool(row["showfilters"]);
				useFilterAtOnce = Parser.ToBool(row["usefilteratonce"]);
				showGrid = Parser.ToBool(row["showgrid"]);
				showDetails = Parser.ToBool(row["showdetails"]);
				showToolTip = Parser.ToBool(row["showtooltip"]);
				showUpperToolbar = Parser.ToBool(row["showuppertoolbar"]);
				showFooter = Parser.ToBool(row["showfooter"]);
				// DenyCustomization has no column of its own and is kept in alternatecolor. Save
				// writes it to the same column, so the read and the write must change together.
				denyCustomization = Parser.ToBool(row["alternatecolor"]);
			}
			// Called with the requested id even when the row was missing, while this.id stays 0.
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
			// Write-only; the page code is used only when Save writes it.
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
		/// Ширина блока
		/// </summary>
		public string Width
		{
			get
			{
				return width;
			}
			set
			{
				this.width = value;
			}
		}
		
		/// <summary>
		/// Отображение панели фильтров
		/// </summary>
		public bool ShowFilters
		{
			get
			{
				return showFilters;
			}
			set
			{
				this.showFilters = value;
			}
		}
		/// <summary>
		/// Сразу применить фильтр
		/// </summary>
		public bool UseFilterAtOnce
		{
			get
			{
				return useFilterAtOnce;
			}
			set
			{
				this.useFilterAtOnce = value;
			}
		}
		/// <summary>
		/// Отображать таблицу
		/// </summary>
		public bool ShowGrid
		{
			get
			{
				return showGrid;
			}
			set
			{
				this.showGrid = value;
			}
		}
		/// <summary>
		/// Отображать расширенные сведения
		/// </summary>
		public bool ShowDetails
		{
			get
			{
				return showDetails;
			}
			set
			{
				this.showDetails = value;
			}
		}
		/// <summary>
		/// Отображать всплывающую подсказку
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
		/// Отображать верхнюю панель
		/// </summary>
		public bool ShowUpperToolbar
		{
			get
			{
				return showUpperToolbar;
			}
			set
			{
				this.showUpperToolbar = value;
			}
		}
		/// <summary>
		/// Отображать нижнюю панель
		/// </summary>
		public bool ShowFooter
		{
			get
			{
				return showFooter;
			}
			set
			{
				this.showFooter = value;
			}
		}
		/// <summary>
		/// Запретить изменения внешнего вида
		/// </summary>
		public bool DenyCustomization
		{
			get
			{
				return denyCustomization;
			}
			set
			{
				this.denyCustomization = value;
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
			saver.Add("type", "History");
			saver.Add("name", name);
			saver.Add("query", query);
			// An empty width is stored as a database null rather than an empty string. For
			// example, a width of "" saves NULL, while "300px" saves "300px".
			if ( width == "" )
				saver.Add("width", DBNull.Value);
			else
				saver.Add("width", width);
			saver.Add("showfilters", showFilters.ToString());
			saver.Add("usefilteratonce", useFilterAtOnce.ToString());
			saver.Add("showgrid", showGrid.ToString());
			saver.Add("showdetails", showDetails.ToString());
			saver.Add("showtooltip", showToolTip.ToString());
			saver.Add("showuppertoolbar", showUpperToolbar.ToString());
			saver.Add("showfooter", showFooter.ToString());
			saver.Add("alternatecolor", denyCustomization.ToString());
			// The id from Execute replaces the field, so the rights below attach to it and a later
			// Save reuses it.
			this.id = saver.Execute();

			DravaTor.C.Rights.Save_ViewField(this.id, rights, cmd);
			return id;
		}
	}
}
