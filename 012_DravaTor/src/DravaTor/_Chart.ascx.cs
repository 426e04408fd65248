/*
 * Renders a chart for one dataset and stores the user's filter choice, detail choice, date range
 * and series visibility in a susers_vf row. InitControl copies the field settings into private
 * fields. FillControl then styles the chart and calls Update(false). Update loads or creates the
 * saved row on the first request and hands the data work to C.ViewFields.Chart.Fill. It can also
 * call Save, and it rebuilds the series checkbox list. Later postbacks come through Page_Load and
 * the event handlers, which call Update(true), or ShowHideSeries followed by Save. All of these
 * depend on conn, user and id being set by InitControl first.
 */
using System;
using System.Text;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Collections;
using Dundas.Charting.WebControl;

using DravaTor.C;

using DravaTor.C;

using ChartFont = System.Drawing.Font;

namespace DravaTor
{
	public class _Chart : System.Web.UI.UserControl
	{
		#region Controls
		protected System.Web.UI.HtmlControls.HtmlTable Table1, Table2;
		protected Dundas.Charting.WebControl.Chart ch;
		protected System.Web.UI.WebControls.DropDownList ddl1, ddl2;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.WebControls.Button bt;
		protected System.Web.UI.HtmlControls.HtmlGenericControl from, to;
		protected System.Web.UI.HtmlControls.HtmlAnchor a;
		protected DatePicker d1;
		protected System.Web.UI.WebControls.DataList dl;
		protected System.Web.UI.HtmlControls.HtmlGenericControl title;
		protected System.Web.UI.HtmlControls.HtmlTable DateTable;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.WebControls.DataList series;
		protected System.Web.UI.WebControls.Literal l, lFilters;
		protected System.Web.UI.WebControls.DropDownList period;
		protected DatePicker d2;
		#endregion

		#region Private fields
		DravaTor.C.ExtendedViewFieldInfo evi = null;

		int id;
		int query, query1, query2, query3;
		int height;
		string fontname, def;
		bool e3d, xauto;
		bool firstCall = true;
		
		DbConnection conn;
		DravaTor.C.User user;
		ChartFont font;


		/// <summary>
		/// Keeps the id of this user's susers_vf row in ViewState, stored as a string, so that Save
		/// on a later postback updates the same row.
		/// </summary>
		private int vf
		{
			get { return Parser.ToInt32(ViewState["vf"]); }
			set { ViewState["vf"] = value.ToString(); }
		}
		#endregion
		#region Public Properties

		public string Filters
		{
			get { return lFilters.Text; }
			set { lFilters.Text = value; }
		}
		public string ImageUrl
		{
			get { return ch.GetCurrentImageUrl(); }
		}
		public DateTime Date1
		{
			get { return d1.Value; }
		}
		public DateTime Date2
		{
			get { return d2.Value; }
		}
		#endregion

		#region Page events
		/// <summary>
		/// On postback, a change to any dropdown inside dl triggers one rebuild, and the break
		/// stops a second one. A toggled series checkbox only reapplies visibility and saves,
		/// without querying again.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (Page.IsPostBack)
			{
				foreach (DataListItem dli in dl.Items)
				{
					DropDownList ddl = (DropDownList)dli.FindControl("ddl");
					DropDownList ddl_2 = (DropDownList)dli.FindControl("ddl2");
					if (Client.IsPostBack(ddl) || Client.IsPostBack(ddl_2))
					{
						Update(true);
						break;
					}
				}
				foreach (DataListItem dli in series.Items)
				{
					CheckBox chb = (CheckBox)dli.FindControl("chb");
					if (Client.IsPostBack(chb))
					{
						ShowHideSeries();
						Save(null);
						break;
					}
				}
			}
			else if (from.InnerText.Length == 0)
			{
				from.InnerText = user.Dictionary[373] + ":";
			}
			to.EnableViewState = false;
			to.InnerText = user.Dictionary[985] + ":";
		}
		#endregion

		#region internal void InitControl(ExtendedViewFieldInfo evi, int i)
		/// <summary>
		/// Must run before FillControl and before any handler, because Update and Save use the
		/// conn, user and id copied here.
		/// </summary>
		internal void InitControl(ExtendedViewFieldInfo evi, int i)
		{
			this.evi = evi;

			this.id = evi.ID(i);
			this.query = evi.Query(i);
			this.query1 = evi.Query1(i);
			this.query2 = evi.Query2(i);
			this.query3 = evi.Query3(i);
			this.height = evi.Height(i);
			this.fontname = evi.Font(i);
			this.def = evi.Default(i);
			this.e3d = evi.Enable3D(i);
			this.xauto = evi.XAuto(i);
			this.conn = evi.conn;
			this.user = evi.user;
		}
		#endregion

