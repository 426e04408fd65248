/*
 * Edits one e-mail definition, loaded by Sys.QS_ID: four variable/column/value rows, a header, a
 * footer and an ordered column list. Page_Load fills the shared column dropdown on every request
 * and loads the stored values only on the first request. btSave_Click writes the definition and
 * its column list in one transaction. It then passes the resulting id to the opener's tb field and
 * clicks its update control, the hand-off the MailBuilder user control expects. btDelete_Click
 * only clears the opener's field.
 */
using System;
using System.Data.SqlClient;

using DravaTor;
using DravaTor.C;

using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace DravaTor.Script
{
	public class MailBuilder_Page : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlTable Table1;
		protected System.Web.UI.WebControls.Label lblHeaderJavaScript;
		protected System.Web.UI.WebControls.TextBox tbSelectedHeader;
		protected System.Web.UI.WebControls.Table HeaderTable;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hfHeader;
		protected System.Web.UI.WebControls.Label lblSubject;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.WebControls.Label lblTo;
		protected System.Web.UI.WebControls.TextBox tbHeader;
		protected System.Web.UI.WebControls.TextBox tbFooter;
		protected System.Web.UI.WebControls.Label lblCc;
		protected System.Web.UI.WebControls.Label lblFooter;
		protected System.Web.UI.WebControls.Label lblHeader;
		protected System.Web.UI.WebControls.Literal lTitle;
		protected System.Web.UI.WebControls.Label lblWait;
		protected System.Web.UI.WebControls.Button btSave;
		protected System.Web.UI.HtmlControls.HtmlTable ToolbarTable;
		protected System.Web.UI.WebControls.Button btDelete;
		protected System.Web.UI.WebControls.Label lblColumns;
		protected System.Web.UI.HtmlControls.HtmlTable Table2;
		protected System.Web.UI.HtmlControls.HtmlTable Table3;
		protected System.Web.UI.WebControls.Literal s1;
		protected System.Web.UI.WebControls.Literal s2;
		protected System.Web.UI.WebControls.Literal s3;
		protected System.Web.UI.WebControls.Literal s1_;
		protected System.Web.UI.WebControls.Literal s2_;
		protected System.Web.UI.WebControls.DropDownList c;
		protected System.Web.UI.WebControls.Literal s3_;
		protected VariableXColumnXValue vcv1;
		protected VariableXColumnXValue vcv2;
		protected VariableXColumnXValue vcv3;
		protected VariableXColumnXValue vcv4;
		protected System.Web.UI.WebControls.Literal l1;
		protected System.Web.UI.WebControls.Literal l2;
		protected System.Web.UI.WebControls.Literal l3;
		protected System.Web.UI.WebControls.Literal l4;
		protected MultiListBox mlb;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// Non-administrators get a hidden Table1, and the method returns before any database
			// access.
			if(!(Table1.Visible=DravaTor.C.User.Current.Administrator)) return;

			SqlConnection cn=new SqlConnection(Conn.ConnectionString);
			cn.Open();

			// Filled on every request, postbacks included, ahead of the first-load block that
			// passes it to each FillControl call.
			C.ExpressionBuilder.FillVariableXColumn(c, FormInfo.QS, true, cn);

			if(!this.Page.IsPostBack) 
			{
				btSave.Text = Dictionary.Save;
				Client.SetWaitButton(ToolbarTable, 0, btSave, lblWait);

				btDelete.Text = Dictionary.Delete;

				DravaTor.C.MailBuilder m=new DravaTor.C.MailBuilder(DravaTor.C.Sys.QS_ID, cn);

				// Delete is activated only for an existing definition; a new one has ID 0.
				if(m.ID!=0) Client.ActivateDelete(btDelete, Dictionary.Get("e-mail", "e-mail", "e-Mail", "e-mail"));

				vcv1.Width=vcv2.Width=vcv3.Width=vcv4.Width=210;

				vcv1.FillControl(m.Var1, m.Col1, m.Value1, c, l1);
				l1.Text=Client.JavaScript(l1.Text);
				vcv2.FillControl(m.Var2, m.Col2, m.Value2, c, l2);
				l2.Text=Client.JavaScript(l2.Text);
				vcv3.FillControl(m.Var3, m.Col3, m.Value3, c, l3);
				l3.Text=Client.JavaScript(l3.Text);
				vcv4.FillControl(m.Var4, m.Col4, m.Value4, c, l4);
				// Only the fourth row's value is limited to 255 characters.
				vcv4.MaxLength=255;
				l4.Text=Client.JavaScript(l4.Text);

				tbHeader.Text=m.Header;
				// The available list gains internal-ID and spacer entries, and the selection is
				// read from the "columnid" field of the stored mail columns.
				mlb.Available=ColumnInfo2.Get(FormInfo.QS, true, true, true, cn);
				mlb.InsertInternalIDToAvailable();
				mlb.InsertSpaceToAvailable();
				mlb.Selected=Parser.ToArray(ColumnInfo2.MailColumns(m.ID, cn), "columnid");
				mlb.TitleAvailable = Dictionary.Get("Dostupné položky", "Available items", "Auswahl", "Articles accessibles");
				mlb.TitleSelected = Dictionary.Get("Zvolené položky", "Selected items", "Ausgewählte Felder", "Articles sélectionnés");
				tbFooter.Text=m.Footer;
			}

			// Captions are set on every request, outside the first-load block.
			lTitle.Text=DravaTor.C.ViewFields.Title.Html("e-Mail", C.User.Current);
			lblFrom.Text = Dictionary.From;
			lblTo.Text = Dictionary.Get("Komu", "To", "An", "A");
			lblCc.Text = Dictionary.Get("Kopie", "Cc", "Cc", "Cc");
			lblSubject.Text = Dictionary.Get("Předmět", "Subject", "Betreff", "Objet");
			lblHeader.Text = Dictionary.Get("Záhlaví zprávy", "Message header", "Nachricht Kopfzeile", "En-t&ecirc;te du message");
			lblColumns.Text = Dictionary.Columns;
			lblFooter.Text = Dictionary.Get("Zápatí zprávy", "Message footer", "Nachricht Fußzeile", "Le bas de message");

			C.Columns.Space.RegisterHTML(s1, s2, s3);
			C.Columns.Space.RegisterHTML(s1_, s2_, s3_);
			
			cn.Close();
			cn.Dispose();
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);

			DravaTor.C.HeaderTable.Init(Table1, HeaderTable, hfHeader, lblHeaderJavaScript, new string[]{Dictionary.General, Dictionary.Get("Obsah", "Body", "Inhalt", "Contenu")}, new HtmlTable[]{Table2, Table3}, null);
		}
		private void InitializeComponent()
		{
			this.btSave.Click += new System.EventHandler(this.btSave_Click);
			this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btSave_Click(object sender, System.EventArgs e)
		{
			if(Sys.WebDemo) {Client.CloseWindow(); return;}

			// Starts from the query id; DataSaver returns the id that is used for the column rows
			// and compared with Sys.QS_ID after the commit.
			int id=Sys.QS_ID;

			SqlConnection cn=new SqlConnection(Conn.ConnectionString);
			cn.Open();
			// The definition row and its column rows are written under one transaction, so a
			// failure leaves neither changed.
			SqlTransaction tr=cn.BeginTransaction();
			SqlCommand cm=new SqlCommand();
			cm.Connection=cn;
			cm.Transaction=tr;
			try
			{
				DataSaver d=new DataSaver("semailbuilder", id, cm);
				d.Add("var1", vcv1.Variable);
				d.Add("col1", vcv1.Column);
				d.Add("value1", vcv1.Value);
				d.Add("var2", vcv2.Variable);
				d.Add("col2", vcv2.Column);
				d.Add("value2", vcv2.Value);
				d.Add("var3", vcv3.Variable);
				d.Add("col3", vcv3.Column);
				d.Add("value3", vcv3.Value);
				d.Add("var4", vcv4.Variable);
				d.Add("col4", vcv4.Column);
				d.Add("value4", vcv4.Value);
				d.Add("header", tbHeader.Text);
				d.Add("footer", tbFooter.Text);
				id=d.Execute();

				// The column list is replaced wholesale: old rows for this id are deleted and the
				// current selection is reinserted.
				cm.CommandText="DELETE FROM [semailcolumns] WHERE [email] = " + id;
				cm.ExecuteNonQuery();

				string[] cls=mlb.Selected;

				for(int j=0; j<cls.Length; j++)
				{
					// sortid is the 1-based selection order, so the first selected column gets 1;
					// the single command is reused, hence the parameter reset.
					cm.CommandText="INSERT INTO [semailcolumns] ([email], [sortid], [column]) VALUES (" + id + ", " + (j+1) + ", @column)";
					cm.Parameters.Clear();
					cm.Parameters.AddWithValue("@column", cls[j]);
					cm.ExecuteNonQuery();
				}
				
				tr.Commit();
			}
			catch(Exception er)
			{
				// On any failure the transaction is rolled back and the command and connection are
				// released before the exception is rethrown.
				tr.Rollback();
				cm.Dispose();
				cn.Close();
				cn.Dispose();
				throw er;
			}
			cm.Dispose();
			cn.Close();
			cn.Dispose();

			// The opener is updated only when the popup was opened with a tb target and the id
			// changed. For example, if it was opened with id 0 and saved as 57, the field receives
			// '57' and the update control is clicked.
			if(Request.QueryString["tb"]!=null && id!=Sys.QS_ID) Client.JavaScript_Void("try { opener.document.forms[0]['" + JsString(Request.QueryString["tb"]) + "'].value = '" + id + "'; opener.document.all['" + JsString(Request.QueryString["update"]) + "'].click(); } catch (e) {}");

			Client.CloseWindow();
		}

		private void btDelete_Click(object sender, System.EventArgs e)
		{
			// No SQL runs here. The opener's field is set to '0', which makes the MailBuilder
			// control show its new-e-mail caption after its update postback; without a tb target
			// the click does nothing.
			if(Request.QueryString["tb"]!=null)
			{
				Client.JavaScript_Void("try { opener.document.forms[0]['" + JsString(Request.QueryString["tb"]) + "'].value = '0'; opener.document.all['" + JsString(Request.QueryString["update"]) + "'].click(); } catch (e) {}");
				Client.CloseWindow();
			}
		}

		private static string JsString(string s)
		{
			if(s==null) return "";
			System.Text.StringBuilder sb=new System.Text.StringBuilder(s.Length);
			foreach(char ch in s)
			{
				if(ch=='\\' || ch=='\'' || ch=='"' || ch<' ' || ch=='<' || ch=='>' || ch=='&' || ch=='\u2028' || ch=='\u2029') sb.Append("\\u" + ((int)ch).ToString("x4"));
				else sb.Append(ch);
			}
			return sb.ToString();
		}
	}
}
