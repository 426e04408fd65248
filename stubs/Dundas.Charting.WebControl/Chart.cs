// Stand-in for the Dundas chart web control, which is not available here: only the members the
// web app calls (C/ViewFields/Chart.cs, _Chart.ascx, PortletChart, DataSet_Control). The control
// draws its series into a PNG through ZedGraph, saved where its ImageUrl points, and renders an
// img tag for it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ZedGraph;

namespace Dundas.Charting.WebControl
{
	public enum SeriesChartType { Point, Line, Spline, StepLine, Bar, StackedBar, Column, StackedColumn, Area, SplineArea, StackedArea, StackedArea100, Pie, Doughnut, Bubble }
	public enum MarkerStyle { None, Square, Circle, Diamond, Triangle, Cross, Star4, Star5, Star6, Star10 }
	public enum ChartValueTypes { Auto, Double, Single, Int, Long, UInt, ULong, String, DateTime, Date, Time }
	public enum ChartColorPalette { None, Dundas, Berry, Chocolate, EarthTones, Excel, Fire, GrayScale, Light, Pastel, SeaGreen, SemiTransparent }
	public enum LegendDocking { Top, Right, Bottom, Left }
	[Flags]
	public enum AntiAliasing { None = 0, Text = 1, Graphics = 2, All = 3 }
	public enum TextAntiAliasingQuality { Normal, High, SystemDefault }

	public class DataPoint
	{
		public DataPoint() { YValues = new double[1]; AxisLabel = ""; }
		public double XValue { get; set; }
		public double[] YValues { get; set; }
		public string AxisLabel { get; set; }
		public string Label { get; set; }
		public string Href { get; set; }
		public string CustomAttributes { get; set; }
		public bool ShowLabelAsValue { get; set; }
		public Color Color { get; set; }
	}

	public class DataPointCollection : IEnumerable
	{
		readonly Series series;
		readonly List<DataPoint> list = new List<DataPoint>();

		internal DataPointCollection(Series series) { this.series = series; }

		public int Count { get { return list.Count; } }
		public DataPoint this[int index] { get { return list[index]; } }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }

		public void Clear() { list.Clear(); }

		/// <summary>One point for each item of the source, the y values from the member(s) named
		/// (comma-separated), the x value its position.</summary>
		public void DataBindY(IEnumerable yValue, string yFields)
		{
			DataBindXY(null, null, yValue, yFields);
		}

