/*
 * Renders a portlet as a chart. InitControl stores the view field settings, user and connection
 * and writes the heading. FillControl then styles the chart from those settings and calls Update,
 * which hands the chart to C.ViewFields.Chart.Fill to load the data. InitControl must run before
 * FillControl, because FillControl reads every stored field. The label font built in FillControl
 * is also passed to Fill, and it stays alive until the Unload handler disposes it.
 */
namespace DravaTor
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Drawing;
    using DravaTor.C;
	using Dundas.Charting.WebControl;

    public class PortletChart : UserControl
    {
        protected HtmlTable t0;
        protected HtmlTable t1;
        protected HtmlGenericControl h4;
        protected Chart ch;

        /// <summary>
        /// These three fields are set only by InitControl and stay null until it runs.
        /// </summary>
        private C.ViewFieldInfo vfi;
        private DbConnection conn;
        private C.User user;
        /// <summary>
        /// True until the first Update call finishes, then false; the value is passed straight
        /// through to Fill.
        /// </summary>
        private bool firstCall = true;
        /// <summary>
        /// Created in FillControl and disposed in PortletChart_Unload, so it is null before the
        /// fill and after unload.
        /// </summary>
        private Font font = null;

        private void Page_Load(object sender, System.EventArgs e)
        {
			// On the first request in flat design, hides the second cell of the first frame row
			// and the whole second row.
			if (!this.Page.IsPostBack && C.Sys.FlatDesign) t0.Rows[0].Cells[1].Visible = t0.Rows[1].Visible = false;
        }
        #region Web Form Designer generated code

		internal void InitControl(DataRow portlet, C.ViewFieldInfo vfi, C.User user, DbConnection conn)
        {
            // The heading is rewritten on every InitControl call, so its view state is switched
            // off.
            h4.EnableViewState = false;
            // An empty name falls back to dictionary entry 429. A DBNull name also falls back,
            // because DBNull.ToString() returns an empty string.
            h4.InnerHtml = Html.InNobr(portlet["name"].ToString().Length == 0 ? user.Dictionary[429] : portlet["name"].ToString());
            this.vfi = vfi;
            this.conn = conn;
            this.user = user;
        }

		internal void FillControl()
		{
            if (!this.Page.IsPostBack)
            {
                C.Client.InitMenuTable(t1, conn);
            }
			// One colour, read from CSS.FooterColor and parsed, is set as the background of the
			// legend, the chart area and the chart itself.
			ch.Legends[0].BackColor = ch.ChartAreas[0].BackColor = ch.BackColor = Parser.ToColor(CSS.FooterColor(conn));
            // If building the configured font throws, Arial 10 is used instead. For example, Font
            // rejects a size of zero or less.
            try { font = new Font(vfi.Font, vfi.Size); } catch { font = new Font("Arial", 10); }
			ch.ChartAreas[0].AxisX.LabelStyle.Font = ch.ChartAreas[0].AxisY.LabelStyle.Font = font;
			ch.ChartAreas[0].AxisY.LabelsAutoFit = ch.ChartAreas[0].AxisX.LabelsAutoFit = true;
            ch.ImageUrl = "Images/Charts/ChartPic_#SEQ(300,3)";
			// A zero width or height keeps the size already set on the chart.
			if (vfi.Width != 0) ch.Width = vfi.Width;
			if (vfi.Height != 0) ch.Height = vfi.Height;
			// A name not listed here leaves the palette unchanged, and the name Default selects
			// the Dundas palette.
			switch (vfi.Palette)
			{
				case "Berry": ch.Palette = ChartColorPalette.Berry; break;
				case "Chocolate": ch.Palette = ChartColorPalette.Chocolate; break;
				case "Default": ch.Palette = ChartColorPalette.Dundas; break;
				case "EarthTones": ch.Palette = ChartColorPalette.EarthTones; break;
				case "Excel": ch.Palette = ChartColorPalette.Excel; break;
				case "Fire": ch.Palette = ChartColorPalette.Fire; break;
				case "GrayScale": ch.Palette = ChartColorPalette.GrayScale; break;
				case "Light": ch.Palette = ChartColorPalette.Light; break;
				case "None": ch.Palette = ChartColorPalette.None; break;
				case "Pastel": ch.Palette = ChartColorPalette.Pastel; break;
				case "SeaGreen": ch.Palette = ChartColorPalette.SeaGreen; break;
				case "SemiTransparent": ch.Palette = ChartColorPalette.SemiTransparent; break;
			}
			ch.AntiAliasing = AntiAliasing.All;
			ch.TextAntiAliasingQuality = TextAntiAliasingQuality.High;
			// Alignment values 0 to 3 dock the legend left, right, top or bottom; any other value
			// keeps the current docking.
			switch (vfi.Alignment)
			{
				case 0: ch.Legends[0].Docking = LegendDocking.Left; break;
				case 1: ch.Legends[0].Docking = LegendDocking.Right; break;
				case 2: ch.Legends[0].Docking = LegendDocking.Top; break;
				case 3: ch.Legends[0].Docking = LegendDocking.Bottom; break;
			}
            // When automatic X intervals are off, an interval of 1 puts a label on every X
            // category.
            if (!vfi.XAuto) ch.ChartAreas[0].AxisX.Interval = 1;
			ch.ChartAreas[0].Area3DStyle.RightAngleAxes = vfi.RightAngleAxes;
			// Perspective is applied only when the 3D axes are not right-angled.
			if (!vfi.RightAngleAxes) ch.ChartAreas[0].Area3DStyle.Perspective = vfi.Perspective;
            Update(vfi.ID);
		}
		
		private void Update(int id)
		{
			// The four query ids go in as one array, together with the font built in FillControl
			// and the 3D, axis and height settings.
			C.ViewFields.Chart.Fill(id, ch, font, vfi.XAuto, vfi.Enable3D, new int[] { vfi.Query, vfi.Query1, vfi.Query2, vfi.Query3 }, vfi.Default, vfi.Font, null, null, null, null, null, null, null, "", "", DateTime.Now, null, null, null, null, null, user, conn, null, firstCall, null, vfi.Height);
			firstCall = false;
        }

		protected override void OnInit(EventArgs e)
        {
			InitializeComponent();
			base.OnInit(e);
			// The Unload handler is what releases the font created during FillControl.
			Unload += new System.EventHandler(this.PortletChart_Unload);
        }
        
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		
		#endregion
		
        private void PortletChart_Unload(object sender, System.EventArgs e)
        {
            // The null check skips disposal when FillControl never ran, and clearing the field
            // keeps a second unload from disposing the font twice.
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
        }
    }
}
