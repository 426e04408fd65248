/*
 * Sets up three statistics forms, sstatistics, sstatistics2 and sstatistics3, plus a view page
 * that shows them, creating only what stables does not yet list. Each form is looked up first, and
 * if all three exist the method returns. Otherwise each missing form is built with a title, its
 * columns and a closing line. All their column definitions pass through one shared
 * MultipleDataSaver, executed at the end. The view page, with one grid per form, is built only
 * when none of the three existed, so a partial install gains forms but no page.
 */
using System.Data;
using DravaTor;

namespace DravaTor.C.Moduls
{
    internal class Statistics
    {
        public void CreateModul(DravaTor.DravaTorDictionary2 dictionary, DbCommand cmd)
        {
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'sstatistics'";
            // Each ExecuteScalar2 yields the stables ID of a table, or 0 when it is not listed.
            // The three results decide what is built.
            int formId = cmd.ExecuteScalar2();
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'sstatistics2'";
            int formId2 = cmd.ExecuteScalar2();
            cmd.CommandText = "SELECT id FROM stables WHERE dbname = 'sstatistics3'";
            int formId3 = cmd.ExecuteScalar2();
            // Nothing is left to do when all three tables are registered.
            if (formId != 0 && formId2 != 0 && formId3 != 0)
                return;
            //--------------------------------------------------------------------------
            MultipleDataSaver mds = new MultipleDataSaver();
            // This must be computed before the blocks below, because they overwrite formId,
            // formId2 and formId3 with new IDs. After that, the zero test could no longer tell
            // whether everything was missing.
            bool isNewViewPage = formId == 0 && formId2 == 0 && formId3 == 0;
            //--------------------------------------------------------------------------
            FormInfo firstForm = new FormInfo(FormInfo.User(cmd), true, cmd.Connection);
            // These two texts are shared across forms: dict_913 is the help text of every viewpage
            // column, and dict_1021 that of both session columns.
            string dict_913 = dictionary[1045];
            string dict_1021 = dictionary[1044];
            //--------------------------------------------------------------------------
            if (formId == 0)
            {
                // Built only when sstatistics is not listed in stables.
                FormInfo form = new FormInfo(0, null);
                form.System = true;
                form.App = firstForm.AppInfo.ID;
                form.Name = dictionary[931];
                form.DbName = "sstatistics";
                form.DenyHistory = true;
                // formId is replaced with the saved form's ID, which its columns and the first
                // grid query use.
                formId = form.Save(Rights.Default, null, cmd);
                FormInfo.Create(form.ID, form.DbName, form.IndexPID, 0, 0, cmd);
                //--------------------------------------------------------------------------
                C.Columns.Title titleColumn = new C.Columns.Title(0, null);
                titleColumn.Form = formId;
                titleColumn.Text = dictionary[931];
                titleColumn.Save(cmd);
                //--------------------------------------------------------------------------
                string dict_1038 = dictionary[1038];
                string dict_1029 = dictionary[1015];
                string dict_1032 = dictionary[235];
                //--------------------------------------------------------------------------
                C.Columns.TextBox column = new C.Columns.TextBox(0, dictionary, null);
                column.System = true;
                column.Form = formId;
                column.Name = dict_1038;
                column.DbName = "viewpage";
                column.Width = "300";
                column.MaxLength = 100;
                column.HelpText = dict_913;
                column.Save(null, cmd);
                // viewpage is a TextBox 300 wide with at most 100 characters. The same column is
                // repeated in the other two forms.
                ColumnInfo.Create(formId, "sstatistics", column.ID, column.DbName, DbType.Get("TextBox", column.Validation, column.MaxLength, cmd.Driver), column.Index, column.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                // Nový sloupec
                C.Columns.TextBox column2 = new C.Columns.TextBox(0, dictionary, null);
                column2.System = true;
                column2.Form = formId;
                column2.Name = dict_1029;
                column2.DbName = "name";
                column2.Width = "110";
                // name is indexed, with pid given as IndexColumns. The third form repeats this.
                column2.Index = true;
                column2.IndexColumns = "pid";
                column2.Save(null, cmd);
                ColumnInfo.Create(formId, "sstatistics", column2.ID, column2.DbName, DbType.Get("TextBox", column2.Validation, column2.MaxLength, cmd.Driver), column2.Index, column2.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                // Nový sloupec
                C.Columns.TextBox column3 = new C.Columns.TextBox(0, dictionary, null);
                column3.System = true;
                column3.Form = formId;
                column3.Name = dict_1032;
                column3.DbName = "date_";
                // The date is a TextBox validated as Date with Time set, not a DatePicker.
                // Validation goes into DbType.Get along with the control type.
                column3.Validation = "Date";
                column3.Time = true;
                column3.Width = "110";
                column3.Save(null, cmd);
                ColumnInfo.Create(formId, "sstatistics", column3.ID, column3.DbName, DbType.Get("TextBox", column3.Validation, column3.MaxLength, cmd.Driver), column3.Index, column3.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                //Nová čára
                C.Columns.Space spaceColumn = new C.Columns.Space(0, null);
                spaceColumn.Form = formId;
                spaceColumn.Line = true;
                // Each form ends with a Space whose Line is set, in all three blocks.
                spaceColumn.Save(cmd);
            }
            //--------------------------------------------------------------------------
            if (formId2 == 0)
            {
                FormInfo form = new FormInfo(0, null);
                form.System = true;
                form.App = firstForm.AppInfo.ID;
                // The second and third forms reuse dictionary[931] with a suffix of 2 or 3, both
                // as the form name and as the title.
                form.Name = dictionary[931] + " 2";
                form.DbName = "sstatistics2";
                form.DenyHistory = true;
                formId2 = form.Save(Rights.Default, null, cmd);
                FormInfo.Create(form.ID, form.DbName, form.IndexPID, 0, 0, cmd);
                //--------------------------------------------------------------------------
                C.Columns.Title titleColumn = new C.Columns.Title(0, null);
                titleColumn.Form = formId2;
                titleColumn.Text = dictionary[931] + " 2";
                titleColumn.Save(cmd);
                //--------------------------------------------------------------------------
                string dict_1038 = dictionary[1038];
                //--------------------------------------------------------------------------
                C.Columns.TextBox column = new C.Columns.TextBox(0, dictionary, null);
                column.System = true;
                column.Form = formId2;
                column.Name = dict_1038;
                column.DbName = "viewpage";
                column.Width = "300";
                column.MaxLength = 100;
                column.HelpText = dict_913;
                column.Save(null, cmd);
                ColumnInfo.Create(formId2, "sstatistics2", column.ID, column.DbName, DbType.Get("TextBox", column.Validation, column.MaxLength, cmd.Driver), column.Index, column.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                // Nový sloupec
                C.Columns.TextBox column2 = new C.Columns.TextBox(0, dictionary, null);
                column2.System = true;
                column2.Form = formId2;
                // The session column has the literal name Session rather than a dictionary text.
                // Its Integer validation is also passed to DbType.Get.
                column2.Name = "Session";
                column2.DbName = "session";
                column2.Validation = "Integer";
                column2.Width = "50";
                column2.HelpText = dict_1021;
                column2.Save(null, cmd);
                ColumnInfo.Create(formId2, "sstatistics2", column2.ID, column2.DbName, DbType.Get("TextBox", column2.Validation, column2.MaxLength, cmd.Driver), column2.Index, column2.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                //Nová čára
                C.Columns.Space spaceColumn = new C.Columns.Space(0, null);
                spaceColumn.Form = formId2;
                spaceColumn.Line = true;
                spaceColumn.Save(cmd);
            }
            //--------------------------------------------------------------------------
            if (formId3 == 0)
            {
                FormInfo form = new FormInfo(0, null);
                form.System = true;
                form.App = firstForm.AppInfo.ID;
                form.Name = dictionary[931] + " 3";
                form.DbName = "sstatistics3";
                form.DenyHistory = true;
                // formId3 is overwritten with the new ID, which the third grid query uses if the
                // page is built.
                formId3 = form.Save(Rights.Default, null, cmd);
                FormInfo.Create(form.ID, form.DbName, form.IndexPID, 0, 0, cmd);
                //--------------------------------------------------------------------------
                C.Columns.Title titleColumn = new C.Columns.Title(0, null);
                titleColumn.Form = formId3;
                titleColumn.Text = dictionary[931] + " 3";
                titleColumn.Save(cmd);
                //--------------------------------------------------------------------------
                string dict_1038 = dictionary[1038];
                string dict_1029 = dictionary[1015];
                //--------------------------------------------------------------------------
                C.Columns.TextBox column = new C.Columns.TextBox(0, dictionary, null);
                column.System = true;
                column.Form = formId3;
                column.Name = dict_1038;
                column.DbName = "viewpage";
                column.Width = "300";
                column.MaxLength = 100;
                column.HelpText = dict_913;
                column.Save(null, cmd);
                ColumnInfo.Create(formId3, "sstatistics3", column.ID, column.DbName, DbType.Get("TextBox", column.Validation, column.MaxLength, cmd.Driver), column.Index, column.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                // Nový sloupec
                C.Columns.TextBox column2 = new C.Columns.TextBox(0, dictionary, null);
                column2.System = true;
                column2.Form = formId3;
                column2.Name = dict_1029;
                column2.DbName = "name";
                column2.Width = "110";
                column2.Index = true;
                column2.IndexColumns = "pid";
                column2.Save(null, cmd);
                // Uses the same name column and index as the first form, here for sstatistics3.
                ColumnInfo.Create(formId3, "sstatistics3", column2.ID, column2.DbName, DbType.Get("TextBox", column2.Validation, column2.MaxLength, cmd.Driver), column2.Index, column2.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                // Nový sloupec
                C.Columns.TextBox column3 = new C.Columns.TextBox(0, dictionary, null);
                column3.System = true;
                column3.Form = formId3;
                column3.Name = "Session";
                column3.DbName = "session";
                column3.Validation = "Integer";
                column3.Width = "50";
                column3.HelpText = dict_1021;
                column3.Save(null, cmd);
                // The session column mirrors the one in the second form, with the same Integer
                // validation and shared help text.
                ColumnInfo.Create(formId3, "sstatistics3", column3.ID, column3.DbName, DbType.Get("TextBox", column3.Validation, column3.MaxLength, cmd.Driver), column3.Index, column3.IndexColumns, cmd, mds);
                //--------------------------------------------------------------------------
                //Nová čára
                C.Columns.Space spaceColumn = new C.Columns.Space(0, null);
                spaceColumn.Form = formId3;
                spaceColumn.Line = true;
                spaceColumn.Save(cmd);
            }
            //--------------------------------------------------------------------------
            if (isNewViewPage)
            {
                ViewPageInfo viewPage = new ViewPageInfo(0, null);
                viewPage.App = firstForm.AppInfo.ID;
                viewPage.Name = dictionary[931];
                int viewPageId = viewPage.Save(Rights.Default, cmd);
                //--------------------------------------------------------------------------
                C.ViewFields.DataGrid dataGrid = new C.ViewFields.DataGrid(0, null);
                dataGrid.ViewPage = viewPageId;
                dataGrid.Name = dictionary[931];
                // Each grid queries its own form with sort column 0 and ASC, and has NewRecord
                // turned off. A Space field separates consecutive grids.
                dataGrid.Query = QueryBuilder.Save(0, formId, 0, 0, "ASC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
                dataGrid.NewRecord = false;
                dataGrid.Save(cmd);
                //--------------------------------------------------------------------------
                C.ViewFields.Space space = new C.ViewFields.Space(0, null);
                space.ViewPage = viewPageId;
                space.Save(cmd);
                //--------------------------------------------------------------------------
                dataGrid = new C.ViewFields.DataGrid(0, null);
                dataGrid.ViewPage = viewPageId;
                dataGrid.Name = dictionary[931] + " 2";
                dataGrid.Query = QueryBuilder.Save(0, formId2, 0, 0, "ASC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
                dataGrid.NewRecord = false;
                dataGrid.Save(cmd);
                //--------------------------------------------------------------------------
                space = new C.ViewFields.Space(0, null);
                space.ViewPage = viewPageId;
                space.Save(cmd);
                //--------------------------------------------------------------------------
                dataGrid = new C.ViewFields.DataGrid(0, null);
                dataGrid.ViewPage = viewPageId;
                dataGrid.Name = dictionary[931] + " 3";
                dataGrid.Query = QueryBuilder.Save(0, formId3, 0, 0, "ASC", 0, 0, null, null, false, false, false, false, null, null, null, null, null);
                dataGrid.NewRecord = false;
                dataGrid.Save(cmd);
            }
            //--------------------------------------------------------------------------
            mds.Execute(cmd);
        }
    }
}
