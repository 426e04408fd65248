/*
 * Builds a printout for a form record or a view page from a template file. Its parameters come
 * from query-string values read through C.Security.QS with key_Print. The "temp" DataSet supplies
 * the template path and options and per-grid list ids in row 0 of table 0, plus extra placeholder
 * values in row 0 of table 1. HTML templates have their placeholders replaced and are written
 * straight to the response. Templates ending in .xls or .doc are copied to a temp file, filled
 * through Excel_COM or Word_COM, and sent back with Flush. Any exception shows the message in an
 * error table picked by the user's language.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.IO;
using DravaTor.C;

namespace DravaTor.Templates
{
	public class Print : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblErrorCZ;
		protected System.Web.UI.WebControls.Label lblErrorEN;
		protected System.Web.UI.WebControls.Label lblErrorDE;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.Label lblErrorFR;
		protected System.Web.UI.WebControls.Label lblModele1;
		protected System.Web.UI.WebControls.Label lblModele2;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// One connection serves every lookup. Each output branch closes it before sending, and
			// it is closed again at the end.
			DbConnection cSQL = new DbConnection( Conn.ConnectionString );
			cSQL.Open();

			User User = DravaTor.C.User.Current;

			try 
			{
				DataSet temp = new DataSet();
				// ReadXml(string, XmlReadMode) treats the string as a file name, so "temp" names
				// an XML file whose embedded schema defines the tables.
				temp.ReadXml( C.Security.QS( "temp", C.Security.key_Print ), XmlReadMode.ReadSchema );

				// Zero means that kind of printout was not requested.
				int viewpage = Parser.ToInt32( C.Security.QS( "viewpage", C.Security.key_Print ) );
				int form = Parser.ToInt32( C.Security.QS( "form", C.Security.key_Print ) );
				int id = Parser.ToInt32( C.Security.QS( "id", C.Security.key_Print ) );

				// The stored path is mapped to a physical path, and the extension is lowercased so
				// that ".HTM" still matches.
				string TemplateFile = Server.MapPath( temp.Tables[ 0 ].Rows[ 0 ][ "printtemplate" ].ToString() );
				string TemplateExtension = Path.GetExtension( TemplateFile ).ToLower();

				// These flags are used only by the Excel branches; sheets is set only for view
				// pages.
				bool copyRows = Parser.ToBool( temp.Tables[ 0 ].Rows[ 0 ][ "copyrows" ] );
				bool alternateColor = Parser.ToBool( temp.Tables[ 0 ].Rows[ 0 ][ "alternatecolor" ] );
				bool byValues = Parser.ToBool( temp.Tables[ 0 ].Rows[ 0 ][ "byvalues" ] );
				bool sheets = Parser.ToBool( temp.Tables[ 0 ].Rows[ 0 ][ "sheets" ] );


				#region Form
				if ( form != 0 )
				{
					FormInfo f = new FormInfo( form, cSQL );
					ExtendedColumnInfo fi = new ExtendedColumnInfo( f.ID, false, true, true, false, null, User, cSQL );

					DataTable data = Data.Get( "SELECT * FROM [" + f.DbName + "] WHERE [id] = " + id, cSQL );
					// A missing record gets an empty row, so placeholders are filled from null
					// fields and Rows[0] does not fail.
					if ( data.Rows.Count == 0 ) data.Rows.Add( data.NewRow() );

					switch ( TemplateExtension )
					{
						#region HTML
						case ".html":
						case ".htm":
						
							string text = HTML.FormatTemplate( Files.Read( TemplateFile ) );

							// First pass: each DataGrid column reads its list id from the temp
							// column "c" plus the column id, and rewrites the template from the
							// grid's query.
							for ( int i = 0; i < fi.Count; i++ )
							{
								if ( fi.Type( i ) == "DataGrid" )
								{
									string listid = temp.Tables[ 0 ].Rows[ 0 ][ "c" + fi.ID( i ) ].ToString();
									string date1 = temp.Tables[ 0 ].Rows[ 0 ][ "c" + fi.ID( i ) + "date1" ].ToString();
									string date2 = temp.Tables[ 0 ].Rows[ 0 ][ "c" + fi.ID( i ) + "date2" ].ToString();

									text = HTML.DataGrid_To_Template( text, new C.QueryBuilder( fi.Query( i ), User, cSQL ).FormInfo, listid, cSQL, true );
								}
							}

							// Second pass: the qualified "#Form#.#Column#" token is replaced
							// first. Replacing "#Column#" first would leave a stray "#Form#." in
							// front of the value.
							for ( int i = 0; i < fi.Count; i++ )
							{
								if ( fi.DbName( i ) != "" )
								{
									string value = Parser.FormatValue_Detail( data.Rows[ 0 ], fi.view[ i ], f.AllowModify, true, User, cSQL );

									text = text.Replace( "#" + f.DbName + "#.#" + fi.DbName( i ) + "#", value );
									text = text.Replace( "#" + fi.DbName( i ) + "#", value );
								}
							}

							// Third pass: each column of table 1 fills the placeholder named after
							// it, so a column "today" replaces "#today#".
							for ( int i = 0; i < temp.Tables[ 1 ].Columns.Count; i++ )
								text = text.Replace( "#" + temp.Tables[ 1 ].Columns[ i ].ColumnName + "#", temp.Tables[ 1 ].Rows[ 0 ][ i ].ToString() );

							// Response.End aborts the request, so the close at the end of
							// Page_Load is not reached on this path.
							cSQL.Close();
							cSQL.Dispose();

							Response.Clear();
							Response.Write( text );
							Response.End();
							break;
						#endregion

						#region XLS
						case ".xls":

							// Working on a copy leaves the template file unchanged; Temp.Add
							// records the path with the connection.
							string path = Path.GetTempFileName();
							Temp.Add( path, cSQL );
							File.Copy( TemplateFile, path, true );

							string errormessageEXCEL = null;
							Excel_COM xlsCOM = new Excel_COM( cSQL );

							xlsCOM.copyRows = copyRows;
							xlsCOM.alternateColor = alternateColor;
							xlsCOM.byValues = byValues;

							// The outer catch turns a failure to start Excel in InitCOM into a
							// generic application error. The inner catch keeps the message of any
							// failure while filling the sheet.
							try 
							{
								xlsCOM.InitCOM();

								try 
								{
									xlsCOM.Open( path );

									for ( int i = 0; i < fi.Count; i++ )
									{
										if ( fi.Type( i ) == "DataGrid" )
										{
											string listid = temp.Tables[ 0 ].Rows[ 0 ][ "c" + fi.ID( i ) ].ToString();
											string date1 = temp.Tables[ 0 ].Rows[ 0 ][ "c" + fi.ID( i ) + "date1" ].ToString();
											string date2 = temp.Tables[ 0 ].Rows[ 0 ][ "c" + fi.ID( i ) + "date2" ].ToString();

											xlsCOM.DataGrid_To_Template_Simple( new C.QueryBuilder( fi.Query( i ), User, cSQL ).FormInfo, listid, date1, date2, true );
										}
									}

									// Every cell from 1 to lastColumn by 1 to lastRow is filled,
									// first with the record's values and then with the table 1
									// values.
									for ( int c = 1; c <= xlsCOM.lastColumn; c++ )
									{
										for ( int r = 1; r <= xlsCOM.lastRow; r++ )
										{
											xlsCOM.InsertValueToTemplate( c, r, f, fi, data.Rows[ 0 ], "", "", false );
										}
									}

									for ( int c = 1; c <= xlsCOM.lastColumn; c++ )
									{
										for ( int r = 1; r <= xlsCOM.lastRow; r++ )
										{
											xlsCOM.InsertValueToTemplate( c, r, temp.Tables[ 1 ].Rows[ 0 ] );
										}
									}

									xlsCOM.Save();
								} 
								catch ( Exception ex ) 
								{
									errormessageEXCEL = ex.Message;
								}
							} 
							catch 
							{
								errormessageEXCEL = Dictionary.ApplicationError( "Microsoft Excel" );
							}

							// Cleanup runs on both success and failure before any stored error is
							// rethrown to the outer catch.
							xlsCOM.Dispose();
							cSQL.Close();
							cSQL.Dispose();

							if ( errormessageEXCEL != null )
								throw new Exception( errormessageEXCEL );

							// The saved workbook is sent as a file named after the form.
							xlsCOM.Flush( f.Name + ".xls" );
							break;
						#endregion

						#region DOC
						case ".doc":

							string path2 = Path.GetTempFileName();
							Temp.Add( path2, cSQL );
							File.Copy( TemplateFile, path2, true );

							string errormessageWORD = null;
							Word_COM wordCOM = new Word_COM( cSQL );

							try 
							{
								wordCOM.InitCOM();

								try 
								{
									wordCOM.Open( path2 );

									for ( int i = 0; i < fi.Count; i++ )
									{
										// File columns are skipped. Image columns are inserted by
										// the integer stored in the field, and all other columns
										// are formatted and replaced as "#Column#".
										if ( fi.DbName( i ) != "" && fi.Type( i ) != "File" )
										{
											if ( fi.Type( i ) == "Image" )
											{
												wordCOM.InsertImage( fi.DbName( i ), Parser.ToInt32( data.Rows[ 0 ][ fi.DbName( i ) ] ) );
											}
											else
											{
												string value = Parser.FormatValue_Detail( data.Rows[ 0 ], fi.view[ i ], f.AllowModify, false, User, cSQL );
												wordCOM.Replace( "#" + fi.DbName( i ) + "#", value );
											}
										}
									}
									for ( int i = 0; i < temp.Tables[ 1 ].Columns.Count; i++ )
										wordCOM.Replace( "#" + temp.Tables[ 1 ].Columns[ i ].ColumnName + "#", temp.Tables[ 1 ].Rows[ 0 ][ i ].ToString() );
								
									wordCOM.Save();
								} 
								catch ( Exception ex ) 
								{
									errormessageWORD = ex.Message;
								}
							} 
							catch 
							{
								errormessageWORD = Dictionary.ApplicationError( "Microsoft Word" );
							}

							wordCOM.Dispose();
							cSQL.Close();
							cSQL.Dispose();

							if ( errormessageWORD != null )
								throw new Exception( errormessageWORD );

							wordCOM.Flush( f.Name + ".doc" );
							break;
						#endregion
					}
				}
				#endregion

				#region ViewPage
				// View pages handle only HTML and XLS templates, and their list ids are read from
				// "vf" columns instead of "c" columns.
				if ( viewpage != 0 )
				{
					ExtendedViewFieldInfo vf = new ExtendedViewFieldInfo( viewpage, null, User, cSQL );

					switch ( TemplateExtension )
					{
						#region HTML
						case ".html":
						case ".htm":
						
							string text = HTML.FormatTemplate( Files.Read( TemplateFile ) );

							for ( int i = 0; i < vf.Count; i++ )
							{
								if ( vf.Type( i ) == "DataGrid" )
								{
									string listid = temp.Tables[ 0 ].Rows[ 0 ][ "vf" + vf.ID( i ) ].ToString();
									string date1 = temp.Tables[ 0 ].Rows[ 0 ][ "vf" + vf.ID( i ) + "date1" ].ToString();
									string date2 = temp.Tables[ 0 ].Rows[ 0 ][ "vf" + vf.ID( i ) + "date2" ].ToString();

									text = HTML.DataGrid_To_Template( text, new C.QueryBuilder( vf.Query( i ), User, cSQL ).FormInfo, listid, cSQL, false );
								}
							}

							cSQL.Close();
							cSQL.Dispose();

							Response.Clear();
							Response.Write( text );
							Response.End();
							break;
						#endregion

						#region XLS
						case ".xls":

							string path = Path.GetTempFileName();
							Temp.Add( path, cSQL );
							File.Copy( TemplateFile, path, true );

							string errormessageEXCEL = null;
							Excel_COM xlsCOM = new Excel_COM( cSQL );

							xlsCOM.copyRows = copyRows;
							xlsCOM.alternateColor = alternateColor;
							xlsCOM.byValues = byValues;
							xlsCOM.sheets = sheets;

							try 
							{
								xlsCOM.InitCOM();

								try 
								{
									xlsCOM.Open( path );

									for ( int i = 0; i < vf.Count; i++ )
									{
										if ( vf.Type( i ) == "DataGrid" )
										{
											string listid = temp.Tables[ 0 ].Rows[ 0 ][ "vf" + vf.ID( i ) ].ToString();
											string date1 = temp.Tables[ 0 ].Rows[ 0 ][ "vf" + vf.ID( i ) + "date1" ].ToString();
											string date2 = temp.Tables[ 0 ].Rows[ 0 ][ "vf" + vf.ID( i ) + "date2" ].ToString();

											// Unlike the form branch, this uses
											// DataGrid_To_Template, honours sheets, and does not
											// fill any cells.
											xlsCOM.DataGrid_To_Template( new C.QueryBuilder( vf.Query( i ), User, cSQL ).FormInfo, listid, date1, date2 );
										}
									}

									xlsCOM.Save();
								} 
								catch ( Exception ex ) 
								{
									errormessageEXCEL = ex.Message;
								}
							} 
							catch 
							{
								errormessageEXCEL = Dictionary.ApplicationError( "Microsoft Excel" );
							}

							xlsCOM.Dispose();
							cSQL.Close();
							cSQL.Dispose();

							if ( errormessageEXCEL != null )
								throw new Exception( errormessageEXCEL );

							// The file is named after the view page.
							xlsCOM.Flush( new ViewPageInfo( viewpage, null ).Name + ".xls" );
							break;
						#endregion
					}
				}
				#endregion
			} 
			catch ( Exception ex ) 
			{
				// The same text goes to all four language labels, with the stack trace wrapped in
				// a span of class Hidden.
				lblErrorFR.Text = lblErrorEN.Text = lblErrorDE.Text = lblErrorCZ.Text = ex.Message + "<span class=Hidden>" + ex.StackTrace + "</span>";

				// All the error tables are hidden, and then one is shown by language: cz shows
				// Table1, de shows Table3, fr shows Table4, and any other language shows Table2.
				Table1.Visible = Table2.Visible = Table3.Visible = Table4.Visible = false;
				lblModele1.Text = lblModele2.Text = "mod&egrave;le";

				switch ( User.Language )
				{
					case "cz": Table1.Visible = true; break;
					case "de": Table3.Visible = true; break;
					case "fr": Table4.Visible = true; break;

					default: Table2.Visible = true; break;
				}
			}

			// This reaches the paths that did not close the connection earlier: an error, an
			// extension with no matching case, or both ids being zero.
			cSQL.Close();
			cSQL.Dispose();
		}


		#region Web Form Designer generated code
		override protected void OnInit( EventArgs e )
		{
			InitializeComponent();
			base.OnInit( e );
		}

		private void InitializeComponent()
		{    
			Load += new System.EventHandler( this.Page_Load );
		}
		#endregion
	}
}
