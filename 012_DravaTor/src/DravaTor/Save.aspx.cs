/*
 * Saves one edited grid cell in response to an AJAX request. The id query value names a column and
 * a record as column;record, and value carries the new text with unsafe tags removed. A hidden
 * read-only TextBox column whose stored text is control(name) sends the write to the named column
 * of the same record. Editable columns of the listed control types are written directly. Both
 * paths convert the text by the column's DbType, save the record and start a SynchroThread, and
 * the response flushes s through Html.FlushAjaxContent.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DravaTor;
using DravaTor.C;

namespace DravaTor
{
	public class Save : Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			string s = null;
			if (Request.QueryString["id"] != null && Request.QueryString["value"] != null)
			{
				// For id=12;345 this gives column 12 and record 345, and any other part count
				// skips all saving.
				string[] id = Request.QueryString["id"].ToString().Split(';');
				if (id.Length == 2)
				{
					User user = C.User.Current;
					// Nothing is saved when the current user's ID is 2.
					if (user.ID != 2)
					{
						DbConnection conn = new DbConnection(Conn.ConnectionString);
						conn.Open();
						ColumnInfo columnInfo = new ColumnInfo(Parser.ToInt32(id[0]), true, conn);
						// Redirect case: only a hidden, read-only TextBox column with ID above 1
						// is checked for a control(...) target.
						if (columnInfo.ID > 1 && columnInfo.Type == "TextBox" && columnInfo.ReadOnly && columnInfo.Hidden)
						{
							int iID = Parser.ToInt32(id[1]);
							if (iID != 0)
							{
								DataSaverSynchro dataSaverSynchro = new DataSaverSynchro(columnInfo.FormInfo.ID, iID, user, conn);
								// The loaded record is used only when nID(0) is nonzero.
								if (dataSaverSynchro.nID(0) != 0)
								{
									s = dataSaverSynchro.Get(columnInfo.DbName).ToString();
									if (s.ToLower().StartsWith("control(") && s.EndsWith(")"))
									{
										// Strips the 8-character control( prefix and the closing
										// parenthesis. control(price) has length 14, so
										// Substring(8, 5) gives price, which is then trimmed. The
										// prefix test is case-insensitive.
										string dbName = s.Substring(8, s.Length - 9).Trim();
										if (dataSaverSynchro.Contains(dbName))
										{
											columnInfo = new ColumnInfo(dbName, columnInfo.Form, true, conn);
											if (columnInfo.ID != 0)
											{
												// s now holds the new value, so the response echoes
												// it instead of the stored control(...) text.
												s = Html.RemoveUnsafeTags(Request.QueryString["value"].ToString());
												switch (columnInfo.DbType)
												{
													case "String":
														dataSaverSynchro.Set(dbName, s);
														break;
													case "Integer":
														if (s.Length == 0) dataSaverSynchro.Set(dbName, DBNull.Value); else dataSaverSynchro.Set(dbName, (object) Parser.ToInt32(s));
														break;
													case "Double":
														if (s.Length == 0) dataSaverSynchro.Set(dbName, DBNull.Value); else dataSaverSynchro.Set(dbName, (object) Parser.ToDouble(s));
														break;
													case "Date":
														try {dataSaverSynchro.Set(dbName, (object) Parser.ToDateTime2(s.Trim().Replace(",", ".")) );} catch {}
														break;
												}
												dataSaverSynchro.Save(false, null, null, conn);
												(new SynchroThread("DataGrid/SaveValue", user, conn)).Start();
											}
										}
									}
								}
							}
						}
						else if (columnInfo.ID > 1 && columnInfo.AllowChanges)
						{
							if (columnInfo.Type == "TextBox" || columnInfo.Type == "ComboBox" || columnInfo.Type == "ListBox" || columnInfo.Type == "Radio" || columnInfo.Type == "CheckBox" || columnInfo.Type == "ForeignKey")
							{
								int iID = Parser.ToInt32(id[1]);
								if (iID != 0)
								{
									DataSaverSynchro dataSaverSynchro = new DataSaverSynchro(columnInfo.FormInfo.ID, iID, user, conn);
									if (dataSaverSynchro.nID(0) != 0)
									{
										s = Html.RemoveUnsafeTags(Request.QueryString["value"].ToString());
										switch (columnInfo.DbType)
										{
											case "String":
												dataSaverSynchro.Set(columnInfo.DbName, s);
												break;
											case "Integer":
												// Empty text stores DBNull for numeric columns.
												// DbTypes other than these four set nothing, but the
												// record is still saved.
												if (s.Length == 0) dataSaverSynchro.Set(columnInfo.DbName, DBNull.Value); else dataSaverSynchro.Set(columnInfo.DbName, (object) Parser.ToInt32(s));
												break;
											case "Double":
												if (s.Length == 0) dataSaverSynchro.Set(columnInfo.DbName, DBNull.Value); else dataSaverSynchro.Set(columnInfo.DbName, (object) Parser.ToDouble(s));
												break;
											case "Date":
												// Commas become dots before parsing, so 1,2,2020 is
												// parsed as 1.2.2020. A parse failure is swallowed
												// and leaves the column unchanged.
												try {dataSaverSynchro.Set(columnInfo.DbName, (object) Parser.ToDateTime2(s.Trim().Replace(",", ".")) );} catch {}
												break;
										}
                                        // Foreign keys in edit mode also set pid and pform. Value
                                        // 0 clears both. Otherwise pid is the chosen key and pform
                                        // is the form ID of the column's values query, and if that
                                        // query has ID 0 both are left as they were.
                                        if (columnInfo.Type == "ForeignKey" && columnInfo.EditMode)
                                        {
                                            int p = Parser.ToInt32(s);
                                            if (p == 0)
                                            {
                                                dataSaverSynchro.Set("pid", 0);
                                                dataSaverSynchro.Set("pform", 0);
                                            }
                                            else
                                            {
                                                C.QueryBuilder queryBuilder = new C.QueryBuilder(columnInfo.ValuesQuery, user, conn);
                                                if (queryBuilder.ID != 0)
                                                {
                                                    dataSaverSynchro.Set("pid", p);
                                                    dataSaverSynchro.Set("pform", queryBuilder.FormInfo.ID);
                                                }
                                                queryBuilder.Dispose(); queryBuilder = null;
                                            }
                                        }
										dataSaverSynchro.Save(false, null, null, conn);
										(new SynchroThread("DataGrid/SaveValue", user, conn)).Start();
									}
								}
							}
						}
						conn.Close();
						conn.Dispose();
					}
				}
			}
			// s is null when nothing was read. It is the stored cell text when the cell was read
			// but not written, and the sanitized value after a write.
			Html.FlushAjaxContent(Parser.ToString(s));
		}
	
		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
  	}
}
