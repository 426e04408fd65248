/*
 * Lays out one form for an ASP.NET page, working from a DataTable of field definitions with one
 * row per field, addressed by position i. A constructor loads the rows, and Init adds helper
 * columns and fonts. AnalyzeLayout then works out the label column width max[0] and the field
 * column width max[1], and stores running widths on each row for fields that snap onto the row
 * before. InitControls loads one user control per row with ID "C"+i, and FillControls and GetValue
 * reach those controls again through that ID. SaveControl records client IDs, which
 * ReplaceVariables and jsSubmit later turn into script, so those two must run after the controls
 * are registered. SetupSnap carries the width and type of the last visible row from one call to
 * the next, so it has to be called in row order.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C.Moduls;

namespace DravaTor.C {
	/// <summary>
	/// Holds the state for one rendering of a form: the field rows, the widths worked out for
	/// layout, and the client-side ID lists built while controls are created. The controls receive
	/// this object and read their settings through the per-row accessors.
	/// </summary>
	public class ExtendedColumnInfo {
		internal DbConnection conn;
		internal User user;
		internal int form = 0, nid = 0, control_index = 0;
		/// <summary>
		/// One row per field. Every accessor indexes it by position, so Add appends with index
		/// Count-1 and InsertAt shifts the index of every later row.
		/// </summary>
		internal DataTable columns;
		/// <summary>The columns as rows of a view, in the order of the table (i as for DbName(i)).</summary>
		internal DataView view { get { return columns.DefaultView; } }
		/// <summary>
		/// Kept only so Dispose can release the tables behind the two hashtables.
		/// </summary>
		private  DataTable users_vf_table, users_vfc_table;
		/// <summary>
		/// Filled only by InitControls, and only when some row is a DataGrid, Calendar, TimeTable
		/// or Map. Otherwise both stay null. users_vf is keyed by "query" and users_vfc by "query"
		/// and "ctype".
		/// </summary>
		internal Hashtable users_vf, users_vfc;
		/// <summary>
		/// autosums holds the DbName of each AutoSum row, or null if there are none. assignments
		/// holds the column ids that have a picker assignment. columns2 entries are object arrays
		/// of "C"+i, dbname, type, control client ID, table client ID and name client ID.
		/// tablesinjs holds the "C"+i of rows whose table a script references.
		/// </summary>
		internal ArrayList autosums, assignments, columns2, tablesinjs;
		/// <summary>
		/// IDs collects "id:clientid:code" segments separated by ';'. Tables, controls and
		/// rblcontrols collect quoted, comma-separated client IDs that are pasted into JavaScript
		/// array literals.
		/// </summary>
		internal StringBuilder IDs = new StringBuilder(), Tables = new StringBuilder(), controls = new StringBuilder(), rblcontrols = new StringBuilder(), relativecontrols = new StringBuilder();
		/// <summary>
		/// Set by SaveControl: it holds the table client ID when the last saved row was a Space,
		/// and is empty otherwise.
		/// </summary>
		internal string LastSpace_ClientID = "";
		/// <summary>
		/// max[0] is the label column width and starts at 120. max[1] is the widest field or snap
		/// group, starts at 0, and is forced to 8 if AnalyzeLayout finds nothing.
		/// </summary>
		internal int[] max = new int[] {120, 0};
		internal Moduls.CSS css;
		internal DataSaverSynchro ds;
		/// <summary>
		/// Raised by SetupButton for each visible button, so buttons get consecutive tab indexes in
		/// row order.
		/// </summary>
		internal short TabIndex = 1;
		internal string ListOfControls;
		internal string FontFamily, FontSize;
		/// <summary>
		/// adminmode and usermode are always opposites. InfoColumn is set by AnalyzeLayout when
		/// some visible row has help. multipleAssignment blanks the event handlers and leaves out
		/// pickers and buttons. rtb turns true once any RichTextBox row is seen.
		/// </summary>
		internal bool adminmode, usermode, InfoColumn, multipleAssignment, rtb;
		/// <summary>
		/// Must be assigned before ReplaceVariables meets jsMeasureWorkDays in script mode, because
		/// that branch reads and writes its Text.
		/// </summary>
		internal Literal jsholidays;

		private TextAnalyzer ta;
		private Font regular, bold, serif;
		/// <summary>
		/// Width and type of the last visible row handled by SetupSnap. They link each call to the
		/// one before, so SetupSnap depends on rows being handled in order.
		/// </summary>
		private int prevrealwidth = 0;
		private string prevtype = null;
		/// <summary>
		/// Tab counts the tabs opened by StartTab. FillControls resets it, so tab element ids start
		/// again from 0 on each fill.
		/// </summary>
		internal int Tab = 0, CTIndex = 0;
		internal Table HeaderTable;
		internal HtmlInputHidden hfTab;
		/// <summary>
		/// True between StartTab and FinishTab. StartTab uses it to close the previous tab first,
		/// and SetupFirst uses it to mark cells inside a tab.
		/// </summary>
		internal bool OpenTab = false;
		internal Literal jstab;

		/// <summary>
		/// Loads the rows for a form, replaces ListOfControls with the ids of the rows actually
		/// loaded, and runs Init before anything that uses the added columns or the fonts.
		/// Assignments are loaded before AnalyzeLayout because RealWidth adds 24px for each column
		/// listed there.
		/// </summary>
		public ExtendedColumnInfo(int form, bool onlyDB, bool includeInvisible, bool useRights, bool analyzeLayout, string ListOfControls, User user, DbConnection conn) {
			this.form = form;
			this.conn = conn;
			this.user = user;
			columns = ColumnInfo.Get(form, onlyDB, includeInvisible, useRights, ListOfControls, user, conn);
			this.ListOfControls = Rights.Ids(columns, "id");
			Init(analyzeLayout);
			
			// Collects the AutoSum columns by db name. The list stays null when the form has none.
			for (int i = 0; i < Count; i++) {
				if(Type(i) == "AutoSum") {
					if (autosums == null) autosums = new ArrayList();
					autosums.Add(this.DbName(i));
				}
			}
			
			if (analyzeLayout) {
				// Takes the assignment ids from the cache when the cache is enabled for
				// sassignments; otherwise queries the ids of all assigned columns on this form.
				assignments = Cache.UseCache("sassignments", 0, conn) ? Assignments.FromCache(conn) : Rights.Ids("SELECT sassignments.columnid AS id FROM sassignments JOIN scolumns ON sassignments.columnid = scolumns.id WHERE scolumns.form = " + form, conn);
				AnalyzeLayout();
			}
		}

		/// <summary>
		/// Loads a single column row by id and forces hidden to false so that row renders.
		/// Init(true) creates the fonts but AnalyzeLayout is not run, so assignments stays null and
		/// the total-width columns stay empty. If the id matches no row, Count is 0.
		/// </summary>
		public ExtendedColumnInfo(int column, User user, DbConnection conn) {
			this.conn = conn;
			this.user = user;
			columns = Data.Get("SELECT * FROM scolumns WHERE id = " + column, conn);
			Dictionary.TranslateNames2(columns, user.Language);
			if (columns.Rows.Count != 0) columns.Rows[0]["hidden"] = false.ToString();
			Init(true);
		}

		/// <summary>
		/// Releases the tables, fonts and analyzer. The fonts exist only when Init ran with
		/// analyzeLayout, so they are disposed only when ta is set. After this call columns is null
		/// and every accessor fails.
		/// </summary>
		public void Dispose() {
			columns.Dispose();
			columns = null;
			if (users_vf_table != null) {
				users_vf_table.Dispose();
				users_vf_table = null;
			}
			if (users_vfc_table != null) {
				users_vfc_table.Dispose();
				users_vfc_table = null;
			}
			if (ta != null) {
				regular.Dispose();
				regular = null;
				bold.Dispose();
				bold = null;
				serif.Dispose();
				serif = null;
				ta.Dispose();
				ta = null;
			}
		}

		/// <summary>
		/// Works out the admin or user mode and adds the helper columns that Add, AnalyzeLayout and
		/// ExternalPicker expect. This must run before any of them.
		/// </summary>
		private void Init(bool analyzeLayout) {
			adminmode = user.AdministratorRights && !user.Preview;
			usermode = !adminmode;
			columns.Columns.Add("externalpicker", typeof(bool));
			columns.Columns.Add("totalrealwidth", typeof(int));
			columns.Columns.Add("totalrealwidthbutton", typeof(int));
			columns.Columns.Add("totalwidth", typeof(int));
			// Fonts are created only for layout analysis. Without them RealWidth and AnalyzeWidth
			// cannot measure text.
			if (analyzeLayout) {
				ta = new TextAnalyzer();
				FontFamily = CSS.FontFamily(conn);
				// Keeps only the first family of a CSS font list, for example "Tahoma, Arial"
				// becomes "Tahoma".
				int pos = FontFamily.IndexOf(',');
				if (pos != -1) FontFamily = FontFamily.Substring(0, pos);
				// FontSize keeps the CSS string, while fontsize holds the number used for the
				// fonts and for the width rule below.
				int fontsize = CSS.FontSize2(FontSize = CSS.FontSize(conn));
				// For example, a font size of 13 raises max[0] from 120 to 120 + 3 * 20 = 180.
				if (fontsize >= 11) max[0] += (fontsize - 10) * 20;	// Při zvětšení pisma z 10 na 11 bude šířka o 20 větší
				regular = new Font(FontFamily, fontsize, GraphicsUnit.Pixel);
				bold = new Font(FontFamily, fontsize, FontStyle.Bold, GraphicsUnit.Pixel);
				serif = new Font("Microsoft Sans Serif", 11, GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Each overload appends the row built by the argument's Row(columns), so the new field
		/// gets index Count-1 and already has the helper columns added by Init.
		/// </summary>
		internal void Add(DravaTor.C.Columns.TextBox c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.RichTextBox c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.ComboBox c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.Radio c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.CheckBox c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.Title c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.JavaScript c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.Space c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.Button c) {
			columns.Rows.Add(c.Row(columns));
		}

		internal void Add(DravaTor.C.Columns.Attachment c) {
			columns.Rows.Add(c.Row(columns));
		}

		/// <summary>
		/// Inserting moves every later row down one index. realwidth and the total-width values
		/// already stored stay with their rows, but any index or "C"+i ID taken earlier now points
		/// elsewhere.
		/// </summary>
		internal void InsertAt(DravaTor.C.Columns.Title c, int pos) {
			columns.Rows.InsertAt(c.Row(columns), pos);
		}

		/// <summary>
		/// True when the info column is on, unless the row is a Space just before a grid, a Space
		/// or help-less Button just after a grid, or a help-less Button after a Space after a grid.
		/// For rows DataGrid, Space, Button, indexes 1 and 2 give false. Negative indexes fail
		/// every exclusion and return InfoColumn itself.
		/// </summary>
		public bool InfoColumn2(int i) {
			return InfoColumn && !(i >= 0 && i != Count - 1 && Type(i) == "Space" && (Type(i + 1) == "DataGrid" || Type(i + 1) == "LiteDataGrid")) && !(i > 0 && (Type(i) == "Space" || Type(i) == "Button" && !ContainsHelp(i)) && (Type(i - 1) == "DataGrid" || Type(i - 1) == "LiteDataGrid")) && !(i > 1 && Type(i) == "Button" && !ContainsHelp(i) && Type(i - 1) == "Space" && (Type(i - 2) == "DataGrid" || Type(i - 2) == "LiteDataGrid"));
		}

		/// <summary>
		/// Rows that take part in width calculation: anything with a db name, plus the input types
		/// listed. Titles, spaces, grids and script rows without a db name do not.
		/// </summary>
		private bool CalculateWidth(int i) {
			return DbName(i).Length != 0 || Type(i) == "TextBox" || Type(i) == "TextArea" || Type(i) == "RichTextBox" || Type(i) == "ComboBox" || Type(i) == "ListBox" || Type(i) == "MultiListBox" || Type(i) == "Radio" || Type(i) == "CheckBox" || Type(i) == "ForeignKey" || Type(i) == "File" || Type(i) == "Image" || Type(i) == "DatePicker" || Type(i) == "AutoSum" || Type(i) == "Attachment";
		}

		/// <summary>
		/// Returns the pixel width a field occupies. A Button is width + 5, plus a 1px separator
		/// unless prevtype is null or "Button", and is not cached. Other rows are cached in the
		/// realwidth column. For example, an editable TextBox of width 100 with Date validation
		/// gives 100 + 24 + 8 = 132.
		/// </summary>
		private int RealWidth(int i, string prevtype) {
			if(Type(i) == "Button") return (prevtype == null || prevtype == "Button" ? 0 : 1) + Width(i) + 5;
			if (!CalculateWidth(i)) return 0;
			// The realwidth column is added lazily on the first call, so on that call there is no
			// cached value to return. Rows not yet measured hold DBNull and fall through to the
			// calculation.
			if (!columns.Columns.Contains("realwidth")) columns.Columns.Add("realwidth", typeof(int));
			else if (columns.Rows[i]["realwidth"] != DBNull.Value) return (int) columns.Rows[i]["realwidth"];

			int width = Width(i), size;
			string s;
			switch (Type(i)) {
				case "TextBox":
					// Date and color icons are added only when the textbox has an explicit width.
					if (Width(i) > 0) {
						if (Validation(i) == "Date" && !ReadOnly(i)) width += 24;
						if (ColorPicker(i)) width += 24;
					}
					break;
				case "MultiListBox":
					width += 24;
					break;
				case "CheckBox":
					width = 20;
					break;
				case "File":
				case "Image":
					width = 200;
					break;
				case "DatePicker":
					// The DatePicker ignores the row width: its base width and the optional "now"
					// button width are parsed from user.Dictionary entries, plus 70 for a time
					// part.
					width = Parser.ToInt32(user.Dictionary[238]);
					if (Time(i)) {
						width += 70;
						if (ButtonNow(i)) width += 5 + Parser.ToInt32(user.Dictionary[239]);
					}
					break;
			}
			// A currency or number symbol adds width3 when that is set. Otherwise it adds 24 when
			// help is hidden, or else the width measured for the symbol text without tags.
			if (Validation(i) == "Double" || Validation(i) == "Currency" || Type(i) == "AutoSum") {
				if (Symbol(i) != "") width += Width3(i) != 0 ? Width3(i) : HideHelp(i) ? 24 : ta.Width(" " + Html.RemoveTags(Symbol(i)), regular);
			}
			// Adds 24px for the picker icon when an external picker is set or the column has an
			// assignment. This is skipped under multipleAssignment, where SetupPicker also hides
			// the picker.
			if (!multipleAssignment) if (ExternalPicker(i) || assignments != null && assignments.Contains(ID(i))) width += 24;
			if (!multipleAssignment && ButtonTitle(i).Length != 0) {
				s = user.Translate(ButtonTitle(i));
				// Without an explicit button width: 16 + text width + 20 per space, so a two-word
				// title adds 16 + width + 20. An explicit width above 1 adds 4 + size, and 0 or 1
				// adds nothing, in line with SetupButton hiding such buttons.
				if (ButtonWidth(i).Length == 0) width += 16 + ta.Width(s, serif) + (s.Split(' ').Length - 1) * 20;
				else if ((size = Parser.ToInt32(ButtonWidth(i))) > 1) width += 4 + size;
			}
			// Every measured field gets 8px of padding before the result is cached.
			width += 8;
			columns.Rows[i]["realwidth"] = width;
			return width;
		}

		/// <summary>
		/// These three read values written by AnalyzeLayout. Before it runs they hold DBNull, and
		/// the int cast throws.
		/// </summary>
		private int TotalRealWidth(int i) {
			return (int) columns.Rows[i]["totalrealwidth"];
		}

		private int TotalRealWidth_Button(int i) {
			return (int) columns.Rows[i]["totalrealwidthbutton"];
		}

		private int TotalWidth(int i) {
			return (int) columns.Rows[i]["totalwidth"];
		}

		/// <summary>
		/// The first pass turns on the info column if any row has help, or is a TextArea whose
		/// default contains #treepicker#, and does not hide its help.
		/// </summary>
		public void AnalyzeLayout() {
			for (int i = 0; i < Count; i++) {
				if (ContainsHelp(i) || Type(i) == "TextArea" && Default(i).ToLower().IndexOf("#treepicker#") != -1) {
					if (!HideHelp(i)) {
						InfoColumn = true;
						break;
					}
				}
			}
			// Running widths of the current snap group. They reset at each row that does not snap
			// and are written to every row, so a row's values show the group total up to that row.
			int totalrealwidth = 0, totalrealwidthbutton = 0, totalwidth = 0, wt;
			string prevtype = null;
			for (int i = 0; i < Count; i++) {
				if (!rtb && Type(i) == "RichTextBox") rtb = true;
				bool calculatewidth = CalculateWidth(i);
				bool snap = ValidSnap(i);
				bool hidden = HiddenControl(i);
				if (!hidden) {
					// A row that does not snap starts a new group. A Button starts a button-only
					// total, for example width 80 after a TextBox gives 1 + 80 + 5 - 1 = 85; a
					// measured field starts the field total.
					if (!snap) {
						if (Type(i) == "Button") {
							totalrealwidth = 0;
							totalrealwidthbutton = RealWidth(i, prevtype) - 1;
							totalwidth = 0;
						} else if (calculatewidth) {
							totalrealwidth = RealWidth(i, null);
							totalrealwidthbutton = 0;
							totalwidth = Width(i);
						} else {
							totalrealwidth = 0;
							totalrealwidthbutton = 0;
							totalwidth = 0;
						}
					} else {
						if (Type(i) == "Button") {
							// A snapped button joins the field total when the previous row has
							// one. Otherwise it extends the button-only total.
							if (TotalRealWidth(i - 1) != 0) {
								totalrealwidth += RealWidth(i, prevtype);
								totalwidth += Width(i);
							} else totalrealwidthbutton += RealWidth(i, prevtype);
						} else if (calculatewidth) {
							// After a button, padding plus width is added to both totals, so
							// buttons and fields stay in one group width.
							if (prevtype == "Button") {
								wt = Padding(i) + RealWidth(i, null);
								totalrealwidth += wt;
								totalrealwidthbutton += wt;
								totalwidth += Padding(i) + Width(i);
							} else {
								// Padding is measured from the start of the previous field, so the
								// previous width is replaced. A previous width of 132, padding 150
								// and width 100 give 132 - 132 + 150 + 100 = 250.
								totalrealwidth += -RealWidth(i - 1, null) + Padding(i) + RealWidth(i, null);
								totalwidth += -Width(i - 1) + Padding(i) + Width(i);
							}
						}
					}
					// prevtype follows visible rows only, so hidden rows do not break button
					// chains.
					prevtype = Type(i);
				}
				// In user mode max[1] also grows to the widest snap group.
				if (usermode && totalrealwidth > max[1]) max[1] = totalrealwidth;
				if (!usermode || !hidden) {
					// Label widths are measured for labelled rows: snapped fields only in admin
					// mode, and script rows only for admins.
					if (calculatewidth && (adminmode || !snap) || adminmode && Type(i) == "JavaScript") {
						// Checkboxes that toggle display through chb_Display are left out of the
						// label measurement.
						if (!(Type(i) == "CheckBox" && OnClick(i).IndexOf("chb_Display(") != -1))
							AnalyzeWidth(NamePrefix(i, Type(i)) + Name(i), Type(i), RealWidth(i, null), SnapToPrevious(i));
					} else if (Type(i) == "Button")
						if (adminmode || !snap && !SnapToPrevious_NextControl(i)) if ((wt = RealWidth(i, null) + 4) > max[1]) max[1] = wt;	// Pøidávám èíslo 4, aby tlaèítka vypadala lépe od sebe odsazena
				}
				// Stores the running totals on the row for SetupSnap and SetupFirst, which read
				// them later by index.
				columns.Rows[i]["totalrealwidth"] = totalrealwidth;
				columns.Rows[i]["totalrealwidthbutton"] = totalrealwidthbutton;
				columns.Rows[i]["totalwidth"] = totalwidth;
			}
			// Keeps the field column at least 8px when nothing was measured.
			if (max[1] == 0) max[1] = 8;
		}

		/// <summary>
		/// Label width is 14 + the width of name in the bold font + 4, and raises max[0] when
		/// larger. realwidth raises max[1] in the same way.
		/// </summary>
		public void AnalyzeWidth(string name, string type, int realwidth, bool snaptoprevious) {
			// 14 pixelù od zaèátku názvu anebo od šíøky pole, ikonu pro malý popisek a 4 pixely mezera po ní
			int width = 14 + ta.Width(name, bold) + 4;

			// Jeden malý popisek znamená aditivnì 20 pixelù
			switch (type) {
				case "TextBox":
					// These names get a help icon from SetupFirst, so 20px is reserved for it.
					if (name == "IČ" || name == "IČO" || name == "IP" || name.StartsWith("IP ") || name == "Najít na mapě")
						width += 20;
					break;
			}
			// Matches the 14px snap icon that SetupFirst shows to admins on snapped rows.
			if (adminmode) if (snaptoprevious) width += 14;
			if (width > max[0]) max[0] = width;
			if (realwidth > max[1]) max[1] = realwidth;
		}

		/// <summary>
		/// Records a table client ID in Tables. It also remembers whether the last saved row was a
		/// Space; i = -1, used for the toolbar, leaves that unchanged.
		/// </summary>
		public void SaveControl(int i, string Table_ClientID) {
			if (i >= 0) LastSpace_ClientID = Type(i) == "Space" ? Table_ClientID : "";
			if (Table_ClientID != null) {
				if (Tables.Length != 0) Tables.Append(", ");
				Tables.Append("'" + Table_ClientID + "'");
			}
		}

		/// <summary>
		/// Registers a row's control. It adds the columns2 entry that ReplaceVariables searches,
		/// adds an "id:clientid:code" segment to IDs (for example "42:box1:tb"), and appends the
		/// control ID to controls. Types missing from the switch leave the code empty, as in
		/// "42:box1:".
		/// </summary>
		public void SaveControl(int i, string Control_ClientID, string Table_ClientID, string Name_ClientID) {
			if(columns2 == null) columns2 = new ArrayList();
			columns2.Add(new object[] {"C" + i, this.DbName(i), Type(i), Control_ClientID, Table_ClientID == null ? "" : Table_ClientID, Name_ClientID == null ? "" : Name_ClientID});
			if (IDs.Length != 0) IDs.Append(";");
			IDs.Append(ID(i));
			IDs.Append(":");
			IDs.Append(Control_ClientID);
			IDs.Append(":");
			switch (Type(i)) {
				case "TextBox":
					IDs.Append("tb");
					break;
				case "TextArea":
					IDs.Append("ta");
					break;
				case "RichTextBox":
					IDs.Append("rtb");
					break;
				case "ComboBox":
					IDs.Append("cb");
					break;
				case "ListBox":
					IDs.Append("lb");
					break;
				case "MultiListBox":
					IDs.Append("mlb");
					break;
				case "Radio":
					IDs.Append("rbl");
					break;
				case "CheckBox":
					IDs.Append("chb");
					break;
				case "ForeignKey":
					IDs.Append("fk");
					break;
				case "File":
					IDs.Append("f");
					break;
				case "Image":
					IDs.Append("i");
					break;
				case "DatePicker":
					IDs.Append("dp");
					break;
				case "AutoSum":
					IDs.Append("a");
					break;
			}
			if (controls.Length != 0) controls.Append(", ");
			controls.Append("'");
			controls.Append(Control_ClientID);
			controls.Append("'");
			// Date textboxes with a time part add a second client ID with the suffix "2".
			if (Type(i) == "TextBox" && Validation(i) == "Date" && Time(i)) {
				controls.Append(", '");
				controls.Append(Control_ClientID);
				controls.Append("2'");
			} else if (Type(i) == "Radio") {
				if (rblcontrols.Length != 0) rblcontrols.Append(", ");
				rblcontrols.Append("'");
				rblcontrols.Append(Control_ClientID);
				rblcontrols.Append("'");
			}
			SaveControl(i, Table_ClientID);
		}

		/// <summary>
		/// Loads and sets up one user control per row. The query ids of grids, calendars, time
		/// tables and maps are gathered first so their user settings load in one query each.
		/// </summary>
		public void InitControls(Page page, PlaceHolder ph, HtmlTable ToolbarTable, PlaceHolder ph2) {
			string Dots2Root = global::System.Config.Dots2Root;
			StringBuilder sb = new StringBuilder();
			int i;
			string type;
			for (i = 0; i < Count; i++) {
				type = Type(i);
				if (type == "DataGrid" || type == "Calendar" || type == "TimeTable" || type == "Map") {
					if (sb.Length != 0) sb.Append(", ");
					sb.Append(Query(i));
				}
			}
			if (sb.Length != 0) {
				// One query id is compared with "=", several with IN, for example "query IN (5,
				// 9)".
				users_vf = Data.Hashtable(users_vf_table = Data.Get("SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND query" + (sb.ToString().IndexOf(',') == -1 ? " = " + sb : " IN (" + sb + ")"), conn), "query");
				users_vfc = Data.Hashtable(users_vfc_table = ColumnInfo.Columns(sb.ToString(), user, conn), "query", "ctype");
			}
			for (i = 0; i < Count; i++) {
				type = Type(i);
				// A QueryBuilder is built for grids only. It is needed before loading, because a
				// DataGrid with statistics uses the "_DataGrid2" control.
				QueryBuilder q = type == "DataGrid" || type == "LiteDataGrid" ? new QueryBuilder(Query(i), this, user, conn, false) : null;
				// The control file is Dots2Root + "_" + type + ".ascx", for example
				// "_TextBox.ascx".
				Control c = page.LoadControl(Dots2Root + "_" + type + (type == "DataGrid" && q.Statistics ? "2" : "") + ".ascx");
				// The ID "C"+i is what FindControl looks up later. History controls go into the
				// second placeholder.
				c.ID = "C" + i;
				(type == "History" ? ph2 : ph).Controls.Add(c);
				// Types with no case here, such as Title, HTML and RichText, are loaded but get no
				// InitControl call.
				switch (type) {
					case "TextBox":
						((_TextBox) c).InitControl(this, i);
						break;
					case "TextArea":
						((_TextArea) c).InitControl(this, i);
						break;
					case "RichTextBox":
						((_RichTextBox) c).InitControl(this, i);
						break;
					case "ComboBox":
						((_ComboBox) c).InitControl(this, i);
						break;
					case "ListBox":
						((_ListBox) c).InitControl(this, i);
						break;
					case "MultiListBox":
						((_MultiListBox) c).InitControl(this, i);
						break;
					case "Radio":
						((_Radio) c).InitControl(this, i);
						break;
					case "CheckBox":
						((_CheckBox) c).InitControl(this, i);
						break;
					case "ForeignKey":
						((_ForeignKey) c).InitControl(this, i);
						break;
					case "File":
						((_File) c).InitControl(this, i);
						break;
					case "Image":
						((_Image) c).InitControl(this, i);
						break;
					case "DatePicker":
						((_DatePicker) c).InitControl(this, i);
						break;
					case "AutoSum":
						((_AutoSum) c).InitControl(this, i);
						break;
					case "History":
						((_History) c).InitControl(this, i);
						break;
					case "Tab":
						((_Tab) c).InitControl(this, i);
						break;
					case "DataGrid":
						if (c is _DataGrid) ((_DataGrid) c).InitControl(q, this, i); else ((_DataGrid2) c).InitControl(q, this, i);
						break;
					case "LiteDataGrid":
						((_LiteDataGrid) c).InitControl(q, this, i);
						break;
					case "Calendar":
						((_Calendar) c).InitControl(this, i);
						break;
					case "TimeTable":
						((_TimeTable) c).InitControl(this, i);
						break;
					case "Map":
						((_Map) c).InitControl(this, i);
						break;
					case "Button":
						((_Button) c).InitControl(this, i);
						break;
					case "JavaScript":
						((_JavaScript) c).InitControl(this, i);
						break;
					case "Space":
						((_Space) c).InitControl(this, i);
						break;
					case "Attachment":
						((_Attachment) c).InitControl(this, i);
						break;
				}
			}
			// The toolbar table is registered with i = -1, so it joins Tables without touching
			// LastSpace_ClientID.
			if (ToolbarTable != null) SaveControl(-1, ToolbarTable.ClientID);
		}

		/// <summary>
		/// Writes the client submit handler. It embeds the controls and rblcontrols lists, so it
		/// must run after all SaveControl calls. Non-admins are stopped while docerror is set.
		/// Otherwise disabled controls are re-enabled so their values post, and a wait message is
		/// shown.
		/// </summary>
		public void jsSubmit(StringBuilder sb) {
			sb.Append("function jsSubmit(e) { ");
			if (!user.AdministratorRights) {
				sb.Append("if (docerror) { ");
				sb.Append(Client.Alert(user.Join(" ", user.Dictionary[721], user.Dictionary[174])));
				sb.Append(" returnValue2(e); return false; } ");
			}
			// If an earlier handler already cancelled the event, the handler returns true without
			// changing anything.
			sb.Append("if (e.returnValue != null && !e.returnValue) return true; var array = new Array(");
			sb.Append(controls);
			sb.Append("); for (var i = 0; i < array.length; i++) try { el(array[i]).disabled = false; } catch (e) {}");
			if (rblcontrols.Length != 0) {
				sb.Append(" array = new Array(");
				sb.Append(rblcontrols);
				sb.Append("); for (var i = 0; i < array.length; i++) try { rbl_Enable(el(array[i])); } catch (e) {}");
			}
			sb.Append(" jsWait(null, '");
			sb.Append(Client.Text(user.Dictionary[734]));
			sb.Append("'); return true; } attachEvent2(document.forms[0], 'submit', jsSubmit);");
		}

		/// <summary>
		/// Relies on the "C"+i IDs given in InitControls. It returns null when the page has no such
		/// control.
		/// </summary>
		public Control FindControl(Page page, int i) {
			return page.FindControl("C" + i);
		}

		/// <summary>
		/// Fills each row's control. For Button it passes the record id, and some types ignore
		/// enabled.
		/// </summary>
		public void FillControls(Page page, int id, bool enabled) {
			Tab = 0;
			int i;
			Control c;
			for (i = 0; i < Count; i++) {
				c = FindControl(page, i);
				switch (Type(i)) {
					case "TextBox":
						((_TextBox) c).FillControl(this, i, enabled);
						break;
					case "TextArea":
						((_TextArea) c).FillControl(this, i, enabled);
						break;
					case "RichTextBox":
						((_RichTextBox) c).FillControl(this, i, enabled);
						break;
					case "ComboBox":
						((_ComboBox) c).FillControl(this, i, enabled);
						break;
					case "ListBox":
						((_ListBox) c).FillControl(this, i, enabled);
						break;
					case "MultiListBox":
						((_MultiListBox) c).FillControl(this, i, enabled);
						break;
					case "Radio":
						((_Radio) c).FillControl(this, i, enabled);
						break;
					case "CheckBox":
						((_CheckBox) c).FillControl(this, i, enabled);
						break;
					case "ForeignKey":
						((_ForeignKey) c).FillControl(this, i, enabled);
						break;
					case "File":
						((_File) c).FillControl(this, i, enabled);
						break;
					case "Image":
						((_Image) c).FillControl(this, i, enabled);
						break;
					case "DatePicker":
						((_DatePicker) c).FillControl(this, i, enabled);
						break;
					case "AutoSum":
						((_AutoSum) c).FillControl(this, i);
						break;
					case "History":
						((_History) c).FillControl(this, i);
						break;
					case "Title":
						((_Title) c).FillControl(this, i);
						break;
					case "Tab":
						((_Tab) c).FillControl(this, i);
						break;
					case "RichText":
						((_RichText) c).FillControl(this, i);
						break;
					case "DataGrid":
						if (c is _DataGrid) ((_DataGrid) c).FillControl(this, i); else ((_DataGrid2) c).FillControl(this, i);
						break;
					case "LiteDataGrid":
						((_LiteDataGrid) c).FillControl(this, i);
						break;
					case "Calendar":
						((_Calendar) c).FillControl(this, i);
						break;
					case "TimeTable":
						((_TimeTable) c).FillControl(this, i);
						break;
					case "Map":
						((_Map) c).FillControl(this, i);
						break;
					case "Button":
						((_Button) c).FillControl(this, i, id);
						break;
					case "HTML":
						((_HTML) c).FillControl(this, i);
						break;
					case "JavaScript":
						((_JavaScript) c).FillControl(this, i);
						break;
					case "Space":
						((_Space) c).FillControl(this, i);
						break;
					case "Attachment":
						((_Attachment) c).FillControl(this, i);
						break;
				}
			}
			// In user mode, each Space not first or last whose default is not true is removed
			// visually. The nearest visible input rows above it, back to the start of their snap
			// group, get a 17px bottom margin instead.
			if (usermode) {
				HtmlTable Table1;
				HtmlTable Table2;
				Control _c;
				_DataGrid dg;
				for (i = 1; i < Count - 1; i++) {
					if (Type(i) == "Space" && !Parser.ToBool(Default(i))) {
						for (int i2 = i - 1; i2 >= 0; i2--) {
							string type = Type(i2);
							// Textboxes with default types 7, 10, 11 or 12 are skipped because
							// DefaultValue hides their tables in user mode. Display-toggling
							// checkboxes and grids with a hidden footer are skipped too.
							if (type == "TextBox" && DefaultType(i2) != 7 && DefaultType(i2) != 11 && DefaultType(i2) != 10 && DefaultType(i2) != 12 || type == "TextArea" || type == "RichTextBox" || type == "ComboBox" || type == "ListBox" || type == "MultiListBox" || type == "Radio" || type == "CheckBox" && OnClick(i2).IndexOf("chb_Display(") == -1 || type == "ForeignKey" || type == "DatePicker" || type == "AutoSum" || type == "DataGrid" || type == "LiteDataGrid" && !Parser.ToBool(HideFooter(i2)) || type == "Calendar" || type == "Button") {
								if (!HiddenControl(i2)) {
									// Rows whose table a script references through #name:table#
									// are not restyled.
									if (tablesinjs == null || !tablesinjs.Contains("C" + i2)) {
										Table1 = null;
										Table2 = null;
										_c = FindControl(page, i2);
										switch (type) {
											case "TextBox":
												Table1 = ((_TextBox) _c)._Table2;
												break;
											case "TextArea":
												Table1 = ((_TextArea) _c)._Table2;
												break;
											case "RichTextBox":
												Table1 = ((_RichTextBox) _c)._Table2;
												break;
											case "ComboBox":
												Table1 = ((_ComboBox) _c)._Table2;
												break;
											case "ListBox":
												Table1 = ((_ListBox) _c)._Table2;
												break;
											case "MultiListBox":
												Table1 = ((_MultiListBox) _c)._Table2;
												break;
											case "Radio":
												Table1 = ((_Radio) _c)._Table2;
												break;
											case "CheckBox":
												Table1 = ((_CheckBox) _c)._Table2;
												break;
											case "ForeignKey":
												Table1 = ((_ForeignKey) _c)._Table2;
												break;
											case "DatePicker":
												Table1 = ((_DatePicker) _c)._Table2;
												break;
											case "AutoSum":
												Table1 = ((_AutoSum) _c)._Table2;
												break;
											case "DataGrid":
												if (_c is _DataGrid) {
													dg = (_DataGrid) _c;
													Table1 = dg._Table2;
													Table2 = dg._TableDetails;
												} else Table1 = ((_DataGrid2) _c)._Table2;
												break;
											case "LiteDataGrid":
												Table1 = ((_LiteDataGrid) _c)._Table2;
												break;
											case "Calendar":
												Table1 = ((_Calendar) _c)._Table2;
												break;
											case "Button":
												Table1 = ((_Button) _c)._Table2;
												break;
										}
										// Stops walking back when the control has no table to
										// restyle.
										if (Table1 == null) break;
										Table1.Style["margin-bottom"] = "17px";
										if (Table2 != null) Table2.Style["margin-bottom"] = "17px";
										((_Space) FindControl(page, i))._Table1.Visible = false;
									}
								}
							}
							// The walk continues only while the row snaps onto the one before it,
							// so it stops at the first row of the group.
							if (!ValidSnap(i2)) break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads a row's value back from its control. Types without a case, such as Button or
		/// Space, return null, and onsave is passed only to File and Image.
		/// </summary>
		public object GetValue(Page page, int i, bool onsave) {
			Control c = FindControl(page, i);
			switch (Type(i)) {
				case "TextBox":
					return ((_TextBox) c).GetValue(this, i);
				case "TextArea":
					return ((_TextArea) c).GetValue();
				case "RichTextBox":
					return ((_RichTextBox) c).GetValue();
				case "ComboBox":
					return ((_ComboBox) c).GetValue();
				case "ListBox":
					return ((_ListBox) c).GetValue();
				case "MultiListBox":
					return ((_MultiListBox) c).GetValue();
				case "Radio":
					return ((_Radio) c).GetValue();
				case "CheckBox":
					return ((_CheckBox) c).GetValue();
				case "ForeignKey":
					return ((_ForeignKey) c).GetValue();
				case "File":
					return ((_File) c).GetValue(onsave);
				case "Image":
					return ((_Image) c).GetValue(onsave);
				case "AutoSum":
					return ((_AutoSum) c).GetValue();
				case "DatePicker":
					return ((_DatePicker) c).GetValue();
				case "Attachment":
					return ((_Attachment) c).GetValue();
			}
			return null;
		}

		/// <summary>
		/// Number of field rows, which is also the exclusive upper bound for every index i.
		/// </summary>
		public int Count { get { return columns.Rows.Count; } }

		/// <summary>
		/// Boolean and integer accessors go through Parser. String accessors use ToString, so a
		/// DBNull value reads as an empty string.
		/// </summary>
		public bool System(int i) {
			return Parser.ToBool(columns.Rows[i]["system"]);
		}

		public string Type(int i) {
			return columns.Rows[i]["type"].ToString();
		}

		public bool Visible(int i) {
			return Parser.ToBool(columns.Rows[i]["visible"]);
		}
		
		public bool Hidden(int i) {
			return Parser.ToBool(columns.Rows[i]["hidden"]);
		}

		public string Name(int i) {
			return columns.Rows[i]["name"].ToString();
		}

		/// <summary>
		/// Editable foreign keys get "** ". Required fields of the listed input types get "* ",
		/// while CheckBox, DatePicker and others get none.
		/// </summary>
		private string NamePrefix(int i, string type) {
			if (type == "ForeignKey" && EditMode(i)) return "** ";
			else if (RequiredField(i)) switch (type) {
				case "TextBox":
				case "TextArea":
				case "RichTextBox":
				case "ComboBox":
				case "ListBox":
				case "MultiListBox":
				case "Radio":
				case "ForeignKey":
					return "* ";
			}
			return "";
		}

		public int ID(int i) {
			return Parser.ToInt32(columns.Rows[i]["id"]);
		}

		public int Form(int i) {
			return Parser.ToInt32(columns.Rows[i]["form"]);
		}

		public string DbName(int i) {
			return columns.Rows[i]["dbname"].ToString();
		}

		public int ValuesType(int i) {
			return Parser.ToInt32(columns.Rows[i]["values_type"]);
		}

		public string Values(int i) {
			return columns.Rows[i]["val"].ToString();
		}

		public int ValuesQuery(int i) {
			return Parser.ToInt32(columns.Rows[i]["valuesquery"]);
		}

		public int DefaultType(int i) {
			return Parser.ToInt32(columns.Rows[i]["default_type"]);
		}

		public string Default(int i) {
			return columns.Rows[i]["def"].ToString();
		}

		public int Query(int i) {
			return Parser.ToInt32(columns.Rows[i]["query"]);
		}

		public int ExtendedMAX1(int i) {
			return Parser.ToInt32(columns.Rows[i]["extendedmax1"]);
		}

		public string MinIndex(int i) {
			return columns.Rows[i]["minindex"].ToString();
		}

		public bool Default_UseEver(int i) {
			return Parser.ToBool(columns.Rows[i]["default_useever"]);
		}

		public string PrintTemplate(int i) {
			return columns.Rows[i]["printtemplate"].ToString();
		}

		public bool RunScript(int i) {
			return Parser.ToBool(columns.Rows[i]["runscript"]);
		}

		public bool CopyRows(int i) {
			return Parser.ToBool(columns.Rows[i]["copyrows"]);
		}

		public int Sheet(int i) {
			return Parser.ToInt32(columns.Rows[i]["sheet"]);
		}

		public bool HideHolidays(int i) {
			return Parser.ToBool(columns.Rows[i]["copyrows"]);
		}

		public bool AlternateColor(int i) {
			return Parser.ToBool(columns.Rows[i]["alternatecolor"]);
		}

		public bool MultiCalendar(int i) {
			return Parser.ToBool(columns.Rows[i]["alternatecolor"]);
		}

		public bool ByValues(int i) {
			return Parser.ToBool(columns.Rows[i]["byvalues"]);
		}

		public bool Sheets(int i) {
			return Parser.ToBool(columns.Rows[i]["sheets"]);
		}

		public bool DenyExport(int i) {
			return Parser.ToBool(columns.Rows[i]["pdf"]);
		}

		public bool Pdf(int i) {
			return Parser.ToBool(columns.Rows[i]["pdf"]);
		}

		public string Validation(int i) {
			return columns.Rows[i]["validation"].ToString();
		}

		public string Symbol(int i) {
			return columns.Rows[i]["symbol"].ToString();
		}

		/// <summary>
		/// Reads width2, the offset of a snapped field from the start of the field before it, as
		/// used by AnalyzeLayout and SetupSnap.
		/// </summary>
		public int Padding(int i) {
			return Parser.ToInt32(columns.Rows[i]["width2"]);
		}

		public int Width(int i) {
			return Parser.ToInt32(columns.Rows[i]["width"]);
		}

		public int Width3(int i) {
			return Parser.ToInt32(columns.Rows[i]["width3"]);
		}

		public int Height(int i) {
			return Parser.ToInt32(columns.Rows[i]["height"]);
		}

		public int TextType(int i) {
			return Parser.ToInt32(columns.Rows[i]["texttype"]);
		}

		public int Rnd(int i) {
			return Parser.ToInt32(columns.Rows[i]["rnd"]);
		}

		public int MaxLength(int i) {
			return Parser.ToInt32(columns.Rows[i]["maxlength"]);
		}

		public int Rows(int i) {
			return Parser.ToInt32(columns.Rows[i]["rows"]);
		}

		public bool Index(int i) {
			return Parser.ToBool(columns.Rows[i]["indexcolumn"]);
		}

		public string IndexColumns(int i) {
			return columns.Rows[i]["indexcolumns"].ToString();
		}

		public bool RequiredField(int i) {
			return Parser.ToBool(columns.Rows[i]["requiredfield"]);
		}

		public bool ReadOnly(int i) {
			return Parser.ToBool(columns.Rows[i]["readonly"]);
		}

		public bool ColorPicker(int i) {
			return Parser.ToBool(columns.Rows[i]["colorpicker"]);
		}

		public bool Time(int i) {
			return Parser.ToBool(columns.Rows[i]["time"]);
		}

		public bool FillTimeGaps(int i) {
			return Parser.ToBool(columns.Rows[i]["time"]);
		}

		public bool ButtonNow(int i) {
			return Parser.ToBool(columns.Rows[i]["buttonnow"]);
		}

		public bool Comment(int i) {
			return Parser.ToBool(columns.Rows[i]["comment"]);
		}

		/// <summary>
		/// Event handler text is blanked under multipleAssignment, so edits to several records run
		/// no per-field script.
		/// </summary>
		public string OnBlur(int i) {
			return multipleAssignment ? "" : columns.Rows[i]["onblur"].ToString();
		}

		public string OnChange(int i) {
			return multipleAssignment ? "" : columns.Rows[i]["onchange"].ToString();
		}

		public string OnClick(int i) {
			return multipleAssignment ? "" : columns.Rows[i]["onclick"].ToString();
		}

		public string OnFocus(int i) {
			return multipleAssignment ? "" : columns.Rows[i]["onfocus"].ToString();
		}

		public string ButtonTitle(int i) {
			return columns.Rows[i]["button_title"].ToString();
		}

		public string ButtonOnClick(int i) {
			return columns.Rows[i]["button_onclick"].ToString();
		}

		public string ButtonWidth(int i) {
			return columns.Rows[i]["button_width"].ToString();
		}

		private string HelpType(int i) {
			return columns.Rows[i]["help_type"].ToString();
		}

		public string HelpText(int i) {
			return columns.Rows[i]["help_text"].ToString();
		}

		public int HelpQuery(int i) {
			return Parser.ToInt32(columns.Rows[i]["helpquery"]);
		}

		public bool Checked(int i) {
			return Parser.ToBool(columns.Rows[i]["checked"]);
		}

		public bool ShowFilter(int i) {
			return Parser.ToBool(columns.Rows[i]["showfilter"]);
		}

		public bool EditMode(int i) {
			return Parser.ToBool(columns.Rows[i]["editmode"]);
		}

		public string PickerToolTip(int i) {
			return columns.Rows[i]["pickertooltip"].ToString();
		}

		public bool DeactivateSearch(int i) {
			return Parser.ToBool(columns.Rows[i]["deactivatesearch"]);
		}

		public bool ExcelImport(int i) {
			return Parser.ToBool(columns.Rows[i]["excelimport"]);
		}

		public bool Email(int i) {
			return Parser.ToBool(columns.Rows[i]["excelimport"]);
		}

		public bool ShowFilters(int i) {
			return Parser.ToBool(columns.Rows[i]["showfilters"]);
		}

		public bool UseFilterAtOnce(int i) {
			return Parser.ToBool(columns.Rows[i]["usefilteratonce"]);
		}

		public bool ShowGrid(int i) {
			return Parser.ToBool(columns.Rows[i]["showgrid"]);
		}

		public bool ShowDetails(int i) {
			return Parser.ToBool(columns.Rows[i]["showdetails"]);
		}

		public bool ShowToolTip(int i) {
			return Parser.ToBool(columns.Rows[i]["showtooltip"]);
		}

		public bool ShowUpperToolbar(int i) {
			return Parser.ToBool(columns.Rows[i]["showuppertoolbar"]);
		}

		public bool ShowFooter(int i) {
			return Parser.ToBool(columns.Rows[i]["showfooter"]);
		}

		public int GotoViewPage(int i) {
			return Parser.ToInt32(columns.Rows[i]["gotoviewpage"]);
		}

		public bool DenyCustomization(int i) {
			return Parser.ToBool(columns.Rows[i]["alternatecolor"]);
		}

		public bool DenyOpen(int i) {
			return Parser.ToBool(columns.Rows[i]["byvalues"]);
		}

		public bool ActivateSearch(int i) {
			return Parser.ToBool(columns.Rows[i]["copyrows"]);
		}

		public int Alignment(int i) {
			return Parser.ToInt32(columns.Rows[i]["alignment"]);
		}

		public int FilterGroup(int i) {
			return Parser.ToInt32(columns.Rows[i]["filtergroup"]);
		}

		public string HideFooter(int i) {
			return columns.Rows[i]["hidefooter"].ToString();
		}

		public bool MultipleAssignment(int i) {
			return Parser.ToBool(columns.Rows[i]["multipleassignment"]);
		}

		public bool PickerEditRecords(int i) {
			return Parser.ToBool(columns.Rows[i]["pickerer"]);
		}

		/// <summary>
		/// Help counts as present for type "0" with text, or type "1" with a query id.
		/// </summary>
		public bool ContainsHelp(int i) {
			return HelpType(i) == "0" && HelpText(i).Length != 0 || HelpType(i) == "1" && HelpQuery(i) != 0;
		}

		/// <summary>
		/// Consecutive visible buttons snap on their own when the earlier one has no help. Other
		/// rows snap when flagged and both rows are visible, except that grid rows count even when
		/// hidden. Index 0 never snaps.
		/// </summary>
		public bool SnapToPrevious(int i) {
			if (i > 0 && Type(i) == "Button" && !HiddenControl(i) && Type(i - 1) == "Button" && !HiddenControl(i - 1) && !ContainsHelp(i - 1)) return true;
			return i > 0 && Parser.ToBool(columns.Rows[i]["snaptoprevious"]) && (!HiddenControl(i) || Type(i).IndexOf("DataGrid") != -1) && (!HiddenControl(i - 1) || Type(i - 1).IndexOf("DataGrid") != -1);
		}

		/// <summary>
		/// False for the last row, since no row follows it.
		/// </summary>
		private bool SnapToPrevious_NextControl(int i) {
			return i < Count - 1 && SnapToPrevious(i + 1);
		}

		public void ExternalPicker(int i, bool value) {
			columns.Rows[i]["externalpicker"] = value;
		}
		
		/// <summary>
		/// Unset (DBNull) counts as false.
		/// </summary>
		public bool ExternalPicker(int i) {
			return columns.Rows[i]["externalpicker"] != DBNull.Value && (bool) columns.Rows[i]["externalpicker"];
		}

		public string ReplaceVariables(string value, bool javascript) {
			ReplaceVariables(ref value, javascript);
			return value;
		}

		/// <summary>
		/// In script mode, #dbname# becomes the control's client reference, and #dbname:id#, :name
		/// and :table give its "C"+i ID, label or table, while #owner# gives the owner field. Names
		/// not registered through SaveControl are left as they are. StringAnalyzer.Eval then runs
		/// in every mode.
		/// </summary>
		public void ReplaceVariables(ref string value, bool javascript) {
			if (value.Length == 0) return;
			if (javascript && columns2 != null && columns2.Count != 0) {
				string s, objid, objname;
				int pos, pos2 = 0;
				// After a replacement, pos2 moves past the inserted text. When a name is not
				// found, the search starts again just after the opening '#'.
				while (pos2 < value.Length && (pos2 = value.IndexOf('#', pos2)) != -1) {
					if ((pos = value.IndexOf('#', pos2 + 1)) != -1) {
					s = value.Substring(pos2 + 1, pos - pos2 - 1);
						objid = null;
						if (s == "owner") {
							objid = DomLib.IsIE ? "document.forms[0].hfOwner" : Client.ID("hfOwner");
						} else {
							int pos3 = s.IndexOf(':');
							if (pos3 != -1) {
								objname = s.Substring(pos3 + 1).ToLower();
								s = s.Substring(0, pos3);
							} else objname = null;
							foreach (object[] cl in columns2) {
								if (cl[1].ToString() == s) {
									switch (objname) {
										case "id":
											objid = cl[0].ToString();
											break;
										case "name":
											objid = DomLib.IsIE ? cl[5].ToString() : Client.ID(cl[5].ToString());
											break;
										case "table":
											objid = DomLib.IsIE ? cl[4].ToString() : Client.ID(cl[4].ToString());
											if (tablesinjs == null) tablesinjs = new ArrayList();
											// Each table is recorded once so FillControls leaves
											// it alone.
											if (tablesinjs.Contains(cl[0].ToString())) break;
											tablesinjs.Add(cl[0].ToString());
											break;
										case null:
											// Under IE, radio lists go through document.all and
											// other controls through document.forms[0]. Other
											// browsers use Client.ID.
											objid = DomLib.IsIE ? cl[2].ToString() == "Radio" ? "document.all." + cl[3] : "document.forms[0]." + cl[3] : Client.ID(cl[3].ToString());
											break;
									}
									break;
								}
							}
						}
						if (objid != null) {
						value = value.Substring(0, pos2) + objid + value.Substring(pos + 1);
							pos2 += objid.Length - 1;
						}
					}
					pos2++;
				}
			}
			StringAnalyzer.Eval(ref value, ds == null ? null : ds.newdata, null, null, this, null, false, javascript, user, conn);
			if (javascript) {
				JavaScript.ReplaceVariables(ref value, user);
				// Holiday arrays are built once per page, the first time a script calls
				// jsMeasureWorkDays. They cover today minus two years to plus two years, filtered
				// by the connection's row filter when one is set.
				if (value.IndexOf("jsMeasureWorkDays(") != -1 && jsholidays.Text.Length == 0) {
					Holidays.LoadRowFilter(ds == null ? null : ds.newdata, ds == null ? null : ds.history, user, conn);
					StringBuilder sb;
					sb = new StringBuilder();
					sb.Append("SELECT date_, partday FROM sholiday WHERE date_ >= ");
					sb.Append(ParserSql.ToDateTime(DateTime.Today.AddYears(-2), conn.DateFormat(), conn.Driver));
					sb.Append(" AND date_ <= ");
					sb.Append(ParserSql.ToDateTime(DateTime.Today.AddYears(2), conn.DateFormat(), conn.Driver));
					if (conn.Holidays_RowFilter != null && conn.Holidays_RowFilter.Length != 0) {
						sb.Append(" AND ");
						sb.Append(conn.Holidays_RowFilter);
					}
					DataTable table = Data.Get(sb.ToString(), conn);
					sb = new StringBuilder();
					Client.JavaScript1(sb);
					sb.Append("var holidays1 = new Array(");
					bool comma = false;
					foreach (DataRow row in table.Rows) {
						// Days with an empty partday go into holidays1, and the rest go into
						// holidays2 in a second pass over the same table.
						if (row["partday"].ToString().Length == 0) {
							if (comma) {
								sb.Append(",");
							}
							comma = true;
							sb.Append("'");
							sb.Append(user.FormatDate((DateTime) row["date_"]));
							sb.Append("'");
						}
					}
					sb.Append("), holidays2 = new Array(");
					comma = false;
					foreach (DataRow row in table.Rows) {
						if (row["partday"].ToString().Length != 0) {
							if (comma) {
								sb.Append(",");
							}
							comma = true;
							sb.Append("'");
							sb.Append(user.FormatDate((DateTime) row["date_"]));
							sb.Append("'");
						}
					}
					sb.Append(");");
					Client.JavaScript2(sb);
					jsholidays.Text = sb.ToString();
					table.Dispose();
					table = null;
				}
			}
		}

		/// <summary>
		/// Builds a row's label and its frame cells. Negative i marks special rows: -1 opens access
		/// rights, -2 hides the anchor, and -3 opens the action buttons page. Admins get drag and
		/// drop and a settings link.
		/// </summary>
		public void SetupFirst(HtmlTable table1, HtmlAnchor a, HtmlGenericControl lbl, int i) {
			string type = i < 0 ? null : Type(i);
			if (lbl != null) {
				StringBuilder sb = new StringBuilder();
				sb.Append(NamePrefix(i, type));
				bool buttonordatagrid = ButtonOrDataGrid(type);
				if (!buttonordatagrid) {
					// For admins the label title shows width, padding and total group width.
					// Hidden rows show only their width.
					if (user.AdministratorRights && Type(i) != "JavaScript") {
						string width = "";
						if (HiddenControl(i)) {
							if (Type(i) != "CheckBox") width = user.Join(": ", user.Dictionary[1056], Width(i) + "px");
						} else if (Type(i) != "CheckBox" && Type(i) != "File" && Type(i) != "Image" && Type(i) != "DatePicker") {
							width = user.Join(", ", user.Join(", ", user.Preview && SnapToPrevious(i) ? user.Join(": ", user.Dictionary[716], Padding(i) > 0 ? Padding(i) + "px" : "auto") : "", user.Join(": ", user.Dictionary[1056], Width(i) + "px")), SnapToPrevious(i) ? user.Join(": ", user.Dictionary[1075], TotalWidth(i) + "px") : "");
						} else if (SnapToPrevious(i)) {
							width = user.Join(", ", user.Join(": ", user.Dictionary[716], Padding(i) > 0 ? Padding(i) + "px" : "auto"), user.Join(": ", user.Dictionary[1075], TotalWidth(i) + "px")); 
						}
						if ((Type(i) == "TextBox" || Type(i) == "TextArea") && Width(i) == 0 || Type(i) == "ComboBox" || Type(i) == "ForeignKey") width = user.Join(", ", Type(i), width);
						if (width.Length != 0) lbl.Attributes["title"] = width;
					}
					sb.Append(Name(i).Replace(" ", "&nbsp;"));
				}
				// These textbox names get a lookup help icon that reads the value of the row's
				// "_tb" box. AnalyzeWidth reserves 20px for it.
				if (Type(i) == "TextBox")
					if (Name(i) == "IČ" || Name(i) == "IČO") {
						string ic = null;
						if (columns2 != null && columns2.Count != 0) {
							foreach (object[] col in columns2) {
								if (col[1].ToString() == "ng_nazevobchodnihovztahu") {
									ic = DomLib.IsIE ? (col[2].ToString() == "Radio" ? "document.all." : "document.forms[0].") + col[3] : Client.ID(col[3].ToString());
									break;
								}
							}
						}
						sb.Append(ToolTip.HelpIcon("Vyhledat v databázi ARES...", DomLib.Hand, "ic_Open(this, " + Client.ID("C" + i + "_tb") + ".value, " + (ic != null ? ic + ".value" : "''") + ", event);"));
					} else if (Name(i) == "IP" || Name(i).StartsWith("IP ")) {
					sb.Append(ToolTip.HelpIcon(user.Language == "cs" ? "Vyhledat v databázi RIPE..." : "RIPE Database Search...", DomLib.Hand, "window.open('" + Parser2.Url_RipeNet("' + urlEncode(" + Client.ID("C" + i + "_tb") + ".value) + '") + "');"));
					} else if (Name(i) == "Najít na mapě") {
						sb.Append(ToolTip.HelpIcon("Najít adresu na mapě...", DomLib.Hand, "map_Open(this, " + Client.ID("C" + i + "_tb") + ".value, event);"));
					}
				if (adminmode && SnapToPrevious(i)) {
					sb.Append("<img src=\"Images/SnapToPrevious.gif\" width=\"14\" height=\"10\" border=\"0\" title=\"");
					sb.Append(user.Join(" ", user.Dictionary[915], buttonordatagrid ? "" : "(" + user.Join(": ", user.Dictionary[716], Padding(i) > 0 ? Padding(i) + "px" : "auto") + ")"));
					sb.Append("\">");
				}
				lbl.InnerHtml = sb.ToString();
			}
			// When the info column applies, the help cell gets class "fr". The second row gets
			// "fr" for spaces and -2, and "frt" otherwise.
			if (InfoColumn2(i) && table1.Rows[0].Cells.Count == 4) {
				table1.Rows[0].Cells[3].Attributes["class"] = "fr";
				if (table1.Rows[1].Cells.Count > 3) table1.Rows[1].Cells[3].Attributes["class"] = i == -2 || i >= 0 && type == "Space" ? "fr" : "frt";
			}
			if (usermode) { 
				table1.Rows[1].Cells[0].Attributes.Remove("style");
				// Inside an open tab, rows that do not snap get class "ft" on their first cell.
				if (i >= 0 && OpenTab && !ValidSnap(i) && Type(i) != "History")
					foreach (HtmlTableRow tr in table1.Rows) tr.Cells[0].Attributes["class"] = "ft";
			} else {
				if (i < 0) DragDrop.Setup(table1, DragDrop.LastID, conn.ClientEvents);
				else {
					DragDrop.Setup(table1, ID(i), conn.ClientEvents);
					if (DragDrop.ActiveItem == ID(i)) DragDrop.SelectItem(table1, conn.ClientEvents);
				}
				a.Visible = true;
				a.Title = user.Join("", user.Dictionary[576], "...");
				switch (i) {
					case -1:
						a.Attributes["onclick"] = Client.Open("AccessRights.aspx") + " return false;";
						break;
					case -2:
						a.Style["visibility"] = Controls.Visibility(false);
						break;
					case -3:
						a.Attributes["onclick"] = Client.Open("Columns/ActionButtons.aspx?form=" + QS.Form) + " return false;";
						break;
					default:
						a.Attributes["onclick"] = Client.Open("Columns/" + type + ".aspx?id=" + ID(i) + "&form=" + QS.Form) + " return false;";
						break;
				}
				// Marks the label cell with a red border when synchronisation is on and the number
				// of links in ds differs from Links.Count2 for this column.
				bool isndslinks = i >= 0 && ds != null && ds.Synchro && DbName(i) != "" && ds.links != null && ds.links.Count != Links.Count2(ID(i), conn);
				foreach (HtmlTableRow tr in table1.Rows) {
					tr.Cells[0].Attributes["onmousedown"] = "cancelBubble2(event);";
					if (isndslinks) {
						tr.Cells[0].Style["padding-right"] = "9px";
						tr.Cells[0].Style["border-right"] = "#ff8080 1px solid";
					} else tr.Cells[0].Style["padding-right"] = "10px";
				}
			}
		}

		/// <summary>
		/// Also stops mouse-down bubbling on the second table for admins, except on Space rows with
		/// a positive index.
		/// </summary>
		public void SetupFirst(HtmlTable table1, HtmlTable table2, Literal f0, Literal f1, HtmlAnchor a, HtmlGenericControl lbl, int i) {
			SetupFirst(table1, a, lbl, i);
			if (adminmode && table2 != null) {
				if (i <= 0 || Type(i) != "Space") table2.Attributes["onmousedown"] = "cancelBubble2(event);";
			}
		}

		/// <summary>
		/// Shows the picker only when the row has an assignment and is not hidden or in multiple
		/// assignment. Textboxes and editable combo boxes also pass their current text as a search
		/// term unless search is deactivated.
		/// </summary>
		public void SetupPicker(Control source, int i, HtmlAnchor a, HtmlImage im, HtmlTable table, int cell, bool hidden) {
			bool ok = !multipleAssignment && !hidden && assignments != null && assignments.Contains(ID(i));

			if (table != null) table.Rows[0].Cells[cell].Visible = ok;
			if (ok) {
				a.Attributes["onclick"] = Client.Open("Picker.aspx?picker=" + ID(i) + "&id3=" + ds.nID(0) + "&pid3=" + ds.nPID(0) + ((Type(i) == "TextBox" || Type(i) == "ComboBox" && EditMode(i)) && !DeactivateSearch(i) ? "&search=' + urlEncode(" + Client.ID(source) + ".value) + '" : ""), Client.OpenParameter_Scrollbars) + " return false;";
				a.Title = user.Translate(PickerToolTip(i));
			} else a.Visible = im.Visible = false;
		}

		public void SetupButton(int i, Button bt, HtmlTable table, int cell, Literal js) {
			int size;
			// The cell's visibility is assigned and tested in one step. With no title, or under
			// multipleAssignment, the cell is hidden and nothing else is set.
			if (table.Rows[0].Cells[cell].Visible = !multipleAssignment && ButtonTitle(i).Length != 0) {
				bt.Visible = true;
				bt.Text = user.Translate(ButtonTitle(i));
				if (ButtonWidth(i).Length == 0) bt.TabIndex = TabIndex++;
				else if ((size = Parser.ToInt32(ButtonWidth(i))) > 1) {
					bt.TabIndex = TabIndex++;
					bt.Width = size;
				} else Controls.SetDisplay(bt.Style, false);
				// A custom click script has its placeholders replaced and returns false. Otherwise
				// the click just turns off page validation and posts back.
				bt.Attributes["onclick"] = ButtonOnClick(i).Length != 0 ? ReplaceVariables(ButtonOnClick(i), true) + "return false;" : "Page_ValidationActive = false;";
				js.Text = Client.JavaScript("var BT" + ID(i) + " = '" + bt.ClientID + "';");
			}
		}

		/// <summary>
		/// Fills the help cell. Hidden rows get nothing, and rows whose help is hidden get only an
		/// empty spacer.
		/// </summary>
		public void SetupHelp(int i, Literal l, bool fillEmpty, Literal f2, bool hidden) {
			if (hidden) return;
			if (HideHelp(i)) {
				if (f2 != null) f2.Text = "<div class=\"fx\"></div>";
				return;
			}
			if (HelpType(i) == "0" && HelpText(i) != "") {
				string help = user.Translate(HelpText(i));
				// #wikihelp# is replaced by a markup guide in the user's language. The guide ends
				// inside an open div, so "</div>" is appended to the whole help text.
				int pos = help.ToLower().IndexOf("#wikihelp#");
				if (pos != -1) {
					StringBuilder sb = new StringBuilder();
					if (user.Language == "cs") {
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#47;* Komentář *&#47;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme předchozí a následující řádek prázdný") + "\">Nová sekce: ----</span>\r\n");
						sb.Append("* Nový odstavec: prázdný řádek\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na konci řádku; umístění značky na samostatném řádku nebo těsně před ním není správné, pro oddělení odstavců se používá prázdný řádek") + "\">Zalomení řádku: ++</span>\r\n");
						sb.Append("* <span style=\"cursor:help;white-space:nowrap\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na konci řádku") + "\">Zalomení řádku za plovoucí objekty: +++</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">|Centrovaný text|</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#39;&#39;&#39;Tučný text&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#39;&#39;Kurzíva&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#39;&#39;&#39;&#39;&#39;Tučná kurzíva&#39;&#39;&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#34;&#34;Text v uvozovkách&#34;&#34;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">== Nadpis druhé úrovně ==</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">=== Nadpis třetí úrovně ===</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">==== Nadpis čtvrté úrovně ====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">===== Nadpis páté úrovně =====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">Odkazy</span>:<div style=\"padding: 2px 0px 4px 10px\">[[<span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Identifikátor webové stránky ve vaší webové prezentaci, přesná adresa (URL) webové stránky nebo e-mailová adresa") + "\">Cílová adresa</span> Titulek odkazu|parametry]]<ul><li>[[mapa-webu Mapa webu]]</li><li>[[http://www.google.cz Google]]</li><li>[[http://www.google.cz|target=\"_blank\",title=\"Google\"]]</li><li>[[info@mail.example]]</li></ul>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značek: každá položka seznamu na samostatném řádku") + "\">Seznamy</span>:\r\n");
						sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td valign=\"top\" style=\"padding: 2px 20px 4px 10px\"><i>* Nadpis 1<br><nobr>** Podnadpis 1.1</nobr><br>** Podnadpis 1.2<br>* Nadpis 2<br>* Nadpis 3</i></td><td valign=top><i># Číslovaný nadpis 1<br><nobr>## Číslovaný podnadpis 1.1</nobr><br>## Číslovaný podnadpis 1.2<br># Číslovaný nadpis 2<br># Číslovaný nadpis 3</i></td></tr></table>\r\n");
						sb.Append("* Tabulky:\r\n");
						sb.Append("** <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značek: každý řádek tabulky na samostatném řádku") + "\">Jednoduchá syntaxe</span><div style=\"padding: 2px 0px 4px 10px\"><nobr>| Řádek 1, Buňka 1 | Řádek 1, Buňka 2 |</nobr><br>| Řádek 2, Buňka 1 | Řádek 2, Buňka 2 |</div>\r\n");
						sb.Append("** Rozšířená syntaxe<br>viz nápověda v encyklopedii Wikipedia <a class=\"lf\" href=\"http://cs.wikipedia.org/wiki/Wikipedie:Tabulky\" target=\"_blank\">česky</a>, <a class=\"lf\" href=\"http://en.wikipedia.org/wiki/Help:Table\" target=\"_blank\">anglicky...</a>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu; značky mohou obsahovat parametry") + "\">Objekty</span>:<div style=\"padding: 2px 0px 4px 10px\">");
						sb.Append("[[Kotva:Název kotvy]]\r\n");
						sb.Append("[[Mapa:ID mapy]]\r\n");
						sb.Append("[[MapaGoogle:Adresa]] nebo [[MapaGoogle:Adresa|width=\"500\",height=\"300\",zoom=\"4\",lat=\"50,089075\",lng=\"14,396397\"]]\r\n");
						sb.Append("[[Objekt:MapaWebu]]\r\n");
						sb.Append("[[Obrázek:Cílová adresa]]\r\n");
						sb.Append("[[Příloha:ID přílohy]] nebo [[Příloha:ID přílohy Titulek odkazu]]\r\n");
						sb.Append("[[Rám:Cílová adresa|width=\"100\",height=\"100\"]]\r\n");
						sb.Append("[[Video:Cílová adresa|width=\"100\",height=\"100\"]]");
					} else {
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#47;* Comment *&#47;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank above and below it to make sure that the page remains clearly arranged") + "\">New section: ----</span>\r\n");
						sb.Append("* New paragraph: an empty line\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: at the end of the line; entering the tag on or right before a separate line is not correct, an empty line is used to separate paragraphs") + "\">Line break: ++</span>\r\n");
						sb.Append("* <span style=\"cursor:help;white-space:nowrap\" title=\"" + HttpUtility.HtmlEncode("Location: at the end of the line") + "\">Inserting a line break after a floating object: +++</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">|Centered text|</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#39;&#39;&#39;Bold text&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#39;&#39;Italics&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#39;&#39;&#39;&#39;&#39;Bold italics&#39;&#39;&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#34;&#34;Text put into quotation marks&#34;&#34;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">== Second-level heading ==</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">=== Third-level heading ===</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">==== Forth-level heading ====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">===== Fifth-level heading =====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">Links</span>:<div style=\"padding: 2px 0px 4px 10px\">[[<span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Identifier of a web page from your web presentation, full address (URL) of a web page or email address") + "\">Target address</span> Title of the link|Parameters]]<ul><li>[[site-map Site map]]</li><li>[[http://www.google.cz Google]]</li><li>[[http://www.google.cz|target=\"_blank\",title=\"Google\"]]</li><li>[[info@mail.example]]</li></ul>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on separate lines for each item of the list") + "\">Lists</span>:\r\n");
						sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td valign=\"top\" style=\"padding: 2px 20px 4px 10px\"><i>* Heading 1<br><nobr>** Sub-heading 1.1</nobr><br>** Sub-heading 1.2<br>* Heading 2<br>* Heading 3</i></td><td valign=top><i># Numbered heading 1<br><nobr>## Numbered sub-heading 1.1</nobr><br>## Numbered sub-heading 1.2<br># Numbered heading 2<br># Numbered heading 3</i></td></tr></table>\r\n");
						sb.Append("* Tables:\r\n");
						sb.Append("** <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: each row of the table on a separate line") + "\">Simple syntax</span><div style=\"padding: 2px 0px 4px 10px\"><nobr>| Row 1, Cell 1 | Row 1, Cell 2 |</nobr><br>| Row 2, Cell 1 | Row 2, Cell 2 |</div>\r\n");
						sb.Append("** Extended syntax<br>see the WikiTable markup guide in Wikipedia, either in <a class=\"lf\" href=\"http://cs.wikipedia.org/wiki/Wikipedie:Tabulky\" target=\"_blank\">Czech</a> or in <a class=\"lf\" href=\"http://en.wikipedia.org/wiki/Help:Table\" target=\"_blank\">English...</a>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text; the tags can contain parameters") + "\">Objects</span>:<div style=\"padding: 2px 0px 4px 10px\">");
						sb.Append("[[Anchor:Name of the anchor]]\r\n");
						sb.Append("[[Attachment:ID of the attachment]] or [[Attachment:ID of the attachment Title of the link]]\r\n");
						sb.Append("[[Frame:Target location|width=\"100\",height=\"100\"]]\r\n");
						sb.Append("[[Image:Target location]]\r\n");
						sb.Append("[[Map:ID of the map]]\r\n");
						sb.Append("[[MapGoogle:Address]] or [[MapGoogle:Address|width=\"500\",height=\"300\",zoom=\"4\",lat=\"50,089075\",lng=\"14,396397\"]]\r\n");
						sb.Append("[[Object:SiteMap]]\r\n");
						sb.Append("[[Video:Target location|width=\"100\",height=\"100\"]]");
					}
					// 10 is the length of "#wikihelp#".
					help = help.Substring(0, pos) + sb.ToString() + help.Substring(pos + 10) + "</div>";
				}
				pos = help.ToLower().IndexOf("#wikihelp2#");
				if (pos != -1) {
					StringBuilder sb = new StringBuilder();
					if (user.Language == "cs") {
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#47;* Komentář *&#47;</span>\r\n");
						sb.Append("* Nový odstavec: prázdný řádek\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na konci řádku; umístění značky na samostatném řádku nebo těsně před ním není správné, pro oddělení odstavců se používá prázdný řádek") + "\">Zalomení řádku: ++</span>\r\n");
						sb.Append("* <span style=\"cursor:help;white-space:nowrap\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na konci řádku") + "\">Zalomení řádku za plovoucí objekty: +++</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">|Centrovaný text|</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#39;&#39;&#39;Tučný text&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#39;&#39;Kurzíva&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#39;&#39;&#39;&#39;&#39;Tučná kurzíva&#39;&#39;&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">&#34;&#34;Text v uvozovkách&#34;&#34;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">== Nadpis druhé úrovně ==</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">=== Nadpis třetí úrovně ===</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">==== Nadpis čtvrté úrovně ====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: na samostatném řádku; pro přehlednost necháme následující řádek prázdný") + "\">===== Nadpis páté úrovně =====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu") + "\">Odkazy</span>:<div style=\"padding: 2px 0px 4px 10px\">[[<span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Přesná adresa (URL) webové stránky nebo e-mailová adresa") + "\">Cílová adresa</span> Titulek odkazu|parametry]]<ul><li>[[http://www.google.cz Google]]</li><li>[[http://www.google.cz|target=\"_blank\",title=\"Google\"]]</li><li>[[info@mail.example]]</li></ul>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značek: každá položka seznamu na samostatném řádku") + "\">Seznamy</span>:\r\n");
						sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td valign=\"top\" style=\"padding: 2px 20px 4px 10px\"><i>* Nadpis 1<br><nobr>** Podnadpis 1.1</nobr><br>** Podnadpis 1.2<br>* Nadpis 2<br>* Nadpis 3</i></td><td valign=top><i># Číslovaný nadpis 1<br><nobr>## Číslovaný podnadpis 1.1</nobr><br>## Číslovaný podnadpis 1.2<br># Číslovaný nadpis 2<br># Číslovaný nadpis 3</i></td></tr></table>\r\n");
						sb.Append("* Tabulky:\r\n");
						sb.Append("** <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značek: každý řádek tabulky na samostatném řádku") + "\">Jednoduchá syntaxe</span><div style=\"padding: 2px 0px 4px 10px\"><nobr>| Řádek 1, Buňka 1 | Řádek 1, Buňka 2 |</nobr><br>| Řádek 2, Buňka 1 | Řádek 2, Buňka 2 |</div>\r\n");
						sb.Append("** Rozšířená syntaxe<br>viz nápověda v encyklopedii Wikipedia <a class=\"lf\" href=\"http://cs.wikipedia.org/wiki/Wikipedie:Tabulky\" target=\"_blank\">česky</a>, <a class=\"lf\" href=\"http://en.wikipedia.org/wiki/Help:Table\" target=\"_blank\">anglicky...</a>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Umístění značky: libovolně v textu; značky mohou obsahovat parametry") + "\">Objekty</span>:<div style=\"padding: 2px 0px 4px 10px\">");
						sb.Append("[[Kotva:Název kotvy]]\r\n");
						sb.Append("[[Mapa:ID mapy]]\r\n");
						sb.Append("[[Obrázek:Cílová adresa]]\r\n");
						sb.Append("[[Příloha:Číslo přílohy]] nebo [[Příloha:Číslo přílohy Titulek odkazu]]\r\n");
						sb.Append("[[Rám:Cílová adresa|width=\"100\",height=\"100\"]]\r\n");
						sb.Append("[[Video:Cílová adresa|width=\"100\",height=\"100\"]]");
					} else {
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#47;* Comment *&#47;</span>\r\n");
						sb.Append("* New paragraph: an empty line\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: at the end of the line; entering the tag on or right before a separate line is not correct, an empty line is used to separate paragraphs") + "\">Line break: ++</span>\r\n");
						sb.Append("* <span style=\"cursor:help;white-space:nowrap\" title=\"" + HttpUtility.HtmlEncode("Location: at the end of the line") + "\">Inserting a line break after a floating object: +++</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">|Centered text|</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#39;&#39;&#39;Bold text&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#39;&#39;Italics&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#39;&#39;&#39;&#39;&#39;Bold italics&#39;&#39;&#39;&#39;&#39;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">&#34;&#34;Text put into quotation marks&#34;&#34;</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">== Second-level heading ==</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">=== Third-level heading ===</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">==== Forth-level heading ====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on a separate line, while we recommend that one line should be left blank below it to make sure that the page remains clearly arranged") + "\">===== Fifth-level heading =====</span>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text") + "\">Links</span>:<div style=\"padding: 2px 0px 4px 10px\">[[<span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Identifier of a web page from your web presentation, full address (URL) of a web page or email address") + "\">Target address</span> Title of the link|Parameters]]<ul><li>[[site-map Site map]]</li><li>[[http://www.google.cz Google]]</li><li>[[http://www.google.cz|target=\"_blank\",title=\"Google\"]]</li><li>[[info@mail.example]]</li></ul>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: on separate lines for each item of the list") + "\">Lists</span>:\r\n");
						sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\"><tr><td valign=\"top\" style=\"padding: 2px 20px 4px 10px\"><i>* Heading 1<br><nobr>** Sub-heading 1.1</nobr><br>** Sub-heading 1.2<br>* Heading 2<br>* Heading 3</i></td><td valign=top><i># Numbered heading 1<br><nobr>## Numbered sub-heading 1.1</nobr><br>## Numbered sub-heading 1.2<br># Numbered heading 2<br># Numbered heading 3</i></td></tr></table>\r\n");
						sb.Append("* Tables:\r\n");
						sb.Append("** <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: each row of the table on a separate line") + "\">Simple syntax</span><div style=\"padding: 2px 0px 4px 10px\"><nobr>| Row 1, Cell 1 | Row 1, Cell 2 |</nobr><br>| Row 2, Cell 1 | Row 2, Cell 2 |</div>\r\n");
						sb.Append("** Extended syntax<br>see the WikiTable markup guide in Wikipedia, either in <a class=\"lf\" href=\"http://cs.wikipedia.org/wiki/Wikipedie:Tabulky\" target=\"_blank\">Czech</a> or in <a class=\"lf\" href=\"http://en.wikipedia.org/wiki/Help:Table\" target=\"_blank\">English...</a>\r\n");
						sb.Append("* <span style=\"cursor:help\" title=\"" + HttpUtility.HtmlEncode("Location: anywhere in the text; the tags can contain parameters") + "\">Objects</span>:<div style=\"padding: 2px 0px 4px 10px\">");
						sb.Append("[[Anchor:Name of the anchor]]\r\n");
						sb.Append("[[Attachment:Number of the attachment]] or [[Attachment:Number of the attachment Title of the link]]\r\n");
						sb.Append("[[Frame:Target location|width=\"100\",height=\"100\"]]\r\n");
						sb.Append("[[Image:Target location]]\r\n");
						sb.Append("[[Map:ID of the map]]\r\n");
						sb.Append("[[Video:Target location|width=\"100\",height=\"100\"]]");
					}
					// 11 is the length of "#wikihelp2#", the shorter guide variant.
					help = help.Substring(0, pos) + sb.ToString() + help.Substring(pos + 11) + "</div>";
				}
				// A single final period is dropped, so "Enter value." becomes "Enter value". Text
				// with other periods, or ending in "apod." or "atd.", is kept as is.
				if (help.EndsWith(".") && help.IndexOf('.') == help.Length - 1 && !help.EndsWith("apod.") && !help.EndsWith("atd.")) help = help.Substring(0, help.Length - 1);
				user.FormatPlainText(ref help);
				// "...<br>" splits the help: the part before it becomes a clickable summary with
				// an icon, and the rest goes into a hidden C{i}_info div. 7 is the length of the
				// marker.
				pos = help.IndexOf("...<br>");
				if (pos != -1)
					help = "<span style=\"cursor:" + DomLib.Hand + "\" onclick=\"C" + i + "_info.style.display = jsDisplay(C" + i + "_info.style.display == 'none');\">" + help.Substring(0, pos) + ToolTip.HelpIcon(null, null, null) + "</span><div id=\"C" + i + "_info\" style=\"display:none\">" + help.Substring(pos + 7) + "</div>";
				l.Text = help;
			} else if (HelpType(i) == "1" && HelpQuery(i) != 0) {
				QueryBuilder q = new QueryBuilder(HelpQuery(i), this, user, conn, false);
				if (q.ID != 0) {
					q.ExcludeAllColumns();
					q.Include(q.ColumnInfo);
					StringBuilder sb = new StringBuilder();
					DbCommand cmd = new DbCommand(q.GetQuery(0), conn);
					DbDataReader dr = cmd.ExecuteReader();
					while (dr.Read()) {
						if (sb.Length != 0) sb.Append("<br>");
						sb.Append("<nobr>");
						sb.Append(dr[0]);
						sb.Append("</nobr>");
					}
					dr.Close();
					cmd.Dispose();
					l.Text = sb.ToString();
				}
				q.Dispose();
				q = null;
			}
			// Puts a non-breaking space in empty help unless the next row snaps onto this one.
			if (fillEmpty && l.Text.Length == 0 && !SnapToPrevious_NextControl(i)) l.Text = "&nbsp;";
		}

		/// <summary>
		/// Returns the initial value for a row according to its default type. Some types change the
		/// controls or output script instead and return an empty string.
		/// </summary>
		public string DefaultValue(int i, HtmlTable Table1, TextBox tb, Literal lJavaScript) {
			switch (DefaultType(i)) {
				case 0:
					string s = Default(i);
					if (s == "#lastvalue#") return LastValue(i, true);
					else if (s == "#lastvalue2#") return LastValue(i, false);
					else if (Type(i) == "MultiListBox") {
						StringAnalyzer.Eval(ref s, ds == null ? null : ds.newdata, null, null, this, null, false, false, user, conn);
						// MultiListBox defaults separate items with ';', which are turned into tab
						// characters, so "a;b" becomes "a", tab, "b".
						return s.Replace(';', global::System.Convert.ToChar(9));
					} else {
						StringAnalyzer.Eval(ref s, ds == null ? null : ds.newdata, null, null, this, null, false, false, user, conn);
						return s;
					}
				case 1:
					return user.LoginName;
				case 2:
					return user.FormatDate(DateTime.Now);
				case 3:
					return DateTime.Now.ToString("HH:mm");
				case 4:
					return user.FormatDateTime(DateTime.Now);
				case 5:
					return QueryValue(i);
				case 6:
					// Type 6 writes a script that assigns the evaluated default on the client, and
					// returns an empty string below.
					if (lJavaScript != null) lJavaScript.Text = Client.JavaScript(ReplaceVariables("#" + DbName(i) + "#.value = " + Default(i) + ";", true));
					break;
				case 8:
					if (Validation(i) == "Integer" || Validation(i) == "Double" || Validation(i) == "Currency") {
						// Numeric columns get the largest existing value among records of the same
						// parent, or "0" when there is none. Other validations fall back to the
						// last value.
						string result = Data.ExecuteScalar("SELECT MAX(" + DbName(i) + ") FROM " + ds.FormInfo.DbName + (ds.FormInfo.View ? "_view" : "") + " WHERE pform = " + ds.PForm + " AND pid = " + ds.PID, conn);
						if (result.Length != 0) return result;
						return "0";
					}
					return LastValue(i, true);
				case 7:
				case 10:
				case 11:
				case 12:
					// String and integer columns of these types start empty and disabled. In user
					// mode their table is hidden unless the next row snaps onto this one, which is
					// why FillControls skips them.
					if (Validation(i) == "String" || Validation(i) == "Integer") {
						if (tb != null && Table1 != null) {
							tb.Enabled = false;
							if (usermode && !SnapToPrevious_NextControl(i)) Controls.SetDisplay(Table1.Style, false);
						}
						return "";
					}
					break;
				case 9:
					if (Validation(i) == "Integer") {
						// The next number is the largest existing value plus one, or "1" when the
						// parent has no records.
						string result = Data.ExecuteScalar("SELECT MAX(" + DbName(i) + ") + 1 FROM " + ds.FormInfo.DbName + (ds.FormInfo.View ? "_view" : "") + " WHERE pform = " + ds.PForm + " AND pid = " + ds.PID, conn);
						if (result != "") return result;
						return "1";
					}
					break;
			}
			if (Type(i) == "TextBox" && Validation(i) == "URL" && RequiredField(i)) return "http://";
			return "";
		}

		/// <summary>
		/// Reads this column from the current user's newest record by descending id, limited to the
		/// same parent when pformpid is true.
		/// </summary>
		public string LastValue(int i, bool pformpid) {
			return Data.ExecuteScalar("SELECT " + Data.TOP(1, conn.Driver) + DbName(i) + " FROM " + ds.FormInfo.DbName + " WHERE userid = " + user.ID + (pformpid ? " AND pform = " + ds.PForm + " AND pid = " + ds.PID : "") + " ORDER BY id DESC", conn);
		}

		/// <summary>
		/// Returns the first value of a query. For a MultiListBox it merges the tab-separated
		/// values of every row, dropping duplicates. Any failure returns the dictionary error text
		/// followed by "!".
		/// </summary>
		public string QueryValue(int i) {
			DbCommand cmd;
			QueryBuilder q;
			DbDataReader dr;
			string s;
			s = "";
			if (Query(i) != 0) {
				q = new QueryBuilder(Query(i), this, user, conn, false);
				if (q.ID != 0) {
					try {
						q.ExcludeAllColumns();
						q.Include(q.ColumnInfo);
						cmd = new DbCommand(q.GetQuery(Type(i) == "MultiListBox" ? 0 : 1), conn);
						dr = cmd.ExecuteReader();
						if (Type(i) == "MultiListBox") {
							ArrayList array;
							array = new ArrayList();
							while (dr.Read())
								if (dr[0].ToString().Length != 0)
									foreach (string _s in dr[0].ToString().Split(global::System.Convert.ToChar(9))) if (!array.Contains(_s)) array.Add(_s);
							s = Parser.Join(global::System.Convert.ToChar(9).ToString(), array);
						} else if (dr.Read()) s = dr[0].ToString();
						dr.Close();
						cmd.Dispose();
					} catch {
						s = user.Join("", user.Dictionary[318], "!");
					} finally {
						q.Dispose();
						q = null;
					}
				}
			}
			return s;
		}

		/// <summary>
		/// Adds each distinct, non-empty query value as a list item with translated text and the
		/// raw value. On failure it logs the query and adds a single error item.
		/// </summary>
		public void SetQueryValues(int i, ListItemCollection items) {
			if (ValuesQuery(i) != 0) {
				string s = "";
				QueryBuilder q = new QueryBuilder(ValuesQuery(i), this, user, conn, false);
				if (q.ID != 0) {
					try {
						ArrayList array = new ArrayList();
						q.ExcludeAllColumns();
						q.Include(q.ColumnInfo);
						DbCommand cmd = new DbCommand(s = q.GetQuery(0, ColumnInfo.SortColumn(q.ColumnInfo.Type) && q.ColumnInfo.ID == q.SortColumnInfo.ID), conn);
						DbDataReader dr = cmd.ExecuteReader();
						while (dr.Read())
							if (dr[0].ToString().Length != 0 && !array.Contains(dr[0].ToString())) array.Add(dr[0].ToString());
						dr.Close();
						cmd.Dispose();
						foreach (string b in array) items.Add(new ListItem(user.Translate(b), b));
					} catch (Exception ex) {
						Log.WriteToLogsDirectory("System", "Read " + Type(i) + " Values * " + s + " ERROR " + ex.Message);
						items.Add(user.Join("", user.Dictionary[318], "!"));
					} finally {
						q.Dispose();
						q = null;
					}
				}
			}
		}

		/// <summary>
		/// Writes the wrapping markup and spacers for snapped rows in user mode. A snap group opens
		/// a table at its first row and closes it after its last row, and spacing uses the previous
		/// call's width and type.
		/// </summary>
		public void SetupSnap(int i, Literal snap, Literal snap2, HtmlTable Table1, Literal f0, Literal f1, Literal lHelp) {
			if (adminmode) return;
			bool hidden = HiddenControl(i);
			if (ValidSnap(i)) {
				// The last row of a group closes the table opened at the first row.
				bool lastsnap = i == Count - 1 || i < Count - 1 && !SnapToPrevious(i + 1);
				snap.Text = "<td vAlign=\"top\">";
				snap2.Text = "</td>" + (lastsnap ? "</tr></table>" : "");
				Table1.Attributes["max0"] = "x";
				if (ButtonOrDataGrid(Type(i))) {
					foreach (HtmlTableRow tr in Table1.Rows) tr.Cells[0].Visible = tr.Cells[1].Visible = false;
					Table1.Attributes["max2"] = "x";

					int w = 1, width, size;
					// The last button of a group is pushed right to line up with max[1]. With
					// max[1] = 300 and a group width of 250, the spacer is 50, plus 4 after a
					// button or minus 1 otherwise.
					if (Type(i) == "Button" && !SnapToPrevious_NextControl(i)) {
						Table1.Rows[1].Cells[2].Style["padding-right"] = "5px";
						if (lHelp.Text == "&nbsp;") {
							Table1.Rows[0].Cells[3].Style["display"] = Table1.Rows[1].Cells[3].Style["display"] = "none";
						} else {
							size = TotalRealWidth_Button(i - 1);
							if (size == 0) size = TotalRealWidth(i - 1);
							if (size != 0 && size < max[1]) {
								Table1.Attributes["maxbutton"] = "true";
								w = max[1] - size;
								if (TotalRealWidth(i) != 0)
									if (Type(i - 1) == "Button") w += 4; else w--;
							}
						}
					}
					if (f1 != null) f1.Text = "<div class=\"fx\" style=\"width:" + w + "px\"></div>";
				} else {
					if (!hidden) {
						// The spacer is the padding minus the previous width and 2. Padding 150
						// after a 132px field gives 16px, and results of 1 or less give an empty
						// spacer. After buttons or grids the full padding is used.
						int padding = Padding(i) - (ButtonOrDataGrid(prevtype) ? 0 : prevrealwidth + 2);
						if (padding > 1) f0.Text = "<div class=\"fx\" style=\"width:" + padding + "px\"></div>";
						else f0.Text = "<div class=\"fx\"></div>";
						// A padded last field takes up whatever is left of max[1], never less than
						// 0.
						int w = lastsnap && Padding(i) > 0 ? max[1] - TotalRealWidth(i) : 0;
						if (w < 0) w = 0;
						f1.Text = "<div class=\"fx\" style=\"width:" + (RealWidth(i, null) + w) + "px\"></div>";
					}
					if (SnapToPrevious_NextControl(i)) Table1.Attributes["max2"] = "x";
				}
				if (!hidden) if (lHelp != null) if (lHelp.Text.Length == 0) ((HtmlTableCell) lHelp.Parent).Style["display"] = "none";
			} else if (SnapToPrevious_NextControl(i)) {
				snap.Text = "<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\"><tr><td vAlign=\"top\" height=\"100%\">";
				snap2.Text = "</td>";
				Table1.Attributes["max2"] = "x";
				if (!hidden) {
					Table1.Height = Table1.Rows[1].Height = Table1.Rows[1].Cells[1].Height = "100%";
					if (ButtonOrDataGrid(Type(i))) {
						if (f1 != null) f1.Text = "<div class=\"fx\"></div>";
					} else {
						f1.Text = "<div class=\"fx\" style=\"width:" + RealWidth(i, null) + "px\"></div>";
					}
					if (lHelp != null) if (lHelp.Text.Length == 0) ((HtmlTableCell) lHelp.Parent).Style["display"] = "none";
				}
			}
			// Only visible rows update the previous width and type, so hidden rows are stepped
			// over.
			if (!hidden) {
				prevrealwidth = RealWidth(i, null);
				prevtype = Type(i);
			}
		}

		/// <summary>
		/// Only these types can be hidden. The flag is ignored for all other types.
		/// </summary>
		private bool HiddenControl(int i) {
			return Hidden(i) && (Type(i) == "TextBox" || Type(i) == "TextArea" || Type(i) == "CheckBox" || Type(i) == "ForeignKey" || Type(i) == "AutoSum" || Type(i) == "Button");
		}

		private bool ButtonOrDataGrid(string type) {
			return type == "Button" || type == "DataGrid" || type == "LiteDataGrid";
		}

		/// <summary>
		/// A snap counts only when the previous row is a type that can be snapped onto.
		/// </summary>
		public bool ValidSnap(int i) {
			return SnapToPrevious(i) && i > 0 && SnapType(Type(i - 1));
		}

		/// <summary>
		/// In user mode, help is dropped when the next row snaps onto this one.
		/// </summary>
		private bool HideHelp(int i) {
			return usermode && SnapToPrevious_NextControl(i);
		}

		private bool SnapType(string type) {
			return type == "TextBox" || type == "TextArea" || type == "RichTextBox" || type == "ComboBox" || type == "ListBox" || type == "MultiListBox" || type == "Radio" || type == "CheckBox" || type == "ForeignKey" || type == "DatePicker" || type == "AutoSum" || type == "Button" || type == "DataGrid" || type == "LiteDataGrid";
		}

		/// <summary>
		/// Closes an open tab before starting the next one. Tab ids run divTab_0, divTab_1 and so
		/// on.
		/// </summary>
		public string StartTab() {
			string s = OpenTab ? "</td></tr></table><!-- END TAB -->" : "";
			s += "<!-- START TAB --><table id=\"divTab_" + Tab++ + "\" width=\"100%\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"border-bottom:#919b9c 1px solid;\"><tr><td>";
			OpenTab = true;
			return s;
		}

		public string FinishTab() {
			OpenTab = false;
			return "</td></tr></table><!-- END TAB -->";
		}
	}
}
