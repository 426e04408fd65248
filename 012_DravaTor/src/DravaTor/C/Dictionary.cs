/*
 * Supplies the fixed interface texts in Czech, English, German or French, choosing by language
 * code. It also translates the name columns of column tables. Most texts read the language from
 * User.Current on each call; a few methods take the language as an argument instead. The
 * TranslateNames methods rewrite the name and name2 fields of every row in place. They use
 * DravaTorDictionary for a given language code or the user's own translation, and the user
 * overload also evaluates name2 with StringAnalyzer.
 */
using System;
using System.Data;

namespace DravaTor.C
{
    public class Dictionary
    {
        /// <summary>
        /// The text in the current user's language: Czech (also for Slovak), English, German or
        /// French; English for the other languages.
        /// </summary>
        public static string Get(string cs, string en, string de, string fr)
        {
            // Codes are matched exactly and case-sensitively, so "CS" or "de-DE" match nothing; a
            // null language matches no case either.
            switch (User.Current.Language)
            {
                // Slovak shares the Czech texts; there is no separate Slovak text.
                case "cs": case "sk": return cs;
                case "de": return de;
                case "fr": return fr;
            }
            // English is the fallback for every code not matched above.
            return en;
        }

        /// <summary>
        /// Each value is built anew on every read, so a text stored in a field keeps the language
        /// of the user who was current when it was read.
        /// </summary>
        public static string General { get { return Get("Obecné", "General", "Allgemein", "Général"); } }
        public static string LeftParenthesisExpected { get { return Get("Očekávána levá závorka", "Left parenthesis expected", "Linke Klammer erwartet", "Parenthèse gauche attendue"); } }
        public static string RightParenthesisExpected { get { return Get("Očekávána pravá závorka", "Right parenthesis expected", "Rechte Klammer erwartet", "Parenthèse droite attendue"); } }
        public static string SyntaxError { get { return Get("Chyba syntaxe", "Syntax error", "Syntaxfehler", "Erreur de syntaxe"); } }
        // The fixed texts of the pages, in the current user's language (through Get).
        public static string Activate { get { return Get("Aktivovat", "Activate", "Aktivieren", "Activer"); } }
        public static string AddColor { get { return Get("Přidat barvu", "Add color", "Farbe hinzufügen", "Ajouter couleur"); } }
        public static string AddColumn { get { return Get("Přidat sloupec", "Add column", "Spalte hinzufügen", "Ajouter colonne"); } }
        public static string AddCondition { get { return Get("Přidat podmínku", "Add condition", "Bedingung hinzufügen", "Ajouter condition"); } }
        /// <summary>
        /// Several French texts carry HTML entities such as &amp;ecirc;, &amp;agrave; and
        /// &amp;icirc;, so these strings must be written into HTML unencoded; HtmlEncode would show
        /// the entity text itself.
        /// </summary>
        public static string AddHeader { get { return Get("Přidat hlavičku", "Add header", "Kopfzeile hinzufügen", "Ajouter t&ecirc;te"); } }
        public static string Administration { get { return Get("Administrace", "Administration", "Administration", "Administration"); } }
        public static string AllColumns { get { return Get("Všechny sloupce", "All columns", "Alle Spalten", "Toutes les colonnes"); } }
        public static string AllData { get { return Get("Všechna data", "All data", "Alle Daten", "Toutes les données"); } }
        public static string Application { get { return Get("Aplikace", "Application", "Applikation", "Application"); } }
        public static string ApplicationGroup { get { return Get("Aplikační skupina", "Application group", "Rubrik", "Groupe d'application"); } }
        public static string Ascending { get { return Get("Vzestupně", "Ascending", "Aufsteigend", "Croissant"); } }
        public static string Back { get { return Get("Zpět", "Back", "Zurück", "Retour"); } }
        public static string Colors { get { return Get("Barvy", "Colors", "Farben", "Couleurs"); } }
        public static string Column { get { return Get("Sloupec", "Column", "Spalte", "Colonne"); } }
        public static string Columns { get { return Get("Sloupce", "Columns", "Spalten", "Colonnes"); } }
        public static string Conditions { get { return Get("Podmínky", "Conditions", "Bedingungen", "Conditions"); } }
        /// <summary>
        /// In German, Correct and Customize both read Anpassen.
        /// </summary>
        public static string Correct { get { return Get("Opravit", "Correct", "Anpassen", "Corriger"); } }
        public static string Customize { get { return Get("Přizpůsobit", "Customize", "Anpassen", "Personnaliser"); } }
        public static string CustomizePortlet { get { return Get("Přizpůsobit portlet", "Customize portlet", "Portlet anpassen", "Personnaliser portlet"); } }
        public static string CustomizeTable { get { return Get("Přizpůsobit tabulku", "Customize table", "Tabelle anpassen", "Personnaliser tableau"); } }
        public static string CustomizeTree { get { return Get("Přizpůsobit strom", "Customize tree", "Baum anpassen", "Personnaliser arbre"); } }
        public static string DataSource { get { return Get("Zdroj dat", "Data source", "Datenquelle", "Source de données"); } }
        public static string Day { get { return Get("Den", "Day", "Tag", "Jour"); } }
        public static string Default { get { return Get("Výchozí hodnota", "Default value", "Standardwert", "Valeur par défaut"); } }
        public static string Delete { get { return Get("Smazat", "Delete", "Löschen", "Effacer"); } }
        public static string DeleteCondition { get { return Get("Smazat podmínku", "Delete condition", "Bedingung löschen", "Effacer condition"); } }
        public static string DeleteRecord { get { return Get("Smazat záznam", "Delete record", "Eintrag löschen", "Effacer entrée"); } }
        public static string Descending { get { return Get("Sestupně", "Descending", "Absteigend", "Décroissant"); } }
        public static string Details { get { return Get("Podrobnosti", "Details", "Details", "Détails"); } }
        public static string EditApplication { get { return Get("Upravit aplikaci", "Edit application", "Applikation bearbeiten", "Editer application"); } }
        public static string EditCompany { get { return Get("Upravit společnost", "Edit company", "Firma bearbeiten", "Editer société"); } }
        public static string EditRecord { get { return Get("Upravit záznam", "Edit record", "Eintrag bearbeiten", "Editer entrée"); } }
        public static string ExportData { get { return Get("Export dat", "Export data", "Daten exportieren", "Exporter données"); } }
        public static string Expression { get { return Get("Výraz", "Expression", "Ausdruck", "Expression"); } }
        public static string File { get { return Get("Soubor", "File", "Datei", "Fichier"); } }
        public static string Form { get { return Get("Formulář", "Form", "Formular", "Formulaire"); } }
        public static string From { get { return Get("Od", "From", "Von", "De"); } }
        public static string FulltextCatalog { get { return Get("Fulltextový katalog", "Fulltext catalog", "Volltextkatalog", "Catalogue de texte intégral"); } }
        public static string GotoLine { get { return Get("Přejít na řádek", "Go to line", "Gehe zu Zeile", "Aller &agrave; la ligne"); } }
        public static string Header { get { return Get("Hlavička", "Header", "Kopfzeile", "T&ecirc;te"); } }
        public static string Headers { get { return Get("Hlavičky", "Headers", "Kopfzeilen", "T&ecirc;tes"); } }
        public static string Height { get { return Get("Výška", "Height", "Höhe", "Hauteur"); } }
        public static string Image { get { return Get("Obrázek", "Image", "Bild", "Image"); } }
        public static string ImportData { get { return Get("Import dat", "Import data", "Daten importieren", "Importer données"); } }
        public static string InvalidCondition { get { return Get("Neplatná podmínka", "Invalid condition", "Ungültige Bedingung", "Condition invalide"); } }
        public static string Join { get { return Get("Join", "Join", "Join", "Jointure"); } }
        public static string Language { get { return Get("Jazyk", "Language", "Sprache", "Langue"); } }
        public static string Line { get { return Get("Řádek", "Line", "Zeile", "Ligne"); } }
        /// <summary>
        /// Only the message text; nothing in this class counts columns.
        /// </summary>
        public static string Max50Columns { get { return Get("Tabulka může mít nejvýše 50 sloupců", "Table can contain at most 50 columns", "Die Tabelle kann höchstens 50 Spalten enthalten", "Le tableau peut contenir au plus 50 colonnes"); } }
        public static string Month { get { return Get("Měsíc", "Month", "Monat", "Mois"); } }
        public static string Multiselect { get { return Get("Vícenásobný výběr", "Multiselect", "Mehrfachauswahl", "Sélection multiple"); } }
        public static string Name { get { return Get("Název", "Name", "Name", "Nom"); } }
        public static string NewApplication { get { return Get("Nová aplikace", "New application", "Neue Applikation", "Nouvelle application"); } }
        public static string NewRecord { get { return Get("Nový záznam", "New record", "Neuer Eintrag", "Nouvelle entrée"); } }
        public static string NoColors { get { return Get("Žádné barvy", "No colors", "Keine Farben", "Aucune couleur"); } }
        public static string NoColumns { get { return Get("Žádné sloupce", "No columns", "Keine Spalten", "Aucune colonne"); } }
        public static string NoConditions { get { return Get("Žádné podmínky", "No conditions", "Keine Bedingungen", "Aucune condition"); } }
        public static string NoEntries { get { return Get("Žádné záznamy", "No entries", "Keine Einträge", "Aucune entrée"); } }
        public static string NoHeaders { get { return Get("Žádné hlavičky", "No headers", "Keine Kopfzeilen", "Aucune t&ecirc;te"); } }
        public static string Options { get { return Get("Možnosti", "Options", "Optionen", "Options"); } }
        public static string Other { get { return Get("Ostatní", "Other", "Sonstiges", "Autre"); } }
        public static string Page { get { return Get("Strana", "Page", "Seite", "Page"); } }
        public static string Password { get { return Get("Heslo", "Password", "Passwort", "Mot de passe"); } }
        public static string PleaseWait { get { return Get("Čekejte prosím...", "Please wait...", "Bitte warten...", "Veuillez patienter..."); } }
        public static string Query { get { return Get("Dotaz", "Query", "Abfrage", "Demande"); } }
        public static string Record { get { return Get("Záznam", "Record", "Eintrag", "Entrée"); } }
        public static string RecordsPerPage { get { return Get("Záznamů na stránku", "Records per page", "Einträge pro Seite", "Entrées par page"); } }
        public static string RedirectToNewRecord { get { return Get("Přesměruj na nový záznam", "Redirect to new record", "Gehe auf neuen Eintrag", "Redirige &agrave; la nouvelle entrée"); } }
        public static string RefreshInterval { get { return Get("Interval obnovení", "Refresh interval", "Aktualisierungsintervall", "Intervalle de rafra&icirc;chissement"); } }
        public static string ReloadTable { get { return Get("Obnovit tabulku", "Reload table", "Tabelle neu laden", "Recharger tableau"); } }
        public static string ResetFilters { get { return Get("Zrušit filtry", "Reset filters", "Filter zurücksetzen", "Annuler filtres"); } }
        public static string Rights { get { return Get("Práva", "Rights", "Rechte", "Droits"); } }
        public static string RunScript { get { return Get("Spustit skript", "Run script", "Skript ausführen", "Exécuter script"); } }
        public static string Save { get { return Get("Uložit", "Save", "Speichern", "Sauver"); } }
        public static string SaveToAll { get { return Get("Uložit všem", "Save to all", "Für alle speichern", "Sauver pour tous"); } }
        public static string Script { get { return Get("Skript", "Script", "Skript", "Script"); } }
        public static string Search { get { return Get("Hledat", "Search", "Suchen", "Rechercher"); } }
        public static string SendEmail { get { return Get("Poslat e-mail", "Send e-mail", "e-Mail senden", "Envoyer e-mail"); } }
        public static string ShowDataSource { get { return Get("Zobrazit zdroj dat", "Show data source", "Datenquelle anzeigen", "Afficher source de données"); } }
        public static string ShowDetails { get { return Get("Zobrazit podrobnosti", "Show details", "Details anzeigen", "Afficher détails"); } }
        public static string ShowFilters { get { return Get("Zobrazit filtry", "Show filters", "Filter anzeigen", "Afficher filtres"); } }
        public static string ShowFooter { get { return Get("Zobrazit zápatí", "Show footer", "Fußzeile anzeigen", "Afficher bas de page"); } }
        public static string ShowGrid { get { return Get("Zobrazit mřížku", "Show grid", "Gitter anzeigen", "Afficher grille"); } }
        public static string ShowToolTip { get { return Get("Zobrazit popisek", "Show tooltip", "Tooltip anzeigen", "Afficher info-bulle"); } }
        public static string ShowUpperToolbar { get { return Get("Zobrazit horní panel nástrojů", "Show upper toolbar", "Obere Symbolleiste anzeigen", "Afficher barre d'outils supérieure"); } }
        public static string SortColumn { get { return Get("Řadit podle sloupce", "Sort column", "Sortierspalte", "Colonne de tri"); } }
        public static string SortOrder { get { return Get("Pořadí", "Sort order", "Reihenfolge", "Ordre de tri"); } }
        public static string Statistics { get { return Get("Statistika", "Statistics", "Statistik", "Statistiques"); } }
        public static string Style { get { return Get("Styl", "Style", "Stil", "Style"); } }
        public static string Synchronisation { get { return Get("Synchronizace", "Synchronisation", "Synchronisation", "Synchronisation"); } }
        public static string Table { get { return Get("Tabulka", "Table", "Tabelle", "Tableau"); } }
        public static string Title { get { return Get("Titulek", "Title", "Titel", "Titre"); } }
        public static string To { get { return Get("Do", "To", "Bis", "A"); } }
        public static string ToolTip { get { return Get("Popisek", "Tooltip", "Tooltip", "Info-bulle"); } }
        public static string Type { get { return Get("Typ", "Type", "Typ", "Type"); } }
        public static string UseFilterAtOnce { get { return Get("Použít filtr ihned", "Use filter at once", "Filter sofort anwenden", "Appliquer le filtre tout de suite"); } }
        public static string Values { get { return Get("Hodnoty", "Values", "Werte", "Valeurs"); } }
        public static string Variables { get { return Get("Proměnné", "Variables", "Variablen", "Variables"); } }
        public static string Week { get { return Get("Týden", "Week", "Woche", "Semaine"); } }
        public static string Year { get { return Get("Rok", "Year", "Jahr", "Année"); } }

