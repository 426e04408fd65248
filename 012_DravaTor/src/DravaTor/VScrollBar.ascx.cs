/*
 * A server control draws a vertical scroll bar whose position and maximum are stored on the hidden
 * input hf. The thumb image im gets a top margin equal to the value and a bottom margin equal to
 * Max minus the value, so the track keeps its height. FillControl sets Max before Value. Page_Load
 * emits a client function that steps the value, clamps it to 0..max, moves the margins and runs
 * the stored onchange script. The up and down images step by 1 and clicks on the track step by 30.
 * The Div overload makes scrolling move a div's contents.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor
{
	public class VScrollBar : System.Web.UI.UserControl
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hf;
		protected System.Web.UI.HtmlControls.HtmlImage imUp;
		protected System.Web.UI.HtmlControls.HtmlImage im;
		protected System.Web.UI.HtmlControls.HtmlImage imDown;

        /// <summary>
        /// Kept as an attribute on hf rather than in a field, so it reaches the browser, where the
        /// script reads it as im.hf.max.
        /// </summary>
        private int Max
        {
            get { return C.Parser.ToInt32(hf.Attributes["max"]); }
            set { hf.Attributes["max"] = value.ToString(); }
        }

        public int OffsetHeight
        {
            // Because the two margins always sum to Max, the thumb's travel adds exactly Max to
            // the image heights; e.g. 16 + 10 + 100 + 16 = 142.
            get { return imUp.Height + im.Height + Max + imDown.Height; }
        }

        public void FillControl(int nValue, int nMax, string OnChange)
        {
            Max = nMax;
            // Must follow the Max assignment, because the Value setter uses Max for the bottom
            // margin.
            Value = nValue;
            hf.Attributes["onchange"] = OnChange;
        }

        public void FillControl(int nValue, int nMax, string tbl, Div div)
        {
            // Shifts the div up in proportion to the value; e.g. value 50, max 100 and im.dif 400
            // give top = -200.
            FillControl(nValue, nMax, "var im = document.all." + im.ClientID + "; if (im.dif != null) " +
                div.DiviClientID + ".style.top = - (jsNumber(document.forms[0]." + hf.ClientID + ".value) * im.dif) / im.hf.max;");
            // On load, dif is the excess of the table's height over the outer div's. When the
            // content fits (dif <= 0), the bar is disabled and the onchange script does nothing.
            C.Client.OnLoad += "var im = document.all." + im.ClientID + "; im.dif = " + tbl + ".offsetHeight - " + div.DivoClientID + ".offsetHeight; im.disabled = im.dif <= 0;";
        }

		public int Value
		{
			get { return C.Parser.ToInt32(hf.Value); }
			set
			{
                hf.Value = value.ToString();
                // E.g. value 30 with Max 100 gives margin-top 30px and margin-bottom 70px.
                im.Style["margin-top"] = value + "px";
                im.Style["margin-bottom"] = (Max - value) + "px";
			}
        }

        public string hf_ClientID { get { return "document.forms[0]." + hf.ClientID + ".value"; } }

		private void Page_Load(object sender, System.EventArgs e)
		{
			Table1.EnableViewState = imUp.EnableViewState = im.EnableViewState = imDown.EnableViewState = false;
			string funcName = "_" + hf.ClientID;
			// The generated function is named after hf's client id, so several bars on one page
			// get distinct functions. It also links im to hf on the client so later scripts can
			// reach im.hf.
			lJavaScript.Text = C.Client.JavaScript("function " + funcName + "(inc) { var im = document.all." + im.ClientID + "; if (im.disabled) return; var n = jsNumber(document.forms[0]." +
                hf.ClientID + ".value) + inc; if (n < 0) n = 0; if (n > im.hf.max) n = im.hf.max; document.forms[0]." +
                hf.ClientID + ".value = im.style.marginTop = n; im.style.marginBottom = im.hf.max - n; " + hf.Attributes["onchange"] + " } document.all." +
				im.ClientID + ".hf = document.forms[0]." + hf.ClientID + ";" + C.Client.imDown(imUp) + C.Client.imDown(imDown));
			im.Style["behavior"] = "url(" + global::System.Config.Root + "Behaviors/VScrollBar.htc)";
			imUp.Style["behavior"] = imDown.Style["behavior"] = Table1.Rows[1].Cells[0].Style["behavior"] = "url(" + global::System.Config.Root + "Behaviors/IntervalOnClick.htc)";
			imUp.Attributes["onclick"] = funcName + "(-1);";
			imDown.Attributes["onclick"] = funcName + "(1);";
            // Records whether the press landed above the thumb by comparing the pointer's Y with
            // the track's top plus the current value. The click handler then uses this to pick the
            // step's direction.
            Table1.Rows[1].Cells[0].Attributes["onmousedown"] = "this.moveup = event.clientY < jsMarginTop() + jsOffsetTop(this) + jsNumber(document.forms[0]." + hf.ClientID + ".value);";
            Table1.Rows[1].Cells[0].Attributes["onclick"] = "if (this.moveup) " + funcName + "(-30); else " + funcName + "(30);";
			// im has view state turned off, so its margin styles are lost on postback. Reassigning
			// Value rebuilds them from the posted hf value.
			if (this.Page.IsPostBack) Value = Value;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}		
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
