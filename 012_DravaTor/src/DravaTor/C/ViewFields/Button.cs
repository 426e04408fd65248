/*
 * Holds the settings of one button placed on a view page, loaded from a cached view-field row and
 * written back as an "sviewfields" row of type "Button" together with its rights. The constructor
 * fills the fields from that row and loads the rights, and the properties let an editor change
 * them. Save writes every field, takes the resulting id and then saves the rights under it.
 * Several properties are stored in columns named for other purposes, so the constructor and Save
 * must use the same column for each one.
 */
using System;
using System.Collections;
using System.Data;
using DravaTor.C;

namespace DravaTor.C.ViewFields
{
    internal class Button
    {
        /// <summary>
        /// Codes stored in the "texttype" column and held in OnClickType. The numbers do not follow
        /// declaration order, so compare by constant, not by position.
        /// </summary>
        public const int Type_JavaScript = 0;
        public const int Type_Form = 1;
        public const int Type_ViewPage = 4;
        public const int Type_PrintTemplate = 2;
        public const int Type_Script = 3;
        public const int Type_Save = 5;

        private int id;
        private int viewpage = 0;
        private bool system = false;
        /// <summary>
        /// No property sets this; the loaded value, or 1000, is written back unchanged.
        /// </summary>
        private int sortid = 1000;
        private string name = "";
        private int onClickType = Type_JavaScript;
        private string onclick = "";
        private int form = 0;
        private int gotoViewPage = 0;
        private string printTemplate = "";
        private string width = "";
        private bool hidden = false;
        private bool runScript = false;
        private bool copyRows = false;
        private int sheet = 0;
        private bool alternateColor = false;
        private bool byValues = false;
        private bool sheets = true;
        private bool pdf = false;
        private bool email = false;
        /// <summary>
        /// Kept as is when id is 0; otherwise replaced by the rights loaded for the id.
        /// </summary>
        private ArrayList rights = DravaTor.C.Rights.Default;

        public Button(int id, DbConnection conn)
        {
            // Id 0 keeps every default, including the Default rights, and reads nothing from the
            // database.
            if (id == 0)
            {
                return;
            }
            DataRow row = ViewFieldInfo.FromCache(id, conn);
            // If no cached row exists, id stays 0 and the defaults remain, yet rights are still
            // loaded for the given id below.
            if (row != null)
            {
                this.id = id;
                this.system = Parser.ToBool(row["system"]);
                this.viewpage = Parser.ToInt32(row["viewpage"]);
                this.sortid = Parser.ToInt32(row["sortid"]);
                this.name = row["name"].ToString();
                this.onClickType = Parser.ToInt32(row["texttype"]);
                this.onclick = row["onclick"].ToString();
                this.form = Parser.ToInt32(row["form"]);
                this.gotoViewPage = Parser.ToInt32(row["gotoviewpage"]);
                this.printTemplate = row["printtemplate"].ToString();
                this.width = row["width"].ToString();
                // Hidden is stored in "newrecord" and Email further down in "excelimport"; Save
                // writes them back to those same columns.
                this.hidden = Parser.ToBool(row["newrecord"]);
                this.runScript = Parser.ToBool(row["runscript"]);
                this.copyRows = Parser.ToBool(row["copyrows"]);
                this.sheet = Parser.ToInt32(row["sheet"]);
                this.alternateColor = Parser.ToBool(row["alternatecolor"]);
                this.byValues = Parser.ToBool(row["byvalues"]);
                this.sheets = Parser.ToBool(row["sheets"]);
                this.pdf = Parser.ToBool(row["pdf"]);
                this.email = Parser.ToBool(row["excelimport"]);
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
        /// <summary>
        /// Write-only; the view page is read back only by Save.
        /// </summary>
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
        public int OnClickType
        {
            get
            {
                return this.onClickType;
            }
            set
            {
                this.onClickType = value;
            }
        }
        public string OnClick
        {
            get
            {
                return this.onclick;
            }
            set
            {
                this.onclick = value;
            }
        }
        public int Form
        {
            get
            {
                return this.form;
            }
            set
            {
                this.form = value;
            }
        }
        public int GotoViewPage
        {
            get
            {
                return this.gotoViewPage;
            }
            set
            {
                this.gotoViewPage = value;
            }
        }
        public string PrintTemplate
        {
            get
            {
                return this.printTemplate;
            }
            set
            {
                this.printTemplate = value;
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
        public bool Hidden
        {
            get
            {
                return this.hidden;
            }
            set
            {
                this.hidden = value;
            }
        }
        public bool RunScript
        {
            get
            {
                return this.runScript;
            }
            set
            {
                this.runScript = value;
            }
        }
        public bool CopyRows
        {
            get
            {
                return this.copyRows;
            }
            set
            {
                this.copyRows = value;
            }
        }
        public int Sheet
        {
            get
            {
                return this.sheet;
            }
            set
            {
                this.sheet = value;
            }
        }
        public bool AlternateColor
        {
            get
            {
                return this.alternateColor;
            }
            set
            {
                this.alternateColor = value;
            }
        }
        public bool ByValues
        {
            get
            {
                return this.byValues;
            }
            set
            {
                this.byValues = value;
            }
        }
        public bool Sheets
        {
            get
            {
                return this.sheets;
            }
            set
            {
                this.sheets = value;
            }
        }
        public bool Pdf
        {
            get
            {
                return this.pdf;
            }
            set
            {
                this.pdf = value;
            }
        }
        public bool Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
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
        /// Booleans and form are written as their ToString text, such as "True" or "False". Returns
        /// the id that Execute yields, which also replaces this.id.
        /// </summary>
        public int Save(DbCommand cmd)
        {
            DataSaver ds = new DataSaver("sviewfields", this.id, cmd);
            ds.Add("system", this.system.ToString());
            ds.Add("viewpage", this.viewpage);
            ds.Add("sortid", this.sortid);
            ds.Add("type", "Button");
            ds.Add("name", this.name);
            ds.Add("texttype", this.onClickType);
            ds.Add("onclick", this.onclick);
            ds.Add("form", this.form.ToString());
            ds.Add("gotoviewpage", this.gotoViewPage);
            ds.Add("printtemplate", this.printTemplate);
            // A NULL width loads as "" through ToString, so writing DBNull for "" keeps it NULL
            // across a load and save.
            if (this.width == "")
            {
                ds.Add("width", DBNull.Value);
            }
            else
            {
                ds.Add("width", this.width);
            }
            ds.Add("newrecord", this.hidden.ToString());
            ds.Add("runscript", this.runScript.ToString());
            ds.Add("copyrows", this.copyRows.ToString());
            ds.Add("sheet", this.sheet);
            ds.Add("alternatecolor", this.alternateColor.ToString());
            ds.Add("byvalues", this.byValues.ToString());
            ds.Add("sheets", this.sheets.ToString());
            ds.Add("pdf", this.pdf.ToString());
            ds.Add("excelimport", this.email.ToString());
            this.id = ds.Execute();

            // Rights are written only after Execute, so that they use the id it returns rather
            // than the one held before.
            DravaTor.C.Rights.Save_ViewField(this.id, this.rights, cmd);

            return this.id;
        }
    }
}
