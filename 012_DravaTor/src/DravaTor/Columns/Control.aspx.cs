/*
 * User control for editing a title, a width and a click script, with every label text looked up by
 * number in the current user's Dictionary. OnInit hooks up Page_Load and stores User.Current
 * before Load fires, so Page_Load can read the dictionary. The Title, Width and OnClick properties
 * read and write the input controls directly. FillControl hands the script hyperlink to
 * Script2.FillScript.
 */
namespace DravaTor.Columns {
    using System;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using DravaTor;
    using DravaTor.C;

	public class _Button_Control:UserControl {
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblWidth;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblTitle;
        protected System.Web.UI.WebControls.TextBox tbTitle;
        protected System.Web.UI.WebControls.HyperLink hlScript;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblScript;
        protected System.Web.UI.WebControls.Literal lScript;
        protected System.Web.UI.WebControls.Literal lJavaScript;
        protected System.Web.UI.WebControls.Label lblEvents;
        protected System.Web.UI.HtmlControls.HtmlGenericControl lblJavaScript;
        protected System.Web.UI.WebControls.TextBox tbWidth;
        protected ComboBox cbOnClick;
		private User user;

        public HtmlTable Table {
			get {
				return Table1;
			}
        }

        #region {Web Form Designer generated code}

		private void Page_Load(object sender, System.EventArgs e) {
			// Runs only on the first request, so the single preset item is not added again on each
			// postback.
			if(!this.Page.IsPostBack) {
				cbOnClick.EditMode = true;
				cbOnClick.TextBox.MaxLength = 250;
				cbOnClick.Width = 210;
				// The preset's value is a JavaScript confirm call whose message is the same
				// dictionary text shown as the item's caption.
				cbOnClick.Items.Add(new ListItem(user.Dictionary[1113], "return confirm('" + user.Dictionary[1113] + "');"));
			}
			DravaTor.C.Controls.Fill(lblTitle, user.Dictionary[983], tbTitle);
			DravaTor.C.Controls.Fill(lblWidth, user.Dictionary[1056], tbWidth);
			lblEvents.Text = user.Dictionary[322];
			lJavaScript.Text = user.Dictionary[497];
			DravaTor.C.Controls.Fill(lblJavaScript, user.Dictionary[1095], cbOnClick);
			DravaTor.C.Controls.Fill(lblScript, user.Dictionary[1096], hlScript);
			// The extra sentence from entry 841 is appended only when hlScript is disabled at the
			// moment Load runs.
			lScript.Text = user.Dictionary[835] + (hlScript.Enabled ? "" : ". " + user.Dictionary[841] + ".");
		}

		public void FillControl(int form, int id, DbConnection conn) {
			Script2.FillScript(hlScript, false, form, id, user, conn);
		}

		public string Title {
			get {
				return tbTitle.Text;
			}
			set {
				tbTitle.Text = value;
			}
		}

		public string Width {
			get {
				return tbWidth.Text;
			}
			set {
				tbWidth.Text = value;
			}
		}

		public string OnClick {
			get {
				return cbOnClick.Value;
			}
			set {
				cbOnClick.Value = value;
			}
		}

		protected override void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
			// user is set after InitializeComponent and base.OnInit but before Load fires, which
			// is when Page_Load first reads it.
			user = User.Current;
		}

		private void InitializeComponent() {
			this.Load += new System.EventHandler(this.Page_Load);
		}
        #endregion
	}
}
