/*
 * Runs the stored script lines of one form and one action, which is a record event, a column or a
 * view field encoded by Vf2N. The constructor loads the lines into Commands and sizes the
 * variables array. Execute then walks the lines through lineIndex and dispatches on each line's
 * type. Lines read and write variables and the current record through a DataSaverSynchro. Other
 * records change only through Insert, Update and Delete actions queued in scriptactions; GetData
 * and IsDeleted overlay that queue on later queries, and UpdateDatabase applies it once.
 * Afterwards ExecuteScheduledScripts runs queued follow-up scripts and ExecuteRedirects sends the
 * page on.
 */
namespace DravaTor.C
{
	using System;
	using System.Text;
	using System.Data;
	using System.Collections;

	public class Script : IDisposable
	{
		/// <summary>
		/// Connection used while loading: the cached or queried lines and the column info come from
		/// it, and ExecuteScheduledScripts opens the follow-up scripts' transactions on it. When
		/// the constructor gets null, it opens its own connection here and closes it before
		/// returning.
		/// </summary>
		public DbConnection conn;
		/// <summary>
		/// Connection used for nearly everything during a run: queries, column and mail lookups,
		/// processing flags, and the cache check in the constructor.
		/// </summary>
		public DbConnection conn2;
		/// <summary>
		/// Command handed to Execute; SendEmail writes through it and returns without doing
		/// anything while it is still null.
		/// </summary>
		public DbCommand cmd;
		/// <summary>
		/// Script lines in run order (sortid, then id), one row per line, read through the typed
		/// accessors at the end of the class. Its line column is rewritten during a run to hold the
		/// For counters.
		/// </summary>
		public DataTable Commands;
		public User user;
        /// <summary>
        /// Variables numbered 1..VariableCount. Slot 0 is allocated, but every name and loop-group
        /// walk starts at 1, and variable number 0 in a line means no variable.
        /// </summary>
        public ScriptVariable[] variables;
		/// <summary>
		/// Selects which event the lines belong to; IsOnClick counts any action above 0 or below
		/// -10 as a button script.
		/// </summary>
		int form;
		int action;
		/// <summary>
		/// When true, queued updates, inserts and deletes carry the Links ids of their form;
		/// otherwise their links argument is null.
		/// </summary>
		bool synchro;
		System.Web.UI.Page page;
		internal ExtendedViewFieldInfo evi;
		/// <summary>
		/// Column info of the script's form, built only when the script has lines; ct, cv and
		/// dbname look columns up in it, and its nid holds the id of the last insert (NID).
		/// </summary>
		internal ExtendedColumnInfo eci;
		/// <summary>
		/// Parser for numbers in the user's language, used by ConvertStringToObject and
		/// CalculateMax1.
		/// </summary>
		internal LexicalAnalyzer la;
		/// <summary>
		/// Run-local memory of numbers issued by CalculateMax1: column (c), number (n) and the
		/// value of the grouping column (exmax1), sorted by n descending so the first filtered row
		/// is the highest.
		/// </summary>
		DataTable max1;
		public bool Test=false;
		/// <summary>
		/// Numbers of the variables driven by an open For, including the variables grouped with it;
		/// ExceptionIfLoopVariable refuses to reassign them.
		/// </summary>
		ArrayList loopvariables=new ArrayList();
		/// <summary>
		/// Pending Insert, Update and Delete actions in the order lines queued them; the database
		/// is untouched until UpdateDatabase.
		/// </summary>
		ArrayList scriptactions=new ArrayList();
		/// <summary>
		/// Flags read after a run: ExecuteRedirects uses ssave and semail, and the IgnoreRecords
		/// lines set snewrecord.
		/// </summary>
		public bool ssave;
		public bool sback;
		public bool semail;
		public bool snewrecord;
		public bool skipsave;
		public bool skipdelete;
		/// <summary>
		/// Set to true whenever a line changes the current record through ds or queues an action;
		/// nothing here clears it.
		/// </summary>
		public bool updateform;
		/// <summary>
		/// Created with one row and no columns; if columns appear during a run, Execute passes it
		/// to DefaultValues.Save when a session exists.
		/// </summary>
		public System.Data.DataTable defaultvalues;
		/// <summary>
		/// True only while AnalyzeComment evaluates the current line's comment; every
		/// ReplaceVariables call resets it, and StringAnalyzer.Eval receives it through this
		/// script.
		/// </summary>
		public bool IsComment;
		/// <summary>
		/// Execute clears this before each protectscript comment is evaluated; any text left in it
		/// afterwards aborts the run with that message.
		/// </summary>
		public string ProcessingError;
		/// <summary>
		/// Zero-based index of the running line. Jumps set it one short of their target because the
		/// main loop increments it after every line.
		/// </summary>
		public int lineIndex;
		/// <summary>
		/// Drops the cached script lines together with the mail builder, expression builder, select
		/// and new-record caches that script lines read, so all of them reload.
		/// </summary>
		public static void ClearCache(bool disableCacheForAWhile, DbConnection conn)
		{
			Cache.Clear("sngscript", 0, disableCacheForAWhile, conn);
			
			MailBuilder.ClearCache(disableCacheForAWhile, conn);
			ExpressionBuilder.ClearCache(disableCacheForAWhile, conn);
			Cache.Clear("sselect", 0, disableCacheForAWhile, conn);
			Cache.Clear("snewrecord", 0, disableCacheForAWhile, conn);
		}
		/// <summary>
		/// Turns a view field id into the action of its button scripts and back: a view field n
		/// gives -10 - n, below the record events -5 to 0, and the same call decodes it.
		/// </summary>
		public static int Vf2N(int n)
		{
			// Applied twice it gives back n: view field 3 becomes -13, and Vf2N(-13) is 3. Because
			// -13 is below -10, IsOnClick holds for that action.
			return -10 - n;
		}
		/// <summary>
		/// Flags the scripts of a form and action as running in sngscript_processing and returns
		/// the flag's row id; with value false the row is added unflagged.
		/// </summary>
		public static int SetProcessing(int form, int action, bool value, DbConnection conn)
		{
			DbCommand cmd=new DbCommand("SELECT id FROM sngscript_processing WHERE form = @form AND action = @action", conn);
			cmd.AddParameter("@form", form);
			cmd.AddParameter("@action", action);
			// An id of 0 is taken as no row yet, so the flag row is created on first use.
			int id=cmd.ExecuteScalar2();
			cmd.Dispose();
			if(id==0)
			{
				DataSaver ds=new DataSaver("sngscript_processing", 0, new DbCommand(conn));
				ds.Add("form", form);
				ds.Add("action", action);
				// Stored as bool.ToString() text, which GetProcessing reads back through
				// Parser.ToBool.
				ds.Add("processing", value.ToString());
				return ds.Execute();
			}
			// The row exists: update its flag and return the same id so Execute can clear it
			// later.
			SetProcessing(id, value, conn);
			return id;
		}
		/// <summary>
		/// Sets or clears the running flag of the sngscript_processing row id.
		/// </summary>
		public static void SetProcessing(int id, bool value, DbConnection conn)
		{
			DbCommand cmd=new DbCommand("UPDATE sngscript_processing SET processing = @processing WHERE id = @id", conn);
			cmd.AddParameter("@processing", value.ToString());
			cmd.AddParameter("@id", id);
			cmd.ExecuteNonQuery();
			cmd.Dispose();
		}
		/// <summary>
		/// Whether the scripts of the form and action are running now (protectScript).
		/// </summary>
		public static bool GetProcessing(int form, int action, DbConnection conn)
		{
			DbCommand cmd=new DbCommand("SELECT processing FROM sngscript_processing WHERE form = @form AND action = @action", conn);
			cmd.AddParameter("@form", form);
			cmd.AddParameter("@action", action);
			object o=cmd.ExecuteScalar();
			cmd.Dispose();
			return Parser.ToBool(o);
		}
		/// <summary>
		/// Actions of follow-up scripts; ExecuteScheduledScripts runs them in list order.
		/// </summary>
		public ArrayList sscript=new ArrayList();
		/// <summary>
		/// Redirect targets for ExecuteRedirects; 0 or null means no redirect of that kind.
		/// </summary>
		public int sviewpage=0;
		public int sform=0;
		public int sid=0;
		public string surl=null;
		/// <summary>
		/// Usable variable count: 5 when the script has no lines; otherwise the vc column of the
		/// first line, with 0 read as 15.
		/// </summary>
		public int VariableCount=5;
		/// <summary>
		/// Set by UpdateDatabase so the queue is applied at most once.
		/// </summary>
		bool saved=false;
		/// <summary>
		/// Record events lie between -5 and 0. Button scripts use Vf2N values below -10 and column
		/// scripts use positive actions, which is what IsOnClick checks.
		/// </summary>
		public const int OnBeforeSave=0;
		public const int OnAfterSave=-1;
		public const int OnBeforeDelete=-2;
		public const int OnAfterOpen=-3;
		public const int OnBeforeOpen=-4;
		public const int OnAfterDelete=-5;
		
		/// <summary>
		/// The scripts of a form and action for the current user, without synchronisation or page.
		/// </summary>
		public Script(int form, int action, DbConnection conn, DbConnection conn2)
			: this(form, action, false, null, User.Current, conn, conn2)
		{
		}
		//-------------------------------------------------------
		//creator
		//-------------------------------------------------------
		public 
		Script(	int form,
				int action,
				bool synchro,
				System.Web.UI.Page page,
				User user,
				DbConnection conn,
				DbConnection conn2)
		{
			// Loads the lines of form and action from the sngscript cache, filtered by form and
			// action and ordered by sortid then id, or straight from the table. A null conn makes
			// the constructor open a temporary connection and close it before returning.
			bool doDisposeConn=conn==null;
			if(doDisposeConn) 
			
			{conn=new DbConnection(Conn.ConnectionString); conn.Open();}
			
			this.form=form;
			this.action=action;
			this.synchro=synchro;
			this.page=page;
			this.user=user;
			this.conn=conn;
			this.conn2=conn2;
			
			// The cache check runs on conn2, while the rows are fetched on conn.
			if(Cache.UseCache("sngscript", 0, conn2)) 
			{
				ArrayList rows=Cache.ArrayList("sngscript", 0, "", "sortid, id", "form", form, "action", action, conn);
				
				if(rows==null || rows.Count==0)
				{
					// No cached lines: an empty table without columns; with zero rows no column
					// info is built and VariableCount stays 5.
					Commands=new System.Data.DataTable();
				}
				else
				{
					// Cached rows still belong to the cache's table. An empty clone of its schema
					// is therefore filled with new rows built from their values, so rewriting a
					// For counter in Commands leaves the cached rows alone.
					Commands=((DataRow)rows[0]).Table.Clone();
					
					foreach(DataRow row in rows)
					{
						Commands.Rows.Add(row.ItemArray);
					}
				}
			}
			else
			{
				Commands=Data.Get("SELECT * FROM sngscript WHERE form = "+form+" AND action = "+action+" ORDER BY sortid, id", conn);
			}
			
			if(Commands.Rows.Count!=0)
			{
				
				eci=new ExtendedColumnInfo(form, true, true, false, false, null, user, conn);
				// Save writes vc onto every line of the form and action, so the first row is
				// enough.
				VariableCount=Parser.ToInt32(Commands.Rows[0]["vc"]);
				
				if(VariableCount==0) VariableCount=15;
			}
			
			// One extra slot lets variables be numbered from 1: vc 15 gives 16 slots.
			variables=new ScriptVariable[1+VariableCount];
			for(int i=0; i<variables.Length; i++) 
			
			variables[i]=new ScriptVariable();
			la=new LexicalAnalyzer(user.Language);
			max1=new DataTable();
			// Columns: c is the column id, n an issued number, and exmax1 the grouping value as
			// text.
			max1.Columns.Add("c", typeof(int));
			max1.Columns.Add("n", typeof(int));
			max1.Columns.Add("exmax1", typeof(string));
			
			max1.DefaultView.Sort="n DESC";
			
			// A single empty row, so values can be set once columns are added.
			defaultvalues=new DataTable();
			defaultvalues.Rows.Add(defaultvalues.NewRow());
			
			if(doDisposeConn)
			{
				conn.Close(); conn.Dispose();
			}
		}
		//-------------------------------------------------------
		//destructor
		//-------------------------------------------------------
		public void 
		Dispose()
		{
			// Releases the line table, the numbering memory and every queued action; afterwards
			// the script can neither run nor apply its queue.
			Commands.Dispose();
			Commands=null;
			
			max1.Dispose();
			max1=null;
			
			foreach(object o in scriptactions)
			{
				if(o is ScriptActions.Insert) {((ScriptActions.Insert)o).Dispose();}
				else if(o is ScriptActions.Update) {((ScriptActions.Update)o).Dispose();}
				else if(o is ScriptActions.Delete) {((ScriptActions.Delete)o).Dispose();}
			}
		}
		//-------------------------------------------------------
		//save
		//-------------------------------------------------------
		public static void 
		Save(
			int form, 
			int action,
			int variableCount,
			DbConnection conn)
		{
			// Writes the count onto every line of the form and action, because the constructor
			// reads it from whichever line sorts first.
			DbCommand cmd=new DbCommand("UPDATE sngscript SET vc = "+variableCount+" WHERE form = "+form+" AND action = "+action, conn);
			cmd.ExecuteNonQuery();
			cmd.Dispose();
		}
		//-------------------------------------------------------
		//SetupFirst
		//-------------------------------------------------------
		public void
		SetupFirst(System.Web.UI.HtmlControls.HtmlTable table, int i, System.Web.UI.HtmlControls.HtmlGenericControl lbl, System.Web.UI.WebControls.ImageButton ibDelete)
		{
			// i is a zero-based line index, or -1 for the slot after the last line. Each line's
			// drag handle is keyed by its row id, and the line matching DragDrop.ActiveItem is
			// shown selected.
			if(i==-1)
			{
				DragDrop.Setup(table, -1, conn.ClientEvents);
			}
			else
			{
				DragDrop.Setup(table, (int)Commands.Rows[i]["id"], conn.ClientEvents);
				if(DragDrop.ActiveItem==(int)Commands.Rows[i]["id"])
				{
					DragDrop.SelectItem(table, conn.ClientEvents);
				}

				// Labels are 1-based: index 0 shows as "1:".
				lbl.InnerText=(i+1)+":";
				
				// ibDelete is optional; when given, it gets a tooltip and a delete confirmation
				// from the user's dictionary.
				if(ibDelete!=null)
				{
					ibDelete.ToolTip=user.Dictionary[253];
					Client.ActivateDelete(ibDelete, user.Dictionary[158], user);
				}
			}
		}
		//-------------------------------------------------------
		//FillLine
		//-------------------------------------------------------
		public void
		FillLine(System.Web.UI.WebControls.Literal template)
		{
			// Builds the jump-target list: each item's text is the 1-based line number and its
			// value the zero-based index, plus a last item with value -1. GotoLine reads these
			// values: an index makes that line run next, and -1 ends the script.
			System.Web.UI.WebControls.DropDownList dlLine=new System.Web.UI.WebControls.DropDownList();
			for(int i=0; i<Commands.Rows.Count; i++) dlLine.Items.Add(new System.Web.UI.WebControls.ListItem((i+1).ToString(), i.ToString()));
			dlLine.Items.Add(new System.Web.UI.WebControls.ListItem(user.Dictionary[313], "-1"));
			Controls.FillTemplate(template, dlLine);
		}

