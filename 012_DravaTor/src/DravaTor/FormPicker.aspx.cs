/*
 * Provides a picker control with three cascading drop-down lists (application groups,
 * applications, forms) and an image button. FillControl fills each list from a DataSet that is
 * either passed in or loaded through C.FormPicker for the user's language. It attaches onchange
 * scripts so that changing one list filters the next. It also writes the forms' dbname values, in
 * row order, into literal l2, and writes into literal l a script that runs the filter once. Value
 * and DbName read the current choice back, and DbName only works after FillControl has written l2
 * in the same order as ddlForms.
 */
using System;
using System.Data;
using DravaTor;
using System.Text;
using DravaTor.C;

namespace DravaTor
{
	/// <summary>
	/// Summary description for FormPicker.
	/// </summary>
	public class FormPicker : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DropDownList ddlAppGroups;
		protected System.Web.UI.WebControls.DropDownList ddlApps;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.DropDownList ddlForms;
		protected System.Web.UI.WebControls.Literal l2;
		protected System.Web.UI.WebControls.ImageButton bt;

		public System.Web.UI.WebControls.ImageButton Button
		{
			get { return bt; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The button is hidden only on the first request; postbacks leave its style as it is.
			if (!Page.IsPostBack)
			{
				bt.Style["visibility"] = C.Controls.Visibility(false);
			}
		}

		public Int32 Value
		{
			get
			{
				return Parser.ToInt32(ddlForms.SelectedValue);
			}
		}

		public string DbName
		{
			get
			{
				// Takes the same position in the ';'-separated dbname list as the selected form.
				// For example, l2 = "a;b;c" with index 1 selected gives "b".
				return l2.Text.Split(';')[ddlForms.SelectedIndex];
			}
		}

		public void FillControl(Int32 appgroup, DataSet dsAppGroups, Int32 app, DataSet dsApps, Int32 form, DataSet dsForms, System.Web.UI.HtmlControls.HtmlTable table, bool allowBlank, string ButtonTooltip, C.User user, DbConnection conn)
		{
			// The tooltip is set only while the button is visible.
			if (bt.Visible)
			{
				bt.ToolTip = ButtonTooltip;
			}
			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);

			if (dsAppGroups == null)
			{
				dsAppGroups = C.FormPicker.AppGroups(allowBlank, user.Language, conn);
			}
			C.Controls.ddl_Fill(ddlAppGroups, appgroup.ToString(), dsAppGroups.Tables[0]);

			if (dsApps == null)
			{
				dsApps = C.FormPicker.Apps(dsAppGroups, sb, allowBlank, user.Language, conn);
			}
			C.Controls.ddl_Fill(ddlApps, app.ToString(), dsApps.Tables[0]);
			// Changing the group calls the client filter with the apps list, the forms list and
			// the button id, or null when the button is hidden. Once the document is ready it also
			// schedules a resize of the table 100 ms later.
			ddlAppGroups.Attributes["onchange"] = "jsFilterApps_FormPicker(this, " + C.Client.ID(ddlApps) + ", " + C.Client.ID(ddlForms) + ", " + (bt.Visible ? C.Client.ID(bt) : "null") + "); if (docready) setTimeout('" + C.Client.Resize(table, true) + "', 100);";

			if (dsForms == null)
			{
				dsForms = C.FormPicker.Forms(dsApps, sb, allowBlank, user.Language, conn);
			}
			C.Controls.ddl_Fill(ddlForms, form.ToString(), dsForms.Tables[0]);
			ddlApps.Attributes["onchange"] = "jsFilterTables_FormPicker(this, " + C.Client.ID(ddlForms) + ", " + (bt.Visible ? C.Client.ID(bt) : "null") + "); if (docready) setTimeout('" + C.Client.Resize(table, true) + "', 100);";

			l2.Text = "";
			// Puts the separator before every row except the first, so three rows give "x;y;z".
			// The result lines up one-to-one with the ddlForms items that DbName reads.
			for (int i = 0; i < dsForms.Tables[0].Rows.Count; i++)
			{
				if (i != 0)
				{
					l2.Text += ";";
				}
				l2.Text += dsForms.Tables[0].Rows[i]["dbname"].ToString();
			}

			// Applies the group filter once when the page loads, so the lists start out matching
			// the preselected group.
			sb.Append(" jsFilterApps_FormPicker(");
			sb.Append(C.Client.ID(ddlAppGroups));
			sb.Append(", ");
			sb.Append(C.Client.ID(ddlApps));
			sb.Append(", ");
			sb.Append(C.Client.ID(ddlForms));
			sb.Append(", ");
			sb.Append(bt.Visible ? C.Client.ID(bt) : "null");
			sb.Append(");");

			Client.JavaScript2(sb);
			l.Text = sb.ToString();
		}

		internal void FillControl(C.FormInfo fi, System.Web.UI.HtmlControls.HtmlTable table, bool allowBlank, string ButtonTooltip, C.User user, DbConnection conn)
		{
			// Passes null DataSets, so all three lists are loaded from the database for the form's
			// own group, application and id.
			this.FillControl(fi.AppInfo.AppGroupInfo.ID, null, fi.AppInfo.ID, null, fi.ID, null, table, allowBlank, ButtonTooltip, user, conn);
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
