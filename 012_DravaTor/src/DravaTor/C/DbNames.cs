/*
 * Keeps the fixed names of database tables and fields as public string constants, so code that
 * builds queries or reads records shares one spelling instead of repeating literals; it holds no
 * state and has no behavior.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.C
{
    /// <summary>
    /// Because these are const, each value is copied into calling code at compile time, so changing
    /// one means rebuilding those callers too.
    /// </summary>
    public class DbNames
    {
        //Table Names
        public const string Table_UserGroups = @"susergroups";
        public const string Table_Users = "susers";
        public const string Table_Layout = "slayout";
        public const string Table_Holiday = "sholiday";
        public const string Table_Statistics = "sstatistics";
        public const string Table_Statistics2 = "sstatistics2";
        public const string Table_Statistics3 = "sstatistics3";
        public const string Table_InvalidLogins = "sinvalidlogins";
        public const string Table_Synchro = "ssynchro";

        //Field Names
        public const string Account = "account";
        public const string Title = "title";
        public const string Name = "name";
        public const string Surname = "surname";
        public const string FullName = "fullname";
        public const string LoginName = "loginname";
        public const string Password = "password";
        public const string Email = "email";
        public const string Language = "lng";
        public const string Form = "form";
        public const string RecordID = "recordid";
        public const string Error = @"error";
        public const string SaveAsActiveLayout = "SaveAsActiveLayout";
        public const string Restart = "restart";
        public const string LogoA = "logoA";
        public const string LogoB = "logoB";
        /// <summary>
        /// The trailing underscore is part of the value, so callers should use this constant rather
        /// than retyping the name.
        /// </summary>
        public const string Date = "date_";
        public const string PartDay = "partday";
        public const string ViewPage = "viewpage";
        public const string Session = "session";
        public const string IPAddress = "ipaddress";
        public const string PublicPassword = "publicpassword";

        /// <summary>
        /// Does nothing; every member is a constant reached through the class name, so an instance
        /// is never needed.
        /// </summary>
        public DbNames()
        {
        }
    }
}
