/*
 * Serves an administrator page that edits one saved query definition: its base form, joins,
 * conditions, output columns, headers, colors and the value, sort, color and date settings. The
 * five editable lists live in DataGrids dg1 to dg5, and each has a SaveGrid_* method that reads
 * the posted controls into a DataTable and a LoadGrid_* method that binds a table back and
 * rebuilds each row's dropdowns. Every edit handler follows the same round trip: save the grid to
 * a table, change the table, load it again. Page_Load refills the shared column lists from the
 * chosen form and its joins before any event handler runs. btSave_Click checks the query with
 * probe SQL, stores it through C.QueryBuilder.Save, reports the result to the opener window by
 * script and closes the page.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
    /// <summary>
    /// The Type query-string value decides which sections, rows, labels and default column types
    /// the page shows. The same five-type group (Calendar, TimeTable, Planner, Map, Tree) recurs
    /// throughout for alternate labels and for the default column type 11.
    /// </summary>
    public class QueryBuilder2 : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Label lblMessage;
        protected System.Web.UI.WebControls.DropDownList ddlSortDirection;
        protected System.Web.UI.WebControls.DropDownList ddlSortColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblSortColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblTable;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblColorColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblDateColumn;
        protected System.Web.UI.HtmlControls.HtmlSelect ddlColorColumn;
        protected System.Web.UI.WebControls.DropDownList ddlDateColumn;
        protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
        protected System.Web.UI.WebControls.Table HeaderTable;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
        protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.HtmlControls.HtmlSelect ddlValueColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblValueColumn;
        protected System.Web.UI.WebControls.Literal lTitle;
        protected System.Web.UI.WebControls.Label lblWait;
        protected System.Web.UI.WebControls.Button btSave;
        protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
        protected System.Web.UI.WebControls.Button btDeleteQuery;
        protected System.Web.UI.HtmlControls.HtmlTable Table2;
        protected System.Web.UI.WebControls.Button btCondition;
        protected System.Web.UI.HtmlControls.HtmlTable Table3;
        protected System.Web.UI.WebControls.Label lblEmpty1;
        protected System.Web.UI.WebControls.Label lblEmpty2;
        protected System.Web.UI.HtmlControls.HtmlTable Table4;
        protected System.Web.UI.WebControls.Button btColumn;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
        protected System.Web.UI.WebControls.Label lblEmpty3;
        protected System.Web.UI.WebControls.Label lblEmpty4;
        protected System.Web.UI.WebControls.Label lblEmpty5;
        protected System.Web.UI.WebControls.Button btHeader;
        protected System.Web.UI.WebControls.Button btColor;
        protected System.Web.UI.HtmlControls.HtmlTable Table5;
        protected System.Web.UI.WebControls.Literal braA;
        protected System.Web.UI.WebControls.Literal c;
        protected System.Web.UI.WebControls.Literal ope;
        protected System.Web.UI.WebControls.Literal braB;
        protected System.Web.UI.WebControls.Literal ao;
        protected System.Web.UI.WebControls.DataGrid dg1;
        protected System.Web.UI.WebControls.DataGrid dg2;
        protected System.Web.UI.WebControls.DataGrid dg3;
        protected System.Web.UI.WebControls.DataGrid dg4;
        protected System.Web.UI.WebControls.DataGrid dg5;
        protected System.Web.UI.WebControls.Literal t;
        protected System.Web.UI.WebControls.Literal a;
        protected System.Web.UI.WebControls.Literal lColumns;
        protected System.Web.UI.HtmlControls.HtmlInputButton btHelp;
        protected System.Web.UI.HtmlControls.HtmlTable TableButtons;
        protected System.Web.UI.HtmlControls.HtmlTable Table6;
        protected System.Web.UI.HtmlControls.HtmlTable Table7;
        protected System.Web.UI.WebControls.Literal lColors;
        protected DragDrop DragDrop1;
        protected System.Web.UI.HtmlControls.HtmlImage imdp;
        protected System.Web.UI.HtmlControls.HtmlAnchor dp;
        protected System.Web.UI.WebControls.Button btRefresh;
        protected System.Web.UI.WebControls.Button btJoin;
        protected HfTable hfJoins;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblFrom;
        protected System.Web.UI.WebControls.TextBox tbFrom;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblTo;
        protected System.Web.UI.WebControls.TextBox tbTo;
        protected System.Web.UI.HtmlControls.HtmlImage imdp2;
        protected System.Web.UI.HtmlControls.HtmlAnchor dp2;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chbSaveTo;
        protected System.Web.UI.WebControls.DropDownList cddl;
        protected System.Web.UI.WebControls.Button btQuery;
        protected System.Web.UI.WebControls.Literal lDateColumn;
        protected System.Web.UI.WebControls.Literal lColorColumn;
        protected System.Web.UI.WebControls.Literal c2;
        protected System.Web.UI.WebControls.CheckBox chbAggregateQuery;
        protected System.Web.UI.WebControls.Literal ddjs;
        protected System.Web.UI.WebControls.Literal vsjs;
        protected System.Web.UI.WebControls.ValidationSummary vs;
        protected System.Web.UI.HtmlControls.HtmlInputCheckBox chbColorText;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblColorText;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblSaveTo;
        protected System.Web.UI.WebControls.CheckBox chbDistinct;
        protected System.Web.UI.HtmlControls.HtmlTable Table8;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions1;
        protected FormPicker fp;

        /// <summary>
        /// View state is not sent to the browser. It is read back from Session under the full
        /// request URL, so the query string is part of the key.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium()
        {
            return Session[Request.Url.ToString()];
        }

        /// <summary>
        /// Stores the page state in Session under the same URL key that
        /// LoadPageStateFromPersistenceMedium reads. Two windows open on an identical URL therefore
        /// read and write one shared entry.
        /// </summary>
        protected override void SavePageStateToPersistenceMedium(object viewState)
        {
            Session[Request.Url.ToString()] = viewState;
        }

        /// <summary>
        /// The page variant comes from the "type" query-string value, passed through
        /// Parser.ToString. Every comparison below uses these exact strings, such as "DataGrid" and
        /// "ForeignKey".
        /// </summary>
        public string Type
        {
            get
            {
                return Parser.ToString(Request.QueryString["type"]);
            }
        }

        /// <summary>
        /// The currently chosen base form is kept as an attribute on dg1, so it travels between
        /// postbacks inside the page state. UpdateTable2 treats 0 as "no form chosen".
        /// Button2_Click changes it when a new form is picked.
        /// </summary>
        public int FormID
        {
            get
            {
                return Parser.ToInt32(dg1.Attributes["Form"]);
            }
            set
            {
                dg1.Attributes["Form"] = value.ToString();
            }
        }

        /// <summary>
        /// Holds the form the query had when the page first loaded; after that, only Page_Load sets
        /// it. btSave_Click compares it with FormID, and if the form was changed it saves under
        /// query id 0 rather than QS.Query.
        /// </summary>
        public int _FormID
        {
            get
            {
                return Parser.ToInt32(dg1.Attributes["_Form"]);
            }
            set
            {
                dg1.Attributes["_Form"] = value.ToString();
            }
        }

        /// <summary>
        /// Lists the types whose query needs a value column. btSave_Click refuses to save for these
        /// types while the value-column list is still at 0, and UpdateTable2 shows the value-column
        /// row only for them.
        /// </summary>
        public bool ValueColumn
        {
            get
            {
                return Type == "TextBox" || Type == "TextArea" || Type == "RichTextBox" || Type == "ComboBox" || Type == "ListBox" || Type == "MultiListBox" || Type == "Radio" || Type == "CheckBox" || Type == "ForeignKey" || Type == "DatePicker" || Type == "Title" || Type == "Tree" || Type == "HelpQuery" || Type == "FilterQuery" || Type == "ScriptQuery" || Type == "InQuery";
            }
        }

        /// <summary>
        /// Set in OnInit from C.User.Current, before Load fires. It supplies rights, the localized
        /// Dictionary texts and the Join and Translate helpers.
        /// </summary>
        private C.User user;

        /// <summary>
        /// On the first request this loads the saved query and binds every grid from it. On a
        /// postback it takes the current state from the posted controls instead. Both paths then
        /// refill the column lists, which depend on FormID and the joins, and rebuild labels,
        /// client script and section visibility. The event handlers, which run after Load, rely on
        /// these lists being filled.
        /// </summary>
        private void Page_Load(object sender, EventArgs e)
        {
            // Users without AdministratorRights get C.Client.Close(Response) before any database
            // connection is opened.
            if(!user.AdministratorRights) C.Client.Close(Response);
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            DataTable joins = null;
            int sortColumn = 0;
            int dateColumn = 0;

            // Dictionary indexes are localized text ids, so every caption here follows the user's
            // language. Each toolbar button is wired to the shared lblWait through SetWaitButton.
            if(!Page.IsPostBack)
            {
                chbAggregateQuery.Text = user.Dictionary[46];
                this.chbDistinct.Text = this.user.Dictionary[1133];
                lblEmpty1.Text = user.Dictionary[660];
                lblEmpty2.Text = user.Dictionary[664];
                // The five planner-like types share a different empty-list text, and btColumn gets
                // a different caption on the next lines for the same group.
                lblEmpty3.Text = Type == "Calendar" || Type == "TimeTable" || Type == "Planner" || Type == "Map" || Type == "Tree" ? user.Dictionary[662] : user.Dictionary[659];
                lblEmpty4.Text = user.Dictionary[663];
                lblEmpty5.Text = user.Dictionary[658];
                btQuery.Text = user.Dictionary[898];
                btCondition.Text = user.Dictionary[32];
                btJoin.Text = user.Dictionary[36];
                btColumn.Text = Type == "Calendar" || Type == "TimeTable" || Type == "Planner" || Type == "Map" || Type == "Tree" ? user.Dictionary[34] : user.Dictionary[31];
                btHeader.Text = user.Dictionary[35];
                btColor.Text = user.Dictionary[30];
                btRefresh.Text = user.Dictionary[773];
                btSave.Text = user.Dictionary[819];
                btDeleteQuery.Text = user.Dictionary[250];
                C.Client.SetWaitButton(ToolbarTable, 0, btQuery, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btCondition, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btJoin, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btColumn, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btHeader, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btColor, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btRefresh, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                C.Client.SetWaitButton(ToolbarTable, 0, btDeleteQuery, lblWait, user);
                C.Client.ActivateDelete(btDeleteQuery, user.Dictionary[759], user);
                // The help content is a fixed HTML table followed by a sample value. It is shown
                // as an alert in Internet Explorer and as a domTT tooltip in other browsers, where
                // a click makes the tooltip sticky, closable and draggable.
                string helpHtml = "<table cellSpacing=0 cellPadding=2 width=230 border=1 style=\"margin-bottom: 10px; font-size: 11px; font-family: Tahoma,Helvetica,Arial\"><tr><td align=center colSpan=3><b>A</b></td><td align=center colSpan=2><b>B</b></td><td align=center><b>C</b></td></tr><tr><td align=center>...</td><td align=center>...</td><td align=center>...</td><td align=center>...</td><td align=center>...</td><td align=center>...</td></tr></table>" + user.Join(": ", user.Dictionary[405], "<B>3@A;2@B;1@C</B>");
                // Client.Text is applied to the caption and the content before they are placed
                // inside the single-quoted JavaScript arguments.
                if(DomLib.IsIE) btHelp.Attributes["onclick"] = C.Client.Alert(helpHtml, C.Client.Icon.Info);
                else
                {
                    btHelp.Attributes["onmouseover"] = "domTT_activate(this, event, 'caption', '" + Client.Text(user.Dictionary[323]) + "', 'content', '" + Client.Text(helpHtml) + "');";
                    btHelp.Attributes["onclick"] = "domTT_activate(this, event, 'caption', '" + Client.Text(user.Dictionary[323]) + "', 'content', '" + Client.Text(helpHtml) + "', 'type', 'sticky', 'closeLink', '[X]', 'draggable', true);";
                }

                DragDrop1.InsertNewLineButton = btCondition;
                DragDrop1.InsertNewLineButton = btJoin;
                DragDrop1.InsertNewLineButton = btColumn;
                DragDrop1.InsertNewLineButton = btHeader;
                DragDrop1.InsertNewLineButton = btColor;

                // Loads the stored query QS.Query. All first-render values come from it, and it is
                // disposed once the grids are bound.
                C.QueryBuilder UQB = new C.QueryBuilder(QS.Query, user, conn, true);
                // Both form ids start equal. From here on only the form picker changes FormID, so
                // a difference later means the base form was replaced.
                _FormID = FormID = UQB.FormInfo.ID;
                joins = Data.DataTable(UQB.Joins);
                sortColumn = UQB.SortColumnInfo.ID;
                dateColumn = UQB.DateColumnInfo.ID;
                // For a new query (UQB.ID 0) opened with both an app group and an app in the query
                // string, the picker is preset to those with no form selected. Otherwise it shows
                // the app group, app and form of the saved query.
                if(UQB.ID == 0 && QS.AppGroup != 0 && QS.App != 0) fp.FillControl(QS.AppGroup, null, QS.App, null, 0, null, Table1, false, user.Dictionary[537], user, conn);
                else fp.FillControl(UQB.FormInfo.AppInfo.AppGroupInfo.ID, null, UQB.FormInfo.AppInfo.ID, null, UQB.FormInfo.ID, null, Table1, false, user.Dictionary[537], user, conn);
                C.Controls.ddl_SelectValue(ddlValueColumn, UQB.ColumnInfo.ID.ToString(), c, lColumns);
                C.Controls.ddl_SelectValue(ddlColorColumn, UQB.ColorColumnInfo.ID == 0 && Type == "ForeignKey" ? "1" : UQB.ColorColumnInfo.ID.ToString(), c, lColumns);
                // Both ddl_SelectValue calls above write into lColumns, so it is wrapped as client
                // script only after the second one.
                lColumns.Text = Client.JavaScript(lColumns.Text);
                C.QueryBuilder.FillDirection(ddlSortDirection, user);
                C.Controls.ddl_SelectValue(ddlSortDirection, UQB.SortDirection);
                chbColorText.Checked = UQB.ColorText;
                chbColorText.Style["margin-top"] = "-2px";
                tbFrom.Text = UQB.From;
                tbTo.Text = UQB.To;
                chbSaveTo.Checked = UQB.SaveTo;
                chbSaveTo.Style["margin-top"] = "-2px";
                chbAggregateQuery.Checked = UQB.AggregateQuery;
                this.chbDistinct.Checked = UQB.Distinct;
                dp.Attributes["onclick"] = C.Client.OpenXY(System.Config.Dots2Root + "DatePicker2.aspx?tb=" + tbFrom.ClientID) + " return false;";
                dp2.Attributes["onclick"] = C.Client.OpenXY(System.Config.Dots2Root + "DatePicker2.aspx?tb=" + tbTo.ClientID) + " return false;";
                DataTable conditions = Data.DataTable(UQB.Conditions);
                DataTable headers = Data.DataTable(UQB.Headers);
                DataTable colors = Data.DataTable(UQB.Colors);
                LoadGrid_Conditions(dg1, conditions, lblEmpty1, btCondition, braA, c, ope, c2, braB, ao, ddjs, user, conn);
                LoadGrid_Joins(FormID, dg2, joins, lblEmpty2, btJoin, btRefresh, Table1, ao, ddjs, user, conn);
                LoadGrid_Columns(dg3, UQB.Columns, UQB.FormInfo.ID, hfJoins, Type, lblEmpty3, btColumn, c, t, a, ddjs, user, conn);
                LoadGrid_Headers(dg4, headers, lblEmpty4, btHeader, ddjs, user);
                LoadGrid_Colors(dg5, colors, lblEmpty5, btColor, lColors, ddjs, user);
                if(conditions != null)
                {
                    conditions.Dispose();
                    conditions = null;
                }
                if(headers != null)
                {
                    headers.Dispose();
                    headers = null;
                }
                if(colors != null)
                {
                    colors.Dispose();
                    colors = null;
                }
                // Deleting is offered only when an existing query was opened, meaning QS.Query is
                // not 0.
                btDeleteQuery.Enabled = QS.Query != 0;
                UQB.Dispose();
                UQB = null;
            }
            else
            {
                // The posted join rows are read first, because the column lists filled below
                // include the columns of joined forms.
                joins = SaveGrid_Joins(dg2);
                // The sort and date selections are read before their lists are refilled below,
                // then selected again after the refill.
                sortColumn = Parser.ToInt32(ddlSortColumn.SelectedValue);
                dateColumn = Parser.ToInt32(ddlDateColumn.SelectedValue);
                // Reselects each list's own posted value, so the choice survives when the lists
                // are rendered again.
                C.Controls.ddl_SelectValue(ddlValueColumn, C.Controls.ddl_SelectedValue(ddlValueColumn));
                C.Controls.ddl_SelectValue(ddlColorColumn, C.Controls.ddl_SelectedValue(ddlColorColumn));
            }

            // Column choices are built once into cddl, which covers the base form plus joins.
            // FillTemplate then copies them into literal c, which the condition and column grids
            // use as their option template.
            C.QueryBuilder.FillColumn(cddl, null, FormID, 0, joins, true, false, false, false, C.QueryBuilder.ColumnType.All, false, user, conn);
            C.Controls.FillTemplate(c, cddl);
            // The c2 list is filled only when the page belongs to a form (QS.Form not 0). It lists
            // that form's columns, and LoadGrid_Conditions uses it instead of c as the
            // compare-column source.
            if(QS.Form != 0) C.QueryBuilder.FillColumn(c2, null, FormID, QS.Form, null, true, false, false, Type == "PickerQuery", C.QueryBuilder.ColumnType.All, false, user, conn);
            C.QueryBuilder.FillColumn(ddlSortColumn, null, FormID, 0, joins, true, false, false, false, C.QueryBuilder.ColumnType.Sort, false, user, conn);
            C.QueryBuilder.FillColumn(ddlDateColumn, null, FormID, 0, joins, true, false, false, false, C.QueryBuilder.ColumnType.Date, false, user, conn);
            C.QueryBuilder.FillBracketsA(braA);
            C.QueryBuilder.FillOperator(ope, Type != "InQuery", user);
            C.QueryBuilder.FillBracketsB(braB);
            C.QueryBuilder.FillAndOr(ao, user);
            C.QueryBuilder.FillType(t, Type, user);
            C.QueryBuilder.FillAlignment(a, user);
            // The joins table is kept in hfJoins so later postbacks, such as Button2_Click and the
            // column-conditions editor, can reach the join list without reading dg2 again.
            hfJoins.Value = joins;
            C.Controls.ddl_SelectValue(ddlSortColumn, sortColumn.ToString());
            C.Controls.ddl_SelectValue(ddlDateColumn, dateColumn.ToString());

            // SaveGrid_Conditions and SaveGrid_Columns are called here only for their side
            // effects, with the returned tables discarded. They reselect each row's posted values
            // and restore the visibility of the compare, in-query and column-condition controls
            // after the templates were refilled.
            if(Page.IsPostBack)
            {
                SaveGrid_Conditions(dg1);
                SaveGrid_Columns(dg3, cddl);
            }

            lTitle.Text = C.ViewFields.Title.Html(user.Dictionary[229], user);
            C.Controls.Fill(lblTable, user.Dictionary[233]);
            C.Controls.Fill(lblValueColumn, user.Dictionary[152], ddlValueColumn);
            C.Controls.Fill(lblSortColumn, user.Dictionary[708], ddlSortColumn);
            // The color-column list is labelled "ID" for ForeignKey, and its extra explanation in
            // lColorColumn appears only for other types.
            C.Controls.Fill(lblColorColumn, Type == "ForeignKey" ? "ID" : user.Dictionary[145], ddlColorColumn);
            lblColorText.EnableViewState = false;
            lblColorText.Attributes["for"] = chbColorText.ClientID;
            lblColorText.InnerHtml = user.Dictionary[150];
            if(Type != "ForeignKey") lColorColumn.Text = user.Dictionary[146];
            C.Controls.Fill(lblDateColumn, user.Dictionary[982], ddlDateColumn);
            lDateColumn.Text = user.Join(" ", Html.InNobr(user.Dictionary[901]), user.Dictionary[902]);
            C.Controls.Fill(lblFrom, user.Dictionary[373], tbFrom);
            C.Controls.Fill(lblTo, user.Dictionary[985], tbTo);
            lblSaveTo.EnableViewState = false;
            lblSaveTo.Attributes["for"] = chbSaveTo.ClientID;
            lblSaveTo.InnerHtml = user.Dictionary[777];
            C.Controls.Fill(lblOptions, user.Dictionary[705]);
            C.Controls.Fill(lblOptions1, user.Dictionary[705]);
            Validation.Setup(vs, user);

            // Builds the client function lo(). It marks the document ready, shows the color-text
            // checkbox and its label only when a color column is chosen and Type is not
            // ForeignKey, and shows the From and To rows only when the date column value is not
            // '0'. It then resizes Table1. Each toggle sits in its own Try1/Try2 pair.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Client.JavaScript1(sb);
            C.Client.Images(sb, true, false, null, false, user);
            sb.Append("function lo() { docready = true; ");
            Client.Try1(sb);
            sb.Append(C.Client.ID(chbColorText));
            sb.Append(".style.display = ");
            sb.Append(C.Client.ID(lblColorText));
            sb.Append(".style.display = jsDisplay(");
            sb.Append(C.Client.ID(ddlColorColumn));
            sb.Append(".selectedIndex > 0 && ");
            sb.Append((Type != "ForeignKey").ToString().ToLower());
            sb.Append(");");
            Client.Try2(sb);
            Client.Try1(sb);
            // qb_ParentRow with 1 climbs from each text box to its table row, so the whole From or
            // To row is hidden or shown.
            sb.Append("qb_ParentRow(");
            sb.Append(C.Client.ID(tbFrom));
            sb.Append(", 1).style.display = qb_ParentRow(");
            sb.Append(C.Client.ID(tbTo));
            sb.Append(", 1).style.display = jsDisplay(ddl_SelectedItem_Value(");
            sb.Append(C.Client.ID(ddlDateColumn));
            sb.Append(") != '0');");
            Client.Try2(sb);
            sb.Append(C.Client.Resize(Table1, false));
            sb.Append(" }");
            Client.JavaScript2(sb);
            lJavaScript.Text = sb.ToString();
            // The server applies the same rule as the client script, so the first render already
            // matches what lo() will set.
            C.Controls.SetDisplay(chbColorText.Style, ddlColorColumn.SelectedIndex > 0 && Type != "ForeignKey");
            C.Controls.SetDisplay(lblColorText.Style, ddlColorColumn.SelectedIndex > 0 && Type != "ForeignKey");
            UpdateTable2();
            Table4.Visible = Type != "History" && Type != "eMail" && Type != "InQuery";
            // Table5 appears for the grid and chart types only when the aggregate box is ticked,
            // and always for the five planner-like types. Table6 is shown only for DataGrid with
            // aggregation, and Table8 only without it.
            Table5.Visible = ((Type == "DataGrid" || Type == "LiteDataGrid" || Type == "Chart") && chbAggregateQuery.Checked) || (Type == "Calendar" || Type == "TimeTable" || Type == "Planner" || Type == "Map" || Type == "Tree");
            Table6.Visible = Type == "DataGrid" && chbAggregateQuery.Checked;
            Table7.Visible = Type == "Chart";
            Table8.Visible = !chbAggregateQuery.Checked;
            // The seven titles and the seven section tables are given in the same order, so entry
            // n of the title list belongs to entry n of the table list.
            C.HeaderTable.Init(
                Table1,
                HeaderTable,
                hfHeader,
                lblHeaderJavaScript,
                new string[]
                {
                    user.Dictionary[385],
                    user.Dictionary[167],
                    user.Dictionary[499],
                    Type == "Calendar" || Type == "TimeTable" || Type == "Planner" || Type == "Map" || Type == "Tree" ? user.Dictionary[355] : user.Dictionary[155],
                    user.Dictionary[407],
                    user.Dictionary[151],
                    user.Dictionary[711]
                },
                new System.Web.UI.HtmlControls.HtmlTable[]{Table2, Table3, Table4, Table5, Table6, Table7, Table8},
                TableButtons
            );

            // The joins table is disposed only after hfJoins.Value and every FillColumn call above
            // have used it.
            if(joins != null)
            {
                joins.Dispose();
                joins = null;
            }

            conn.Close();
            conn.Dispose();
            DomLib.Setup(Page);
        }

        /// <summary>
        /// Controls and events are wired before base.OnInit. The user is read here so it is set
        /// before Page_Load. The drag-and-drop button and the form picker's image button are routed
        /// to Button_Click and Button2_Click.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
            // The current user is fetched once per request and shared by every handler and static
            // helper call through the user argument.
            user = C.User.Current;
            DragDrop1.Button.Click += new EventHandler(Button_Click);
            fp.Button.Click += new System.Web.UI.ImageClickEventHandler(Button2_Click);
        }

        private void InitializeComponent()
        {
            chbAggregateQuery.CheckedChanged += new System.EventHandler(this.chbStatistics_CheckedChanged);
            dg1.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg1_ItemCommand);
            dg2.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg2_ItemCommand);
            dg3.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg3_ItemCommand);
            dg4.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg4_ItemCommand);
            dg5.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dg5_ItemCommand);
            btQuery.Click += new System.EventHandler(this.btQuery_Click);
            btCondition.Click += new System.EventHandler(this.btCondition_Click);
            btJoin.Click += new System.EventHandler(this.btJoin_Click);
            btRefresh.Click += new System.EventHandler(this.btRefresh_Click);
            btColumn.Click += new System.EventHandler(this.btColumn_Click);
            btHeader.Click += new System.EventHandler(this.btHeader_Click);
            btColor.Click += new System.EventHandler(this.btColor_Click);
            btSave.Click += new System.EventHandler(this.btSave_Click);
            btDeleteQuery.Click += new System.EventHandler(this.btDeleteQuery_Click);
            this.Load += new System.EventHandler(this.Page_Load);
        }

        /// <summary>
        /// Runs when a new base form is picked. It stores the form id, updates which rows and
        /// buttons are available, and rebuilds the column lists from the new form and the joins
        /// kept in hfJoins. It then reloads the column grid with its current rows, so they are
        /// redrawn against the new choices.
        /// </summary>
        private void Button2_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            // Only FormID changes here, so _FormID keeps the original form and btSave_Click can
            // save the result as a new query.
            FormID = fp.Value;
            UpdateTable2();
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            DataTable joins = hfJoins.Value;
            C.QueryBuilder.FillColumn(c, null, FormID, 0, joins, true, false, false, false, C.QueryBuilder.ColumnType.All, false, user, conn);
            if(QS.Form != 0) C.QueryBuilder.FillColumn(c2, null, FormID, QS.Form, null, true, false, false, false, C.QueryBuilder.ColumnType.All, false, user, conn);
            C.QueryBuilder.FillColumn(ddlSortColumn, null, FormID, 0, joins, true, false, false, false, C.QueryBuilder.ColumnType.Sort, false, user, conn);
            C.QueryBuilder.FillColumn(ddlDateColumn, null, FormID, 0, joins, true, false, false, false, C.QueryBuilder.ColumnType.Date, false, user, conn);
            // SaveGrid_Columns reads the rows as they are posted, and LoadGrid_Columns rebinds
            // them immediately, so column rows survive a form change.
            LoadGrid_Columns(dg3, SaveGrid_Columns(dg3, cddl), FormID, hfJoins, Type, lblEmpty3, btColumn, c, t, a, ddjs, user, conn);
            joins.Dispose();
            joins = null;
            conn.Close();
            conn.Dispose();
        }

        /// <summary>
        /// Row 0 and row 1 of Table2 always follow Type, and rows 2 to 7 additionally need a chosen
        /// form. With FormID 0, every toolbar button except refresh and delete is disabled as well.
        /// </summary>
        private void UpdateTable2()
        {
            bool visible = FormID != 0;
            // The assignment inside the condition both sets row 1's visibility and picks which row
            // gets the bottom padding. For DataGrid it is row 1; for a type such as Tree it is row
            // 0.
            if(Table2.Rows[1].Visible = Type == "DataGrid" || Type == "LiteDataGrid" || Type == "Chart")
                Table2.Rows[1].Cells[1].Style["padding-bottom"] = "10px";
            else Table2.Rows[0].Cells[1].Style["padding-bottom"] = "10px";
            Table2.Rows[2].Visible = visible && ValueColumn;
            Table2.Rows[3].Visible = visible && Type != "InQuery" && Type != "DeleteQuery";
            // Row 4 (sort column) is offered for the listed types, and for DataGrid or
            // LiteDataGrid only when the query is not aggregated.
            Table2.Rows[4].Visible = visible && (Type == "ForeignKey" || Type == "History" || (Type == "DataGrid" && !chbAggregateQuery.Checked) || (Type == "LiteDataGrid" && !chbAggregateQuery.Checked) || Type == "Calendar" || Type == "TimeTable" || Type == "Planner" || Type == "Map" || Type == "Tree" || Type == "PickerQuery");
            // Rows 5, 6 and 7 are shown together for the date-capable types. The next two lines
            // then hide rows 6 and 7 by style while the date column value is "0".
            Table2.Rows[5].Visible = Table2.Rows[6].Visible = Table2.Rows[7].Visible = visible && (Type == "DataGrid" || Type == "History" || Type == "TimeTable" || Type == "Chart" || Type == "Map");
            // Visible false removes a row from the output, while SetDisplay only hides it by
            // style, so the client script can show it again when the date column changes.
            C.Controls.SetDisplay(Table2.Rows[6].Style, ddlDateColumn.SelectedValue != "0");
            C.Controls.SetDisplay(Table2.Rows[7].Style, ddlDateColumn.SelectedValue != "0");
            btQuery.Enabled = btCondition.Enabled = btJoin.Enabled = btColumn.Enabled = btHeader.Enabled = btColor.Enabled = btSave.Enabled = visible;
        }

        private void chbStatistics_CheckedChanged(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Deleting a condition rebuilds the whole grid from a fresh table. Row indexes equal item
        /// indexes, because SaveGrid_Conditions adds one row per item in order.
        /// </summary>
        private void dg1_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
        {
            if(e.CommandName == "Delete")
            {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                DataTable data = SaveGrid_Conditions(dg1);
                // The row is removed by the clicked item's position, so the table must come from
                // the same grid order. For example, item 2 removes the third row.
                data.Rows.RemoveAt(e.Item.ItemIndex);
                LoadGrid_Conditions(dg1, data, lblEmpty1, btCondition, braA, c, ope, c2, braB, ao, ddjs, user, conn);
                data.Dispose();
                data = null;
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Join rows need no open connection: LoadGrid_Joins gets null and opens and closes its
        /// own.
        /// </summary>
        private void dg2_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
        {
            if(e.CommandName == "Delete")
            {
                DataTable data = SaveGrid_Joins(dg2);
                data.Rows.RemoveAt(e.Item.ItemIndex);
                // Aliases J1, J2 and so on are assigned again by position, so a deletion renumbers
                // every later join.
                LoadGrid_Joins(FormID, dg2, data, lblEmpty2, btJoin, btRefresh, Table1, ao, ddjs, user, null);
                data.Dispose();
                data = null;
            }
        }

        private void dg3_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
        {
            if(e.CommandName == "Delete")
            {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                DataTable data = SaveGrid_Columns(dg3, cddl);
                data.Rows.RemoveAt(e.Item.ItemIndex);
                LoadGrid_Columns(dg3, data, FormID, hfJoins, Type, lblEmpty3, btColumn, c, t, a, ddjs, user, conn);
                data.Dispose();
                data = null;
                conn.Close();
                conn.Dispose();
            }
        }

        private void dg4_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
        {
            if(e.CommandName == "Delete")
            {
                DataTable data = SaveGrid_Headers(dg4);
                data.Rows.RemoveAt(e.Item.ItemIndex);
                LoadGrid_Headers(dg4, data, lblEmpty4, btHeader, ddjs, user);
                data.Dispose();
                data = null;
            }
        }

        private void dg5_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
        {
            if(e.CommandName == "Delete")
            {
                DataTable data = SaveGrid_Colors(dg5);
                data.Rows.RemoveAt(e.Item.ItemIndex);
                LoadGrid_Colors(dg5, data, lblEmpty5, btColor, lColors, ddjs, user);
                data.Dispose();
                data = null;
            }
        }

        /// <summary>
        /// Builds the SELECT statement from the current unsaved state and shows it in lblMessage
        /// through C.Client.Error. Nothing is stored.
        /// </summary>
        private void btQuery_Click(object sender, System.EventArgs e)
        {
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            DataTable conditions = SaveGrid_Conditions(dg1);
            DataTable joins = SaveGrid_Joins(dg2);
            DataTable columns = SaveGrid_Columns(dg3, cddl);
            ArrayList list1 = Data.ArrayList(conditions);
            ArrayList list2 = Data.ArrayList(joins);
            string cond = "";
            FormInfo fi = new FormInfo(FormID, conn);
            // With no base form the condition stays empty, and the shown statement uses the DbName
            // of FormInfo(0).
            if(FormID != 0)
            {
                // Without a form context, a DataSaverSynchro is built on the form of the
                // C.Picker.ID column, but only PickerQuery passes it to the builder. Other types
                // build the condition with null in that position.
                if(QS.Form == 0)
                {
                    DataSaverSynchro ds = new DataSaverSynchro(new ColumnInfo(C.Picker.ID, false, conn).Form, 0, user, conn);
                    // The QueryBuilder is disposed as soon as DbCondition has been turned into
                    // text.
                    using (C.QueryBuilder qb = Type == "PickerQuery" ? new C.QueryBuilder(fi, list1, list2, columns, ds, user, conn) : new C.QueryBuilder(fi, list1, list2, columns, null, user, conn))
                        cond = qb.DbCondition.ToString();
                    ds.Dispose();
                }
                else
                {
                    // Within a form, the condition is built from the form's DbName together with a
                    // C.Script for that form, and the same connection is given twice to the script
                    // constructor.
                    DataSaverSynchro ds = new DataSaverSynchro(QS.Form, 0, user, conn);
                    using (C.Script Script = new C.Script(ds.FormInfo.ID, 0, false, Page, user, conn, conn))
                        using (C.QueryBuilder qb = new C.QueryBuilder(fi.DbName, list1, list2, Script, ds, user, conn))
                            cond = qb.DbCondition.ToString();
                    ds.Dispose();
                }
            }
            // The text shown is SELECT * FROM plus the join clause (GetJoin with true) plus the
            // WHERE built from the condition.
            C.Client.Error(Page, "SELECT * FROM " + fi.DbName + C.QueryBuilder.GetJoin(fi, list2, true, user, conn) + C.QueryBuilder.WHERE(cond, false), lblMessage);
            conditions.Dispose();
            conditions = null;
            joins.Dispose();
            joins = null;
            columns.Dispose();
            columns = null;
            conn.Close();
            conn.Dispose();
        }

        /// <summary>
        /// Adds an empty condition through DragDrop1.InsertNewLine and rebinds. LoadGrid_Conditions
        /// needs an open connection for each row's in-query picker.
        /// </summary>
        private void btCondition_Click(object sender, System.EventArgs e)
        {
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            DataTable data = SaveGrid_Conditions(dg1);
            DragDrop1.InsertNewLine(data, dg1);
            LoadGrid_Conditions(dg1, data, lblEmpty1, btCondition, braA, c, ope, c2, braB, ao, ddjs, user, conn);
            data.Dispose();
            data = null;
            conn.Close();
            conn.Dispose();
        }

        private void btJoin_Click(object sender, System.EventArgs e)
        {
            DataTable data = SaveGrid_Joins(dg2);
            DragDrop1.InsertNewLine(data, dg2);
            LoadGrid_Joins(FormID, dg2, data, lblEmpty2, btJoin, btRefresh, Table1, ao, ddjs, user, null);
            data.Dispose();
            data = null;
        }

        /// <summary>
        /// A new column row starts on column id 1, with an empty conditions table stored as the
        /// Hash of a SerializableDataTable. LoadGrid_Columns hands this hash to each row's hidden
        /// field.
        /// </summary>
        private void btColumn_Click(object sender, System.EventArgs e)
        {
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            DataTable data = SaveGrid_Columns(dg3, cddl);
            DataTable conditions = CreateTable_Conditions();
            // InsertNewLine returns the added row, so its defaults can be written before the grid
            // is rebound.
            DataRow row = DragDrop1.InsertNewLine(data, dg3);
            row["type"] = 2;
            row["columnid"] = 1;
            // For the five planner-like types a new column is type 11, which LoadGrid_Columns uses
            // to hide the alignment list. Other types get 2, which hides the column list.
            row["type"] = Type == "Calendar" || Type == "TimeTable" || Type == "Planner" || Type == "Map" || Type == "Tree" ? 11 : 2;
            row["conditions"] = new SerializableDataTable(conditions).Hash;
            LoadGrid_Columns(dg3, data, FormID, hfJoins, Type, lblEmpty3, btColumn, c, t, a, ddjs, user, conn);
            data.Dispose();
            data = null;
            conditions.Dispose();
            conditions = null;
            conn.Close();
            conn.Dispose();
        }

        private void btHeader_Click(object sender, System.EventArgs e)
        {
            DataTable data = SaveGrid_Headers(dg4);
            DragDrop1.InsertNewLine(data, dg4);
            LoadGrid_Headers(dg4, data, lblEmpty4, btHeader, ddjs, user);
            data.Dispose();
            data = null;
        }

        private void btColor_Click(object sender, System.EventArgs e)
        {
            DataTable data = SaveGrid_Colors(dg5);
            DragDrop1.InsertNewLine(data, dg5);
            LoadGrid_Colors(dg5, data, lblEmpty5, btColor, lColors, ddjs, user);
            data.Dispose();
            data = null;
        }

        /// <summary>
        /// Rebinds the join grid from its own posted rows. This rebuilds each row's column choices,
        /// for example after a join's form was changed.
        /// </summary>
        private void btRefresh_Click(object sender, System.EventArgs e)
        {
            DataTable data = SaveGrid_Joins(dg2);
            LoadGrid_Joins(FormID, dg2, data, lblEmpty2, btJoin, btRefresh, Table1, ao, ddjs, user, null);
            data.Dispose();
            data = null;
        }

        /// <summary>
        /// Validates, tests the joins and then the condition against the database, and checks the
        /// value column and the period columns. Only then does it save, report the new query id or
        /// title to the opener window, and close. Every early exit disposes the tables it created.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e)
        {
            // Validation.Validate runs before any database access, so an invalid page returns
            // without opening a connection.
            if(!Validation.Validate(Page, vs, vsjs)) return;
            // Rights are checked again at save time, and demo installations are closed here too.
            if(!user.AdministratorRights || Sys.Demo) C.Client.Close(Response, Request.Url.ToString());
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            // The stored version of the query is loaded so the new settings can be compared with
            // the old ones after saving.
            C.QueryBuilder UQB = new C.QueryBuilder(QS.Query, user, conn, true);
            int valueColumn = Parser.ToInt32(C.Controls.ddl_SelectedValue(ddlValueColumn));
            int sortColumn = Parser.ToInt32(ddlSortColumn.SelectedValue);
            int colorColumn = Parser.ToInt32(C.Controls.ddl_SelectedValue(ddlColorColumn));
            DataTable conditions = SaveGrid_Conditions(dg1);
            DataTable joins = SaveGrid_Joins(dg2);
            DataTable columns = SaveGrid_Columns(dg3, cddl);
            // Virtual columns are taken from the posted column rows by
            // C.QueryBuilder.GetVirtualColumns. Their count feeds both settingsChanged and
            // sortChanged below.
            DataTable virtualColumns = C.QueryBuilder.GetVirtualColumns(columns);
            DataTable headers = SaveGrid_Headers(dg4);
            DataTable colors = SaveGrid_Colors(dg5);
            ArrayList list1 = Data.ArrayList(conditions);
            ArrayList list2 = Data.ArrayList(joins);
            string cond = "";
            // The condition is built the same way as in btQuery_Click, so the preview and the save
            // use the same SQL.
            FormInfo fi = new FormInfo(FormID, conn);
            if(FormID != 0)
            {
                if(QS.Form == 0)
                {
                    DataSaverSynchro ds = new DataSaverSynchro(new ColumnInfo(C.Picker.ID, false, conn).Form, 0, user, conn);
                    using (C.QueryBuilder qb = Type == "PickerQuery" ? new C.QueryBuilder(fi, list1, list2, columns, ds, user, conn) : new C.QueryBuilder(fi, list1, list2, columns, null, user, conn))
                        cond = qb.DbCondition.ToString();
                    ds.Dispose();
                }
                else
                {
                    DataSaverSynchro ds = new DataSaverSynchro(QS.Form, 0, user, conn);
                    using (C.Script Script = new C.Script(ds.FormInfo.ID, 0, false, Page, user, conn, conn))
                        using (C.QueryBuilder qb = new C.QueryBuilder(fi.DbName, list1, list2, Script, ds, user, conn))
                            cond = qb.DbCondition.ToString();
                    ds.Dispose();
                }
            }
            // GetJoin is called with false here, while the preview uses true. An exception from it
            // is shown as its message and ends the save.
            string join;
            try
            {
                join = C.QueryBuilder.GetJoin(fi, list2, false, user, conn);
            }
            catch(Exception err)
            {
                C.Client.Error(Page, err.Message, lblMessage);
                UQB.Dispose();
                UQB = null;
                conditions.Dispose();
                conditions = null;
                joins.Dispose();
                joins = null;
                columns.Dispose();
                columns = null;
                virtualColumns.Dispose();
                virtualColumns = null;
                headers.Dispose();
                headers = null;
                colors.Dispose();
                colors = null;
                conn.Close();
                conn.Dispose();
                return;
            }
            // When joins exist, a TOP 1 probe runs the join against the database. Any error is
            // shown together with the failing statement text.
            if(join.Length != 0)
            {
                try
                {
                    // Data.TOP adapts the row limit to conn.Driver, so the probe works across
                    // database drivers.
                    Data.Get("SELECT " + Data.TOP(1, conn.Driver) + "* FROM " + fi.DbName + join, conn);
                }
                catch(Exception err)
                {
                    C.Client.Error(Page, user.Dictionary[481], "SELECT * FROM " + fi.DbName + join + "<br><br>" + err.Message, lblMessage);
                    UQB.Dispose();
                    UQB = null;
                    conditions.Dispose();
                    conditions = null;
                    joins.Dispose();
                    joins = null;
                    columns.Dispose();
                    columns = null;
                    virtualColumns.Dispose();
                    virtualColumns = null;
                    headers.Dispose();
                    headers = null;
                    colors.Dispose();
                    colors = null;
                    conn.Close();
                    conn.Dispose();
                    return;
                }
            }
            // The condition probe puts "0=1" in front of the condition, so the query returns no
            // rows, yet the database still has to accept the condition. On error, the message
            // shows the statement without the "0=1" part.
            if(cond.Length != 0)
            {
                try
                {
                    Data.Get("SELECT * FROM " + fi.DbName + join + C.QueryBuilder.WHERE(" AND 0=1" + cond, false), conn);
                }
                catch(Exception err)
                {
                    C.Client.Error(Page, user.Dictionary[477], "SELECT * FROM " + fi.DbName + join + C.QueryBuilder.WHERE(cond, false) + "<br><br>" + err.Message, lblMessage);
                    UQB.Dispose();
                    UQB = null;
                    conditions.Dispose();
                    conditions = null;
                    joins.Dispose();
                    joins = null;
                    columns.Dispose();
                    columns = null;
                    virtualColumns.Dispose();
                    virtualColumns = null;
                    headers.Dispose();
                    headers = null;
                    colors.Dispose();
                    colors = null;
                    conn.Close();
                    conn.Dispose();
                    return;
                }
            }
            // The connection is closed before the remaining checks, so no exit path after this
            // point closes it again.
            conn.Close();
            conn.Dispose();
            // For types that need a value column, saving stops while the value list is still at 0.
            // The message fills placeholder {0} with the value-column caption.
            if(ValueColumn && valueColumn == 0)
            {
                C.Client.Error(Page, string.Format(user.Dictionary[848], user.Dictionary[385]), lblMessage);
                UQB.Dispose();
                UQB = null;
                conditions.Dispose();
                conditions = null;
                joins.Dispose();
                joins = null;
                columns.Dispose();
                columns = null;
                virtualColumns.Dispose();
                virtualColumns = null;
                headers.Dispose();
                headers = null;
                colors.Dispose();
                colors = null;
                return;
            }
            // Counts type-1 columns and records the first column of types 7 to 10. A second column
            // of types 7 to 10 aborts with an error, so at most one such column can be saved.
            int countVirtualPeriod = 0;
            int periodColumnID = 0;
            // Unnamed column rows get a default name before the checks, so the saved table always
            // has names.
            if(columns.Rows.Count != 0)
            {
                foreach(DataRow row in columns.Rows)
                {
                    // For example, an empty name on a column with columnname "Price" becomes
                    // "Price" plus the type name in brackets, joined by a space through user.Join.
                    if(row["name"].ToString().Length == 0) row["name"] = user.Join(" ", row["columnname"], "(" + C.QueryBuilder.TypeName(Parser.ToInt32(row["type"]), user) + ")");
                }
                foreach(DataRow row in columns.Rows)
                {
                    int type = Parser.ToInt32(row["type"]);
                    // Type 11 columns are accepted without any check. Types 7, 8, 9 and 10 share
                    // the single-column rule below.
                    if(type == 1)
                    {
                        countVirtualPeriod++;
                    }
                    else if(
                        type == 11
                    )
                    {
                    }
                    else if(
                        type == 7 ||
                        type == 8 ||
                        type == 9 ||
                        type == 10
                    )
                    {
                        // periodColumnID still 0 means this is the first such column. Any later
                        // one triggers the error, whatever its column id.
                        if(periodColumnID != 0)
                        {
                            C.Client.Error(Page, user.Dictionary[692], lblMessage);
                            UQB.Dispose();
                            UQB = null;
                            conditions.Dispose();
                            conditions = null;
                            joins.Dispose();
                            joins = null;
                            columns.Dispose();
                            columns = null;
                            virtualColumns.Dispose();
                            virtualColumns = null;
                            headers.Dispose();
                            headers = null;
                            colors.Dispose();
                            colors = null;
                            return;
                        }
                        else periodColumnID = Parser.ToInt32(row["columnid"]);
                    }
                }
            }
            // The id passed is 0 when the base form changed since load, so a changed form produces
            // a new query rather than overwriting QS.Query. The returned q is the id under which
            // the query was stored.
            int q = C.QueryBuilder.Save(
                FormID != _FormID ? 0 : QS.Query,
                FormID, valueColumn,
                sortColumn, ddlSortDirection.SelectedValue,
                colorColumn,
                Parser.ToInt32(ddlDateColumn.SelectedValue), tbFrom.Text, tbTo.Text, chbSaveTo.Checked,
                chbAggregateQuery.Checked,
                chbColorText.Checked,
                this.chbDistinct.Checked,
                conditions, joins, columns, headers, colors
            );
            // True when any of these differ between the stored query and the new one. First, the
            // Statistics flag against (aggregate ticked and at least one virtual column). Second,
            // the set of joined form ids. Third, for Chart, having keys against having type-1
            // columns. Fourth, for DataGrid, LiteDataGrid and Chart, having a date key against
            // having a column of types 7 to 10. Example: a DataGrid with a stored date key and no
            // period column now gives true through the OR branch.
            bool settingsChanged = !(
                (!UQB.Statistics || (chbAggregateQuery.Checked && virtualColumns.Rows.Count != 0)) &&
                (UQB.Statistics || !chbAggregateQuery.Checked || virtualColumns.Rows.Count == 0) &&
                (
                    Rights.Ids(UQB.Joins, "form") ==
                    Rights.Ids(joins, "form")
                ) &&
                (Type != "Chart" || ((UQB.Keys != null && UQB.Keys.Count != 0) || countVirtualPeriod == 0)) &&
                (Type != "Chart" || (UQB.Keys == null || UQB.Keys.Count == 0 || countVirtualPeriod != 0)) &&
                (
                    ((Type != "DataGrid" && Type != "LiteDataGrid" && Type != "Chart") || UQB.DateKey.ColumnInfo.ID != 0) ||
                    (periodColumnID == 0)
                )
            ) ||
            (
                (
                    Type == "DataGrid" ||
                    Type == "LiteDataGrid" ||
                    Type == "Chart"
                ) && UQB.DateKey.ColumnInfo.ID != 0 && periodColumnID == 0
            );
            // When opened from a field named by "tb", the opener is told about the query only if
            // the id changed or settingsChanged. It then sets that field to q and clicks the
            // element named by "update".
            if(Request.QueryString["tb"] != null && (
                q != QS.Query ||
                settingsChanged
            ))
            {
                StringBuilder sb = new StringBuilder();
                Client.JavaScript1(sb);
                Client.Try1(sb);
                sb.Append("opener.document.getElementById('");
                // Both query-string ids pass through JsString before going into the single-quoted
                // script strings.
                sb.Append(JsString(Request.QueryString["tb"]));
                sb.Append("').value = '");
                sb.Append(q);
                sb.Append("'; opener.document.getElementById('");
                sb.Append(JsString(Request.QueryString["update"]));
                sb.Append("').click();");
                Client.Try2(sb);
                Client.JavaScript2(sb);
                Response.Write(sb.ToString());
            }
            else
            {
                // Otherwise the opener's tooltip element named by "hl" is refreshed with a new
                // title. The title is built from the form, value column, joins and conditions and
                // needs its own connection.
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                StringBuilder sb = new StringBuilder();
                Client.JavaScript1(sb);
                Client.Try1(sb);
                sb.Append(ToolTip.UpdateOpener(Request.QueryString["hl"], C.QueryBuilder.Title(fi, valueColumn, list2, conditions, user, conn)));
                Client.Try2(sb);
                Client.JavaScript2(sb);
                Response.Write(sb.ToString());
                conn.Close();
                conn.Dispose();
            }
            // Views saved for an existing query (rows of susers_vf with query = q) are reset when
            // From or the sort changes.
            if(UQB.ID != 0)
            {
                bool fromChanged = UQB.From != tbFrom.Text;
                // The sort is not pushed to saved views when the query is aggregated with virtual
                // columns. Otherwise, a change of either sort column or direction counts.
                bool sortChanged = !(chbAggregateQuery.Checked && virtualColumns.Rows.Count != 0) && (UQB.SortColumnInfo.ID != sortColumn || UQB.SortDirection != ddlSortDirection.SelectedValue);
                if(fromChanged || sortChanged)
                {
                    conn = new DbConnection(Conn.ConnectionString);
                    conn.Open();
                    if(fromChanged)
                    {
                        // A changed From text clears the stored fromdate of each saved view of
                        // this query. q is an int, so it goes into the statement as a number.
                        DbCommand cmd = new DbCommand(@"UPDATE susers_vf SET fromdate = NULL WHERE query = " + q, conn);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    if(sortChanged)
                    {
                        // The direction text is formatted for SQL by ParserSql.ToString. The sort
                        // column goes in as a number.
                        DbCommand cmd = new DbCommand(@"UPDATE susers_vf SET sortcolumn = "
                            + sortColumn + ", sortdirection = "
                            + ParserSql.ToString(ddlSortDirection.SelectedValue)
                            + " WHERE query = " + q,
                            conn);
                        cmd.ExecuteNonQuery();
                        cmd.Dispose();
                    }
                    conn.Close();
                    conn.Dispose();
                }
            }
            UQB.Dispose();
            UQB = null;
            conditions.Dispose();
            conditions = null;
            joins.Dispose();
            joins = null;
            columns.Dispose();
            columns = null;
            virtualColumns.Dispose();
            virtualColumns = null;
            headers.Dispose();
            headers = null;
            colors.Dispose();
            colors = null;
            // The window is closed with its URL after every successful save, whichever
            // notification path ran.
            C.Client.Close(Response, Request.Url.ToString());
        }

        /// <summary>
        /// Deleting tells the opener's "tb" field the query is now 0 and clicks its "update"
        /// element. No database row is touched here, and the window closes either way.
        /// </summary>
        private void btDeleteQuery_Click(object sender, System.EventArgs e)
        {
            if(Request.QueryString["tb"] != null)
            {
                StringBuilder sb = new StringBuilder();
                Client.JavaScript1(sb);
                Client.Try1(sb);
                sb.Append("opener.document.getElementById('");
                sb.Append(JsString(Request.QueryString["tb"]));
                sb.Append("').value = '0'; opener.document.getElementById('");
                sb.Append(JsString(Request.QueryString["update"]));
                sb.Append("').click();");
                Client.Try2(sb);
                Client.JavaScript2(sb);
                Response.Write(sb.ToString());
            }
            C.Client.Close(Response, Request.Url.ToString());
        }

        private static string JsString(string value)
        {
            if(value == null) return "";
            StringBuilder sb = new StringBuilder(value.Length);
            foreach(char ch in value)
            {
                // Each char is handled separately, so a character outside the Basic Multilingual
                // Plane becomes two escapes, one for each surrogate.
                if(char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '$' || ch == '.' || ch == ' ') sb.Append(ch);
                else sb.Append("\\u").Append(((int)ch).ToString("x4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Handles a drag postback from DragDrop1. Command holds the ID of the button tied to the
        /// dragged grid, and the matching grid is saved, passed to DragDrop1.Drag and rebound. A
        /// command matching none of the five buttons does nothing.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            // Conditions and columns need an open connection for their LoadGrid call. Joins open
            // their own, and headers and colors need none.
            if(DragDrop1.Command == btCondition.ID)
            {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                DataTable data = SaveGrid_Conditions(dg1);
                DragDrop1.Drag(data);
                LoadGrid_Conditions(dg1, data, lblEmpty1, btCondition, braA, c, ope, c2, braB, ao, ddjs, user, conn);
                data.Dispose();
                data = null;
                conn.Close();
                conn.Dispose();
            }
            else if(DragDrop1.Command == btJoin.ID)
            {
                DataTable data = SaveGrid_Joins(dg2);
                DragDrop1.Drag(data);
                LoadGrid_Joins(FormID, dg2, data, lblEmpty2, btJoin, btRefresh, Table1, ao, ddjs, user, null);
                data.Dispose();
                data = null;
            }
            else if(DragDrop1.Command == btColumn.ID)
            {
                DbConnection conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
                DataTable data = SaveGrid_Columns(dg3, cddl);
                DragDrop1.Drag(data);
                LoadGrid_Columns(dg3, data, FormID, hfJoins, Type, lblEmpty3, btColumn, c, t, a, ddjs, user, conn);
                data.Dispose();
                data = null;
                conn.Close();
                conn.Dispose();
            }
            else if(DragDrop1.Command == btHeader.ID)
            {
                DataTable data = SaveGrid_Headers(dg4);
                DragDrop1.Drag(data);
                LoadGrid_Headers(dg4, data, lblEmpty4, btHeader, ddjs, user);
                data.Dispose();
                data = null;
            }
            else if(DragDrop1.Command == btColor.ID)
            {
                DataTable data = SaveGrid_Colors(dg5);
                DragDrop1.Drag(data);
                LoadGrid_Colors(dg5, data, lblEmpty5, btColor, lColors, ddjs, user);
                data.Dispose();
                data = null;
            }
        }

        /// <summary>
        /// Defines the condition columns in the order the condition grid edits them. value is the
        /// only text column, and the rest are integers.
        /// </summary>
        private static DataTable CreateTable_Conditions()
        {
            DataTable data = new DataTable();
            data.Columns.Add("brackets_a", typeof(int));
            data.Columns.Add("columnid", typeof(int));
            data.Columns.Add("operator", typeof(int));
            data.Columns.Add("comparecolumn", typeof(int));
            data.Columns.Add("value");
            data.Columns.Add("inquery", typeof(int));
            data.Columns.Add("brackets_b", typeof(int));
            data.Columns.Add("andor", typeof(int));
            return data;
        }

        /// <summary>
        /// Binds the condition rows and fills each row's selects from the shared option literals,
        /// selecting the stored values. It shows the compare combo or the in-query picker depending
        /// on the operator and sets up the delete button. Item i is filled from data.Rows[i], so
        /// data must be the table the grid shows.
        /// </summary>
        private static void LoadGrid_Conditions(System.Web.UI.WebControls.DataGrid dg, DataTable data, System.Web.UI.WebControls.Label lbl, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Literal ddlBrackets_A, System.Web.UI.WebControls.Literal ddlColumn, System.Web.UI.WebControls.Literal ddlOperator, System.Web.UI.WebControls.Literal ddlFormColumn, System.Web.UI.WebControls.Literal ddlBrackets_B, System.Web.UI.WebControls.Literal ddlAndOr, System.Web.UI.WebControls.Literal ddjs, C.User user, DbConnection conn)
        {
            if(data != null)
            {
                dg.DataSource = data;
                dg.DataBind();
            }
            // The "empty" label shows for a null or row-less table. The method then returns early
            // when the grid has no items.
            lbl.Visible = data == null || data.Rows.Count == 0;
            if(dg.Items.Count == 0) return;
            C.DragDrop.Setup(dg, bt, ddjs);
            // Each row gets its own literal l. The selects write into it, and at the end its text
            // is wrapped as client script.
            for(int i = 0; i < dg.Items.Count; i++)
            {
                System.Web.UI.WebControls.DataGridItem item = dg.Items[i];
                DataRow row = data.Rows[i];
                System.Web.UI.WebControls.Literal l = (System.Web.UI.WebControls.Literal)item.FindControl("l");
                System.Web.UI.HtmlControls.HtmlSelect ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braA");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["brackets_a"], ddlBrackets_A, l);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["columnid"], ddlColumn, l);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ope");
                C.Controls.ddl_Init(ddl);
                // The operator value picks the editor. Operators 1 to 8, 13 and 14 use the compare
                // combo, and 11 and 12 use the in-query picker. For example, operator 12 hides the
                // combo and shows the picker.
                int op = Parser.ToInt32(C.Controls.ddl_SelectValue(ddl, row["operator"], ddlOperator, l));
                ComboBox2 cb = (ComboBox2)item.FindControl("cb");
                // The compare combo lists the base-form columns (c) unless the page belongs to a
                // form. In that case it lists that form's columns (c2), which matches how
                // btQuery_Click builds the condition for QS.Form.
                cb.FillControl(Parser.ToInt32(row["comparecolumn"]).ToString(), row["value"].ToString(), QS.Form == 0 ? ddlColumn : ddlFormColumn, l);
                QueryBuilder qb = (QueryBuilder)item.FindControl("qb");
                qb.Query = Parser.ToInt32(row["inquery"]);
                // The picker loads in-query scripts for QS.Form at a fixed height of 18, and is
                // shown only for operators 11 and 12.
                qb.ServerDisplay = op == 11 || op == 12;
                qb.Height = 18;
                qb.FillControl_Script("InQuery", QS.Form, conn);
                cb.ServerDisplay = (op >= 1 && op <= 8) || op == 13 || op == 14;
                // The client rule works on list positions, not values. Positions 1 to 10 show the
                // combo, and positions from 13 up show the in-query picker. The existing onchange
                // text is kept in front of it.
                ddl.Attributes["onchange"] = ddl.Attributes["onchange"] + cb.ClientDisplay + " = jsDisplay(this.selectedIndex > 0 && this.selectedIndex < 11); " + qb.ClientDisplay + " = jsDisplay(this.selectedIndex > 12);";
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braB");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["brackets_b"], ddlBrackets_B, l);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ao");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["andor"], ddlAndOr, l);
                System.Web.UI.WebControls.ImageButton delete = (System.Web.UI.WebControls.ImageButton)item.FindControl("d");
                delete.ToolTip = user.Dictionary[254];
                C.Client.ActivateDelete(delete, user.Dictionary[165], user);
                l.Text = Client.JavaScript(l.Text);
            }
        }

        /// <summary>
        /// Reads every condition row back from the posted controls, in grid order, into a new table
        /// shaped by CreateTable_Conditions. It also reselects each value and sets the combo and
        /// picker visibility with the same operator rule as the load method.
        /// </summary>
        private static DataTable SaveGrid_Conditions(System.Web.UI.WebControls.DataGrid dg)
        {
            DataTable data = CreateTable_Conditions();
            foreach(System.Web.UI.WebControls.DataGridItem item in dg.Items)
            {
                DataRow row = data.NewRow();
                string value;
                System.Web.UI.HtmlControls.HtmlSelect ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braA");
                // The value is read and reselected in one step, so the select keeps its choice on
                // the next render even if the grid is not rebound.
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["brackets_a"] = Parser.ToInt32(value);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["columnid"] = Parser.ToInt32(value);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ope");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                int op = Parser.ToInt32(value);
                row["operator"] = op;
                ComboBox2 cb = (ComboBox2)item.FindControl("cb");
                // The compare combo supplies both the chosen column (dropdown part, parsed as an
                // int) and the free value (text part).
                row["comparecolumn"] = Parser.ToInt32(cb.Value_DropDownList);
                row["value"] = cb.Value_TextBox;
                cb.ServerDisplay = (op >= 1 && op <= 8) || op == 13 || op == 14;
                QueryBuilder qb = (QueryBuilder)item.FindControl("qb");
                row["inquery"] = qb.Query;
                qb.ServerDisplay = op == 11 || op == 12;
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braB");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["brackets_b"] = Parser.ToInt32(value);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ao");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["andor"] = Parser.ToInt32(value);
                data.Rows.Add(row);
            }
            return data;
        }

        /// <summary>
        /// Binds the join rows. Each row gets a join type, a form picker, two target-column lists
        /// (c2, c2_2) for its own form, and two source combos (cb1, cb1_2). The source combos offer
        /// the base form and every other join. When conn is null, the method opens a connection for
        /// the duration and closes it again.
        /// </summary>
        private static void LoadGrid_Joins(int form, System.Web.UI.WebControls.DataGrid dg, DataTable data, System.Web.UI.WebControls.Label lbl, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Button btRefresh, System.Web.UI.HtmlControls.HtmlTable table, System.Web.UI.WebControls.Literal ddlAndOr, System.Web.UI.WebControls.Literal ddjs, C.User user, DbConnection conn)
        {
            if(data != null)
            {
                dg.DataSource = data;
                dg.DataBind();
            }
            lbl.Visible = data == null || data.Rows.Count == 0;
            // Refresh is usable only when there is at least one join row.
            btRefresh.Enabled = !lbl.Visible;
            if(dg.Items.Count == 0) return;
            C.DragDrop.Setup(dg, bt, ddjs);
            // Callers that already have an open connection pass it. Join handlers pass null, and
            // this flag ensures only a connection opened here is closed here.
            bool ownConnection = conn == null;
            if(ownConnection)
            {
                conn = new DbConnection(Conn.ConnectionString);
                conn.Open();
            }
            FormInfo fi = new FormInfo(form, conn);
            string formName = user.Translate(fi.Name);
            // Long form names are cut for the combo label. For example, a 20-character name keeps
            // its first 13 characters plus "..", 15 in all.
            if(formName.Length > 15) formName = formName.Substring(0, 13) + "..";
            ExtendedColumnInfo formColumns = new ExtendedColumnInfo(fi.ID, true, true, false, false, null, user, conn);
            for(int i = 0; i < dg.Items.Count; i++)
            {
                System.Web.UI.WebControls.DataGridItem item = dg.Items[i];
                DataRow row = data.Rows[i];
                System.Web.UI.WebControls.Literal l = (System.Web.UI.WebControls.Literal)item.FindControl("l");
                System.Web.UI.HtmlControls.HtmlSelect ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("type");
                C.Controls.ddl_Init(ddl);
                // The join type values stored in the row are the SQL keywords LEFT and INNER. Only
                // the captions are localized.
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[518], "LEFT"));
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[458], "INNER"));
                C.Controls.ddl_SelectValue(ddl, row["type"].ToString());
                System.Web.UI.WebControls.TextBox alias = (System.Web.UI.WebControls.TextBox)item.FindControl("al");
                // Aliases follow position, so row 0 is J1 and row 2 is J3. They are rebuilt on
                // every load.
                alias.Text = "J" + (i + 1);
                FormPicker picker = (FormPicker)item.FindControl("fp");
                // Each row's picker hides its button and is filled from the row's form, and its
                // Value then decides which columns the target lists offer.
                picker.Button.Visible = false;
                FormInfo joinForm = new FormInfo(Parser.ToInt32(row["form"]), conn);
                picker.FillControl(joinForm.AppInfo.AppGroupInfo.ID, null, joinForm.AppInfo.ID, null, joinForm.ID, null, table, true, "", user, conn);
                ExtendedColumnInfo joinColumns = new ExtendedColumnInfo(picker.Value, true, true, false, false, null, user, conn);

                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c2");
                C.Controls.ddl_Init(ddl);
                // Both target lists start with four fixed entries with values 1, -4, -1 and -2 for
                // ID, ID2, PID and PForm, followed by the join form's real columns.
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(ID)", "1"));
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(ID2)", "-4"));
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(PID)", "-1"));
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(PForm)", "-2"));
                for(int j = 0; j < joinColumns.Count; j++)
                    ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + "." + joinColumns.Name(j), joinColumns.ID(j).ToString()));
                C.Controls.ddl_SelectValue(ddl, row["c2"].ToString());

                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c2_2");
                C.Controls.ddl_Init(ddl);
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(ID)", "1"));
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(ID2)", "-4"));
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(PID)", "-1"));
                ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + ".(PForm)", "-2"));
                for(int j = 0; j < joinColumns.Count; j++)
                    ddl.Items.Add(new System.Web.UI.WebControls.ListItem(alias.Text + "." + joinColumns.Name(j), joinColumns.ID(j).ToString()));
                C.Controls.ddl_SelectValue(ddl, row["c2_2"].ToString());

                ComboBox2 cb1 = (ComboBox2)item.FindControl("cb1");
                // Source values have the form "source.column", where 0 is the base form and n is
                // join Jn. An empty entry has value "0". For example, "0.1" is the base form's ID.
                cb1.Items.Add(new System.Web.UI.WebControls.ListItem("", "0"));
                cb1.Items.Add(new System.Web.UI.WebControls.ListItem(formName + ".(ID)", "0.1"));
                cb1.Items.Add(new System.Web.UI.WebControls.ListItem("...(ID2)", "0.-4"));
                cb1.Items.Add(new System.Web.UI.WebControls.ListItem("...(PID)", "0.-1"));
                cb1.Items.Add(new System.Web.UI.WebControls.ListItem("...(PForm)", "0.-2"));
                for(int j = 0; j < formColumns.Count; j++)
                    cb1.Items.Add(new System.Web.UI.WebControls.ListItem("..." + formColumns.Name(j), "0." + formColumns.ID(j).ToString()));

                ComboBox2 cb1_2 = (ComboBox2)item.FindControl("cb1_2");
                cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("", "0"));
                cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem(formName + ".(ID)", "0.1"));
                cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("...(ID2)", "0.-4"));
                cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("...(PID)", "0.-1"));
                cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("...(PForm)", "0.-2"));
                for(int j = 0; j < formColumns.Count; j++)
                    cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("..." + formColumns.Name(j), "0." + formColumns.ID(j).ToString()));

                // Every other join is offered as a source under its 1-based position. A row never
                // offers itself, so J2's combos list J1 and J3 but not J2.
                for(int other = 0; other < data.Rows.Count; other++)
                {
                    if(other == i) continue;
                    ExtendedColumnInfo otherColumns = new ExtendedColumnInfo(Parser.ToInt32(data.Rows[other]["form"]), true, true, false, false, null, user, conn);
                    int n = other + 1;
                    cb1.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(ID)", n + ".1"));
                    cb1.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(ID2)", n + ".-4"));
                    cb1.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(PID)", n + ".-1"));
                    cb1.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(PForm)", n + ".-2"));
                    for(int j = 0; j < otherColumns.Count; j++)
                        cb1.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + "." + otherColumns.Name(j), n + "." + otherColumns.ID(j).ToString()));
                    cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(ID)", n + ".1"));
                    cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(ID2)", n + ".-4"));
                    cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(PID)", n + ".-1"));
                    cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + ".(PForm)", n + ".-2"));
                    for(int j = 0; j < otherColumns.Count; j++)
                        cb1_2.Items.Add(new System.Web.UI.WebControls.ListItem("J" + n + "." + otherColumns.Name(j), n + "." + otherColumns.ID(j).ToString()));
                }
                // The stored f1 and c1 are joined again into the same key. For example, f1 2 and
                // c1 -1 select "2.-1", which is J2.(PID). The text part gets c1value.
                cb1.FillControl(Parser.ToInt32(row["f1"]) + "." + Parser.ToInt32(row["c1"]), row["c1value"].ToString());
                cb1_2.FillControl(Parser.ToInt32(row["f1_2"]) + "." + Parser.ToInt32(row["c1_2"]), row["c1_2value"].ToString());

                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ao");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["andor"], ddlAndOr, l);
                // Changing the and/or list shows or hides cells 7 to 9 of row i (the second join
                // pair) on the client and resizes the table. The server applies the same rule just
                // below.
                ddl.Attributes["onchange"] = "var table = " + C.Client.ID(dg) + "; table.rows[" + i + "].cells[7].style.display = table.rows[" + i + "].cells[8].style.display = table.rows[" + i + "].cells[9].style.display = jsDisplay(ddl_SelectedItem_Value(this) != '0');" + C.Client.Resize(table, false);
                // The second pair is shown only when andor is not 0.
                bool andor = Parser.ToInt32(row["andor"]) != 0;
                C.Controls.SetDisplay(item.Cells[7].Style, andor);
                C.Controls.SetDisplay(item.Cells[8].Style, andor);
                C.Controls.SetDisplay(item.Cells[9].Style, andor);
                System.Web.UI.WebControls.ImageButton delete = (System.Web.UI.WebControls.ImageButton)item.FindControl("d");
                delete.ToolTip = user.Dictionary[268];
                C.Client.ActivateDelete(delete, user.Dictionary[498], user);
                l.Text = Client.JavaScript(l.Text);
            }
            if(ownConnection)
            {
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Builds the join table from the posted rows. The schema comes from JoinsQuery(0) with its
        /// rows cleared. The form and every chosen column are resolved to their database names
        /// through FormInfo and ColumnInfo, so the table can feed GetJoin directly. The method
        /// opens and closes its own connection.
        /// </summary>
        private static DataTable SaveGrid_Joins(System.Web.UI.WebControls.DataGrid dg)
        {
            DbConnection conn = new DbConnection(Conn.ConnectionString);
            conn.Open();
            // Only the schema of this result is kept, and the next line removes any rows it
            // returned.
            DataTable data = Data.Get(C.QueryBuilder.JoinsQuery(0), conn);
            data.Rows.Clear();
            foreach(System.Web.UI.WebControls.DataGridItem item in dg.Items)
            {
                DataRow row = data.NewRow();
                row["type"] = ((System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("type")).Value;
                FormInfo fi = new FormInfo(((FormPicker)item.FindControl("fp")).Value, conn);
                row["form"] = fi.ID;
                row["formdbname"] = fi.DbName;
                ColumnInfo ci;
                ComboBox2 cb = (ComboBox2)item.FindControl("cb1");
                row["c1value"] = cb.Value_TextBox;
                // A source of "0" means none, and it is stored as f1 0, c1 0 and an empty DbName.
                if(cb.Value_DropDownList != "0")
                {
                    // For example, "2.-1" splits into "2" and "-1". f1 becomes 2 (join J2) and the
                    // column is looked up as id -1.
                    string[] values = cb.Value_DropDownList.Split('.');
                    ci = new ColumnInfo(Parser.ToInt32(values[1]), false, conn);
                    row["f1"] = Parser.ToInt32(values[0]);
                    row["c1"] = ci.ID;
                    row["c1dbname"] = ci.DbName;
                }
                else
                {
                    row["f1"] = 0;
                    row["c1"] = 0;
                    row["c1dbname"] = "";
                }
                // The target column is taken from the plain select's posted Value and resolved to
                // its id and DbName.
                ci = new ColumnInfo(Parser.ToInt32(((System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c2")).Value), false, conn);
                row["c2"] = ci.ID;
                row["c2dbname"] = ci.DbName;
                cb = (ComboBox2)item.FindControl("cb1_2");
                row["c1_2value"] = cb.Value_TextBox;
                if(cb.Value_DropDownList != "0")
                {
                    string[] values = cb.Value_DropDownList.Split('.');
                    ci = new ColumnInfo(Parser.ToInt32(values[1]), false, conn);
                    row["f1_2"] = Parser.ToInt32(values[0]);
                    row["c1_2"] = ci.ID;
                    row["c1_2dbname"] = ci.DbName;
                }
                else
                {
                    row["f1_2"] = 0;
                    row["c1_2"] = 0;
                    row["c1_2dbname"] = "";
                }
                ci = new ColumnInfo(Parser.ToInt32(((System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c2_2")).Value), false, conn);
                row["c2_2"] = ci.ID;
                row["c2_2dbname"] = ci.DbName;
                System.Web.UI.HtmlControls.HtmlSelect ao = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ao");
                string andor = C.Controls.ddl_SelectedValue(ao);
                C.Controls.ddl_SelectValue(ao, andor);
                row["andor"] = Parser.ToInt32(andor);
                // Cell visibility is restored here as well, so a postback that does not rebind dg2
                // keeps the second pair hidden or shown.
                bool display = Parser.ToInt32(andor) != 0;
                C.Controls.SetDisplay(item.Cells[7].Style, display);
                C.Controls.SetDisplay(item.Cells[8].Style, display);
                C.Controls.SetDisplay(item.Cells[9].Style, display);
                data.Rows.Add(row);
            }
            conn.Close();
            conn.Dispose();
            return data;
        }

        /// <summary>
        /// Binds the output-column rows: name, type, column and alignment. Each row gets a
        /// column-conditions editor whose conditions travel as a hash in its hidden field. The
        /// column at index 3 is shown only for DataGrid and LiteDataGrid.
        /// </summary>
        internal static void LoadGrid_Columns(System.Web.UI.WebControls.DataGrid dg, DataTable data, int form, HfTable hfJoins, string type, System.Web.UI.WebControls.Label lbl, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Literal ddlColumn_Template, System.Web.UI.WebControls.Literal ddlType_Template, System.Web.UI.WebControls.Literal ddlAlignment_Template, System.Web.UI.WebControls.Literal ddjs, C.User user, DbConnection conn)
        {
            if(data != null)
            {
                dg.DataSource = data;
                dg.DataBind();
            }
            // This runs even when data is null, so the column's visibility always follows the
            // type.
            dg.Columns[3].Visible = type == "DataGrid" || type == "LiteDataGrid";
            lbl.Visible = data == null || data.Rows.Count == 0;
            if(dg.Items.Count == 0) return;
            C.DragDrop.Setup(dg, bt, ddjs);
            for(int i = 0; i < dg.Items.Count; i++)
            {
                System.Web.UI.WebControls.DataGridItem item = dg.Items[i];
                DataRow row = data.Rows[i];
                System.Web.UI.WebControls.Literal l = (System.Web.UI.WebControls.Literal)item.FindControl("l");
                ((System.Web.UI.WebControls.TextBox)item.FindControl("tb")).Text = row["name"].ToString();
                System.Web.UI.HtmlControls.HtmlSelect ddlType = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("t");
                C.Controls.ddl_Init(ddlType);
                int columnType = Parser.ToInt32(C.Controls.ddl_SelectValue(ddlType, row["type"], ddlType_Template, l));
                System.Web.UI.HtmlControls.HtmlSelect ddlColumn = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c");
                C.Controls.ddl_Init(ddlColumn);
                C.Controls.ddl_SelectValue(ddlColumn, row["columnid"], ddlColumn_Template, l);
                // The column list is hidden for types 0 and 2, and alignment for type 11. For
                // example, type 2 shows the name and alignment but no column list.
                ddlColumn.Style["visibility"] = C.Controls.Visibility(columnType != 0 && columnType != 2);
                System.Web.UI.HtmlControls.HtmlSelect ddlAlignment = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("a");
                C.Controls.ddl_Init(ddlAlignment);
                C.Controls.ddl_SelectValue(ddlAlignment, row["alignment"], ddlAlignment_Template, l);
                // Visibility rather than display is used here, so hidden lists keep their space in
                // the row.
                ddlAlignment.Style["visibility"] = C.Controls.Visibility(columnType != 11);
                ColumnConditions cc = (ColumnConditions)item.FindControl("cc");
                HfTable hf = (HfTable)item.FindControl("hf");
                // The stored conditions hash goes into the row's hidden field, and the
                // ColumnConditions control is filled from it together with hfJoins.
                hf.Value2 = row["conditions"].ToString();
                ddlType.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); "
                    + C.Client.ID(ddlColumn) + ".style.visibility = jsVisibility(s != 0 && s != 2); "
                    + C.Client.ID(cc) + ".style.visibility = jsVisibility(s != 0 && s != 1 && s != 11 && s != 7 && s != 8 && s != 9 && s != 10); "
                    + Client.Try(C.Client.ID(ddlAlignment) + ".style.visibility = jsVisibility(s != 11);");
                // Column conditions are available for every type except 0, 1, 7, 8, 9, 10 and 11.
                // The client onchange on the type list applies the same set.
                cc.ServerVisibility = columnType != 0 && columnType != 1 && columnType != 11 && columnType != 7 && columnType != 8 && columnType != 9 && columnType != 10;
                cc.FillControl(form, 0, hf, hfJoins, conn);
                System.Web.UI.WebControls.ImageButton delete = (System.Web.UI.WebControls.ImageButton)item.FindControl("d");
                // The delete caption names the item "column" or the planner-type word, and it
                // fills placeholder {0} of the tooltip text.
                string name = type == "Calendar" || type == "TimeTable" || type == "Planner" || type == "Map" || type == "Tree" ? user.Dictionary[352] : user.Dictionary[153];
                delete.ToolTip = string.Format(user.Dictionary[265], name);
                C.Client.ActivateDelete(delete, name, user);
                l.Text = Client.JavaScript(l.Text);
            }
        }

        /// <summary>
        /// Reads the column rows back into a table with the squerybuilder_columns schema, plus two
        /// extra columns. columnname is the chosen column's caption from the template list, and
        /// conditions is each row's hidden-field hash. Visibility is restored with the same type
        /// rules as the load method.
        /// </summary>
        internal static DataTable SaveGrid_Columns(System.Web.UI.WebControls.DataGrid dg, System.Web.UI.WebControls.DropDownList ddlColumn_Template)
        {
            // Only the schema is used. Rows are cleared right after the query.
            DataTable data = Data.Get("SELECT * FROM squerybuilder_columns WHERE query = 0", Conn.ConnectionString);
            data.Rows.Clear();
            // These two columns are added on top of that schema. btSave_Click uses columnname for
            // default names, and conditions carries each row's condition hash.
            data.Columns.Add("columnname");
            data.Columns.Add("conditions");
            foreach(System.Web.UI.WebControls.DataGridItem item in dg.Items)
            {
                DataRow row = data.NewRow();
                row["name"] = ((System.Web.UI.WebControls.TextBox)item.FindControl("tb")).Text;
                string value;
                System.Web.UI.HtmlControls.HtmlSelect ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("t");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                int columnType = Parser.ToInt32(value);
                row["type"] = columnType;
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                // A column value of 0 is stored as 1, so every row refers to a column id. For
                // example, a type-2 row with no list choice gets columnid 1.
                row["columnid"] = Parser.ToInt32(value) == 0 ? 1 : Parser.ToInt32(value);
                System.Web.UI.WebControls.ListItem li = ddlColumn_Template.Items.FindByValue(value);
                // The caption comes from the template list. A value missing there gives an empty
                // columnname.
                row["columnname"] = li == null ? "" : li.Text;
                ddl.Style["visibility"] = C.Controls.Visibility(columnType != 0 && columnType != 2);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("a");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["alignment"] = Parser.ToInt32(value);
                ddl.Style["visibility"] = C.Controls.Visibility(columnType != 11);
                ColumnConditions cc = (ColumnConditions)item.FindControl("cc");
                cc.ServerVisibility = columnType != 0 && columnType != 1 && columnType != 11 && columnType != 7 && columnType != 8 && columnType != 9 && columnType != 10;
                row["conditions"] = ((HfTable)item.FindControl("hf")).Value2;
                data.Rows.Add(row);
            }
            return data;
        }

        /// <summary>
        /// Same per-row build as LoadGrid_Conditions, but without the in-query picker. The compare
        /// combo is hidden by visibility instead of display, and the drag setup has no add button.
        /// data must not be null, since its row count is read directly.
        /// </summary>
        public static void LoadGrid_ColumnConditions(System.Web.UI.WebControls.DataGrid dg, DataTable data, System.Web.UI.WebControls.Label lbl, System.Web.UI.WebControls.Literal ddlBrackets_A, System.Web.UI.WebControls.Literal ddlColumn, System.Web.UI.WebControls.Literal ddlOperator, System.Web.UI.WebControls.Literal ddlColumn2, System.Web.UI.WebControls.Literal ddlBrackets_B, System.Web.UI.WebControls.Literal ddlAndOr, System.Web.UI.WebControls.Literal ddjs, C.User user)
        {
            dg.DataSource = data;
            dg.DataBind();
            // Unlike the other loaders, there is no null check here; the grid is always rebound
            // from data.
            lbl.Visible = data.Rows.Count == 0;
            if(dg.Items.Count == 0) return;
            // A null button is passed, so rows can be reordered by dragging here, but no add
            // button is linked.
            C.DragDrop.Setup(dg, null, ddjs);
            for(int i = 0; i < dg.Items.Count; i++)
            {
                System.Web.UI.WebControls.DataGridItem item = dg.Items[i];
                DataRow row = data.Rows[i];
                System.Web.UI.WebControls.Literal l = (System.Web.UI.WebControls.Literal)item.FindControl("l");
                System.Web.UI.HtmlControls.HtmlSelect ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braA");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["brackets_a"], ddlBrackets_A, l);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["columnid"], ddlColumn, l);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ope");
                C.Controls.ddl_Init(ddl);
                int op = Parser.ToInt32(C.Controls.ddl_SelectValue(ddl, row["operator"], ddlOperator, l));
                ComboBox2 cb = (ComboBox2)item.FindControl("cb");
                cb.FillControl(Parser.ToInt32(row["comparecolumn"]).ToString(), row["value"].ToString(), ddlColumn2, l);
                // Same operator rule as the main conditions: 1 to 8, 13 and 14 show the compare
                // combo.
                cb.ServerVisibility = (op >= 1 && op <= 8) || op == 13 || op == 14;
                // The client rule shows the combo for list positions 1 to 10, appended to the
                // existing onchange.
                ddl.Attributes["onchange"] = ddl.Attributes["onchange"] + cb.ClientVisibility + " = jsVisibility(this.selectedIndex > 0 && this.selectedIndex < 11);";
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braB");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["brackets_b"], ddlBrackets_B, l);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ao");
                C.Controls.ddl_Init(ddl);
                C.Controls.ddl_SelectValue(ddl, row["andor"], ddlAndOr, l);
                System.Web.UI.WebControls.ImageButton delete = (System.Web.UI.WebControls.ImageButton)item.FindControl("d");
                delete.ToolTip = user.Dictionary[254];
                C.Client.ActivateDelete(delete, user.Dictionary[165], user);
                l.Text = Client.JavaScript(l.Text);
            }
        }

        /// <summary>
        /// Reads the column-condition rows into a table with the squerybuilder_conditions schema.
        /// There is no inquery column, and the combo is hidden by visibility.
        /// </summary>
        public static DataTable SaveGrid_ColumnConditions(System.Web.UI.WebControls.DataGrid dg)
        {
            // Only the schema is used. Rows are cleared right after the query.
            DataTable data = Data.Get("SELECT * FROM squerybuilder_conditions WHERE query = 0", Conn.ConnectionString);
            data.Rows.Clear();
            foreach(System.Web.UI.WebControls.DataGridItem item in dg.Items)
            {
                DataRow row = data.NewRow();
                string value;
                System.Web.UI.HtmlControls.HtmlSelect ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braA");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["brackets_a"] = Parser.ToInt32(value);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("c");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["columnid"] = Parser.ToInt32(value);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ope");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                int op = Parser.ToInt32(value);
                row["operator"] = op;
                ComboBox2 cb = (ComboBox2)item.FindControl("cb");
                row["comparecolumn"] = Parser.ToInt32(cb.Value_DropDownList);
                row["value"] = cb.Value_TextBox;
                cb.ServerVisibility = (op >= 1 && op <= 8) || op == 13 || op == 14;
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("braB");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["brackets_b"] = Parser.ToInt32(value);
                ddl = (System.Web.UI.HtmlControls.HtmlSelect)item.FindControl("ao");
                C.Controls.ddl_SelectValue(ddl, value = C.Controls.ddl_SelectedValue(ddl));
                row["andor"] = Parser.ToInt32(value);
                data.Rows.Add(row);
            }
            return data;
        }

        /// <summary>
        /// Binds one header text box per row and sets up its delete button. The header text comes
        /// from the "header" column of the matching row.
        /// </summary>
        internal static void LoadGrid_Headers(System.Web.UI.WebControls.DataGrid dg, DataTable data, System.Web.UI.WebControls.Label lbl, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Literal ddjs, C.User user)
        {
            if(data != null)
            {
                dg.DataSource = data;
                dg.DataBind();
            }
            lbl.Visible = data == null || data.Rows.Count == 0;
            if(dg.Items.Count == 0) return;
            C.DragDrop.Setup(dg, bt, ddjs);
            for(int i = 0; i < dg.Items.Count; i++)
            {
                System.Web.UI.WebControls.TextBox tb = (System.Web.UI.WebControls.TextBox)dg.Items[i].FindControl("tb");
                // Item i reads data.Rows[i], so the grid must have been bound from this table.
                tb.Text = data.Rows[i]["header"].ToString();
                System.Web.UI.WebControls.ImageButton delete = (System.Web.UI.WebControls.ImageButton)dg.Items[i].FindControl("d");
                delete.ToolTip = user.Dictionary[263];
                C.Client.ActivateDelete(delete, user.Dictionary[406], user);
            }
        }

        /// <summary>
        /// Reads each header text box into a table with the squerybuilder_headers schema, in grid
        /// order. Only the header column is filled.
        /// </summary>
        internal static DataTable SaveGrid_Headers(System.Web.UI.WebControls.DataGrid dg)
        {
            DataTable data = Data.Get("SELECT * FROM squerybuilder_headers WHERE query = 0", Conn.ConnectionString);
            data.Rows.Clear();
            foreach(System.Web.UI.WebControls.DataGridItem item in dg.Items)
            {
                DataRow row = data.NewRow();
                row["header"] = ((System.Web.UI.WebControls.TextBox)item.FindControl("tb")).Text;
                data.Rows.Add(row);
            }
            return data;
        }

        /// <summary>
        /// Binds one color text box per row and attaches a color picker (anchor cp, image im) to
        /// each. The pickers add their setup to lColors.
        /// </summary>
        public static void LoadGrid_Colors(System.Web.UI.WebControls.DataGrid dg, DataTable data, System.Web.UI.WebControls.Label lbl, System.Web.UI.WebControls.Button bt, System.Web.UI.WebControls.Literal lColors, System.Web.UI.WebControls.Literal ddjs, C.User user)
        {
            if(data != null)
            {
                dg.DataSource = data;
                dg.DataBind();
            }
            // lColors is emptied before the rows are set up, so it holds only the pickers of this
            // binding, even if the grid is empty.
            lColors.Text = "";
            lbl.Visible = data == null || data.Rows.Count == 0;
            if(dg.Items.Count == 0) return;
            C.DragDrop.Setup(dg, bt, ddjs);
            for(int i = 0; i < dg.Items.Count; i++)
            {
                System.Web.UI.WebControls.TextBox tb = (System.Web.UI.WebControls.TextBox)dg.Items[i].FindControl("tb");
                tb.Text = data.Rows[i]["color"].ToString();
                // The text box, its picker anchor and its preview image are linked, so picking a
                // color writes into the text box.
                C.ColorPicker.SetupTextBox(tb, (System.Web.UI.HtmlControls.HtmlAnchor)dg.Items[i].FindControl("cp"), (System.Web.UI.HtmlControls.HtmlImage)dg.Items[i].FindControl("im"), lColors, false, user);
                System.Web.UI.WebControls.ImageButton delete = (System.Web.UI.WebControls.ImageButton)dg.Items[i].FindControl("d");
                delete.ToolTip = user.Dictionary[251];
                C.Client.ActivateDelete(delete, user.Dictionary[144], user);
            }
        }

        /// <summary>
        /// Reads each color text box into a table with the squerybuilder_colors schema, in grid
        /// order. Only the color column is filled.
        /// </summary>
        public static DataTable SaveGrid_Colors(System.Web.UI.WebControls.DataGrid dg)
        {
            DataTable data = Data.Get("SELECT * FROM squerybuilder_colors WHERE query = 0", Conn.ConnectionString);
            data.Rows.Clear();
            foreach(System.Web.UI.WebControls.DataGridItem item in dg.Items)
            {
                DataRow row = data.NewRow();
                row["color"] = ((System.Web.UI.WebControls.TextBox)item.FindControl("tb")).Text;
                data.Rows.Add(row);
            }
            return data;
        }
    }
}