        /// <summary>
        /// The heading of a page's validation summary, before the list of wrong entries.
        /// </summary>
        public static string GetValidationSummary()
        {
            // The text ends with a colon, so the list of entries is expected to follow it.
            return Get("Vyplňte prosím správně následující položky:", "Please fill out following entries:", "Füllen Sie bitte noch folgende Einträge aus:", "Veuillez remplir correctement les entrées suivantes:");
        }

        /// <summary>
        /// The message shown when an Office program ("Microsoft Excel", "Microsoft Word") fails.
        /// </summary>
        public static string ApplicationError(string application)
        {
            // The application name is concatenated unchanged, with no encoding, into each
            // language's sentence.
            return Get("Chyba aplikace " + application, "Error of application " + application, "Fehler der Anwendung " + application, "Erreur de l'application " + application);
        }

        /// <summary>
        /// The message shown when the linked server of the given name does not answer.
        /// </summary>
        public static string LinkedServerError(string name)
        {
            // The server name is likewise inserted as given.
            return Get("Propojený server " + name + " není dostupný", "Linked server " + name + " is not available", "Verbundener Server " + name + " ist nicht erreichbar", "Serveur lié " + name + " n'est pas accessible");
        }

        /// <summary>
        /// The text of the given language, chosen as Get chooses it for the current user's.
        /// </summary>
        private static string Get(string language, string cs, string en, string de, string fr)
        {
            // Same matching as the parameterless Get, but it never reads User.Current, so it works
            // with a language code from any source.
            switch (language)
            {
                case "cs": case "sk": return cs;
                case "de": return de;
                case "fr": return fr;
            }
            return en;
        }

