/*
 * Reads the default columns of a query from sdefaultcolumns joined with scolumns, either through
 * the cache or straight from the database, depending on Cache.UseCache. The DataTable Get returns
 * full column rows filtered by form and rights, translated and with db names updated. The
 * ArrayList Get returns only the column ids of one ctype. When none are stored and empty results
 * aren't wanted, it falls back to the columns of the query's form. Both Get and
 * RemoveInvalidColumns decide each row through InvalidColumn.
 */
using System.Data;
using System.Collections;

namespace DravaTor.C
{
    public class DefaultColumns
    {
        /// <summary>
        /// The sdefaultcolumns type codes (ctype) of the time table: from, to, the two column lists,
        /// the title and the from-to column.
        /// </summary>
        public enum Types
        {
            TimeTableFrom = 0,
            TimeTableTo = 1,
            TimeTableColumns = 2,
            TimeTableResources = 3,
            TimeTableTop = 5,
            TimeTableFromTo = 7
        }

        /// <summary>
        /// Selects the default columns of every query, with no WHERE and no rights join; the cached
        /// branches pass the column name query and qb.ID to Cache.ArrayList and check rights row by
        /// row afterwards, while the uncached SQL filters by query and joins scolumns_rights
        /// itself.
        /// </summary>
        private const string query = "SELECT sdefaultcolumns.id AS id, sdefaultcolumns.query AS query, sdefaultcolumns.type AS ctype, sdefaultcolumns.columnid AS columnid, scolumns.name AS name, scolumns.name2 AS name2, scolumns.dbname AS dbname, scolumns.form AS form, scolumns.type AS type, scolumns.validation AS validation, scolumns.symbol AS symbol, scolumns.alignment AS alignment, scolumns.width AS width, scolumns.readonly AS readonly, scolumns.hidden AS hidden, scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, scolumns.editmode AS editmode, scolumns.hidefooter AS hidefooter, scolumns.showfilter AS showfilter, scolumns.filterquery AS filterquery, scolumns.filterrpp AS filterrpp, scolumns.filtergroup AS filtergroup, scolumns.def AS def, scolumns.visible AS visible FROM sdefaultcolumns INNER JOIN scolumns ON sdefaultcolumns.columnid = scolumns.id ORDER BY sdefaultcolumns.sortid, sdefaultcolumns.id";

        public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
        {
            Cache.Clear("sdefaultcolumns", 0, disableCacheForAWhile, conn);
        }

