/*
 * Lets an administrator edit a separator in a pop-up window, setting its style (distance or one of
 * two lines) and its height. On the first request it fills the style list and chooses the title.
 * The title depends on whether the AppInfo from the query string has an ID. It then preselects the
 * stored style and height. On every request it sets the labels, validator texts and focus script.
 * Saving loads the record again on a new connection, applies the form values, and saves inside a
 * transaction. It then sends the opener back to the Apps list and closes the window. In web demo
 * mode, saving only closes the window.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DravaTor.C;


namespace DravaTor
{
	/// <summary>
	/// Summary description for Separator_Edit.
	/// </summary>
	public class Separator_Edit : System.Web.UI.Page
	{
		#region Controls
		protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected Literal lJavaScript;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Label lblHeight;
		protected System.Web.UI.WebControls.Label lblPx;
		protected System.Web.UI.WebControls.TextBox tbHeight;
		protected System.Web.UI.WebControls.RequiredFieldValidator rfvHeight;
		protected System.Web.UI.WebControls.Label lblStyle;
		protected System.Web.UI.WebControls.RadioButtonList rblStyle;
		protected Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected Literal lTitleText;
		protected System.Web.UI.WebControls.Literal s1;
		protected System.Web.UI.WebControls.Literal s2;
		protected System.Web.UI.WebControls.Literal s3;
		protected System.Web.UI.WebControls.RangeValidator rvHeight;
		#endregion
		#region Page_Load
		private void Page_Load(object sender, System.EventArgs e)
		{

			// Users who are not administrators get a hidden form and nothing else; btSave_Click
			// repeats this check because a postback can reach it directly.
			Table1.Visible = DravaTor.C.User.Current.Administrator;
			if (!Table1.Visible) return;

			// The list items and entered values are set only on the first request; on a postback,
			// view state keeps them.
			if (!Page.IsPostBack)
			{
				#region Init Controls
				// Text
				btSave.Text = Dictionary.Save;

				// Buttons
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				// rblStyle
				rblStyle.Items.Add(new ListItem(Dictionary.Get("Odstup", "Distance", "Freier Abstand", "Distance"), ((int)Separator.DistanceStyle.Free).ToString()));
				// Each item value is the enum's integer as a string, which lets rbl_SelectValue
				// match ai.Style.ToString() and lets btSave_Click parse it back.
				rblStyle.Items.Add(new ListItem(Dictionary.Get("Linie A", "Line A", "Linie A", "Ligne A"), ((int)Separator.DistanceStyle.A).ToString()));
				rblStyle.Items.Add(new ListItem(Dictionary.Get("Linie B", "Line B", "Linie B", "Ligne B"), ((int)Separator.DistanceStyle.B).ToString()));

				// An ID of 0 means the query string names no existing separator, so the title says
				// "new".
				AppInfo ai = new AppInfo(AppInfo.QS, null);
				if (ai.ID != 0) lTitleText.Text = Dictionary.Get("Upravit oddělovač", "Edit separator", "Separator bearbeiten", "Editer séparateur");
				else lTitleText.Text = Dictionary.Get("Nový oddělovač", "New separator", "Neuer Separator", "Nouveau séparateur");

				DravaTor.C.Controls.rbl_SelectValue(rblStyle, ai.Style.ToString());
				tbHeight.Text = ai.Height.ToString();
				#endregion
			}

			// Header title
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, C.User.Current);

			// Labels
			lblStyle.Text = Dictionary.Style;
			C.Columns.Space.RegisterHTML(s1, s2, s3);
			// The same height text serves as the label and as the message of both validators.
			lblHeight.Text = rfvHeight.ErrorMessage = rvHeight.ErrorMessage = Dictionary.Height;

			// Validator sumary
			ValidationSummary1.HeaderText = Dictionary.GetValidationSummary();

			// JavaScript
			lJavaScript.Text = Client.Focus(tbHeight);
		}
		#endregion

		#region Web Form Designer
		override protected void OnInit(EventArgs e)
		{
			// InitializeComponent runs before base.OnInit, and the header is set up after it, with
			// a single "General" tab that shows Table2.
			InitializeComponent();
			base.OnInit(e);

			// Table Header
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { Dictionary.General }, new HtmlTable[] { Table2 }, null);
		}

		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		#region Format
		private void btSave_Click(object sender, System.EventArgs e)
		{
			// A repeat of the administrator check in Page_Load, for requests that post the button
			// directly.
			if (!DravaTor.C.User.Current.Administrator) return;

			// Demo mode writes nothing and only closes the window.
			if (Sys.WebDemo) 
			{
				Client.CloseWindow();
				return;
			}

            // Transaction
            SqlConnection conn = new SqlConnection(Conn.ConnectionString);
            conn.Open();

            // Conn/Trans
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;

            // Save
            int id = AppInfo.QS;
            // The record is loaded before the transaction starts, and then its style and height
            // are overwritten from the form.
            AppInfo oAppInfo = new AppInfo(id, conn);
			oAppInfo.Style = Parser.ToInt32(rblStyle.SelectedValue);
			oAppInfo.Height = Parser.ToInt32(tbHeight.Text);

            SqlTransaction tr = conn.BeginTransaction();
            cmd.Transaction = tr;
            try
            {
                // The save runs through cmd, which is bound to the transaction, so a failure
                // inside it can be rolled back.
                id = oAppInfo.Save(cmd);
                tr.Commit();
            }
            catch (Exception ex)
            {
                // On failure, the command and connection are released and the exception is thrown
                // again, so the opener is never redirected.
                tr.Rollback();
                cmd.Dispose();
                conn.Close();
                conn.Dispose();
                throw ex;
            }
            // On the success path the same resources are released before the redirect.
            cmd.Dispose();
            conn.Close();
            conn.Dispose();

            // Refresh list
			Client.RedirectOpener("Apps.aspx?appgroup=" + oAppInfo.AppGroupInfo.ID + "&app=" + oAppInfo.ID + "&type=tools");

            // Close
			Client.CloseWindow();


		}
		#endregion
	}
}
