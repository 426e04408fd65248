/*
 * An administrator-only ASP.NET editor page for one HTML-type view field, which is chosen by
 * QS.ID. On the first request it opens a connection and fills the name combo box, the HTML text
 * box, the portlet check box, the rights list and the location list from the stored field, then
 * closes the connection. On every request it rebuilds the labels and the client script. On
 * postback, Save, Delete and the type-change button write back through the same admin and demo
 * checks. OnInit must set `user` before Page_Load and the handlers read it, and view state goes
 * through a compress/decompress pair of overrides.
 */
using System;
using System.Collections;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DravaTor;
using DravaTor.C;

using DravaTor.C.ViewFields;
using HTML = DravaTor.C.ViewFields.HTML;

namespace DravaTor.ViewFields
{
	public class HTML_Control : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblName;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.WebControls.Literal lJavaScript;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.TextBox tbHTML;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblRights;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btGoType;
		protected System.Web.UI.WebControls.DropDownList ddlNewType;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblNewType;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlTable Table5;
		protected System.Web.UI.HtmlControls.HtmlTable Table4;
		protected System.Web.UI.WebControls.CheckBox chbPortlet;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblOptions;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.Literal vsjs;
		protected System.Web.UI.WebControls.ValidationSummary vs;
		protected DravaTor.MultiListBox Rights1;
		protected System.Web.UI.WebControls.DropDownList ddlLocation;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblLocation;
		protected DravaTor.ComboBox cbName;

		private DravaTor.C.User user;

		/// <summary>
		/// View state is read back through DravaTor.Web.ViewState.Decompress; this must stay paired
		/// with the Compress call in SavePageStateToPersistenceMedium, or state saved by one side
		/// cannot be read by the other.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators are handed to Client.Close before any control is filled.
			if (!user.AdministratorRights) Client.Close(Response);

			// Controls are filled only on the first request, so on postback the user's edits come
			// back from view state and are not overwritten by stored values.
			if (!this.Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

			//	Fill labels
				chbPortlet.Text = user.Dictionary[696];

				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

			//	Load viewfield
				HTML viewfield = new HTML(QS.ID, conn);
				// Delete is activated only for a stored field (ID other than 0) that is not a
				// system field.
				if (viewfield.ID != 0 && !viewfield.System)
					Client.ActivateDelete(btDelete, user.Dictionary[177], user);

			//	Load DIV numbers
				int divMax = 0, tableMax = 0;
				// Scans the names of the HTML fields on this view page for DIV(Dn) and TABLE(Tn)
				// markers and keeps the highest number of each, so the next marker can be offered.
				DbCommand cmd = new DbCommand("SELECT name FROM sviewfields WHERE viewpage = " + QS.ViewPage + " AND type = 'HTML'", conn);
				DbDataReader dr = cmd.ExecuteReader();
				while (dr.Read())
				{
					if (dr[0].ToString().StartsWith("DIV(D") && dr[0].ToString().EndsWith(")"))
					{
						// The number sits between the 5-character prefix "DIV(D" and the closing
						// parenthesis, for example "DIV(D3)" has length 7 and gives Substring(5,
						// 1) = "3".
						int div = Parser.ToInt32(dr[0].ToString().Substring(5, dr[0].ToString().Length - 6));
						if (div > divMax) divMax = div;
					}
					else if (dr[0].ToString().StartsWith("TABLE(T") && dr[0].ToString().EndsWith(")"))
					{
						// The same cut for the 7-character prefix "TABLE(T": "TABLE(T12)" has
						// length 10 and gives Substring(7, 2) = "12".
						int tbl = Parser.ToInt32(dr[0].ToString().Substring(7, dr[0].ToString().Length - 8));
						if (tbl > tableMax) tableMax = tbl;
					}
				}
				dr.Close();
				cmd.Dispose();
				// Offers the next opening marker and its closing tag, for example DIV(D4) after
				// DIV(D3); when no marker exists the maxima stay 0 and DIV(D1) and TABLE(T1) are
				// offered.
				cbName.Items.Add("DIV(D" + (divMax + 1) + ")");
				cbName.Items.Add("/DIV");
				cbName.Items.Add("TABLE(T" + (tableMax + 1) + ")");
				cbName.Items.Add("/TABLE");

				cbName.EditMode = true;
				cbName.Value = viewfield.Name;
				cbName.MaxLength = 250;
				cbName.Width = 210;
				cbName.EnableValidator(user.Dictionary[602]);
				cbName.TextBox.Attributes["onkeypress"] = "";

				tbHTML.Text = viewfield.Text;
				// Makes Tab (keyCode 9) insert four spaces through ta_Insert instead of moving
				// focus; returning false cancels the browser's default Tab handling.
				tbHTML.Attributes["onkeydown"] = "if (event.keyCode == 9) { ta_Insert(this, '    '); return false; }";
				chbPortlet.Checked = viewfield.Portlet;

				// A new field (ID 0) starts with the rights of its view page; an existing field
				// keeps its own rights.
				Rights1.Selected = (viewfield.ID == 0 ? ViewPageInfo.LoadRights(QS.ViewPage, conn) : viewfield.Rights);
				ViewFieldInfo.FillRightsControl(Rights1, conn);

				ViewFieldInfo.FillAdministration(viewfield.ID, this.ddlLocation, user, conn);
				// This overload sets up the controls for converting the field to another type
				// (lblNewType, ddlNewType, btGoType), using "HTML" as the current type.
				ViewFieldInfo.FillAdministration(viewfield.ID, viewfield.System, "HTML", lblNewType, ddlNewType, btGoType, ToolbarTable, 0, lblWait, user);

				conn.Close();
				conn.Dispose();
			}

