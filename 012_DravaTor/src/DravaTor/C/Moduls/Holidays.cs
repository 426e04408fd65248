/*
 * Manages the holiday table sholiday: it builds the table's form, grid and seed rows, and it
 * answers date questions from those rows. Get and LoadRowFilter read an optional
 * Config\Holidays.txt, expand it with StringAnalyzer.Eval and use the result as a filter.
 * LoadRowFilter stores that filter on the connection, and Load later appends it to its query. Load
 * builds an instance holding three date-keyed tables, which Name, AddWorkDays and MeasureWorkDays
 * consult. CreateModul registers the form once and then calls CreateHolidays, which replaces all
 * rows with those in a per-language resource file. GenerateHolidays writes such files for cs, de
 * and fr.
 */
using System.Data;
using DravaTor;

namespace DravaTor.C.Moduls
{
    internal class Holidays
    {
        #region Static
        public static string Get(System.DateTime date, User user, DbConnection conn)
        {
            // The file is optional. When it exists, its expanded text becomes the filter passed
            // with the DataView query. When it is absent, the name comes straight from a scalar
            // query.
            string path = System.Config.RootPath + "Config\\Holidays.txt";
            if (System.IO.File.Exists(path))
            {
                string filter = Files.Read(path);
                // Eval rewrites filter in place. No data or history tables are passed here, unlike
                // in LoadRowFilter.
                StringAnalyzer.Eval(ref filter, null, null, null, null, null, false, false, user, conn);

                // The date is written into the SQL text through ParserSql.ToDateTime, using the
                // user's date format and the connection's driver.
                DataView dataView = Data.Get("SELECT * FROM sholiday WHERE date_ = " + ParserSql.ToDateTime(date, user.Settings.DateFormat, conn.Driver), filter, "", conn);
                // No matching row gives an empty string. With several matches, the first row of
                // the view wins. The filter variable is reused to hold the result.
                filter = dataView.Count == 0 ?
                    "" :
                    dataView[0]["name"].ToString();
                // The view and its table are disposed before returning, and only the name string
                // is kept.
                dataView.Table.Dispose();
                dataView.Dispose();
                dataView = null;

                return filter;
            }
            // Without the file, the result is whatever ExecuteScalar returns for the matching
            // name.
            return Data.ExecuteScalar("SELECT name FROM sholiday WHERE date_ = " + ParserSql.ToDateTime(date, user.Settings.DateFormat, conn.Driver), conn);
        }

        /// <summary>
        /// Load reads conn.Holidays_RowFilter, so this must run before Load for the filter to take
        /// effect. When the file is missing, the connection's earlier filter stays as it was.
        /// </summary>
        public static void LoadRowFilter(DataTable data, DataTable history, User user, DbConnection conn)
        {
            string path = System.Config.RootPath + "Config\\Holidays.txt";
            if (System.IO.File.Exists(path))
            {
                string filter = Files.Read(path);
                // Unlike in Get, Eval receives the data and history tables here, so the expanded
                // condition can depend on them.
                StringAnalyzer.Eval(ref filter, data, history, null, null, null, false, false, user, conn);
                conn.Holidays_RowFilter = filter;
            }
        }
        #endregion

        #region Holidays of a connection (DbConnection.Holidays)
        /// <summary>
        /// Maps every holiday date, with its time stripped, to its name. Fullday and Partday split
        /// the same keys by the partday column.
        /// </summary>
        private System.Collections.Hashtable all = new System.Collections.Hashtable();
        /// <summary>
        /// Holds the dates whose partday column is empty. Together with weekends, only these stop a
        /// day from being a work day.
        /// </summary>
        private System.Collections.Hashtable fullday = new System.Collections.Hashtable();
        /// <summary>
        /// Holds the dates with a non-empty partday. They are named but still count as work days.
        /// </summary>
        private System.Collections.Hashtable partday = new System.Collections.Hashtable();

