/*
 * Handles external function calls: testing or a null connection yields an empty string, and
 * otherwise the connection's not-found handler supplies the result.
 */
namespace DravaTor
{
    public class ExternalFunctions
    {
        public static string ngef(string id, string[] args, bool test, DbCommand cmd, DbConnection conn)
        {
            // never, ever, execute an external function during function testing.            

            if (test)
            {
                return "";
            }
            else if (conn != null)
            {                
                return conn.ExternalFunctionNotFound(id, cmd);
            }

            // Reached only when conn is null and not testing.
            return "";
        }
    }
}
