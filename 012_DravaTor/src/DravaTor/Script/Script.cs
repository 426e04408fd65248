/*
 * An administrator-only page that edits the ordered lines of the script of the form in FormInfo.QS
 * for the action given by the "action" query-string value. OnInit creates one user control per
 * script command, loaded from "T{type}.ascx" and given the ID "T{type}{id}". This happens before
 * view state and posted data are applied. On the first request Page_Load has each control fill
 * itself from its command row, using shared helper literals filled just before. On every non-demo
 * postback each control saves itself before the event handlers run. Inserting a line and dragging
 * a line store their change and then redirect with the scroll position. Running the script
 * executes it against one sample row and shows the result.
 */
using DravaTor.ScriptDesigner;
namespace DravaTor.Script
{
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Web;
    using System.Web.SessionState;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using DravaTor.C;
    using System.Data.SqlClient;

	public class Script : System.Web.UI.Page
{
		protected Literal lJavaScript;
        protected HtmlInputHidden hfScrollX;
        protected HtmlInputHidden hfScrollY;
        /// <summary>
        /// Expose the hidden scroll fields; C.DragDrop.Url reads them to keep the scroll position
        /// across the redirects below.
        /// </summary>
        public HtmlInputHidden ScrollX { get { return hfScrollX; } }
        public HtmlInputHidden ScrollY { get { return hfScrollY; } }
		protected HtmlTable ToolbarTable;
		protected DropDownList ddl;
		protected Label lblWait;
		protected Label lblHeaderJavaScript;
		protected Table HeaderTable;
		protected HtmlInputHidden hfHeader;
		protected HtmlTable Table1;
		protected HtmlTable Table2;
		protected Label lblMessage;
		protected Literal lHelp;
		protected LinkButton lbtInsert;
		protected Label lblWait1;
		protected Label lblVariables;
		protected Label lblValues;
		protected HtmlTable Table3;
		protected HtmlTable Table4;
		protected PlaceHolder PlaceHolder1;
		protected ComboBox cbVariables;
		protected Literal br;
		protected Literal lTitle;
		protected Button btSave;
		protected Button btRun;
		protected ComboBox cbValues;
		protected Literal lTitleText;
		protected Literal ec;
		protected Literal ope1;
		protected Literal ope2;
		protected Literal ln;
		protected Literal v;
		protected Literal val;
		protected Literal vxc;
		protected Literal vcv;
		protected DravaTor.DragDrop DragDrop1;

