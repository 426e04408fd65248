/*
 * Builds chart view-field definitions, stores them, and fills a web chart from four series slots,
 * each tied to a saved query. The static helpers fill editor drop-downs whose values are the codes
 * that CreateSerie and Fill read. Fill splits the definition string into slots and runs each
 * slot's query through QueryBuilder. It gives each resulting view to InsertSeries, along with a
 * series made by CreateSerie. The color index, the row count and the bar counter pass by ref
 * through these calls, so colors continue across series and the finish step can hide series and
 * size the chart. The instance part loads one field's settings from cache, exposes them as
 * properties, and writes them back with its rights in Save.
 */
using System;
using System.Web;
using System.Data;
using System.Collections;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Dundas.Charting.WebControl;

namespace DravaTor.C.ViewFields
{
	/// <summary>
	/// Holds one chart field's stored settings. The static members below do the rendering and read
	/// none of these instance fields.
	/// </summary>
	public class Chart{
		int id = 0;
		int viewpage = 0;
		bool system = false;
		string name = "";
		string width = "";
		string height = "";
		string palette = "Pastel";
		string font = "Arial";
		/// <summary>
		/// Serialized slot definitions in the format Fill parses. Each slot holds tab-separated
		/// fields: 0 type code, 1 legend, 2 show labels, 3 cylinder style, 4 bubble marker, 5 grid,
		/// 6 group, 7 outside labels, 8 font size, 9 hide legend, 10 cumulative.
		/// </summary>
		string def = "";
		int size = 10;
		int alignment = 0;
		int query = 0;
		int query1 = 0;
		int query2 = 0;
		int query3 = 0;
		bool enable3d = false;
		bool rightAngleAxes = false;
		/// <summary>
		/// Exposed through the Perspective property and stored in the "texttype" column.
		/// </summary>
		int textType = 30;
		/// <summary>
		/// Loaded and saved, but no property writes it, so a new instance always saves 1000.
		/// </summary>
		int sortid = 1000;
		bool xauto = false;
		/// <summary>
		/// Stays at Rights.Default only when the constructor returns early for id 0; otherwise
		/// LoadRights replaces it.
		/// </summary>
		ArrayList rights = DravaTor.C.Rights.Default;

		/// <summary>
		/// Values of the "ctype" column in DefaultColumns rows. Fill uses them to decide which
		/// column feeds X, the primary Y and the secondary Y.
		/// </summary>
		public const int cX = 0;
		public const int cY1 = 1;
		public const int cY2 = 2;

		#region Ascx
		/// <summary>
		/// Item values are the type codes CreateSerie switches on; the list order is display order,
		/// not numeric order. Unlike the other Fill helpers, this one does not call ddl_Init first.
		/// </summary>
		public static void FillTypes( DropDownList ddl, DravaTor.C.User user )
		{
			ddl.Items.Add( new ListItem( user.Dictionary[154] , "6" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[926] , "12" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[103] , "7" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[925] , "13" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[535] , "3" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[921] , "4" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[932] , "5" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[71] , "0" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[920] , "1" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[924] , "11" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[730] , "10" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[293] , "9" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[735] , "2" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[114] , "8" ) );
		}

		/// <summary>
		/// Values are palette names passed through as text; the field default "Pastel" is one of
		/// them. The "Excel" entry has a fixed, untranslated label.
		/// </summary>
		public static void FillPalette( DropDownList ddl, DravaTor.C.User user )
		{
			Controls.ddl_Init( ddl );

			ddl.Items.Add( new ListItem( user.Dictionary[245] , "Default" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[298] , "EarthTones" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[106] , "Berry" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[432] , "Chocolate" ) );
			ddl.Items.Add( new ListItem( "Excel" , "Excel" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[356] , "Fire" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[842] , "SeaGreen" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[858] , "SemiTransparent" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[727] , "Pastel" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[392] , "GrayScale" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[531] , "Light" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[657] , "None" ) );
		}

		/// <summary>
		/// Values must be MarkerStyle member names, because CreateSerie reads slot field 4 with
		/// Enum.Parse, which throws on any other text.
		/// </summary>
		public static void FillBubbleTypes( DropDownList ddl, DravaTor.C.User user )
		{
			Controls.ddl_Init( ddl );

			ddl.Items.Add( new ListItem( user.Dictionary[138] , "Circle" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[923] , "Square" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[284] , "Diamond" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[997] , "Triangle" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[207] , "Cross" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[928] , "Star4" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[929] , "Star5" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[930] , "Star6" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[927] , "Star10" ) );
		}

		/// <summary>
		/// "1" is the value CreateSerie checks in field 7 to put bar and pie labels outside; "0"
		/// leaves the centered or default style.
		/// </summary>
		public static void FillLabelPosition( DropDownList ddl, DravaTor.C.User user )
		{
			Controls.ddl_Init( ddl );

			ddl.Items.Add( new ListItem( user.Dictionary[473] , "0" ) );
			ddl.Items.Add( new ListItem( user.Dictionary[713] , "1" ) );
		}

