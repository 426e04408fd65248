/*
 * Shows an error page for a failed database connection. On the first request, the error text from
 * the "error" query-string value is placed into a message that lists likely causes. The message is
 * built in Czech, English, German and French, and Dictionary.Get returns the one that is shown.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// SQLError
	/// </summary>
	public class SQLError : System.Web.UI.Page
	{
		#region ul
		/// <summary>
		/// Wraps each string in &lt;li&gt; tags inside a &lt;ul&gt;, without encoding, so the items
		/// are inserted as HTML; an empty array gives an empty list.
		/// </summary>
		private string ul(string[] li)
		{
			string sListItems = "<ul style=\"margin-top: 0px\">";
			for (int i = 0; i < li.Length; i++) sListItems += "<li>" + li[i] + "</li>";
			return sListItems + "</ul>";
		}
		#endregion

		
		#region Controls
		protected System.Web.UI.WebControls.Label lbl;
		#endregion

		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!Page.IsPostBack)
			{
				// Encoded because the label renders its text as HTML; if the parameter is missing,
				// nothing is added to the message.
				string nError = HttpUtility.HtmlEncode(Request.QueryString["error"]);
				// The four variants are passed in the order Czech, English, German, French; each
				// one repeats the same two causes as a list.
				lbl.Text = Dictionary.Get(
                    "Během připojení k serveru SQL se vyskytla chyba. " + nError + "<br><br>Možné důvody:" + ul(
                    new string[] {"SQL Server nebo MSDE není spuštěn.", "Soubor \"" + @"Config/ConnectionString.txt" + "\" je poškozen nebo obsahuje nesprávné informace."}),
                    "An error occured during connecting to the database server. " + nError + "<br><br>Possible reasons:" + ul(
                    new string[] {"SQL Server or MSDE is not running.", "File \"" + @"Config/ConnectionString.txt" + "\" is corrupted or contains wrong information."}),
                    "Während der Verbindung mit dem SQL Server ist ein Fehler aufgetreten. " + nError + "<br><br>Mögliche Ursachen:" + ul(
                    new string[] { "SQL Server oder MSDE ist nicht gestartet.", "Die Datei \"" + @"Config/ConnectionString.txt" + "\" ist geschädet oder enthält ungültige Informationen." }),
                    "Une erreur s'est produite durant la connexion au serveur SQL. " + nError + "<br><br>Raisons possibles:" + ul(
                    new string[] { "Serveur SQL ou MSDE n'est pas démarré.", "Fichier \"" + @"Config/ConnectionString.txt" + "\" est endommagé ou contient des informations incorrectes." }));
			}
		}
		#endregion

		#region Web Form Designer
		override protected void OnInit(EventArgs e)
		{
			// Runs before base.OnInit so that the Load handler is attached before the Load event
			// fires.
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