		/// <summary>
		/// View state is kept in the session under a fixed key, so the state restored is whatever
		/// the last rendering of this page in the same session stored.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return Session["ViewState_Script"];
		}
		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			Session["ViewState_Script"] = viewState;
			// Emits an empty __VIEWSTATE field; the real state lives only in the session.
			this.RegisterHiddenField("__VIEWSTATE", "");
		}

        /// <summary>
        /// Parsed from the query string on each access; it selects which action's script is loaded,
        /// named, offered line types and given new lines.
        /// </summary>
        int nAction { get { return Parser.ToInt32(Request.QueryString["action"]); } }

        private void Page_Load(object sender, System.EventArgs e)
		{
            // The assignment shows Table1 only to administrators and ends the load for anyone
            // else.
            if (!(Table1.Visible = C.User.Current.Administrator)) return;
            // Put user code to initialize the page here
            DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
			// The helper literals below are filled on every request, before the first-request and
			// postback branches split.
			C.Script script = new C.Script(FormInfo.QS, nAction, conn, conn);
            Script2.FillColumn(ec, FormInfo.QS, C.User.Current, conn);
			Script2.FillOperator1(ope1, C.User.Current);
			Script2.FillOperator2(ope2);
            script.FillLine(ln);
			Script2.FillVariable(v, script.VariableCount);
			C.ExpressionBuilder.FillVariableXColumn(vxc, FormInfo.QS, false, script.VariableCount, C.User.Current, conn);
			C.ExpressionBuilder.FillVariableXColumn(vcv, FormInfo.QS, true, script.VariableCount, C.User.Current, conn);
            if (!Page.IsPostBack)
            {
                lTitleText.Text = Dictionary.Script + " (" + Script2.ActionName(FormInfo.QS, nAction, false, C.User.Current, conn) + ")";
                Client.SetWaitButton(Table3, 1, lbtInsert, lblWait1, C.User.Current);
                btRun.Text = Dictionary.RunScript;
                Client.SetWaitButton(Table4, 0, btRun, lblWait, C.User.Current);
                btSave.Text = Dictionary.Save;
                Client.SetWaitButton(Table4, 0, btSave, lblWait, C.User.Current);
                Script2.FillLineTypes(ddl, nAction, C.User.Current);
                // Picking the entry with value -1 just resets the list to its first item. Any
                // other pick copies document.ddmi, or an empty string, into DragDrop1's hidden
                // moving-item field and clicks lbtInsert, so the insert runs on the server with
                // that position.
                ddl.Attributes["onchange"] = "if (ddl_SelectedItem_Value(this) == '-1') this.selectedIndex = 0; else { " +
                    Client.ID(DragDrop1.FindControl("hfMovingItem")) + ".value = document.ddmi != null ? document.ddmi : ''; " + lbtInsert.ClientID + ".click(); }";
                // For each command the control created in OnInit is found again by the same ID,
                // e.g. type 12 with id 5 gives "T125". The type picks the cast and which helper
                // literals the control needs. Types outside 0 to 33 are skipped.
                for (int i = 0; i < script.Commands.Rows.Count; i++) switch (script.Type(i))
                    {
                        case 0:
                            T0 t0 = (T0)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t0.FillControl(script, i, FormInfo.QS, vxc);
                            break;
                        case 1:
                            T1 t1 = (T1)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t1.FillControl(script, i, vxc, vcv, ope2);
                            break;
                        case 2:
                            T2 t2 = (T2)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t2.FillControl(script, i, vxc, ope1, vcv, ec);
                            break;
                        case 3:
                            T3 t3 = (T3)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t3.FillControl(script, i, FormInfo.QS, vcv);
                            break;
                        case 4:
                            T4 t4 = (T4)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t4.FillControl(script, i, v, val);
                            break;
                        case 5:
                            T5 t5 = (T5)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t5.FillControl(script, i, v, vxc, ope1, vcv, ope2);
                            break;
                        case 6:
                            T6 t6 = (T6)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t6.FillControl(script, i, FormInfo.QS, vxc, ope1, vcv);
                            break;
                        case 7:
                            T7 t7 = (T7)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t7.FillControl(script, i, FormInfo.QS);
                            break;
                        case 8:
                            T8 t8 = (T8)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t8.FillControl(script, i, vxc, ope1, vcv, ln);
                            break;
                        case 9:
                            T9 t9 = (T9)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t9.FillControl(script, i);
                            break;
                        case 10:
                            T10 t10 = (T10)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t10.FillControl(script, i, FormInfo.QS, v, vxc, vcv, ope2);
                            break;
                        case 11:
                            T11 t11 = (T11)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t11.FillControl(script, i, FormInfo.QS, ln);
                            break;
                        case 12:
                            T12 t12 = (T12)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t12.FillControl(script, i, FormInfo.QS, ec);
                            break;
                        case 13:
                            T13 t13 = (T13)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t13.FillControl(script, i, FormInfo.QS);
                            break;
                        case 14:
                            T14 t14 = (T14)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t14.FillControl(script, i, FormInfo.QS);
                            break;
                        case 15:
                            T15 t15 = (T15)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t15.FillControl(script, i, v);
                            break;
                        case 16:
                            T16 t16 = (T16)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t16.FillControl(script, i, ec);
                            break;
                        case 17:
                            T17 t17 = (T17)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t17.FillControl(script, i, FormInfo.QS);
                            break;
                        case 18:
                            T18 t18 = (T18)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t18.FillControl(script, i, ln);
                            break;
                        case 19:
                            T19 t19 = (T19)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t19.FillControl(script, i, FormInfo.QS, vxc, ope1, vcv);
                            break;
                        case 20:
                            T20 t20 = (T20)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t20.FillControl(script, i, FormInfo.QS);
                            break;
                        case 21:
                            T21 t21 = (T21)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t21.FillControl(script, i, v);
                            break;
                        case 22:
                            T22 t22 = (T22)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t22.FillControl(script, i);
                            break;
                        case 23:
                            T23 t23 = (T23)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t23.FillControl(script, i, FormInfo.QS);
                            break;
                        case 24:
                            T24 t24 = (T24)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t24.FillControl(script, i);
                            break;
                        case 25:
                            T25 t25 = (T25)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t25.FillControl(script, i, vxc, ope1, vcv);
                            break;
                        case 26:
                            T26 t26 = (T26)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t26.FillControl(script, i, FormInfo.QS);
                            break;
                        case 27:
                            T27 t27 = (T27)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t27.FillControl(script, i, FormInfo.QS, vxc, ope1, vcv);
                            break;
                        case 28:
                            T28 t28 = (T28)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t28.FillControl(script, i, FormInfo.QS);
                            break;
                        case 29:
                            T29 t29 = (T29)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t29.FillControl(script, i, FormInfo.QS);
                            break;
                        case 30:
                            T30 t30 = (T30)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t30.FillControl(script, i, FormInfo.QS, vxc, ope1, vcv);
                            break;
                        case 31:
                            T31 t31 = (T31)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t31.FillControl(script, i, FormInfo.QS, vcv);
                            break;
                        case 32:
                            T32 t32 = (T32)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t32.FillControl(script, i, FormInfo.QS, vxc, ope1, vcv);
                            break;
                        case 33:
                            T33 t33 = (T33)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i));
                            t33.FillControl(script, i, FormInfo.QS);
                            break;
                    }
                // After all controls are filled, the toolbar is set up, scroll restoring is
                // prepared, and the gathered client events are written into lJavaScript.
                script.SetupFirst(ToolbarTable, -1, null, null);
				Scroll.InitScript(hfScrollX, hfScrollY, null, conn.ClientEvents, 0, C.User.Current, conn);
				conn.ClientEvents.Register(lJavaScript);
			}else if (!Sys.WebDemo)
			{
				// A single command on this connection serves every Save, with no transaction
				// around the loop.
				DbCommand comm = new DbCommand(conn);
				for (int i = 0; i < script.Commands.Rows.Count; i++) switch(script.Type(i))
				{
					case  0: T0  t0  = (T0)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t0.Save(comm); break;
					case  1: T1  t1  = (T1)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t1.Save(comm); break;
					case  2: T2  t2  = (T2)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t2.Save(comm); break;
					case  3: T3  t3  = (T3)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t3.Save(comm); break;
					case  4: T4  t4  = (T4)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t4.Save(comm); break;
					case  5: T5  t5  = (T5)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t5.Save(comm); break;
					case  6: T6  t6  = (T6)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t6.Save(comm); break;
					case  7: T7  t7  = (T7)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t7.Save(comm); break;
					case  8: T8  t8  = (T8)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t8.Save(comm); break;
					case  9: T9  t9  = (T9)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t9.Save(comm); break;
					case 10: T10 t10 = (T10)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t10.Save(comm); break;
					case 11: T11 t11 = (T11)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t11.Save(comm); break;
					case 12: T12 t12 = (T12)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t12.Save(comm); break;
					case 13: T13 t13 = (T13)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t13.Save(comm); break;
					case 14: T14 t14 = (T14)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t14.Save(comm); break;
					case 15: T15 t15 = (T15)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t15.Save(comm); break;
					case 16: T16 t16 = (T16)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t16.Save(comm); break;
					case 17: T17 t17 = (T17)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t17.Save(comm); break;
					case 18: T18 t18 = (T18)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t18.Save(comm); break;
					case 19: T19 t19 = (T19)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t19.Save(comm); break;
					case 20: T20 t20 = (T20)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t20.Save(comm); break;
					case 21: T21 t21 = (T21)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t21.Save(comm); break;
					case 22: T22 t22 = (T22)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t22.Save(comm); break;
					case 23: T23 t23 = (T23)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t23.Save(comm); break;
					case 24: T24 t24 = (T24)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t24.Save(comm); break;
					case 25: T25 t25 = (T25)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t25.Save(comm); break;
					case 26: T26 t26 = (T26)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t26.Save(comm); break;
					case 27: T27 t27 = (T27)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t27.Save(comm); break;
					case 28: T28 t28 = (T28)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t28.Save(comm); break;
					case 29: T29 t29 = (T29)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t29.Save(comm); break;
					case 30: T30 t30 = (T30)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t30.Save(comm); break;
					case 31: T31 t31 = (T31)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t31.Save(comm); break;
					case 32: T32 t32 = (T32)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t32.Save(comm); break;
					case 33: T33 t33 = (T33)PlaceHolder1.FindControl("T" + script.Type(i) + script.ID(i)); t33.Save(comm); break;
				}
				comm.Dispose();
				// The script cache is cleared after all lines are saved.
				C.Script.ClearCache(true, conn);			
			}
			// lTitleText was set on the first request and kept in view state, so the title text
			// survives postbacks.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);
			lHelp.Text = "<nobr>" + Dictionary.Get("Vložte jednotlivé druhy řádků, které budou provedeny skriptem v řadě za sebou",
				"Inserted lines will be executed by the script one after another",
				"Eingefügte Zeilen werden nacheinander von dem Skript ausgeführt",
				"Lignes insérées seront exécutées par le script l'une apr&egrave;s l'autre");
			lblVariables.Text = Dictionary.Get("Proměnné a funkce", "Variables and functions", "Variablen und Funktionen", "Variables et fonctions");
			lblValues.Text = Dictionary.Values;
			br.Text = C.Columns.Space.Middle();
			lblMessage.Text = Dictionary.Get("Pro otestování funkčnosti skriptu klikněte na \"Spustit skript\"",
				"Click \"Run script\" to test script",
				"Klicken Sie auf \"Skript ausführen\", um Skript zu testen",
				"Cliquez sur \"Démarrer script\" pour tester son fonctionnement");
			// Both help combos are refilled on every request, with fixed widths.
			Script2.FillHelpVariables(cbVariables, script.VariableCount, C.User.Current); cbVariables.Width = 150;
			Script2.FillHelpValues(cbValues, FormInfo.QS, false, C.User.Current, conn); cbValues.Width = 186;
			conn.Close(); conn.Dispose();
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Header setup, the drag handler and the command controls all come after the designer
		/// wiring and base.OnInit.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

            C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
                new string[] { Dictionary.General },
                new HtmlTable[] { Table2 }, null);
            DragDrop1.lbt.Click += new EventHandler(lbtDrag_Click);

            // The commands are loaded without a connection. Controls must be re-created on every
            // request in the same order and with the same IDs, so that view state, posted values
            // and Page_Load's FindControl calls reach them.
            C.Script script = new C.Script(FormInfo.QS, nAction, null, null);
			for (int i = 0; i < script.Commands.Rows.Count; i++)
			{
				// The control file depends only on the line type, while the ID adds the command's
				// id so several lines of one type can coexist.
				Control c = LoadControl("T" + script.Type(i) + ".ascx");
				PlaceHolder1.Controls.Add(c);
				c.ID = "T" + script.Type(i) + script.ID(i);
			}
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lbtInsert.Click += new System.EventHandler(this.lbtInsert_Click);
			this.btRun.Click += new System.EventHandler(this.btRun_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion

        /// <summary>
        /// Stores the new line order into sngscript from the current command rows, then reloads the
        /// page at the same scroll position.
        /// </summary>
        private void lbtDrag_Click(object sender, System.EventArgs e)
        {
            C.Script script = new C.Script(FormInfo.QS, nAction, null, null);
            DragDrop1.Save("sngscript", script.Commands, false);
            Response.Redirect(C.DragDrop.Url(hfScrollX, hfScrollY));
        }

		/// <summary>
		/// The placeholder entry with value -1 does nothing. In web demo no line is written, but
		/// the page still reloads.
		/// </summary>
		private void lbtInsert_Click(object sender, System.EventArgs e)
		{
			if (ddl.SelectedValue != "-1")
			{
				// The new line takes its type from the drop-down and its position from the item
				// recorded by the drag-and-drop control.
				if (!Sys.WebDemo) Script2.AddLine(FormInfo.QS, nAction, Parser.ToInt32(ddl.SelectedValue), DragDrop1.MovingItem);
				Response.Redirect(C.DragDrop.Url(hfScrollX, hfScrollY));
			}
		}

		private void btRun_Click(object sender, System.EventArgs e)
		{
			// FormInfo is built without a connection; its DbName names the table queried below.
			FormInfo fi = new FormInfo(FormInfo.QS, (DbConnection)null);
			// Runs the script on the row with id 0; if there is none, an empty row with id, pid
			// and pform all 0 stands in, and the other columns stay DBNull.
			DataTable dt = Data.Get("SELECT * FROM [" + fi.DbName + "] WHERE [id] = 0", Conn.ConnectionString);
            if (dt.Rows.Count == 0) 
            {
                dt.Rows.Add(dt.NewRow());
                dt.Rows[0]["id"] = 0;
                dt.Rows[0]["pid"] = 0;
                dt.Rows[0]["pform"] = 0;
            }
			DbConnection conn = new DbConnection(Conn.ConnectionString); conn.Open();
			C.Script script = new C.Script(fi.ID, nAction, conn, conn);
			// The label shows whatever Execute returns, or the exception's message when execution
			// throws, so a failing script never breaks the page.
			try{ lblMessage.Text = script.Execute(new DataSaverSynchro(fi, dt.Rows[0], C.User.Current), null, null, null, null);
			}catch(Exception ex)
			{
				lblMessage.Text = ex.Message;
			}
			// The connection opened for the run is closed whether or not execution threw.
			conn.Close(); conn.Dispose();
		}

		/// <summary>
		/// Only closes the page; the lines were already saved by Page_Load's postback branch before
		/// this handler runs.
		/// </summary>
		private void btSave_Click(object sender, System.EventArgs e)
		{
            Client.Close(Response);
		}
}
}