		/// <summary>One point for each item, its x value (or axis label, for text) from xField and
		/// its y values from the comma-separated yFields (dates as OLE Automation days).</summary>
		public void DataBindXY(IEnumerable xValue, string xField, IEnumerable yValue, string yFields)
		{
			list.Clear();
			string[] fields = yFields.Split(',');
			ArrayList xs = new ArrayList();
			if (xValue != null) foreach (object o in xValue) xs.Add(o);
			int i = 0;
			foreach (object item in yValue)
			{
				DataPoint p = new DataPoint();
				p.YValues = new double[fields.Length];
				for (int f = 0; f < fields.Length; f++)
				{
					object v = DataBinder.Eval(item, fields[f].Trim());
					p.YValues[f] = v == null || v is DBNull ? 0 : v is DateTime ? ((DateTime)v).ToOADate() : Convert.ToDouble(v);
				}
				p.XValue = i + 1;
				if (xField != null && i < xs.Count)
				{
					object x = DataBinder.Eval(xs[i], xField);
					if (x is IConvertible && !(x is string) && !(x is DateTime) && series.XValueType != ChartValueTypes.String)
						p.XValue = Convert.ToDouble(x);
					else if (x is DateTime && series.XValueType != ChartValueTypes.String)
					{
						p.XValue = ((DateTime)x).ToOADate();
						p.AxisLabel = ((DateTime)x).ToShortDateString();
					}
					else p.AxisLabel = x == null || x is DBNull ? "" : x.ToString();
				}
				list.Add(p);
				i++;
			}
		}
	}

	public class Series
	{
		readonly DataPointCollection points;
		readonly Dictionary<string, string> attributes = new Dictionary<string, string>();

		public Series()
		{
			points = new DataPointCollection(this);
			Type = SeriesChartType.Column;
			Enabled = true;
			BorderWidth = 1;
			YValuesPerPoint = 1;
		}

		public string Name { get; set; }
		public SeriesChartType Type { get; set; }
		public DataPointCollection Points { get { return points; } }
		public bool Enabled { get; set; }
		public Color Color { get; set; }
		public Color BorderColor { get; set; }
		public int BorderWidth { get; set; }
		/// <summary>
		/// ShadowOffset, Font and MarkerStyle are stored but not drawn: Point and Bubble series
		/// always get filled circles and no shadow, unlike the Dundas control, which draws the
		/// chosen marker and shadow.
		/// </summary>
		public int ShadowOffset { get; set; }
		public System.Drawing.Font Font { get; set; }
		public string Label { get; set; }
		public string LegendText { get; set; }
		public MarkerStyle MarkerStyle { get; set; }
		public bool ShowLabelAsValue { get; set; }
		public ChartValueTypes XValueType { get; set; }
		public ChartValueTypes YValueType { get; set; }
		public int YValuesPerPoint { get; set; }

		/// <summary>Custom attributes (drawing style, label style...).</summary>
		public string this[string name]
		{
			get { string v; return attributes.TryGetValue(name, out v) ? v : null; }
			set { attributes[name] = value; }
		}
	}

	public class SeriesCollection : IEnumerable
	{
		readonly List<Series> list = new List<Series>();
		public int Count { get { return list.Count; } }
		public Series this[int index] { get { return list[index]; } }
		public void Add(Series series) { list.Add(series); }
		public void Clear() { list.Clear(); }
		public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
	}

	public class LabelStyle
	{
		public System.Drawing.Font Font { get; set; }
	}

	public class Grid
	{
		public Grid() { Enabled = true; }
		public bool Enabled { get; set; }
	}

	public class Axis
	{
		readonly LabelStyle labelStyle = new LabelStyle();
		readonly Grid majorGrid = new Grid();
		public Axis() { Margin = true; LabelsAutoFit = true; }
		public double Interval { get; set; }
		public LabelStyle LabelStyle { get { return labelStyle; } }
		public bool LabelsAutoFit { get; set; }
		public Grid MajorGrid { get { return majorGrid; } }
		public bool Margin { get; set; }
	}

	public class ChartArea3DStyle
	{
		public bool Enable3D { get; set; }
		public bool RightAngleAxes { get; set; }
		public int Perspective { get; set; }
	}

	public class ChartArea
	{
		readonly Axis axisX = new Axis(), axisY = new Axis();
		/// <summary>
		/// The 3D style is kept but never read when drawing, so Enable3D still gives a flat chart,
		/// unlike the Dundas control, which draws the area in 3D.
		/// </summary>
		readonly ChartArea3DStyle style3D = new ChartArea3DStyle();
		public Axis AxisX { get { return axisX; } }
		public Axis AxisY { get { return axisY; } }
		public ChartArea3DStyle Area3DStyle { get { return style3D; } }
		public Color BackColor { get; set; }
	}

	public class ChartAreaCollection
	{
		readonly List<ChartArea> list = new List<ChartArea>();
		internal ChartAreaCollection() { list.Add(new ChartArea()); }
		public int Count { get { return list.Count; } }
		public ChartArea this[int index] { get { return list[index]; } }
	}

	public class Legend
	{
		public Legend() { Enabled = true; Docking = LegendDocking.Right; }
		public bool Enabled { get; set; }
		public LegendDocking Docking { get; set; }
		public Color BackColor { get; set; }
		public System.Drawing.Font Font { get; set; }
	}

	public class LegendCollection
	{
		readonly List<Legend> list = new List<Legend>();
		internal LegendCollection() { list.Add(new Legend()); }
		public int Count { get { return list.Count; } }
		public Legend this[int index] { get { return list[index]; } }
	}

	public class Title
	{
		public Title(string text) { Text = text; }
		public string Text { get; set; }
		public System.Drawing.Font Font { get; set; }
	}

	public class TitleCollection
	{
		readonly List<Title> list = new List<Title>();
		public int Count { get { return list.Count; } }
		public Title this[int index] { get { return list[index]; } }
		public Title Add(string text) { Title t = new Title(text); list.Add(t); return t; }
	}

	/// <summary>The chart web control.</summary>
	[ToolboxData("<{0}:Chart runat=server></{0}:Chart>")]
	public class Chart : System.Web.UI.WebControls.WebControl
	{
		readonly SeriesCollection series = new SeriesCollection();
		readonly ChartAreaCollection chartAreas = new ChartAreaCollection();
		readonly LegendCollection legends = new LegendCollection();
		readonly TitleCollection titles = new TitleCollection();
		static int sequence;
		string currentImageUrl;

		public Chart() : base(HtmlTextWriterTag.Img)
		{
			Width = 300;
			Height = 300;
			ImageUrl = "ChartPic_#SEQ(300,3)";
			Palette = ChartColorPalette.Dundas;
		}

		public SeriesCollection Series { get { return series; } }
		public ChartAreaCollection ChartAreas { get { return chartAreas; } }
		public LegendCollection Legends { get { return legends; } }
		public TitleCollection Titles { get { return titles; } }
		public ChartColorPalette Palette { get; set; }
		public AntiAliasing AntiAliasing { get; set; }
		public TextAntiAliasingQuality TextAntiAliasingQuality { get; set; }

		/// <summary>Where the image goes, relative to the page (or an absolute path); "#SEQ(max,minutes)"
		/// is replaced by a sequence number running from 1 to max, and ".png" is added.</summary>
		public string ImageUrl { get; set; }

		/// <summary>The URL of this request's image, drawn on first call.</summary>
		public string GetCurrentImageUrl()
		{
			if (currentImageUrl == null)
			{
				string url = ImageUrl;
				Match m = Regex.Match(url, @"#SEQ\((\d+),(\d+)\)");
				if (m.Success)
				{
					int max = int.Parse(m.Groups[1].Value);
					int n = System.Threading.Interlocked.Increment(ref sequence);
					n = (n - 1) % max + 1;
					url = url.Substring(0, m.Index) + n.ToString(new string('0', m.Groups[1].Value.Length)) + url.Substring(m.Index + m.Length);
				}
				url += ".png";
				string path = Path.IsPathRooted(url) || HttpContext.Current == null ? Path.GetFullPath(url) : HttpContext.Current.Server.MapPath(url);
				using (Bitmap bitmap = Draw())
					bitmap.Save(path, ImageFormat.Png);
				currentImageUrl = url;
			}
			return currentImageUrl;
		}

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(GetCurrentImageUrl()));
			writer.AddAttribute(HtmlTextWriterAttribute.Width, ((int)Width.Value).ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Height, ((int)Height.Value).ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Border, "0");
			if (ID != null) writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
		}

		static readonly Color[] dundas = { Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10), Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105), Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75), Color.FromArgb(0, 92, 219) };

		Color PaletteColor(int i)
		{
			// Only GrayScale and SemiTransparent change the colors here, and every other palette,
			// None included, gives the same ten colors, while the Dundas control has its own color
			// set for each palette; in GrayScale, index 2 gives 60 + 74 = 134, so (134, 134, 134).
			Color c = dundas[i % dundas.Length];
			switch (Palette)
			{
				case ChartColorPalette.GrayScale: int g = 60 + (i * 37) % 160; return Color.FromArgb(g, g, g);
				case ChartColorPalette.SemiTransparent: return Color.FromArgb(150, c);
				default: return c;
			}
		}

		/// <summary>Draws the enabled series with ZedGraph.</summary>
		Bitmap Draw()
		{
			int width = Width.IsEmpty ? 300 : (int)Width.Value, height = Height.IsEmpty ? 300 : (int)Height.Value;
			GraphPane pane = new GraphPane(new RectangleF(0, 0, width, height), titles.Count != 0 ? titles[0].Text : "", "", "");
			pane.Title.IsVisible = titles.Count != 0;
			if (titles.Count != 0 && titles[0].Font != null) pane.Title.FontSpec.Size = titles[0].Font.SizeInPoints;
			// Only the first chart area, legend and title are drawn, while the Dundas control can
			// hold and draw several of each.
			ChartArea area = chartAreas[0];
			if (!area.BackColor.IsEmpty) pane.Chart.Fill = new Fill(area.BackColor);
			if (!BackColor.IsEmpty) pane.Fill = new Fill(BackColor);
			pane.XAxis.MajorGrid.IsVisible = area.AxisX.MajorGrid.Enabled;
			pane.YAxis.MajorGrid.IsVisible = area.AxisY.MajorGrid.Enabled;
			if (area.AxisX.Interval > 0) pane.XAxis.Scale.MajorStep = area.AxisX.Interval;
			Legend legend = legends[0];
			pane.Legend.IsVisible = legend.Enabled;
			pane.Legend.Position = legend.Docking == LegendDocking.Top ? LegendPos.Top : legend.Docking == LegendDocking.Bottom ? LegendPos.Bottom : legend.Docking == LegendDocking.Left ? LegendPos.Left : LegendPos.Right;

			string[] labels = null;
			bool horizontal = false, dates = false;
			int colorIndex = 0;
			foreach (Series s in series)
			{
				if (!s.Enabled) continue;
				double[] xs = new double[s.Points.Count], ys = new double[s.Points.Count], ends = new double[s.Points.Count];
				string[] texts = new string[s.Points.Count];
				bool text = false;
				for (int i = 0; i < xs.Length; i++)
				{
					DataPoint p = s.Points[i];
					xs[i] = p.XValue;
					ys[i] = p.YValues.Length != 0 ? p.YValues[0] : 0;
					ends[i] = p.YValues.Length > 1 ? p.YValues[1] : ys[i];
					texts[i] = p.AxisLabel ?? "";
					if (texts[i].Length != 0) text = true;
				}
				if (text && labels == null) labels = texts;
				string legendText = s.LegendText ?? s.Name ?? "";
				Color color = s.Color.IsEmpty ? PaletteColor(colorIndex++) : s.Color;
				dates |= s.YValueType == ChartValueTypes.Date || s.YValueType == ChartValueTypes.DateTime;
				switch (s.Type)
				{
					case SeriesChartType.Pie:
					// A doughnut is drawn as a plain pie, without the hole the Dundas control
					// leaves in the middle.
					case SeriesChartType.Doughnut:
						for (int i = 0; i < ys.Length; i++)
						{
							Color c = s.Points[i].Color.IsEmpty ? PaletteColor(i) : s.Points[i].Color;
							PieItem slice = pane.AddPieSlice(ys[i], c, 0, texts[i].Length != 0 ? texts[i] : ys[i].ToString());
							// Only the "#PERCENT" label changes what a slice shows; other Dundas
							// label keywords are not expanded, and each slice shows its axis label
							// or, without one, its value.
							slice.LabelType = s.Label == "#PERCENT" ? PieLabelType.Percent : PieLabelType.Name;
						}
						pane.XAxis.IsVisible = pane.YAxis.IsVisible = false;
						break;
					case SeriesChartType.Bar:
					case SeriesChartType.StackedBar:
						horizontal = true;
						// two y values per point: a bar from the first to the second (a range)
						if (s.YValuesPerPoint == 2) pane.AddHiLowBar(legendText, ends, xs, ys, color);
						else pane.AddBar(legendText, ys, xs, color);
						if (s.Type == SeriesChartType.StackedBar) pane.BarSettings.Type = BarType.Stack;
						break;
					case SeriesChartType.Column:
					case SeriesChartType.StackedColumn:
						if (s.YValuesPerPoint == 2) pane.AddHiLowBar(legendText, xs, ends, ys, color);
						else pane.AddBar(legendText, xs, ys, color);
						if (s.Type == SeriesChartType.StackedColumn) pane.BarSettings.Type = BarType.Stack;
						break;
					default:
						// A bubble is drawn as a circle of fixed size; the second y value, which
						// sizes it in the Dundas control, is not used.
						SymbolType symbol = s.Type == SeriesChartType.Point || s.Type == SeriesChartType.Bubble ? SymbolType.Circle : SymbolType.None;
						LineItem line = pane.AddCurve(legendText, xs, ys, color, symbol);
						line.Line.Width = s.BorderWidth;
						line.Line.IsSmooth = s.Type == SeriesChartType.Spline || s.Type == SeriesChartType.SplineArea;
						line.Line.StepType = s.Type == SeriesChartType.StepLine ? StepType.ForwardStep : StepType.NonStep;
						line.Line.IsVisible = s.Type != SeriesChartType.Point && s.Type != SeriesChartType.Bubble;
						if (symbol != SymbolType.None) line.Symbol.Fill = new Fill(color);
						// StackedArea and StackedArea100 are filled like Area, each series down to
						// the axis, not stacked on the series before it or scaled to 100% as the
						// Dundas control does.
						if (s.Type == SeriesChartType.Area || s.Type == SeriesChartType.SplineArea || s.Type == SeriesChartType.StackedArea || s.Type == SeriesChartType.StackedArea100)
							line.Line.Fill = new Fill(color);
						break;
				}
			}
			if (horizontal) pane.BarSettings.Base = BarBase.Y;
			if (dates) (horizontal ? (ZedGraph.Axis)pane.XAxis : pane.YAxis).Type = AxisType.Date;
			if (labels != null)
			{
				ZedGraph.Axis axis = horizontal ? (ZedGraph.Axis)pane.YAxis : pane.XAxis;
				axis.Type = AxisType.Text;
				axis.Scale.TextLabels = labels;
			}

			Bitmap bitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				if ((AntiAliasing & AntiAliasing.Graphics) != 0) g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				pane.AxisChange(g);
				pane.Draw(g);
			}
			return bitmap;
		}
	}
}
