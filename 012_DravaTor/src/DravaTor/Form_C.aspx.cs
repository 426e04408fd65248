/*
 * For an administrator whose query string names a form, this builds a C# snippet as plain text and
 * sends it as a downloadable file. The snippet saves a row into the form's table twice inside a
 * transaction: once with every field null, and once with each value also passed through an
 * Email.Table. It then saves an activity and commits, or rolls back on error. A commented table
 * follows, listing each field's label, column name, maximum length and help text. The user must be
 * set in OnInit, which runs before Page_Load reads it.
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
using DravaTor.Email;

namespace DravaTor
{
	public class Form_C : System.Web.UI.Page
	{
		/// <summary>
		/// Set from User.Current in OnInit; Page_Load reads its rights and dictionary, so it must
		/// be assigned before Load fires.
		/// </summary>
		User user;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// If the user is not an administrator or no form id is given, nothing is written and
			// the page renders its own markup instead of the file.
			if(user.AdministratorRights && QS.Form != 0)
			{
				StringBuilder sb = new StringBuilder();

				DbConnection conn = new DbConnection(Conn.ConnectionString);
				conn.Open();

				// The form's table name (fi.DbName) is copied as a literal into both generated
				// DataSaver constructors.
				FormInfo fi = new FormInfo(QS.Form, conn);

				sb.Append("// Open connection" + Environment.NewLine);
				sb.Append("DravaTor.DbConnection conn = new DravaTor.DbConnection();" + Environment.NewLine);
				sb.Append("conn.Open();" + Environment.NewLine);
				sb.Append(Environment.NewLine);

				sb.Append("DravaTor.DbCommand cmd = new DravaTor.DbCommand(conn);" + Environment.NewLine);
				sb.Append("cmd.Transaction = conn.BeginTransaction();" + Environment.NewLine);
				sb.Append("try" + Environment.NewLine);
				sb.Append("{" + Environment.NewLine);
				sb.Append("\tDravaTor.DataSaver ds = new DravaTor.DataSaver(\"" + fi.DbName + "\", 0, cmd);" + Environment.NewLine);
				sb.Append("\tds.Add(\"pform\", 0);" + Environment.NewLine);
				sb.Append("\tds.Add(\"pid\", 0);" + Environment.NewLine);

				// One column list drives all three loops, so index i names the same field in the
				// DbName, Name, Type, Validation, MaxLength and HelpText calls.
				ExtendedColumnInfo ci = new ExtendedColumnInfo(fi.ID, true, true, false, false, (string)null, user, conn);
				for(int i = 0; i < ci.Count; i++)
				{
					sb.Append("\tds.Add(\"" + ci.DbName(i) + "\", null);" + Environment.NewLine);
				}

				sb.Append("\tds.Execute();" + Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append("\tDravaTor.Email.Table table = new DravaTor.Email.Table();" + Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append("\tds = new DravaTor.DataSaver(\"" + fi.DbName + "\", 0, cmd);" + Environment.NewLine);
				sb.Append("\tds.Add(\"pform\", 0);" + Environment.NewLine);
				sb.Append("\tds.Add(\"pid\", 0);" + Environment.NewLine);

				for(int i = 0; i < ci.Count; i++)
				{
					// The generated value expression is whatever table.AddRow returns, so the
					// saved row and the table text given to SaveActivity are built in one pass.
					sb.Append("\tds.Add(\"" + ci.DbName(i) + "\", table.AddRow(\"" + ci.Name(i) + "\", null));" + Environment.NewLine);
				}

				sb.Append("\tds.Execute();" + Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append("\tDravaTor.Web.Customer.SaveActivity(table.Text(), \"from@sender.example\", \"to@recipient.example\", \"copy@recipient.example\", \"Subject\", table, cmd);" + Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append("\tcmd.Transaction.Commit();" + Environment.NewLine);
				sb.Append("}" + Environment.NewLine);
				sb.Append("catch (Exception ex)" + Environment.NewLine);
				sb.Append("{" + Environment.NewLine);
				sb.Append("\tcmd.Transaction.Rollback();" + Environment.NewLine);
				sb.Append("}" + Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append("cmd.Dispose();" + Environment.NewLine);
				sb.Append(Environment.NewLine);
				sb.Append("// Close connection" + Environment.NewLine);
				sb.Append("conn.Close();" + Environment.NewLine);
				sb.Append("conn.Dispose();" + Environment.NewLine);
				sb.Append(Environment.NewLine);

				// The reference table is wrapped in a block comment, so pasting the whole download
				// into C# source does not break compilation.
				sb.Append("/*" + Environment.NewLine + Environment.NewLine);
				DataTable dt = new DataTable();
				dt.Columns.Add(user.Dictionary[602]);
				dt.Columns.Add(user.Dictionary[435]);
				// This column is typed int, so rows that get no length keep DBNull and show blank.
				dt.Columns.Add(user.Dictionary[559], typeof(int));
				dt.Columns.Add(user.Dictionary[409]);
				for(int i = 0; i < ci.Count; i++)
				{
					DataRow row = dt.NewRow();
					row[0] = ci.Name(i);
					row[1] = ci.DbName(i);
					// A length is given only for fields that map to String and are not multi-line;
					// for example, a TextBox field shows its MaxLength, while a TextArea field
					// leaves the cell empty.
					if(DbType.GetType(ci.Type(i), ci.Validation(i)) == "String" && ci.Type(i) != "TextArea" && ci.Type(i) != "RichTextBox")
					{
						row[2] = ci.MaxLength(i);
					}
					// Multi-line help text is flattened with "; " so each field stays on a single
					// row of the text table.
					row[3] = ci.HelpText(i).Replace(Environment.NewLine, "; ");
					dt.Rows.Add(row);
				}
				sb.Append(user.FormatDataTableText(dt, true, true));
				sb.Append(Environment.NewLine + "*/" + Environment.NewLine);
				dt.Dispose();
				dt = null;

				// Closed before writing because Response.End stops the request, and no code after
				// it would run.
				conn.Close();
				conn.Dispose();

				string fn = "DataSaver.txt";
				Response.Clear();
				// The attachment header makes the browser save the text rather than display it.
				Response.AppendHeader("Content-Disposition", "attachment; filename=" + C.Attachment.DownloadFileName(DbName.FileName(fn)));
				Response.ContentType = C.Attachment.ContentType(fn);
				Response.Write(sb.ToString());
				Response.End();
			}
		}

		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);

			user = DravaTor.C.User.Current;
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