		/// <summary>
		/// Builds an unbound series from one slot's fields. Field 0 picks the chart type, and a
		/// code outside the switch keeps the library's default type. Horizontal bar types increment
		/// bar so Fill can later hide the other series. Example: fields 0="7", 3="true", 7="1" give
		/// a Bar with outside labels and cylinder drawing, and bar goes from 0 to 1.
		/// </summary>
		public static Dundas.Charting.WebControl.Series CreateSerie( string xdbname , string[] sx , string legend , Font font , bool showlegend , bool showlabels , bool doubleSize , bool border , ref int bar )
		{
			Dundas.Charting.WebControl.Series cs = new Dundas.Charting.WebControl.Series();
			int type = Parser.ToInt32( Parser.ToString( sx , 0 ) );
			switch( type )
			{
				case 0:
					cs.Type = SeriesChartType.Area;
					break;
				case 11:
					cs.Type = SeriesChartType.StackedArea;
					break;
				case 1:
					cs.Type = SeriesChartType.SplineArea;
					break;
				case 2:
					cs.Type = SeriesChartType.Point;
					break;
				case 3:
					cs.Type = SeriesChartType.Line;
					// Fill passes doubleSize as true only for cumulative value columns, which
					// makes line-like series 3 pixels wide.
					if( doubleSize )
						cs.BorderWidth = 3;
					break;
				case 4:
					cs.Type = SeriesChartType.Spline;
					if( doubleSize )
						cs.BorderWidth = 3;
					break;
				case 5:
					cs.Type = SeriesChartType.StepLine;
					if( doubleSize )
						cs.BorderWidth = 3;
					break;
				case 6:
				case 7:
				case 12:
				case 13:
					if( type == 6 )
					{
						cs.Type = SeriesChartType.Column;
					}
					else if( type == 12 )
					{
						cs.Type = SeriesChartType.StackedColumn;
					}
					else
					{
						// Only the horizontal codes 7 and 13 are counted; columns (6, 12) do not
						// affect the finish step.
						bar++;
						cs.Type = ( type == 7 ) ? SeriesChartType.Bar : SeriesChartType.StackedBar;
						cs[ "BarLabelStyle" ] = ( Parser.ToString( sx , 7 ) == "1" ) ? "Outside" : "Center";
					}

					// Cylinder drawing applies to all four column and bar codes.
					if( Parser.ToBool( Parser.ToString( sx , 3 ) ) )
						cs[ "DrawingStyle" ] = "Cylinder";
					break;
				case 8:
					cs.Type = SeriesChartType.Bubble;
					// A bubble slot whose field 4 is not a MarkerStyle name makes Enum.Parse throw
					// out of this method.
					cs.MarkerStyle = ( MarkerStyle )Enum.Parse( typeof( MarkerStyle ) , Parser.ToString( sx , 4 ) );
					break;
				case 9:
				case 10:
					cs.Type = ( type == 9 ) ? SeriesChartType.Doughnut : SeriesChartType.Pie;
					// Pie points use X as text. Without an X column the legend shows each Y value,
					// otherwise each X value.
					cs.XValueType = ChartValueTypes.String;
					if( showlegend )
						cs.LegendText = ( xdbname == null ) ? "#VALY" : "#VALX";
					if( showlabels )
					{
						cs.Label = "#PERCENT";
						if( Parser.ToString( sx , 7 ) == "1" )
							cs[ "LabelStyle" ] = "Outside";
					}
					else
						cs[ "LabelStyle" ] = "Disabled";
					break;
			}

			// Fill passes border as true when the design is not flat; the series then gets a dark
			// gray outline and a 1-pixel shadow.
			if( border )
			{
				cs.BorderColor = Color.FromArgb( 64 , 64 , 64 );
				cs.ShadowOffset = 1;
			}
			cs.Font = font;
			// Runs after the switch, so an explicit legend replaces the #VALX/#VALY text set for
			// pies.
			if( legend != null )
				cs.LegendText = legend;
			cs.ShowLabelAsValue = showlabels;
			return cs;
		}

		/// <summary>
		/// Binds the view to the series, colors it, adds click links for pie slices, then appends
		/// it to the chart. colorIndex wraps to 0 once it passes the last color, so the palette
		/// cycles across every series of a slot. count grows by the view's row count.
		/// </summary>
		public static void InsertSeries( int id , Dundas.Charting.WebControl.Chart ch , Dundas.Charting.WebControl.Series se , DataView view , string xdbname , string ydbname1 , string ydbname2 , string[] colors , ref int colorIndex , ArrayList usedcolors , ref int count ,  HtmlInputHidden hf )
		{
			// There are three binding modes: Y only, with points indexed by position; X with one
			// Y; or X with two Y columns, passed as one comma-joined member list.
			if( xdbname == null )
				se.Points.DataBindY( view , ydbname1 );
			else
				if( ydbname2 == null )
				se.Points.DataBindXY( view , xdbname , view , ydbname1 );
			else
			{
				// Must be set before binding so each point receives both Y columns.
				se.YValuesPerPoint = 2;
				se.Points.DataBindXY( view , xdbname , view , ydbname1 + "," + ydbname2 );
			}
			// Fill uses this total to decide on 3D mode and label handling, and to compute the
			// auto height of bar charts.
			count += view.Count;

			if( colors != null && colors.Length != 0 )
			{
				// Pies and doughnuts color each point; other types take one color per series.
				// Example: 2 colors, a 3-point pie and colorIndex 0 use colors 0, 1, 0, and
				// colorIndex ends at 1.
				if( se.Type == SeriesChartType.Doughnut || se.Type == SeriesChartType.Pie )
				{
					for( int j = 0 ; j < se.Points.Count ; j++ )
					{
						if( colorIndex > colors.Length - 1 )
							colorIndex = 0;
						se.Points[ j ].Color = Parser.ToColor( colors[ colorIndex ] );
						colorIndex++;
						// Records each color in the order assigned, so the caller sees the same
						// sequence the chart uses.
						if( usedcolors != null )
							usedcolors.Add( se.Points[ j ].Color );
					}
				}
				else
				{
					if( colorIndex > colors.Length - 1 )
						colorIndex = 0;
					se.Color = Parser.ToColor( colors[ colorIndex ] );
					colorIndex++;
					if( usedcolors != null )
						usedcolors.Add( se.Color );
				}
			}

			// hf holds the label of the currently selected slice. The matching point is exploded
			// and links with an empty argument; other points pass their escaped label to a client
			// function named "ch" plus the chart id. Points with an empty axis label get no link.
			if( hf != null )
			{
				if( se.Type == SeriesChartType.Doughnut || se.Type == SeriesChartType.Pie )
				{
					foreach( DataPoint p in se.Points )
					{
						if( p.AxisLabel != "" )
						{
							if( p.AxisLabel == hf.Value )
							{
								// Appends to any custom attributes the point already has.
								p.CustomAttributes += "Exploded=true";
								p.Href = "javascript:ch" + id + "('');";
							}
							else
							{
								p.Href = "javascript:ch" + id + "('" + DravaTor.C.Client.Text( p.AxisLabel ) + "');";
							}
						}
					}
				}
			}

			ch.Series.Add( se );
		}

