/*
 * Applies data exported from another installation to the local database inside SQL transactions.
 * Save unpacks a zipped record package and stores its attachments first. It then writes the
 * record's values, rewriting rich-text, file and image values through the ids those attachments
 * received. SynchronizeForm unpacks a zipped form definition and rebuilds the form's columns,
 * column conditions and script lines, with their builder, select and new-record rows. Every remote
 * table and column id is translated to a local one through lcolumns by tTable and tColumn.
 * SaveQuery and SaveEmail copy query and e-mail definitions under the caller's command and return
 * the new local ids.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;

namespace DravaTor.C
{
	public class Synchronization_Remote
	{
		/// <summary>
		/// Builds the numbered data file path under Synchro\Temp in the configured root; e.g. temp
		/// 5 gives RootPath + "Synchro\Temp\5.dat". Nothing is inserted between RootPath and
		/// "Synchro", so the root must end with a separator.
		/// </summary>
		public static string TempPath( int temp )
		{
			return global::System.Config.RootPath + @"Synchro\Temp\" + temp + ".dat";
		}

		/// <summary>
		/// Imports one record with id nID into the table named by the package, linking it to parent
		/// table nPForm and record nPID. The attachments and the record row are written in one
		/// transaction, and history is written after the commit. On success the file at path and
		/// every extracted file are deleted; on failure they stay and the exception is rethrown.
		/// </summary>
		public static void Save( int nID , int nPForm , int nPID , int nOwner ,
			string path , DateTime date , string user )
		{
			// The package is extracted from a temp copy, which is deleted right after extraction;
			// the file at path itself is deleted only after a successful import.
			string catalogue = Path.GetTempFileName();
			File.Copy( path , catalogue , true );

			string [] a = ZIP.Extract( catalogue );

			File.Delete( catalogue );

			// From here catalogue is the first extracted path, and attachment bodies are read from
			// catalogue plus "." plus the file id; the second extracted path holds the XML data
			// set with its schema.
			catalogue = a[ 0 ];

			DataSet ds = new DataSet();
			ds.ReadXml( a[ 1 ] , XmlReadMode.ReadSchema );

			// Tables are taken by position: 0 holds each column's type name in row 0, 1 holds the
			// values in row 0 and its TableName is the target database table, and 2 lists
			// attachments.
			DataTable table = ds.Tables[ 0 ];
			DataTable columns = ds.Tables[ 1 ];
			DataTable files = ds.Tables[ 2 ];
			// One row per attachment: column 0 is the package file id and column 1 the id
			// Attachment.Save returns, which Import uses to rewrite references.
			int [ , ] t = new int[ files.Rows.Count , 2 ];

			// Row read before any change so history can compare old and new values; "]" is doubled
			// so the name stays inside the bracketed identifier.
			DataTable data = Sys.DT( "SELECT * FROM [" + columns.TableName.Replace( "]" , "]]" ) + "] WHERE [id] = " + nID );

			// With no existing row an empty one is added, so row 0 can be indexed in data and its
			// copy below.
			if ( data.Rows.Count == 0 )
			{
				data.Rows.Add( data.NewRow() );
			}

			DataTable hdata = data.Copy();

			SqlConnection conn = new SqlConnection( Conn.ConnectionString );
			conn.Open();
			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = trans;

			try
			{
				// files
				for ( int i = 0 ; i < files.Rows.Count ; i++ )
				{
					// Attachments are saved before the record so their new ids are in t when
					// values are rewritten; e.g. package file 7 is read from catalogue + ".7".
					t[ i , 0 ] = (int) files.Rows[ i ][ "id" ];
					t[ i , 1 ] = Attachment.Save( files.Rows[ i ][ "filename" ].ToString() ,
						files.Rows[ i ][ "type" ].ToString() , catalogue + "." + files.Rows[ i ][ "id" ] , 
						global::System.Config.RootPath , cmd );
				}

				// insert
				DataSaver save = new DataSaver( columns.TableName , nID , cmd );
				save.Add( "ptable" , nPForm );
				save.Add( "pid" , nPID );
				// An owner of 0 adds no user value to the save.
				if ( nOwner != 0 ) save.Add( "user" , nOwner );

				// Column 0 of the value table is skipped. Each other column's type is looked up by
				// name in the type table, and only names that also exist in the local table are
				// written.
				for ( int i = 1 ; i < columns.Columns.Count ; i++ )
				{
					object o = columns.Rows[ 0 ][ i ];
					string c = columns.Columns[ i ].ColumnName;
					string t2 = table.Rows[ 0 ][ c ].ToString();

					if ( data.Columns.Contains( c ) )
					{
						// Any exception while handling one column is caught here, so that column
						// is left out and the loop moves on to the next.
						try
						{
							hdata.Rows[ 0 ][ c ] = o;

							// The type name picks the mapping: RichTextBox values go through
							// rtbImport, File and Image values through tID, and all others are
							// stored unchanged.
							switch( t2 )
							{
								case Type.RichTextBox :
									save.Add( c , Import.rtbImport( o , t , false ) );
									break;
								case Type.File :
								case Type.Image :
									save.Add( c , Import.tID( o , t , true ) );
									break;
								default :
									save.Add( c , o );
									break;
							}
						}
						catch { }
					}
				}

				// The record row is executed after the attachments, and Commit makes both
				// permanent together; an exception anywhere before Commit rolls back both.
				save.Execute();

				trans.Commit();
			}
			catch( Exception ex )
			{
				// Roll back, release the connection, then rethrow, so no history is written and no
				// files are deleted.
				trans.Rollback();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
				throw ex;
			}

			// History receives the row read before the transaction and a fresh read after the
			// commit, with the date and user supplied by the caller.
			History.WriteSaveHistory( columns.TableName , nID , 
				data , Sys.DT( "SELECT * FROM [" + columns.TableName.Replace( "]" , "]]" ) + "] WHERE [id] = " + nID ) ,
				date , user , cmd );

			cmd.Dispose();
			conn.Close();
			conn.Dispose();
			File.Delete( path );

			// Removes every extracted file, including the XML at a[1].
			for ( int i = 0 ; i < a.Length ; i++ )
			{
				File.Delete( a[ i ] );
			}
		}

		/// <summary>
		/// Reads column dbname of row i in the view, returning DBNull.Value on any exception, e.g.
		/// an index past the end or a column the package lacks. Callers can therefore copy fields
		/// without checking that they exist.
		/// </summary>
		public static object c( DataView data , int i , string dbname )
		{
			try
			{
				return data[ i ][ dbname ];
			}
			catch
			{
				return DBNull.Value;
			}
		}

		/// <summary>
		/// Translates a remote column id read from the view into a local id. Ids of 2 or less are
		/// returned unchanged; e.g. 0 stays 0 and 2 stays 2. Larger ids are searched linearly in
		/// table 0 of lcolumns, matching column and returning linkedcolumn; e.g. a row (column 40,
		/// linkedcolumn 512) turns 40 into 512. An id with no match gives 0.
		/// </summary>
		private static int tColumn( DataView data , int index , string dbname , DataSet lcolumns )
		{
			int id = Parser.ToInt32( c( data , index , dbname ) );

			if ( id <= 2 ) return id;

			for ( int i = 0 ; i < lcolumns.Tables[ 0 ].Rows.Count ; i++ )
			{
				if ( (int)lcolumns.Tables[ 0 ].Rows[ i ][ "column" ] == id )
				{
					return (int) lcolumns.Tables[ 0 ].Rows[ i ][ "linkedcolumn" ];
				}
			}

			return 0;
		}

		/// <summary>
		/// Same translation for table ids: ids of 2 or less pass through, larger ones map from
		/// table to linkedtable, and an unmatched id gives 0.
		/// </summary>
		private static int tTable( object o , DataSet lcolumns )
		{
			int id = Parser.ToInt32( o );

			if ( id <= 2 ) return id;

			for ( int i = 0 ; i < lcolumns.Tables[ 0 ].Rows.Count ; i++ )
			{
				if ( (int)lcolumns.Tables[ 0 ].Rows[ i ][ "table" ] == id )
				{
					return (int) lcolumns.Tables[ 0 ].Rows[ i ][ "linkedtable" ];
				}
			}

			return 0;
		}

		/// <summary>
		/// True only when o is a nonzero id that matches exactly one squerybuilder row and whose
		/// table translates to a nonzero local table, which are the checks SaveQuery makes before
		/// writing.
		/// </summary>
		private static bool QueryOK( object o , DataSet ds , DataSet lcolumns )
		{
			int id = Parser.ToInt32( o );

			if ( id == 0 ) return false;

			DataView source = new DataView();
			source.Table = ds.Tables[ "squerybuilder" ];
			source.RowFilter = "[id] = " + id;

			if ( source.Count != 1 ) return false;

			int td = tTable( source[ 0 ][ "table" ] , lcolumns );
			if ( td == 0 ) return false;

			return true;
		}

		/// <summary>
		/// Copies remote query o as a new squerybuilder row, then its columns, conditions, headers
		/// and colors, all pointing at the new id. Returns that id, or 0 when o is 0, is not found
		/// exactly once, or its table has no local mapping. A condition's inquery is itself a query
		/// id and is copied by a recursive call, so nested queries are rebuilt depth first.
		/// </summary>
		private static int SaveQuery( object o , DataSet ds , DataView source , DataSet lcolumns ,
			string[ , ] t , SqlCommand cmd )
		{
			int id = Parser.ToInt32( o );

			if ( id == 0 ) return 0;

			DataView query = new DataView();
			query.Table = ds.Tables[ "squerybuilder" ];
			query.RowFilter = "[id] = " + id;

			if ( query.Count != 1 ) return 0;

			int td = tTable( query[ 0 ][ "table" ] , lcolumns );
			if ( td == 0 ) return 0;

			DataView queryc = new DataView();
			queryc.Table = ds.Tables[ "squerybuilder_columns" ];
			queryc.RowFilter = "[query] = " + id;

			DataView qcond = new DataView();
			qcond.Table = ds.Tables[ "squerybuilder_conditions" ];
			// Each target table's field list comes from Update.TableColumns on t, so only the
			// fields it lists are written; fields absent from the package come back as DBNull
			// through c.
			string [] qcv = Update.TableColumns( t , "squerybuilder_conditions" );

			DataView headers = new DataView();
			headers.Table = ds.Tables[ "squerybuilder_headers" ];
			headers.RowFilter = "[query] = " + id;

			DataView colors = new DataView();
			colors.Table = ds.Tables[ "squerybuilder_colors" ];
			colors.RowFilter = "[query] = " + id;

			string [] qv = Update.TableColumns( t , "squerybuilder" );
			DataSaver save = new DataSaver( "squerybuilder" , 0 , cmd );

			for ( int i = 0 ; i < qv.Length ; i++ )
			{
				switch( qv[ i ] )
				{
					case "table" :
						save.Add( qv[ i ] , td );
						break;
					case "table2" :
						save.Add( qv[ i ] , tTable( c( query , 0 , qv[ i ] ) , lcolumns ) );
						break;
					case "column" :
					case "sortcolumn" :
					case "colorcolumn" :
					case "datecolumn" :
						save.Add( qv[ i ] , tColumn( query , 0 , qv[ i ] , lcolumns ) );
						break;
					default :
						save.Add( qv[ i ] , c( query , 0 , qv[ i ] ) );
						break;
				}
			}

			// From here id is the new local query id, while o keeps the remote id that the
			// condition filters below must match.
			id = save.Execute();

			qv = Update.TableColumns( t , "squerybuilder_columns" );

			for ( int i = 0 ; i < queryc.Count ; i++ )
			{
				save = new DataSaver( "squerybuilder_columns" , 0 , cmd );

				for ( int j = 0 ; j < qv.Length ; j++ )
				{
					switch( qv[ j ] )
					{
						case "query" :
							save.Add( qv[ j ] , id );
							break;
						case "column" :
							save.Add( qv[ j ] , tColumn( queryc , i , qv[ j ] , lcolumns ) );
							break;
						default :
							save.Add( qv[ j ] , c( queryc , i , qv[ j ] ) );
							break;
					}
				}

				int ccid = save.Execute();

				// Selects this column's conditions by the remote query id and remote column row
				// id; they are written with conditioncolumn set to the new column id ccid.
				qcond.RowFilter = "[query] = " + o + " AND [conditioncolumn] = " + queryc[ i ][ "id" ];

				for ( int j = 0 ; j < qcond.Count ; j++ )
				{					
					save = new DataSaver( "squerybuilder_conditions" , 0 , cmd );

					for ( int k = 0 ; k < qcv.Length ; k++ )
					{
						switch( qcv[ k ] )
						{
							case "query" :
								save.Add( qcv[ k ] , id );
								break;
							case "inquery" :
								save.Add( qcv[ k ] , SaveQuery( c( qcond , j , qcv[ k ] ) , ds , source , 
									lcolumns , t , cmd ) );
								break;
							case "conditioncolumn" :
								save.Add( qcv[ k ] , ccid );
								break;
							case "column" :
							case "comparecolumn" :
								save.Add( qcv[ k ] , tColumn( qcond , j , qcv[ k ] , lcolumns ) );
								break;
							default :
								save.Add( qcv[ k ] , c( qcond , j , qcv[ k ] ) );
								break;
						}
					}

					save.Execute();
				}
			}


			// condition no column
			qcond.RowFilter = "[query] = " + o + " AND [conditioncolumn] = 0";

			// Conditions whose conditioncolumn is 0 belong to the query itself, not to one of its
			// columns, and keep 0 in that field.
			for ( int i = 0 ; i < qcond.Count ; i++ )
			{					
				save = new DataSaver( "squerybuilder_conditions" , 0 , cmd );

				for ( int k = 0 ; k < qcv.Length ; k++ )
				{
					switch( qcv[ k ] )
					{
						case "query" :
							save.Add( qcv[ k ] , id );
							break;
						case "inquery" :
							save.Add( qcv[ k ] , SaveQuery( c( qcond , i , qcv[ k ] ) , ds , source , 
								lcolumns , t , cmd ) );
							break;
						case "conditioncolumn" :
							save.Add( qcv[ k ] , 0 );
							break;
						case "column" :
						case "comparecolumn" :
							save.Add( qcv[ k ] , tColumn( qcond , i , qcv[ k ] , lcolumns ) );
							break;
						default :
							save.Add( qcv[ k ] , c( qcond , i , qcv[ k ] ) );
							break;
					}
				}

				save.Execute();
			}


			// headers
			qv = Update.TableColumns( t , "squerybuilder_headers" );
			
			// Headers and colors are copied field by field, with only query replaced by the new
			// id.
			for ( int i = 0 ; i < headers.Count ; i++ )
			{
				save = new DataSaver( "squerybuilder_headers" , 0 , cmd );

				for ( int j = 0 ; j < qv.Length ; j++ )
				{
					switch( qv[ j ] )
					{
						case "query" :
							save.Add( qv[ j ] , id );
							break;
						default :
							save.Add( qv[ j ] , c( headers , i , qv[ j ] ) );
							break;
					}
				}

				save.Execute();
			}


			// colors
			qv = Update.TableColumns( t , "squerybuilder_colors" );
			
			for ( int i = 0 ; i < colors.Count ; i++ )
			{
				save = new DataSaver( "squerybuilder_colors" , 0 , cmd );

				for ( int j = 0 ; j < qv.Length ; j++ )
				{
					switch( qv[ j ] )
					{
						case "query" :
							save.Add( qv[ j ] , id );
							break;
						default :
							save.Add( qv[ j ] , c( colors , i , qv[ j ] ) );
							break;
					}
				}

				save.Execute();
			}

			return id;
		}

		/// <summary>
		/// Copies e-mail definition oID and its semailcolumns rows, translating col1 to col4 and
		/// each column field to local column ids. Returns the new id, or 0 when oID is 0 or not
		/// found exactly once. Unlike SaveQuery it does not require a table mapping.
		/// </summary>
		private static int SaveEmail( object oID , DataSet ds , DataView source , DataSet lcolumns ,
			string[ , ] t , SqlCommand cmd )
		{
			int id = Parser.ToInt32( oID );

			if ( id == 0 ) return 0;

			DataView email = new DataView();
			email.Table = ds.Tables[ "semailbuilder" ];
			email.RowFilter = "[id] = " + id;

			if ( email.Count != 1 ) return 0;

			DataView emailc = new DataView();
			emailc.Table = ds.Tables[ "semailcolumns" ];
			emailc.RowFilter = "[email] = " + id;


			// create newer email
			string [] qv = Update.TableColumns( t , "semailbuilder" );
			DataSaver save = new DataSaver( "semailbuilder" , 0 , cmd );

			for ( int i = 0 ; i < qv.Length ; i++ )
			{
				switch( qv[ i ] )
				{
					case "col1" :
					case "col2" :
					case "col3" :
					case "col4" :
						save.Add( qv[ i ] , tColumn( email , 0 , qv[ i ] , lcolumns ) );
						break;
					default :
						save.Add( qv[ i ] , c( email , 0 , qv[ i ] ) );
						break;
				}
			}

			id = save.Execute();


			// create all columns
			qv = Update.TableColumns( t , "semailcolumns" );

			for ( int i = 0 ; i < emailc.Count ; i++ )
			{
				save = new DataSaver( "semailcolumns" , 0 , cmd );

				for ( int j = 0 ; j < qv.Length ; j++ )
				{
					switch( qv[ j ] )
					{
						case "email" :
							save.Add( qv[ j ] , id );
							break;
						case "column" :
							save.Add( qv[ j ] , tColumn( emailc , i , qv[ j ] , lcolumns ) );
							break;
						default :
							save.Add( qv[ j ] , c( emailc , i , qv[ j ] ) );
							break;
					}
				}

				save.Execute();
			}

			return id;
		}

		/// <summary>
		/// Rebuilds local form lform from remote form form in zipFile. lcolumns is read and
		/// extended: rows for newly created columns are appended to its first table, so every later
		/// translation in this call resolves them. All SQL writes share one transaction. The
		/// deletions passed to mc are executed inside it, and mc is committed only after the
		/// transaction commits.
		/// </summary>
		public static void SynchronizeForm( byte[] zipFile , int form , int lform , DataSet lcolumns )
		{
			// Table layout consulted by SaveQuery and SaveEmail to choose which fields to copy.
			string [ , ] t = Update.GetTables_1();
			SqlConnection conn = new SqlConnection( Conn.ConnectionString );
			conn.Open();
			FormInfo info = new FormInfo( lform , conn );
			MultipleCommand mc = new MultipleCommand();

			// catalogue
			string catalogue = Path.GetTempFileName();
			FileStream stream = File.Create( catalogue );
			stream.Write( zipFile , 0 , zipFile.Length );
			stream.Close();

			string [] a = ZIP.Extract( catalogue );

			File.Delete( catalogue );

			// catalogue now names the first extracted file, loaded below as the data set and later
			// passed to rtbImport with tfiles.
			catalogue = a[ 0 ];

			DataSet ds = new DataSet();
			ds.ReadXml( catalogue , XmlReadMode.ReadSchema );
			File.Delete( catalogue );

			// delete table columns without a database type
			DataTable ccdata = ColumnInfo2.Get( info.ID , false , true , false , conn );
			// Local columns whose type and validation yield no database type are handed to
			// ColumnInfo2.Delete with mc, which is executed once the transaction starts. RemoveAt
			// followed by i-- rechecks the row that moved into the freed slot; e.g. removing row 3
			// of 5 tests the new row 3 next.
			for ( int i = 0 ; i < ccdata.Rows.Count ; i++ )
			{
				if ( ColumnInfo2.DBType( ccdata.Rows[ i ][ "type" ].ToString() ,
					ccdata.Rows[ i ][ "validation" ].ToString() ) == "" )
				{
					ColumnInfo2.Delete( (int)ccdata.Rows[ i ][ "id" ] , mc , false , conn );
					ccdata.Rows.RemoveAt( i );
					i--;
				}
			}

			// columns and expressions are limited to the remote form; the other views are filtered
			// per row inside the loops.
			DataView columns, tfiles, expressions, conditions, builder, select, newrecord;
			columns = new DataView();
			columns.Table = ds.Tables[ "scolumns" ];
			columns.RowFilter = "[table] = " + form;

			tfiles = new DataView();
			tfiles.Table = ds.Tables[ "sfiles" ];

			expressions = new DataView();
			expressions.Table = ds.Tables[ "sngscript" ];
			expressions.RowFilter = "[table] = " + form;

			conditions = new DataView();
			conditions.Table = ds.Tables[ "scolumns_conditions" ];

			builder = new DataView();
			builder.Table = ds.Tables[ "sexpressionbuilder" ];

			select = new DataView();
			select.Table = ds.Tables[ "sselect" ];

			newrecord = new DataView();
			newrecord.Table = ds.Tables[ "snewrecord" ];

			SqlTransaction trans = conn.BeginTransaction();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = conn;
			cmd.Transaction = trans;

			try
			{
				mc.Execute( cmd );

				// Every local column of the form gets sortid 1000 first, so columns the package
				// does not rewrite keep that value.
				cmd.CommandText = "UPDATE [scolumns] SET [sortid] = 1000 WHERE [table] = " + info.ID;
				cmd.ExecuteNonQuery();


				// ngs_column
				for ( int i = 0 ; i < columns.Count ; i++ )
				{
					// First pass: a remote column with no local mapping gets a new scolumns row. A
					// database column is created only when its type maps to a database type, under
					// a name made unique for the form. The row (remote id, new id, form, lform)
					// added to lcolumns lets later passes translate it.
					if ( tColumn( columns , i , "id" , lcolumns ) == 0 )// new column
					{
						DataSaver save = new DataSaver( "scolumns" , 0 , cmd );
						save.Add( "table" , info.ID );
						save.Add( "name" , columns[ i ][ "name" ] );

						string type = ColumnInfo2.DBType( columns[ i ][ "type" ].ToString() ,
							columns[ i ][ "validation" ].ToString() );
						if ( type != "" )
						{
							string dbname;
							save.Add( "dbname" , dbname = ColumnInfo2.UniqueName( 
								columns[ i ][ "name" ].ToString() , info , cmd ) );
							ColumnInfo2.Create( info.DbName , dbname , type , cmd );
						}

						int cid = save.Execute();

						Rights.Save_Column( cid , Rights.Default , cmd );

						lcolumns.Tables[ 0 ].Rows.Add( new object[] { columns[ i ][ "id" ] , cid , form , lform } );
					}
				}


				// ngs_column, 2nd round
				for ( int i = 0 ; i < columns.Count ; i++ )
				{
					// Second pass over every package column, new or existing. It runs after all
					// columns exist so that references between columns, such as AutoSum defaults,
					// extendedmax1, queries and conditions, can resolve to columns created
					// anywhere in the first pass. Every field except the excluded names is written
					// from the package.
					int mid = tColumn( columns , i , "id" , lcolumns );
					DataSaver save = new DataSaver( "scolumns" , mid , cmd );

					int query = 0;

					for ( int j = 0 ; j < columns.Table.Columns.Count ; j++ )
					{
						string c = columns.Table.Columns[ j ].ColumnName;
						if ( c != "id" && c != "system" && c != "table" && c != "name" && c != "dbname" &&
							c != "printtemplate" && c != "help_text" )
						{
							switch( c )
							{
								case "default" :
								// The meaning of default depends on the column type: RichText is
								// rewritten with the package files, an AutoSum default is a column
								// id and a Button default is a table id, both stored as strings.
								switch( columns[ i ][ "type" ].ToString() )
								{
										case "RichText" :
										save.Add( c , Import.rtbImport( columns[ i ][ c ] , tfiles , catalogue , cmd ) );
										break;

										case "AutoSum" :
										save.Add( c , tColumn( columns , i , c , lcolumns ).ToString() );
										break;

										case "Button" :
										save.Add( c , tTable( columns[ i ][ c ] , lcolumns ).ToString() );
										break;

										default :
										save.Add( c , columns[ i ][ c ] );
										break;
								}
								break;

								case "extendedmax1" :
								save.Add( c , tColumn( columns , i , c , lcolumns ) );
								break;

								case "query" :
								// The copied query id is kept so a DataGrid without a usable query
								// can be detected below.
								save.Add( c , query = SaveQuery( columns[ i ][ c ] , ds , columns , lcolumns , t , cmd ) );
								break;

								case "valuesquery" :
								case "helpquery" :
								case "filterquery" :
								save.Add( c , SaveQuery( columns[ i ][ c ] , ds , columns , lcolumns , t , cmd ) );
								break;

								default :
								save.Add( c , columns[ i ][ c ] );
								break;
							}
						}
					}

					// A DataGrid whose query copy returned 0 is written as a Space: after Clear
					// only sortid and the new type are added.
					if ( columns[ i ][ "type" ].ToString() == "DataGrid" && query == 0 )
					{
						save.Clear();
						save.Add( "sortid" , columns[ i ][ "sortid" ] );
						save.Add( "type" , "Space" );
					}
			
					save.Execute();


					// ngs_column_conditions
					cmd.CommandText = "DELETE FROM [scolumns_conditions] WHERE [conditioncolumn] = " + mid;
					cmd.ExecuteNonQuery();

					conditions.RowFilter = "[conditioncolumn] = " + columns[ i ][ "id" ];

					for ( int j = 0 ; j < conditions.Count ; j++ )
					{
						save = new DataSaver( "scolumns_conditions" , 0 , cmd );
						save.Add( "conditioncolumn" , mid );

						for ( int k = 0 ; k < conditions.Table.Columns.Count ; k++ )
						{
							string c = conditions.Table.Columns[ k ].ColumnName;
							if ( c != "id" && c != "conditioncolumn" )
							{
								switch( c )
								{
									case "column" :
									case "comparecolumn" :
									save.Add( c , tColumn( conditions , j , c , lcolumns ) );
									break;

									default :
									save.Add( c , Synchronization_Remote.c( conditions , j , c ) );
									break;
								}
							}
						}

						save.Execute();
					}
				}


				// ngs_expression
				cmd.CommandText = "DELETE FROM [sngscript] WHERE [table] = " + info.ID;
				cmd.ExecuteNonQuery();

				for ( int i = 0 ; i < expressions.Count ; i++ )
				{
					DataSaver save = new DataSaver( "sngscript" , 0 , cmd );
					save.Add( "table" , info.ID );
			
					for ( int j = 0 ; j < expressions.Table.Columns.Count ; j++ )
					{
						string c = expressions.Table.Columns[ j ].ColumnName;
						if ( c != "id" && c != "table" )
						{
							switch( c )
							{
								case "action" :
								case "col1" :
								case "col2" :
								case "col3" :
								case "col4" :
								case "col5" :
								save.Add( c , tColumn( expressions , i , c , lcolumns ) );
								break;

								case "query" :
									save.Add( c , SaveQuery( expressions[ i ][ c ] , 
										ds , columns , lcolumns , t , cmd ) );
								break;

								case "email" :
									save.Add( c , SaveEmail( expressions[ i ][ c ] ,
										ds , columns , lcolumns , t , cmd ) );
								break;

								default :
								save.Add( c , Synchronization_Remote.c( expressions , i , c ) );
								break;
							}
						}
					}

					// eid is the new line id that the builder, select and new-record rows below
					// point to, while they are filtered by the remote line id.
					int eid = save.Execute();


					// ngs_expression_builder
					builder.RowFilter = "[line] = " + expressions[ i ][ "id" ];

					for ( int j = 0 ; j < builder.Count ; j++ )
					{
						save = new DataSaver( "sexpressionbuilder" , 0 , cmd );
						save.Add( "line" , eid );

						for ( int k = 0 ; k < builder.Table.Columns.Count ; k++ )
						{
							string c = builder.Table.Columns[ k ].ColumnName;
							if ( c != "id" && c != "line" )
							{
								switch( c )
								{
									case "col1" :
									case "col2" :
									save.Add( c , tColumn( builder , j , c , lcolumns ) );
									break;

									default :
									save.Add( c , Synchronization_Remote.c( builder , j , c ) );
									break;
								}
							}
						}

						save.Execute();
					}


					// ngs_select
					select.RowFilter = "[line] = " + expressions[ i ][ "id" ];

					for ( int j = 0 ; j < select.Count ; j++ )
					{
						// Select rows whose table has no local mapping are skipped as a whole.
						if ( tTable( select[ j ][ "table" ] , lcolumns ) != 0 )
						{
							save = new DataSaver( "sselect" , 0 , cmd );
							save.Add( "line" , eid );
							save.Add( "table" , tTable( select[ j ][ "table" ] , lcolumns ) );
							save.Add( "var" , c( select , j , "var" ) );
							save.Add( "col1" , tColumn( select , j , "col1" , lcolumns ) );
							save.Add( "operator" , c( select , j , "operator" ) );
							save.Add( "col2" , tColumn( select , j , "col2" , lcolumns ) );
							save.Add( "col3" , tColumn( select , j , "col3" , lcolumns ) );
							save.Add( "value" , c( select , j , "value" ) );
							save.Execute();
						}
					}


					// ngs_new_record
					newrecord.RowFilter = "[line] = " + expressions[ i ][ "id" ];

					for ( int j = 0 ; j < newrecord.Count ; j++ )
					{
						// New-record rows are skipped the same way when their table does not
						// translate.
						if ( tTable( newrecord[ j ][ "table" ] , lcolumns ) != 0 )
						{
							save = new DataSaver( "snewrecord" , 0 , cmd );
							save.Add( "line" , eid );
							save.Add( "table" , tTable( newrecord[ j ][ "table" ] , lcolumns ) );
							save.Add( "column" , tColumn( newrecord , j , "column" , lcolumns ) );
							save.Add( "var1" , c( newrecord , j , "var1" ) );
							save.Add( "var2" , c( newrecord , j , "var2" ) );
							save.Add( "col1" , tColumn( newrecord , j , "col1" , lcolumns ) );
							save.Add( "col2" , tColumn( newrecord , j , "col2" , lcolumns ) );
							save.Add( "operator" , c( newrecord , j , "operator" ) );
							save.Add( "col3" , tColumn( newrecord , j , "col3" , lcolumns ) );
							save.Add( "col4" , tColumn( newrecord , j , "col4" , lcolumns ) );
							save.Add( "value1" , c( newrecord , j , "value1" ) );
							save.Add( "value2" , c( newrecord , j , "value2" ) );
							save.Execute();
						}
					}
				}

				// The SQL transaction commits first; mc.Commit is reached only if that succeeds.
				trans.Commit();
				mc.Commit();
			}
			catch( Exception ex )
			{
				// Rolls back, closes the connection and rethrows; mc.Commit is not reached on this
				// path.
				trans.Rollback();
				cmd.Dispose();
				conn.Close();
				conn.Dispose();
				throw ex;
			}

			cmd.Dispose();
			conn.Close();
			conn.Dispose();
		}
	}
}
