/*
 * Puts the DataSet into the connection's Container, then returns the string result of the named
 * external merge function called through that connection.
 */
using System.Data;
using DravaTor;

namespace SqlBackup
{
    class MergeDatabase
    {
        public static string Eval(DataSet ds, DbConnection conn)
        {
            conn.Container.Add(ds);
            return ExternalFunctions.ngef("NETGenium.MergeDatabase", new string[0], false, null, conn);
        }
    }
}