		#region internal void FillControl(ExtendedViewFieldInfo evi, int i)
		/// <summary>
		/// NameMaps.ChartPalettes is built once, on first use, and shared from then on; it maps palette names to the
		/// switch cases below.
		/// </summary>
		internal void FillControl(ExtendedViewFieldInfo evi, int i)
		{
			// A null or unknown palette name leaves the chart's palette unchanged. The name
			// "Default" maps to case 2, which selects the Dundas palette.
			if (NameMaps.ChartPalettes == null)
			{
				Hashtable h = new Hashtable(24, 0.5F);
				h.Add("Berry", 0);
				h.Add("Chocolate", 1);
				h.Add("Default", 2);
				h.Add("EarthTones", 3);
				h.Add("Excel", 4);
				h.Add("Fire", 5);
				h.Add("GrayScale", 6);
				h.Add("Light", 7);
				h.Add("None", 8);
				h.Add("Pastel", 9);
				h.Add("SeaGreen", 10);
				h.Add("SemiTransparent", 11);
				NameMaps.ChartPalettes = h;
			}

			// SETUP
			evi.SetupFirst(Table1, null, a, i);

			// Arial 10 is the fallback for when the configured font name or size makes the
			// constructor throw. The exception is swallowed.
			ChartFont cf = new ChartFont("Arial", 10);
			try
			{
				cf = new ChartFont(evi.Font(i), evi.Size(i));
			}
			catch {}
			ch.ChartAreas[0].AxisX.LabelStyle.Font = ch.ChartAreas[0].AxisY.LabelStyle.Font = cf;
			ch.ChartAreas[0].AxisY.LabelsAutoFit = ch.ChartAreas[0].AxisX.LabelsAutoFit = true;
			ch.ImageUrl = "Images/Charts/ChartPic_#SEQ(300,3)";
			if (evi.Name(i).Length != 0)
			{
				ch.Titles.Add(evi.Name(i));
				ch.Titles[0].Font = cf;
			}
			if (evi.Width(i) != 0)
			{
				ch.Width = evi.Width(i);
			}
			if (evi.Height(i) != 0)
			{
				ch.Height = evi.Height(i);
			}

			#region --- Palette
			string s = evi.Palette(i);
			object o = s != null ? NameMaps.ChartPalettes[s] : null;
			if (o != null)
			{
				switch ((int)o)
				{
					case 0: ch.Palette = ChartColorPalette.Berry; break;
					case 1: ch.Palette = ChartColorPalette.Chocolate; break;
					case 2: ch.Palette = ChartColorPalette.Dundas; break;
					case 3: ch.Palette = ChartColorPalette.EarthTones; break;
					case 4: ch.Palette = ChartColorPalette.Excel; break;
					case 5: ch.Palette = ChartColorPalette.Fire; break;
					case 6: ch.Palette = ChartColorPalette.GrayScale; break;
					case 7: ch.Palette = ChartColorPalette.Light; break;
					case 8: ch.Palette = ChartColorPalette.None; break;
					case 9: ch.Palette = ChartColorPalette.Pastel; break;
					case 10: ch.Palette = ChartColorPalette.SeaGreen; break;
					case 11: ch.Palette = ChartColorPalette.SemiTransparent; break;
				}
			}
			#endregion

			ch.AntiAliasing = AntiAliasing.Graphics | AntiAliasing.Text;
			ch.TextAntiAliasingQuality = TextAntiAliasingQuality.Normal;

			#region --- Alignment
			switch (evi.Alignment(i))
			{
				case (byte)ExtendedViewFieldInfo.ALIGNMENT.BOTTOM: ch.Legends[0].Docking = LegendDocking.Bottom; break;
				case (byte)ExtendedViewFieldInfo.ALIGNMENT.LEFT: ch.Legends[0].Docking = LegendDocking.Left; break;
				case (byte)ExtendedViewFieldInfo.ALIGNMENT.RIGHT: ch.Legends[0].Docking = LegendDocking.Right; break;
				case (byte)ExtendedViewFieldInfo.ALIGNMENT.TOP: ch.Legends[0].Docking = LegendDocking.Top; break;
			}
			#endregion

			// With automatic X spacing off, the X interval is fixed at 1 so that every category
			// label is drawn.
			if (!xauto)
			{
				ch.ChartAreas[0].AxisX.Interval = 1;
			}

			bool b;
			// Perspective is applied only when right-angle axes are turned off.
			ch.ChartAreas[0].Area3DStyle.RightAngleAxes = b = evi.RightAngleAxes(i);
			if (!b)
			{
				ch.ChartAreas[0].Area3DStyle.Perspective = evi.Perspective(i);
			}

			Update(false);
		}
		#endregion

