using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DravaTor;
using Xunit;

namespace Tests
{
    // The script designer (Script/Script.aspx, its step controls and the NewRecord pop-up) on a host of its own
    // (host/start.sh on a free port, the database of Config/ConnectionString.txt), with the anonymous user in the
    // administrators' group and two forms made from rows: orders (qty, total) and orderlog (amount, note); records
    // are saved through the form's page, Form.aspx.
    [Collection("Database")]
    public class ScriptDesignerTests : IDisposable
    {
        static readonly string Repo = WebHostTests.Repo;
        static readonly string Root = Path.Combine(Repo, "012_DravaTor/src/DravaTor");
        readonly string suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        string url;
        int port;
        readonly DbConnection conn;
        CookieContainer cookies = new CookieContainer();
        int orders, log, qty, total, amount;
        bool admin;

        public ScriptDesignerTests()
        {
            Start();
            Request("Script/Script.aspx?form=0&action=0", null);
            conn = new DbConnection(File.ReadAllText(Path.Combine(Root, "Config/ConnectionString.txt")).Trim());
            conn.Open();
            if (admin = Data.ExecuteScalar2("SELECT COUNT(*) FROM susers_rights WHERE userid = 2 AND groupid = 1", conn) == 0)
                Sql("INSERT INTO susers_rights (groupid, userid) VALUES (1, 2)");
            orders = Form("ng_orders" + suffix, "qty", "total");
            log = Form("ng_orderlog" + suffix, "amount", "note");
            // A new start (the application caches forms and columns), and a new session, of an administrator now.
            WebHostTests.Host("stop " + port);
            Start();
            cookies = new CookieContainer();
            qty = orders * 100 + 1; total = orders * 100 + 2; amount = log * 100 + 1;
        }

        // A host on free ports (a port just closed stays taken for a while).
        void Start()
        {
            port = 20000 + new Random().Next(20000);
            while (!WebHostTests.Free(port) || !WebHostTests.Free(port + 1000)) port++;
            WebHostTests.Host(port.ToString());
            url = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            if (admin) Sql("DELETE FROM susers_rights WHERE userid = 2 AND groupid = 1");
            Sql("DELETE FROM sngscript WHERE form = " + orders);
            Sql("DELETE FROM sngscript_processing WHERE form = " + orders);
            Sql("DELETE FROM snewrecord WHERE form = " + log);
            Sql("DELETE FROM scolumns WHERE form IN (" + orders + ", " + log + ")");
            Sql("DELETE FROM stables WHERE id IN (" + orders + ", " + log + ")");
            Sql("DROP TABLE IF EXISTS ng_orders" + suffix);
            Sql("DROP TABLE IF EXISTS ng_orderlog" + suffix);
            conn.Close();
            WebHostTests.Host("stop " + port);
        }

        void Sql(string sql)
        {
            DbCommand cmd = new DbCommand(sql, conn);
            cmd.ExecuteNonQuery();
            cmd.Dispose();
        }

        // A form of stables with two Integer/String text boxes; the column ids follow the form id (form*100+1, +2).
        int Form(string dbname, string c1, string c2)
        {
            Sql("INSERT INTO stables (app, dbname, name, denyhistory, sortid) VALUES (1, '" + dbname + "', '" + dbname + "', 'True', 1000)");
            int form = Data.ExecuteScalar2("SELECT MAX(id) FROM stables", conn);
            int id = form * 100;
            Sql("INSERT INTO scolumns (id, form, name, dbname, type, validation, sortid) VALUES (" + (id + 1) + ", " + form + ", '" + c1 + "', '" + c1 + "', 'TextBox', 'Integer', 1), ("
                + (id + 2) + ", " + form + ", '" + c2 + "', '" + c2 + "', 'TextBox', '" + (c2 == "note" ? "String" : "Integer") + "', 2)");
            Sql("CREATE TABLE " + dbname + " (id int auto_increment primary key, system varchar(5), pform int, pid int, userid int, id2 int, pid2 int, "
                + c1 + " int, " + c2 + (c2 == "note" ? " longtext)" : " int)"));
            return id / 100;
        }