		/// <summary>
		/// Clears the chart and draws series from the four slots in def, using queries[i] for slot
		/// i. Statistics queries go through the grouped-data branch, and other queries through the
		/// X/Y column branch. The draw flag ends the slot loop after a statistics slot or a pie or
		/// doughnut is drawn. The finish step applies bar visibility, 3D mode, labels and auto
		/// height.
		/// </summary>
		public static void Fill( int id , Dundas.Charting.WebControl.Chart ch , Font font , bool xauto , bool e3d , int[] queries , string def , string fontname , HtmlInputHidden hf , HtmlTable DateTable , HtmlGenericControl from , DatePicker d1 , DatePicker d2 , DropDownList ddl1 , DropDownList ddl2 , string ddl1_value , string ddl2_value , DateTime todate , DataList dl , HtmlGenericControl title , Label lblMessage , DbCommand cmd , ExtendedViewFieldInfo evi , DravaTor.C.User user , DbConnection conn , Literal lFilters , bool firstCall , ArrayList usedcolors , int height )
		{
			// Once true, the slot loop breaks after the current slot; the simple branch also tests
			// it to skip slots.
			bool draw = false;

			bool showlegend = true;
			bool showlabels = true;
			bool statistics = false;
			// Passed to CreateSerie as its border flag, so series outlines appear only in the
			// non-flat design.
			bool border3d = ( Sys.FlatDesign == false );

			int count = 0;
			// Counts horizontal bar series across all slots; the finish step reads it.
			int bar = 0;

			if( DateTable != null )
				DateTable.Visible = false;
			ch.Series.Clear();

			// Slots are separated by character 8 and fields by character 9. Only a split into
			// exactly four slots is processed; any other count leaves the chart with no series.
			string[] array = def.Split( Convert.ToChar( 8 ) );
			if( array.Length == 4 )
			{
				for( int i = 0 ; i < array.Length ; i++ )
				{
					string[] sy = array[ i ].Split( Convert.ToChar( 9 ) );
					// A slot with an empty type field is skipped entirely.
					if( Parser.ToString( sy , 0 ) != "" )
					{
						// Only the first drawn slot sets chart-wide options (font, legend, labels,
						// grid), because font is non-null afterwards. If the caller passes a font,
						// these options are never read from any slot, and the legend and labels
						// stay enabled.
						if( font == null )
						{
							try
							{
								// The size comes from field 8. A bad size or font name makes the
								// constructor throw, which falls back to Arial 10.
								font = new Font( fontname , Parser.ToInt32( Parser.ToString( sy , 8 ) ) );
							}
							catch
							{
								font = new Font( "Arial" , 10 );
							}

							// The assignment inside the condition stores the inverse of field 9 in
							// showlegend; the result either sets the legend font or disables the
							// legend.
							if( showlegend = !Parser.ToBool( Parser.ToString( sy , 9 ) ) )
								ch.Legends[ 0 ].Font = font;
							else
								ch.Legends[ 0 ].Enabled = false;
							showlabels = Parser.ToBool( Parser.ToString( sy , 2 ) );
							// Field 5 false turns off the major grid on both axes.
							if( !Parser.ToBool( Parser.ToString( sy , 5 ) ) )
								ch.ChartAreas[ 0 ].AxisY.MajorGrid.Enabled = ch.ChartAreas[ 0 ].AxisX.MajorGrid.Enabled = false;
						}

						// queries must have at least four entries, since i runs from 0 to 3.
						QueryBuilder qs = new QueryBuilder( queries[ i ] , false , evi , user , conn , true );
						if( qs.Statistics )
							statistics = true;

						// Once any slot was a statistics query, later non-statistics slots are
						// dropped; earlier ones stay drawn.
						if( qs.ID == 0 || ( statistics && qs.Statistics == false ) )
						{// error or complex query !!! ( mixed item types )
							qs.Dispose();
							qs = null;
						}
						else
						{
							// The date row is shown when any drawn query has a date column; its
							// caption is taken from the first such query.
							if( DateTable != null )
							{
								if( qs.DateColumnInfo.ID != 0 )
								{
									DateTable.Visible = true;
									if( from != null && from.InnerText.Length == 0 )
										from.InnerText = Parser.ToUpper( user.Translate( qs.DateColumnInfo.Name ) , true ) + ":";
								}
							}

							// Pickers are set only on the first load, so values chosen on a
							// postback survive. With no todate, both pickers get the query's
							// From/To expressions after evaluation; otherwise only d2 gets todate,
							// and only when the query has SaveTo. Any failure leaves that picker
							// unchanged.
							if( d1 != null && d2 != null && !ch.Page.IsPostBack )
							{
								if( todate == DateTime.MinValue )
								{
									try
									{
										string datefrom = qs.From;
										StringAnalyzer.Eval( ref datefrom , null , null , null , null , null , false , false , user , conn );
										d1.Value = Parser.ToDateTime2( datefrom );
									}
									catch
									{}
									try
									{
										string to = qs.To;
										StringAnalyzer.Eval( ref to , null , null , null , null , null , false , false , user , conn );
										d2.Value = Parser.ToDateTime2( to );
									}
									catch
									{}
								}
								else
								{
									if( qs.SaveTo )
									{
										try
										{
											d2.Value = todate;
										}
										catch
										{}
									}
								}
							}

							// The slot type code doubles as the perspective. Codes 0 to 5 (area,
							// spline area, point and line types) turn off the X axis margin.
							int perspective = Parser.ToInt32( Parser.ToString( sy , 0 ) );
							if( perspective >= 0 && perspective <= 5 )
								ch.ChartAreas[ 0 ].AxisX.Margin = false;

							string legend = Parser.ToString( sy , 1 );
							// The fallback legend is a dictionary word plus a letter by slot
							// index; slot 2 gets 'C'.
							if( legend == "" )
								legend = user.Join( " " , user.Dictionary[ 429 ] , ( char )( ( int )'A' + i ) );

							// ci restarts at 0 for each slot, so every slot begins with the first
							// color of its own query's list.
							string[] colors = ( qs.Colors == null ) ? null : Parser.ToArray( DravaTor.Data.DataTable( qs.Colors ) , "color" , "TextBox" );
							int ci = 0;

							bool group = Parser.ToBool( Parser.ToString( sy , 6 ) );
							bool cumulative = Parser.ToBool( Parser.ToString( sy , 10 ) );

							#region Chart Initialization
							// Grouped data: cdt carries "key", "x", "y", the date key alias and
							// one column per value alias. The series layout depends on pie or not,
							// date key or not, the selected key in ddl1_value, and the group flag.
							if( qs.Statistics )
							{
								// The filter analyzer exists only when a data list is given. The
								// date condition then reads d1 and d2, which must be non-null
								// whenever the query has a date column.
								FilterAnalyzer fa = ( dl == null ) ? null : new FilterAnalyzer( qs , dl , d1 , d2 , firstCall , user , conn );
								if( fa != null )
								{
									fa.AllowAjax = false;
									if( qs.DateColumnInfo.ID != 0 )
										qs.IncludeDateCondition( d1.Value , d2.Value );
								}
								DataTable cdt;
								try
								{
									// On failure the error goes to lblMessage and the slot is
									// skipped without setting draw, so the next slot is still
									// tried.
									cdt = qs.DataTable( true , cumulative , lblMessage );
								}
								catch( Exception e1 )
								{
									Client.Error( e1 , lblMessage );
									qs.Dispose();
									qs = null;
									continue;
								}

								// ddl1 narrows the data to one key value, and ddl2 picks which
								// visible value column is plotted. Both are read back from the
								// controls on postback and built on the first load.
								if( ddl1 != null && ddl2 != null )
								{
									ddl1.Visible = ( qs.Keys != null && qs.Keys.Count > 0 );

									if( ch.Page.IsPostBack )
									{
										ddl1_value = ddl1.SelectedValue;
										ddl2_value = ddl2.SelectedValue;
									}
									else
									{
										// группированные по key данные 
										if( ddl1_value == " " )
											ddl1_value = "";
										string text = "";
										if( qs.Keys != null )
										{
											foreach( VirtualColumn vc in qs.Keys )
											{
												if( text != "" )
													text = text + " / ";
												text = text + vc.Name;
											}
										}
										// The title joins the key names with " / "; keys Region
										// and City give "Region / City:".
										title.InnerHtml = "<nobr>" + ( text != "" ? text : user.Dictionary[ 152 ] ) + ":";

										if( ddl1.Visible )
										{
											Controls.Fill( title , ddl1 );
											Controls.ddl_Init( ddl1 );
											Controls.ddl_InitResizing( ddl1 , conn.ClientEvents , firstCall );
										}

										// y axis
										int yindex = 0;
										// ddl2 values are positions among non-hidden columns. For
										// columns A, hidden B and C, A gets "0" and C gets "1",
										// matching the count in the loop below.
										foreach ( DataRow dr in qs.VirtualColumns.Rows )
										{
											if( !qs.HideColumn( dr ) )
											{
												ddl2.Items.Add( new ListItem( qs.Name( dr ) , yindex.ToString() ) );
												yindex++;
											}
										}

										Controls.ddl_Init( ddl2 );
										Controls.ddl_InitResizing( ddl2 , conn.ClientEvents , firstCall );
										Controls.ddl_SelectValue( ddl2 , ddl2_value );
									}

									// When no keys are shown, any key filter is cleared.
									if( !ddl1.Visible )
										ddl1_value = "";
								}

								if( qs.DateKey.ColumnInfo.ID != 0 && qs.Keys != null && qs.Keys.Count > 0 && ddl1_value == "" )
								{
									// объединенные по нескольким key данные с датой 
									if( qs.VirtualColumns.Rows.Count > 1 || perspective == 9 || perspective == 10 )
									{
										// Appending the key keeps rows of different keys distinct
										// on X, for example "Jan" becomes "Jan (North)".
										foreach( DataRow dr in cdt.Rows )
											dr[ qs.DateKey.Alias ] = dr[ qs.DateKey.Alias ] + " (" + dr[ "key" ] + ")";
									}
								}

								// Maps the ddl2 index to its column row. key0 stays on the first
								// row (even a hidden one) when the index matches no visible
								// column; idx 1 with A, hidden B and C selects C.
								int idx = Parser.ToInt32( ddl2_value );// selected y axis index

								// valid index count
								int NotHiddenCount = 0;
								DataRow key0 = qs.VirtualColumns.Rows[ 0 ];
								foreach( DataRow vr in qs.VirtualColumns.Rows )
								{
									if( !qs.HideColumn( vr ) )
									{
										if( NotHiddenCount == idx )
											key0 = vr;
										NotHiddenCount++;
									}
								}
								// end of valid index count

								ArrayList keys = ( qs.Keys != null && qs.Keys.Count > 0 ) ? qs.GroupValues( cdt.DefaultView , "key" , false ) : null;
								// keys is null when the query has no grouping keys. ddl1 is
								// rebuilt on every call, and its first item has an empty value,
								// meaning no key filter.
								if( ddl1 != null && ddl1.Visible )
								{
									ddl1.Items.Clear();
									ddl1.Items.Add( new ListItem( "(" + user.Dictionary[ 49 ] + ")" , "" ) );
									foreach( string _key in keys )
										ddl1.Items.Add( _key );
									Controls.ddl_SelectValue( ddl1 , ddl1_value );
								}

								// Pies and doughnuts get a single series. With a date key, X is
								// the date alias and Y the selected column, and ddl2 is shown only
								// when more than one column is visible.
								if( perspective == 9 || perspective == 10 )
								{
									if( qs.DateKey.ColumnInfo.ID != 0 )
									{
										if( ddl2 != null )
											ddl2.Visible = ( NotHiddenCount > 1 );
										if( ddl1_value != "" )
											cdt.DefaultView.RowFilter = "key = " + ParserSql.ToString( ddl1_value );
										InsertSeries( id , ch , CreateSerie( qs.DateKey.Alias , sy , null , font , showlegend , showlabels , false , border3d , ref bar ) , cdt.DefaultView , qs.DateKey.Alias , key0[ "alias" ].ToString() , null , colors , ref ci , usedcolors , ref count , hf );
									}
									else
									{
										if( ddl1_value == "" )
										{
											// Without a key selection, grouped data or data
											// without keys becomes one x/y series. Otherwise key
											// becomes X and the selected column becomes Y, and
											// ddl2 is shown for choosing it.
											if( group || keys == null )
											{
												// одна серия без группировки или группировка отсутствует
												DataView dv = qs.Reverse( cdt.DefaultView );
												InsertSeries( id , ch , CreateSerie( "x" , sy , null , font , showlegend , showlabels , false , border3d , ref bar ) , dv , "x" , "y" , null , colors , ref ci , usedcolors , ref count , hf );
												// The reversed view and its table are disposed once
												// the series is bound.
												dv.Table.Dispose();
												dv.Dispose();
												dv = null;
											}
											else
											{
												if( ddl2 != null )
													ddl2.Visible = true;
												InsertSeries( id , ch , CreateSerie( "key" , sy , null , font , showlegend , showlabels , false , border3d , ref bar ) , cdt.DefaultView , "key" , key0[ "alias" ].ToString() , null , colors , ref ci , usedcolors , ref count , hf );
											}
										}
										else
										{
											cdt.DefaultView.RowFilter = "key = " + ParserSql.ToString( ddl1_value );
											DataView dv = qs.Reverse( cdt.DefaultView );
											InsertSeries( id , ch , CreateSerie( "x" , sy , null , font , showlegend , showlabels , false , border3d , ref bar ) , dv , "x" , "y" , null , colors , ref ci , usedcolors , ref count , hf );
											dv.Table.Dispose();
											dv.Dispose();
											dv = null;
										}
									}
								}
								else
								{
									// Non-pie data with a date key: with one value column and no
									// selected key, each key becomes its own series. Otherwise
									// each visible value column becomes a series over the dates,
									// drawn thicker when that column is cumulative.
									if( qs.DateKey.ColumnInfo.ID != 0 )
									{
										if( ddl1_value != "" )
											cdt.DefaultView.RowFilter = "key = " + ParserSql.ToString( ddl1_value );

										if( qs.Keys != null && qs.Keys.Count > 0 && ddl1_value == "" && qs.VirtualColumns.Rows.Count == 1 )
										{
											foreach( string _key in keys )
											{
												// The filter is reset before each key's series is
												// bound.
												cdt.DefaultView.RowFilter = "key = " + ParserSql.ToString( _key );
												InsertSeries( id , ch , CreateSerie( qs.DateKey.Alias , sy , _key , font , showlegend , showlabels , false , border3d , ref bar ) , cdt.DefaultView , qs.DateKey.Alias , qs.VirtualColumns.Rows[ 0 ][ "alias" ].ToString() , null , colors , ref ci , usedcolors , ref count , hf );
											}
										}
										else
										{
											// каждая серия по дате
											foreach( DataRow vr in qs.VirtualColumns.Rows )
											{
												if( !qs.HideColumn( vr ) )
													InsertSeries( id , ch , CreateSerie( qs.DateKey.Alias , sy , qs.Name( vr ) , font , showlegend , showlabels , ( qs.Cumulative( vr ) != null ) , border3d , ref bar ) , cdt.DefaultView , qs.DateKey.Alias , vr[ "alias" ].ToString() , null , colors , ref ci , usedcolors , ref count , hf );
											}
										}
									}
									else
									{
										if( ddl1_value == "" )
										{
											if( keys == null )
											{
												// одна серия без группировки
												DataView dv = qs.Reverse( cdt.DefaultView );
												InsertSeries( id , ch , CreateSerie( "x" , sy , legend , font , showlegend , showlabels , false , border3d , ref bar ) , dv , "x" , "y" , null , colors , ref ci , usedcolors , ref count , hf );
												dv.Table.Dispose();
												dv.Dispose();
												dv = null;
											}
											else
											{
												if( group )
												{
                                                    // For plain column or bar (6, 7) without an Integer
                                                    // first key, the view is sorted once by the first
                                                    // visible value column, and all series of this slot
                                                    // share that order.
                                                    bool setSort = ( perspective == 6 || perspective == 7 ) && ( qs.Keys == null || qs.Keys.Count < 1 || ( ( VirtualColumn )qs.Keys[ 0 ] ).ColumnInfo.DbType != "Integer" );
													foreach( DataRow vr in qs.VirtualColumns.Rows )
													{
														if( !qs.HideColumn( vr ) )
														{
															if( setSort )
															{
																cdt.DefaultView.Sort = vr[ "alias" ] + " " + qs.SortDirection;
																setSort = false;
															}
															// The slot legend is used only when exactly one
															// value column is visible and field 1 is set;
															// otherwise the column name is used.
															InsertSeries( id , ch , CreateSerie( "key" , sy , ( NotHiddenCount == 1 && Parser.ToString( sy , 1 ) != "" ) ? ( Parser.ToString( sy , 1 ) ) : qs.Name( vr ) , font , showlegend , showlabels , false , border3d , ref bar ) , cdt.DefaultView , "key" , vr[ "alias" ].ToString() , null , colors , ref ci , usedcolors  , ref count , hf );
														}
													}
												}
												else
												{
													// отдельные серии по группировкам
													foreach( string _key in keys )
													{
														cdt.DefaultView.RowFilter = "key = " + ParserSql.ToString( _key );
														DataView dv = qs.Reverse( cdt.DefaultView );
														InsertSeries( id , ch , CreateSerie( "x" , sy , _key , font , showlegend , showlabels , false , border3d , ref bar ) , dv , "x" , "y" , null , colors , ref ci , usedcolors , ref count , hf );
														dv.Table.Dispose();
														dv.Dispose();
														dv = null;
													}
												}
											}
										}
										else
										{
											// группа данных по выбранному key ( ddl1_value )
											cdt.DefaultView.RowFilter = "key = " + ParserSql.ToString( ddl1_value );
											DataView dv = qs.Reverse( cdt.DefaultView );
											InsertSeries( id , ch , CreateSerie( "x" , sy , ddl1_value , font , showlegend , showlabels , false , border3d , ref bar ) , dv , "x" , "y" , null , colors , ref ci , usedcolors , ref count , hf );
											dv.Table.Dispose();
											dv.Dispose();
											dv = null;
										}
									}
								}

								// Filter state is saved after the series are bound, and the filter
								// text is shown when lFilters is given.
								if( fa != null )
								{
									fa.Save( dl , null , conn.ClientEvents , firstCall , cmd );
									if( lFilters != null )
										lFilters.Text = fa.Filters;
								}

								cdt.Dispose();
								cdt = null;
								// A statistics slot always completes the chart, so later slots are
								// not read.
								draw = true;
							}
							#endregion
							#region Simple Chart Initialization
							else
							{
								// A pie or doughnut slot is drawn only if every existing series is
								// a pie or doughnut. Otherwise draw is set, this slot is skipped,
								// and later simple slots are skipped at the same test.
								if( perspective == 9 || perspective == 10 )
								{
									foreach( Dundas.Charting.WebControl.Series se in ch.Series )
									{
										if( se.Type != SeriesChartType.Pie && se.Type != SeriesChartType.Doughnut )
										{
											draw = true;
											break;
										}
									}
								}

								if( draw )
								{
									qs.Dispose();
									qs = null;
									continue;
								}

								// getting column information
								string xdbname = null;
								string ydbname1 = null;
								string ydbname2 = null;
								string xtype = null;
								string y1type = null;
								string y2type = null;
								string xcolumntype = null;
								// Rows with an empty dbname2 are ignored, and string-typed Y
								// columns are skipped. If several rows share a ctype, the last one
								// wins.
								DataTable dt = DefaultColumns.Get( qs , user , conn );

								foreach( DataRow dr in dt.Rows )
								{
									string dbname2 = dr[ "dbname2" ].ToString();
									if( dbname2 == "" )
										continue;
									String type = DbType.GetType( dr[ "type" ].ToString() , dr[ "validation" ].ToString() );
									switch( Parser.ToInt32( dr[ "ctype" ] ) )
									{
										case cX:
											qs.Include( dbname2 , xdbname = dr[ "alias" ].ToString() );
											xtype = type;
											xcolumntype = dr[ "type" ].ToString();
											break;
										case cY1:
											if( type != "String" )
												qs.Include( dbname2 , ydbname1 = dr[ "alias" ].ToString() );
											else// ignore string value for y1 !!!
												continue;
											y1type = type;
											break;
										case cY2:
											if( type != "String" )
												qs.Include( dbname2 , ydbname2 = dr[ "alias" ].ToString() );
											else// ignore string value for y2 !!!
												continue;
											y2type = type;
											break;
									}
								}

								// A slot with no numeric primary Y has nothing to plot and is
								// skipped.
								if( ydbname1 == null )
								{
									dt.Dispose();
									dt = null;
									qs.Dispose();
									qs = null;
									continue;
								}
								// The secondary Y is kept only when its type equals the primary's,
								// so two-value points never mix types.
								if( ydbname2 != null )
								{
									if( y2type != y1type )
										ydbname2 = null;
								}
								#region Complex qs section
								// complex qs
								qs.IncludeIds();
								// The date condition reads the pickers, so d1 and d2 must be
								// non-null for queries with a date column.
								if( qs.DateColumnInfo.ID != 0 )
									qs.IncludeDateCondition( d1.Value , d2.Value );
								DataTable rs;
								try
								{
									// A failing query skips the slot without any message.
									rs = Data.Get_Infinite( qs.GetQuery( 0 , false , qs.DbCondition.ToString() , qs.SortColumnInfo , qs.SortDirection ) , conn );
								}
								catch
								{
									dt.Dispose();
									dt = null;
									qs.Dispose();
									qs = null;
									continue;
								}
								if( qs.Distinct )
									DataSaverSynchro.DistinctEntries( rs );
								// Two-value rows: rows without y1 are removed (j-- rechecks the
								// same index). A missing y2 becomes y1, or y1 plus one day for
								// dates. A date y2 at 00:00 moves to 00:00 of the next day so it
								// spans the whole end day.
								if( ydbname2 != null )
								{// correct null values for secondary series
									for( int j = 0 ; j < rs.Rows.Count ; j++ )
									{
										if( rs.Rows[ j ][ ydbname1 ] == DBNull.Value )
										{// rows without a primary value are removed
											rs.Rows.RemoveAt( j );
											j--;
											continue;
										}
										if( rs.Rows[ j ][ ydbname2 ] == DBNull.Value )
										{
											if( y1type == "Date" )
											{
												DateTime t = ( DateTime )rs.Rows[ j ][ ydbname1 ];
												rs.Rows[ j ][ ydbname2 ] = t.AddDays( 1 );
											}
											else
												rs.Rows[ j ][ ydbname2 ] = rs.Rows[ j ][ ydbname1 ];
										}
										else
										{
											if( y1type == "Date" )
											{
												DateTime t = ( DateTime )rs.Rows[ j ][ ydbname2 ];
												if( t.Hour == 0 && t.Minute == 0 )
													rs.Rows[ j ][ ydbname2 ] = t.AddDays( 1 );
											}
										}
									}
								}
								DataView view = qs.DataView( rs , qs.ViewUserCondition.ToString() , qs.SortColumnInfo , null , qs.SortDirection );
								if( xdbname != null )
								{
									// Unless xauto is set, date X values are formatted into a new
									// text column "x", so they plot as categories rather than as a
									// scaled date axis.
									if( xtype == "Date" && xauto == false )
									{
										view.Table.Columns.Add( "x" );
										foreach( DataRowView dv in view )
											dv[ "x" ] = Parser2.FormatDate( dv[ xdbname ] , false , user );
										xdbname = "x";
										xtype = "String";
									}

									// Choice-type column values are translated for display.
									if( xcolumntype == "ComboBox" || xcolumntype == "ListBox" || xcolumntype == "Radio" || xcolumntype == "CheckBox" )// translating dictionary
									{
										foreach( DataRowView dv in view )
											dv[ xdbname ] = user.Translate( dv[ xdbname ] );
									}
									// In 3D, non-text X values are sorted so the points appear in
									// X order.
									if( e3d && xtype != "String" )
										view.Sort = xdbname;// sorting for 3d
								}
								// Pies pass no legend here, so their legend keeps the point-value
								// text set by CreateSerie.
								Dundas.Charting.WebControl.Series cs = CreateSerie( xdbname , sy , ( perspective == 9 || perspective == 10 ) ? null : legend , font , showlegend , showlabels , false , border3d , ref bar );

								#region x, y1, y2
								if( xdbname != null )
								{
									// For pies, empty X values are replaced: numbers by 0, text by
									// a dictionary word in parentheses, and dates keep DBNull.
									object nullvalue = DBNull.Value;
									switch( xtype )
									{
										case "Integer":
											cs.XValueType = ChartValueTypes.Int;
											nullvalue = 0;
											break;
										case "Double":
											cs.XValueType = ChartValueTypes.Double;
											nullvalue = 0;
											break;
										case "Date":
											cs.XValueType = ChartValueTypes.Date;
											break;
										default:
											cs.XValueType = ChartValueTypes.String;
											nullvalue = "(" + user.Dictionary[ 109 ] + ")";
											break;
									}

									if( perspective == 9 || perspective == 10 )
									{
										foreach( DataRowView dv in view )
										{
											if( dv[ xdbname ].ToString().Length == 0 )
												dv[ xdbname ] = nullvalue;
										}
									}
								}

								// Double and any other non-Integer, non-Date type plot as double.
								switch( y1type )
								{
									case "Integer":
										cs.YValueType = ChartValueTypes.Int;
										break;
									case "Date":
										cs.YValueType = ChartValueTypes.Date;
										break;
									default:
										cs.YValueType = ChartValueTypes.Double;
										break;
								}
								#endregion

								InsertSeries( id , ch , cs , view , xdbname , ydbname1 , ydbname2 , colors , ref ci , usedcolors , ref count , hf );

								// A pie or doughnut ends the chart after this slot.
								if( perspective == 9 || perspective == 10 )
									draw = true;

								view.Dispose();
								view = null;

								rs.Dispose();
								rs = null;

								dt.Dispose();
								dt = null;
								#endregion
							}
							#endregion

							qs.Dispose();
							qs = null;
							if( draw )
								break;
						}
					}
				}
			}

			#region finish
			// If any horizontal bar series exists, every other series is disabled, so only bars
			// are shown.
			if( bar != 0 )
			{
				foreach( Dundas.Charting.WebControl.Series se in ch.Series )
				{
					if( se.Type != SeriesChartType.Bar && se.Type != SeriesChartType.StackedBar )
						se.Enabled = false;
				}
			}

			// 3D is turned on only when at least one row was bound.
			ch.ChartAreas[ 0 ].Area3DStyle.Enable3D = e3d && ( count != 0 );

			if( count != 0 )
			{
				// With the licence flag, points whose single Y is 0 show no value label. Without
				// it, every point with an axis label shows "demo" as its axis label and, when
				// labels are on, as its label.
				if( DravaTor.C.Moduls.Chart.Licence )
				{
					if( showlabels )
					{
						foreach( Dundas.Charting.WebControl.Series s in ch.Series )
						{
							foreach( DataPoint p in s.Points )
							{
								if( p.YValues.Length == 1 && p.YValues[ 0 ] == 0 )
									p.ShowLabelAsValue = false;
							}
						}
					}
				}
				else
				{
					foreach( Dundas.Charting.WebControl.Series s in ch.Series )
					{
						foreach( DataPoint p in s.Points )
						{
							if( p.AxisLabel != "" )
							{
								p.AxisLabel = "demo";
								if( showlabels )
									p.Label = "demo";
							}
						}
					}
				}
			}
			// Auto height for bar charts when height is 50 or less: height is pixels per row (0
			// means 30), multiplied by count, with a floor of 150. Height 0 and 4 rows give 120,
			// raised to 150; height 40 and 10 rows give 400.
			if( bar != 0 && height <= 50 )
			{// auto size
				if( height == 0 )
					height = 30;
				height = height * count;
				if( height < 150 )
					height = 150;
				ch.Height = ( Unit )height;
			}
			#endregion
		}
		#endregion

