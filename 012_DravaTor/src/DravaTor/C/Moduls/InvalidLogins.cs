/*
 * Registers the sinvalidlogins form and a view page that lists it, once per database; when stables
 * already lists the table, nothing happens. The form has DenyHistory set. It holds a date with
 * time, an IP address, a login name and a publicpassword field limited to five characters. Column
 * definitions go through ColumnInfo.Create with one shared MultipleDataSaver, which is executed
 * once at the end. The page's grid sorts by the date column, newest first.
 */
using System.Data;
using DravaTor;

namespace DravaTor.C.Moduls
{
    internal class InvalidLogins
    {
        public void CreateModul(DravaTor.DravaTorDictionary2 dictionary, DbCommand cmd)
        {
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'sinvalidlogins'";
            // ExecuteScalar2 yields 0 when no stables row names sinvalidlogins, and that is the
            // only case in which the module is built.
            if (cmd.ExecuteScalar2() == 0)
            {
                MultipleDataSaver mds = new MultipleDataSaver();
                // The application ID of firstForm is reused for both the form and the view page.
                FormInfo firstForm = new FormInfo(FormInfo.User(cmd), true, cmd.Connection);
                //--------------------------------------------------------------------------
                FormInfo form = new FormInfo(0, null);
                form.System = true;
                form.App = firstForm.AppInfo.ID;
                form.Name = dictionary[483];
                form.DbName = "sinvalidlogins";
                form.DenyHistory = true;
                // The ID returned by Save links every column and the grid query to this form.
                int formId = form.Save(Rights.Default, null, cmd);
                FormInfo.Create(form.ID, form.DbName, form.IndexPID, 0, 0, cmd);
                //--------------------------------------------------------------------------
                C.Columns.Title titleColumn = new C.Columns.Title(0, null);
                titleColumn.Form = formId;
                titleColumn.Text = dictionary[483];
                titleColumn.Save(cmd);
                //--------------------------------------------------------------------------
                string dict_156 = dictionary[235];
                //--------------------------------------------------------------------------            
                C.Columns.DatePicker column = new C.Columns.DatePicker(0, null);
                column.System = true;
                column.Form = formId;
                column.Name = dict_156;
                column.DbName = "date_";
                // Time is switched on for this date picker. Its ID is what the grid later sorts
                // by.
                column.Time = true;
                column.HelpText = dictionary[237];
                column.Save(null, cmd);
                ColumnInfo.Create(formId, "sinvalidlogins", column.ID, column.DbName, DbType.Get("DatePicker", null, 0, cmd.Driver), column.Index, column.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                // Nový sloupec
                C.Columns.Space spaceColumn = new C.Columns.Space(0, null);
                spaceColumn.Form = formId;
                spaceColumn.Save(cmd);
                //--------------------------------------------------------------------------
                dict_156 = dictionary[489];
                //--------------------------------------------------------------------------
                C.Columns.TextBox column2 = new C.Columns.TextBox(0, dictionary, null);
                column2.System = true;
                column2.Form = formId;
                column2.Name = dict_156;
                column2.DbName = "ipaddress";
                column2.Width = "110";
                column2.Save(null, cmd);
                // DbType.Get receives the control type, Validation and MaxLength. For ipaddress
                // and loginname, MaxLength is not set here.
                ColumnInfo.Create(formId, "sinvalidlogins", column2.ID, column2.DbName, DbType.Get("TextBox", column2.Validation, column2.MaxLength, cmd.Driver), column2.Index, column2.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                dict_156 = dictionary[544];
                //--------------------------------------------------------------------------
                C.Columns.TextBox column3 = new C.Columns.TextBox(0, dictionary, null);
                column3.System = true;
                column3.Form = formId;
                column3.Name = dict_156;
                column3.DbName = "loginname";
                column3.Width = "110";
                column3.Save(null, cmd);
                ColumnInfo.Create(formId, "sinvalidlogins", column3.ID, column3.DbName, DbType.Get("TextBox", column3.Validation, column3.MaxLength, cmd.Driver), column3.Index, column3.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                dict_156 = dictionary[725];
                //--------------------------------------------------------------------------
                C.Columns.TextBox column4 = new C.Columns.TextBox(0, dictionary, null);
                column4.System = true;
                column4.Form = formId;
                column4.Name = dict_156;
                column4.DbName = "publicpassword";
                column4.Width = "110";
                // MaxLength is set before Save and is handed to DbType.Get below along with the
                // control type.
                column4.MaxLength = 5;
                column4.Save(null, cmd);
                ColumnInfo.Create(formId, "sinvalidlogins", column4.ID, column4.DbName, DbType.Get("TextBox", column4.Validation, column4.MaxLength, cmd.Driver), column4.Index, column4.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                //Nová čára
                spaceColumn = new C.Columns.Space(0, null);
                spaceColumn.Form = formId;
                spaceColumn.Line = true;
                spaceColumn.Save(cmd);
                //--------------------------------------------------------------------------
                ViewPageInfo viewPage = new ViewPageInfo(0, null);
                viewPage.App = firstForm.AppInfo.ID;
                viewPage.Name = dictionary[484];
                int viewPageId = viewPage.Save(Rights.Default, cmd);
                //--------------------------------------------------------------------------
                C.ViewFields.DataGrid dataGrid = new C.ViewFields.DataGrid(0, null);
                dataGrid.ViewPage = viewPageId;
                dataGrid.Name = dictionary[484];
                // The grid queries this form sorted by the date column in descending order, so the
                // latest entries come first. NewRecord is switched off.
                dataGrid.Query = QueryBuilder.Save(0, formId, 0, column.ID, "DESC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
                dataGrid.NewRecord = false;
                dataGrid.Save(cmd);
                //--------------------------------------------------------------------------
                mds.Execute(cmd);
            }
        }
    }
}
