/*
 * Represents a title view field: it loads its settings from a cached row, exposes them as
 * properties and writes them back to the "sviewfields" table. The constructor fills the fields
 * from ViewFieldInfo and then loads the rights. Save writes the row first and then saves the
 * rights under the id that the write returns. The static Html builds a client script that sets the
 * page colour and document title, followed by an h1 heading table.
 */
using System.Data;
using System.Collections;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Data.OleDb;
using System.Net.Mail;
using System.Web.Security;
using System.Web.SessionState;
using System.Web;
using System.Web.Caching;

namespace DravaTor.C.ViewFields
{
	/// <summary>
	/// Summary description for Title.
	/// </summary>
	internal class Title
	{
		public const int TypeText = 0;
		public const int TypeQuery = 1;

		public const int StyleA = 0;
		public const int StyleB = 1;

		private int id;
		private int viewpage;
		private bool system;
		private int sortid = 1000;
		private int textType;
		private int style = StyleA;
		private string text = "";
		private int query;
		/// <summary>
		/// Starts as Rights.Default and is replaced by LoadRights whenever the constructor gets a
		/// non-zero id.
		/// </summary>
		private ArrayList rights = DravaTor.C.Rights.Default;

		/// <summary>
		/// Client side
		/// </summary>
		public static string Html(
			string value
			, string backgroundColor
			, User user)
		{
			StringBuilder sb = new StringBuilder();

			Client.JavaScript1(sb);
			sb.Append("document.body.bgColor = '");
			// A null colour falls back to the fixed "#ece9d8"; other values go through
			// Client.Text.
			sb.Append(backgroundColor == null ? "#ece9d8" : Client.Text(backgroundColor));			
			sb.Append("'; document.title = '");
			// When Sys.Name2(user) is empty, the title is value alone; otherwise user.Join
			// combines the two with " - ". Tags are stripped in both cases.
			sb.Append(Client.Text(DravaTor.C.Html.RemoveTags(
				Sys.Name2(user) == "" ? value : user.Join(" - ", Sys.Name2(user), value))));
			sb.Append("';");
			Client.JavaScript2(sb);

			sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\" width=\"100%\" style=\"margin-bottom: 7px\">");
			// The heading appends value as given, without the tag removal used for the document
			// title.
			sb.Append("<tr><td class=\"TitleControlTD\"><h1><img src=\"" + global::System.Config.Dots2Root + "Images/TitleButton.gif\" style=\"left: -5px; position: relative\" height=11 width=11>" + value + "</h1></td></tr></table>");

			return sb.ToString();
		}
		public static string Html(string value, User user)
		{
			// Passing null selects the default background colour.
			return Html(value, null, user);
		}
		public Title(int id, DbConnection conn)
		{
			// An id of 0 keeps the defaults (sortid 1000, StyleA, empty text) and skips loading
			// rights.
			if(id == 0) return;

			// If no row is found, this.id stays 0, but rights are still loaded for the requested
			// id.
			DataRow row = ViewFieldInfo.FromCache(id, conn);
			if(row != null)
			{
				this.id = id;
				system = Parser.ToBool(row["system"]);
				viewpage = Parser.ToInt32(row["viewpage"]);
				sortid = Parser.ToInt32(row["sortid"]);
				textType = Parser.ToInt32(row["texttype"]);
				text = row["def"].ToString();
				query = Parser.ToInt32(row["query"]);
				// Style is read from the default_type column; Save writes it back to the same
				// column.
				style = Parser.ToInt32(row["default_type"]);
			}

			rights = ViewFieldInfo.LoadRights(id, conn);
		}

		public int ID
		{
			get
			{
				return id;
			}
		}
		/// <summary>
		/// ViewPage is write-only; its value is used only by Save.
		/// </summary>
		public int ViewPage
		{
			set
			{
				viewpage = value;
			}
		}
		public bool System
		{
			get
			{
				return system;
			}
			set
			{
				system = value;
			}
		}
		public int TextType
		{
			get
			{
				return textType;
			}
			set
			{
				textType = value;
			}
		}
		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}
		public int Query
		{
			get
			{
				return query;
			}
			set
			{
				query = value;
			}
		}
		public int Style
		{
			get
			{
				return style;
			}
			set
			{
				style = value;
			}
		}
		public ArrayList Rights
		{
			get
			{
				return rights;
			}
			set
			{
				rights = value;
			}
		}

		public int Save(DbCommand cmd)
		{
			DataSaver ds = new DataSaver("sviewfields", id, cmd);
			// The flag is stored as text, "True" or "False", through bool.ToString.
			ds.Add("system", system.ToString());
			ds.Add("viewpage", viewpage);
			ds.Add("sortid", sortid);
			ds.Add("type", "Title");
			ds.Add("texttype", textType);
			ds.Add("def", text);
			ds.Add("query", query);
			ds.Add("default_type", style);
			// Execute's result replaces id, so the rights below are saved under the id it returns.
			id = ds.Execute();

			DravaTor.C.Rights.Save_ViewField(id, rights, cmd);

			return id;
		}
	}
}
