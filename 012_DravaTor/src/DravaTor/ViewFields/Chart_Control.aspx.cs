/*
 * Edits one chart view field for administrators, with up to four data series, each bound to its
 * own query builder. On first load it fills the option lists and reads the stored chart record. It
 * then unpacks the record's packed default string into the per-series controls and preselects each
 * query's default X and Y columns. On every request it sets the localized labels, emits a client
 * function that shows or hides rows to match the chosen series types, and hides the other series
 * tabs when a query is statistical. Save writes the control values and the default-column rows
 * back in one transaction, and the delete and convert-type buttons reuse the same record
 * identified by QS.ID.
 */
namespace DravaTor.ViewFields {
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Text;
    using System.Drawing;
    using System.Collections;
    using DravaTor.C;
    using DravaTor.C.ViewFields;
    using Button = System.Web.UI.WebControls.Button;
    using TextBox = System.Web.UI.WebControls.TextBox;

    /// <summary>
    /// Each series has a parallel set of controls with suffix 1 to 4: type, legend, cylinder,
    /// bubble style, swap, label position, fill time gaps, and the X, Y and second Y lists. Its
    /// panel is one of Table3 to Table6. The show labels, show axes, size and show legend settings
    /// exist only once and are stored in the first series' segment.
    /// </summary>
    public class Chart_Control: Page {
        protected RangeValidator rvWidth;
        protected HtmlTable Table1;
        protected TextBox tbWidth;
        protected HtmlGenericControl lblWidth;
        protected TextBox tbName;
        protected HtmlTable Table2;
        protected Label lblHeaderJavaScript;
        protected Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected Literal lJavaScript;
        /// <summary>
        /// Query builders 1 to 4 feed series 1 to 4. Their Button clicks are wired in OnInit to
        /// reload that series' column lists.
        /// </summary>
        protected DravaTor.QueryBuilder QueryBuilder1;
        protected DravaTor.QueryBuilder QueryBuilder2;
        protected DravaTor.QueryBuilder QueryBuilder3;
        protected DravaTor.QueryBuilder QueryBuilder4;
        protected HtmlGenericControl lblOptions;
        protected Literal lTitle;
        protected MultiListBox Rights1;
        protected HtmlGenericControl lblRights;
        protected Label lblWait;
        protected Button btDelete;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected HtmlGenericControl lblHeight;
        protected TextBox tbHeight;
        protected DropDownList ddlX1;
        protected DropDownList ddlY1;
        protected DropDownList ddlX2;
        protected DropDownList ddlX3;
        protected DropDownList ddlY3;
        protected DropDownList ddlX4;
        protected DropDownList ddlY4;
        protected HtmlGenericControl lblType1;
        protected HtmlGenericControl lblType2;
        protected HtmlGenericControl lblType3;
        protected TextBox tbLegend1;
        protected TextBox tbLegend2;
        protected TextBox tbLegend3;
        protected TextBox tbLegend4;
        protected CheckBox chb3D;
        protected CheckBox chbRightAngleAxes;
        protected DropDownList ddlPerspective;
        protected CheckBox chbCylinder1;
        protected CheckBox chbCylinder2;
        protected CheckBox chbCylinder3;
        protected CheckBox chbCylinder4;
        protected DropDownList ddlBubbleType1;
        protected DropDownList ddlBubbleType2;
        protected DropDownList ddlBubbleType3;
        protected DropDownList ddlBubbleType4;
        protected HtmlTable Table3;
        protected HtmlTable Table4;
        protected HtmlTable Table5;
        protected HtmlTable Table6;
        protected HtmlTable Table7;
        protected HtmlGenericControl lblStyle3;
        protected HtmlGenericControl lblStyle2;
        protected HtmlGenericControl lblStyle1;
        protected HtmlGenericControl lblOptions1;
        protected HtmlGenericControl lblOptions2;
        protected HtmlGenericControl lblOptions3;
        protected HtmlGenericControl lblQuery1;
        protected HtmlGenericControl lblQuery2;
        protected HtmlGenericControl lblQuery3;
        protected CheckBox chbSwap1;
        protected CheckBox chbSwap2;
        protected CheckBox chbSwap3;
        protected CheckBox chbSwap4;
        protected DropDownList ddlLabelPosition1;
        protected DropDownList ddlLabelPosition2;
        protected DropDownList ddlLabelPosition3;
        protected DropDownList ddlLabelPosition4;
        protected HtmlGenericControl lblLabelPosition1;
        protected HtmlGenericControl lblLabelPosition2;
        protected HtmlGenericControl lblLabelPosition3;
        protected DropDownList ddlFont;
        protected DropDownList ddlSize1;
        protected CheckBox chbFillTimeGaps1;
        protected CheckBox chbFillTimeGaps2;
        protected CheckBox chbFillTimeGaps3;
        protected CheckBox chbFillTimeGaps4;
        protected CheckBox chbXAuto;
        protected HtmlGenericControl lblPalette;
        protected DropDownList ddlPalette;
        protected DropDownList ddlFontSize;
        protected CheckBox chbShowLegend;
        protected HtmlGenericControl lblFontSize;
        protected Literal lFontSize;
        protected Literal lFontSize2;
        protected HtmlGenericControl lblFontName;
        protected HtmlGenericControl lblName1;
        protected HtmlGenericControl lblName2;
        protected HtmlGenericControl lblName3;
        protected HtmlGenericControl lblTitle;
        protected Literal lLegend1;
        protected Literal lLegend2;
        protected Literal lLegend3;
        protected Literal lLegend4;
        protected DropDownList ddlType1;
        protected DropDownList ddlType2;
        protected DropDownList ddlType3;
        protected DropDownList ddlType4;
        protected CheckBox chbShowLabels;
        protected HtmlGenericControl lblName4;
        protected HtmlGenericControl lblQuery4;
        protected HtmlGenericControl lblType4;
        protected HtmlGenericControl lblStyle4;
        protected HtmlGenericControl lblLabelPosition4;
        protected HtmlGenericControl lblOptions4;
        protected Literal lPerspective;
        protected DropDownList ddlAlignment;
        protected HtmlGenericControl lblOptions1_;
        protected HtmlGenericControl lblOptions2_;
        protected HtmlGenericControl lblOptions3_;
        protected HtmlGenericControl lblOptions4_;
        protected Literal vsjs;
        protected ValidationSummary vs;
        protected HtmlGenericControl lblY1;
        protected HtmlGenericControl lblX1;
        protected HtmlGenericControl lblY2;
        protected HtmlGenericControl lblX2;
        protected HtmlGenericControl lblY3;
        protected HtmlGenericControl lblX3;
        protected HtmlGenericControl lblY4;
        protected HtmlGenericControl lblX4;
        /// <summary>
        /// The second Y column lists hold the same non-string columns as the first Y lists. Their
        /// selection is stored as default-column type 2.
        /// </summary>
        protected DropDownList ddlY1_2;
        protected DropDownList ddlY2;
        protected DropDownList ddlY2_2;
        protected DropDownList ddlY3_2;
        protected DropDownList ddlY4_2;
        protected DropDownList ddlNewType;
        protected Button btGoType;
        protected HtmlTable Table8;
        protected HtmlGenericControl lblNewType;
        protected Label lblMessage;
        protected HtmlTable Table10;
        protected RangeValidator rvHeight;
        protected DropDownList ddlLocation;
        protected HtmlGenericControl lblLocation;