		/// <summary>
		/// With id 0 every default stays, including Rights.Default. If the cached row is missing,
		/// the fields keep their defaults and id stays 0, but rights are still loaded for the given
		/// id.
		/// </summary>
		public Chart( int id , DbConnection conn )
		{
			if( id == 0 )
				return;

			DataRow dr = ViewFieldInfo.FromCache( id , conn );
			if( dr != null )
			{
				this.id = id;
				system = Parser.ToBool( dr[ "system" ] );
				viewpage = Parser.ToInt32( dr[ "viewpage" ] );
				sortid = Parser.ToInt32( dr[ "sortid" ] );
				name = dr[ "name" ].ToString();
				width = dr[ "width" ].ToString();
				height = dr[ "height" ].ToString();
				palette = dr[ "palette" ].ToString();
				font = dr[ "font" ].ToString();
				size = Parser.ToInt32( dr[ "size" ] );
				alignment = Parser.ToInt32( dr[ "alignment" ] );
				def = dr[ "def" ].ToString();
				query = Parser.ToInt32( dr[ "query" ] );
				query1 = Parser.ToInt32( dr[ "query1" ] );
				query2 = Parser.ToInt32( dr[ "query2" ] );
				query3 = Parser.ToInt32( dr[ "query3" ] );
				enable3d = Parser.ToBool( dr[ "enable3d" ] );
				rightAngleAxes = Parser.ToBool( dr[ "rightangleaxes" ] );
				textType = Parser.ToInt32( dr[ "texttype" ] );
				xauto = Parser.ToBool( dr[ "xauto" ] );
			}
			rights = ViewFieldInfo.LoadRights( id , conn );
		}