        // A GET, or a postback of the page's own fields with the given ones over them.
        string Request(string page, string previous, params string[] fields)
        {
            var request = (HttpWebRequest)WebRequest.Create(url + page);
            request.CookieContainer = cookies;
            request.UserAgent = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";
            if (previous != null)
            {
                var form = new NameValueCollection();
                foreach (Match m in Regex.Matches(previous, "<input[^>]*type=\"(?:hidden|text)\"[^>]*>"))
                    form[Regex.Match(m.Value, "name=\"([^\"]+)\"").Groups[1].Value] = Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value;
                form["__EVENTTARGET"] = "";
                for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
                var body = new StringBuilder();
                foreach (string key in form.AllKeys) body.Append(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(form[key]) + "&");
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream s = request.GetRequestStream()) s.Write(bytes, 0, bytes.Length);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        // Inserts a line of the given type through the designer's list and returns the id of its control ("T" + type + line id).
        string AddLine(string designer, int type)
        {
            Request(designer, Request(designer, null), "__EVENTTARGET", "lbtInsert", "ddl", type.ToString());
            int line = Data.ExecuteScalar2("SELECT MAX(id) FROM sngscript", conn);
            return "T" + type + line;
        }

        // Sets a column from an expression: column = operand1 (column) operator operand2 (typed value), then saves.
        void SetColumn(string designer, string t, int column, int operand, int ope, string value)
        {
            Request(designer, Request(designer, null), t + "$vxc$ddl", "C" + column, t + "$vcv1$vxc$ddl", "C" + operand, t + "$ope2", ope.ToString(),
                t + "$vcv2$vxc$ddl", "0", t + "$vcv2$tb", value, "btSave", "Save");
        }

        // Saves a new record of the orders form through its page (Form.aspx, quantity in its first column's box).
        string SaveOrder(int quantity)
        {
            string page = "Form.aspx?form=" + orders;
            return Request(page, Request(page, null), "C0$tb", quantity.ToString(), "btSave", "Save");
        }

        [Fact]
        public void ScriptBuiltInDesignerIsStoredAndRunsOnRecordSave()
        {
            string designer = "Script/Script.aspx?form=" + orders + "&action=0";
            Assert.Contains("<select name=\"ddl\"", Request(designer, null));
            SetColumn(designer, AddLine(designer, 1), total, qty, 3, "2");
            string t14 = AddLine(designer, 14);
            string popup = "Script/NewRecord.aspx?line=" + t14.Substring(3) + "&form=" + orders;
            string page = Request(popup, Request(popup, null), "ddlTables", log.ToString(), "btGoTable", ">");
            // After ">" one script block fills the grid's lists from the hidden lists, which hold their items once.
            Assert.Contains("<script type=\"text/javascript\">ddl_Copy(", page);
            Assert.Equal(5, Regex.Matches(Regex.Match(page, "<select name=\"o\".*?</select>", RegexOptions.Singleline).Value, "<option").Count);
            // Rows of the grid: (PID), (PForm), amount, note.
            Assert.Contains("window.close()", Request(popup, page, "dg$ctl03$vcv1$vxc$ddl", "C" + total, "dg$ctl04$vcv1$vxc$ddl", "0", "dg$ctl04$vcv1$tb", "from script", "btSave", "Save"));
            Assert.Contains(t14 + "_hl", Request(designer, null));

            SaveOrder(7);

            Assert.Equal(14, Data.ExecuteScalar2("SELECT total FROM ng_orders" + suffix + " WHERE qty = 7", conn));
            Assert.Equal(14, Data.ExecuteScalar2("SELECT amount FROM ng_orderlog" + suffix + " WHERE note = 'from script'", conn));
        }

        [Fact]
        public void ATypedFormulaOfSubtractionsAndAdditionsIsReckonedFromLeftToRight()
        {
            string designer = "Script/Script.aspx?form=" + orders + "&action=0";
            SetColumn(designer, AddLine(designer, 1), total, qty, 1, "10-4+2");

            SaveOrder(7);

            Assert.Equal(15, Data.ExecuteScalar2("SELECT total FROM ng_orders" + suffix + " WHERE qty = 7", conn));
        }

        [Fact]
        public void ExceptionIfSmallerThanStopsASmallValueButNotAnEmptyOne()
        {
            string designer = "Script/Script.aspx?form=" + orders + "&action=0", t = AddLine(designer, 2);
            Request(designer, Request(designer, null), t + "$vxc$ddl", "C" + qty, t + "$ope1", "7", t + "$vcv$vxc$ddl", "0", t + "$vcv$tb", "5",
                t + "$tb", "Too few", "btSave", "Save");

            Assert.Contains("alert2('Too few')", SaveOrder(3));
            string page = "Form.aspx?form=" + orders;
            Assert.DoesNotContain("Too few", Request(page, Request(page, null), "C0$tb", "", "btSave", "Save"));
            Assert.Equal(1, Data.ExecuteScalar2("SELECT COUNT(*) FROM ng_orders" + suffix + " WHERE qty IS NULL", conn));
            Assert.Equal(0, Data.ExecuteScalar2("SELECT COUNT(*) FROM ng_orders" + suffix + " WHERE qty = 3", conn));
        }

        [Fact]
        public void DivisionByZeroEndsInScriptErrorHandlingAndSavesNothing()
        {
            string designer = "Script/Script.aspx?form=" + orders + "&action=0";
            SetColumn(designer, AddLine(designer, 1), total, qty, 4, "0");

            Assert.Contains("divide by zero", Request(designer, Request(designer, null), "btRun", "Run"));
            Assert.Contains("alert2('Attempted to divide by zero.')", SaveOrder(7));
            Assert.Equal(0, Data.ExecuteScalar2("SELECT COUNT(*) FROM ng_orders" + suffix, conn));
            Assert.Equal(0, Data.ExecuteScalar2("SELECT COUNT(*) FROM sngscript_processing WHERE form = " + orders + " AND processing = 'True'", conn));
        }
    }
}