		#region internal void Update(bool save)
		/// <summary>
		/// Rebuilds the chart data. save chooses whether the current selections are written back to
		/// susers_vf in the same command.
		/// </summary>
		internal void Update(bool save)
		{
			DbCommand cmd = new DbCommand(conn);

			ddl2.Visible = ddl1.Visible = false;

			string s1 = "";
			string s2 = "";
			bool[] chb = null;
			DateTime dt1 = DateTime.MinValue;
			// Runs only on the first Update of a first (non-postback) request. It wires up the
			// client script and restores any saved state.
			if (firstCall && !Page.IsPostBack)
			{
				d2.Time = d1.Time = false;
				d1.SetDay(1);

				FilterAnalyzer.Fill(period, user);
				d1.OnChange = d2.OnChange = Client.ClickButton(bt);
				// Choosing a period clicks bt only when its value is not '0'.
				period.Attributes["onchange"] = "var s = ddl_SelectedItem_Value(this); if (s != '0') { " + Client.ddl_ClickButton(bt) + " } return false;";

				#region --- Selects
				DbRow vf = new DbRow("SELECT * FROM susers_vf WHERE userid = " + user.ID + " AND dataset = " + id, conn);
				if (vf.Read())
				{
					// The search text is tab-separated: the ddl1 value, the hf value, then "1" or
					// "0" for each series. Save writes the same format. For example, "5\tx\t1\t0"
					// gives s1 = "5", hf = "x" and chb = {true, false}.
					string[] s = vf["search"].ToString().Split(Convert.ToChar(9));
					this.vf = (int)vf["id"];

					s1 = Parser.ToString(s, 0);
					s2 = vf["showdetails"].ToString();
					// Dates are restored only when both are stored. The end date goes into dt1 for
					// Fill rather than into d2.
					if (vf["fromdate"] != DBNull.Value && vf["todate"] != DBNull.Value)
					{
						d1.Value = (DateTime)vf["fromdate"];
						dt1 = (DateTime)vf["todate"];
					}

					hf.Value = Parser.ToString(s, 1);
					// If there are exactly two parts, chb is empty. Its length then cannot match
					// the series count, so every checkbox starts checked.
					if (s.Length >= 2)
					{
						chb = new bool[s.Length - 2];
						for (int i = 0; i < chb.Length; i++)
						{
							chb[i] = s[i + 2] == "1";
						}
					}
				}
				else
				{
					// When there is no saved row, one is inserted for this user and dataset. The
					// value Execute returns is kept in vf for later saves.
					DataSaver ds = new DataSaver("susers_vf", 0, cmd);
					ds.Add("userid", user.ID);
					ds.Add("dataset", id);
					this.vf = ds.Execute();
				}
				#endregion

				#region --- Java Script
				// Emits a script function named ch followed by the dataset id. It writes its
				// argument into hf and clicks bt, which posts the selection back.
				StringBuilder sb = new StringBuilder();
				Client.JavaScript1(sb);
				sb.Append("function ch");
				sb.Append(id);
				sb.Append("(s) { ");
				sb.Append(Client.ID(this.hf));
				sb.Append(".value = s; ");
				sb.Append(Client.ClickButton(this.bt));
				sb.Append(" }");
				Client.JavaScript2(sb);
				l.Text = sb.ToString();
				#endregion
			}
			else
			{
				// On later calls, the checkbox states are read here, before the list is rebound
				// below, so the user's choices survive the rebuild.
				chb = new bool[series.Items.Count];
				for (int i = 0; i < chb.Length; i++)
				{
					chb[i] = ((CheckBox)series.Items[i].FindControl("chb")).Checked;
				}
			}

			ArrayList al = new ArrayList();

			FilterAnalyzer.Eval(period, d1, d2);
			// al is read below as one Color per series. If its count differs from the series
			// count, the color swatches are hidden.
			C.ViewFields.Chart.Fill(id, ch, font, xauto, e3d, new int[] {query,query1,query2,query3}, def, fontname, hf, DateTable, from, d1, d2, ddl1, ddl2, s1, s2, dt1, dl, title, lblMessage, cmd, evi, user, conn, lFilters, firstCall, al, height);

			if (save)
			{
				Save(cmd);
			}

			cmd.Dispose();

			// Fill decides whether each dropdown is visible. The table and its cells follow that,
			// and the table also stays visible when dl has items.
			Table2.Rows[0].Cells[0].Visible = ddl1.Visible || ddl2.Visible;
			Table2.Rows[0].Cells[1].Visible = ddl1.Visible;
			Table2.Rows[0].Cells[2].Visible = ddl2.Visible;
			Table2.Visible = ddl1.Visible || ddl2.Visible || dl.Items.Count != 0;

			#region --- Series
			// The series picker appears only when there are two or more series. It is hidden again
			// if any series is a stacked area.
			series.Visible = ch.Series.Count >= 2;
			if (series.Visible)
			{
				// Binding an int array of the series count creates one list item per series.
				series.DataSource = new int[ch.Series.Count];
				series.DataBind();
				for (int i = 0; i < ch.Series.Count; i++)
				{
					if (ch.Series[i].Type == SeriesChartType.StackedArea100 || ch.Series[i].Type == SeriesChartType.StackedArea)
					{
						series.Visible = false;
						break;
					}

					HtmlImage im = (HtmlImage)series.Items[i].FindControl("im");
					if (al.Count == ch.Series.Count)
					{
						im.Style["background-color"] = Parser.ToString((Color)al[i]);
					}
					else
					{
						im.Visible = false;
					}

					CheckBox c = (CheckBox)series.Items[i].FindControl("chb");
					c.Text = Html.InNobr(ch.Series[i].LegendText);
					// Saved or posted states are used only when their count equals the series
					// count. Otherwise every box is checked.
					c.Checked = (chb != null && chb.Length == ch.Series.Count) ? chb[i] : true;
				}
			}
			#endregion
			// Applies the checkbox states to the chart. firstCall is then cleared so that a second
			// Update in the same request reads the checkboxes.
			ShowHideSeries();
			firstCall = false;
		}
		#endregion
		#region private void Save(DbCommand cmd)
		/// <summary>
		/// When cmd is null, Save creates its own command and disposes it afterwards. A passed-in
		/// command is left for the caller to dispose.
		/// </summary>
		private void Save(DbCommand cmd)
		{
			bool b = cmd == null;
			if (b)
			{
				cmd = new DbCommand(conn);
			}

			StringBuilder sb = new StringBuilder();
			sb.Append(ddl1.SelectedValue);
			sb.Append(Convert.ToChar(9));
			sb.Append(hf.Value);
			// Series flags are appended only when the picker is visible, matches the series count
			// and has at most 50 items. Otherwise only the first two parts are stored.
			if (series.Visible && series.Items.Count == ch.Series.Count && series.Items.Count <= 50)
			{
				for (int i = 0; i < series.Items.Count; i++)
				{
					sb.Append(Convert.ToChar(9));
					sb.Append(((CheckBox)series.Items[i].FindControl("chb")).Checked ? "1" : "0");
				}
			}

			DataSaver ds = new DataSaver("susers_vf", this.vf, cmd);
			ds.Add("search", sb.ToString());
			ds.Add("showdetails", ddl2.SelectedValue);
			ds.Add("fromdate", d1.Value);
			ds.Add("todate", d2.Value);
			ds.Execute();

			if (b)
			{
				cmd.Dispose();
			}
		}
		#endregion
		#region private void ShowHideSeries()
		/// <summary>
		/// If every box is unchecked, all are reset to checked so the chart is never empty. For
		/// example, {false, false} becomes {true, true}. Each series' Enabled then mirrors its box.
		/// </summary>
		private void ShowHideSeries()
		{
			if (series.Visible && series.Items.Count == ch.Series.Count)
			{
				bool[] b = new bool[series.Items.Count];
				bool c = false;
				for (int i = 0; i < series.Items.Count; i++)
				{
					b[i] = ((CheckBox)series.Items[i].FindControl("chb")).Checked;
					if (b[i])
					{
						c = true;
					}
				}
				if (!c)
				{
					for (int i = 0; i < b.Length; i++)
					{
						b[i] = true;
					}
				}
				for (int i = 0; i < series.Items.Count; i++)
				{
					ch.Series[i].Enabled = ((CheckBox)series.Items[i].FindControl("chb")).Checked = b[i];
				}
			}
		}
		#endregion

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);			
			// Hooks the Unload handler, which disposes the font.
			this.Unload += new System.EventHandler(this._Chart_Unload);
		}
		
		private void InitializeComponent()
		{   
			this.ddl1.SelectedIndexChanged += new System.EventHandler(this.ddl1_SelectedIndexChanged);
			this.ddl2.SelectedIndexChanged += new System.EventHandler(this.ddl2_SelectedIndexChanged);
			this.bt.Click += new System.EventHandler(this.bt_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
		#region Events
		/// <summary>
		/// Dropdown changes and the button click each rebuild and save.
		/// </summary>
		private void ddl1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Update(true);
		}
		private void ddl2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Update(true);
		}

		private void bt_Click(object sender, System.EventArgs e)
		{
			Update(true);
		}
		#endregion

		/// <summary>
		/// Releases the font's GDI resources and clears the field so a repeated Unload does not
		/// dispose it twice.
		/// </summary>
		private void _Chart_Unload(object sender, System.EventArgs e)
		{
			if (font != null)
			{
				font.Dispose();
				font = null;
			}
		}
	}
}