		public int ID
		{
			get
			{
				return id;
			}
		}

		/// <summary>
		/// Write-only; the value is read only by Save.
		/// </summary>
		public int ViewPage
		{
			set
			{
				viewpage = value;
			}
		}

		public bool System
		{
			get
			{
				return system;
			}
			set
			{
				system = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public string Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public string Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		public string Palette
		{
			get
			{
				return palette;
			}
			set
			{
				palette = value;
			}
		}

		public string Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
			}
		}

		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public int Alignment
		{
			get
			{
				return alignment;
			}
			set
			{
				alignment = value;
			}
		}

		public string Default
		{
			get
			{
				return def;
			}
			set
			{
				def = value;
			}
		}

		public int Query
		{
			get
			{
				return query;
			}
			set
			{
				query = value;
			}
		}

		public int Query1
		{
			get
			{
				return query1;
			}
			set
			{
				query1 = value;
			}
		}

		public int Query2
		{
			get
			{
				return query2;
			}
			set
			{
				query2 = value;
			}
		}

		public int Query3
		{
			get
			{
				return query3;
			}
			set
			{
				query3 = value;
			}
		}

		public bool Enable3D
		{
			get
			{
				return enable3d;
			}
			set
			{
				enable3d = value;
			}
		}

		public bool RightAngleAxes
		{
			get
			{
				return rightAngleAxes;
			}
			set
			{
				rightAngleAxes = value;
			}
		}

