/*
 * Holds the settings of one data-set view field and the list of data grids related to it. The
 * constructor reads a cached view-field row, its rights and the "srelations" rows for the id. Save
 * writes an "sviewfields" row of type "DataSet", then replaces that id's relation rows with the
 * current list and saves the rights.
 */
using System;
using System.Collections;
using System.Data;
using DravaTor.C;

namespace DravaTor.C.ViewFields
{
    internal class DataSet
    {
        private int id;
        private int viewpage = 0;
        private bool system = false;
        private int sortid = 1000;
        private string name = "";
        private string width = "";
        private bool activateSearch = false;

        private ArrayList rights = DravaTor.C.Rights.Default;
        /// <summary>
        /// Holds the raw "datagrid" values as the reader returns them; Save concatenates each one
        /// into the SQL text.
        /// </summary>
        private ArrayList relations = new ArrayList();

        public DataSet(int id, DbConnection conn)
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
                this.width = row["width"].ToString();
                // ActivateSearch is kept in the "copyrows" column, matching Save.
                this.activateSearch = Parser.ToBool(row["copyrows"]);
            }
            this.rights = ViewFieldInfo.LoadRights(id, conn);

            // Runs for any non-zero id, even when no cached row was found.
            DbCommand cmd = new DbCommand("SELECT datagrid FROM srelations WHERE viewfield = " + id, conn);
            DbDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                this.relations.Add(dr[0]);
            }
            dr.Close();
            cmd.Dispose();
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
        public string Width
        {
            get
            {
                return this.width;
            }
            set
            {
                this.width = value;
            }
        }
        public bool ActivateSearch
        {
            get
            {
                return this.activateSearch;
            }
            set
            {
                this.activateSearch = value;
            }
        }
        public ArrayList Relations
        {
            get
            {
                return this.relations;
            }
            set
            {
                this.relations = value;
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

        public int Save(DbCommand cmd)
        {
            DataSaver ds = new DataSaver("sviewfields", this.id, cmd);
            ds.Add("system", this.system.ToString());
            ds.Add("viewpage", this.viewpage);
            ds.Add("sortid", this.sortid);
            ds.Add("type", "DataSet");
            ds.Add("name", this.name);
            if (this.width == "")
            {
                ds.Add("width", DBNull.Value);
            }
            else
            {
                ds.Add("width", this.width);
            }
            ds.Add("copyrows", this.activateSearch.ToString());
            this.id = ds.Execute();

            // Deleting and then inserting makes the stored set equal to the list. With id 15 and
            // relations {4, 8}, all old rows for 15 are removed and (15, 4) and (15, 8) are added;
            // an empty list leaves none. This step follows Execute so that it uses the returned
            // id.
            cmd.CommandText = "DELETE FROM srelations WHERE viewfield = " + this.id;
            cmd.ExecuteNonQuery();
            for (int i = 0; i < this.relations.Count; i++)
            {
                cmd.CommandText = "INSERT INTO srelations (viewfield, datagrid) VALUES ("
                  + this.id + ", " + this.relations[i] + ")";
                cmd.ExecuteNonQuery();
            }

            DravaTor.C.Rights.Save_ViewField(this.id, this.rights, cmd);

            return this.id;
        }
    }
}