		//-------------------------------------------------------
		//ct
		//-------------------------------------------------------
		string
			ct(int id)
		{
			// Control type of a column id. Ids 1 and -1 to -4 are the record's system columns
			// named in dbname and count as TextBox. Any other id is looked up in the form's
			// columns, and an unknown id gives null.
			if(
				id==1 ||
				id==-1 ||
				id==-2 ||
				id==-3 ||
				id==-4)
			{return "TextBox";}
			
			for(int i=0; i<eci.Count; i++)
			{
				if(eci.ID(i)==id) return eci.Type(i);
			}

			return null;
		}
		//-------------------------------------------------------
		//cv
		//-------------------------------------------------------
		string
			cv(int id)
		{
			// Type name used in type checks. System columns are Integer; other columns take
			// DbType.GetType of their control type and validation. An unknown id gives null, which
			// matches no real type in the mismatch checks.
			if(
				id==1 ||
				id==-1 ||
				id==-2 ||
				id==-3 ||
				id==-4)
			{return "Integer";}

			for(int i=0; i<eci.Count; i++)
			{
				if(eci.ID(i)==id) return DravaTor.DbType.GetType(eci.Type(i), eci.Validation(i));
			}

			return null;			
		}
		//-------------------------------------------------------
		//dbname
		//-------------------------------------------------------
		string
			dbname(int id)
		{
			// Database name of a column id: the five system ids map to fixed names, and every
			// other id comes from the form's column info.
			switch(id)
			{
				case 1:
					return "id";
				case -1:
					return "pid";
				case -2:
					return "pform";
				case -3:
					return "pid2";
				case -4:
					return "id2";
			}

			for(int i=0; i<eci.Count; i++)
			{
				if(eci.ID(i)==id) return eci.DbName(i);
			}

			return null;			
		}
		//-------------------------------------------------------
		//ErrorMessage
		//-------------------------------------------------------
		public string
			ErrorMessage()
		{
			return ErrorMessage(user.Join(" ", user.Dictionary[532], lineIndex+1));
		}
		public string
			ErrorMessage(string header)
		{
			// Every script error starts with the action's name followed by the given header.
			return String.Format(user.Dictionary[837], Script2.ActionName(form, action, false, user, conn2), header);
		}
		//-------------------------------------------------------
		//Warning
		//-------------------------------------------------------
		string
			Warning()
		{
			// Same 1-based line number, used for the row-count warnings that Execute collects in
			// its output.
			return String.Format(user.Dictionary[1046], lineIndex+1);
		}
		//-------------------------------------------------------
		//OperatorError
		//-------------------------------------------------------
		string
			OperatorError(string ope, string v1, string v2)
		{
			return String.Format(user.Dictionary[704], ope, v1, v2);
		}
		//-------------------------------------------------------
		//ExceptionIfEmptyQuery
		//-------------------------------------------------------
		public void 
			ExceptionIfEmptyQuery(QueryBuilder qb)
		{
			// A QueryBuilder with ID 0 means the line names no query; it is rejected before its
			// form or column info is used.
			if(qb.ID==0)
			{
				throw new Exception(ErrorMessage()+user.Dictionary[312]);
			}
		}
		//-------------------------------------------------------
		//ExceptionIfNullType
		//-------------------------------------------------------
		public void 
			ExceptionIfNullType(string errorMessage, int var)
		{
			// A variable gets a type from a declaration, from a typed assignment or from a query
			// read; using it before any of these is an error that names the variable.
			if(variables[var].DbType==null)
			{
				throw new Exception(errorMessage+String.Format(user.Dictionary[1030], ScriptVariable.ListItem(var).Text));
				
			}
		}
		public void 
			ExceptionIfNullType(int var)
		{
			ExceptionIfNullType(ErrorMessage(), var);
		}
		//-------------------------------------------------------
		//ExceptionIfLoopVariable
		//-------------------------------------------------------
		public void 
			ExceptionIfLoopVariable(int var)
		{
			// Variables in loopvariables belong to a running For and cannot be reassigned,
			// redeclared or read into until that loop ends.
			if(loopvariables.Contains(var))
			{
				throw new Exception(ErrorMessage()+String.Format(user.Dictionary[1031], ScriptVariable.ListItem(var).Text));
			}
		}
		//-------------------------------------------------------
		//ExceptionIfTypeDismatch
		//-------------------------------------------------------
		public void 
			ExceptionIfTypeDismatch(string v1, string v2)
		{
			// Plain comparison of type names, so Integer and Double do not match.
			if(v1!=v2)
			{
				throw new Exception(ErrorMessage()+String.Format(user.Dictionary[122], v2, v1));
				
			}
		}
		public void 
			ExceptionIfTypeDismatch(string v1, string v2, int ope)
		{
			// An Integer target fed from a Date with operator 2 is allowed, because Calculate
			// turns a date minus a date into a whole number of days.
			if(v1=="Integer" && v2=="Date" && ope==2) return;
			ExceptionIfTypeDismatch(v1, v2);
		}
		//-------------------------------------------------------
		//ExceptionIfTypeDismatch2
		//-------------------------------------------------------
		public void 
			ExceptionIfTypeDismatch(string v1, int ope, string v2)
		{
			// Comparison variant: the error names the comparison operator instead of only the two
			// types.
			if(v1!=v2)
			{
				throw new Exception(ErrorMessage()+OperatorError(Script2.li_EqualTo(ope, user).Text, v1, v2));
			}
		}
		//-------------------------------------------------------
		//Calculate
		//-------------------------------------------------------
		public object
			Calculate(
			object value1, 
			int ope,
			object value2,
			string v1,
			string v2,
			string v3)
		{
			// v1 is the target type, v2 the left operand's type and v3 the right operand's.
			// Different operand types are accepted only for a Date with operator 1 or 2 and an
			// Integer.
			if(v2!=v3)
			{
				if(!(v2=="Date" && (ope==1 || ope==2) && v3=="Integer"))
				{
					throw new Exception(ErrorMessage()+OperatorError(Script2.li_Operator(ope).Text, v2, v3));
				}
			}

			// Both sides become arrays, so single values and multi-valued variables share one
			// path; result element i comes from left element i.
			object[] values1=ScriptVariable.Values(value1, true);
			object[] values2=ScriptVariable.Values(value2, true);
			object[] values=new object[values1.Length];

			// No right-hand values: the result is a copy of the left side, and it is returned as
			// an array only when value1 was one.
			if(values2.Length==0)
			{
				for(int i=0; i<values.Length; i++)
				{
					values[i]=values1[i];
				}
				
				if(value1 is object[])
				{
					return values;
				}

				return values[0];
			}			

			// Mismatched lengths shrink the right side to its first element, which then applies to
			// every left element: {1,2,3} plus {10,20} works as {1,2,3} plus {10} and gives
			// {11,12,13}.
			if(values1.Length!=values2.Length && values2.Length>1) values2=new object[]{values2[0]};			
			
			// True only when the lengths still differ after the shrink, for example three left
			// values and one right value; with 1 and 1 it is false.
			bool singleValue2=values1.Length!=values2.Length;
            
			switch(v2)
			{
				// Strings allow only operator 1, which concatenates: "ab" and "c" give "abc".
				case "String":
					if(ope!=1) throw new Exception(ErrorMessage()+OperatorError(Script2.li_Operator(ope).Text, v2, v3));
					
					for(int i=0; i<values.Length; i++)
					{
						values[i]=Parser.ToString(values1[i])+Parser.ToString(values2[singleValue2 ? 0 : i]);
					}
					
					break;

				// Operators 1 to 4 add, subtract, multiply and divide; any other operator leaves
				// every result element null, as the array was created empty.
				case "Integer":
					switch(ope)
					{
						case 1:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=Parser.ToInt32(values1[i])+Parser.ToInt32(values2[singleValue2 ? 0 : i]);
							}
							break;
							
						case 2:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=Parser.ToInt32(values1[i])-Parser.ToInt32(values2[singleValue2 ? 0 : i]);
							}
							break;
							
						case 3:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=Parser.ToInt32(values1[i])*Parser.ToInt32(values2[singleValue2 ? 0 : i]);
							}
							break;
							