        public static DataTable Get(QueryBuilder qb, User user, DbConnection conn)
        {
            DataTable columns;
            if (Cache.UseCache("sdefaultcolumns", 0, conn)) {
                // The rows returned here belong to the cache, so the valid ones are copied into a
                // new table rather than used directly.
                ArrayList rows = Cache.ArrayList("sdefaultcolumns", 0, query, "", "query", qb.ID, conn);
                // No cached rows gives a table with no columns at all, not an empty table with the
                // query's schema.
                if (rows == null || rows.Count == 0) {
                    columns = new DataTable();
                } else {
                    // Clone copies only the schema; rows are added from ItemArray because a
                    // DataRow of the cached table cannot be added to another table, and this keeps
                    // the translation below from changing the cached rows.
                    columns = ((DataRow)rows[0]).Table.Clone();
                    foreach (DataRow row in rows) {
                        // Here InvalidColumn gets the user, so a non-administrator's rights are
                        // checked per row through Rights.HasRights.
                        if (!InvalidColumn(row, qb, user, conn)) {
                            columns.Rows.Add(row.ItemArray);
                        }
                    }
                    // Translation runs after filtering, so only kept rows are translated; name2 is
                    // also evaluated by StringAnalyzer in TranslateNames2.
                    Dictionary.TranslateNames2(columns, user, conn);
                    GridColumns.UpdateDbNames(columns, qb);
                }
            } else {
                // For non-administrators the inner join with scolumns_rights plus
                // Rights.UserCondition restricts the rows in SQL; qb.ID is concatenated into the
                // text.
                columns = Data.Get(
                    "SELECT sdefaultcolumns.id AS id, sdefaultcolumns.type AS ctype, sdefaultcolumns.columnid AS columnid, " +
                    "scolumns.name AS name, scolumns.name2 AS name2, scolumns.dbname AS dbname, scolumns.form AS form, " +
                    "scolumns.type AS type, scolumns.validation AS validation, scolumns.symbol AS symbol, " +
                    "scolumns.alignment AS alignment, scolumns.width AS width, scolumns.readonly AS readonly, scolumns.hidden AS hidden, " +
                    "scolumns.time AS time, scolumns.dayprefix AS dayprefix, scolumns.allowchanges AS allowchanges, scolumns.pdf AS pdf, " +
                    "scolumns.editmode AS editmode, scolumns.hidefooter AS hidefooter, scolumns.showfilter AS showfilter, " +
                    "scolumns.filterquery AS filterquery, scolumns.filterrpp AS filterrpp, scolumns.filtergroup AS filtergroup, scolumns.def AS def, " +
                    "scolumns.visible AS visible " +
                    "FROM sdefaultcolumns INNER JOIN scolumns ON sdefaultcolumns.columnid = scolumns.id" +
                    (user.AdministratorRights ? "" : " INNER JOIN scolumns_rights ON scolumns.id = scolumns_rights.columnid") +
                    " WHERE sdefaultcolumns.query = " + qb.ID +
                    (user.AdministratorRights ? "" : Rights.UserCondition("scolumns_rights", user)) +
                    " ORDER BY sdefaultcolumns.sortid, sdefaultcolumns.id",
                    conn);
                // Rights were already applied in SQL, so InvalidColumn gets a null user and only
                // checks columns 1 and 2, the query's form and the joined forms.
                RemoveInvalidColumns(columns, qb, null, conn);
                // The join can return a column once per matching rights entry, which is why only
                // non-administrator results go through DistinctEntries.
                if (!user.AdministratorRights) {
                    DataSaverSynchro.DistinctEntries(columns);
                }
                Dictionary.TranslateNames2(columns, user, conn);
                GridColumns.UpdateDbNames(columns, qb);
            }
            return columns;
        }

