/*
 * Passes a DataTable of default values between requests through the session: Save stores it, and
 * the next DefaultValues constructed in that session reads it and clears the entry.
 */
using System.Web;
using System.Data;

namespace DravaTor.C
{
    public class DefaultValues
    {
        private const string key = "DefaultValues";
        private DataTable data = null;

        public DefaultValues()
        {
            object tmp = HttpContext.Current.Session[key];
            if (tmp == null) {
                return;
            }
            // Clearing the entry lets each saved table be read by one instance only.
            HttpContext.Current.Session[key] = null;
            data = (DataTable)tmp;
        }

        public DataTable Table
        {
            get { return data; }
        }

        public void CreateTable()
        {
            data = new DataTable();
            data.Rows.Add(data.NewRow());
        }

        public static void Save(DataTable value)
        {
            HttpContext.Current.Session[key] = value;
        }

        public void Save()
        {
            Save(data);
        }
    }
}
