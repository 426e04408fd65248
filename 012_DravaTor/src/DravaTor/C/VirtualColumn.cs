using System;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Resources;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
namespace DravaTor.C
{
	/// <summary>
	/// Spalten mit den Informationen für das NETGenium CMS einer anderen Tabelle
	/// </summary>
	public class VirtualColumn
	{
		/// <summary>
		/// All fields are public and unset by default apart from the two initialised below.
		/// </summary>
		public string Name;
		public string DbName;
		public string Alias;
		public int Alignment;
		public int Type;
		public int Form;
		public bool IdColumn;
		/// <summary>
		/// Informationen der referenzierten Spalte, die nicht die PK ist
		/// </summary>
		public ColumnInfo ColumnInfo = new ColumnInfo(0, false, null);
		/// <summary>
		/// Stellt fest, ob die Spalte ein ColorPicker ist
		/// </summary>
		public bool ColorPicker = false;
	}
}
