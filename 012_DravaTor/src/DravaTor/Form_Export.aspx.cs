/*
 * This administrator page defines an export that maps columns of an external SQL Server or Access
 * table onto the fields of a form. On first load it reads the export record, or starts a new one
 * for the form in the query string. It fills the driver and connection-string choices, then calls
 * Update. Update connects with the chosen driver and lists the external tables. Once a table is
 * chosen, it lists that table's columns in the grid, each with a combo of type-compatible form
 * fields. The bt and bt2 buttons reload the lists, Save rewrites the export and its column
 * mappings in one transaction, and Delete removes the export. FormID and DbName live in Literal
 * controls, so they persist across postbacks through the compressed view state.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using DravaTor.Web;

namespace DravaTor
{
	public class Form_Export : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected Label lblMessage;
		protected HtmlGenericControl lblName;
		protected TextBox tbName;
		protected RequiredFieldValidator rfvName;
		protected Literal lJavaScript;
		protected HtmlGenericControl lblColumns;
		protected HtmlTable Table2;
		protected Literal lTitle;
		protected Table HeaderTable;
		protected Label lblWait;
		protected Button btSave;
		protected HtmlTable ToolbarTable;
		protected Button btDelete;
		protected Label lblHeaderJavaScript;
		protected HtmlInputHidden hfHeader;
		protected DropDownList ddlDriver;
		protected HtmlGenericControl lblTable;
		protected DropDownList ddlTable;
		protected HtmlGenericControl lblDriver;
		protected Literal lTitleText;
		protected Literal lDbName;
		protected Literal lForm;
		protected System.Web.UI.HtmlControls.HtmlGenericControl lblConnectionString;
		protected DataGrid dg;
		protected ImageButton bt;
		protected ImageButton bt2;
		protected Literal lConnectionString;
		protected Literal vsjs;
		protected ValidationSummary vs;
		protected ComboBox cb;

		User user;

		/// <summary>
		/// Reads view state with ViewState.Decompress; it must stay paired with the Compress call
		/// below, since each reads what the other writes.
		/// </summary>
		protected override object LoadPageStateFromPersistenceMedium()
		{
			return DravaTor.Web.ViewState.Decompress(Page);
		}

		protected override void SavePageStateToPersistenceMedium(object viewState)
		{
			DravaTor.Web.ViewState.Compress(Page, viewState);
		}

		/// <summary>
		/// Kept as text in the lForm literal, so the value survives postbacks; Parser.ToInt32
		/// converts it back on each read.
		/// </summary>
		private int FormID
		{
			get
			{
				return Parser.ToInt32(lForm.Text);
			}
			set
			{
				lForm.Text = value.ToString();
			}
		}

		/// <summary>
		/// The chosen external table; an empty string means none is chosen, which hides the column
		/// section and disables Save at the end of Update.
		/// </summary>
		private string DbName
		{
			get
			{
				return lDbName.Text;
			}
			set
			{
				lDbName.Text = value;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!user.AdministratorRights)
			{
				Client.Close(Response);
			}

			if(!Page.IsPostBack)
			{
				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				bt.ToolTip = bt2.ToolTip = user.Dictionary[697];
				if(DomLib.IsGecko || DomLib.IsSafari)
				{
					bt.Style["margin-left"] = "22px";
					cb.DisableImage();
				}

				btSave.Text = user.Dictionary[819];
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait, user);
				btDelete.Text = user.Dictionary[250];
				Client.SetWaitButton(ToolbarTable, 0, btDelete, lblWait, user);

				// ID 0 means no stored export matched QS.Export, so a new export takes its form
				// from the query string.
				Export eo = new Export(QS.Export, Export.Type.ID, user, conn);
				if(eo.ID == 0)
				{
					//new;
					FormID = QS.Form;
					this.DbName = "";
				}
				else
				{
					//edit;
					FormID = eo.FormInfo.ID;
					this.DbName = eo.DbName;
					Client.ActivateDelete(btDelete, user.Dictionary[875], user);
				}

				FormInfo fi = new FormInfo(FormID, conn);
				lTitleText.Text = user.Join(" ", user.Dictionary[230], string.Format(user.Dictionary[375], user.Translate(fi.Name)));

				tbName.Text = eo.Name;

				// Only the values "0" and "2" have branches in Update; any other driver loads no
				// tables.
				ddlDriver.Items.Add(new ListItem("SQL Server", "0"));
				ddlDriver.Items.Add(new ListItem("Access 2000", "2"));
				DravaTor.C.Controls.ddl_SelectValue(ddlDriver, eo.Driver.ToString());

				// Connection-string templates are built from the current database server; the user
				// completes them in the combo box.
				cb.Items.Add("server=" + conn.Server + ";Trusted_Connection=true;database=");
				cb.Items.Add("server=" + conn.Server + ";User ID=; Password=;database=");
				cb.Items.Add("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=C:\\.mdb");
				cb.Value = eo.ConnectionString;
				cb.Width = 400;
				cb.EnableValidator(user.Dictionary[170]);

				DravaTor.C.Controls.ddl_Init(ddlTable);

				Update(conn);

				eo.Dispose();
				eo = null;
				conn.Close();
				conn.Dispose();
			}

			lTitle.Text = C.ViewFields.Title.Html(lTitleText.Text, user);

			DravaTor.C.Controls.Fill(lblName, DravaTor.C.Html.RequiredField(user.Dictionary[602]), tbName);
			DravaTor.C.Controls.Fill(rfvName, user.Dictionary[602]);

			DravaTor.C.Controls.Fill(lblDriver, user.Dictionary[296], ddlDriver);

			DravaTor.C.Controls.Fill(lblConnectionString, user.Dictionary[170], cb);
			lConnectionString.Text = user.Dictionary[171];

			DravaTor.C.Controls.Fill(lblTable, user.Dictionary[233], ddlTable);
			DravaTor.C.Controls.Fill(lblColumns, user.Dictionary[155], (Control)null);

			Validation.Setup(vs, user);

			StringBuilder sb = new StringBuilder();
			Client.JavaScript1(sb);
			sb.Append(Client.Focus(tbName));
			sb.Append("function lo() { docready = true; " + Client.Resize(Table1, false) + " }");
			Client.JavaScript2(sb);
			lJavaScript.Text = sb.ToString();

			DomLib.Setup(Page);
		}

		private void Update(DbConnection conn)
		{
			// Callers may pass an open connection, as Page_Load does, or null, as the button
			// handlers do; only a connection opened here is closed here.
			bool close = conn == null;
			if(close)
			{
				conn = new DbConnection(Conn.ConnectionString);
				conn.Open();
			}

			DataTable tables = new DataTable();
			DataTable columns = new DataTable();

			// With an empty connection string, tables and columns stay empty, so the table list
			// and the grid are cleared.
			if(cb.Value != "")
			{
				try
				{
					int drv = Parser.ToInt32(ddlDriver.SelectedValue);

					if(drv == 0)
					{
						System.Data.SqlClient.SqlConnection conn2 = new System.Data.SqlClient.SqlConnection(cb.Value);
						conn2.Open();

						tables = Conn.Tables(conn2);
						if(this.DbName != "")
						{
							columns = Conn.Columns(this.DbName, conn2);
						}

						conn2.Close();
						conn2.Dispose();
					}
					else if(drv == 2)
					{
						System.Data.OleDb.OleDbConnection conn2 = new System.Data.OleDb.OleDbConnection(cb.Value);
						conn2.Open();

						tables = Conn.Tables(conn2);
						if(this.DbName != "")
						{
							columns = Conn.Columns(this.DbName, conn2);
						}

						conn2.Close();
						conn2.Dispose();
					}
				}
				catch(Exception ex)
				{
					// Connect or query failures are shown in lblMessage, and the method goes on
					// with whatever the two tables already hold.
					Client.Error(Page, ex.Message, lblMessage);
				}
			}

			ddlTable.Items.Clear();
			foreach(DataRow dr in tables.Rows)
			{
				ddlTable.Items.Add(dr[0].ToString());
			}
			DravaTor.C.Controls.ddl_SelectValue(ddlTable, this.DbName);

			// Removing rows while iterating needs the i-- step: with rows "id", "name", removing
			// index 0 shifts "name" to index 0, and without the step it would be skipped.
			for(int i = 0; i < columns.Rows.Count; i++)
			{
				if(columns.Rows[i]["name"].ToString().ToLower() == "id")
				{
					columns.Rows.RemoveAt(i);
					i--;
				}
			}

			dg.DataSource = columns;
			dg.DataBind();

			ExtendedColumnInfo ci = new ExtendedColumnInfo(FormID, true, true, false, false, (string)null, user, conn);

			// Grid items line up by index with columns.Rows because the grid was just bound to
			// that table.
			for(int i = 0; i < dg.Items.Count; i++)
			{
				TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
				tb.Text = columns.Rows[i]["name"].ToString();
				// The tooltip keeps the column's .NET type name; btSave_Click reads it back to
				// store dbtype.
				tb.ToolTip = columns.Rows[i]["type"].ToString();

				ComboBox2 cb2 = (ComboBox2)dg.Items[i].FindControl("cb2");
				cb2.Items.Add(new ListItem("(" + user.Dictionary[668] + ")", "0"));

				string t1 = DbType.GetType(System.Type.GetType(tb.ToolTip));
				if(t1 == "Integer")
				{
					// Integer external columns get an extra "(PID2)" choice with value -3.
					cb2.Items.Add(new ListItem("(PID2)", "-3"));
				}

				for(int j = 0; j < ci.Count; j++)
				{
					string t2 = DbType.GetType(ci.Type(j), ci.Validation(j));
					// A form field is offered when its type matches, or when a String external
					// column can take an Integer field.
					if(t1 == t2 || (t1 == "String" && t2 == "Integer"))
					{
						cb2.Items.Add(new ListItem(ci.Name(j), ci.ID(j).ToString()));
					}
				}

				// The stored mapping for this column name under QS.Export preselects the combo's
				// field and its fixed value.
				ColumnXValue item = Export.Get(QS.Export, tb.Text, conn);
				cb2.FillControl(item.Column.ToString(), item.Value);
			}

			bt2.Visible = (ddlTable.Items.Count > 0);
			// Row 5 of Table2 holds the column grid; both it and Save depend on a table being
			// chosen.
			Table2.Rows[5].Visible = btSave.Enabled = (DbName != "");

			tables.Dispose();
			tables = null;
			columns.Dispose();
			columns = null;

			if(close)
			{
				conn.Close();
				conn.Dispose();
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, 
				new string[] { user.Dictionary[385] }, 
				new HtmlTable[] { Table2 }, 
				(HtmlTable)null);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.bt.Click += new ImageClickEventHandler(this.bt_Click);
			this.bt2.Click += new ImageClickEventHandler(this.bt2_Click);
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void bt_Click(object sender, ImageClickEventArgs e)
		{
			if(!Validation.Validate(Page, vs, vsjs))
			{
				return;
			}

			// Clears the table choice so Update lists the tables for the connection string now
			// entered, with no columns yet.
			DbName = "";
			Update(null);
		}

		private void bt2_Click(object sender, ImageClickEventArgs e)
		{
			if(!Validation.Validate(Page, vs, vsjs))
			{
				return;
			}

			// Takes the chosen table so Update loads its columns into the grid.
			DbName = ddlTable.SelectedValue;
			Update(null);
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if(!Validation.Validate(Page, vs, vsjs))
			{
				return;
			}

			if(!user.AdministratorRights || Sys.Demo)
			{
				Client.Close(Response);
			}

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			DbCommand cmd = new DbCommand(conn);
			cmd.Transaction = conn.BeginTransaction();
			try
			{
				// Execute returns the export's id, which keys the column rows written below.
				DataSaver ds = new DataSaver("sexport", QS.Export, cmd);
				ds.Add("form", FormID);
				ds.Add("name", tbName.Text);
				ds.Add("driver", Parser.ToInt32(ddlDriver.SelectedValue));
				ds.Add("cs", cb.Value);
				ds.Add("dbname", this.DbName);
				int id = ds.Execute();

				// All existing mappings for the export are deleted and then rebuilt from the grid
				// inside the same transaction.
				cmd.CommandText = "DELETE FROM sexportcolumns WHERE export = " + QS.Export;
				cmd.ExecuteNonQuery();

				for(int i = 0; i < dg.Items.Count; i++)
				{
					TextBox tb = (TextBox)dg.Items[i].FindControl("tb");
					ComboBox2 cb2 = (ComboBox2)dg.Items[i].FindControl("cb2");

					int columnid = Parser.ToInt32(cb2.Value_DropDownList);
					string value = cb2.Value_TextBox;
					// Rows with no field chosen and no fixed value are not stored.
					if(columnid != 0 || value != "")
					{
						ds = new DataSaver("sexportcolumns", 0, cmd);
						ds.Add("export", id);
						ds.Add("dbname", tb.Text);
						ds.Add("dbtype", DbType.GetType(System.Type.GetType(tb.ToolTip)));
						ds.Add("columnid", columnid);
						ds.Add("value", value);
						ds.Execute();
					}
				}

				cmd.Transaction.Commit();

				// The cache is cleared only after a successful commit; on failure the exception is
				// passed to ThrowException instead.
				Export.ClearCache(true, conn);
			}
			catch(Exception ex)
			{
				cmd.Transaction.Rollback();
				cmd.ThrowException(ex, conn);
			}

			cmd.Dispose();
			conn.Close();
			conn.Dispose();

			// The opener is refreshed to show the change, and then this window is closed.
			Client.RefreshOpener(Response, null);
			Client.Close(Response);
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			if(!user.AdministratorRights || Sys.Demo)
			{
				Client.Close(Response);
			}

			DbConnection conn = new DbConnection(Conn.ConnectionString);
			conn.Open();

			// Export.Delete queues its statements into mds, and mds.Execute runs them on the
			// connection.
			MultipleDataSaver mds = new MultipleDataSaver();

			Export.Delete(QS.Export, Export.Type.ID, mds, conn);

			mds.Execute(conn);

			Export.ClearCache(true, conn);

			conn.Close();
			conn.Dispose();

			Client.RefreshOpener(Response, null);
			Client.Close(Response);
		}
	}
}
