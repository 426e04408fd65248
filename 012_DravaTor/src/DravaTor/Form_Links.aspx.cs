/*
 * Drives an admin popup that maps a local form to a form on a linked server reached through a web
 * service. On first load it redirects an existing link to a URL carrying its stored server, remote
 * form and database name. It then fills the server list, the remote form picker, and a grid
 * pairing each local column with type-compatible remote columns, each row with its own expression
 * builder. The query string carries the chosen server and form across the redirects made by the
 * image buttons. Saving writes the link, its condition and its column mappings in one transaction,
 * and synchronizing saves first, then sends a zipped export to the remote service.
 */
namespace DravaTor {
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using DravaTor.C;

	public class Form_Links : System.Web.UI.Page {
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblForm;
		protected System.Web.UI.WebControls.Label lblMessage;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblServer;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblColumns;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblCondition;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btSynchronizeForm;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Literal lTitleText;
		protected System.Web.UI.WebControls.Literal l;
		protected System.Web.UI.WebControls.DataGrid dg;
		protected FormPicker fp;
		protected DravaTor.ScriptDesigner.ExpressionBuilder eb;
		protected System.Web.UI.WebControls.ImageButton bt;
		protected System.Web.UI.WebControls.DropDownList ddlServer;
		protected System.Web.UI.WebControls.Literal lJavaScript;

		/// <summary>
		/// Holds the link-level condition rows (column id -1) across postbacks so Save can read
		/// them back.
		/// </summary>
		protected HfTable hftable;

		#region Properties

		/// <summary>
		/// Read from the query string on each access, so it reflects the server chosen before the
		/// last redirect, not the current dropdown value.
		/// </summary>
		int LinkedServer {
			get {
				return Parser.ToInt32(Request.QueryString["lserver"]);
			}
		}


		/// <summary>
		/// While this is zero, the column dropdowns, the condition builder and the save button are
		/// disabled.
		/// </summary>
		int LinkedForm {
			get {
				return Parser.ToInt32(Request.QueryString["lform"]);
			}
		}


		/// <summary>
		/// Save uses this only when the form picker's value differs from LinkedForm.
		/// </summary>
		string DbName {
			get {
				return Parser.ToString(Request.QueryString["dbname"]);
			}
		}


		#endregion Properties


		#region Fields

		/// <summary>
		/// Assigned in OnInit, before Load, so Page_Load and the click handlers can check rights
		/// and read dictionary texts.
		/// </summary>
		User user;

		#endregion Fields


		#region Events

		/// <summary>
		/// View state is stored compressed, and this override must use the same helper as the save
		/// override so a postback can read what the previous response stored.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium() {
			return DravaTor.Web.ViewState.Decompress(this.Page);
		}


		protected override void SavePageStateToPersistenceMedium(object viewState) {
			DravaTor.Web.ViewState.Compress(this.Page, viewState);
		}

