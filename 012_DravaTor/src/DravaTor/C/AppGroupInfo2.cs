/*
 * Exports whole application groups by turning a list of group ids into an app condition and a
 * groups table, both handed to AppInfo2.Export.
 */
using System.Web;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.C
{
    /// <summary>
    /// Summary description for AppGroupInfo2.
    /// </summary>
    public class AppGroupInfo2
    {
        public static string Export(ArrayList appgroups, bool includeData, bool includeFiles, bool renameToCopy, bool exportAsDemo)
        {
            // The id text goes inside SQL IN (...) twice: once to pick apps whose appgroup is
            // listed, and once to load the listed groups ordered by sortid.
            string appgroupsString = Parser.ToString_Int32(appgroups);
            
            return AppInfo2.Export(" [app] IN (SELECT [id] FROM [sapps] WHERE [appgroup] IN ( " + appgroupsString + "))", includeData, includeFiles, renameToCopy, Sys.DT("SELECT * FROM [sappgroups] WHERE [id] IN (" + appgroupsString + ") ORDER BY [sortid]"), exportAsDemo);
        }
    }
}
