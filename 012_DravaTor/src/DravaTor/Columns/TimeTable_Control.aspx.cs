/*
 * Admin dialog page for creating, editing and deleting a timetable column definition that belongs
 * to a form. OnInit takes the current user, builds the tab header and hooks the query builder's
 * button. On the first request Page_Load copies a stored TimeTable record into the controls and
 * calls LoadColumns. On every request it sets labels, validators and client script. LoadColumns
 * fills the column pickers from the query chosen in QueryBuilder1 and preselects its stored
 * default columns. Save writes the record and replaces those default-column rows in one
 * transaction, and the Save and Delete buttons then refresh the opener and close the window.
 */
using DravaTor;
using DravaTor.Columns;
using DravaTor.Web;
using System;
using System.Collections;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor.Columns {

public class TimeTable_Control : System.Web.UI.Page { 

        protected RequiredFieldValidator rfvName;
        protected HtmlTable Table1;
        protected TextBox tbName;
        protected HtmlGenericControl lblName;
        protected HtmlTable Table2;
        protected Label lblHeaderJavaScript;
        protected Table HeaderTable;
        protected HtmlInputHidden hfHeader;
        protected Literal lJavaScript;
        protected HtmlGenericControl lblQuery;
        protected RequiredFieldValidator rfvQuery;
        protected RangeValidator rvQuery;
        /// <summary>
        /// Main query selector; its Query value is parsed as the query id that keys every
        /// default-column row read and written here.
        /// </summary>
        protected QueryBuilder QueryBuilder1;
        protected HtmlGenericControl lblFrom;
        protected DropDownList ddlFrom;
        protected HtmlGenericControl lblTo;
        protected DropDownList ddlTo;
        protected RequiredFieldValidator rfvTo;
        protected RequiredFieldValidator rfvFrom;
        /// <summary>
        /// First multi-select list of extra columns, stored with ctype cSelected; mlb2 is the
        /// second list, stored with cSelected2.
        /// </summary>
        protected MultiListBox mlb1;
        protected MultiListBox mlb2;
        protected HtmlGenericControl lblColor;
        protected TextBox tbColor;
        protected HtmlGenericControl lblOptions;
        protected Literal lTitle;
        protected HtmlTable Table3;
        protected Label lblWait;
        protected Button btDelete;
        protected Button btSave;
        protected HtmlTable ToolbarTable;
        protected HtmlGenericControl lblColumns1;
        protected HtmlTable Table4;
        protected HtmlGenericControl lblColumns2;
        protected HtmlTable Table5;
        protected Literal l;
        protected CheckBox chbDenyOpen;
        protected HtmlImage imcp;
        protected Literal vsjs;
        protected ValidationSummary vs;
        protected DropDownList ddlType;
        protected HtmlGenericControl lblType;
        protected DropDownList ddlTitle;
        protected HtmlGenericControl lblTitle;
        protected DropDownList ddlDefault;
        protected HtmlGenericControl lblDefault;
        protected CheckBox chbNew;
        /// <summary>
        /// Optional column for the cTimeType mapping; its blank item with value "0" means none.
        /// </summary>
        protected DropDownList ddlFromTo;
        protected HtmlGenericControl lblFromTo;
        protected HtmlTable Table8;
        protected HtmlGenericControl lblResources;
        protected HtmlAnchor cp;
        protected QueryBuilder qb2;
        /// <summary>
        /// Rights editor; its Table is the fifth tab in the header set up in OnInit.
        /// </summary>
        protected _Rights Rights1;

        // default column types
        private const int cColumnFrom = 0;
        /// <summary>
        /// These values are the ctype codes in the default-column rows; LoadColumns ignores any
        /// code not listed here.
        /// </summary>
        private const int cColumnTo = 1;
        private const int cSelected = 2;
        private const int cSelected2 = 3;
        private const int cColumnTitle = 5;
        private const int cTimeType = 7;
           
        #region ViewState

        /// <summary>
        /// View state is loaded and saved through the DravaTor.Web.ViewState Decompress/Compress
        /// pair, so the two overrides must stay matched.
        /// </summary>
        protected override object LoadPageStateFromPersistenceMedium() {
            return DravaTor.Web.ViewState.Decompress( Page );
        }

        protected override void SavePageStateToPersistenceMedium( object viewState ) {
            DravaTor.Web.ViewState.Compress( Page , viewState );
        }

        #endregion

        # region Page_Load

        /// <summary>
        /// Assigned in OnInit, before Load and the click handlers run, which all read it.
        /// </summary>
        private DravaTor.C.User user;

        private void Page_Load( object sender , EventArgs e )
        {         
            // security
            if ( ! user.AdministratorRights )
                DravaTor.C.Client.Close( Response );

            if ( ! Page.IsPostBack )
            { 
                // The two type choices map to TextType by index, so a stored TextType must be 0 or
                // 1 to select an item.
                ddlType.Items.Add( new ListItem( user.Dictionary[1120] , "0" ) );
                ddlType.Items.Add( new ListItem( user.Dictionary[1109] , "1" ) );

                // DefaultType is likewise stored as the index into these four items (0–3).
                ddlDefault.Items.Add( new ListItem( user.Dictionary[1159] , "0" ) );
                ddlDefault.Items.Add( new ListItem( user.Dictionary[1158] , "1" ) );
                ddlDefault.Items.Add( new ListItem( user.Dictionary[1157] , "2" ) );
                ddlDefault.Items.Add( new ListItem( user.Dictionary[1156] , "3" ) );

                DbConnection conn = new DbConnection( C.Conn.ConnectionString );
                conn.Open();
                C.FormInfo formInfo = new C.FormInfo( C.QS.Form , conn );

                // toolbar
                chbNew.Text = user.Dictionary[57];
                chbDenyOpen.Text = user.Dictionary[278];
                
                btSave.Text = user.Dictionary[819];
                C.Client.SetWaitButton( ToolbarTable , 0 , btSave , lblWait , user );
                btDelete.Text = user.Dictionary[250];
                C.Client.SetWaitButton( ToolbarTable , 0 , btDelete , lblWait , user );

                // data
                C.Columns.TimeTable timeTable = new C.Columns.TimeTable( C.QS.ID , conn );
                // Delete is enabled only for a saved record (non-zero ID) that is not a system
                // record.
                if ( timeTable.ID != 0 && ! timeTable.System )
                    C.Client.ActivateDelete( btDelete , user.Dictionary[177] , user );

                tbName.Text = timeTable.Name;
                QueryBuilder1.Query = timeTable.Query;
                tbColor.Text = timeTable.Color;
                chbNew.Checked = timeTable.NewRecord;
                chbDenyOpen.Checked = timeTable.DenyOpen;
                ddlType.SelectedIndex = timeTable.TextType;
                ddlDefault.SelectedIndex = timeTable.DefaultType;
                qb2.Query = timeTable.HelpQuery;

                // The NewRecord value loaded above is replaced here: the box is always shown
                // unchecked and cannot be changed.
                chbNew.Checked = false;
                chbNew.Enabled = false;
                // A new record (ID 0) starts with the form's rights; an existing one shows its own
                // stored rights.
                Rights1.Selected = ( timeTable.ID == 0 ) ? 
                    C.FormInfo.LoadRights( C.QS.Form , conn )
                :
                    timeTable.Rights;

                QueryBuilder1.DefaultForm = C.QS.Form;
                // The main query list is limited to the current form; qb2 is filled with the
                // "ComboBox" kind and form id 0.
                QueryBuilder1.FillControl_Form( "TimeTable" , formInfo.ID , conn );
                qb2.FillControl_Form( "ComboBox" , 0 , conn );

                // The open connection is passed in, so LoadColumns reuses it and does not close
                // it.
                LoadColumns( conn );

                // Inside this block Page.IsPostBack is always false.
                C.ColorPicker.SetupTextBox( tbColor , cp , imcp , l , Page.IsPostBack , user );

                Rights1.FillControl( "TimeTable" , conn );

                conn.Close();
                conn.Dispose();
            }

            // Page
            lTitle.Text = C.ViewFields.Title.Html( "TimeTable" , user );
            
            C.Controls.Fill( lblName , C.Html.RequiredField( user.Dictionary[602] ) , tbName );
            C.Controls.Fill( rfvName , user.Dictionary[602] );

            C.Controls.Fill( lblQuery , C.Html.RequiredField( user.Dictionary[232] ) , QueryBuilder1 );
            C.Controls.Fill( rfvQuery , user.Dictionary[232] );
            C.Controls.Fill( rvQuery , user.Dictionary[232] );
            // Both query validators check the query builder's inner text box, so its UniqueID is
            // assigned on every request.
            rfvQuery.ControlToValidate = 
            rvQuery.ControlToValidate =
                QueryBuilder1.Query_TextBox.UniqueID;

            C.Controls.Fill( lblType , user.Dictionary[1000] , ddlType );
            C.Controls.Fill( lblDefault , user.Dictionary[245] , ddlDefault );
                
            // The label joins the From and To captions with a hyphen.
            C.Controls.Fill( lblFromTo , user.Dictionary[373] + "-" + user.Dictionary[985] , ddlFromTo );
            C.Controls.Fill( lblFrom , C.Html.RequiredField( user.Dictionary[373] ) , ddlFrom );
            C.Controls.Fill( rfvFrom , user.Dictionary[373] );
            C.Controls.Fill( lblTo , C.Html.RequiredField( user.Dictionary[985] ) , ddlTo );
            C.Controls.Fill( rfvTo , user.Dictionary[985] );
            C.Controls.Fill( lblTitle , user.Dictionary[983] , ddlTitle );

            C.Controls.Fill( lblColor , user.Dictionary[143] , tbColor );
            C.Controls.Fill( lblOptions , user.Dictionary[705] , null );
            C.Controls.Fill( lblResources , user.Dictionary[794] , qb2 );

            C.Controls.Fill( lblColumns1 , user.Dictionary[155] , null );
            C.Controls.Fill( lblColumns2 , user.Dictionary[155] , null );
                       
            // Validation
            C.Validation.Setup( vs , user );

            // JavaScript
            System.Text.StringBuilder js = new System.Text.StringBuilder();
            Client.JavaScript1( js );
            C.Client.Images( js , true , false , null , false , user );

            js.Append( Client.Focus( tbName ) );

            // whole tables
            js.Append( "function lo() { docready = true; " );

            js.Append( "var t2 = " );
            js.Append( C.Client.ID( Table2 ) );
            // Rows 3 and 7 show only when the second type (index 1) is selected; the indices must
            // match the row order in the markup.
            js.Append( "; t2.rows[3].style.display = t2.rows[7].style.display = jsDisplay(" );
            js.Append( C.Client.ID( ddlType ) );
            js.Append( ".selectedIndex > 0); " );

            js.Append( C.Client.Resize( Table1 , false ) );
            js.Append( " }" );
            Client.JavaScript2( js );
            lJavaScript.Text = js.ToString();

            // display - seznam
            C.Controls.SetDisplay( Table2.Rows[ 3 ].Style , ( ddlType.SelectedIndex > 0 ) );
            C.Controls.SetDisplay( Table2.Rows[ 7 ].Style , ( ddlType.SelectedIndex > 0 ) );

          
            // DOM
            DomLib.Setup( Page );
        }

        /// <summary>
        /// A null connection makes the method open and later close its own; a passed-in connection
        /// is left open for the caller.
        /// </summary>
        internal void LoadColumns( DbConnection conn )
        {
            bool closeConn = ( conn == null );
            if ( closeConn )
            {
                conn = new DbConnection(C.Conn.ConnectionString);
                conn.Open();
            }
            C.QueryBuilder queryBuilder = new C.QueryBuilder( QueryBuilder1.Query , user , conn );
            System.Data.DataTable columns = C.ColumnInfo.Get( queryBuilder , true , false , user , conn );
            System.Data.DataTable defaultColumns = C.DefaultColumns.Get( queryBuilder , user , conn );

            // All four dropdowns start with every column of the query; From and To are narrowed to
            // date columns below.
            C.Controls.ddl_Fill( ddlFromTo , "" , columns );
            // ddlFromTo and ddlTitle get a blank "0" item meaning none; From and To get none
            // because their validators require a choice.
            ddlFromTo.Items.Insert( 0 , new ListItem( "" , "0" ) ); 
            C.Controls.ddl_Fill( ddlFrom , "" , columns );
            C.Controls.ddl_Fill( ddlTo , "" , columns );
            C.Controls.ddl_Fill( ddlTitle , "" , columns );
            
            mlb1.SetAvailable( columns );
            mlb2.SetAvailable( columns );

            ddlTitle.Items.Insert( 0 , new ListItem( "" , "0" ) );
            // Only From and To lose columns whose DbType.GetType result is not "Date"; FromTo and
            // Title keep every column.
            foreach ( System.Data.DataRow dr in columns.Rows )
                if ( DbType.GetType ( dr[ "type" ].ToString() , dr[ "validation" ].ToString() ) != "Date" )
                {
                    ddlFrom.Items.Remove( ddlFrom.Items.FindByValue( dr[ "id" ].ToString() ) );
                    ddlTo.Items.Remove( ddlTo.Items.FindByValue( dr[ "id" ].ToString() ) );
                }
            
            // default columns
            ArrayList Selected = new ArrayList();
            ArrayList Selected2 = new ArrayList();
            // Each stored row's ctype picks its target: 7 FromTo, 0 From, 1 To, 5 Title, 2 and 3
            // the two multi-lists. Rows for lists 2 and 3 are collected in order into mlb1 and
            // mlb2.
            foreach ( System.Data.DataRow dr in defaultColumns.Rows )
                switch ( Parser.ToInt32( dr[ "ctype" ] ) )
                {
                    case cTimeType: C.Controls.ddl_SelectValue( ddlFromTo , dr[ "columnid" ].ToString() ); break;
                    case cColumnFrom: C.Controls.ddl_SelectValue( ddlFrom , dr[ "columnid" ].ToString() ); break;
                    case cColumnTo: C.Controls.ddl_SelectValue( ddlTo , dr[ "columnid" ].ToString() ); break;
                    case cColumnTitle: C.Controls.ddl_SelectValue( ddlTitle , dr[ "columnid" ].ToString() ); break;
                    case cSelected:
                        Selected.Add( dr[ "columnid" ].ToString() );
                        break;
                    case cSelected2:
                        Selected2.Add( dr[ "columnid" ].ToString() );
                        break;
                } 
            mlb1.Selected = Selected;
            mlb2.Selected = Selected2;

            // close connection
            queryBuilder.Dispose();
            queryBuilder = null;
            columns.Dispose();
            columns = null;
            defaultColumns.Dispose();
            defaultColumns = null;
            if ( closeConn )
            {
                conn.Close();
                conn.Dispose();
            }
        }

        #endregion

        #region Web Form Designer generated code
        /// <summary>
        /// The user is read after base.OnInit and before the header is built, because the tab
        /// captions come from the user's dictionary.
        /// </summary>
        override protected void OnInit( EventArgs e ) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit( e );

            user = DravaTor.C.User.Current;


            // The five captions pair by position with the five tables: the first caption opens
            // Table2 and the last opens Rights1.Table.
            DravaTor.C.HeaderTable.Init( Table1 , HeaderTable , hfHeader , lblHeaderJavaScript , 
                new string[]{ user.Dictionary[385] , user.Dictionary[794] , user.Dictionary[971] , user.Dictionary[993] , user.Dictionary[807] } ,
                    new HtmlTable[]{ Table2 , Table8 , Table4 , Table5 , Rights1.Table } , null );

            // Choosing a query through the builder's button reloads the column pickers (see
            // Button_Click).
            QueryBuilder1.Button.Click += new EventHandler( Button_Click );
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion

        // Save
        private int Save()
        {
            // Without administrator rights, or in demo mode, nothing is written and the incoming
            // ID is returned unchanged.
            int id = C.QS.ID;
            if ( ! user.AdministratorRights || C.Sys.Demo )
                return id;

            DbConnection conn = new DbConnection(C.Conn.ConnectionString);
            conn.Open();  
   
            C.Columns.TimeTable timeTable = new C.Columns.TimeTable( id , conn );
            // Only a new record (ID 0) has its form set from the query string.
            if ( id == 0 )
                timeTable.Form = C.QS.Form;
            timeTable.Name = tbName.Text;
            timeTable.Query = QueryBuilder1.Query;
            timeTable.Color = tbColor.Text;
            timeTable.NewRecord = chbNew.Checked;
            timeTable.DenyOpen = chbDenyOpen.Checked;

            timeTable.TextType = ddlType.SelectedIndex;
            timeTable.HelpQuery = qb2.Query;
            // This is compared before DefaultType is overwritten; it decides whether users' stored
            // page index is reset below.
            bool resetPageIndex = ( timeTable.DefaultType != ddlDefault.SelectedIndex );
            timeTable.DefaultType = ddlDefault.SelectedIndex;
            timeTable.Rights = Rights1.Selected;            
            
            DbCommand comm = new DbCommand( conn );
            // The record save, the default-column rewrite and the page-index reset share one
            // transaction, so a failure rolls all of them back.
            comm.Transaction = conn.BeginTransaction();
            try {
                id = timeTable.Save( comm );

                // Default columns are keyed by the selected query's id, not by the timetable id.
                int query = Parser.ToInt32( QueryBuilder1.Query );

                // default columns
                comm.CommandText = "DELETE FROM sdefaultcolumns WHERE query = " + query;
                comm.ExecuteNonQuery();

                // The "0" blank item means no FromTo column, so no row is written for it; Title
                // below follows the same rule.
                if ( ddlFromTo.SelectedValue != "0" )
                {
                    comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES ("
                        + query + ", 1, " + cTimeType + ", " + Parser.ToInt32( ddlFromTo.SelectedValue ) + ")";
                    comm.ExecuteNonQuery();
                }

                // From and To are always written, with sortid 1 and 2; their required validators
                // ensure a value was chosen.
                comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES ("
                    + query + ", 1, " + cColumnFrom + ", " + Parser.ToInt32( ddlFrom.SelectedValue ) + ")";
                comm.ExecuteNonQuery();
                comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES ("
                    + query + ", 2, " + cColumnTo + ", " + Parser.ToInt32( ddlTo.SelectedValue ) + ")";
                comm.ExecuteNonQuery();
                if ( ddlTitle.SelectedValue != "0" )
                {
                    comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES ("
                        + query + ", 3, " + cColumnTitle + ", " + Parser.ToInt32( ddlTitle.SelectedValue ) + ")";
                    comm.ExecuteNonQuery();
                }

                ArrayList Selected = mlb1.Selected;
                // sortid follows list order from 1; for example, mlb1 holding "12" and "15" gives
                // rows (query, 1, 2, 12) and (query, 2, 2, 15).
                for ( int i = 0 ; i < Selected.Count ; i ++ )
                {
                    comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES ("
                        + query + ", " + ( i + 1 ) + ", " + cSelected + ", " + Parser.ToInt32( Selected[ i ] ) + ")";
                    comm.ExecuteNonQuery();
                }
                Selected = mlb2.Selected;
                for ( int i = 0 ; i < Selected.Count ; i ++ )
                {
                    comm.CommandText = "INSERT INTO sdefaultcolumns (query, sortid, type, columnid) VALUES ("
                        + query + ", " + ( i + 1 ) + ", " + cSelected2 + ", " + Parser.ToInt32( Selected[ i ] ) + ")";
                    comm.ExecuteNonQuery();
                }

                // reset current page index
                if ( C.QS.ID != 0 && resetPageIndex )
                {
                    comm.CommandText = "UPDATE susers_vf SET currentpageindex = " + timeTable.DefaultType + " WHERE query = " + query;
                    comm.ExecuteNonQuery();
                }

                comm.Transaction.Commit();

                // Caches are cleared only after the commit, so they reload the committed data.
                C.ColumnInfo.ClearCache( true , conn );
                C.QueryBuilder.ClearCache( true , conn );
                C.Script.ClearCache( true , conn );
            } catch ( System.Exception ex ) {
                // The rollback is followed by comm.ThrowException, which receives the exception
                // and the connection.
                comm.Transaction.Rollback();
                comm.ThrowException( ex , conn );
            }
            comm.Dispose();

            // For a new record the id returned by timeTable.Save is used here, outside the
            // transaction but on the same connection.
            if ( C.QS.ID == 0 )
                C.DragDrop.SaveNewColumn( id , user , conn );
                
            conn.Close();
            conn.Dispose();

            return id;
        }

        // btSave_Click
        private void btSave_Click(object sender, EventArgs e)
        {            
            // If validation fails, the handler returns and the dialog stays open with the summary.
            if ( ! C.Validation.Validate( Page , vs , vsjs ) )
                return;

            // When the user lacks rights or demo mode is on, nothing is saved and the opener is
            // not refreshed, but the window still closes.
            if ( user.AdministratorRights && ! C.Sys.Demo )
            {
                Save();
                C.Client.RefreshOpener( Response , "main" );
            }
            C.Client.Close( Response );
        }

        // btDelete_Click
        private void btDelete_Click(object sender, EventArgs e)
        {        
            // security check
            if ( user.AdministratorRights && ! C.Sys.Demo )
            {
                DbConnection conn = new DbConnection( C.Conn.ConnectionString );
                conn.Open();  

                // delete
                MultipleDataSaver dataSaver = new MultipleDataSaver();
                C.ColumnInfo.Delete( C.QS.ID , null , dataSaver , false , true , user , conn ); 
                dataSaver.Execute( conn );

                // Delete clears the Assignments cache as well as the three caches that Save
                // clears.
                C.ColumnInfo.ClearCache( true , conn );
                C.Assignments.ClearCache( true , conn );
                C.QueryBuilder.ClearCache( true , conn );
                C.Script.ClearCache( true , conn );

                conn.Close();
                conn.Dispose();

                C.Client.RefreshOpener( Response , "main" );
            }

            C.Client.Close( Response );
        }

        #region Button_Click

        private void Button_Click( object sender , EventArgs e )
        {
            // Passing null makes LoadColumns open its own connection, because this event comes
            // from the query builder outside the first-load path.
            LoadColumns( null );
        }

        #endregion
    }

}