						case 4:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=Parser.ToInt32(values1[i])/Parser.ToInt32(values2[singleValue2 ? 0 : i]);
							}
							break;
					};

					break;

				case "Double":
					switch(ope)
					{
						case 1:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=
									Parser.ToDouble(values1[i])+
									Parser.ToDouble(values2[singleValue2 ? 0 : i]);
							}
							break;
							
						case 2:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=
									Parser.ToDouble(values1[i])-
									Parser.ToDouble(values2[singleValue2 ? 0 : i]);
							}
							break;
							
						case 3:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=
									Parser.ToDouble(values1[i])*
									Parser.ToDouble(values2[singleValue2 ? 0 : i]);
							}
							break;
							
						case 4:
							for(int i=0; i<values.Length; i++)
							{
								values[i]=
									Parser.ToDouble(values1[i])/
									Parser.ToDouble(values2[singleValue2 ? 0 : i]);
							}
							break;
					};

					break;

				// Dates reject operators 3 and 4.
				case "Date":
					if(ope==3 || ope==4)
						throw new Exception(ErrorMessage()+OperatorError(Script2.li_Operator(ope).Text, v2, v3));

					// An Integer target means date minus date. Both dates are cut to midnight, and
					// the tick difference is divided by the ticks in one day (10,000,000 per
					// second times 86,400), so three days of ticks give 3. An element that fails
					// to parse becomes null.
					if(v1=="Integer")
					{
						for(int i=0; i<values.Length; i++)
						{
							try
							{
								values[i]=
									(int)
									((
									DateTime.Parse(values1[i].ToString()).Date.Ticks-
									DateTime.Parse(values2[singleValue2 ? 0 : i].ToString()).Date.Ticks)/864000000000);
							}
							catch
							{
								values[i]=null;
							}
						}
					}
					else
					{
						// Otherwise the right operand's text and the sign go to Parser.Add; a
						// failing element is swallowed and stays null.
						if(ope==1)
						{
							for(int i=0; i<values.Length; i++)
							{
								try{
									values[i]=Parser.Add(DateTime.Parse(values1[i].ToString()), '+', Parser.ToString(values2[singleValue2 ? 0 : i]));
								}
								catch{}
							}
						}
						
						if(ope==2)
						{
							for(int i=0; i<values.Length; i++)
							{
								try{
									values[i]=Parser.Add(DateTime.Parse(values1[i].ToString()), '-', Parser.ToString(values2[singleValue2 ? 0 : i]));
								}
								catch{}
							}
						}
					}

					break;
			}

			// An array in gives an array out; a single left value returns element 0.
			if(value1 is object[])
			{
				return values;
			}

			return values[0];
		}
		//-------------------------------------------------------
		//Equals
		//-------------------------------------------------------
		public bool 
			Equals(object value1, object value2, string type, int ope)
		{
			// Compares value1 with value2 using operator ope under the given type name, mostly on
			// element 0 of each side.
			object[] values1=ScriptVariable.Values(value1, false);
			object[] values2=ScriptVariable.Values(value2, false);

			// An array left side with operator 3 or 4 tests whether any element equals the right
			// value, ignoring case: 3 returns true when one is found, 4 when none is. Operators 13
			// and 14 do the same with a prefix test. Both run before the null rules.
			if(value1 is object[])
			{
				if(ope==3 || ope==4)
				{
					if(Contains((object[])value1, values2[0]))
					{
						return ope==3;
					}
					else
					{
						return ope==4;
					}
				}
			}
			
			if(value1 is object[])
			{
				if(ope==13 || ope==14)
				{
					if(Begins((object[])value1, values2[0]))
					{
						return ope==13;
					}
					else
					{
						return ope==14;
					}
				}
			}
			
			// From here on, DBNull and null are treated alike.
			if(values1[0]==DBNull.Value) values1[0]=null;
			if(values2[0]==DBNull.Value) values2[0]=null;

			// Null rules: two empty sides count as equal and one empty side as unequal. Bigger and
			// Smaller are false when either side is empty. Blank and NotBlank look only at the
			// left side and always return here.
			if(ope==(int)OperatorsOnlyForDates.EqualTo || 
				ope==(int)OperatorsOnlyForIntegers.BiggerOrEqual ||
				ope==(int)OperatorsOnlyForIntegers.SmallerOrEqual)
			{
				if(values1[0]==null && values2[0]==null) return true;
				if(values1[0]==null || values2[0]==null) return false;
			}
			else
			{
				if(ope==(int)OperatorsOnlyForDates.NotEqualTo)
				{
					if(values1[0]==null && values2[0]==null) return false;
					if(values1[0]==null || values2[0]==null) return true;
				}
				if(ope==(int)OperatorsOnlyForIntegers.Bigger || ope==(int)OperatorsOnlyForIntegers.Smaller)
				{
					if(values1[0]==null || values2[0]==null) return false;
				}
				if(ope==(int)OperatorsOnlyForDates.NotBlank)
				{
					if(values1[0]==null) return false;
					if(values1[0]!=null) return true;
				}
				if(ope==(int)OperatorsOnlyForDates.Blank)
				{
					if(values1[0]==null) return true;
					if(values1[0]!=null) return false;
				}
			}
			
			// The remaining cases compare element 0 of each side. Strings are compared after
			// ToLower, so case is ignored, and an operator that does not belong to the type throws
			// an error naming it.
			switch(type)
			{
				case "String":
					switch(ope)
					{
						case (int)OperatorsForStrings.EqualTo:
							return Parser.ToString(values1[0]).ToLower()==Parser.ToString(values2[0]).ToLower();
						case (int)OperatorsForStrings.NotEqualTo:
							return Parser.ToString(values1[0]).ToLower()!=Parser.ToString(values2[0]).ToLower();
						case (int)OperatorsForStrings.Contains:
							return Parser.ToString(values1[0]).ToLower().IndexOf(Parser.ToString(values2[0]).ToLower())!=-1;
						case (int)OperatorsForStrings.DoesNotContain:
							return Parser.ToString(values1[0]).ToLower().IndexOf(Parser.ToString(values2[0]).ToLower())==-1;
						case (int)OperatorsForStrings.Begins:
							return Parser.ToString(values1[0]).ToLower().StartsWith(Parser.ToString(values2[0]).ToLower());
						case (int)OperatorsForStrings.DoesNotBegin:
							return !Parser.ToString(values1[0]).ToLower().StartsWith(Parser.ToString(values2[0]).ToLower());
						default:
							throw new Exception(ErrorMessage()+OperatorError(Script2.li_EqualTo(ope, user).Text, type, type));
					};
				
				case "Integer":
					switch(ope)
					{
						case (int)OperatorsOnlyForIntegers.EqualTo:
							return Parser.ToInt32(values1[0])==Parser.ToInt32(values2[0]);
						case (int)OperatorsOnlyForIntegers.NotEqualTo:
							return Parser.ToInt32(values1[0])!=Parser.ToInt32(values2[0]);
						case (int)OperatorsOnlyForIntegers.Bigger:
							return Parser.ToInt32(values1[0])>Parser.ToInt32(values2[0]);
						case (int)OperatorsOnlyForIntegers.BiggerOrEqual:
							return Parser.ToInt32(values1[0])>=Parser.ToInt32(values2[0]);
						case (int)OperatorsOnlyForIntegers.Smaller:
							return Parser.ToInt32(values1[0])<Parser.ToInt32(values2[0]);
						case (int)OperatorsOnlyForIntegers.SmallerOrEqual:
							return Parser.ToInt32(values1[0])<=Parser.ToInt32(values2[0]);
						default:
							throw new Exception(ErrorMessage()+OperatorError(Script2.li_EqualTo(ope, user).Text, type, type));
					}

				case "Double":
					switch(ope)
					{
						case (int)OperatorsOnlyForIntegers.EqualTo:
							return Parser.ToDouble(values1[0])==Parser.ToDouble(values2[0]);
						case (int)OperatorsOnlyForIntegers.NotEqualTo:
							return Parser.ToDouble(values1[0])!=Parser.ToDouble(values2[0]);
						case (int)OperatorsOnlyForIntegers.Bigger:
							return Parser.ToDouble(values1[0])>Parser.ToDouble(values2[0]);
						case (int)OperatorsOnlyForIntegers.BiggerOrEqual:
							return Parser.ToDouble(values1[0])>=Parser.ToDouble(values2[0]);
						case (int)OperatorsOnlyForIntegers.Smaller:
							return Parser.ToDouble(values1[0])<Parser.ToDouble(values2[0]);
						case (int)OperatorsOnlyForIntegers.SmallerOrEqual:
							return Parser.ToDouble(values1[0])<=Parser.ToDouble(values2[0]);
						default:
							throw new Exception(ErrorMessage()+OperatorError(Script2.li_EqualTo(ope, user).Text, type, type));
					};

				// Dates are parsed from their string form, so text that does not parse throws from
				// DateTime.Parse.
				case "Date":
					switch(ope)
					{
						case (int)OperatorsOnlyForDates.EqualTo:
							return DateTime.Parse(Parser.ToString(values1[0]))==DateTime.Parse(Parser.ToString(values2[0]));
						case (int)OperatorsOnlyForDates.NotEqualTo:
							return DateTime.Parse(Parser.ToString(values1[0]))!=DateTime.Parse(Parser.ToString(values2[0]));
						case (int)OperatorsOnlyForDates.Bigger:
							return DateTime.Parse(Parser.ToString(values1[0]))>DateTime.Parse(Parser.ToString(values2[0]));
						case (int)OperatorsOnlyForDates.BiggerOrEqual:
							return DateTime.Parse(Parser.ToString(values1[0]))>=DateTime.Parse(Parser.ToString(values2[0]));
						case (int)OperatorsOnlyForDates.Smaller:
							return DateTime.Parse(Parser.ToString(values1[0]))<DateTime.Parse(Parser.ToString(values2[0]));
						case (int)OperatorsOnlyForDates.SmallerOrEqual:
							return DateTime.Parse(Parser.ToString(values1[0]))<=DateTime.Parse(Parser.ToString(values2[0]));
						default:
							throw new Exception(ErrorMessage()+OperatorError(Script2.li_EqualTo(ope, user).Text, type, type));
					}
			}

			// An unknown type name gives false.
			return false;
		}
		//-------------------------------------------------------
		//Contains
		//-------------------------------------------------------
		public bool 
			Contains(object[] values, object value)
		{
			// Whole-value match that ignores case: {"Red","Blue"} contains "blue".
			for(int i=0; i<values.Length; i++)
			{
				if(Parser.ToString(values[i]).ToLower()==
					Parser.ToString(value).ToLower())
					return true;
			}

			return false;
		}
		//-------------------------------------------------------
		//Begins
		//-------------------------------------------------------
		public bool 
			Begins(object[] values, object value)
		{
			// True when any element starts with value, ignoring case; an empty value matches any
			// element.
			for(int i=0; i<values.Length; i++)
			{
				if(Parser.ToString(values[i]).ToLower().
					StartsWith(Parser.ToString(value).ToLower())) 
					return true;
			}

			return false;
		}
		//-------------------------------------------------------
		//ReplaceVariables
		//-------------------------------------------------------
		public	void
			ReplaceVariables(ref string value, DataTable newdata, DataTable history)
		{
			// Expands references in value in place against the given record data. IsComment is
			// reset so the text is evaluated as ordinary text.
			IsComment=false;

			StringAnalyzer.Eval(
				ref value, 
				newdata, 
				history, 
				evi, 
				eci, 
				this, 
				false,
				false,
				user,
				conn2);
		}
		//-------------------------------------------------
		public	void
		ReplaceVariables(ref string value, DataSaverSynchro ds)
		{
			IsComment=false;
			// Same, using the saver's new and history data; a null ds evaluates without record
			// data.
			StringAnalyzer.Eval(ref value, ds!=null ? ds.newdata : null, ds!=null ? ds.history : null, evi, eci, this, false, false, user, conn2);
		}
		//-------------------------------------------------
		public	string
			ReplaceVariables(string value, DataSaverSynchro ds, bool translateVariables)
		{
			IsComment=false;
			// Returning variant; translateVariables is true here only for mail headers, mail
			// footers and exception texts.
			StringAnalyzer.Eval(ref value, ds!=null ? ds.newdata : null, ds!=null ? ds.history : null, evi, eci, this, translateVariables, false, user, conn2);
			return value;
		}
		//-------------------------------------------------------
		//AnalyzeComment
		//-------------------------------------------------------
		public	void
		AnalyzeComment(DataSaverSynchro ds)
		{
			// The current line's comment is evaluated for its effect on this script, and the
			// expanded text is thrown away. The protection pass reads ProcessingError afterwards.
			IsComment=true;
			string comment=Comment(lineIndex);
			StringAnalyzer.Eval(ref comment, ds!=null ? ds.newdata : null, ds!=null ? ds.history : null, evi, eci, this, false, false, user, conn2);
		}
		
		//-------------------------------------------------------
		//ConvertStringToObject
		//-------------------------------------------------------
		public	object
			ConvertStringToObject(string value, string type, DataSaverSynchro ds, bool validate)
		{            
            // A value shaped like group(#X#) skips conversion. X is the one character after
            // "group(#", and it is matched against the variable names. The result is that
            // variable's values without duplicates, first occurrences kept in order, so {2,5,2,7}
            // gives {2,5,7}. ArrayList.Contains finds duplicates by Equals, so case matters.
            if (value.ToLower().StartsWith("group(#") && value.EndsWith("#)"))
            {
                string loopvarname = value.Substring(7, 1);

                for (int i = 1; i < variables.Length; i++)
                {
                    if (loopvarname == ScriptVariable.Name(i))
                    {
                        object[] values = variables[i].Values(true);

                        ArrayList newvalues = new ArrayList();

                        for (int k = 0; k < values.Length; k++)
                        {
                            if (!newvalues.Contains(values[k]))
                            {
                                newvalues.Add(values[k]);
                            }
                        }

                        object[] values2 = new object[newvalues.Count];

                        for (int k = 0; k < values2.Length; k++)
                        {
                            values2[k] = newvalues[k];
                        }

                        return values2;
                    }
                }                
            }

        // Otherwise references are expanded first, and the resulting text is parsed to the
        // requested type.
        ReplaceVariables(ref value, ds);

			switch(type)
			{
                case "String":
                    return value;
				case "Integer":
					// With validate false, a parse failure yields null instead of an error; Eval
					// passes false for operators 9 and 10.
					try{return la.ToInt32(value);}
					catch(Exception ex){if(validate) throw new Exception(ErrorMessage()+ex.Message); else return null;}
				case "Double":
					try{return la.ToDouble(value);}
					catch(Exception ex){if(validate) throw new Exception(ErrorMessage()+ex.Message); else return null;}
				case "Date":
					try{return Parser.ToDateTime2(value);}
					catch{if(validate) throw new Exception(ErrorMessage()+String.Format(user.Dictionary[478], value)); else return null;}
			}

			// Unknown type names give null.
			return null;
		}
		//-------------------------------------------------------
		//ConvertDbObjectToObject
		//-------------------------------------------------------
		public static object
			ConvertDbObjectToObject(string fulltype, string dbname, DataTable value, int i)
		{
			// Multi-select columns hold several values in one cell and come back as an array;
			// other types return the raw cell of row i, DBNull included.
			if(fulltype=="MultiListBox")
			{
				return Parser.ToArray(value, dbname, fulltype);
			}

			return value.Rows[i][dbname];
		}
		//-------------------------------------------------------
		//ConvertDbObjectToObject
		//-------------------------------------------------------
		object
			ConvertDbObjectToObject(int col, DataTable value)
		{
			// Reads column col of row 0, which is the current record when the table is ds.newdata.
			return ConvertDbObjectToObject(ct(col), dbname(col), value, 0);
		}
		//-------------------------------------------------------
		//ConvertObjectToDbObject
		//-------------------------------------------------------
		public static object
			ConvertObjectToDbObject(object value, string fulltype)
		{
			// Conversion for writing. MultiListBox values are joined with tab characters, so
			// {"a","b"} becomes "a", a tab, then "b", and a single null or DBNull stays DBNull.
			// Other column types keep only the first value, with null turned into DBNull.
			object[] values=ScriptVariable.Values(value, false);
			
			if(fulltype=="MultiListBox")
			{
				if(values.Length==1)
				{
					if(values[0]==null || values[0]==DBNull.Value) return DBNull.Value;
				}

				return String.Join(Convert.ToChar(9).ToString(), Parser.ToArray(new ArrayList(values)));
			}

			if(values[0]==null) 
				return DBNull.Value;
			else
				return values[0];
		}
		//-------------------------------------------------------
		//Eval
		//-------------------------------------------------------
		bool
		Eval(
			int var1, 
			int col1, 
			int ope1,
			int var2, 
			int col2, 
			string value2,
			DataSaverSynchro ds)
		{
			// Condition line. The left side is variable var1 or current-record column col1. The
			// right side is variable var2, column col2 of the current record, or the literal
			// value2 converted to the left side's type. A value of 0 means unused, and with no
			// left side the condition is false.
			object v2=null;
            // Operators 9 and 10 convert the literal without validation, so an unparsable literal
            // compares as null instead of throwing.
            bool validate = ope1 != 9 && ope1 != 10;

			if(var1!=0)
			{
				ExceptionIfNullType(var1);

				if(var2!=0)
				{
					ExceptionIfNullType(var2);
					ExceptionIfTypeDismatch(variables[var1].DbType, ope1, variables[var2].DbType);
					v2=variables[var2].Value;
				}
				else if(col2!=0)
				{
					ExceptionIfTypeDismatch(variables[var1].DbType, ope1, cv(col2));
					v2=ConvertDbObjectToObject(col2, ds.newdata);
				}
				else
				{
					v2=ConvertStringToObject(value2, variables[var1].DbType, ds, validate); 
				}

				return Equals(variables[var1].Value, v2, variables[var1].DbType, ope1);
			}
			else if(col1!=0)
			{
				string v1=cv(col1);
				if(var2!=0)
				{
					ExceptionIfNullType(var2);
					ExceptionIfTypeDismatch(v1, ope1, variables[var2].DbType);
					v2=variables[var2].Value;
				}
				else if(col2!=0)
				{
					ExceptionIfTypeDismatch(v1, ope1, cv(col2));
					v2=ConvertDbObjectToObject(col2, ds.newdata);
				}
				else
				{  
					// For MultiListBox columns the raw cell is tested directly. EqualTo "" holds
					// for a present but empty cell, NotEqualTo "" for a present, non-empty one,
					// and Blank or NotBlank test only for DBNull.
					if(ct(col1)=="MultiListBox")
					{
						if(ope1==(int)OperatorsCommon.EqualTo && value2=="") 
							return ds.newdata.Rows[0][dbname(col1)]!=DBNull.Value && ds.newdata.Rows[0][dbname(col1)].ToString().Length==0;
							
						if(ope1==(int)OperatorsCommon.NotEqualTo && value2=="") 
							return ds.newdata.Rows[0][dbname(col1)]!=DBNull.Value && ds.newdata.Rows[0][dbname(col1)].ToString().Length!=0;
						
						if(ope1==(int)OperatorsOnlyForDates.NotBlank) 
							return ds.newdata.Rows[0][dbname(col1)]!=DBNull.Value;

						if(ope1==(int)OperatorsOnlyForDates.Blank) 
							return ds.newdata.Rows[0][dbname(col1)]==DBNull.Value;
					}
					
					v2=ConvertStringToObject(value2, v1, ds, validate); 
				}

				return Equals(ConvertDbObjectToObject(col1, ds.newdata), v2, v1, ope1);
			}

			return false;
		}
		//-------------------------------------------------------
		//AssignValue
		//-------------------------------------------------------
		void
			AssignValue(
			int var1,
			int col1,
			int var3,
			int col3,
			string value3,
			int ope2,
			int var4,
			int col4,
			string value4,
			DataSaverSynchro ds)
		{
			// Assigns to variable var1 or current-record column col1. The source is variable var3,
			// column col3 or literal value3; a non-zero ope2 combines it with var4, col4 or value4
			// through Calculate.
			string v1=cv(col1);
			string v3=cv(col3);
			// The literal #null# starts v2 as DBNull. Later literal conversions run only while v2
			// is null, so that literal is never parsed.
			string v4=cv(col4);
			//----------------------------------
			object v2=value3=="#null#" ? DBNull.Value : (object)null;
			//----------------------------------
			if(var1!=0)
			{
				string v1t;
				if(var3!=0)
				{
					ExceptionIfLoopVariable(var1);
					ExceptionIfNullType(var3);

					// An undeclared target takes its type from the source, so this assignment also
					// declares it.
					if(variables[var1].DbType==null)
						variables[var1].DbType=variables[var3].DbType;
					
					ExceptionIfTypeDismatch(variables[var1].DbType, v1t=variables[var3].DbType, ope2);

					v2=variables[var3].Value;
				}
				else if(col3!=0)
				{
					if(variables[var1].DbType==null)
						variables[var1].DbType=v3;
					
					ExceptionIfTypeDismatch(variables[var1].DbType, v1t=v3, ope2);

					v2=ConvertDbObjectToObject(col3, ds.newdata);
				}
				else
				{
						// A literal may declare the target. "Integer(5)" declares Integer and
						// keeps "5": the substring starts after "(" and has the length minus the
						// type name and two brackets, 10-7-2=1.
						string[] types=new string[]{"String", "Integer", "Double", "Date"};
						
						foreach(string v2tt in types)
						{
							if(value3.StartsWith(v2tt+"("))
							{
								if(value3.EndsWith(")"))
								{
									ExceptionIfLoopVariable(var1);
									variables[var1].Declare(v2tt);
									value3=value3.Substring(value3.IndexOf("(")+1, value3.Length-v2tt.Length-2);
									break;
								}
							}
						}

						// A "TypeArray(...)" literal declares the type and builds an array.
						// IntegerArray(3) gives {1,2,3}. Other types split the expanded argument
						// on ';' or tab and convert each part: StringArray(a;b) keeps 16-6-7=3
						// characters, "a;b", and gives {"a","b"}. An empty argument gives an empty
						// array.
						foreach(string v2tt in types)
						{
							if(value3.StartsWith(v2tt+"Array("))
							{
								if(value3.EndsWith(")"))
								{
									ExceptionIfLoopVariable(var1);
									variables[var1].Declare(v2tt);

									value3=ReplaceVariables(
										value3.Substring(value3.IndexOf("(")+1, value3.Length-v2tt.Length-7),
										ds, false);

									if(v2tt=="Integer")
									{
										v2=new object[Parser.ToInt32(value3)];

										for(int k=0; k<((object[])v2).Length; k++)
										{
											((object[])v2)[k]=k+1;
										}
									}
									else
									{
										if(value3.Length==0)
										{
											v2=new object[]{};
										}
										else
										{
											string[] values;

											v2=
												new object[(values=value3.Split(';', Convert.ToChar(9))).Length];
											
											for(int k=0; k<((object[])v2).Length; k++)
											{
												((object[])v2)[k]=ConvertStringToObject(values[k], v2tt, ds, true);
											}
										}
									}
									
									break;
								}
							}
						}

						// Without a declaration in the literal, the variable must already have a
						// type.
						ExceptionIfNullType(var1);                            
						v1t=variables[var1].DbType;

						if(v2==null)
						{
							v2=ConvertStringToObject(value3, v1t, ds, true);
						}
				}
				//-----------------------
				if(ope2!=0)
				{
					// Second operand. For a Date target a literal stays expanded text, which
					// Calculate hands to Parser.Add; otherwise the literal is converted to the
					// source type first.
					if(var4!=0)
					{
						ExceptionIfNullType(var4);
						v2=Calculate(v2, ope2, variables[var4].Value, variables[var1].DbType, v1t, variables[var4].DbType);
					}
					else if(col4!=0)
					{
						v2=Calculate(v2, ope2, ConvertDbObjectToObject(col4, ds.newdata), variables[var1].DbType, v1t, v4);
					}
					else
					{						
						if(variables[var1].DbType=="Date")
							v2=Calculate(v2, ope2, ReplaceVariables(value4, ds, false), variables[var1].DbType, v1t, "Integer");
						else
							v2=Calculate(v2, ope2, ConvertStringToObject(value4, v1t, ds, true), variables[var1].DbType, v1t, v1t);
					}
				}
				//-----------------------
					variables[var1].Value=v2;
			}
            else if(col1!=0)
			{
                // Column target: the source type must match the column's type from cv. The result
                // is written into ds in database form and marks the form as updated.
                string v1t;
				if(var3!=0)
				{
					ExceptionIfNullType(var3);
					ExceptionIfTypeDismatch(v1, v1t=variables[var3].DbType, ope2); 
					v2=variables[var3].Value;
				}
				else if(col3!=0)
				{
					ExceptionIfTypeDismatch(v1, v1t=v3, ope2); 
					v2=ConvertDbObjectToObject(col3, ds.newdata);
				}
				else
				{
					v1t=v1;
					
					if(v2==null)
					{
						v2=ConvertStringToObject(value3, v1t, ds, true); 
					}
				}
				//-----------------------
				if(ope2!=0)
				{
					if(var4!=0)
					{
						ExceptionIfNullType(var4);
						v2=Calculate(v2, ope2, variables[var4].Value, v1, v1t, variables[var4].DbType);
					}
					else if(col4!=0)
					{
						v2=Calculate(v2, ope2, ConvertDbObjectToObject(col4, ds.newdata), v1, v1t, v4);
					}
					else
					{						
						if(v1=="Date")
							v2=Calculate(v2, ope2, ReplaceVariables(value4, ds, false), v1, v1t, "Integer");
						else
							v2=Calculate(v2, ope2, ConvertStringToObject(value4, v1t, ds, true), v1, v1t, v1t);
					}
				}
				//-----------------------
				ds.Set(dbname(col1), ConvertObjectToDbObject(v2, ct(col1)));
				updateform=true;
			}
		}
		//-------------------------------------------------------
		//SaveValue
		//-------------------------------------------------------
		void
			SaveValue(
			int query,
			int var,
			int col,
			string value,
			DataSaverSynchro ds)
		{
			// Writes one column, given by the query's column info, on every record the query
			// returns. The value comes from variable var, column col of the current record, or
			// literal value, where #null# means DBNull. Changes are made on copies and queued as
			// Update actions.
			QueryBuilder qb=
				new QueryBuilder(query, this, ds, user, conn2);

			ExceptionIfEmptyQuery(qb);

			if(var!=0)
			{
				ExceptionIfNullType(var);
				ExceptionIfTypeDismatch(qb.ColumnInfo.DbType, variables[var].DbType);
			}
			else if(col!=0)
			{
				ExceptionIfTypeDismatch(qb.ColumnInfo.DbType, cv(col));
			}

			qb.ExcludeAllColumns();
			qb.Include(qb.FormInfo.DbName+".id", "id");
			
			// Link ids and the export definition are fetched once per call and shared by every
			// queued update.
			ArrayList links=synchro ? Links.Ids(qb.FormInfo.ID, conn2) : null;
			Export export=new Export(qb.FormInfo.ID, Export.Type.Form, user, conn2);
			
			// GetData already hides rows deleted earlier in this run, and IsDeleted checks again
			// before each record is reloaded in full.
			foreach(DataRow row in GetData(qb).Rows)
			{
				if(!IsDeleted(qb.FormInfo, (int)row["id"]))
				{
					DataTable current=
						Data.Get("SELECT * FROM "+qb.FormInfo.DbName+" WHERE id = "+row["id"], conn2);
					
					DataTable newrecord=current.Copy();
					
					// If the reload finds no row, the record is skipped.
					if(current.Rows.Count==1)
					{
						if(var!=0)
						{
							newrecord.Rows[0][qb.ColumnInfo.DbName]=
								ConvertObjectToDbObject(variables[var].Value, qb.ColumnInfo.Type);
						}
						else if(col!=0)
						{
							newrecord.Rows[0][qb.ColumnInfo.DbName]=
								ds.Get(dbname(col));
						}
						else
							newrecord.Rows[0][qb.ColumnInfo.DbName]=
								value=="#null#" ? DBNull.Value : ConvertStringToObject(value, qb.ColumnInfo.DbType, ds, true);
						
						scriptactions.Add(new ScriptActions.Update(qb.FormInfo, links, export, current, newrecord, qb.ColumnInfo.DbName, qb.ColumnInfo.Alias));
						
						updateform=true;
					}
				}
			}
			
			qb.Dispose();
			qb=null;
		}
		//-------------------------------------------------------
		//SaveValues
		//-------------------------------------------------------
		void
			SaveValues(DataSaverSynchro ds)
		{
			// Multi-column version. A Select, keyed by this line's row id, lists target columns
			// (Col1), each fed by a variable, a current-record column or a literal. Types are
			// checked once, then each selected record gets one Update carrying every column.
			Select select=new Select(ID(lineIndex), this, ds, user, conn2); 

			ExceptionIfEmptyQuery(select.QueryBuilder);
			
			// A select with no items does nothing.
			if(select.Count==0)
			{
				select.Dispose();
				select=null;
				return;
			}
			
			select.QueryBuilder.ExcludeAllColumns();
			
			select.QueryBuilder.Include(select.QueryBuilder.FormInfo.DbName+".id", "id");

			int var;
			int col;
			
			DataTable newdata=GetData(select.QueryBuilder);
			
			if(newdata.Rows.Count!=0)
			{
				// Database names and aliases are joined with ';' in item order and passed to the
				// Update where SaveValue passes a single name and alias.
				StringBuilder query1=new StringBuilder();
				StringBuilder query2=new StringBuilder();

				for(int i=0; i<select.Count; i++)
				{
					ColumnInfo column=new ColumnInfo(select.Col1(i), false, conn2);
					
					if((var=select.Var(i))!=0)
					{
						ExceptionIfNullType(var);
						ExceptionIfTypeDismatch(column.DbType, variables[var].DbType);
					}
					else if((col=select.Col(i))!=0)
					{
						ExceptionIfTypeDismatch(column.DbType, cv(col));
					}

					if(query1.Length!=0)
					{
						query1.Append(";");
						query2.Append(";");
					}

					query1.Append(column.DbName);
					query2.Append(column.Alias);
				}
        
				ArrayList links=synchro ? Links.Ids(select.QueryBuilder.FormInfo.ID, conn2) : null;
				Export export=new Export(select.QueryBuilder.FormInfo.ID, Export.Type.Form, user, conn2);

				foreach(DataRow row in newdata.Rows)
				{
					if(!IsDeleted(select.QueryBuilder.FormInfo, (int)row["id"]))
					{
						DataTable current=
							Data.Get("SELECT * FROM "+select.QueryBuilder.FormInfo.DbName+" WHERE id = "+row["id"], conn2);
					
						DataTable newrecord=current.Copy();
					
						if(current.Rows.Count==1)
						{
							for(int i=0; i<select.Count; i++)
							{
								ColumnInfo column=new ColumnInfo(select.Col1(i), false, conn2);
								
								if((var=select.Var(i))!=0)
								{
									// A variable number above the last slot throws, naming the
									// variable.
									if(var>variables.Length-1)
										throw new Exception(ErrorMessage()+String.Format(user.Dictionary[1154], ScriptVariable.ListItem(var).Text));

									newrecord.Rows[0][column.DbName]=
										ConvertObjectToDbObject(variables[var].Value, column.Type);
								}
								else if((col=select.Col(i))!=0)
								{
									newrecord.Rows[0][column.DbName]=
										ds.Get(dbname(col));
								}
								else
									newrecord.Rows[0][column.DbName]=
										select.Value(i)=="#null#"
                        ? DBNull.Value
										    : ConvertStringToObject(select.Value(i), column.DbType, ds, true);
							}
							
							scriptactions.Add(new ScriptActions.Update(select.QueryBuilder.FormInfo, links, export, current, newrecord, query1.ToString(), query2.ToString()));
						
							updateform=true;
						}
					}
				}
			}

			select.Dispose();
			select=null;
			
			newdata.Dispose();
			newdata=null;
		}
		//-------------------------------------------------------
		//SendEmail
		//-------------------------------------------------------
		void
			SendEmail(int id, DataSaverSynchro ds)
		{
			// Mail builder id 0 is an error; with no command yet, the call returns silently.
			if(id==0) throw new Exception(ErrorMessage()+user.Dictionary[1002]);
			if(cmd==null) return;

			MailBuilder mb=new MailBuilder(id, conn2);
			
			//-----------------
			//eMailFrom
			//-----------------
			string eMailFrom=mb.Value1;

			// Each field starts as the builder's literal, is replaced by a variable's value or a
			// current-record column when one is set, and is then expanded.
			if(mb.Var1!=0)
			{
				eMailFrom=Parser.ToString(variables[mb.Var1].Values(false)[0]);
			}
			else if(mb.Col1!=0)
			{
				eMailFrom=ds.Get(dbname(mb.Col1)).ToString();
			}

			if(eMailFrom=="") throw new Exception(ErrorMessage()+user.Dictionary[573]);
			
			ReplaceVariables(ref eMailFrom, ds);
			//-----------------
			//eMailTo
			//-----------------
			string eMailTo=mb.Value2;
			string eMailBcc="";

			if(mb.Var2!=0)
			{
				object[] values=variables[mb.Var2].Values(false);
				
				// A multi-valued recipient variable moves every address into Bcc, joined with ';',
				// and leaves To empty; a single value goes into To.
				if(values.Length>1)
				{
					eMailTo="";
					eMailBcc=variables[mb.Var2].ToString(true, ";", user);
				}
				else
				{
					eMailTo=Parser.ToString(values[0]);
					eMailBcc="";
				}
			}
			else if(mb.Col2!=0)
			{
				eMailTo=ds.Get(dbname(mb.Col2)).ToString();
			}

			if(eMailTo=="" && eMailBcc=="") throw new Exception(ErrorMessage()+user.Dictionary[572]);
			
			ReplaceVariables(ref eMailTo, ds);
			ReplaceVariables(ref eMailBcc, ds);
			//-----------------
			//Cc
			//-----------------
			string Cc=mb.Value3;

			if(mb.Var3!=0)
			{
				Cc=variables[mb.Var3].ToString(true, ";", user);
			}
			else if(mb.Col3!=0)
			{
				Cc=ds.Get(dbname(mb.Col3)).ToString();
			}

			ReplaceVariables(ref Cc, ds);
			//-----------------
			//Subject
			//-----------------
			string subject=mb.Value4;
			
			if(mb.Var4!=0)
			{
				subject=variables[mb.Var4].ToString(true, ";", user);
			}
			else if(mb.Col4!=0)
			{
				subject=ds.Get(dbname(mb.Col4)).ToString();
			}

			ReplaceVariables(ref subject, ds);
			//-----------------
			//Header
			//-----------------
			string header=ReplaceVariables(mb.Header, ds, true);
			//-----------------
			//Footer
			//-----------------
			string footer=ReplaceVariables(mb.Footer, ds, true);
            
			// In before-save and after-save scripts the mail is only stored in semails, and its id
			// is added to ds.emails; after save it also records the table name and the new record
			// id. Other actions send at once, with record hyperlinks only when the builder asks
			// for them and the record id is not 0.
			if(action==OnBeforeSave || action==OnAfterSave)
			{
				DataSaver ds1=new DataSaver("semails", 0, cmd);
				ds1.Add("emailbuilder", mb.ID);
				ds1.Add("emailfrom", eMailFrom);
				ds1.Add("emailto", eMailTo);
				ds1.Add("cc", Cc);
				ds1.Add("bcc", eMailBcc);
				ds1.Add("subject", subject);
				ds1.Add("header", header);
				ds1.Add("footer", footer);
				ds1.Add("link", mb.Link.ToString());
				ds1.Add("priority", mb.Priority);
				if(action==OnAfterSave)
				{
					ds1.Add("dbname", ds.FormInfo.DbName); 
					ds1.Add("row", ds.nID(0)); 
				}
				ds1.Add("appgroup", QS.AppGroup);
				ds1.Add("viewpage", QS.ViewPage);
				ds1.Add("form", QS.Form);
				
				if(ds.emails==null) ds.emails=new ArrayList();
				ds.emails.Add(ds1.Execute());
			}
			else
			{
				string error=
				MailBuilder.Send(mb.ID, 0, ds!=null ? ds.newdata : null, eMailFrom, eMailTo, Cc, eMailBcc, subject, mb.Priority, header, footer, mb.Link && ds!=null && ds.nID(0)!=0 ? MailBuilder.Hyperlinks(QS.AppGroup, QS.ViewPage, QS.Form, ds.nID(0), ds.links2, user, conn2) : null, cmd, user, conn2);
			}
		}
		//-------------------------------------------------------
		//NewRecord
		//-------------------------------------------------------
		void 
			NewRecord(DataSaverSynchro ds)
		{
			// Inserts records from this line's NewRecord definition, keyed by the line's row id.
			// Each item fills one column from a variable, a current-record column, a query column
			// or a literal, optionally combined with a second operand.
			NewRecord newrecord=new NewRecord(ID(lineIndex), this, ds, user, conn2);
			if(newrecord.Count==0)
			{
				newrecord.Dispose();
				newrecord=null;
				return;
			}

			//-----------------------------------
			//datatable
			//-----------------------------------
			DataTable data=new DataTable();

			// Number of records: one when there is no query, or when no item uses the query's
			// columns (Col2 or Col4); otherwise one per query row.
			if(newrecord.QueryBuilder.ID==0)
			{
				data.Rows.Add(data.NewRow());
			}
			else
			{
				bool simple=true;
				
				for(int i=0; i<newrecord.Count; i++)
				{
					if(newrecord.Col2(i)!=0 || newrecord.Col4(i)!=0)
					{
						newrecord.QueryBuilder.ExcludeAllColumns();
						newrecord.QueryBuilder.Include(newrecord.QueryBuilder.FormInfo.DbName+".id", "id");
			
						// Every item's Col2 and Col4 are included in one pass, after which the
						// outer loop stops.
						for(int j=0; j<newrecord.Count; j++)
						{
							newrecord.QueryBuilder.Include(
								new ColumnInfo(newrecord.Col2(j), false, conn2), 
								new ColumnInfo(newrecord.Col4(j), false, conn2));
						}

						data=GetData(newrecord.QueryBuilder);

						simple=false;
						break;
					}
				}
				
				if(simple)
				{
					data.Rows.Add(data.NewRow());
				}
			}
			//-----------------------------------
			//if
			//-----------------------------------
			if(data.Rows.Count!=0)
			{
				ExtendedColumnInfo eci=new ExtendedColumnInfo(newrecord.FormInfo.ID, true, true, false, false, null, user, conn2);
				ArrayList links=synchro ? Links.Ids(newrecord.FormInfo.ID, conn2) : null;
				Export export=new Export(newrecord.FormInfo.ID, Export.Type.Form, user, conn2);

				// Template read with id 0 to get the table's schema; the system ids are set to 0
				// and userid to the running user. Each record starts as a copy of it.
				DataTable newdata=Data.Get("SELECT * FROM "+newrecord.FormInfo.DbName+" WHERE id = 0", conn2);
				newdata.Rows.Add(newdata.NewRow());
				newdata.Rows[0]["id"]=
				
				newdata.Rows[0]["id2"]=
				newdata.Rows[0]["pform"]=
				newdata.Rows[0]["pid"]=
				newdata.Rows[0]["pid2"]=0;
				
				newdata.Rows[0]["userid"]=user.ID;

				for(int j=0; j<data.Rows.Count; j++)
				{
					DataTable newrec=newdata.Copy();
					
					bool empty=true;

					for(int i=0; i<newrecord.Count; i++)
					{
						ColumnInfo ci=new ColumnInfo(newrecord.Column(i), false, conn2);
						ColumnInfo ci2=new ColumnInfo(newrecord.Col2(i), false, conn2);
						ColumnInfo ci4=new ColumnInfo(newrecord.Col4(i), false, conn2);

						if(ci.ID!=0)
						{
							empty=false;

							string v1=ci.DbType;
							string v2=null;
							object o1=null;
							
							int var1=newrecord.Var1(i);
							int var2=newrecord.Var2(i);
							int col1=newrecord.Col1(i);
							int col2=newrecord.Col2(i);
							int ope=newrecord.Operator(i);
							int col3=newrecord.Col3(i);
							int col4=newrecord.Col4(i);

							if(var1!=0)
							{
								ExceptionIfNullType(var1);
								ExceptionIfTypeDismatch(v1, v2=variables[var1].DbType, ope);
								o1=variables[var1].Value;
							}
							else if(col1!=0)
							{
								ExceptionIfTypeDismatch(v1, v2=cv(col1), ope); 
								o1=ConvertDbObjectToObject(col1, ds.newdata);
							}
							else if(col2!=0)
							{
								ExceptionIfTypeDismatch(v1, v2=ci2.DbType, ope); 
								o1=ConvertDbObjectToObject(ci2.Type, ci2.Alias, data, j);
							}
							else if(newrecord.Value1(i)!="" || v1=="String")
							{
								// An empty literal is skipped for non-String columns, which then
								// keep the template value; for String columns the empty text is
								// written.
								o1=ConvertStringToObject(newrecord.Value1(i), v2=v1, ds, true); 
							}

							// The second operand applies only when a first value exists.
							if(o1!=null && ope!=0)
							{
								if(var2!=0)
								{
									ExceptionIfNullType(var2);
									o1=Calculate(o1, ope, variables[var2].Value, v1, v2, variables[var2].DbType);
								}
								else if(col3!=0)
								{
									o1=Calculate(o1, ope, ConvertDbObjectToObject(col3, ds.newdata), v1, v2, cv(col3));
								}
								else if(col4!=0)
								{
									o1=Calculate(o1, ope, ConvertDbObjectToObject(ci4.Type, ci4.Alias, data, j), v1, v2, ci4.DbType);
								}
								else
								{						
									if(v1=="Date")
										o1=Calculate(o1, ope, ReplaceVariables(newrecord.Value2(i), ds, false), v1, v2, "Integer");
									else
										o1=Calculate(o1, ope, ConvertStringToObject(newrecord.Value2(i), v2, ds, true), v1, v2, v2);
								}
							}
							
							if(o1!=null)
							{
								newrec.Rows[0][ci.DbName]=ConvertObjectToDbObject(o1, ci.Type);
							}
						}
					}
					
					// A record whose items name no column is not inserted. Integer text boxes with
					// default type 7, 10, 11 or 12 get the next number from CalculateMax1 before
					// queueing.
					if(!empty)
					{
						for(int k=0; k<eci.Count; k++)
						{
							if(eci.Type(k)=="TextBox" && eci.Validation(k)=="Integer")
							{
								if(eci.DefaultType(k)==7 || eci.DefaultType(k)==11 || eci.DefaultType(k)==10 || eci.DefaultType(k)==12)
								{
									newrec.Rows[0][eci.DbName(k)]=
										CalculateMax1(newrecord.FormInfo, newrec, eci.ID(k), eci.DbName(k), eci.MinIndex(k), new ColumnInfo(eci.ExtendedMAX1(k), false, conn2), links, eci.DefaultType(k));
								}
							}
						}

						scriptactions.Add(new ScriptActions.Insert(newrecord.FormInfo, links, export, newrec));

						updateform=true;
					}
				}
			}

			newrecord.Dispose();
			newrecord=null;
			
			data.Dispose();
			data=null;
		}
		//-------------------------------------------------------
		//CalculateMax1
		//-------------------------------------------------------
		public int 
			CalculateMax1(FormInfo fi, DataTable newdata, int column, string dbname, string minindex, ColumnInfo exmax1, ArrayList links, int type)
		{
			// Returns one above the larger of the stored maximum and a floor, or one above the
			// last number issued in this run for the same column and grouping value. A stored
			// maximum of 41 with floor 100 gives 101, and the next call in the run returns 102
			// without querying.
			string exmax1val=exmax1.ID!=0 ? newdata.Rows[0][exmax1.DbName].ToString() : "";
			max1.DefaultView.RowFilter="c = "+column+(exmax1.ID!=0 ? " AND exmax1 = "+ParserSql.ToString(exmax1val) : "");

			int r;

			if(max1.DefaultView.Count==0)
			{
				// Types 7 and 11 count only records with the new record's pform and pid; other
				// types count the whole table. A grouping column (exmax1) narrows the count
				// further to records with the same value.
				DbCommand cmd=
					new DbCommand("SELECT MAX("+dbname+") FROM "+fi.DbName+" WHERE "+(type==7 || type==11 ? "pform = "+Parser.ToInt32(newdata.Rows[0]["pform"])+" AND pid = "+Parser.ToInt32(newdata.Rows[0]["pid"]) : "0=0"), conn2);

				if(exmax1.ID!=0)
				{
					cmd.CommandText+=" AND "+exmax1.DbName+" = @exmax1";
					cmd.AddParameter("@exmax1", newdata.Rows[0][exmax1.DbName]);
				}

				r=cmd.ExecuteScalar2();
				
				cmd.Dispose();

				bool isLinked=false;

				// Types other than 11 and 12 under synchronisation: a column copied by any link is
				// floored at Synchronization.MinIndex instead of the column's own minimum.
				if(links!=null && type!=11 && type!=12)
				{
					foreach(int link in links)
					{
						Synchronization sync=new Synchronization(link, conn2);

						for(int j=0; j<sync.lcolumns.Rows.Count; j++)
						{
							if(column==sync.Column(j))
							{
								isLinked=true;
								break;
							}
						}
						
						sync.Dispose();
						sync=null;
						
						if(isLinked) break;
					}
				}
				
				if(isLinked)
				{
					if(r<Synchronization.MinIndex) r=Synchronization.MinIndex;
				}
				else
				{
				
					try
					{
						// minindex is an expression evaluated against the new record; if
						// evaluating or parsing fails, no floor applies.
						StringAnalyzer.Eval(ref minindex, newdata, null, null, null, null, false, false, user, conn2);
						int min=la.ToInt32(minindex.Replace(" ", ""));
						if(r<min) r=min;
					}
					catch
					{
					}
				}
			}
			else
			{
				// The view is sorted by n descending, so row 0 of the filtered view is the highest
				// number issued so far.
				r=(int)max1.DefaultView[0]["n"];
			}

			// Remembering the issued number lets the next record in this run get r+2 before
			// anything has been inserted.
			max1.Rows.Add(column, r+1, exmax1val);
	
			return r+1;
		}
		//-------------------------------------------------------
		//DeleteRecord
		//-------------------------------------------------------
		private void
			DeleteRecord(int query, DataSaverSynchro ds)
		{
			// Queues a Delete, with the full row captured, for each record the query returns. Rows
			// whose system column is true and rows already deleted in this run are skipped.
			QueryBuilder qb=
				new QueryBuilder(query, this, ds, user, conn2);
			
			ExceptionIfEmptyQuery(qb);

			ArrayList links=synchro ? Links.Ids(qb.FormInfo.ID, conn2) : null;
			Export export=new Export(qb.FormInfo.ID, Export.Type.Form, user, conn2);

			qb.ExcludeAllColumns();
			qb.Include(qb.FormInfo.DbName+".id", "id");
			qb.Include(qb.FormInfo.DbName+".id2", "id2");
			qb.Include(qb.FormInfo.DbName+".system", "system");

			foreach(DataRow row in GetData(qb).Rows)
			{
				if(!Parser.ToBool(row["system"]) && !IsDeleted(qb.FormInfo, (int)row["id"]))
				{
					scriptactions.Add(new ScriptActions.Delete(qb.FormInfo, links, export, Data.Get("SELECT * FROM "+qb.FormInfo.DbName+" WHERE id = "+row["id"], conn2), row["id"], row["id2"]));
					
					updateform=true;
				}
			}
			
			qb.Dispose();
			qb=null;
		}
		//-------------------------------------------------------
		//GotoLine
		//-------------------------------------------------------
		private void
			GotoLine(int id)
		{
			if(id!=-1 && id<=lineIndex) throw new Exception(ErrorMessage()+user.Dictionary[391]);
			
			lineIndex=id==-1 ? Commands.Rows.Count-1 : Line(lineIndex)-1;
		}
		//-------------------------------------------------------
		//ThrowException
		//-------------------------------------------------------
		private void
			ThrowException(System.Web.UI.WebControls.Literal lErrorMessage, DataSaverSynchro ds, ExtendedColumnInfo eci2)
		{

			// The line's exception text is expanded with translated variables, translated, and
			// passed through user.RemoveUnsafeTags before it is thrown.
			string excep=user.RemoveUnsafeTags(user.Translate(ReplaceVariables(Exception(lineIndex), ds, true)));

			if(lErrorMessage!=null)
			{
				// On a form page, the column named in the line's col3 is found in eci2.columns2 by
				// database name (element 1). Script is then appended that scrolls to element 4's
				// control and, for text boxes and text areas, focuses element 3's control on load.
				if(eci2!=null)
				{
					if(eci2.columns2!=null && eci2.columns2.Count!=0)
					{
						ColumnInfo exceptioncolumn=new ColumnInfo(Col3(lineIndex), true, conn2);

						if(exceptioncolumn.ID!=0)
						{
							foreach(object[] obj in eci2.columns2)
							{
								if(obj[1].ToString()==exceptioncolumn.DbName)
								{
									StringBuilder sb=new StringBuilder();
									DravaTor.C.Client.JavaScript1(sb);
									sb.Append("denyscroll = true; ");
									sb.Append(Client.ID(obj[4].ToString()));
									sb.Append(".scrollIntoView(true);");

									if(exceptioncolumn.Type=="TextBox" || exceptioncolumn.Type=="TextArea")
									{
										sb.Append(" attachEvent2(window, 'load', function() { ");
										DravaTor.C.Client.Try1(sb);
										sb.Append(Client.ID(obj[3].ToString()));
										sb.Append(".focus();");
										DravaTor.C.Client.Try2(sb);
										sb.Append(" });");
									}

									DravaTor.C.Client.JavaScript2(sb);

									lErrorMessage.Text+=sb.ToString();

									break;
								}
							}
						}
					}
				}
			}
				
			// Throws whether or not page script was added.
			throw new Exception(excep);
		}
		//-------------------------------------------------------
		//Execute
		//-------------------------------------------------------
		public string 
			Execute(DataSaverSynchro ds, DbCommand cmd, System.Web.UI.WebControls.Label lblMessage, System.Web.UI.WebControls.Literal lErrorMessage, ExtendedColumnInfo eci2)
		{
			// Runs the lines in three passes and returns HTML: warnings about row counts, followed
			// by a table of every variable's final value.
			System.Text.StringBuilder sb=new StringBuilder();

			//-----------------------------------------------------
			//Test if multiple Start(s) or End(s) are in the program
			//-----------------------------------------------------
			this.cmd=cmd;
			conn2.Register(ds!=null ? ds.newdata : null, ds!=null ? ds.history : null, page, lblMessage, user);
			
			// Pass 1: at no point may Next lines (22) outnumber the For lines (21) before them, so
			// a Next ahead of its For throws before anything runs.
			int starts=0, ends=0;

			lineIndex=0;
			
			while(lineIndex < Commands.Rows.Count)
			{
				switch(Type(lineIndex))
				{
                    case 21: 
						starts++;
						break;
                    case 22:
						ends++;
						break;
				}

				if(ends>starts)
				{
					throw new Exception(ErrorMessage()+user.Dictionary[957]+", "+
						Dictionary.ToLower(String.Format(user.Dictionary[331], user.Dictionary[225]), user.Language)+".");
				}

				lineIndex++;
			}

			//-----------------------------------------------------
			//Protection
			//-----------------------------------------------------
			lineIndex=0;

			// Pass 2: every comment line mentioning protectscript is evaluated first, and a
			// ProcessingError left behind stops the run with an alert.
			while(lineIndex < Commands.Rows.Count)
			{
				if(Type(lineIndex)==9 && Comment(lineIndex).ToLower().IndexOf("protectscript")!=-1)
				{
					ProcessingError=null;
					AnalyzeComment(ds);
					
					if(ProcessingError!=null)
					{
						if(lErrorMessage!=null)
						{
							lErrorMessage.Text+=
								DravaTor.C.Client.JavaScript(Client.Alert(ProcessingError));
						}

						throw new Exception(ProcessingError);
					}
				}

				lineIndex++;
			}

			//-----------------------------------------------------
			//Execute
			//-----------------------------------------------------
			int id=0;

			// Before-save, before-delete and button scripts are flagged as running; the flag is
			// cleared whether the run ends normally or by an exception.
			if(action==OnBeforeSave || action==OnBeforeDelete || IsOnClick)
			{
				id=DravaTor.C.Script.SetProcessing(form, action, true, conn2);
			}

			try
			{
				lineIndex=0;

				// Pass 3: each case handles one line, and jumps work by changing lineIndex before
				// the increment at the bottom.
				while(lineIndex < Commands.Rows.Count)
				{
					switch(Type(lineIndex))
					{
                            //Select query
						case 0:
							QueryBuilder qb=
								new QueryBuilder(Query(lineIndex), this, ds, user, conn2);

							ExceptionIfEmptyQuery(qb);

							qb.ExcludeAllColumns();
							qb.Include(qb.FormInfo.DbName+".id", "id");
							qb.Include(qb.ColumnInfo);
							
							DataTable data=GetData(qb);

							// Exactly one row is expected. Two to four rows, or zero or five or
							// more, each add a warning with the count, and the run continues.
							switch(data.Rows.Count)
							{
								case 2:
								case 3:
								case 4:
									sb.Append(Warning()+String.Format(user.Dictionary[760], data.Rows.Count)+"<br>");
									break;
									
								case 1:
									break;
									
								default:
									sb.Append(Warning()+String.Format(user.Dictionary[761], data.Rows.Count)+"<br>");
									break;
							}

							int var;
							int col;

							// A variable receives every returned row; a column gets the first
							// row's value, or DBNull when no row came back.
							if((var=Var1(lineIndex))!=0)
							{
								ExceptionIfLoopVariable(var);
								variables[var].ReadFromQuery(lineIndex, qb.FormInfo, qb.ColumnInfo, data, true);
							}
							else if((col=Col1(lineIndex))!=0)
							{
								ExceptionIfTypeDismatch(cv(col), qb.ColumnInfo.DbType);

								ds.Set(dbname(col), data.Rows.Count==0 ? DBNull.Value : data.Rows[0][qb.ColumnInfo.Alias]);

								updateform=true;
							}
							
							qb.Dispose();
							qb=null;
							
							data.Dispose();
							data=null;
							break;

							//Assign
						case 1:
							AssignValue(Var1(lineIndex),
								Col1(lineIndex),
								Var3(lineIndex),
								Col3(lineIndex),
								Value3(lineIndex),
								Operator2(lineIndex),
								Var4(lineIndex),
								Col4(lineIndex),
								Value4(lineIndex),
								ds);
							break;

							//Exception if ...
						case 2:
							// When the condition holds, the line's exception is thrown; otherwise
							// the line does nothing.
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;

							ThrowException(lErrorMessage, ds, eci2);
							break;

							//SaveValue
						case 3:
							SaveValue(Query(lineIndex),
								Var1(lineIndex),
								Col1(lineIndex),
								Value1(lineIndex),
								ds);
							break;

							//Declare
						case 4:
							// Declare gives the variable the type stored in the line's validation
							// column.
							ExceptionIfLoopVariable(var=Var1(lineIndex));
							variables[var].Declare(Validation(lineIndex));
							break;

							//Update if ...
						case 5:
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;

							// The condition uses groups 1 and 2; the assignment shifts to group 3
							// as the target, 4 as the source and 5 as the operand.
							AssignValue(Var3(lineIndex),
								Col3(lineIndex),
								Var4(lineIndex),
								Col4(lineIndex),
								Value4(lineIndex),
								Operator2(lineIndex),
								Var5(lineIndex),
								Col5(lineIndex),
								Value5(lineIndex),
								ds);
							break;

							//Send if ...
						case 6:
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;

							SendEmail(eMail(lineIndex), ds);
							break;

							//Send
						case 7:
							SendEmail(eMail(lineIndex), ds);
							break;

							//Goto if ...
						case 8:
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) break;

							GotoLine(Line(lineIndex));
							break;

							//Comment
						case 9:
                            // Administrators see the script location and stack trace; other users
                            // see only the message.
                            try
                            {
                                AnalyzeComment(ds);
                            }
                            catch(Exception ex)
                            {
                                throw new Exception(user.AdministratorRights ? ErrorMessage()+ex.Message+" "+ex.StackTrace : ex.Message);
                            }
							break;
							
							//EvaluateIfUpdate
						case 10:
							// Expression lines evaluate the ExpressionBuilder bound to this line's
							// row id instead of a single comparison.
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							AssignValue(Var1(lineIndex),
								Col1(lineIndex),
								Var3(lineIndex),
								Col3(lineIndex),
								Value3(lineIndex),
								Operator2(lineIndex),
								Var4(lineIndex),
								Col4(lineIndex),
								Value4(lineIndex),
								ds);
							break;

							//EvaluateIfGoto
						case 11:
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							GotoLine(Line(lineIndex));
							break;

							//EvaluateIfException
						case 12:
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							ThrowException(lErrorMessage, ds, eci2);
							break;

							//EvaluateIfSend
						case 13:
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							SendEmail(eMail(lineIndex), ds);
							break;

							//NewRecord
						case 14:
							NewRecord(ds);
							break;

							//SetValue
						case 15:
							{
								// Writes a variable's values back to the records they were read
								// from. It needs record ids, rejects MultiListBox columns and
								// requires one id per value, and each live record gets its own
								// Update.
								ExceptionIfNullType(var=Var1(lineIndex));

								if(variables[var].ID==null)
									throw new Exception(ErrorMessage()+String.Format(user.Dictionary[1032], ScriptVariable.ListItem(var).Text));

								if(variables[var].ColumnInfo.Type=="MultiListBox")
									throw new Exception(ErrorMessage()+user.Dictionary[383]);

								object[] ids=variables[var].IDs(true);
								object[] values=variables[var].Values(true);

								if(ids.Length!=values.Length)
									throw new Exception(ErrorMessage()+user.Dictionary[72]);

								ArrayList links=synchro ? Links.Ids(variables[var].FormInfo.ID, conn2) : null;
								Export export=new Export(variables[var].FormInfo.ID, Export.Type.Form, user, conn2);

								for(int i=0; i<ids.Length; i++)
								{
									if(!IsDeleted(variables[var].FormInfo, (int)ids[i]))
									{
										DataTable current=
											Data.Get("SELECT * FROM "+variables[var].FormInfo.DbName+" WHERE id = "+ids[i], conn2);
					
										DataTable newrecord=current.Copy();
					
										if(current.Rows.Count==1)
										{
											newrecord.Rows[0][variables[var].ColumnInfo.DbName]=values[i];

											scriptactions.Add(new ScriptActions.Update(variables[var].FormInfo, links, export, current, newrecord, variables[var].ColumnInfo.DbName, variables[var].ColumnInfo.Alias));
										
											updateform=true;
										}
									}
								}
							}
							break;

							//ThrowException
						case 16:
							ThrowException(lErrorMessage, ds, eci2);
							break;

							//DeleteRecord
						case 17:
							DeleteRecord(Query(lineIndex), ds);
							break;

							//Goto
						case 18:
							GotoLine(Line(lineIndex));
							break;

							//DeleteRecord if ...
						case 19:
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;

							DeleteRecord(Query(lineIndex), ds);
							break;

							//EvaluateIfDeleteRecord
						case 20:
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							DeleteRecord(Query(lineIndex), ds);
							break;

							//For
						case 21:
							{
								// For: steps variable var1 through the values it held when the
								// loop started.
								ExceptionIfNullType(var=Var1(lineIndex));

								// The line column is the iteration index: 0 on entry, bumped by
								// the matching Next, and reset to 0 when the loop ends.
								int i=Line(lineIndex);

								// First iteration: save the variable's full ID and Value so the
								// loop can step through them and restore them afterwards.
								if(i==0)
								{
									variables[var].ID_Backup=variables[var].ID;
									variables[var].Value_Backup=variables[var].Value;

									if(!loopvariables.Contains(var)) loopvariables.Add(var);
								}
									
								object[] ids=ScriptVariable.Values(variables[var].ID_Backup, true);
								object[] values=ScriptVariable.Values(variables[var].Value_Backup, true);

								//многоцелевые переменные
								if(i==0 && variables[var].LineIndex!=-1 && values.Length>0)
								{
									// Variables read by the same query line (the same LineIndex)
									// loop in step with this one, and they are saved and locked
									// too.
									for(int j=1; j<=VariableCount; j++)
									{
										if(j!=var && variables[j].LineIndex==variables[var].LineIndex)
										{
											variables[j].ID_Backup=variables[j].ID;
											variables[j].Value_Backup=variables[j].Value;

											if(!loopvariables.Contains(j)) loopvariables.Add(j);
										}
									}
								}

								if(i<values.Length)
								{
									// Null elements are skipped: the counter is bumped and
									// lineIndex stepped back, so this For line runs again for the
									// next element.
									if(values[i]==DBNull.Value || values[i]==null)
									{
										Commands.Rows[lineIndex]["line"]=i+1;
										lineIndex=lineIndex-1; //compesate for  lineIndex++;
									}
									else
									{
										// Element i becomes the variable's value, and each grouped
										// variable takes its own element i.
										variables[var].ID=i < ids.Length ? ids[i] : null; 
										variables[var].Value=values[i];

										//многоцелевые переменные
										if(variables[var].LineIndex!=-1 && values.Length>0)
										{
											for(int j=1; j<=VariableCount; j++)
											{
												if(j!=var && variables[j].LineIndex==variables[var].LineIndex)
												{
													object[] ids2=ScriptVariable.Values(variables[j].ID_Backup, true);
													object[] values2=ScriptVariable.Values(variables[j].Value_Backup, true);

													variables[j].ID=i < ids2.Length ? ids2[i] : null; 
													variables[j].Value=values2[i];
												}
											}
										}
									}
								}
								else
								{
									// Exhausted: restore all values and unlock them, then find the
									// matching Next by counting nested For and Next lines.
									// lineIndex lands on that Next, and the main loop moves past
									// it.
									variables[var].ID=variables[var].ID_Backup;
									variables[var].Value=variables[var].Value_Backup;

									if(loopvariables.Contains(var)) loopvariables.Remove(var);

									//многоцелевые переменные
									if(variables[var].LineIndex!=-1 && values.Length>0)
									{
										for(int j=1; j<=VariableCount; j++)
										{
											if(j!=var && variables[j].LineIndex==variables[var].LineIndex)
											{
												variables[j].ID=variables[j].ID_Backup; 
												variables[j].Value=variables[j].Value_Backup;

												if(loopvariables.Contains(j)) loopvariables.Remove(j);
											}
										}
									}

									//-------------------
									//pass to next Loop
									int depth=1;

									for(int next=lineIndex+1; next<Commands.Rows.Count; next++)
									{
										if(Type(next)==21) depth++;
										else if(Type(next)==22) depth--;
										
										if(depth==0)
										{
											Commands.Rows[lineIndex]["line"]=0;
											lineIndex=next; 

											break;
										}
									}
									//-------------------
								}
							}

							break;
						
							//Next
						case 22:
							// Next: walk back to the matching For and copy the current values of
							// its grouped variables into their saved arrays at the iteration
							// index. Then bump the counter and point lineIndex just before the
							// For: a For at 3 with its Next at 7 sets 2, so 3 runs next.
							int dep=1;

							for(int prev=lineIndex-1; prev>=0; prev--)
							{
								if(Type(prev)==21) dep--;
								else if(Type(prev)==22) dep++;
								
								if(dep==0)
								{
									int var3=Var1(prev);

									object[] values=ScriptVariable.Values(variables[var3].Value_Backup, true);
									int j=Line(prev);

									if(variables[var3].LineIndex!=-1 && values.Length>0)
									{
										for(int k=1; k<=VariableCount; k++)
										{
											if(variables[k].LineIndex==variables[var3].LineIndex)
											{
												ScriptVariable.Values(variables[k].Value_Backup, true)[j]=variables[k].Value; 
											}
										}
									}
									
									Commands.Rows[prev]["line"]=Line(prev)+1;
									lineIndex=prev-1; 

									break;
								}
							}

							break;

							//Get
						case 23:
							// Get reads several columns from one query. Each item with a variable
							// or column target includes its Col1 column (read) and its Col3
							// column, and row counts are warned about as for a Select line.
							Select select=new Select(ID(lineIndex), this, ds, user, conn2); 

							ExceptionIfEmptyQuery(select.QueryBuilder);
							
							if(select.Count==0)
							{
								select.Dispose();
								select=null;
								break;
							}
							
							select.QueryBuilder.ExcludeAllColumns();
							
							select.QueryBuilder.Include(select.QueryBuilder.FormInfo.DbName+".id", "id");

							for(int i=0; i<select.Count; i++)
							{
								if(select.Var(i)!=0 || select.Col(i)!=0)
                  
									select.QueryBuilder.Include(
										new ColumnInfo(select.Col1(i), false, conn2), 
										new ColumnInfo(select.Col3(i), false, conn2));
							}

							data=GetData(select.QueryBuilder);

							switch(data.Rows.Count)
							{
								case 2:
								case 3:
								case 4:
									sb.Append(Warning()+String.Format(user.Dictionary[760], data.Rows.Count)+"<br>");
									break;
									
								case 1:
									break;
									
								default:
									sb.Append(Warning()+String.Format(user.Dictionary[761], data.Rows.Count)+"<br>");
									break;
							}
							
							int ope;

							for(int i=0; i<select.Count; i++)
							{
								var=select.Var(i);
								col=select.Col(i);
								
								if(var!=0 || col!=0)

								{
									ColumnInfo ci1=new ColumnInfo(select.Col1(i), false, conn2);
									ColumnInfo ci2=new ColumnInfo(select.Col2(i), false, conn2);
									ColumnInfo ci3=new ColumnInfo(select.Col3(i), false, conn2);
									ope=select.Operator(i);

									if(var!=0)
									{
										ExceptionIfLoopVariable(var);

										if(var>variables.Length-1)
											throw new Exception(ErrorMessage()+String.Format(user.Dictionary[1154], ScriptVariable.ListItem(var).Text));

										object[] values=variables[var].ReadFromQuery(lineIndex, select.QueryBuilder.FormInfo, ci1, data, false);

										// The operation applies element by element; an operand
										// taken from Col3 comes from the query row with the same
										// index j.
										if(ope!=0 && values!=null && values.Length>0)
										{
											for(int j=0; j<values.Length; j++)
											{
												if(ci2.ID!=0)
												{
													values[j]=Calculate(values[j], ope, ConvertDbObjectToObject(ci2.ID, ds.newdata), variables[var].DbType, ci1.DbType, ci2.DbType);
												}
												else if(ci3.ID!=0)
												{
													values[j]=Calculate(values[j], ope, ConvertDbObjectToObject(ci3.Type, ci3.Alias, data, j), variables[var].DbType, ci1.DbType, ci3.DbType);
												}
												else
												{						
													if(ci1.DbType=="Date")
														values[j]=Calculate(values[j], ope, ReplaceVariables(select.Value(i), ds, false), variables[var].DbType, ci1.DbType, "Integer");
													else
														values[j]=Calculate(values[j], ope, ConvertStringToObject(select.Value(i), ci1.DbType, ds, true), variables[var].DbType, ci1.DbType, ci1.DbType);
												}
											}
										}
									}
									else if(col!=0)
									{
										// A column target takes only the first row, or DBNull when
										// there is none, and the operation applies only when a row
										// exists.
										ExceptionIfTypeDismatch(cv(col), ci1.DbType);

										object o=data.Rows.Count==0 ? DBNull.Value : data.Rows[0][ci1.Alias];

										if(ope!=0 && data.Rows.Count>0)
										{
											if(ci2.ID!=0)
											{
												o=Calculate(o, ope, ConvertDbObjectToObject(ci2.ID, ds.newdata), ci1.DbType, ci1.DbType, ci2.DbType);
											}
											else if(ci3.ID!=0)
											{
												o=Calculate(o, ope, ConvertDbObjectToObject(ci3.Type, ci3.Alias, data, 0), ci1.DbType, ci1.DbType, ci3.DbType);
											}
											else
											{						
												if(ci1.DbType=="Date")
													o=Calculate(o, ope, ReplaceVariables(select.Value(i), ds, false), ci1.DbType, ci1.DbType, "Integer");
												else
													o=Calculate(o, ope, ConvertStringToObject(select.Value(i), ci1.DbType, ds, true), ci1.DbType, ci1.DbType, ci1.DbType);
											}
										}

										ds.Set(dbname(col), ConvertObjectToDbObject(o, ci1.Type));

										updateform=true;
									}
								}
							}

							select.Dispose();
							select=null;
							
							data.Dispose();
							data=null;
							break;

							//IgnoreRecords
						case 24: 
							// Ends the run by pushing lineIndex past the last line, and sets
							// snewrecord.
							lineIndex=Commands.Rows.Count;
							snewrecord=true;
							break;

							//IgnoreRecords if ...
						case 25: 
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;
							
							lineIndex=Commands.Rows.Count;
							snewrecord=true;
							break;

							//EvaluateIfIgnoreRecords
						case 26: 
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							lineIndex=Commands.Rows.Count;
							snewrecord=true;
							break;

							//NewRecord if ...
						case 27: 
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;
							
							NewRecord(ds);
							break;

							//EvaluateIfNewRecord
						case 28: 
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							NewRecord(ds);
							break;

							//SaveValues
						case 29:
							SaveValues(ds);
							break;

							//SaveValue if
						case 30:
							// Here the condition's left side is var3 or col3, because var1, col1
							// and value1 are the source of the saved value.
							if(!Eval(Var3(lineIndex),
								Col3(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;

							SaveValue(Query(lineIndex),
								Var1(lineIndex),
								Col1(lineIndex),
								Value1(lineIndex),
								ds);
							break;

							//EvaluateIfSaveValue
						case 31: 
							if(!ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2)) break;

							SaveValue(Query(lineIndex),
								Var1(lineIndex),
								Col1(lineIndex),
								Value1(lineIndex),
								ds);
							break;

							//SaveValues if
						case 32: 
							if(!Eval(Var1(lineIndex),
								Col1(lineIndex),
								Operator1(lineIndex),
								Var2(lineIndex), 
								Col2(lineIndex),
								Value2(lineIndex),
								ds)) 
								
								break;

							SaveValues(ds);
							break;

							//EvaluateIfSaveValues
						case 33: 
							if(ExpressionBuilder.Eval(ErrorMessage(), ExpressionBuilder.Get(ID(lineIndex), conn2), this, ds, conn2))
								SaveValues(ds);
							break;
					}

					lineIndex++;
				}
			}
			catch(Exception ex)
			{
				if(id!=0)
				{
					DravaTor.C.Script.SetProcessing(id, false, conn2);
				}

				if(lErrorMessage!=null)
				{
					lErrorMessage.Text+=
						DravaTor.C.Client.JavaScript(Client.Alert(ex.Message));
				}

				throw ex;
			}
			
			if(id!=0)
			{
				DravaTor.C.Script.SetProcessing(id, false, conn2);
			}

			// Default values are kept only for a request with a session and only when columns were
			// added during the run.
			if(System.Web.HttpContext.Current!=null && System.Web.HttpContext.Current.Session!=null && defaultvalues.Columns.Count!=0)
            {
                DefaultValues.Save(defaultvalues);
            }

			sb.Append("<table cellSpacing=\"1\" cellPadding=\"0\" border=\"0\">");

			// One row per variable 1..VariableCount, with its name and its values joined by ';'.
			for(int i=1; i<variables.Length; i++)
			{
				sb.Append(
					"<tr><td vAlign=\"top\">"+
					ScriptVariable.Name(i)+
					":</td><td vAlign=\"top\" style=\"padding-left:4px\">"+
					variables[i].ToString(true, ";", user)+
					"</td></tr>");
			}

			sb.Append("</table>");

			return sb.ToString();
		}
		//-------------------------------------------------------
		//GetData
		//-------------------------------------------------------
		public DataTable
			GetData(QueryBuilder qb)
		{
			// Runs the query, then overlays the pending queue. Updates to the same form and id
			// replace the aliased columns present in the result, except id, and rows with a
			// pending delete are removed, so later lines see earlier lines' changes.
			DataTable data=Data.Get(qb.GetQuery(0), conn2);
		
			for(int i=0; i<data.Rows.Count; i++)
			{
				foreach(object obj in scriptactions)
				{
					if(obj is ScriptActions.Update)
					{
						ScriptActions.Update su=(ScriptActions.Update)obj;

						if(su.FormInfo.ID==qb.FormInfo.ID && (int)su["id"]==(int)data.Rows[i]["id"])
						{
							for(int j=0; j<su.Aliases.Length; j++)
							{
								if(su.Aliases[j]!="id")
								{
									if(data.Columns.Contains(su.Aliases[j]))
										data.Rows[i][su.Aliases[j]]=su[su.DbNames[j]];
								}
							}
						}
					}
					else if(obj is ScriptActions.Delete)
					{
						ScriptActions.Delete sd=(ScriptActions.Delete)obj;

						if(sd.FormInfo.ID==qb.FormInfo.ID && sd.ID==(int)data.Rows[i]["id"])
						{
							// After removing row i, step back so the next row is not skipped, and
							// stop checking actions for the removed row.
							data.Rows.RemoveAt(i);
							i--;
							break;
						}
					}
				}
			}

			return data;
		}
		//-------------------------------------------------------
		//IsDeleted
		//-------------------------------------------------------
		bool
			IsDeleted(FormInfo fi, int id)
		{
			// True when a Delete for this form and id is already queued.
			foreach(object obj in scriptactions)
			{
				if(obj is ScriptActions.Delete)
				{
					ScriptActions.Delete sd=(ScriptActions.Delete)obj;

					if(sd.FormInfo.ID==fi.ID && sd.ID==id) return true;
				}
			}

			return false;
		}
		//-------------------------------------------------------
		//UpdateDatabase
		//-------------------------------------------------------
		public void
			UpdateDatabase(DbCommand cmd)
		{
			// Applies the queued actions in order through the caller's command and its
			// transaction. Each Insert's return value goes into eci.nid, so NID ends up holding
			// the last insert's value. Only the first call does any work.
			if(!saved)
			{
				foreach(object o in scriptactions)
				{
					if(o is ScriptActions.Insert)
					{
						eci.nid=((ScriptActions.Insert)o).Execute(this, cmd);
				}
				else if(o is ScriptActions.Update)
					{
						((ScriptActions.Update)o).Execute(this, cmd);
					}
				else if(o is ScriptActions.Delete)
					{
						((ScriptActions.Delete)o).Execute(this, cmd);
					}
				}
			}
			
			saved=true;
		}
		//-------------------------------------------------------
		//ExecuteScheduledScripts
		//-------------------------------------------------------
		public void
			ExecuteScheduledScripts()
		{
			// Only after-save, before-open, after-delete and button scripts run follow-up scripts.
			if(IsOnAfterSave || IsOnBeforeOpen || IsOnAfterDelete || IsOnClick)
			{
				conn.Register(null, null, page, null, user);

				int script=0;

				try
				{
					// Each queued action loads as a script with form 0, and empty scripts are
					// skipped. A script runs and applies its queue inside its own transaction on
					// conn, rolled back on error, and then runs its own follow-ups before the next
					// one starts.
					foreach(int id in sscript)
					{
						script=DravaTor.C.Script.Vf2N(id);

						Script s=new Script(0, id, synchro, page, user, conn, conn2);

						if(s.Commands.Rows.Count==0)
						{
							s.Dispose();
							s=null;
							continue;
						}
	
						DbCommand c=new DbCommand(conn);

						c.Transaction=conn.BeginTransaction();

						try
						{
							s.Execute(null, c, null, null, null);
							s.UpdateDatabase(c);
							c.Transaction.Commit();
						}
						catch(Exception ex){c.Transaction.Rollback(); c.ThrowException(ex);}
						
						c.Dispose();

						s.ExecuteScheduledScripts();

						s.Dispose();
						s=null;
					}
				}
				catch(Exception ex)
				{
					// A failure stops the remaining follow-ups and is only logged, with the number
					// Vf2N decodes from the action.
					Log.WriteToLogsDirectory("System", "The scheduled script ID "+script+" failed * "+ex.Message+"\r\n"+ex.StackTrace);
				}
			}
		}
		//-------------------------------------------------------
		//ExecuteRedirects
		//-------------------------------------------------------
		public void
			ExecuteRedirects(int id)
		{
			if(IsOnAfterSave || IsOnBeforeOpen || IsOnAfterDelete || IsOnClick)
			{
				// Redirects are tried in order: form, view page, mail page, URL. The form redirect
				// happens only when PageInfo.Save with ssave returns true.
				if(sform!=0)
				{
					PageInfo pi=new PageInfo(page);
					
					if(pi.Save(ssave))
                        pi.Redirect(pi.FormUrl(sform, sid));
				}
				
				if(sviewpage!=0)
				{
					new PageInfo(page).Redirect("ViewPage.aspx?viewpage="+sviewpage);
				}
				
				if(semail)
				{
					string qs=System.Config.Page_FullQueryString;
					
					// The page's query string gets its id set to the given record: "a=1&id=5&b=2"
					// with id 9 becomes "a=1&id=9&b=2", and without an id parameter "&id=9" is
					// appended.
					if(id!=0)
					{
						int n=qs.IndexOf("&id=");
						
						if(n!=-1)
						{
							int n2=qs.IndexOf('&', n+4);

							if(n2!=-1)
							{
								qs=qs.Substring(0, n+4)+id+qs.Substring(n2);
							}
							else
							{
								qs=qs.Substring(0, n+4)+id;
							}
						}
						else
						{
							qs+="&id="+id;
						}
					}

					new PageInfo(page).Redirect("Mailbox/NewMessage.aspx?url="+System.Web.HttpUtility.UrlEncode("../"+qs));
				}
				
				if(surl!=null)
				{
					new PageInfo(page).Redirect(surl);
				}
			}
		}
		//-------------------------------------------------------
		//IsOnAfterSave
		//-------------------------------------------------------
		public bool
			IsOnAfterSave
		{
			get
			{
				return action==OnAfterSave;
			}
		}
		//-------------------------------------------------------
		//IsOnBeforeOpen
		//-------------------------------------------------------
		public bool
			IsOnBeforeOpen
		{
			get
			{
				return action==OnBeforeOpen;
			}
		}
		//-------------------------------------------------------
		//IsOnAfterDelete
		//-------------------------------------------------------
		public bool
			IsOnAfterDelete
		{
			get
			{
				return action==OnAfterDelete;
			}
		}
		/// <summary>
		/// The action whose lines this script holds (a record event, a column or Vf2N of a view field).
		/// </summary>
		public int Action
		{
			get
			{
				return action;
			}
		}
		//-------------------------------------------------------
		//IsOnClick
		//-------------------------------------------------------
		public bool
			IsOnClick
		{
			get
			{
				// Button scripts are encoded by Vf2N below -10, and positive actions count too;
				// actions from -10 to 0 do not.
				return action<-10 || action>0;
			}
		}
		//-------------------------------------------------------
		//Error
		//-------------------------------------------------------
		public static object
			Error
		{
			get
			{
				// Kept in the session, so it needs a current request that has a session.
				return System.Web.HttpContext.Current.Session["ScriptError"];
			}
			set
			{
				System.Web.HttpContext.Current.Session["ScriptError"]=value;
			}
		}
		//-------------------------------------------------------
		//ID
		//-------------------------------------------------------
		public int
			ID(int i)
		{
			// Row id of line i; NewRecord, SaveValues, Get and the expression lines find their
			// definitions by it.
			return (int)Commands.Rows[i]["id"];
		}
		//-------------------------------------------------------
		//NID
		//-------------------------------------------------------
		public int
			NID
		{
			get
			{
				// Gives 0 when no column info was built, which happens when the script has no
				// lines.
				return eci!=null ? eci.nid : 0;
			}
			set
			{
				if(eci!=null) eci.nid=value;
			}
		}
		//-------------------------------------------------------
		//Type
		//-------------------------------------------------------
		public int
			Type(int i)
		{
			// Type code that Execute dispatches on. This and the accessors below each read one
			// column of line i, integers through Parser.ToInt32 and text through ToString.
			return Parser.ToInt32(Commands.Rows[i]["type"]);
		}
		//-------------------------------------------------------
		//Var1(int i)
		//-------------------------------------------------------
		public int 
			Var1(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["var1"]);
		}
		//-------------------------------------------------------
		//Col1(int i)
		//-------------------------------------------------------
		public int 
			Col1(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["col1"]);
		}
		//-------------------------------------------------------
		//Value1(int i)
		//-------------------------------------------------------
		public string 
			Value1(int i)
		{
			return 
			Commands.Rows[i]["value1"].ToString();
		}
		//-------------------------------------------------------
		//Operator1(int i)
		//-------------------------------------------------------
		public int 
			Operator1(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["operator1"]);
		}

		//-------------------------------------------------------
		//Var2
		//-------------------------------------------------------
		public int 
			Var2(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["var2"]);
		}
		//-------------------------------------------------------
		//Col2
		//-------------------------------------------------------
		public int 
			Col2(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["col2"]);
		}
		//-------------------------------------------------------
		//Value2
		//-------------------------------------------------------
		public string 
			Value2(int i)
		{
			return 
			Commands.Rows[i]["value2"].ToString();
		}
		//-------------------------------------------------------
		//Query
		//-------------------------------------------------------
		public int 
			Query(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["query"]);
		}
		//-------------------------------------------------------
		//Var3
		//-------------------------------------------------------
		public int 
			Var3(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["var3"]);
		}
		//-------------------------------------------------------
		//Col3
		//-------------------------------------------------------
		public int 
			Col3(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["col3"]);
		}
		//-------------------------------------------------------
		//Value3
		//-------------------------------------------------------
		public string 
			Value3(int i)
		{
			return 
			Commands.Rows[i]["value3"].ToString();
		}
		//-------------------------------------------------------
		//Operator2
		//-------------------------------------------------------
		public int 
			Operator2(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["operator2"]);
		}
		//-------------------------------------------------------
		//Var4
		//-------------------------------------------------------
		public int 
			Var4(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["var4"]);
		}
		//-------------------------------------------------------
		//Col4
		//-------------------------------------------------------
		public int 
			Col4(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["col4"]);
		}
		//-------------------------------------------------------
		//Value4
		//-------------------------------------------------------
		public string 
			Value4(int i)
		{
			return 
			Commands.Rows[i]["value4"].ToString();
		}
		//-------------------------------------------------------
		//Var5
		//-------------------------------------------------------
		public int 
			Var5(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["var5"]);
		}
		//-------------------------------------------------------
		//Col5
		//-------------------------------------------------------
		public int 
			Col5(int i)
		{
			return 
			Parser.ToInt32(Commands.Rows[i]["col5"]);
		}
		//-------------------------------------------------------
		//Value5
		//-------------------------------------------------------
		public string 
			Value5(int i)
		{
			return 
			Commands.Rows[i]["value5"].ToString();
		}
		//-------------------------------------------------------
		//Exception
		//-------------------------------------------------------
		public string 
			Exception(int i)
		{
			return 
			Commands.Rows[i]["exception"].ToString();
		}
		//-------------------------------------------------------
		//Validation
		//-------------------------------------------------------
		public string 
			Validation(int i)
		{
			return 
			Commands.Rows[i]["validation"].ToString();
		}
		//-------------------------------------------------------
		//Line
		//-------------------------------------------------------
		public int 
			Line(int i)
		{
			// Jump target for Goto lines and iteration counter for For lines.
			return 
			Parser.ToInt32(Commands.Rows[i]["line"]);
		}
		//-------------------------------------------------------
		//eMail
		//-------------------------------------------------------
		public int 
			eMail(int i)
		{
			// Mail builder id for the Send lines; 0 makes SendEmail throw.
			return 
				Parser.ToInt32(Commands.Rows[i]["email"]);
		}
		
		public string
			Comment(int i)
		{
			// Text that AnalyzeComment evaluates and that the protection pass searches for
			// protectscript.
			return Commands.Rows[i]["comment"].ToString();
		}
	}
}
