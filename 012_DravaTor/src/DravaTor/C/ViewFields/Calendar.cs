/*
 * Holds the settings of one calendar view field, loaded from a cached view-field row and saved
 * back with its rights as an "sviewfields" row of type "Calendar". The constructor reads the row
 * and the rights, and the properties expose them. Save writes all fields, takes the returned id
 * and then stores the rights under it. Color, DenyOpen and HideHolidays are kept in the "def",
 * "byvalues" and "copyrows" columns, and the constructor and Save must agree on that mapping.
 */
using System.Collections;
using System.Data;
using DravaTor;

namespace DravaTor.C.ViewFields
{
    internal class Calendar
    {
        private int id;
        private int viewpage = 0;
        private bool system = false;
        private int sortid = 1000;
        private string name = "";
        private int query = 0;
        private string color = "";
        private bool newRecord = false;

        private bool multiCalendar = false;
        private bool denyOpen = false;
        private bool hideholidays = false;

        public const int ColumnFrom = 0;
        public const int ColumnTo = 1;
        public const int ColumnText = 2;
        public const int ColumnToolTip = 3;
        public const int ColumnColor = 4;
        public const int ColumnFromTo = 7;

        private ArrayList rights = DravaTor.C.Rights.Default;

        /// <summary>
        /// Id 0 returns with all defaults and the Default rights. For any other id the rights are
        /// loaded even when no cached row is found, and id then stays 0.
        /// </summary>
        public Calendar(int id, DbConnection conn)
        {
            if (id == 0)
            {
                return;
            }
            DataRow row = ViewFieldInfo.FromCache(id, conn);
            if (row != null)
            {
                this.id = id;
                this.system = Parser.ToBool(row["system"]);
                this.viewpage = Parser.ToInt32(row["viewpage"]);
                this.sortid = Parser.ToInt32(row["sortid"]);
                this.name = row["name"].ToString();
                this.query = Parser.ToInt32(row["query"]);
                // Color is read from the "def" column, and Save writes it back there.
                this.color = row["def"].ToString();
                this.multiCalendar = Parser.ToBool(row["multicalendar"]);
                this.newRecord = Parser.ToBool(row["newrecord"]);
                // DenyOpen comes from "byvalues" and HideHolidays from "copyrows", the same
                // columns Save uses.
                this.denyOpen = Parser.ToBool(row["byvalues"]);
                this.hideholidays = Parser.ToBool(row["copyrows"]);
            }
            this.rights = ViewFieldInfo.LoadRights(id, conn);
        }

        public int ID
        {
            get
            {
                return this.id;
            }
        }
        public int ViewPage
        {
            set
            {
                this.viewpage = value;
            }
        }
        public bool System
        {
            get
            {
                return this.system;
            }
            set
            {
                this.system = value;
            }
        }
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
        public int Query
        {
            get
            {
                return this.query;
            }
            set
            {
                this.query = value;
            }
        }
        public string Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.color = value;
            }
        }
        public bool MultiCalendar
        {
            get
            {
                return this.multiCalendar;
            }
            set
            {
                this.multiCalendar = value;
            }
        }
        public bool NewRecord
        {
            get
            {
                return this.newRecord;
            }
            set
            {
                this.newRecord = value;
            }
        }
        public bool DenyOpen
        {
            get
            {
                return this.denyOpen;
            }
            set
            {
                this.denyOpen = value;
            }
        }
        public bool HideHolidays
        {
            get
            {
                return this.hideholidays;
            }
            set
            {
                this.hideholidays = value;
            }
        }
        public ArrayList Rights
        {
            get
            {
                return this.rights;
            }
            set
            {
                this.rights = value;
            }
        }

        /// <summary>
        /// Booleans are written as "True" or "False" text, while query and sortid are written as
        /// numbers.
        /// </summary>
        public int Save(DbCommand cmd)
        {
            DataSaver ds = new DataSaver("sviewfields", this.id, cmd);
            ds.Add("system", this.system.ToString());
            ds.Add("viewpage", this.viewpage);
            ds.Add("sortid", this.sortid);
            ds.Add("type", "Calendar");
            ds.Add("name", this.name);
            ds.Add("query", this.query);
            ds.Add("def", this.color);
            ds.Add("newrecord", this.newRecord.ToString());
            ds.Add("multicalendar", this.multiCalendar.ToString());
            ds.Add("byvalues", this.denyOpen.ToString());
            ds.Add("copyrows", this.hideholidays.ToString());
            // Rights follow Execute so that they are saved under the id it returns.
            this.id = ds.Execute();

            DravaTor.C.Rights.Save_ViewField(this.id, this.rights, cmd);

            return this.id;
        }
    }
}