		private void Page_Load(object sender, System.EventArgs e) {
			if (!user.AdministratorRights) {
				Client.Close(Response);
			}

			if (!Page.IsPostBack) {
				string LinkPassword, LinkUrl;


				Synchronization Link = new Synchronization(QS.Link, null);


				// An existing link opened without a form id is redirected once to a URL built from
				// its stored settings, so the properties above find them on the next request.
				// Example: link 7 on form 12 to server 3, form 40 gives
				// Form_Links.aspx?link=7&form=12&lserver=3&lform=40&dbname=...
				if (Link.ID != 0 && QS.Form == 0) {
					string URL = "Form_Links.aspx?link=" + QS.Link + "&form=" + Link.FormInfo.ID + "&lserver=" + Link.LinkedServer + "&lform=" + Link.LinkedForm + "&dbname=" + Link.LinkedForm_DbName;
					Link.Dispose();
					Link = null;
					Response.Redirect(URL);
				}

				DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				Conn.Open();


				// Form :
				FormInfo FI = new FormInfo(QS.Form, Conn);
				lTitleText.Text = string.Format(user.Dictionary[949], user.Translate(FI.Name));


				// Toolbar :
				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btSynchronizeForm.Text = user.Dictionary[955];
				Client.SetWaitButton(ToolbarTable, 0, btSynchronizeForm, lblWait, string.Format(user.Dictionary[956], user.Translate(Link.FormInfo.Name)), user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);


				// Server :
				DataTable ServerList = Servers.Get(Conn);
				DravaTor.C.Controls.ddl_Fill(ddlServer, LinkedServer.ToString(), ServerList);
				bt.ToolTip = user.Dictionary[697];
				// The server button is only shown when there is at least one server to choose
				// from.
				bt.Visible = (ddlServer.Items.Count != 0);
				ServerList.Dispose();
				ServerList = null;


				// Expression Builder :
				ArrayList AL = ExpressionBuilder.Get(QS.Link, -1, Conn);
				DataTable Saver = Data.DataTable(AL);
				hftable.Value = Saver;
				if (Saver != null) {
					Saver.Dispose();
					Saver = null;
				}
				eb.FillControl(FI.ID, AL, hftable, Conn);
				eb.Enabled = (LinkedForm != 0);


				// Link :
				if (LinkedServer != 0) {
					// Server :
					LinkPassword = "";
					LinkUrl = "";
					DbCommand ACmd = new DbCommand("SELECT * FROM slinkedservers WHERE id = " + LinkedServer, Conn);
					DbDataReader Reader = ACmd.ExecuteReader();
					if (Reader.Read()) {
						Reader["name"].ToString();
						LinkPassword = Reader["password"].ToString();
						LinkUrl = Reader["url"].ToString();
					}
					Reader.Close();
					ACmd.Dispose();

					// VS records whether authentication with the remote service succeeded. On
					// failure the error is shown and form and column filling are skipped.
					C.WebService WS = null;
					bool VS = true;
					try {
						C.WebServiceAuthentication Auth = new C.WebServiceAuthentication();
						Auth.Password = LinkPassword;
						WS = new C.WebService(LinkUrl);
						WS.WebServiceAuthenticationValue = Auth;
						WS.AuthenticateRequest();
					}
					catch (Exception ex) {
						VS = false;
						DravaTor.C.Client.Error(Page, user.Dictionary[536], ex.Message, lblMessage);
					}
					if (VS) {
						try {
							// Fill :
							string DbNames;
							DataSet dsFormGroups, dsForms, dsFormAdmins;
							// The remote form groups, forms and administrators come back as out
							// data sets, which the form picker uses together with the current
							// remote form.
							l.Text = WS.ddl_Fill(out dsFormGroups, out dsForms, out dsFormAdmins);
							fp.FillControl(WS.AppGroup(LinkedForm), dsFormGroups, WS.App(LinkedForm), dsForms, LinkedForm, dsFormAdmins, Table1, true, user.Dictionary[538], user, Conn);


							ExtendedColumnInfo EFI = new DravaTor.C.ExtendedColumnInfo(FI.ID, true, true, false, false, null, user, Conn);
							DataTable rColumns = WS.Columns(LinkedForm, true).Tables[0];
							ArrayList LinkedColumns = new ArrayList();

							// The grid has one row per local column, and row i matches column i of
							// EFI, which the loop relies on when reading ID, Name, Type and
							// Validation.
							dg.DataSource = EFI.columns;
							dg.DataBind();
							for (int i = 0; i < dg.Items.Count; i++) {
								TextBox tb = (TextBox) dg.Items[i].FindControl("tb");
								tb.Attributes["cid"] = EFI.ID(i).ToString();
								tb.Text = EFI.Name(i);
								DropDownList ddl = (DropDownList) dg.Items[i].FindControl("ddl");
								DravaTor.C.Controls.ddl_Init(ddl);
								ddl.Enabled = (LinkedForm != 0);
								// DbNames collects remote database names in dropdown order,
								// starting with 0 for the none item, so entry k of the split list
								// matches item k. Save relies on this to pick linkedcolumn_dbname
								// by SelectedIndex.
								DbNames = "0";
								string RColumnTypeKey = DbType.Get(EFI.Type(i), EFI.Validation(i), 0, DbDriver.SqlServer);
								ddl.Items.Add(new ListItem("(" + user.Dictionary[668] + ")", "0"));
								foreach (DataRow row in rColumns.Rows) {
									// A remote column is offered only when its type and the SQL
									// Server type key derived from type plus validation both equal
									// the local column's, so same-typed columns with differing
									// validation keys are left out.
									if (EFI.Type(i) == row["type"].ToString() && RColumnTypeKey == DbType.Get(row["type"].ToString(), row["validation"].ToString(), 0, DbDriver.SqlServer)) {
										DbNames = DbNames + ";" + row["dbname"];
										ddl.Items.Add(new ListItem(row["name"].ToString(), row["id"].ToString()));
									}
								}
								// For a new link, each local column is preselected to the first
								// remote column with the same display name not already taken, so
								// two rows are never auto-mapped to one remote column. Existing
								// links select their stored mapping instead.
								if (DravaTor.C.QS.Link == 0) {
									// Auto-Map : Essayer le mapping auto :
									foreach (ListItem it in ddl.Items) {
										if (it.Text == tb.Text && !LinkedColumns.Contains(it.Value)) {
											LinkedColumns.Add(it.Value);
											ddl.ClearSelection();
											it.Selected = true;
											break;
										}
									}
								}
								else DravaTor.C.Controls.ddl_SelectValue(ddl, DravaTor.C.Links.Column(DravaTor.C.QS.Link, EFI.ID(i), Conn).ToString());
								ddl.Attributes["IDs"] = DbNames;


								// Expression Builder :
								AL = ExpressionBuilder.Get(DravaTor.C.QS.Link, EFI.ID(i), Conn);
								Saver = Data.DataTable(AL);
								HfTable hftable2 = (HfTable) dg.Items[i].FindControl("HfTable2");
								hftable2.Value = Saver;
								if (Saver != null) {
									Saver.Dispose();
									Saver = null;
								}
								// This local eb shadows the page-level field and refers only to
								// the row's builder.
								ScriptDesigner.ExpressionBuilder eb = (ScriptDesigner.ExpressionBuilder) dg.Items[i].FindControl("eb");
								eb.LeftPadding = 4;
								eb.FillControl(FI.ID, AL, hftable2, Conn);
							}
							EFI.Dispose();
							EFI = null;
							rColumns.Dispose();
							rColumns = null;
						}
						catch (Exception ex) {
							DravaTor.C.Client.Error(Page, user.Dictionary[996], ex.Message, lblMessage);
						}
					}
				}
				btSave.Enabled = (LinkedForm != 0);
				// Synchronizing needs a saved link, so it is disabled for new links.
				btSynchronizeForm.Enabled = (DravaTor.C.QS.Link != 0);
				if (DravaTor.C.QS.Link != 0) DravaTor.C.Client.ActivateDelete(btDelete, user.Dictionary[875], user);

				Link.Dispose();
				Link = null;
				Conn.Close();
				Conn.Dispose();
			}
			// These run on every request, postbacks included, so the title, captions and load
			// script are rebuilt each time.
			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);
			DravaTor.C.Controls.Fill(lblServer, "Server", ddlServer);
			DravaTor.C.Controls.Fill(lblForm, user.Dictionary[303], null);
			DravaTor.C.Controls.Fill(lblCondition, user.Dictionary[166], eb);
			DravaTor.C.Controls.Fill(lblColumns, user.Dictionary[155], null);

			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				Client.JavaScript1(sb);
				// The emitted script defines lo, which flags the document as ready and resizes
				// Table1.
				sb.Append("function lo() { docready = true; ");
				sb.Append(Client.Resize(Table1, false));
				sb.Append(" }");
				Client.JavaScript2(sb);
				lJavaScript.Text = sb.ToString();
			}

			DomLib.Setup(this.Page);
		}

		override protected void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
			user = DravaTor.C.User.Current;

			// HeaderTable :
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[] { user.Dictionary[385] }, new HtmlTable[] { Table2 }, null);
			// Choosing a remote form in the picker reloads the page through Button_Click with
			// lform and dbname set.
			fp.Button.Click += new System.Web.UI.ImageClickEventHandler(Button_Click);
		}

		private void InitializeComponent() {
			this.bt.Click += new System.Web.UI.ImageClickEventHandler(this.bt_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btSynchronizeForm.Click += new System.EventHandler(this.btSynchronizeForm_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}

		private void bt_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			// Changing the server drops lform and dbname, so the new server starts with no remote
			// form selected.
			Response.Redirect("Form_Links.aspx?link=" + DravaTor.C.QS.Link + "&form=" + DravaTor.C.QS.Form + "&lserver=" + ddlServer.SelectedValue);
		}

		private void Button_Click(object sender, System.Web.UI.ImageClickEventArgs e) {
			Response.Redirect("Form_Links.aspx?link=" + DravaTor.C.QS.Link + "&form=" + DravaTor.C.QS.Form + "&lserver=" + ddlServer.SelectedValue + "&lform=" + fp.Value + "&dbname=" + fp.DbName);
		}

		/// <summary>
		/// Returns false with a message and writes nothing when two rows map to the same remote
		/// column; unmapped rows (value 0) may repeat. Otherwise it writes the slinks row, then
		/// replaces its condition and column mappings in one transaction, commits and clears the
		/// expression builder cache.
		/// </summary>
		private bool Save() {
			ArrayList LinkedCol = new ArrayList();
			foreach (DataGridItem dgi in dg.Items) {
				DropDownList ddl = (DropDownList) dgi.FindControl("ddl");
				if (ddl.SelectedValue != "0" && LinkedCol.Contains(ddl.SelectedValue)) {
					lblMessage.Text = user.Dictionary[297];
					return false;
				}
				else {
					LinkedCol.Add(ddl.SelectedValue);
				}
			}
			DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			Conn.Open();
			DbCommand Cmd = new DbCommand(Conn);
			Cmd.Transaction = Conn.BeginTransaction();
			try {
				DataSaver sv = new DataSaver("slinks", DravaTor.C.QS.Link, Cmd);
				// New links get sort id 1000; existing ones keep theirs.
				if (DravaTor.C.QS.Link == 0) sv.Add("sortid", 1000);
				sv.Add("lserver", LinkedServer);
				sv.Add("form", DravaTor.C.QS.Form);
				sv.Add("lform", LinkedForm);
				sv.Add("lformdbname", LinkedForm == fp.Value ? fp.DbName : DbName);
				// Execute returns the link id, which the condition and column rows below are
				// written against.
				int LinkID = sv.Execute();

				// Expression Builder :
				Cmd.CommandText = "DELETE FROM sexpressionbuilder_links WHERE link = " + LinkID;
				Cmd.ExecuteNonQuery();
				DataTable Saver = hftable.Value;
				ExpressionBuilder.Save(LinkID, -1, Saver, Cmd);
				Saver.Dispose();
				Saver = null;

				// Columns :
				Cmd.CommandText = "DELETE FROM slinkedcolumns WHERE link = " + DravaTor.C.QS.Link;
				Cmd.ExecuteNonQuery();
				for (int i = 0; i < dg.Items.Count; i++) {
					TextBox tb = (TextBox) dg.Items[i].FindControl("tb");
					DropDownList ddl = (DropDownList) dg.Items[i].FindControl("ddl");
					if (ddl.SelectedValue != "0") {
						int cid = Parser.ToInt32(tb.Attributes["cid"]);
						sv = new DataSaver("slinkedcolumns", 0, Cmd);
						sv.Add("link", LinkID);
						sv.Add("columnid", cid);
						sv.Add("linkedcolumn", ddl.SelectedValue);
						// Uses the list built on load. Example: IDs "0;colA;colB" with the second
						// remote column selected (index 2) stores colB.
						sv.Add("linkedcolumn_dbname", ddl.Attributes["IDs"].Split(';')[ddl.SelectedIndex]);
						sv.Execute();

						// Expression Builder :
						Saver = ((HfTable) dg.Items[i].FindControl("HfTable2")).Value;
						ExpressionBuilder.Save(LinkID, cid, Saver, Cmd);
						Saver.Dispose();
						Saver = null;
					}
				}

				Cmd.Transaction.Commit();
				ExpressionBuilder.ClearCache(true, Conn);
			}
			catch (Exception ex) {
				// On failure everything written in this call is rolled back before the error is
				// passed to Cmd.ThrowException.
				Cmd.Transaction.Rollback();
				Cmd.ThrowException(ex, Conn);
			}
			Cmd.Dispose();
			Conn.Close();
			Conn.Dispose();
			return true;
		}


		private void btSave_Click(object sender, System.EventArgs e) {
			if (!user.AdministratorRights || Sys.Demo) {
				Client.Close(Response);
			}
			// Save is false only for duplicate mappings, and then the page stays open showing the
			// message.
			if (Save()) {
				Client.RefreshOpener(Response, null);
				Client.RefreshOpener(Response, "main", true);
				Client.Close(Response);
			}
			return;
		}


		private void btSynchronizeForm_Click(object sender, System.EventArgs e) {
			if (!user.AdministratorRights || Sys.Demo) {
				Client.Close(Response);
			}
			if (Save()) {
				DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
				Conn.Open();

				Synchronization Link = new Synchronization(DravaTor.C.QS.Link, Conn);

				// App :
				DataSet dsData;
				// Exports the link's whole app into dsData and deletes the file path AppExport
				// returns at once, keeping only the data set.
				System.IO.File.Delete(AppExport.App(" app = " + Link.FormInfo.AppInfo.ID, false, false, false, new DataTable(), new DataTable(), false, false, false, System.Config.RootPath, user.Language, DravaTor.C.Sys.Language, out dsData, Conn));
				// Adds the column mappings of all links to this server, so the remote side
				// receives the local-to-remote column pairs.
				DataTable dt = Data.Get("SELECT slinkedcolumns.columnid AS columnid, slinkedcolumns.linkedcolumn AS linkedcolumn, slinks.form AS form, slinks.lform AS lform FROM slinkedcolumns INNER JOIN slinks ON slinkedcolumns.link = slinks.id WHERE slinks.lserver = " + Link.LinkedServer, Conn);
				dt.TableName = "slinkedcolumns";
				dsData.Tables.Add(dt);

				Conn.Close();
				Conn.Dispose();

				string Path = System.IO.Path.GetTempFileName();
				// The data set is written as XML with schema to a temp file and zipped, and the
				// zip is streamed to the remote SynchronizeForm with both form ids.
				dsData.WriteXml(Path, XmlWriteMode.WriteSchema);
				ArrayList FileList = new ArrayList();
				FileList.Add(Path);
				string Index = Zip.ZipFiles(FileList, true);

				// WS tells whether the remote call succeeded. Only then is the window closed;
				// otherwise the error stays visible.
				bool WS = false;
				try {
					C.WebServiceAuthentication Auth = new C.WebServiceAuthentication();
					Auth.Password = Link.Password;
					DravaTor.C.WebService rWS = new DravaTor.C.WebService(Link.URL);
					rWS.WebServiceAuthenticationValue = Auth;
					rWS.SynchronizeForm(Files.ReadStream(Index), Link.FormInfo.ID, Link.LinkedForm);
					Client.RefreshOpener(Response, null);
					Client.RefreshOpener(Response, "main", true);
					WS = true;
				}
				catch (Exception ex) {
					DravaTor.C.Client.Error(Page, user.Dictionary[996], ex.Message, lblMessage);
				}

				// The temp XML and zip files are deleted whether or not the remote call succeeded.
				System.IO.File.Delete(Path);
				System.IO.File.Delete(Index);

				Link.Dispose();
				Link = null;
				foreach (DataTable t in dsData.Tables) {
					t.Dispose();
				}
				dsData.Dispose();
				dsData = null;
				if (WS) Client.Close(Response);
			}
			return;
		}


		private void btDelete_Click(object sender, System.EventArgs e) {
			if (!user.AdministratorRights || Sys.Demo) {
				Client.Close(Response);
			}
			DbConnection Conn = new DbConnection(DravaTor.C.Conn.ConnectionString);
			Conn.Open();

			Synchronization Link = new Synchronization(DravaTor.C.QS.Link, Conn);
			MultipleDataSaver sv = new MultipleDataSaver();
			// Links.Delete queues the delete statements into the saver, and they run together on
			// this connection.
			DravaTor.C.Links.Delete(Link.ID, sv);
			sv.Execute(Conn);

			Link.Dispose();
			Link = null;

			// The cache is cleared so conditions of the removed link are no longer used.
			ExpressionBuilder.ClearCache(true, Conn);

			Conn.Close();
			Conn.Dispose();

			Client.RefreshOpener(Response, null);
			Client.Close(Response);
			return;
		}

		#endregion Events
	}
}
