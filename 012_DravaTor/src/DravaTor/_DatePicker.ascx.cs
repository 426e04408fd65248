/*
 * Hosts a DatePicker `d` that edits one date column described by an ExtendedColumnInfo `eci` at
 * index `i`. LoadDefaultValue writes a starting date into `eci.ds`. SetValue reads the stored
 * value back into the picker, and GetValue returns the picker's SQL value. FillControl lays out
 * the row, help and picker settings. InitControl keeps `eci` and the index, and Page_Load uses
 * them to call SetupSnap only if InitControl ran first.
 */
using System;
using System.ComponentModel;
using System.Net.Mail;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	///		Description résumée de DatePicker.
	/// </summary>
	public class _DatePicker : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal lHelp;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlAnchor p;
		protected System.Web.UI.HtmlControls.HtmlImage imp;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal snap2;
		protected DravaTor.DatePicker d;
		protected System.Web.UI.WebControls.Literal f2;
		private DravaTor.C.ExtendedColumnInfo eci = null;
		private int index;

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (eci != null) eci.SetupSnap(index, this.snap, this.snap2, Table1, f0, f1, lHelp);
		}

		public HtmlTable _Table2
		{
			get
			{
				return Table2;
			}
		}

		internal void LoadDefaultValue(DravaTor.C.ExtendedColumnInfo eci, int i, int id)
		{
			if (id == 0 || eci.Default_UseEver(i))
			{
				// Starting value: the current time when the column has time, otherwise today. It
				// is kept when the default type matches no case or when any step in the switch
				// throws, because the empty catch leaves `date` unchanged.
				DateTime date = eci.Time(i) ? DateTime.Now : DateTime.Today;

				try
				{
					switch (eci.DefaultType(i))
					{
						case 0:
							// Type 0 adds the column's default text to today through Parser.Add
							// with the '+' operator.
							date = Parser.Add(DateTime.Today, '+', eci.Default(i));
							break;

						case 3:
							string date2 = eci.Default(i);

							// The two special tokens take the column's last value, with `true` or
							// `false` passed to LastValue.
							if (date2 == "#lastvalue#")
								date = DateTime.Parse(eci.LastValue(i, true));
							else
								if (date2 == "#lastvalue2#")
									date = DateTime.Parse(eci.LastValue(i, false));
								else
								{
									// Any other text is evaluated against the new row data. Eval
									// rewrites `date2` in place through `ref`, and the result is
									// then converted to a date.
									C.StringAnalyzer.Eval(ref date2, eci.ds.newdata, null, null, eci, null, false, false, eci.user, eci.conn);
									date = Parser.ToDateTime2(date2);
								}
							break;

						case 2:
							date = DateTime.Today;
							break;

						case 4:
							date = DateTime.Now;
							break;

						case 5:
							date = DateTime.Parse(eci.QueryValue(i));
							break;
					}
				}
				catch
				{
				}

				// Runs even when the switch threw, so the column always receives a date once this
				// branch is entered.
				eci.ds.Set(eci.DbName(i), date);
			}
		}

		internal void SetValue(DateTime date)
		{
			d.Value = date;
		}

		internal void SetValue(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			try
			{
				// A stored value that is null or cannot be parsed after trimming raises an
				// exception, and the catch shows today instead.
				d.Value = DateTime.Parse(eci.ds.Get(eci.DbName(i)).ToString().Trim());
			}
			catch
			{
				d.Value = DateTime.Today;
			}
		}

		public object GetValue()
		{
			return d.SqlValue;
		}

		internal void InitControl(DravaTor.C.ExtendedColumnInfo eci, int i)
		{
			// Registers the client IDs of the picker, table and label for this column, and keeps
			// `eci` and `i` so Page_Load can call SetupSnap.
			eci.SaveControl(i, d.ClientID, Table1.ClientID, lbl.ClientID);
			this.eci = eci;
			this.index = i;
		}

		internal void FillControl(DravaTor.C.ExtendedColumnInfo eci, int i, bool saveEnabled)
		{
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			C.Controls.Fill(lbl, d);
			d.SetTabIndex(ref eci.TabIndex);
			d.Time = eci.Time(i);
			d.ButtonNow = eci.ButtonNow(i);
			string oc;
			// OnChange is set only when the script left after variable replacement is not empty.
			if ((oc = eci.ReplaceVariables(eci.OnChange(i), true)).Length > 0)
				d.OnChange = oc;
			if (eci.Comment(i))
				d.ActivateTime();
			// Emits an empty init function named after the index; for `i` = 3 this gives `function
			// C3_Init() {}`.
			lJavaScript.Text = Client.JavaScript("function C" + i + "_Init() {}");
			eci.SetupPicker(null, i, p, imp, Table2, 1, false);
			eci.SetupHelp(i, lHelp, true, f2, false);
			// With saving disabled, the picker is disabled and the second cell of Table2's first
			// row is hidden.
			if (!saveEnabled)
				Table2.Rows[0].Cells[1].Visible = d.Enabled = false;
		}

		#region Code généré par le Concepteur Web Form
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN : cet appel est requis par le Concepteur Web Form ASP.NET.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		///		le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
