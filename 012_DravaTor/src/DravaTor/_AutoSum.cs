/*
 * Shows in a text box a number aggregated over another form's column. Update finds that column
 * through the id stored as this item's default value and builds a SELECT with the aggregate chosen
 * by TextType. The query is filtered by the conditions from Columns.AutoSum.GetConditions and, for
 * read-only items, by the current form and record. Update then rounds the result and writes it to
 * tb. LoadDefaultValue runs Update and stores the parsed text in the data set. InitControl keeps
 * the eci and index that Page_Load and GetValue use.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor.C;

namespace DravaTor
{
	public class _AutoSum : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox tb;
		protected System.Web.UI.WebControls.Literal lHelp;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Label s;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		private DravaTor.C.ExtendedColumnInfo eci = null;
		private int index;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (eci != null)
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public System.Web.UI.HtmlControls.HtmlTable _Table2
		{
			get { return Table2; }
		}

		internal void LoadDefaultValue(DravaTor.C.ExtendedColumnInfo eci, int i, int id)
		{
			this.Update(eci, i, id);
			eci.ds.Set(eci.DbName(i), GetValue());
		}

		internal void SetValue(double sum)
		{
		}

		internal void SetValue(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
		}

		#region Implementation of Value
		public double GetValue()
		{
			// Needs InitControl first, because eci is read here.
			return Parser.ToDouble(eci.user.RemoveUnsafeTags(tb.Text));
		}
		#endregion

		#region ExtendedColumnInfo, Setup

		internal void InitControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			eci.SaveControl(i, tb.ClientID, Table1.ClientID, lbl.ClientID);
			this.eci = eci;
			this.index = i;
		}

		internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, tb);

			bool hidden = false;
			// Admins see hidden items in italics. For other users the table is hidden, and
			// SetupHelp is told so.
			if (eci.Hidden(i))
			{
				if (eci.adminmode)
					lbl.InnerHtml = "<i>" + lbl.InnerHtml + "</i>";
				else
				{
					DravaTor.C.Controls.SetDisplay(Table1.Style, false);
					hidden = true;
				}
			}

			// A value of 1 centres the text and 2 right-aligns it; any other value leaves the
			// default.
			switch (eci.Alignment(i))
			{
			case 1:
				tb.Style["text-align"] = "center";
				break;
			case 2:
				tb.Style["text-align"] = "right";
				break;
			}
			tb.Width = eci.Width(i);

			if (eci.Symbol(i) != "")
				s.Text = "&nbsp;" + eci.Symbol(i);

			eci.SetupHelp(i, lHelp, true, f2, hidden);
		}

		internal void Update(DravaTor.C.ExtendedColumnInfo eci, int i, int id)
		{
			DravaTor.C.ColumnInfo ci = new DravaTor.C.ColumnInfo(Parser.ToInt32(eci.Default(i)), false, eci.conn);
			// When no column matches the stored id, ID is 0 and the text box is left unchanged.
			if (ci.ID != 0)
			{
				double value = 0;
				string dbname = ci.DbName;
				string query = "";
				// Time text columns are converted with Varchar2Int before aggregation. On SQL
				// Server a scalar user function has to be called with its schema prefix.
				if (ci.Type == "TextBox" && ci.Validation == "Time")
					dbname = (eci.conn.Driver == DbDriver.SqlServer ? "dbo." : "") + "Varchar2Int(" + dbname + ")";
				// Changes the name used in the FROM clause below to the view's name.
				if (ci.FormInfo.View)
					ci.FormInfo.DbName += "_view";
				try
				{
					string c = "SUM(" + dbname + ")";
					// TextType 2 counts, 4 averages, 5 takes the maximum and 6 the minimum; 3 and
					// any other value sum.
					switch (eci.TextType(i))
					{
					case 2:
						c = "COUNT(" + dbname + ")";
						break;
					case 3:
						c = "SUM(" + dbname + ")";
						break;
					case 4:
						c = "SUM(" + dbname + "), COUNT(*)";
						break;
					case 5:
						c = "MAX(" + dbname + ")";
						break;
					case 6:
						c = "MIN(" + dbname + ")";
						break;
					}

					C.QueryBuilder qb = new DravaTor.C.QueryBuilder(ci.FormInfo.DbName, DravaTor.C.Columns.AutoSum.GetConditions(eci.ID(i), eci.conn), (ArrayList)null, (DravaTor.C.Script)null, eci.ds, eci.user, eci.conn);
					// For read-only items, only rows whose pform and pid equal the current form
					// and record id are aggregated.
					query = "SELECT " + c + " FROM " + ci.FormInfo.DbName + C.QueryBuilder.WHERE(qb.DbCondition.ToString() + (eci.ReadOnly(i) ? " AND pform = " + DravaTor.C.QS.Form + " AND pid = " + id : ""), false);
					DbRow dr = new DbRow(query, eci.conn);
					if (dr.Read())
					{
						value = System.MathExt.Round(Parser.ToDouble(dr[0]), 10);
						// For an average, a sum of 30 over 4 rows gives 7.5. With no rows the
						// divisor is 0 and the value is left undivided.
						if (eci.TextType(i) == 4)
						{
							double s = Parser.ToDouble(dr[1]);
							if (s != 0)
								value /= s;
						}
					}

					// -2 rounds away from zero (2.1 to 3, -2.1 to -3). -1 truncates toward zero
					// (2.9 to 2, -2.9 to -2). -3 rounds to a whole number and 0 keeps the value.
					// Any other value is passed to MathExt.Round as the digit count.
					switch (eci.Rnd(i))
					{
					case -2:
						value = (value > 0) ? System.Math.Ceiling(value) : System.Math.Floor(value);
						break;
					case -1:
						value = (value > 0) ? System.Math.Floor(value) : System.Math.Ceiling(value);
						break;
					case -3:
						value = System.MathExt.Round(value);
						break;
					case 0:
						break;
					default:
						value = System.MathExt.Round(value, eci.Rnd(i));
						break;
					}
					qb.Dispose();
					qb = null;
				}
				catch (System.Exception e)
				{
					// On failure the query is logged and tb still gets value, which is 0 if the
					// error came before the read.
					DravaTor.C.Log.WriteToLogsDirectory("System", "Calculate AutoSum * " + query + " ERROR " + e.Message);
				}
				tb.Text = value.ToString();
			}
		}
		#endregion
	}
}
