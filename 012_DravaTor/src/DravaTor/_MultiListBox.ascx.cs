/*
 * Edits one record column as a multi-select list box whose selection is held as one tab-separated
 * string. The host calls InitControl to register client IDs and keep the column, then FillControl
 * to configure the box from the column settings. LoadDefaultValue and SetValue move values between
 * the data source eci.ds and the box. Update rebuilds the available items from a semicolon list or
 * a query, then reselects the value.
 */
namespace DravaTor
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using DravaTor.C;
	using DravaTor.C.Columns;

	public partial class _MultiListBox : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.Literal lHelp;
		protected System.Web.UI.WebControls.Literal f0;
		protected System.Web.UI.WebControls.Literal f1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected MultiListBox mlb;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lbl;
		protected System.Web.UI.WebControls.Literal snap;
		protected System.Web.UI.WebControls.Literal snap2;
		protected System.Web.UI.WebControls.Literal f2;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;

		#region Variables
		private ExtendedColumnInfo eci = null;
		private int index;
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// eci stays null until InitControl runs, so a control that was never initialized skips
			// the snap setup.
			if(eci != null)
				eci.SetupSnap(index, snap, snap2, Table1, f0, f1, lHelp);
		}

		#region Web Form Designer generated code
		/// 
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// 
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: Ovaj poziv je neophodan za dizajner Web forme ASP.NET-a.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// 
		///  Required method for Designer support - do not modify
		///  the contents of this method with the code editor.
		/// 
		private void InitializeComponent()
		{   
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		public System.Web.UI.HtmlControls.HtmlTable _Table2
		{
			get { return Table2; }
		}

		internal void LoadDefaultValue(ExtendedColumnInfo eci, int i, int id)
		{
			// The default overwrites the stored value when id is 0 or when the column uses its
			// default every time; otherwise the loaded value is kept.
			if(id == 0 || eci.Default_UseEver(i))
				eci.ds.Set(eci.DbName(i), eci.DefaultValue(i, null, null, null));
		}

		internal void SetValue(ExtendedColumnInfo eci, int i, string value)
		{
			// eci and i are not used here; the string goes straight to the list box.
			mlb.SelectValue(value);
		}

		internal void SetValue(ExtendedColumnInfo eci, int i)
		{
			SetValue(eci, i, eci.ds.Get(eci.DbName(i)).ToString());
		}

		public string GetValue()
		{
			// Selected items are joined with a tab, so items A and B give A, tab, B.
			return Parser.Join(Convert.ToChar(9).ToString(), mlb.Selected);
		}

		internal void InitControl(ExtendedColumnInfo eci, int i)
		{
			eci.SaveControl(i, mlb.ClientID, Table1.ClientID, lbl.ClientID);

			this.eci = eci;
			index = i;
		}

		internal void FillControl(ExtendedColumnInfo eci, int i, bool saveEnabled)
		{
			//Setup items
			eci.SetupFirst(Table1, Table2, f0, f1, a, lbl, i);
			DravaTor.C.Controls.Fill(lbl, mlb);

			//Setup control
			mlb.SetTabIndex(ref eci.TabIndex);
			mlb.Width = eci.Width(i);
			// A row count of 0 or less falls back to the Rows value of a freshly built
			// MultiListBox.
			mlb.Rows = (eci.Rows(i) > 0 ? eci.Rows(i) : new DravaTor.C.Columns.MultiListBox(0, null).Rows);
			if(eci.RequiredField(i))
				mlb.EnableValidator(eci.Name(i));
			string s;
			if((s = eci.ReplaceVariables(eci.OnChange(i), true)).Length > 0)
				mlb.OnChange = s;

			eci.SetupHelp(i, lHelp, true, f2, false);

			//Security
			if(!saveEnabled)
				mlb.Enabled = false;

			Update(eci, i);
		}

		internal void Update(ExtendedColumnInfo eci, int i)
		{
			// The value is read before the items are replaced and reselected at the end, so it is
			// kept across the reload; with no data source the current selection is used.
			string value = (eci.ds != null
				? eci.ds.Get(eci.DbName(i)).ToString()
				: Parser.Join(Convert.ToChar(9).ToString(), mlb.Selected));

			switch(eci.ValuesType(i))
			{
				case ValuesType.TextValues:
					// Text values are split on ';', so "a;b;c" gives three items.
					mlb.SetAvailable(eci.ReplaceVariables(eci.Values(i), false).Split(';'));
					break;
				case ValuesType.QueryValues:
					if(eci.ValuesQuery(i) != 0)
					{
						C.QueryBuilder qb = new C.QueryBuilder(eci.ValuesQuery(i), eci, eci.user, eci.conn, false);
						if(qb.ID != 0)
							using(qb)
							{
								try
								{
									qb.ExcludeAllColumns();
									qb.Include(qb.ColumnInfo);
									DataTable dt = Data.Get(qb.GetQuery(0), eci.conn);
									mlb.SetAvailable(Parser.ToArray(dt, qb.ColumnInfo.Alias, qb.ColumnInfo.Type));
									dt.Dispose();
									dt = null;
								}
								catch
								{
									// Any failure building or running the query leaves one item,
									// dictionary entry 318 followed by "!".
									mlb.SetAvailable(new string[]{eci.user.Dictionary[318] + "!"});
								}
							}
					}
					break;
			}

			SetValue(eci, i, value);
		}
	}
}