        /// <summary>
        /// Returns the column ids stored for ctype type. If none are stored and returnemptytoo is
        /// false, types 1 and 2 take their ids from the form's columns instead, and any other type
        /// stays empty.
        /// </summary>
        public static ArrayList Get(QueryBuilder qb, int type, bool returnemptytoo, User user, DbConnection conn)
        {
            ArrayList columns = new ArrayList();
            if (Cache.UseCache("sdefaultcolumns", 0, conn)) {
                ArrayList rows = Cache.ArrayList("sdefaultcolumns", 0, query, "", "query", qb.ID, conn);
                if (rows != null) {
                    foreach (DataRow row in rows) {
                        if ((int)row["ctype"] == type) {
                            columns.Add((int)row["columnid"]);
                        }
                    }
                }
            } else {
                // Unlike the cached query, ties in sortid are not ordered by id here.
                DataTable defaultcolumns = Data.Get(
                    "SELECT columnid FROM sdefaultcolumns WHERE query = " + qb.ID + " AND type = " + type + " ORDER BY sortid", conn);
                foreach (DataRow row in defaultcolumns.Rows) {
                    columns.Add((int)row["columnid"]);
                }
                defaultcolumns.Dispose();
                defaultcolumns = null;
            }

            // With returnemptytoo the stored list comes back as is, even when empty, and the form
            // fallback below is skipped.
            if (returnemptytoo) {
                return columns;
            }

            if (columns.Count == 0) {
                if (type == 1) {
                    // Type 1 takes the id of every row ColumnInfo.Get returns with these flags, in
                    // that order.
                    DataTable formColumns = ColumnInfo.Get(qb.FormInfo.ID, true, false, true, user, conn);
                    foreach (DataRow row in formColumns.Rows) {
                        columns.Add((int)row["id"]);
                    }
                    formColumns.Dispose();
                    formColumns = null;
                } else if (type == 2) {
                    // Type 2 cleans the form's columns in three passes: drop unnamed non-Space
                    // rows, drop trailing Space rows, then skip leading and repeated Space rows.
                    DataTable formColumns = ColumnInfo.Get(qb.FormInfo.ID, false, true, true, user, conn);
                    for (int i = 0; i < formColumns.Rows.Count; i++) {
                        // Rows with no dbname are dropped unless they are Space rows; i-- rechecks
                        // the row that moved into index i.
                        if (formColumns.Rows[i]["dbname"].ToString().Length == 0 && formColumns.Rows[i]["type"].ToString() != "Space") {
                            formColumns.Rows.RemoveAt(i);
                            i--;
                        }
                    }
                    // Trailing Space rows are removed from the end, stopping at the last non-Space
                    // row.
                    for (int i = formColumns.Rows.Count - 1; i >= 0; i--) {
                        if (formColumns.Rows[i]["type"].ToString() == "Space") {
                            formColumns.Rows.RemoveAt(i);
                        } else {
                            break;
                        }
                    }

                    // type2 holds the type of the last added row and starts as Space, so leading
                    // Space rows are skipped and a run of Space rows adds only one; && binds
                    // before ||. Example: Space, A, Space, Space, B gives A, 2, B.
                    string type2 = "Space";
                    foreach (DataRow row in formColumns.Rows) {
                        if (row["dbname"].ToString() != "" || row["type"].ToString() == "Space" && type2 != "Space") {
                            type2 = row["type"].ToString();
                            if (type2 == "Space") {
                                // Every kept Space row is returned as id 2, which InvalidColumn
                                // always accepts; the id is written into formColumns, which is
                                // disposed right after.
                                row["id"] = 2;
                            }
                            columns.Add((int)row["id"]);
                        }
                    }
                    formColumns.Dispose();
                    formColumns = null;
                }
            }

            return columns;
        }

        public static void RemoveInvalidColumns(DataTable value, QueryBuilder qb, User user, DbConnection conn)
        {
            // i-- after RemoveAt makes the loop check the row that moved into index i; the removed
            // rows leave the table.
            for (int i = 0; i < value.Rows.Count; i++) {
                if (InvalidColumn(value.Rows[i], qb, user, conn)) {
                    value.Rows.RemoveAt(i);
                    i--;
                }
            }
        }

        public static void RemoveInvalidColumns(ArrayList value, QueryBuilder qb, User user, DbConnection conn)
        {
            // Removes entries from the list only; the DataRows and their table are left as they
            // are.
            for (int i = 0; i < value.Count; i++) {
                if (InvalidColumn((DataRow)value[i], qb, user, conn)) {
                    value.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// True when the row should be removed: its column is neither column 1 or 2 nor of the
        /// query's form or a joined form, or a user who is not an administrator has no rights to it
        /// (column 1 needs none).
        /// </summary>
        private static bool InvalidColumn(DataRow row, QueryBuilder qb, User user, DbConnection conn)
        {
            bool valid = false;

            int id = (int)row["columnid"];
            // Columns 1 and 2 are accepted for any form; 2 is also the id the ArrayList Get gives
            // to Space entries.
            if (id == 1 || id == 2) {
                valid = true;
            } else {
                int form = (int)row["form"];
                if (form == qb.FormInfo.ID) {
                    valid = true;
                } else {
                    // Joins may be null; then only the query's own form makes a column valid.
                    if (qb.Joins != null) {
                        foreach (DataRow row2 in qb.Joins) {
                            if (form == (int)row2["form"]) {
                                valid = true;
                                break;
                            }
                        }
                    }
                }
            }

            //administrators have all columns
            if (valid && user != null && !user.AdministratorRights && id != 1) {
                // A null user skips this check, which the uncached Get relies on because its SQL
                // already joined the rights.
                valid = Rights.HasRights("scolumns_rights", "columnid", id, user, conn);
            }

            return !valid;
        }
    }
}