		/// <summary>
		/// Stored as textType in the "texttype" column.
		/// </summary>
		public int Perspective
		{
			get
			{
				return textType;
			}
			set
			{
				textType = value;
			}
		}

		public bool XAuto
		{
			get
			{
				return xauto;
			}
			set
			{
				xauto = value;
			}
		}

		/// <summary>
		/// Save writes this list after the row, under the id returned for that row.
		/// </summary>
		public ArrayList Rights
		{
			get
			{
				return rights;
			}
			set
			{
				rights = value;
			}
		}

		/// <summary>
		/// Writes every setting to "sviewfields" with type "Chart". Empty width or height is stored
		/// as DB null, and booleans are stored as their ToString text. id takes the value Execute
		/// returns, and the rights are then saved under that id.
		/// </summary>
		public int Save( DbCommand cmd )
		{
			DataSaver ds = new DataSaver( "sviewfields" , id , cmd );
			ds.Add( "system" , system.ToString() );
			ds.Add( "viewpage" , viewpage );
			ds.Add( "sortid" , sortid );
			ds.Add( "type" , "Chart" );
			ds.Add( "name" , name );
			if( width == "" )
				ds.Add( "width" , DBNull.Value );
			else
				ds.Add( "width" , width );
			if( height == "" )
				ds.Add( "height" , DBNull.Value );
			else
				ds.Add( "height" , height );
			ds.Add( "palette" , palette );
			ds.Add( "font" , font );
			ds.Add( "size" , size );
			ds.Add( "alignment" , alignment );
			ds.Add( "def" , def );
			ds.Add( "query" , query );
			ds.Add( "query1" , query1 );
			ds.Add( "query2" , query2 );
			ds.Add( "query3" , query3 );
			ds.Add( "enable3d" , enable3d.ToString() );
			ds.Add( "rightangleaxes" , rightAngleAxes.ToString() );
			ds.Add( "texttype" , textType );
			ds.Add( "xauto" , xauto.ToString() );
			id = ds.Execute();
			DravaTor.C.Rights.Save_ViewField( id , rights , cmd );
			return id;
		}
	}
}
