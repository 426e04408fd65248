/*
 * Holds one script variable: a single value or an array of values, plus the matching record ids,
 * read from one column of a query result. The variable is later rendered as text or copied into a
 * one-row DataTable. ReadFromQuery fills Value, ID, DbType and LineIndex from a DataTable. Values
 * and IDs turn either a scalar or an array into an object array, and ToString and CopyToDataTable
 * both build on Values. Variables are addressed by position, and Name maps that position to the
 * letter label used both in tables and in list items.
 */
using System;
using System.Data;
using System.Text;
using System.Web.UI.WebControls;
using DravaTor;

namespace DravaTor.C
{
    public class ScriptVariable
    {
        /// <summary>
        /// Either a single object or an object[]; Values turns both shapes into an array, so
        /// readers go through it rather than casting.
        /// </summary>
        public object Value;
        public object Value_Backup;
        /// <summary>
        /// Same shape as Value; ReadFromQuery sets it to null when the column carries no per-row
        /// id.
        /// </summary>
        public object ID;
        public object ID_Backup;
        public string DbType;
        public int LineIndex;

        public FormInfo FormInfo = null;
        public ColumnInfo ColumnInfo = null;

        public ScriptVariable()
        {
            Declare(null);
        }

        public void Declare(string dbtype)
        {
            this.Value = null;
            this.ID = null;
            this.DbType = dbtype;
            // -1 marks a variable that has not yet been filled from a query line.
            this.LineIndex = -1;
        }

        // vrací načtené hodnoty
        public object[] ReadFromQuery(int lineIndex, FormInfo fi, ColumnInfo ci, DataTable value, bool mlb_SimpleArray)
        {
            this.DbType = ci.DbType;
            this.LineIndex = lineIndex;

            this.FormInfo = fi;
            this.ColumnInfo = ci;

            // No ids are kept when the column ID is 1, or when it is above 1 and belongs to a form
            // other than fi. Otherwise the "id" cell of each row is collected, so 3 rows give a
            // 3-element array.
            if (ci.ID == 1 || ((ci.ID > 1) && (ci.Form != fi.ID)))
            {
                this.ID = null;
            }
            else
            {
                object[] idValue = new object[value.Rows.Count];
                for (int row = 0; row < idValue.Length; row++)
                {
                    idValue[row] = value.Rows[row]["id"];
                }
                this.ID = idValue;
            }

            // The MultiListBox path stores Parser.ToArray's result and returns null, so callers
            // get an array back only from the per-row path.
            if (mlb_SimpleArray && ci.Type == "MultiListBox")
            {
                this.Value = Parser.ToArray(value, ci.Alias, ci.Type);
                return null;
            }
            else
            {
                object[] tmp = new object[value.Rows.Count];
                for (int row = 0; row < tmp.Length; row++)
                {
                    tmp[row] = value.Rows[row][ci.Alias];
                }
                // Value and the returned array are the same instance, so a change made through
                // either is seen by both.
                this.Value = tmp;
                return tmp;
            }
        }

        /// <summary>
        /// Joins every value with separator, and DateTime values go through Parser.FormatDateTime
        /// for the user. When dbnull is false, an element that renders as empty becomes "0" for
        /// Integer and Double; values 4 and empty then give "4, 0" with ", ".
        /// </summary>
        public string ToString(bool dbnull, string separator, User user)
        {
            StringBuilder sb = new StringBuilder();
            object[] values = this.Values(false);
            for (int i = 0; i < values.Length; i++)
            {
                if (i != 0)
                {
                    sb.Append(separator);
                }
                if (values[i] is System.DateTime)
                {
                    sb.Append(Parser.FormatDateTime(values[i], user));
                }
                else
                {
                    string valueString = Parser.ToString(values[i]);
                    if (valueString.Length == 0 && (!dbnull))
                    {
                        if (this.DbType == "Integer" || this.DbType == "Double")
                        {
                            valueString = "0";
                        }
                    }
                    sb.Append(valueString);
                }
            }
            return sb.ToString();
        }

        public object[] Values(bool allowEmptyArray)
        {
            return Values(this.Value, allowEmptyArray);
        }

        public object[] IDs(bool allowEmptyArray)
        {
            return Values(this.ID, allowEmptyArray);
        }

        /// <summary>
        /// A non-array input, null included, becomes a one-element array. An empty array becomes
        /// {null} unless allowEmptyArray is set, so values[0] exists.
        /// </summary>
        public static object[] Values(object value, bool allowEmptyArray)
        {
            object[] values = (value is object[]) ? (object[])value : new object[] { value };
            if (values.Length == 0 && (!allowEmptyArray))
            {
                return new object[1];
            }
            else
            {
                return values;
            }
        }

        /// <summary>
        /// 1 gives "A" and 26 gives "Z"; from 27 on a leading "A" is added, so 27 gives "AA" and 28
        /// gives "AB".
        /// </summary>
        public static string Name(int id)
        {
            if (id <= 26)
            {
                return (Convert.ToChar(64 + id)).ToString();
            }
            else
            {
                return "A" + Convert.ToChar(64 + id - 26);
            }
        }

        public static ListItem ListItem(int id) {
            // For id 3 the item shows "(C)" and carries the value "V3".
            return new ListItem("(" + Name(id) + ")", "V" + id);
        }

        /// <summary>
        /// Writes variables 1 onward into row 0 as columns named by Name(i), and index 0 is
        /// skipped. A single value gets a column typed from its DbType and is left unset when null.
        /// Several values go into a string column as one ", "-joined text. Columns.Add throws if a
        /// column of that name already exists.
        /// </summary>
        public static void CopyToDataTable(ScriptVariable[] variables, DataTable value, User user)
        {
            // Row 0 must exist before any cell is written below.
            if (value.Rows.Count == 0)
            {
                value.Rows.Add(value.NewRow());
            }
            for (int i = 1; i < variables.Length; i++)
            {
                string varName = ScriptVariable.Name(i);
                object[] values = variables[i].Values(false);
                if (values.Length == 1)
                {
                    value.Columns.Add(varName, DravaTor.DbType.GetSystemType(variables[i].DbType));
                    if (values[0] != null)
                    {
                        value.Rows[0][varName] = values[0];
                    }
                }
                else
                {
                    value.Columns.Add(varName);
                    value.Rows[0][varName] = variables[i].ToString(true, ", ", user);
                }
            }
        }
    }
}
