/*
 * Lets an administrator edit the settings of one text-area column of a form, identified by the
 * query-string ID, with 0 meaning a new column. On the first request, Page_Load opens a connection
 * and loads the C.Columns.TextArea record and its form's FormInfo. It copies every stored property
 * into this page's controls and into the Events, Help, Button, Rights and Filter user controls. On
 * every request it sets the localized labels and builds a script that shows or hides table rows,
 * and the server applies the same show/hide rules to the first render. Save copies the controls
 * back into the record in the same order and writes it in one transaction. The save, change-type
 * and delete buttons each end by refreshing the opener and closing the window; an exception caught
 * by the change-type and delete handlers instead shows its message and keeps the window open.
 */
using DravaTor.C;
namespace DravaTor.Columns
{
	using System;
  using System.Collections;
  using System.ComponentModel;
  using System.Resources;
  using System.Text;
  using System.Web;
  using System.Web.SessionState;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.Security;

  using System.Web.UI;
  using DravaTor;
	
	
	///<summary>
	///Summary description for TextArea_Control.
	///</summary>
	public class TextArea_Control : System.Web.UI.Page
	{
    #region ViewState Optimization
    #region LoadPageStateFromPersistenceMedium
    /// <summary>
    /// View state is read through DravaTor.Web.ViewState.Decompress, not the default hidden field,
    /// so it must stay paired with the Compress call in the save override or postbacks cannot
    /// restore control state.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium()
    {
      return DravaTor.Web.ViewState.Decompress(Page);
    }
    #endregion

    #region SavePageStateToPersistenceMedium
    /// <summary>
    /// Writes the form that LoadPageStateFromPersistenceMedium reads back; the two overrides must
    /// change together.
    /// </summary>
    protected override void SavePageStateToPersistenceMedium(object viewState)
    {
      DravaTor.Web.ViewState.Compress(Page, viewState);
    }
    #endregion
    #endregion