        /// <summary>
        /// The holidays of sholiday, limited by the connection's Holidays_RowFilter (an SQL
        /// condition). A row with partday filled is a part-day holiday.
        /// </summary>
        internal static Holidays Load(DbConnection conn)
        {
            // A null or empty Holidays_RowFilter leaves only the date_ IS NOT NULL condition.
            // Otherwise the filter is wrapped in parentheses, so an OR inside it cannot escape the
            // AND.
            Holidays holidays = new Holidays();
            string filter = conn.Holidays_RowFilter;
            DataTable table = Data.Get("SELECT date_, name, partday FROM sholiday WHERE date_ IS NOT NULL" + (filter == null || filter.Length == 0 ? "" : " AND (" + filter + ")"), conn);
            foreach (DataRow row in table.Rows)
            {
                // Date drops any time of day, so lookups by Name and WorkDay, which also use Date,
                // hit the same key. A date seen twice keeps the later row's name in all.
                System.DateTime date = ((System.DateTime)row["date_"]).Date;
                string name = row["name"].ToString();
                holidays.all[date] = name;
                // A DBNull or empty partday reads as an empty string, which makes the row a
                // full-day holiday. Any other text, such as a checkbox value, marks a part day.
                if (row["partday"].ToString().Length == 0)
                    holidays.fullday[date] = name;
                else
                    holidays.partday[date] = name;
            }
            table.Dispose();
            return holidays;
        }

        /// <summary>
        /// Every holiday: date -> name.
        /// </summary>
        public System.Collections.Hashtable All { get { return all; } }
        /// <summary>
        /// Holds full-day holidays only, date to name. These are the dates WorkDay skips.
        /// </summary>
        public System.Collections.Hashtable Fullday { get { return fullday; } }
        /// <summary>
        /// Holds part-day holidays, date to name. They do not affect work-day counting.
        /// </summary>
        public System.Collections.Hashtable Partday { get { return partday; } }

        /// <summary>
        /// The holiday's name on the date, or null when it is none.
        /// </summary>
        public string Name(System.DateTime date)
        {
            // The time of day is ignored. A missing key makes the Hashtable return null, which the
            // cast passes through.
            return (string)all[date.Date];
        }

        /// <summary>
        /// Only Saturday and Sunday count; holidays are not considered here.
        /// </summary>
        public bool Weekend(System.DateTime date)
        {
            return date.DayOfWeek == System.DayOfWeek.Saturday || date.DayOfWeek == System.DayOfWeek.Sunday;
        }

        private bool WorkDay(System.DateTime date)
        {
            // Part-day holidays are treated as work days.
            return !Weekend(date) && !fullday.Contains(date.Date);
        }

        /// <summary>
        /// The date the given number of work days (neither weekend nor full-day holiday) after
        /// the date, or before it for a negative number.
        /// </summary>
        public System.DateTime AddWorkDays(System.DateTime date, int days)
        {
            // Counting starts from the next day, so the given date itself never counts, and zero
            // days returns the date unchanged. Example: from a Friday with days = 1, the loop
            // visits Saturday and Sunday without counting and stops on Monday. If that Monday is
            // in Fullday, it stops on Tuesday instead.
            int step = days < 0 ? -1 : 1;
            for (int n = System.Math.Abs(days); n > 0; )
            {
                // AddDays keeps the time of day, so the result carries the input's time.
                date = date.AddDays(step);
                if (WorkDay(date))
                    n--;
            }
            return date;
        }

        /// <summary>
        /// The work days from one date to the other, both included; negative when to is before
        /// from.
        /// </summary>
        public int MeasureWorkDays(System.DateTime from, System.DateTime to)
        {
            // Swapping the arguments and negating keeps the count inclusive in both directions.
            // Example: Friday to the following Monday gives 2, and Monday back to that Friday
            // gives -2.
            if (to.Date < from.Date)
                return -MeasureWorkDays(to, from);
            int n = 0;
            // Both ends are taken by date only, so a single calendar day gives 1 if it is a work
            // day and 0 otherwise.
            for (System.DateTime date = from.Date; date <= to.Date; date = date.AddDays(1))
                if (WorkDay(date))
                    n++;
            return n;
        }
        #endregion

