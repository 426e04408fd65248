/*
 * Maps the Setup dialog's text keys to one string in the language chosen when the object is made.
 * Each key's four translations go to Get in the order Czech, English, German, French, followed by
 * the stored language code, for Get to choose from. That order differs from the order of the codes
 * in Languages.
 */
using System;

namespace Setup
{
	/// <summary>
	/// The texts of Form1 by key, in one language.
	/// </summary>
	public partial class Dictionary
	{
		private string language;

		/// <summary>
		/// The code is kept as given; nothing here checks it against Languages, so what an unlisted
		/// code returns rests with Get.
		/// </summary>
		public Dictionary(string language)
		{
			this.language = language;
		}

		/// <summary>
		/// The language codes Form1 offers, in the order of its list.
		/// </summary>
		public static string[] Languages()
		{
			// A new array is built on each call, so a caller may change it freely.
			return new string[] { "en", "de", "fr", "cz" };
		}

		/// <summary>
		/// Every key returns a string: known keys go through the switch, and anything else, null
		/// included, falls through to the directory label below.
		/// </summary>
		public string this[string key]
		{
			get
			{
				// Most texts are returned as written, so any HTML entities in them are not
				// converted to letters here.
				switch (key)
				{
					// The key "English" yields the name of each language in that language, e.g.
					// "Deutsch" for German and "Čeština" for Czech.
					case "English": return Get("Čeština", "English", "Deutsch", "Fran&ccedil;ais", language);
					case "Setup_Welcome": return Get("Vítá Vás konfigurace aplikace NET Pelnerix", "Welcome to Setup for NET Pelnerix", "Willkommen beim Setup für NET Pelnerix", "Bienvenue &agrave; la configuration du NET Pelnerix", language);
					case "Setup_WebSite": return Get("Webový server", "Web site", "Website", "Site web", language);
					case "Setup_VirtualDirectory": return Get("Virtuální adresář", "Virtual directory", "Virtuelles Verzeichnis", "Dossier virtuel", language);
					case "Setup_Language": return Get("Jazyk", "Language", "Sprache", "Langue", language);
					case "Setup_Options": return Get("Možnosti", "Options", "Optionen", "Options", language);
					case "Setup_CreateVirtualDirectory": return Get("Vytvořit virtuální adresář", "Create virtual directory", "Virtuelles Verzeichnis erstellen", "Créer le dossier virtuel", language);
					case "Setup_RepairVirtualDirectory": return Get("Opravit virtuální adresář", "Repair virtual directory", "Virtuelles Verzeichnis reparieren", "Réparer le dossier virtuel", language);
					case "Setup_CreateFulltextCatalog": return Get("Vytvořit fulltextový katalog", "Create fulltext catalog", "Volltextkatalog erstellen", "Créer le catalogue fulltexte", language);
					case "Setup_CreateDatabase": return Get("Vytvořit databázi", "Create database", "Datenbank erstellen", "Créer la base de données", language);
					case "Setup_Access_0": return Get("Nastavit přístupová práva k databázi", "Grant database permissions", "Datenbankrechte vergeben", "Accorder les droits sur la base de données", language);
					case "Setup_Access_1": return Get("Nastavit přístupová práva k adresáři", "Grant directory permissions", "Verzeichnisrechte vergeben", "Accorder les droits sur le dossier", language);
					case "Setup_ActiveDirectory": return Get("Importovat uživatele z Active Directory", "Import users from Active Directory", "Anwender von Active Directory importieren", "Importer usager de Active Directory", language);
					case "Setup_Register_0": return Get("Zaregistrovat ASP.NET v IIS", "Register ASP.NET with IIS", "ASP.NET im IIS registrieren", "Enregistrer ASP.NET dans IIS", language);
					case "Setup_Register_1": return Get("Zaregistrovat aspnet_isapi.dll", "Register aspnet_isapi.dll", "aspnet_isapi.dll registrieren", "Enregistrer aspnet_isapi.dll", language);
					case "Setup_CreateShortcuts": return Get("Vytvořit zástupce", "Create shortcuts", "Verknüpfungen erstellen", "Créer les raccourcis", language);
					case "Setup_Setup": return Get("Nastavit", "Setup", "Stellen", "Régler", language);
					case "Setup_AlreadyInstalled": return Get("Systém NET Pelnerix je již na Vašem počítači nainstalován.", "NET Pelnerix is already installed on your computer.", "NET Pelnerix ist nun auf Ihrem Computer installiert.", "Le syst&egrave;me NET Pelnerix est déj&agrave; installé dans votre ordinateur.", language);
				}
				// The one key left is the label of the install directory.
				return Get("Adresář NET Pelnerix", "NET Pelnerix directory", "NET Pelnerix Verzeichnis", "Dossier NET Pelnerix", language);
			}
		}
	}
}