    /// <summary>
    /// Protected fields are bound by ID to the server controls declared in the page markup;
    /// renaming one here without the markup leaves it null at runtime.
    /// </summary>
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvName;
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvWidth;
    protected System.Web.UI.WebControls.RequiredFieldValidator rfvRows;
    protected System.Web.UI.WebControls.RangeValidator rvWidth;
    protected System.Web.UI.WebControls.RangeValidator rvRows;
    protected System.Web.UI.WebControls.Literal lTitle;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblSortOrder;
    protected System.Web.UI.WebControls.RadioButtonList rblSortOrder;
    protected System.Web.UI.WebControls.Literal lComment;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblButton;
    protected System.Web.UI.WebControls.RadioButtonList rblButton;
    protected System.Web.UI.WebControls.TextBox tbText;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblDefault;
    protected System.Web.UI.WebControls.DropDownList ddlDefault_Type;
    protected System.Web.UI.WebControls.Literal lDefault;
    protected System.Web.UI.WebControls.TextBox tbDefault;
    protected System.Web.UI.WebControls.Label lblWait;
    protected System.Web.UI.WebControls.Button btDelete;
    protected System.Web.UI.WebControls.Button btSave;
    protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
    protected System.Web.UI.WebControls.Label lblMessage;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions2;
    protected System.Web.UI.WebControls.CheckBox chbDefault_UseEver;
    protected System.Web.UI.HtmlControls.HtmlTable Table1;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
    protected System.Web.UI.WebControls.Literal lJavaScript;
    protected System.Web.UI.HtmlControls.HtmlTable Table2;
    protected System.Web.UI.HtmlControls.HtmlTable Table3;
    /// <summary>
    /// These user controls carry part of the column's settings; Page_Load and Save copy their
    /// properties to and from the record, and OnInit turns their Table properties into tabs.
    /// </summary>
    protected DravaTor.Columns.Events Events1;
    protected DravaTor.Columns.Help Help1;
    protected DravaTor.Columns._Button_Control Button1;
    protected DravaTor.Columns._Rights Rights1;
    protected DravaTor.Columns.Filter Filter1;
    #region AdministrationControls
    protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
    protected System.Web.UI.WebControls.Table HeaderTable;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblAuthor;
    protected System.Web.UI.WebControls.RadioButtonList rblAuthor;
    protected System.Web.UI.WebControls.Literal lName;
    protected System.Web.UI.WebControls.TextBox tbName2;
    protected System.Web.UI.WebControls.Literal lDefault2;
    protected System.Web.UI.HtmlControls.HtmlTable Table4;
    protected System.Web.UI.HtmlControls.HtmlImage imp;
    protected System.Web.UI.WebControls.ValidationSummary vs;
    protected System.Web.UI.WebControls.Literal vsjs;
    protected System.Web.UI.WebControls.CheckBox chbSystemControl;
    protected System.Web.UI.WebControls.Label lblIdentifier;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblIdentifier2;
    protected System.Web.UI.WebControls.TextBox tbIdentifier;
    protected System.Web.UI.WebControls.Button btIdentifier;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblFullIdentifier;
    protected System.Web.UI.WebControls.TextBox tbIdentifier2;
    protected System.Web.UI.WebControls.Label lblOther;
    protected System.Web.UI.HtmlControls.HtmlAnchor ap;
    protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
    protected System.Web.UI.WebControls.Label lblComment;
    protected DravaTor.QueryBuilder QueryBuilder1;
    protected System.Web.UI.WebControls.CheckBox chbComment;
    protected System.Web.UI.WebControls.CheckBox chbHidden;
    protected System.Web.UI.WebControls.CheckBox chbRequiredField;
    protected System.Web.UI.WebControls.CheckBox chbReadOnly;
    protected System.Web.UI.WebControls.CheckBox chbSnapToPrevious;
    protected System.Web.UI.WebControls.TextBox tbWidth;
    protected System.Web.UI.WebControls.TextBox tbWidth2;
    protected System.Web.UI.WebControls.TextBox tbRows;
    protected System.Web.UI.WebControls.TextBox tbName;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblRows;
    protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
    protected System.Web.UI.WebControls.DropDownList ddlNewType;
    protected System.Web.UI.WebControls.Button btGoType;
    #endregion
    /// <summary>
    /// Logged user
    /// </summary>
    private DravaTor.C.User user;

