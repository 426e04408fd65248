/*
 * Builds small HTML fragments for a mobile mail view: a row of page-number links, and one page of
 * POP3 message summaries. FillEmail opens each configured mail account in turn and reads message
 * headers. It deletes any message whose ID is in the delete list, collects the rest in a
 * DataTable, sorts them newest first and outputs up to five entries. The entries go either into a
 * SelectionList or into a returned HTML block. Pages takes a page index and count such as
 * FillEmail reports and writes links that add "&pi=" to the given URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.MobileControls;
using DravaTor.Email;

namespace DravaTor.C
{
    class Wap
    {
        public static string Pages(int pageIndex, int pageCount, string vpurl, User user)
        {
            ArrayList pages = new ArrayList();
            int i;
            // pageStep is the gap between the in-between page links, for example 40 pages give a
            // step of 5; above ten pages it is at least 1.
            int pageStep = (pageCount / 8);

            // With ten or fewer pages, every page gets an entry.
            if (pageCount <= 10)
            {
                for (i = 0; i < pageCount; ++i)
                    pages.Add(i);
            }
            else
            {
                // Otherwise the list is: the first page, stepped pages below the current one, the
                // two neighbours, stepped pages above, and the last page. For 40 pages at index 20
                // this gives 0, 5, 10, 15, 19, 20, 21, 26, 31, 36, 39.
                pages.Add(0);
                if (pageIndex - 1 > 0)
                {
                    for (i = pageStep; i < pageIndex - 1; i += pageStep)
                        if (!pages.Contains(i))
                            pages.Add(i);
                    pages.Add(pageIndex - 1);
                }

                // The first and last pages are added elsewhere, so the current page is added here
                // only when it is neither.
                if (pageIndex != 0 && pageIndex != pageCount - 1)
                    pages.Add(pageIndex);

                if (pageIndex + 1 < pageCount - 1)
                {
                    pages.Add(pageIndex + 1);
                    for (i = pageIndex + 1 + pageStep; i < pageCount - 1; i += pageStep)
                        if (!pages.Contains(i))
                            pages.Add(i);
                }

                pages.Add(pageCount - 1);
            }

            StringBuilder sb = new StringBuilder();

            string pn;
            for (i = 0; i < pages.Count; ++i)
            {
                if (sb.Length != 0)
                    sb.Append(" * ");

                // Labels are shown 1-based while the pi value in the link stays 0-based; only the
                // first entry carries the extra dictionary word.
                pn = user.Join(" ", i == 0 ? user.Dictionary[717] : "", (int)pages[i] + 1);
                // The current page is shown as plain text with a marker rather than as a link.
                if (pageIndex == (int)pages[i])
                    sb.Append(user.Join(" ", pn, "(" + user.Dictionary[25] + ")"));
                else
                    sb.Append("<a href=\"" + vpurl + "&pi=" + pages[i] + "\">" + pn + "</a>");
            }

            return "<br>" + sb.ToString();
        }

        /// <summary>
        /// Wrapper for callers that do not need the newmessage or pageCount outputs, though
        /// pageIndex may still be reset through the ref.
        /// </summary>
        public static string FillEmail(ArrayList delete, SelectionList list, ref int pageIndex, User user, DbConnection conn)
        {
            bool temp = true;
            int pageCount = 1;
            return FillEmail( delete, list, ref temp, ref pageIndex, ref pageCount, user, conn);
        }

        public static string FillEmail(ArrayList delete, SelectionList list, ref bool newmessage, ref int pageIndex, ref int pageCount, User user, DbConnection conn)
        {
            // Without the mail licence no mailbox is read, and the caller gets a formatted notice
            // instead.
            if (!Moduls.Mail.Licence)
            {
                newmessage = false;
                return String.Format(user.Dictionary[65], "Office Mail");
            }

            // The href column first holds the message index as a string, and the loop after
            // reading turns it into a link.
            DataTable table = new DataTable();
            table.Columns.Add("href");
            table.Columns.Add("id");
            table.Columns.Add("from");
            table.Columns.Add("subject");
            table.Columns.Add("date", typeof(DateTime));
            table.Columns.Add("size", typeof(int));
            table.Columns.Add("attachments");
            StringBuilder attachments = new StringBuilder();

            try
            {
                int count = 0;
                // size is the page length: five messages per page.
                int size = 5;
                int skip = 0;
                bool filter = true;
                Moduls.Mail mail = new Moduls.Mail(user, conn);
                // Paging while reading only applies with exactly one account; with several, every
                // header is gathered and the page is cut after the merged date sort.
                bool disableLimit = (!filter || mail.Count != 1);
                int i;
                for (i = 0; i < mail.Count; ++i)
                {
                    Pop3 pop3 = new Pop3(mail.ID(i), mail.MailServer(i), mail.Account(i), mail.Password(i));
                    pop3.Open();
                    count += pop3.Count;

                    if (!disableLimit)
                    {
                        // Rounds up, so 12 messages make 3 pages; an out-of-range pageIndex falls
                        // back to the first page.
                        pageCount = count / size + ((count % size == 0) ? 0 : 1);
                        if (pageIndex < 0 || pageIndex > pageCount - 1)
                            pageIndex = 0;
                        skip = pageIndex * size;
                    }

                    int start = table.Rows.Count;
                    // end is counted from the newest message, so j passes over the skipped earlier
                    // pages and then stops after this page.
                    int end = (pageIndex + 1) * size;

                    int index, j;
                    for (j = 0; j < pop3.Count; ++j)
                    {
                        index = j;
                        if (filter)
                        {
                            if (j == end)
                                break;

                            if (skip > 0)
                            {
                                --skip;
                                continue;
                            }

                            // With filter on, j walks from the highest message index down, newest
                            // first.
                            index = pop3.Count - j - 1;
                        }

                        Message message = pop3.ReadMessage(index, Email.Content.Head);
                        if (message != null)
                        {
                            if (delete != null)
                            {
                                foreach (string del in delete)
                                {
                                    if (del == message.MessageID)
                                    {
                                        // A matched message is deleted on the server and its log
                                        // cleared. count drops, and end grows so the page still
                                        // fills to size.
                                        pop3.DeleteMessage(index);
                                        Moduls.Mail.ClearLog(message, user, conn);
                                        message = null;
                                        --count;
                                        ++end;
                                        break;
                                    }
                                }
                            }

                            if (message != null)
                            {
                                table.Rows.Add(index.ToString(), message.MessageID, message.From.Name, (message.Subject == "" ? "(" + user.Dictionary[672] + ")" : message.Subject),
                                    message.Date, message.Size, message.ContainsAttachment ? "<br>" + user.Join(": ", user.Dictionary[82], user.Dictionary[1063]) : "");
                            }
                        }
                    }

                    // Rows added for this account get a link built from the account and message ID
                    // while the connection is still open.
                    for (j = start; j < table.Rows.Count; ++j)
                    {
                        index = Parser.ToInt32(table.Rows[j][0]);
                        table.Rows[j][0] = "<a href=\"Message.aspx?" + Mobile.Base + "&vp=" + Mobile.ViewPage + "&a=" + pop3.Account + "&m=" + pop3.ID(index) + "\">" + HttpUtility.HtmlEncode(Convert.ToString(table.Rows[j]["subject"])) + "</a>";
                    }

                    pop3.Close();
                }

                // With several accounts, the page count comes from the total over all mailboxes.
                if (disableLimit)
                    pageCount = count / size + ((count % size == 0) ? 0 : 1);
                mail.Dispose();
                mail = null;

                // When there are no messages, the result is an empty string.
                if (table.Rows.Count == 0)
                {
                    table.Dispose();
                    table = null;
                    return "";
                }

                int printed = 0;
                // In multi-account mode the earlier pages are skipped over the merged, date-sorted
                // view.
                if (disableLimit)
                    skip = pageIndex * size;

                DataView dataView = new DataView(table);
                dataView.Sort = "date DESC";

                for (i = 0; i < dataView.Count; ++i)
                {
                    if (size != 0 && printed == size)
                        break;

                    if (disableLimit && skip > 0)
                        --skip;
                    else
                    {
                        // With a list, each message becomes an item whose value is its MessageID,
                        // and the returned string stays empty.
                        if (list != null)
                            list.Items.Add(new MobileListItem(dataView[i]["from"] + " * " + dataView[i]["subject"] + " * " + user.FormatDateTime((DateTime)dataView[i]["date"]) + " * " + Files.Size((int)dataView[i]["size"]), dataView[i]["id"].ToString()));
                        else
                        {
                            if (attachments.Length != 0)
                                attachments.Append("<br><br>");

                            attachments.Append(user.Join(": ", user.Dictionary[373], HttpUtility.HtmlEncode(Convert.ToString(dataView[i]["from"]))) + "<br>" + user.Join(": ", user.Dictionary[936], dataView[i]["href"]) + "<br>" + user.Join(": ", user.Dictionary[235], user.FormatDateTime((DateTime)dataView[i]["date"])) + "<br>" + user.Join(": ", user.Dictionary[911], Files.Size((int)dataView[i]["size"])) + dataView[i]["attachments"]);

                        }
                        ++printed;
                    }
                }

                dataView.Dispose();
                dataView = null;
                table.Dispose();
                table = null;

                return attachments.ToString();
            }
            catch (Exception ex)
            {
                newmessage = false;
                return ex.Message;
            }
        }
    }

}