        protected CheckBox chbShowAxes;
        /// <summary>
        /// Assigned in OnInit before the Load event fires. Page_Load, Save and every label lookup
        /// through user.Dictionary depend on it being set.
        /// </summary>
        private C.User user;
        /// <summary>
        /// View state is read through Web.ViewState.Decompress, so this override and the matching
        /// save override must stay paired.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() {
            return Web.ViewState.Decompress(Page);
        }
        protected override void SavePageStateToPersistenceMedium(object viewState) {
            Web.ViewState.Compress(Page, viewState);
        }
        /// <summary>
        /// Builds the page on first load and, on every request, refreshes labels, client script,
        /// series visibility and the header tabs. It uses one connection opened here and closed at
        /// the end.
        /// </summary>
        private void Page_Load(object sender, EventArgs e) {
            // Users without administrator rights get the close-window response before any data is
            // read.
            if (!user.AdministratorRights) C.Client.Close(Response);
            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
            conn.Open();
            // Only on the first request: option lists are filled and the stored chart is loaded
            // into the controls. Postbacks keep the posted control values.
            if (!Page.IsPostBack) {
                chbXAuto.Text = user.Dictionary[1060];
                chbShowLegend.Text = user.Dictionary[894];
                chbShowLabels.Text = user.Dictionary[895];
                chbShowAxes.Text = user.Dictionary[887];
                chb3D.Text = user.Dictionary[7];
                chbRightAngleAxes.Text = user.Dictionary[804];
                chbCylinder4.Text = chbCylinder3.Text = chbCylinder2.Text = chbCylinder1.Text = user.Dictionary[8];
                chbSwap4.Text = chbSwap3.Text = chbSwap2.Text = chbSwap1.Text = user.Dictionary[944];
                chbFillTimeGaps4.Text = chbFillTimeGaps3.Text = chbFillTimeGaps2.Text = chbFillTimeGaps1.Text = user.Dictionary[350];
                // Both toolbar buttons are registered with lblWait in the toolbar table so they
                // can show the wait label.
                btSave.Text = user.Dictionary[819]; C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
                btDelete.Text = user.Dictionary[250]; C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);
                Chart.FillPalette(ddlPalette, user);
                // The font list comes from the font families installed where the server runs,
                // through System.Drawing.
                foreach (FontFamily f in FontFamily.Families) ddlFont.Items.Add(f.Name);
                // Alignment values "0" to "3" map onto the integer t.Alignment, which is selected
                // again further down by its string form.
                ddlAlignment.Items.Add(new ListItem(user.Dictionary[803], "0"));
                ddlAlignment.Items.Add(new ListItem(user.Dictionary[517], "1"));
                ddlAlignment.Items.Add(new ListItem(user.Dictionary[1009], "2"));
                ddlAlignment.Items.Add(new ListItem(user.Dictionary[295], "3"));
                Chart.FillTypes(ddlType1, user);
                Chart.FillTypes(ddlType2, user);
                Chart.FillTypes(ddlType3, user);
                Chart.FillTypes(ddlType4, user);
                Chart.FillBubbleTypes(ddlBubbleType1, user);
                Chart.FillBubbleTypes(ddlBubbleType2, user);
                Chart.FillBubbleTypes(ddlBubbleType3, user);
                Chart.FillBubbleTypes(ddlBubbleType4, user);
                Chart.FillLabelPosition(ddlLabelPosition1, user);
                Chart.FillLabelPosition(ddlLabelPosition2, user);
                Chart.FillLabelPosition(ddlLabelPosition3, user);
                Chart.FillLabelPosition(ddlLabelPosition4, user);
                // QS.ID of 0 yields a record with ID 0, which the code treats as a new chart.
                // Delete is enabled only for an existing chart that is not a system one.
                C.ViewFields.Chart t = new C.ViewFields.Chart(QS.ID, conn);
                if (t.ID != 0 && !t.System) C.Client.ActivateDelete(btDelete, user.Dictionary[177], user);
                tbName.Text = t.Name;
                tbWidth.Text = t.Width;
                tbHeight.Text = t.Height;
                C.Controls.ddl_SelectValue(ddlPalette, t.Palette);
                C.Controls.ddl_SelectValue(ddlFont, t.Font);
                C.Controls.ddl_SelectValue(ddlFontSize, t.Size.ToString());
                C.Controls.ddl_SelectValue(ddlAlignment, t.Alignment.ToString());
                QueryBuilder1.Query = t.Query;
                QueryBuilder2.Query = t.Query1;
                QueryBuilder3.Query = t.Query2;
                QueryBuilder4.Query = t.Query3;
                // Default packs all series settings. Segments are split by the character with code
                // 8, and each segment's fields are split by tab (code 9). Fields by position are:
                // 0 type, 1 legend, 2 show labels, 3 cylinder, 4 bubble type, 5 show axes, 6 swap,
                // 7 label position, 8 size, 9 hide legend, 10 fill time gaps.
                string[] d = t.Default.Split(Convert.ToChar(8)), ss;
                // Anything but exactly four segments leaves all series controls at their list
                // defaults. For example, an empty Default splits into one empty segment and is
                // skipped.
                if (d.Length == 4) {
                    ss = d[0].Split(Convert.ToChar(09));
                    C.Controls.ddl_SelectValue(ddlType1, Parser.ToString(ss, 0));
                    tbLegend1.Text = Parser.ToString(ss, 1);
                    chbShowLabels.Checked = Parser.ToBool(Parser.ToString(ss,2));
                    chbCylinder1.Checked = Parser.ToBool(Parser.ToString(ss, 3));
                    C.Controls.ddl_SelectValue(ddlBubbleType1, Parser.ToString(ss, 4));
                    chbShowAxes.Checked = Parser.ToBool(Parser.ToString(ss, 5));
                    chbSwap1.Checked = Parser.ToBool(Parser.ToString(ss, 6));
                    C.Controls.ddl_SelectValue(ddlLabelPosition1, Parser.ToString(ss, 7));
                    C.Controls.ddl_SelectValue(ddlSize1, Parser.ToString(ss, 8));
                    // Field 9 is stored inverted: a true value means the legend is hidden. Save
                    // writes the negated checkbox, so load and save round-trip.
                    chbShowLegend.Checked = !Parser.ToBool(Parser.ToString(ss, 9));
                    chbFillTimeGaps1.Checked = Parser.ToBool(Parser.ToString(ss, 10));

                    ss = d[1].Split(Convert.ToChar(09));
                    // Split always returns at least one element, so ss[0] exists even for an empty
                    // segment. The later fields go through Parser.ToString with an index.
                    C.Controls.ddl_SelectValue(ddlType2, ss[0]);
                    tbLegend2.Text = Parser.ToString(ss, 1);
                    chbCylinder2.Checked = Parser.ToBool(Parser.ToString(ss, 3));
                    C.Controls.ddl_SelectValue(ddlBubbleType2, Parser.ToString(ss, 4));
                    chbSwap2.Checked = Parser.ToBool(Parser.ToString(ss, 6));
                    C.Controls.ddl_SelectValue(ddlLabelPosition2, Parser.ToString(ss, 7));
                    chbFillTimeGaps2.Checked = Parser.ToBool(Parser.ToString(ss, 10));

                    ss = d[2].Split(Convert.ToChar(09));
                    C.Controls.ddl_SelectValue(ddlType3, ss[0]);
                    tbLegend3.Text = Parser.ToString(ss, 1);
                    chbCylinder3.Checked = Parser.ToBool(Parser.ToString(ss, 3));
                    C.Controls.ddl_SelectValue(ddlBubbleType3, Parser.ToString(ss, 4));
                    chbSwap3.Checked = Parser.ToBool(Parser.ToString(ss, 6));
                    C.Controls.ddl_SelectValue(ddlLabelPosition3, Parser.ToString(ss, 7));
                    chbFillTimeGaps3.Checked = Parser.ToBool(Parser.ToString(ss, 10));

                    ss = d[3].Split(Convert.ToChar(09));
                    C.Controls.ddl_SelectValue(ddlType4, ss[0]);
                    tbLegend4.Text = Parser.ToString(ss, 1);
                    chbCylinder4.Checked = Parser.ToBool(Parser.ToString(ss, 3));
                    C.Controls.ddl_SelectValue(ddlBubbleType4, Parser.ToString(ss, 4));
                    chbSwap4.Checked = Parser.ToBool(Parser.ToString(ss, 6));
                    C.Controls.ddl_SelectValue(ddlLabelPosition4, Parser.ToString(ss, 7));
                    chbFillTimeGaps4.Checked = Parser.ToBool(Parser.ToString(ss, 10));
                }
                chb3D.Checked = t.Enable3D;
                chbRightAngleAxes.Checked = t.RightAngleAxes;
                C.Controls.ddl_SelectValue(ddlPerspective, t.Perspective.ToString());
                chbXAuto.Checked = t.XAuto;
                // A new chart starts with the rights of the view page given in the query string,
                // and an existing chart shows its own rights.
                Rights1.Selected = (t.ID == 0) ? ViewPageInfo.LoadRights(QS.ViewPage, conn) : t.Rights;
                // DefaultViewPage is set on all four builders before FillControl_ViewPage runs for
                // each of them.
                QueryBuilder4.DefaultViewPage = QueryBuilder3.DefaultViewPage = QueryBuilder2.DefaultViewPage =
                    QueryBuilder1.DefaultViewPage = 
                    QS.ViewPage;
                QueryBuilder1.FillControl_ViewPage("Chart", conn);
                QueryBuilder2.FillControl_ViewPage("Chart", conn);
                QueryBuilder3.FillControl_ViewPage("Chart", conn);
                QueryBuilder4.FillControl_ViewPage("Chart", conn);
                // Fills each series' X, Y and second Y lists from its query and preselects the
                // stored default columns. The open connection is passed in, so LoadColumns does
                // not open its own.
                LoadColumns(QueryBuilder1.Query, Table3, ddlX1, ddlY1, ddlY1_2, conn);
                LoadColumns(QueryBuilder2.Query, Table4, ddlX2, ddlY2, ddlY2_2, conn);
                LoadColumns(QueryBuilder3.Query, Table5, ddlX3, ddlY3, ddlY3_2, conn);
                LoadColumns(QueryBuilder4.Query, Table6, ddlX4, ddlY4, ddlY4_2, conn);
                
                ViewFieldInfo.FillRightsControl(Rights1, conn);
                // Two FillAdministration overloads: the first fills the location list, and the
                // second prepares the new-type list and its button in the toolbar.
                ViewFieldInfo.FillAdministration(t.ID, ddlLocation, user, conn);
                ViewFieldInfo.FillAdministration(t.ID, t.System, "Chart", lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);
            }
            // From here on the code runs on every request, including postbacks.
            lTitle.Text = C.ViewFields.Title.Html("Chart", user);
            C.Controls.Fill(lblTitle, user.Dictionary[983], tbName);
            C.Controls.Fill(lblName1, user.Dictionary[602], tbLegend1);
            C.Controls.Fill(lblName2, user.Dictionary[602], tbLegend2);
            C.Controls.Fill(lblName3, user.Dictionary[602], tbLegend3);
            C.Controls.Fill(lblName4, user.Dictionary[602], tbLegend4);
            lLegend4.Text = lLegend3.Text = lLegend2.Text = lLegend1.Text = user.Dictionary[521];
            C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
            C.Controls.Fill(rvWidth, user.Dictionary[1056]);
            C.Controls.Fill(lblHeight, user.Dictionary[408], tbHeight);
            C.Controls.Fill(rvHeight, user.Dictionary[408]);
            C.Controls.Fill(lblPalette, user.Dictionary[147], ddlPalette);
            C.Controls.Fill(lblFontName, user.Dictionary[359], ddlFont);
            C.Controls.Fill(lblFontSize, user.Dictionary[360], ddlFontSize);
            lFontSize.Text = user.Dictionary[983];
            lFontSize2.Text = user.Dictionary[521] + ", " + C.Dictionary.ToLower(user.Dictionary[1029], user.Language);
            C.Controls.Fill(lblOptions, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions1, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions1_, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions2_, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions3, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions3_, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions4, user.Dictionary[705], null);
            C.Controls.Fill(lblOptions4_, user.Dictionary[705], null);
            lPerspective.Text = user.Dictionary[729];
            C.Controls.Fill(lblQuery1, user.Dictionary[232], QueryBuilder1);
            C.Controls.Fill(lblQuery2, user.Dictionary[232], QueryBuilder2);
            C.Controls.Fill(lblQuery3, user.Dictionary[232], QueryBuilder3);
            C.Controls.Fill(lblQuery4, user.Dictionary[232], QueryBuilder4);
            C.Controls.Fill(lblY1, "Y", ddlY1);
            C.Controls.Fill(lblY2, "Y", ddlY2);
            C.Controls.Fill(lblY3, "Y", ddlY3);
            C.Controls.Fill(lblY4, "Y", ddlY4);
            C.Controls.Fill(lblX1, "X", ddlX1);
            C.Controls.Fill(lblX2, "X", ddlX2);
            C.Controls.Fill(lblX3, "X", ddlX3);
            C.Controls.Fill(lblX4, "X", ddlX4);
            C.Controls.Fill(lblType1, user.Dictionary[1000], ddlType1);
            C.Controls.Fill(lblType2, user.Dictionary[1000], ddlType2);
            C.Controls.Fill(lblType3, user.Dictionary[1000], ddlType3);
            C.Controls.Fill(lblType4, user.Dictionary[1000], ddlType4);
            C.Controls.Fill(lblStyle1, user.Dictionary[935], ddlBubbleType1);
            C.Controls.Fill(lblStyle2, user.Dictionary[935], ddlBubbleType2);
            C.Controls.Fill(lblStyle3, user.Dictionary[935], ddlBubbleType3);
            C.Controls.Fill(lblStyle4, user.Dictionary[935], ddlBubbleType4);
            C.Controls.Fill(lblLabelPosition1, user.Dictionary[500], ddlLabelPosition1);
            C.Controls.Fill(lblLabelPosition2, user.Dictionary[500], ddlLabelPosition2);
            C.Controls.Fill(lblLabelPosition3, user.Dictionary[500], ddlLabelPosition3);
            C.Controls.Fill(lblLabelPosition4, user.Dictionary[500], ddlLabelPosition4);
            C.Controls.Fill(lblRights, user.Dictionary[807], null);
            C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);
            C.Validation.Setup(vs, user);
            // These four arrays are indexed by series number 0 to 3, so their element order must
            // stay aligned with each other and with the builders array below.
            DropDownList[] types = {ddlType1, ddlType2, ddlType3, ddlType4,};
            HtmlTable[] tables = { Table3, Table4, Table5, Table6 };
            CheckBox[] cylinders = { chbCylinder1, chbCylinder2, chbCylinder3, chbCylinder4 };
            HtmlGenericControl[] options = { lblOptions1_, lblOptions2_, lblOptions3_, lblOptions4_ };
            // Builds the client function lo(), which sets docready and toggles row visibility from
            // the current control values. Client.JavaScript1 and JavaScript2 wrap it before the
            // result goes into lJavaScript.
            StringBuilder s = new StringBuilder();
            Client.JavaScript1(s);
            C.Client.Images(s, true, false, null, false, user);
            s.Append(Client.Focus(tbName));
            s.Append("function lo() { docready = true; var type, table = ");
            s.Append(C.Client.ID(Table2));
            // Row 4 of Table2 follows show legend and row 9 follows 3D. The server-side SetDisplay
            // calls below apply the same rule so the first render matches what lo() would do.
            s.Append("; table.rows[4].style.display = jsDisplay(");
            s.Append(C.Client.ID(chbShowLegend));
            s.Append(".checked); table.rows[9].style.display = jsDisplay(");
            s.Append(C.Client.ID(chb3D));
            s.Append(".checked); ");
            C.Controls.SetDisplay(Table2.Rows[4].Style, chbShowLegend.Checked);
            C.Controls.SetDisplay(Table2.Rows[9].Style, chb3D.Checked);
            for (int x = 0; x < types.Length; x++) {
                s.Append("type = ddl_SelectedItem_Value(");
                s.Append(C.Client.ID(types[x]));
                s.Append("); table = ");
                s.Append(C.Client.ID(tables[x]));
                // Per series, row 0 shows when the type is neither '9' nor '10', the table's
                // legend attribute is 'true' and show legend is checked. Row 5 shows for type '8'.
                // Row 6 shows for types '7', '13', '9' or '10' when show labels is checked.
                s.Append("; table.rows[0].style.display = jsDisplay(type != '9' && type != '10' && table.getAttribute('legend') == 'true' && ");
                s.Append(C.Client.ID(chbShowLegend));
                s.Append(".checked); table.rows[5].style.display = jsDisplay(type == '8'); table.rows[6].style.display = jsDisplay((type == '7' || type == '13' || type == '9' || type == '10') && ");
                s.Append(C.Client.ID(chbShowLabels));
                s.Append(".checked); ");
                s.Append(C.Client.ID(cylinders[x]));
                // The cylinder checkbox's parent shows for types '6', '12', '7' and '13'. Row 7
                // needs keys 'true' and dk 'false', and row 8 needs dk 'true'. These attributes
                // are written by LoadColumns.
                s.Append(".parentNode.style.display = jsDisplay(type == '6' || type == '12' || type == '7' || type == '13'); table.rows[7].style.display = jsDisplay(table.getAttribute('keys') == 'true' && table.getAttribute('dk') == 'false'); table.rows[8].style.display = jsDisplay(table.getAttribute('dk') == 'true'); ");
                s.Append(C.Client.ID(options[x]));
                // The options label is shown exactly when row 7 is hidden.
                s.Append(".style.display = jsDisplay(table.rows[7].style.display == 'none'); ");
                // Server-side, only rows 5 and 6 are preset; the other rows are left to lo(). For
                // example, type 13 with show labels checked hides row 5 and shows row 6.
                int i = Parser.ToInt32(types[x].SelectedValue);
                C.Controls.SetDisplay(tables[x].Rows[5].Style, i == 8);
                switch (i) {
                    case 7:
                    case 13:
                    case 9:
                    case 10:
                        C.Controls.SetDisplay(tables[x].Rows[6].Style, chbShowLabels.Checked);
                        break;
                    default:
                        C.Controls.SetDisplay(tables[x].Rows[6].Style, false);
                        break;
                }
            }
            // The resize script for Table1 is appended last, inside lo(), before its closing
            // brace.
            s.Append(C.Client.Resize(Table1, false));
            s.Append(" }");
            Client.JavaScript2(s);
            lJavaScript.Text = s.ToString();

            // ViewState["foo"] marks that series tables were switched off on an earlier request.
            // It is read before this request can set it.
            bool filled = Parser.ToBool(ViewState["foo"]);
            ArrayList switchedOff = new ArrayList();
            DravaTor.QueryBuilder[] builders = { QueryBuilder1, QueryBuilder2, QueryBuilder3, QueryBuilder4 };
            // Each series table is made visible until the first series whose query is statistical.
            // At that point every other series table, earlier ones included, is hidden and its
            // client ID recorded, and the loop stops. If no query is statistical, all four stay
            // visible.
            for (int x = 0; x < tables.Length; x++) {
                C.HeaderTable.Visibility(tables[x], true);
                C.QueryBuilder builder = new C.QueryBuilder(builders[x].Query, user, conn);
                if (builder.Statistics) {
                    // The builder is disposed on both branches before the loop moves on or breaks.
                    builder.Dispose();
                    builder = null;
                    for (int y = 0; y < tables.Length; y++) {
                        if (y != x) {
                            C.HeaderTable.Visibility(tables[y], false);
                            switchedOff.Add(tables[y].ClientID);
                        }
                    }
                    break;
                } else {
                    builder.Dispose();
                    builder = null;
                }
            }
            // The array is reused for the eight header tabs in display order. The eight titles
            // passed to HeaderTable.Init further down must match this order.
            tables = new HtmlTable[8] { Table2, Table3, Table4, Table5, Table6, Table10, Table7, Table8 };
            if (switchedOff.Count != 0) ViewState["foo"] = true.ToString();
            // On a postback before the flag was set, the posted tab index is lowered by one for
            // each switched-off tab at or before it. Example: Table3 and Table5 hidden and index 4
            // (Table6) posted: x=1 gives 3, x=3 gives 2, and x=4 matches nothing and stops, so the
            // result is 2.
            if (Page.IsPostBack && !filled) {
                int headerIndex = Parser.ToInt32(hfHeader.Value);
                for (int x = 0, y = headerIndex; x < tables.Length; x++) {
                    if (switchedOff.Contains(tables[x].ClientID)) headerIndex--;
                    if (x >= y) break;
                }
                hfHeader.Value = headerIndex.ToString();
            }
            // The last tab panel is shown only when an existing chart is edited.
            Table8.Visible = (QS.ID != 0);
            // Builds the tab header over Table1 from the eight titles and eight tables, paired by
            // position. The four series tabs use the same dictionary word joined with A to D.
            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[8]{
                user.Dictionary[385], user.Join(" ", user.Dictionary[429], "A"), user.Join(" ", user.Dictionary[429], "B"), user.Join(" ", user.Dictionary[429], "C"), user.Join(" ", user.Dictionary[429], "D"), user.Dictionary[711], user.Dictionary[807], user.Dictionary[45]
            }, tables, null);
            conn.Close();
            conn.Dispose();
            DomLib.Setup(Page);
        }
        /// <summary>
        /// Fills one series' X list with all columns of the query and both Y lists with its
        /// non-string columns, then preselects the stored defaults. It also sets the row visibility
        /// and the attributes that lo() reads. A null conn makes it open and close its own
        /// connection, which the query builder button handlers rely on.
        /// </summary>
        private void LoadColumns(int query, HtmlTable table, DropDownList ddlX, DropDownList ddlY1, DropDownList ddlY2, DbConnection conn) {
            bool flag=(conn==null);
            if(flag) {
                conn=new DbConnection(C.Conn.ConnectionString);
                conn.Open();
            }
            C.QueryBuilder qb = new C.QueryBuilder(query, user, conn);
            // The row copy must be taken before string columns are removed, so the X list keeps
            // every column while the Y lists do not.
            DataTable dt = ColumnInfo.Get(qb, true, false, user, conn);
            DataTable dt2 = dt.Copy();
            DataTable dt3 = DefaultColumns.Get(qb, user, conn);
            // x is stepped back after a removal so the row that slides into the freed index is
            // tested too. For example, with rows number, string, string, number, both strings are
            // removed.
            for (int x = 0; x < dt2.Rows.Count; x++)
                if (DravaTor.DbType.GetType(dt2.Rows[x]["type"].ToString(), dt2.Rows[x]["validation"].ToString())=="String") {
                    dt2.Rows.RemoveAt(x);
                    x--;
                }
            // A blank first row with id 0 stands for no column. Save skips any list whose value is
            // 0.
            dt.Rows.InsertAt(dt.NewRow(), 0);
            dt2.Rows.InsertAt(dt2.NewRow(), 0);
            dt.Rows[0]["id"] = dt2.Rows[0]["id"] = 0;
            C.Controls.ddl_Fill(ddlX, "", dt);
            C.Controls.ddl_Fill(ddlY1, "", dt2);
            C.Controls.ddl_Fill(ddlY2, "", dt2);
            foreach (DataRow row in dt3.Rows)
                switch (Parser.ToInt32(row["ctype"])) {
                    case 0:
                        C.Controls.ddl_SelectValue(ddlX, row["columnid"].ToString());
                        break;
                    case 1:
                        C.Controls.ddl_SelectValue(ddlY1, row["columnid"].ToString());
                        break;
                    case 2:
                        // ddlY2 is filled from the same non-string columns as ddlY1.
                        C.Controls.ddl_SelectValue(ddlY2, row["columnid"].ToString());
                        break;
                }
            // Rows 2 and 3 are shown only when the query is not statistical.
            C.Controls.SetDisplay(table.Rows[2].Style, !qb.Statistics);
            C.Controls.SetDisplay(table.Rows[3].Style, !qb.Statistics);
            // bool.ToString gives "True" or "False", so the value is lower-cased to match the
            // 'true' comparisons in the client script.
            table.Attributes["legend"] = ((!qb.Statistics || qb.DateKey.ColumnInfo.ID == 0).ToString().ToLower());
            table.Attributes["keys"] = ((qb.Statistics && qb.Keys != null && qb.Keys.Count != 0).ToString().ToLower());
            table.Attributes["dk"] = ((qb.Statistics && qb.DateKey.ColumnInfo.ID != 0).ToString().ToLower());
            // Only the connection created here is closed; a caller's connection stays open for the
            // caller.
            qb.Dispose(); qb = null;
            dt.Dispose(); dt = null;
            dt2.Dispose(); dt2 = null;
            dt3.Dispose(); dt3 = null;
            if(flag) {
                conn.Close();
                conn.Dispose();
            }
        }
        #region Web Form Designer generated code
        /// <summary>
        /// Event wiring runs before base.OnInit, and user is set before the Load event, which needs
        /// it. Each query builder's button reloads only its own series' column lists.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;
            QueryBuilder1.Button.Click += new EventHandler(this.Button_Click1);
            QueryBuilder2.Button.Click += new EventHandler(this.Button_Click2);
            QueryBuilder3.Button.Click += new EventHandler(this.Button_Click3);
            QueryBuilder4.Button.Click += new EventHandler(this.Button_Click4);
        }
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
            this.btSave.Click += new EventHandler(this.btSave_Click);
            this.btDelete.Click += new EventHandler(this.btDelete_Click);
            this.btGoType.Click += new EventHandler(this.btGoType_Click);
            this.Load += new EventHandler(this.Page_Load);
		}
		#endregion
        /// <summary>
        /// Writes the control values into the chart record and returns its id. For users without
        /// administrator rights, or in demo mode, it returns QS.ID and writes nothing. For QS.ID 0
        /// the record starts new and t.Save returns the id it was given.
        /// </summary>
        private int Save() {
            int viewField = QS.ID;
            if (!user.AdministratorRights || C.Sys.Demo) return viewField;
            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
            conn.Open();
            C.ViewFields.Chart t = new C.ViewFields.Chart(viewField, conn);
            t.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
            // The old name and old rights are captured before being overwritten so they can be
            // compared after the commit.
            string oldName = t.Name;
            t.Name = tbName.Text;
            t.Width = tbWidth.Text;
            t.Height = tbHeight.Text;
            t.Palette = ddlPalette.SelectedValue;
            t.Font = ddlFont.SelectedValue;
            t.Size = Parser.ToInt32(ddlFontSize.SelectedValue);
            t.Alignment = Parser.ToInt32(ddlAlignment.SelectedValue);
            t.Query = QueryBuilder1.Query;
            t.Query1 = QueryBuilder2.Query;
            t.Query2 = QueryBuilder3.Query;
            t.Query3 = QueryBuilder4.Query;

            string tab = Convert.ToChar(09).ToString();
            // Builds the packed default string in the layout Page_Load parses. Series 2 to 4 leave
            // fields 2, 5, 8 and 9 empty because those settings exist only once. Booleans are
            // appended through their ToString form.
            t.Default = 
                ddlType1.SelectedValue + tab + tbLegend1.Text + tab + chbShowLabels.Checked + tab + chbCylinder1.Checked + tab + ddlBubbleType1.SelectedValue + tab 
                + chbShowAxes.Checked + tab + chbSwap1.Checked + tab + ddlLabelPosition1.SelectedValue + tab 
                + ddlSize1.SelectedValue + tab + !chbShowLegend.Checked + tab + chbFillTimeGaps1.Checked + Convert.ToChar(8) + 
                ddlType2.SelectedValue + tab + tbLegend2.Text + tab + "" + tab + chbCylinder2.Checked + tab + ddlBubbleType2.SelectedValue + tab 
                + "" + tab + chbSwap2.Checked + tab + ddlLabelPosition2.SelectedValue + tab 
                +  "" +  tab + "" + tab
                + chbFillTimeGaps2.Checked + Convert.ToChar(8) + ddlType3.SelectedValue + tab + tbLegend3.Text + tab + "" + tab + chbCylinder3.Checked + tab + ddlBubbleType3.SelectedValue + tab 
                + "" + tab + chbSwap3.Checked + tab + ddlLabelPosition3.SelectedValue + tab 
                + "" + tab + "" + tab + chbFillTimeGaps3.Checked + Convert.ToChar(8) + ddlType4.SelectedValue + tab + tbLegend4.Text + tab + "" + tab 
                + chbCylinder4.Checked + tab + ddlBubbleType4.SelectedValue + tab + "" + tab + chbSwap4.Checked + tab 
                + ddlLabelPosition4.SelectedValue + tab + "" + tab + "" + tab + chbFillTimeGaps4.Checked;
            t.Enable3D = chb3D.Checked;
            t.RightAngleAxes = chbRightAngleAxes.Checked;
            t.Perspective = Parser.ToInt32(ddlPerspective.SelectedValue);
            t.XAuto = chbXAuto.Checked;
	    ArrayList rights = t.Rights;
            t.Rights = Rights1.Selected;
            DbCommand cmd = new DbCommand(conn);
            // The chart row and all default-column changes share one transaction, so a failure
            // rolls all of them back together.
            cmd.Transaction = conn.BeginTransaction();
            try {
                viewField = t.Save(cmd);
                // All stored default columns of the four queries are deleted first, so afterwards
                // the table holds only the current selections.
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + QueryBuilder1.Query;
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + QueryBuilder2.Query;
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + QueryBuilder3.Query;
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + QueryBuilder4.Query;
                cmd.ExecuteNonQuery();
                // Each non-zero choice is inserted: X with sortid 1 and type 0, Y with sortid 2
                // and type 1, and the second Y with sortid 2 and type 2. Zero means the blank
                // first row.
                if (Parser.ToInt32(ddlX1.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder1.Query + ", 1, " + 0 + ", " + Parser.ToInt32(ddlX1.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY1.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder1.Query + ", 2, " + 1 + ", " + Parser.ToInt32(ddlY1.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY1_2.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder1.Query + ", 2, " + 2 + ", " + Parser.ToInt32(ddlY1_2.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }

                if (Parser.ToInt32(ddlX2.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder2.Query + ", 1, " + 0 + ", " + Parser.ToInt32(ddlX2.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY2.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder2.Query + ", 2, " + 1 + ", " + Parser.ToInt32(ddlY2.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY2_2.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder2.Query + ", 2, " + 2 + ", " + Parser.ToInt32(ddlY2_2.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }

                if (Parser.ToInt32(ddlX3.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder3.Query + ", 1, " + 0 + ", " + Parser.ToInt32(ddlX3.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY3.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder3.Query + ", 2, " + 1 + ", " + Parser.ToInt32(ddlY3.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY3_2.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder3.Query + ", 2, " + 2 + ", " + Parser.ToInt32(ddlY3_2.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }

                if (Parser.ToInt32(ddlX4.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder4.Query + ", 1, " + 0 + ", " + Parser.ToInt32(ddlX4.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY4.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder4.Query + ", 2, " + 1 + ", " + Parser.ToInt32(ddlY4.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }
                if (Parser.ToInt32(ddlY4_2.SelectedValue) != 0) {
                    cmd.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES (" + QueryBuilder4.Query + ", 2, " + 2 + ", " + Parser.ToInt32(ddlY4_2.SelectedValue) + ")";
                    cmd.ExecuteNonQuery();
                }

                // The caches are cleared only after the commit, so later reads see the new field
                // and its default columns.
                cmd.Transaction.Commit();
                C.ViewFieldInfo.ClearCache(true, conn);
                DefaultColumns.ClearCache(true, conn);
            } catch (Exception x) {
                // On failure the transaction is rolled back and the error goes to
                // cmd.ThrowException with the connection.
                cmd.Transaction.Rollback();
                cmd.ThrowException(x, conn);
            }
	    
            // A new chart is registered through SaveNewViewField with its new id. For an existing
            // chart, portlets are renamed when the name changed, and rights are rebuilt when the
            // rights id sets differ.
            if (C.QS.ID == 0) {
                DragDrop.SaveNewViewField(viewField, user, conn);
            } else {
                if (t.Name != oldName) Portlets.Rename(viewField, t.Name, "Chart", user, cmd);
                if(DravaTor.C.Rights.Ids(rights)!=DravaTor.C.Rights.Ids(t.Rights)) new DravaTor.C.ViewFieldInfo2().RebuildRights();
            }
            cmd.Dispose();
            conn.Close(); conn.Dispose();
            return viewField;
        }
        /// <summary>
        /// Validation failure returns and keeps the window open. Otherwise, administrators outside
        /// demo mode save and refresh the opener's "main" frame, and the window is closed for every
        /// user.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e) {
            if(!C.Validation.Validate(Page, vs, vsjs)) return;
            if (user.AdministratorRights && !C.Sys.Demo) {
                Save();
                C.Client.RefreshOpener(Response, "main");
            }
            C.Client.Close(Response);
        }
        /// <summary>
        /// The deletion of QS.ID is queued in a MultipleDataSaver and run on one connection. The
        /// view field and script caches are then cleared before the opener is refreshed.
        /// </summary>
        private void btDelete_Click(object sender, EventArgs e) {
            if (user.AdministratorRights && !C.Sys.Demo) {
                DbConnection conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();
                MultipleDataSaver mds = new MultipleDataSaver();
                ViewFieldInfo.Delete(QS.ID, null, false, mds, conn);
                mds.Execute(conn);
                ViewFieldInfo.ClearCache(true, conn);
                DravaTor.C.Script.ClearCache(true, conn);
                conn.Close(); conn.Dispose();
                C.Client.RefreshOpener(Response, "main");
            }
            C.Client.Close(Response);
        }
        /// <summary>
        /// Reloads series 1's column lists from its query builder's current query. It passes a null
        /// connection so LoadColumns opens and closes its own.
        /// </summary>
        private void Button_Click1(object sender, System.EventArgs e) {
            LoadColumns(QueryBuilder1.Query, Table3, ddlX1, ddlY1, ddlY1_2, null);
        }
        private void Button_Click2(object sender, System.EventArgs e) {
            LoadColumns(QueryBuilder2.Query, Table4, ddlX2, ddlY2, ddlY2_2, null);
        }
        private void Button_Click3(object sender, System.EventArgs e) {
            LoadColumns(QueryBuilder3.Query, Table5, ddlX3, ddlY3, ddlY3_2, null);
        }
        private void Button_Click4(object sender, System.EventArgs e) {
            LoadColumns(QueryBuilder4.Query, Table6, ddlX4, ddlY4, ddlY4_2, null);
        }
        /// <summary>
        /// Saves first, then converts QS.ID to the chosen type. On an exception the message is
        /// shown in lblMessage and the window stays open. Otherwise it closes.
        /// </summary>
        private void btGoType_Click(object sender, EventArgs e) {
            if (user.AdministratorRights && !C.Sys.Demo) {
                try {
                    Save();
                    ViewFieldInfo.Convert(QS.ID, ddlNewType.SelectedValue);
                    C.Client.RefreshOpener(Response, "main");
                } catch(Exception ex) {
                    C.Client.Error(Page, ex.Message, lblMessage);
                    return;
                }
            }
            C.Client.Close(Response);
        }
    }
}