        /// <summary>
        /// The message that the licences are not enough for the users, in the given language.
        /// </summary>
        public static string NotEnoughLicenses(string language)
        {
            return Get(language, "Nedostatečný počet licencí", "Not enough licenses", "Nicht genügend Lizenzen", "Pas assez de licences");
        }

        /// <summary>
        /// The name of the demo application group of portlets, in the given language.
        /// </summary>
        public static string Portlets2(string language)
        {
            // Only Czech differs; English, German and French share the word Portlets.
            return Get(language, "Portlety", "Portlets", "Portlets", "Portlets");
        }

        internal static string ToLower(string value, string language)
        {
            // Only the exact code "de" keeps the value as given; every other code, including "sk"
            // and null, lower-cases it.
            if (language == "de") {
                return value;
            } else {
                // Only the first character is lower-cased, using the current culture, e.g.
                // "Columns" becomes "columns"; value must be non-null and non-empty here, as
                // Substring(0, 1) throws on an empty string.
                return value.Substring(0, 1).ToLower() + value.Substring(1);
            }
        }

        /// <summary>
        /// The table must have a name column; each row's name is overwritten in place with the
        /// translation for the given language.
        /// </summary>
        public static void TranslateNames(DataTable value, string language)
        {
            foreach (DataRow row in value.Rows) {
                // Translate receives the name as a string, so a DBNull name is passed as an empty
                // string.
                row["name"] = DravaTorDictionary.Translate(row["name"].ToString(), language);
            }
        }