		//	Fill texts
			lTitle.Text = DravaTor.C.ViewFields.Title.Html("HTML", user);

			DravaTor.C.Controls.Fill(lblName, Html.RequiredField(user.Dictionary[602]), cbName);
			DravaTor.C.Controls.Fill(lblOptions, user.Dictionary[705], null);
			DravaTor.C.Controls.Fill(lblRights, user.Dictionary[807], null);
			DravaTor.C.Controls.Fill(lblLocation, user.Dictionary[1131], ddlLocation);
			Validation.Setup(vs, user);
		//	Setup JS

			StringBuilder sb = new StringBuilder();

			Client.JavaScript1(sb);
			Client.Images(sb, true, false, null, false, user);
			sb.Append(Client.Focus(cbName));
			
			// The lo function marks the document ready and resizes Table1.
			sb.Append("function lo() { docready = true; ");

			sb.Append(Client.Resize(Table1, false));
			sb.Append(" }");

			Client.JavaScript2(sb);

			lJavaScript.Text = sb.ToString();

			DomLib.Setup(this.Page);
		}

		override protected void OnInit(EventArgs e)
		{
		//	CODEGEN: This call is required by the ASP.NET Web Form Designer.
			InitializeComponent();
			base.OnInit(e);

			// `user` is set here because OnInit runs before Load and the click handlers, all of
			// which read it.
			user = DravaTor.C.User.Current;

			// The fourth header section (Table5) is shown only when an existing field is being
			// edited.
			Table5.Visible = (QS.ID != 0);

			// Captions and tables are matched by position, so both arrays must keep the same order
			// and length.
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript,
				new string[] { user.Dictionary[385], user.Dictionary[711], user.Dictionary[807], user.Dictionary[45] },
				new HtmlTable[] { Table2, Table3, Table4, Table5 },
				null
				);
		}
		
		private void InitializeComponent()
		{    
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.btGoType.Click += new System.EventHandler(this.btGoType_Click);

			this.Load += new System.EventHandler(this.Page_Load);
		}

		private int Save()
		{
			int id = QS.ID;
			// Without admin rights, or in demo mode, nothing is written and the incoming ID is
			// returned.
			if (!user.AdministratorRights || Sys.Demo) return id;

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			HTML viewfield = new HTML(id, conn);

			viewfield.ViewPage = Parser.ToInt32(ddlLocation.SelectedValue);
			// The old name and the old rights are captured before they are overwritten, so the
			// steps after the commit can detect a rename or a change of rights.
			string oldName = viewfield.Name;
			viewfield.Name = cbName.Value;
			viewfield.Text = tbHTML.Text;
			viewfield.Portlet = chbPortlet.Checked;
			ArrayList exRights = viewfield.Rights;
			viewfield.Rights = Rights1.Selected;

			DbCommand cmd = new DbCommand(conn);

			cmd.Transaction = conn.BeginTransaction();
			try
			{
				id = viewfield.Save(cmd);

				cmd.Transaction.Commit();

				// The cache is cleared only after the commit, so it cannot reload data that might
				// still be rolled back.
				ViewFieldInfo.ClearCache(true, conn);
			}
			catch (Exception ex)
			{
				// On failure the transaction is rolled back before the exception is passed to
				// ThrowException, so no partial write is kept.
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}

			// QS.ID of 0 means the page was opened for a new field; the ID returned by
			// viewfield.Save is used for placement. These steps run after the commit, outside the
			// transaction.
			if (QS.ID == 0)
				C.DragDrop.SaveNewViewField(id, user, conn);
			else
			{
				if (viewfield.Name != oldName)
					C.Portlets.Rename(id, viewfield.Name, "HTML", user, cmd);

				// The rights rebuild runs only when the rights IDs before and after the edit
				// differ.
				if (Rights.Ids(exRights) != Rights.Ids(viewfield.Rights))
					new ViewFieldInfo2().RebuildRights();
			}

			cmd.Dispose();

			conn.Close();
			conn.Dispose();

			return id;
		}

		private void btGoType_Click(object sender, System.EventArgs e)
		{
			// On failed validation the window stays open and the summary shows the errors.
			if (!Validation.Validate(this.Page, vs, vsjs)) return;

			if (user.AdministratorRights && !Sys.Demo)
			{
				try
				{
					// The field is saved first, so the conversion works on the submitted values.
					this.Save();
					ViewFieldInfo.Convert(QS.ID, ddlNewType.SelectedValue);
					Client.RefreshOpener(Response, "main");
				}
				catch (Exception ex)
				{
					// After showing the error the method returns before Client.Close, so the user
					// can see the message.
					Client.Error(this.Page, ex.Message, lblMessage);
					return;
				}
			}
			Client.Close(Response);
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if (!Validation.Validate(this.Page, vs, vsjs)) return;

			if (user.AdministratorRights && !Sys.Demo)
			{
				this.Save();
				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if (user.AdministratorRights && !Sys.Demo)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				MultipleDataSaver mds = new MultipleDataSaver();
				// The delete is collected into the MultipleDataSaver and executed against the open
				// connection; the view-field and script caches are then cleared.
				ViewFieldInfo.Delete(QS.ID, null, false, mds, conn);
				mds.Execute(conn);

				ViewFieldInfo.ClearCache(true, conn);
				C.Script.ClearCache(true, conn);

				conn.Close();
				conn.Dispose();

				Client.RefreshOpener(Response, "main");
			}
			Client.Close(Response);
		}
	}
}
