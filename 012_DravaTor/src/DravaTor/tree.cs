/*
 * Renders a set of parent/child data rows as nested HTML tables: an indented vertical list when
 * alignment is 0, otherwise a horizontal chart with connector lines. The public Get indexes the
 * view by id and by pid and collects the ancestors of the selected row and of any search hits. It
 * then calls the private Get recursively, starting from the pid 0 rows. Each level builds its
 * children's HTML before writing the node itself through GetNode. The selected id, its text and
 * whether it is a leaf are kept in fields during rendering and read back through the properties
 * afterwards.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Text;
using DravaTor;
using DravaTor.C.Moduls;

namespace DravaTor
{
	namespace C
	{
		internal class Tree
		{
			QueryBuilder qb;
			DataView view;
			/// <summary>
			/// hash maps an id to its row, and hash2 maps a pid to the list of its child rows; both
			/// are rebuilt on each Get.
			/// </summary>
			Hashtable hash;
			Hashtable hash2;
			Hashtable search;
			ArrayList DetailColumns;
			bool dragdrop;
			bool finalnode;
			bool denyopen;
			bool newrecord;
			bool vertical;
			/// <summary>
			/// Ids whose children have already been rendered. A repeated id is drawn without its
			/// branch, which also ends recursion on circular pid chains.
			/// </summary>
			ArrayList ids = new ArrayList();
			/// <summary>
			/// Ancestors of the selected row and of the search hits, filled by SearchParents; for
			/// types 1 and 3, only these ids get their branches built.
			/// </summary>
			ArrayList parents = new ArrayList();
			string id_dbname;
			string clientID;
			string adminColor;
			string footercolor;
			int margin;
			/// <summary>
			/// selectedID is the requested id. selectedID2 takes that value only if the row is
			/// actually rendered; otherwise it stays 0.
			/// </summary>
			int selectedID;
			int selectedID2;
			int alignment;
			Color color;
			bool showDetailsForSelectedItem;
			bool unroll;
			bool expandall;
			/// <summary>
			/// True while the selected row's subtree is being built, so that with unroll on, its
			/// descendants open too.
			/// </summary>
			bool underactivenode;
			bool showdetails;
			bool showdetailsintree;
			bool showtooltip;
			User user;
			DbConnection conn;

			public int SelectedID
			{
				get
				{
					return selectedID2;
				}
			}

			public bool ShowDetailsForSelectedItem
			{
				get
				{
					return showDetailsForSelectedItem;
				}
			}

			public bool FinalNode
			{
				get
				{
					return finalnode;
				}
			}

			/// <summary>
			/// Adds the ancestors of the row id (by pid, up to the top) to parents, so Get opens
			/// the branches down to it.
			/// </summary>
			internal static void SearchParents(int id, Hashtable hash, ArrayList parents)
			{
				DataRow row = (DataRow)hash[id];
				while (row != null)
				{
					int pid = Parser.ToInt32(row["pid"]);
					// Stopping at pid 0 ends the walk at a root. Stopping at a pid that is already
					// listed keeps shared ancestors from being added twice and ends circular
					// chains.
					if (pid == 0 || parents.Contains(pid)) break;
					parents.Add(pid);
					row = (DataRow)hash[pid];
				}
			}

			string selectedtext = "";
			public string SelectedText
			{
				get
				{
					return selectedtext;
				}
			}

			public Tree(QueryBuilder qb, DataView view, string clientID, bool dragdrop, bool denyopen, bool newrecord, int alignment, bool showdetails, bool showdetailsintree, bool showtooltip, bool expandall, C.Moduls.CSS css, ArrayList DetailColumns, User user, DbConnection conn)
			{
				this.qb = qb;
				this.view = view;
				this.id_dbname = ColumnInfo.GetAlias_ID(qb.ColumnInfo.DbName2(qb, false));
				this.clientID = clientID;
				this.dragdrop = dragdrop;
				this.denyopen = denyopen;
				this.newrecord = newrecord;
				this.alignment = alignment;
				// Any nonzero alignment gives the horizontal layout; the value is also the suffix
				// of the timg CSS class.
				this.vertical = alignment == 0;
				this.showdetails = showdetails;
				this.showdetailsintree = showdetailsintree;
				this.showtooltip = showtooltip;
				this.expandall = expandall;
				this.DetailColumns = DetailColumns;
				this.user = user;
				this.conn = conn;

				// Indent of each child level in pixels, widened for each optional icon: 13 + 12
				// for the New icon + 16 for the glass (13px plus 3px margin) gives 41 when both
				// are shown. In the horizontal layout it stays 0.
				if (vertical)
				{
					margin = 13;
					if (newrecord) margin += 12;
					if (!denyopen) margin += 16;
				}

				adminColor = Parser.ToString(Parser.ToColor(css.Menu_AdminText_Color));
				footercolor = Parser.ToString(Parser.ToColor(CSS.FooterColor(conn)));
			}

			public string Get(int selectedID, bool unroll, int type, DataView search, string onclick, StringBuilder trobjects)
			{
				this.selectedID = selectedID;
				this.unroll = unroll;
				// Reset before rendering so that the properties reflect only this call.
				selectedID2 = 0;
				showDetailsForSelectedItem = false;

				bool openTree = false;
				hash = Data.Hashtable(view);
				hash2 = Data.Hashtable(view, "pid", true);
				this.search = Data.Hashtable(search);

				// Ancestors of the selected row and of each search hit are gathered before
				// rendering, so those branches get built and opened.
				SearchParents(selectedID, hash, parents);
				int i;
				if (search != null)
				{
					for (i = 0; i < search.Count; i++)
					{
						SearchParents((int)search[i]["id"], hash, parents);
					}
				}
				// Rows with pid 0 are the roots; if there are none, a dictionary text is returned
				// in place of a tree.
				ArrayList rows = Data.ArrayList(hash2, 0);
				if (rows == null)
				{
					return Html.InNobr(user.Dictionary[661]); // empty
				}

				// Unless the sort is on an Integer column with an ID above 1, and for types other
				// than 2 and 3, rows with children move ahead of leaves while keeping their
				// relative order. tsi is the row index for parents and the index + 100000 for
				// leaves. For example, three rows where only the second has children get 100000,
				// 1, 100002 and sort as second, first, third.
				if (qb.SortColumnInfo.ID <= 1 || qb.SortColumnInfo.DbType != "Integer")
				{
					if (type != 2 && type != 3)
					{
						view.Table.Columns.Add("tsi", typeof(int));
						bool found = false;
						bool notfound = false;

						for (int i2 = 0; i2 < view.Count; i2++)
						{
							if (Data.ArrayList(hash2, view[i2]["id"]) != null)
							{
								view[i2]["tsi"] = i2;
								found = true;
							}
							else
							{
								view[i2]["tsi"] = i2 + 100000;
								notfound = true;
							}
						}

						// Resorting and rebuilding hash2 is done only when both kinds of row
						// exist. The roots in rows were taken before this step, so only the child
						// lists follow the new order.
						if (found)
						{
							if (notfound)
							{
								view.Sort = "tsi";
								hash2 = Data.Hashtable(view, "pid", true);
							}
						}
					}
				}

				// The recursion starts with the unroll argument false; inside it, the field
				// this.unroll decides which branches open.
				return Get(rows, true, ref openTree, type, false, onclick, System.Config.Dots2Root, trobjects);
			}

			/// <summary>
			/// Renders one level and returns its HTML; openTree tells the caller whether this level
			/// must be visible.
			/// </summary>
			string Get(ArrayList rows, bool top, ref bool openTree, int type, bool unroll, string onclick, string root, StringBuilder trobjects)
			{
				StringBuilder sb = new StringBuilder();
				string cellWidth = null;

				if (!vertical)
				{
					sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\" border=\"0\" width=\"100%\" style=\"margin-top:4px\"><tr>");
					// Each cell gets an equal share of the width; for example, 3 rows give 33%.
					double d = Math.Round(100.0 / rows.Count);
					cellWidth = d.ToString() + "%";
				}

				openTree = false;
				for (int i = 0; i < rows.Count; i++)
				{
					if (!vertical)
					{
						sb.Append("<td align=\"center\" valign=\"top\" width=\"");
						sb.Append(cellWidth);
						sb.Append("\">");

						// Below the top level, 1x1 images with borders draw the connector from the
						// parent. A single child gets a centre vertical line only, the first child
						// a corner going right, the last a corner going left, and middle children
						// a line across the top with a centre line.
						if (!top)
						{
							sb.Append("<div style=\"width:100%;");

							string c = "#333333";
							if (i == 0 && rows.Count == 1)
							{
								sb.Append("text-align:left\"><img src=");
								sb.Append(root);
								sb.Append("Images/1x1.gif width=50% height=10 style=\"margin-bottom:4px;border-right:");
								sb.Append(c);
								sb.Append(" 1px solid;\">");
							}
							else if (i == 0 && rows.Count > 1)
							{
								sb.Append("text-align:right\"><img src=");
								sb.Append(root);
								sb.Append("Images/1x1.gif width=50% height=10 style=\"margin-bottom:4px;border-top:");
								sb.Append(c);
								sb.Append(" 1px solid;border-left:");
								sb.Append(c);
								sb.Append(" 1px solid;\">");
							}
							else if (i == rows.Count - 1)
							{
								sb.Append("text-align:left\"><img src=");
								sb.Append(root);
								sb.Append("Images/1x1.gif width=50% height=10 style=\"margin-bottom:4px;border-top:");
								sb.Append(c);
								sb.Append(" 1px solid;border-right:");
								sb.Append(c);
								sb.Append(" 1px solid;\">");
							}
							else
							{
								sb.Append("\">");
								sb.Append("<nobr>");

								sb.Append("<img src=");
								sb.Append(root);
								sb.Append("Images/1x1.gif width=50% height=10 style=\"margin-bottom:4px;border-top:");
								sb.Append(c);
								sb.Append(" 1px solid;border-right:");
								sb.Append(c);
								sb.Append(" 1px solid;\"><img src=");
								sb.Append(root);
								sb.Append("Images/1x1.gif width=50% height=10 style=\"margin-bottom:4px;border-top:");
								sb.Append(c);
								sb.Append(" 1px solid;\">");

								sb.Append("</nobr>");
							}
							sb.Append("</div>");
						}
					}

					DataRow row = (DataRow)rows[i];
					int id = (int)row["id"];
					bool openChildren = false;

					if (id == selectedID)
					{
						underactivenode = true;
					}

					// A row opens its branch when unroll was requested and either nothing is
					// selected or the row lies inside the selected subtree, or when everything is
					// expanded.
					if (this.unroll && (selectedID == 0 || underactivenode) || expandall)
					{
						unroll = true;
					}

					// A direct child of the selected row forces its level to be visible.
					if (!top)
					{
						if (Parser.ToInt32(row["pid"]) == selectedID)
						{
							openTree = true;
						}
					}

					ArrayList children = Data.ArrayList(hash2, id);
					// The selected row records itself: it counts as a leaf if it has no children,
					// and details are shown for leaves or for any type other than 0 and 2.
					if (id == selectedID)
					{
						selectedID2 = selectedID;
						finalnode = children == null;
						showDetailsForSelectedItem = children == null || type != 0 && type != 2;
						openTree = true;
						if (this.unroll || expandall)
						{
							unroll = true;
						}
					}

					if (unroll || Data.DataRow(search, id) != null)
					{
						openTree = true;
					}

					string children_html = "";
					// Children are built when unroll is on, for types other than 1 and 3, or when
					// the row is an ancestor of the selection or of a search hit.
					if (children != null && !ids.Contains(id))
					{
						if (unroll || (type != 1 && type != 3 || parents.Contains(id)))
						{
							ids.Add(id);
							children_html = Get(children, false, ref openChildren, type, unroll, onclick, root, trobjects);
							if (openChildren)
							{
								openTree = true;
							}
						}
					}

					// dir 0 marks a leaf, 2 a branch whose children asked to be open, and 1 a
					// closed branch. The node is written after its children's HTML is built, so
					// trobjects lists descendants before their parent.
					GetNode(sb, children == null ? 0 : openChildren ? 2 : 1, row, top, id == selectedID, type, unroll, onclick, root, trobjects);
					sb.Append(children_html);

					if (id == selectedID)
					{
						underactivenode = false;
					}
					// Cleared so that the next sibling starts from the checks at the top of the
					// loop.
					unroll = false;

					if (!vertical)
					{
						sb.Append("</td>");
					}
				}

				if (!vertical)
				{
					sb.Append("</tr></table>");
				}

				if (top)
				{
					return sb.ToString();
				}
				else
				{
					// Levels below the top are wrapped in a table marked node=true, indented by
					// margin and hidden unless something in them is open.
					return "<table cellSpacing=\"0\" cellPadding=\"0\" node=\"true\" style=\"margin-left:" + margin + "px;" + (openTree || unroll ? "" : "display:none") + "\"><tr><td>" + sb.ToString() + "</td></tr></table>";
				}
			}

			void GetNode(StringBuilder sb, int dir, DataRow row, bool top, bool sel, int type, bool unroll, string onclick, string root, StringBuilder trobjects)
			{
				sb.Append("<table cellSpacing=\"0\" cellPadding=\"0\"");
				// The row click handler is left off only when everything is expanded and details
				// are not shown; the same test guards the Go2 handler below.
				if (showdetails || !expandall)
				{
					sb.Append(" onclick=\"tr_Click(this, event);");
					sb.Append(onclick);
					sb.Append("\"");
				}
				if (!vertical)
				{
					sb.Append(" style=\"margin:0px 1px 0px 1px\"");
				}

				Details nd;
				if (showtooltip)
				{
					// The detail columns are rendered for the hover tooltip; a row with no detail
					// text gets no tooltip.
					nd = new Details(qb, row, null, DetailColumns, false, false, true, null, user, conn);
					if (nd.Text.Length != 0)
					{
						sb.Append(" onmouseover=\"");
						sb.Append(ToolTip.OnMouseOver_Detail(user.Dictionary[283], nd.Text));
						sb.Append("\"");
					}
				}
				sb.Append("><tr><td class=timg");
				sb.Append(alignment);
				sb.Append(" vAlign=\"top\"><nobr><img width=\"11\" height=\"11\" align=\"top\" src=\"");
				sb.Append(root);
				sb.Append("Images/");
				// Leaves show Single; branches show Plus when closed and not unrolled, otherwise
				// Minus.
				if (dir == 0) sb.Append("Single"); else if (dir == 1 && !unroll) sb.Append("Plus"); else sb.Append("Minus");
				sb.Append(".gif\">");

				if (newrecord)
				{
					sb.Append("<a href=\"javascript:\" onclick=\"return ");
					sb.Append(clientID);
					sb.Append("_New(");
					sb.Append(row["id"]);
					sb.Append(", event);\" title=\"");
					sb.Append(user.Join("", user.Dictionary[623], "..."));
					sb.Append("\"><img src=\"");
					sb.Append(root);
					sb.Append("Images/Tree/New.gif\" width=\"12\" height=\"12\" border=\"0\"></a>");
				}
				if (!denyopen)
				{
					sb.Append("<a href=\"javascript:\" onclick=\"return ");
					sb.Append(clientID);
					sb.Append("_Go(");
					sb.Append(row["id"]);
					sb.Append(", ");
					sb.Append(Parser.ToInt32(row["pid"]));
					sb.Append(", event);\" title=\"" + string.Format(user.Dictionary[1074], row["id"]) + "\" style=\"margin-left:3px\"><img src=\"");
					sb.Append(root);
					sb.Append("Images/Glass.gif\" width=\"13\" height=\"12\" border=\"0\" onmouseover=\"glov(this);\" onmouseout=\"glou(this);\"></a>");
				}
				// When the color column is not used to color the text, the color is drawn as a
				// small swatch instead.
				if (qb.ColorColumnInfo.Alias != null && !qb.ColorText)
				{
					sb.Append("<img src=\"");
					sb.Append(root);
					sb.Append("Images/1x1.gif\" width=\"14\" height=\"9\" border=\"0\" align=\"top\" style=\"margin-left:2px;margin-right:1px;border:#848A94 1px solid;background-color:");
					sb.Append(Parser.ToString(Parser.ToColor(row[qb.ColorColumnInfo.Alias])));
					sb.Append("\">");
				}

				// Each node adds el('clientID_id') to a comma-separated list, matching the id of
				// the label cell written below.
				if (trobjects.Length != 0) trobjects.Append(", ");
				trobjects.Append("el('");
				trobjects.Append(clientID);
				trobjects.Append("_");
				trobjects.Append(row["id"]);
				trobjects.Append("')");

				sb.Append("</nobr></td>");
				if (!vertical) sb.Append("</tr><tr>");
				sb.Append("<td id=");
				sb.Append(clientID);
				sb.Append("_");
				sb.Append(row["id"]);

				if (!vertical)
				{
					sb.Append(" align=\"center\"");
				}

				// Style priority: search hits are bold red. Without a color column, leaves use the
				// admin text color. With ColorText, the row color tints the text unless it is
				// transparent.
				if (Data.DataRow(search, row["id"]) != null)
				{
					sb.Append(" style=\"font-weight: bold; color: #FF8080;\"");
				}
				else if (qb.ColorColumnInfo.Alias == null)
				{
					if (dir == 0)
					{
						sb.Append(" style=\"color: ");
						sb.Append(adminColor);
						sb.Append(";\"");
					}
				}
				else if (qb.ColorText)
				{
					color = Parser.ToColor(row[qb.ColorColumnInfo.Alias]);
					if (color != Color.Transparent)
					{
						sb.Append(" style=\"color: ");
						sb.Append(Parser.ToString(color));
						sb.Append(";\"");
					}
				}

				string s = row[qb.ColumnInfo.Alias].ToString();
				bool plainText = false;
				// Text box values are HTML-encoded, except read-only hidden values of the form
				// ngef2(...) or ngefx2(...). These are rewritten with the row id appended and then
				// evaluated, and the result is output unencoded; for example, ngef2(a) for id 5
				// becomes ngef(a, 5).
				if (qb.ColumnInfo.Type == "TextBox" || qb.ColumnInfo.Type == "TextArea")
				{
					plainText = true;
					if (qb.ColumnInfo.ReadOnly && qb.ColumnInfo.Hidden)
					{
						if (s.StartsWith("ngef2(") && s.EndsWith(")"))
						{
							s = "ngef(" + s.Substring(6, s.Length - 7) + ", " + Parser.ToInt32(row[id_dbname]) + ")";
							StringAnalyzer.Eval(ref s, null, null, null, null, null, false, false, user, conn);
							plainText = false;
						}
						else if (s.StartsWith("ngefx2(") && s.EndsWith(")"))
						{
							s = "ngefx(" + s.Substring(7, s.Length - 8) + ", " + Parser.ToInt32(row[id_dbname]) + ")";
							StringAnalyzer.Eval(ref s, null, null, null, null, null, false, false, user, conn);
							plainText = false;
						}
					}
				}
	
				if (sel)
				{
					// The selected label is captured before any HTML encoding.
					selectedtext = s;
				}

				if (plainText)
				{
					s = HttpUtility.HtmlEncode(s);
				}

				sb.Append(" class=");
				sb.Append(sel ? "sti" : "ti");
				sb.Append(" onmouseover=\"miov(this);\" onmouseout=\"miou(this");
				// The footer color is passed to miou only when it differs from #f1f1f1.
				if (footercolor != "#f1f1f1")
				{
					sb.Append(", '");
					sb.Append(footercolor);
					sb.Append("'");
				}
				sb.Append(");\" onmousedown=\"mido(this, event);");
				// With drag and drop, mouse down also calls tr_Down and mouse up calls miup.
				if (dragdrop)
				{
					sb.Append(" tr_Down(this, event);\" onmouseup=\"miup(this);");
				}
				sb.Append("\"");
				if (type == 1 || type == 3)
				{
					if (showdetails || !expandall)
					{
						sb.Append(" onclick=\"return ");
						sb.Append(clientID);
						sb.Append("_Go2(");
						sb.Append(row["id"]);
						sb.Append(", event);\"");
					}
				}
				sb.Append(">");

				// The label is bold only when detail columns follow it.
				if (showdetailsintree && DetailColumns.Count != 0)
				{
					sb.Append("<b>");
					sb.Append(s);
					sb.Append("</b>");
				}
				else
				{
					sb.Append(s);
				}

				if (showdetailsintree)
				{
					foreach (DataRow row2 in DetailColumns)
					{
						// A detail entry with columnid 2 acts as a line break in the horizontal
						// layout and adds nothing in the vertical one.
						if ((int)row2["columnid"] == 2)
						{
							if (!vertical) sb.Append("<br>&nbsp;");
						}
						else
						{
							s = Parser2.FormatValue(Parser2.ValueStyle.Detail, qb, row, row2, user, conn);
							// Empty values and the empty span placeholder are skipped. In the
							// vertical layout, values follow the label after commas. In the
							// horizontal layout, each value goes on its own line: attachments
							// bare, others as name: value, with name2 shown and name as its hover
							// title.
							if (s.Length != 0 && s != "<span id=0></span>")
							{
								if (vertical)
								{
									sb.Append(", ");
									sb.Append(s);
								}
								else
								{
									sb.Append("<br>");
									if (NgType.IsAttachment(row2["type"].ToString()))
									{
										sb.Append(s);
									}
									else
									{
										if (row2["name2"].ToString().Length != 0)
										{
											sb.Append(user.Join(": ", "<span title=\"" + row2["name"].ToString().Replace("\"", "&quot;") + "\">" + row2["name2"] + "</span>", s));
										}
										else
										{
											sb.Append(user.Join(": ", row2["name"], s));
										}
									}
								}
							}
						}
					}
				}

				sb.Append("</td></tr></table>");
			}
		}
	}
}