		#region Page_Load
		private void Page_Load(object sender, EventArgs e)
    {
      #region Validation
      // Runs on every request, postbacks included, before any control is filled.
      if (!user.AdministratorRights) C.Client.Close(Response);
      #endregion

	    // Loading only on the first request keeps posted edits: on postback the controls already
	    // hold the user's values, and refilling them here would overwrite them before the click
	    // handlers read them.
	    if (!Page.IsPostBack) 
      {
        #region Setup controls
        // One connection serves every loading call below until it is closed after
        // FillAdministration.
        DbConnection conn = new DbConnection(C.Conn.ConnectionString);
        conn.Open();

        // Supplies the form's DbName for the full identifier and the form ID for the query-builder
        // lists.
        C.FormInfo fi = new C.FormInfo(C.QS.Form, conn);

        tbWidth2.ToolTip = user.Dictionary[716];
        chbRequiredField.Text = user.Dictionary[790];
        chbReadOnly.Text = user.Dictionary[762];
        chbHidden.Text = user.Dictionary[411];
        C.ColumnInfo.FillSnap("TextArea", chbSnapToPrevious, tbWidth, tbWidth2, user);
        chbComment.Text = user.Dictionary[159];

        btSave.Text = user.Dictionary[819];
        C.Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
        btDelete.Text = user.Dictionary[250];
        C.Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

        // Values "0" and "1" are parsed back to integers in Save for CommentAuthor, so they must
        // stay numeric.
        rblAuthor.Items.Add(new ListItem(user.Dictionary[544], "0"));
        rblAuthor.Items.Add(new ListItem(user.Dictionary[602], "1"));

        // The sort order is stored as the raw string "ASC" or "DESC" without conversion.
        rblSortOrder.Items.Add(new ListItem(user.Dictionary[73], "ASC"));
        rblSortOrder.Items.Add(new ListItem(user.Dictionary[280], "DESC"));

        // The value "1" of this list decides, together with chbComment, whether row 12 of Table2
        // is shown.
        rblButton.Items.Add(new ListItem(user.Dictionary[621], "0"));
        rblButton.Items.Add(new ListItem(user.Dictionary[1019], "1"));		

        // Values 0 to 6 become DefaultType in Save; 0 or 6 shows row 1 of Table3, and 5 shows row
        // 2. Both the script and the server-side SetDisplay calls repeat these numbers, so
        // changing a value means changing all three places.
        ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[1019], 0.ToString()));
        ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[212], 1.ToString()));
        ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[209], 2.ToString()));
        ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[211], 3.ToString()));
        ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[210], 4.ToString()));
        ddlDefault_Type.Items.Add(new ListItem(user.Dictionary[374], 5.ToString()));
        ddlDefault_Type.Items.Add(new ListItem("JavaScript", 6.ToString()));

        chbDefault_UseEver.Text = user.Dictionary[1014];

        // For a new column C.QS.ID is 0, so control.ID is 0. Delete then stays inactive, rights
        // come from the form, Table4 is hidden in OnInit, and the picker link is hidden below.
        C.Columns.TextArea control = new C.Columns.TextArea(C.QS.ID, conn);

        // Delete is activated only for a saved column that is not a system one; hf is the field
        // btDelete_Click reads later.
        if (control.ID != 0 && !control.System) C.Client.ActivateDelete_Ctrl(btDelete, user.Dictionary[177], hf, user);
        tbName.Text = control.Name;
        tbName2.Text = control.Name2;
        tbWidth.Text = control.Width;
        tbWidth2.Text = control.Width2;
        tbRows.Text = control.Rows.ToString();
        chbRequiredField.Checked = control.RequiredField;
        chbReadOnly.Checked = control.ReadOnly;
        chbHidden.Checked = control.Hidden;
        chbSnapToPrevious.Checked = control.SnapToPrevious;
        chbComment.Checked = control.Comment;
        // Selection goes by string value, so the integer properties are converted to match the
        // "0"/"1" item values.
        C.Controls.rbl_SelectValue(rblAuthor, control.CommentAuthor.ToString());
        C.Controls.rbl_SelectValue(rblSortOrder, control.CommentSortOrder);
        C.Controls.rbl_SelectValue(rblButton, control.CommentButton.ToString());
        tbText.Text = control.CommentText;
        C.Controls.ddl_SelectValue(ddlDefault_Type, control.DefaultType.ToString());
        tbDefault.Text = control.Default;
        QueryBuilder1.Query = control.Query;
        chbDefault_UseEver.Checked = control.UseEver;
        Events1.OnBlur = control.OnBlur;
        Events1.OnChange = control.OnChange;
        Events1.OnClick = control.OnClick;
        Events1.OnFocus = control.OnFocus;
        Help1.Type = control.HelpType;
        Help1.Text = control.HelpText;
        Help1.QueryBuilder.Query = control.HelpQuery;
        Button1.FillControl(C.QS.Form, control.ID, conn);
        Button1.Title = control.ButtonTitle;
        Button1.OnClick = control.ButtonOnClick;
        Button1.Width = control.ButtonWidth;
        Filter1.Show = control.ShowFilter;
        // A new column starts with the form's rights; an existing one shows its own stored rights.
        Rights1.Selected = control.ID == 0 ? C.FormInfo.LoadRights(C.QS.Form, conn) : control.Rights;
        Rights1.VisibleValue = control.Visible;
        // The identifier is shown wrapped in '#'. For example, DbName "Notes" on form "Orders"
        // gives "#Notes#" here and "#Orders#.#Notes#" below, and Save strips the '#' again.
        tbIdentifier.Text = "#" + control.DbName + "#";
        tbIdentifier2.Text = "#" + fi.DbName + "#." + tbIdentifier.Text;
        QueryBuilder1.FillControl_Form("TextArea", fi.ID, conn);
        Events1.Fill("TextArea", conn);
        Help1.QueryBuilder.FillControl_Form("HelpQuery", fi.ID, conn);
        Rights1.FillControl("TextArea", conn);
        C.ColumnInfo.FillAdministration(chbSystemControl, btIdentifier, user, conn);
        C.ColumnInfo.FillAdministration(control.ID, control.System, "TextArea", null, lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

        conn.Close();
        conn.Dispose();

        // The assignment inside the condition makes the link visible only for a saved column. Only
        // then is it given an onclick that opens Picker_Config with the column ID, and " return
        // false;" stops the anchor's own navigation. A new column instead gets the "chb" class on
        // the system checkbox.
        if (ap.Visible = control.ID != 0) ap.Attributes["onclick"] = C.Client.Open("../Picker_Config.aspx?id=" + control.ID, C.Client.OpenParameter_Scrollbars) + " return false;";
        else chbSystemControl.CssClass = "chb";
        #endregion
      }

      #region Setup language independent controls
      // Labels, validator texts and the script are rebuilt on every request, postbacks included.
      lTitle.Text = C.ViewFields.Title.Html("TextArea", user);

      C.Controls.Fill(lblName, C.Html.RequiredField(user.Dictionary[602]), tbName);
      C.Controls.Fill(rfvName, user.Dictionary[602]);
      C.ColumnInfo.FillName(user, tbName, tbName2, lName, tbWidth2, tbWidth);
      C.Controls.Fill(lblWidth, C.Html.RequiredField(user.Dictionary[1056]), tbWidth);
      C.Controls.Fill(rfvWidth, user.Dictionary[1056]);
      C.Controls.Fill(rvWidth, user.Dictionary[1056]);
      C.Controls.Fill(lblRows, C.Html.RequiredField(user.Dictionary[811]), tbRows);
      C.Controls.Fill(rfvRows, user.Dictionary[811]);
      C.Controls.Fill(rvRows, user.Dictionary[811]);

      C.Controls.Fill(lblOptions, user.Dictionary[705], null);
      C.Controls.Fill(lblOptions2, user.Dictionary[705], null);
      lblComment.Text = user.Dictionary[159];
      lComment.Text = user.Dictionary[160];
      C.Controls.Fill(lblAuthor, user.Dictionary[84], rblAuthor);
      C.Controls.Fill(lblSortOrder, user.Dictionary[916], rblSortOrder);
      C.Controls.Fill(lblButton, user.Dictionary[117], rblButton);

      C.Controls.Fill(lblDefault, user.Dictionary[247], ddlDefault_Type);
      lDefault.Text = user.Dictionary[249];
      // Dictionary text 307 is formatted with the literal token "#lastvalue#" and joined with
      // "...".
      lDefault2.Text = user.Join("", String.Format(user.Dictionary[307], "#lastvalue#"), "...");
      // The assignment inside the call sets lblIdentifier to the same dictionary text that labels
      // tbIdentifier.
      C.Controls.Fill(lblIdentifier2, lblIdentifier.Text = user.Dictionary[435], tbIdentifier);
      C.Controls.Fill(lblFullIdentifier, user.Dictionary[376], tbIdentifier2);
      lblOther.Text = user.Dictionary[711];

      C.Validation.Setup(vs, user);

      // The script body is wrapped by the Client.JavaScript1 and JavaScript2 calls and ends up in
      // the lJavaScript literal.
      StringBuilder js = new StringBuilder();
      Client.JavaScript1(js);
      C.Client.Images(js, true, false, null, false, user);
      js.Append(Client.Focus(tbName));
      // The lo function sets docready and then repeats in the browser the visibility rules that
      // SetDisplay applies below. The row indexes 8 to 12 of Table2 and 1 to 2 of Table3 are
      // hard-coded in both places and must follow the row order in the markup.
      js.Append("function lo() { docready = true; ");
      js.Append(C.Client.ID(tbWidth2));
      js.Append(".style.display = jsDisplay(");
      js.Append(C.Client.ID(chbSnapToPrevious));
      js.Append(".checked); var table2 = ");
      js.Append(C.Client.ID(Table2));
      // Rows 8 to 11 hold the comment options and are shown only while chbComment is checked.
      js.Append("; table2.rows[8].style.display = table2.rows[9].style.display = table2.rows[10].style.display = table2.rows[11].style.display = jsDisplay(");
      js.Append(C.Client.ID(chbComment));
      js.Append(".checked); table2.rows[12].style.display = jsDisplay(");
      js.Append(C.Client.ID(chbComment)); js.Append(".checked && ");
      // Row 12 also needs the button choice with value 1; the server side checks the same choice
      // with SelectedValue == "1".
      js.Append(C.Controls.rbl_Checked(rblButton, 1));
      js.Append("); var d = new Number(ddl_SelectedItem_Value(");
      js.Append(C.Client.ID(ddlDefault_Type));
      js.Append(")); var table3 = ");
      js.Append(C.Client.ID(Table3));
      // The default type is read as a number. For example, d = 6 (JavaScript) shows row 1 and
      // hides row 2, and d = 5 hides row 1 and shows row 2.
      js.Append("; table3.rows[1].style.display = jsDisplay(d == "); js.Append(0); js.Append(" || d == "); js.Append(6); js.Append("); table3.rows[2].style.display = jsDisplay(d == ");
      js.Append(5); js.Append("); ");
      js.Append(Help1.lo());
      js.Append(C.Client.Resize(Table1, false));
      js.Append(" } ");
      Client.JavaScript2(js);
      lJavaScript.Text = js.ToString();

      // Gives the first render the same visibility that lo computes, using the current checked and
      // selected values.
      C.Controls.SetDisplay(tbWidth2.Style, chbSnapToPrevious.Checked);
      C.Controls.SetDisplay(Table2.Rows[8].Style, chbComment.Checked);
      C.Controls.SetDisplay(Table2.Rows[9].Style, chbComment.Checked);
      C.Controls.SetDisplay(Table2.Rows[10].Style, chbComment.Checked);
      C.Controls.SetDisplay(Table2.Rows[11].Style, chbComment.Checked);
      C.Controls.SetDisplay(Table2.Rows[12].Style, chbComment.Checked && rblButton.SelectedValue == "1");
      // For example, the selected value "5" parses to 5, so row 1 is hidden and row 2 is shown.
      int ddl = Parser.ToInt32(ddlDefault_Type.SelectedValue);
      C.Controls.SetDisplay(Table3.Rows[1].Style, ddl == 0 || ddl == 6);
      C.Controls.SetDisplay(Table3.Rows[2].Style, ddl == 5);
      DomLib.Setup(this.Page);
      #endregion
    }
    #endregion

    #region OnInit
    /// <summary>
    /// InitializeComponent attaches the handlers before base.OnInit. The user is then fetched here,
    /// before Page_Load runs, because every later step depends on it.
    /// </summary>
    protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

      user = C.User.Current;

      // A new column hides Table4, the last of the tab tables passed below.
      if (C.QS.ID == 0) Table4.Visible = false;

      // Eight caption texts and eight tables are passed in the same order; adding a tab means
      // adding an entry to both arrays.
      C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385], user.Dictionary[247], user.Dictionary[322], user.Dictionary[116], user.Dictionary[409], user.Dictionary[351], user.Dictionary[807], user.Dictionary[45] }, new HtmlTable[] { Table2, Table3, Events1.Table, Button1.Table, Help1.Table, Filter1.Table, Rights1.Table, Table4 }, null);   
    }
    #endregion

		#region Web Form Designer generated code
		/// <summary>
		/// Page_Load runs through this explicit Load subscription; the button handlers are attached
		/// here as well.
		/// </summary>
		private void InitializeComponent()
		{    
      this.btIdentifier.Click += new System.EventHandler(this.btIdentifier_Click);
      this.btGoType.Click += new System.EventHandler(this.btGoType_Click);
      this.btSave.Click += new System.EventHandler(this.btSave_Click);
      this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
      this.Load += new System.EventHandler(this.Page_Load);
    }
		#endregion

    #region Save
    /// <summary>
    /// Returns the saved column's ID, which is new when the query string held 0. A
    /// non-administrator or demo mode gets C.QS.ID back and nothing is written.
    /// </summary>
    private int Save()
    {                     
      int id = C.QS.ID;

      if (!user.AdministratorRights || C.Sys.Demo) return id;

      #region Save control
      DbConnection conn = new DbConnection(C.Conn.ConnectionString);
      conn.Open();

      C.Columns.TextArea control = new C.Columns.TextArea(id, conn);
      // Only a new record needs its form set; an existing one keeps the form it was loaded with.
      if (id == 0) control.Form = C.QS.Form;
      control.Name = tbName.Text;
      control.Name2 = tbName2.Text;
      control.Width = tbWidth.Text;
      control.Width2 = tbWidth2.Text;
      // Rows is parsed from text; rfvRows and rvRows check it before the save and change-type
      // handlers go on.
      control.Rows = Parser.ToInt32(tbRows.Text);
      control.RequiredField = chbRequiredField.Checked;
      control.ReadOnly = chbReadOnly.Checked;
      control.Hidden = chbHidden.Checked;
      control.SnapToPrevious = chbSnapToPrevious.Checked;
      control.Comment = chbComment.Checked;
      control.CommentAuthor = Parser.ToInt32(rblAuthor.SelectedValue);
      control.CommentSortOrder = rblSortOrder.SelectedValue;
      control.CommentButton = Parser.ToInt32(rblButton.SelectedValue);
      control.CommentText = tbText.Text;
      control.DefaultType = Parser.ToInt32(ddlDefault_Type.SelectedValue);
      control.Default = tbDefault.Text;
      control.Query = QueryBuilder1.Query;
      control.UseEver = chbDefault_UseEver.Checked;
      control.OnBlur = Events1.OnBlur;
      control.OnChange = Events1.OnChange;
      control.OnClick = Events1.OnClick;
      control.OnFocus = Events1.OnFocus;
      control.HelpType = Help1.Type;
      control.HelpText = Help1.Text;
      control.HelpQuery = Help1.QueryBuilder.Query;
      control.ButtonTitle = Button1.Title;
      control.ButtonOnClick = Button1.OnClick;
      control.ButtonWidth = Button1.Width;
      control.ShowFilter = Filter1.Show;
      control.SystemName = chbSystemControl.Checked;
      // Every '#' is removed, so "#Notes#" becomes "Notes".
      control.NewDbName = tbIdentifier.Text.Replace("#", "");

      // The old rights are kept so that, after saving, they can be compared with the new ones to
      // decide whether rights need rebuilding.
      ArrayList oldRights = control.Rights;
      control.Rights = Rights1.Selected;
      control.Visible = Rights1.VisibleValue;

      #region Save data
      // The record is written inside a transaction. On success it commits and then clears the
      // column, query-builder and script caches; on failure it rolls back and passes the exception
      // and connection to ThrowException.
      DbCommand cmd = new DbCommand(conn);
      cmd.Transaction = conn.BeginTransaction();           
      try
      {
        id = control.Save(user.Language, cmd);        

        cmd.Transaction.Commit();
        C.ColumnInfo.ClearCache(true, conn);
        C.QueryBuilder.ClearCache(true, conn);
        C.Script.ClearCache(true, conn);
      }
      catch (Exception ex)
      {
        cmd.Transaction.Rollback();
        cmd.ThrowException(ex, conn);
      }
      cmd.Dispose();
      #endregion     

      // A new column is registered through DragDrop.SaveNewColumn with the returned ID. An
      // existing one triggers RebuildRights only when C.Rights.Ids differs between the old and new
      // rights.
      if (C.QS.ID == 0) C.DragDrop.SaveNewColumn(id, user, conn);
      else if (C.Rights.Ids(oldRights) != C.Rights.Ids(control.Rights)) (new C.ColumnInfo2()).RebuildRights();

      conn.Close();
      conn.Dispose();
      #endregion  

      return id;
    }
    #endregion

    #region btGoType_Click
    /// <summary>
    /// Saves the current settings first and then converts the column to the type chosen in
    /// ddlNewType.
    /// </summary>
    private void btGoType_Click(object sender, EventArgs e)
    {
      if (!C.Validation.Validate(Page, vs, vsjs)) return;

      if (user.AdministratorRights && !C.Sys.Demo)
      {
        try
        {
          Save();

          C.ColumnInfo.Convert(C.QS.ID, ddlNewType.SelectedValue, user);

          C.Client.RefreshOpener(Response, "main");
        }
        catch (Exception ex)
        {
          // On error the message is shown on the page and the early return keeps the window open.
          C.Client.Error(Page, ex.Message, lblMessage);
          return;
        }
      }
      C.Client.Close(Response);
    }
    #endregion

    #region btSave_Click
    /// <summary>
    /// Validation runs first; a failed check returns and leaves the page open with its messages.
    /// </summary>
    private void btSave_Click(object sender, EventArgs e)
    {
      if (!C.Validation.Validate(Page, vs, vsjs)) return;

      if (user.AdministratorRights && !C.Sys.Demo)
      { 
        Save();

        C.Client.RefreshOpener(Response, "main");
      }
      C.Client.Close(Response);
    }
    #endregion

    #region btDelete_Click
    /// <summary>
    /// No validation runs here, so a column can be deleted even while its fields are invalid.
    /// </summary>
    private void btDelete_Click(object sender, EventArgs e)
    {
      if (user.AdministratorRights && !C.Sys.Demo)
      {
        try
        {
          DbConnection conn = new DbConnection(C.Conn.ConnectionString);
          conn.Open();

          // C.ColumnInfo.Delete queues its work in the MultipleDataSaver, which is then run in one
          // of two modes.
          MultipleDataSaver mds = new MultipleDataSaver();
          C.ColumnInfo.Delete(C.QS.ID, null, mds, false, true, user, conn);

          // If hf holds true, the queued work runs ignoring errors and any ErrorLog is written to
          // the logs. Otherwise a failure is logged and rethrown, so the outer catch shows it and
          // the window stays open.
          if (Parser.ToBool(hf.Value))
          {
            mds.Execute_IgnoreErrors(conn);
            if (mds.ErrorLog != null) C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR" + Environment.NewLine + mds.ErrorLog);
          }
          else
          {
            try
            {
              mds.Execute(conn);
            }
            catch (Exception ex)
            {    
              C.Log.WriteToLogsDirectory("System", "MultipleDataSaver ERROR" + Environment.NewLine + mds.ErrorLog);
              throw ex;
            }
          }         

          // Unlike Save, deletion also clears the Assignments cache.
          C.ColumnInfo.ClearCache(true, conn);
          C.Assignments.ClearCache(true, conn);
          C.QueryBuilder.ClearCache(true, conn);
          C.Script.ClearCache(true, conn);

          conn.Close();
          conn.Dispose();

          C.Client.RefreshOpener(Response, "main");
        }
        catch (Exception ex)
        {
          C.Client.Error(Page, ex.Message, lblMessage);
          return;
        }
      }
      C.Client.Close(Response); 
    }
    #endregion
  
    /// <summary>
    /// Only corrects the identifier text boxes through C.ColumnInfo.CorrectName; nothing is saved
    /// until the save button is used.
    /// </summary>
    void btIdentifier_Click(object sender, EventArgs e)
    {
      C.ColumnInfo.CorrectName(chbSystemControl, tbIdentifier, tbIdentifier2);
    }    
	}
}