        /// <summary>
        /// Like TranslateNames, but also translates name2 when it is not empty; an empty name2
        /// stays as it is, and the table must have both columns.
        /// </summary>
        public static void TranslateNames2(DataTable value, string language)
        {
            foreach (DataRow row in value.Rows) {
                row["name"] = DravaTorDictionary.Translate(row["name"].ToString(), language);
                // name2 is tested through ToString, so DBNull and an empty string both skip the
                // translation.
                if (row["name2"].ToString().Length != 0) {
                    row["name2"] = DravaTorDictionary.Translate(row["name2"].ToString(), language);
                }
            }
        }

        /// <summary>
        /// This overload translates through user.Translate. Each non-empty name2 is then passed by
        /// reference to StringAnalyzer.Eval, and its result replaces the field; name is translated
        /// but never evaluated.
        /// </summary>
        public static void TranslateNames2(DataTable value, User user, DbConnection conn)
        {
            string val;
            foreach (DataRow row in value.Rows) {
                row["name"] = user.Translate(row["name"]);
                if (row["name2"].ToString().Length != 0) {
                    val = user.Translate(row["name2"]);
                    StringAnalyzer.Eval(ref val, null, null, null, null, null, false, false, user, conn);
                    row["name2"] = val;
                }
            }
        }
    }
}