        /// <summary>
        /// Runs only when stables has no entry for sholiday, so a second call leaves an existing
        /// module alone. It creates the form, its columns and a view page with a grid and a button.
        /// It then executes mds and seeds rows through CreateHolidays.
        /// </summary>
        public void CreateModul(DravaTor.DravaTorDictionary2 dictionary, DbCommand cmd)
        {
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'sholiday'";
            if (cmd.ExecuteScalar2() == 0)
            {
                MultipleDataSaver mds = new MultipleDataSaver();
                // firstForm supplies the application ID used for both the new form and the view
                // page.
                FormInfo firstForm = new FormInfo(FormInfo.User(cmd), true, cmd.Connection);
                //--------------------------------------------------------------------------
                FormInfo form = new FormInfo(0, null);
                form.System = true;
                form.App = firstForm.AppInfo.ID;
                form.Name = dictionary[100];
                form.DbName = "sholiday";
                // The ID returned by Save is what the columns, the grid query and the button refer
                // to.
                int formId = form.Save(Rights.Default, null, cmd);
                FormInfo.Create(form.ID, form.DbName, form.IndexPID, 0, 0, cmd);
                //--------------------------------------------------------------------------
                C.Columns.Title titleColumn = new C.Columns.Title(0, null);
                titleColumn.Form = formId;
                titleColumn.Text = dictionary[100];
                titleColumn.Save(cmd);
                //--------------------------------------------------------------------------
                string dict_156 = dictionary[101];
                //--------------------------------------------------------------------------
                C.Columns.TextBox column = new C.Columns.TextBox(0, dictionary, null);
                column.System = true;
                column.Form = formId;
                column.Name = dict_156;
                column.DbName = "name";
                column.RequiredField = true;
                column.Width = "300";
                column.MaxLength = 250;
                column.HelpText = dict_156;
                int columnId = column.Save(null, cmd);
                // ColumnInfo.Create is handed mds, which is executed once after every part is
                // declared. The name column gets the TextArea database type although its control
                // is a TextBox.
                ColumnInfo.Create(formId, "sholiday", column.ID, column.DbName, DbType.Get("TextArea", null, 0, cmd.Driver), false, null, cmd, mds);
                //--------------------------------------------------------------------------
                C.Columns.DatePicker column2 = new C.Columns.DatePicker(0, null);
                column2.System = true;
                column2.Form = formId;
                column2.Name = dictionary[235];
                column2.DbName = "date_";
                column2.Index = true;
                int column2Id = column2.Save(null, cmd);
                // The date column is indexed, and the grid below sorts by it.
                ColumnInfo.Create(formId, "sholiday", column2.ID, column2.DbName, DbType.Get("DatePicker", null, 0, cmd.Driver), column2.Index, column2.IndexColumns, cmd, mds);

                //--------------------------------------------------------------------------
                C.Columns.Space spaceColumn = new C.Columns.Space(0, null);
                spaceColumn.Form = formId;
                spaceColumn.Save(cmd);
                //--------------------------------------------------------------------------
                titleColumn = new C.Columns.Title(0, null);
                titleColumn.Form = formId;
                titleColumn.Text = dictionary[711];
                titleColumn.Style = 1;
                titleColumn.Save(cmd);
                //--------------------------------------------------------------------------    
                dict_156 = dictionary[723];
                C.Columns.CheckBox column3 = new C.Columns.CheckBox(0, dictionary, null);
                column3.System = true;
                column3.Form = formId;
                column3.Name = dict_156;
                column3.DbName = "partday";
                column3.Value = dictionary[1063];
                column3.MaxLength = 10;
                column3.Checked = false;
                column3.Save(null, cmd);
                // Load reads any non-empty partday as a part-day holiday, so whatever non-empty
                // value this checkbox stores counts as a part day there.
                ColumnInfo.Create(formId, "sholiday", column3.ID, column3.DbName, DbType.Get("CheckBox", null, column3.MaxLength, cmd.Driver), column3.Index, column3.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                // Nová čára
                spaceColumn = new C.Columns.Space(0, null);
                spaceColumn.Form = formId;
                spaceColumn.Line = true;
                spaceColumn.Save(cmd);
                //--------------------------------------------------------------------------
                ViewPageInfo viewPage = new ViewPageInfo(0, null);
                viewPage.App = firstForm.AppInfo.ID;
                viewPage.Name = dictionary[102];
                int viewPageId = viewPage.Save(Rights.Default, cmd);
                //--------------------------------------------------------------------------    
                C.ViewFields.DataGrid dataGrid = new C.ViewFields.DataGrid(0, null);
                dataGrid.ViewPage = viewPageId;
                dataGrid.Name = dictionary[102];
                // The grid lists holidays in ascending order of the date column and shows date and
                // name by default.
                dataGrid.Query = QueryBuilder.Save(0, formId, 0, column2Id, "ASC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
                dataGrid.DefaultColumns = new int[] { column2Id, columnId };
                dataGrid.Save(cmd);
                //--------------------------------------------------------------------------
                // Nová čára
                C.ViewFields.Space buttonSpace = new C.ViewFields.Space(0, null);
                buttonSpace.ViewPage = viewPageId;
                buttonSpace.Line = true;
                buttonSpace.Save(cmd);
                C.ViewFields.Button showEventButton = new C.ViewFields.Button(0, null);
                showEventButton.ViewPage = viewPageId;
                showEventButton.Name = dictionary[628];
                showEventButton.OnClickType = 1;
                showEventButton.Form = formId;
                showEventButton.Save(cmd);
                //--------------------------------------------------------------------------
                mds.Execute(cmd);
                // The seed file is chosen by the current Sys.Language.
                CreateHolidays(Sys.Language, cmd);
            }
        }

        /// <summary>
        /// Replaces the whole holiday table with the contents of the language's resource file. A
        /// missing file leaves the table and its history untouched.
        /// </summary>
        public static void CreateHolidays(string language, DbCommand cmd)
        {
            string path = System.Config.RootPath + "Config\\Resources\\" + language + "\\Holidays.txt";
            if (System.IO.File.Exists(path))
            {
                // Both sholiday and sholiday_history are emptied before loading, so earlier
                // entries and their history are removed.
                cmd.CommandText = "DELETE FROM sholiday";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DELETE FROM sholiday_history";
                cmd.ExecuteNonQuery();
                foreach (string s in Files.ReadLines(path, System.Text.Encoding.UTF8))
                {
                    // Each line is either date;name or date;name;partday. A line with any other
                    // field count, such as an empty line without a semicolon, is skipped.
                    string[] ss = s.Split(';');
                    // An exception on one line, for example a date Parser.ToDateTime2 cannot read,
                    // is swallowed, and the loop moves on to the next line.
                    try
                    {
                        if (ss.Length == 2)
                        {
                            DataSaver saver = new DataSaver("sholiday", 0, cmd);
                            // pform, pid, id2 and pid2 are all set to 0 for seeded rows.
                            saver.Add("pform", 0);
                            saver.Add("pid", 0);
                            saver.Add("id2", 0);
                            saver.Add("pid2", 0);
                            saver.Add("date_", Parser.ToDateTime2(ss[0]));
                            saver.Add("name", ss[1]);
                            saver.Execute();
                        } else if (ss.Length == 3)
                        {
                            DataSaver saver = new DataSaver("sholiday", 0, cmd);
                            saver.Add("pform", 0);
                            saver.Add("pid", 0);
                            saver.Add("id2", 0);
                            saver.Add("pid2", 0);
                            saver.Add("date_", Parser.ToDateTime2(ss[0]));
                            saver.Add("name", ss[1]);
                            // The third field is stored in partday as written. In the generated
                            // files it appears only on the two German entries marked Ja.
                            saver.Add("partday", ss[2]);
                            saver.Execute();
                        }
                    } catch { }
                }
            }
        }

        /// <summary>
        /// Writes the seed files that CreateHolidays reads, one per language (cs, de and fr),
        /// covering the years 2000 to 2020 inclusive. Fixed dates are written literally as
        /// day.month.year. Movable dates go through FormatDate of a User whose language is cs. Each
        /// line ends with CRLF.
        /// </summary>
        public static void GenerateHolidays()
        {
            // Česká republika
            DravaTor.C.User user = new DravaTor.C.User();
            user.Language = "cs";
            System.Text.StringBuilder cs = new System.Text.StringBuilder();
            // Německo
            System.Text.StringBuilder de = new System.Text.StringBuilder();
            // Francie
            System.Text.StringBuilder fr = new System.Text.StringBuilder();
            for (int d = 2000; d <= 2020; d++)
            {
                // ed is the Monday returned by Easter, so the German offsets land on fixed
                // weekdays. An offset of -4 is a Thursday, -3 a Friday, +38 a Thursday, +49 a
                // Monday and +59 a Thursday.
                System.DateTime ed = Easter(d);
                // Česká republika
                cs.Append("01.01."); cs.Append(d); cs.Append(";Nový rok\r\n");
                cs.Append(user.FormatDate(ed)); cs.Append(";Velikonoční pondělí\r\n");
                cs.Append("01.05."); cs.Append(d); cs.Append(";Svátek práce\r\n");
                cs.Append("08.05."); cs.Append(d); cs.Append(";Den vítězství\r\n");
                cs.Append("05.07."); cs.Append(d); cs.Append(";Den slovanských věrozvěstů Cyrila a Metoděje\r\n");
                cs.Append("06.07."); cs.Append(d); cs.Append(";Den upálení mistra Jana Husa\r\n");
                cs.Append("28.09."); cs.Append(d); cs.Append(";Den české státnosti\r\n");
                cs.Append("28.10."); cs.Append(d); cs.Append(";Den vzniku samostatného československého státu\r\n");
                cs.Append("17.11."); cs.Append(d); cs.Append(";Den boje za svobodu a demokracii\r\n");
                cs.Append("24.12."); cs.Append(d); cs.Append(";Štědrý den\r\n");
                cs.Append("25.12."); cs.Append(d); cs.Append(";1. svátek vánoční\r\n");
                cs.Append("26.12."); cs.Append(d); cs.Append(";2. svátek vánoční\r\n");
                // Německo
                de.Append("01.01."); de.Append(d); de.Append(";Neujahrstag\r\n");
                de.Append("06.01."); de.Append(d); de.Append(";Heilige Drei Könige\r\n");
                de.Append(user.FormatDate(ed.AddDays(-4))); de.Append(";Gründonnerstag\r\n");
                de.Append(user.FormatDate(ed.AddDays(-3))); de.Append(";Karfreitag\r\n");
                de.Append(user.FormatDate(ed)); de.Append(";Ostermontag\r\n");
                de.Append("01.05."); de.Append(d); de.Append(";Tag der Arbeit\r\n");
                de.Append(user.FormatDate(ed.AddDays(38))); de.Append(";Christi Himmelfahrt\r\n");
                de.Append(user.FormatDate(ed.AddDays(49))); de.Append(";Pfingstmontag\r\n");
                de.Append(user.FormatDate(ed.AddDays(59))); de.Append(";Fronleichnam\r\n");
                de.Append("08.08."); de.Append(d); de.Append(";Augsburger Friedensfest\r\n");
                de.Append("15.08."); de.Append(d); de.Append(";Mariä Himmelfahrt\r\n");
                de.Append("03.10."); de.Append(d); de.Append(";Tag der Deutschen Einheit\r\n");
                de.Append("31.10."); de.Append(d); de.Append(";Reformationstag\r\n");
                de.Append("01.11."); de.Append(d); de.Append(";Allerheiligen\r\n");
                // Buß- und Bettag is the last Wednesday before 23 November. For example, in 2016
                // the 23rd was itself a Wednesday, so the day falls on the 16th.
                System.DateTime time = new System.DateTime(d, 11, 22);
                // Starting from the 22nd and stepping back always ends between 16 and 22 November.
                while (time.DayOfWeek != System.DayOfWeek.Wednesday)
                    time = time.AddDays(-1);
                de.Append(user.FormatDate(time)); de.Append(";Buß- und Bettag\r\n");
                // The third field, Ja, makes CreateHolidays store these two entries with a partday
                // value, so Load treats them as part-day holidays.
                de.Append("24.12."); de.Append(d); de.Append(";Heiliger Abend;Ja\r\n");
                de.Append("25.12."); de.Append(d); de.Append(";1. Weihnachtsfeiertag\r\n");
                de.Append("26.12."); de.Append(d); de.Append(";2. Weihnachtsfeiertag\r\n");
                de.Append("31.12."); de.Append(d); de.Append(";Silvester;Ja\r\n");
                // Francie
                fr.Append("01.01."); fr.Append(d); fr.Append(";Jour de l'An\r\n");
                fr.Append(user.FormatDate(ed)); fr.Append(";Lundi de Pâques\r\n");
                fr.Append("01.05."); fr.Append(d); fr.Append(";Fete du Travail\r\n");
                fr.Append("08.05."); fr.Append(d); fr.Append(";Fete de la Victoire 1945\r\n");
                fr.Append(user.FormatDate(ed.AddDays(38))); fr.Append(";Ascension\r\n");
                fr.Append(user.FormatDate(ed.AddDays(49))); fr.Append(";Lundi de Pentecôte\r\n");
                fr.Append("14.07."); fr.Append(d); fr.Append(";14 Juillet\r\n");
                fr.Append("15.08."); fr.Append(d); fr.Append(";Assomption\r\n");
                fr.Append("01.11."); fr.Append(d); fr.Append(";Toussaint\r\n");
                fr.Append("11.11."); fr.Append(d); fr.Append(";Anniversaire de l'Armistice\r\n");
                fr.Append("25.12."); fr.Append(d); fr.Append(";Jour de Noël\r\n");
            }
            string rp = System.Config.RootPath;
            DravaTor.C.Files.Write(rp + "Config\\Resources\\cs\\Holidays.txt", cs.ToString());
            DravaTor.C.Files.Write(rp + "Config\\Resources\\de\\Holidays.txt", de.ToString());
            DravaTor.C.Files.Write(rp + "Config\\Resources\\fr\\Holidays.txt", fr.ToString());
        }

        /// <summary>
        /// Returns a Monday: the day after the Sunday reached from the date that the arithmetic
        /// below computes.
        /// </summary>
        private static System.DateTime Easter(int year)
        {
            int a = year % 19;
            int b = year / 100;
            int c = (b - (b / 4) - ((8 * b + 13) / 25) + 19 * a + 15) % 30;
            int d = c - (c / 28) * (1 - (c / 28) * (29 / (c + 1)) * ((21 - a) / 11));
            int e = (year + (year / 4) + d + 2 - b + (b / 4)) % 7;
            int f = d - e;
            // m comes out as 3 or 4, and dm is the day in that month; for m = 4 the 31 days of
            // March are subtracted. Worked for 2016: a = 2, b = 20, c = 2, d = 2, e = 3, f = -1, m
            // = 3 and dm = 27, giving 27 March 2016.
            int m = 3 + ((f + 40) / 44);
            int dm = f + 28 - 31 * (m / 4);
            int Y = year;
            System.DateTime date = new System.DateTime(Y, m, dm);
            // If the computed date is not already a Sunday, it moves forward to the next one. 27
            // March 2016 is a Sunday, so it stays, and the added day makes the result 28 March.
            while (date.DayOfWeek != System.DayOfWeek.Sunday)
                date = date.AddDays(1);
            date = date.AddDays(1);
            return date;
        }
    }
}
