using System;
using System.Web.UI;
using System.IO;
using DravaTor.C;

namespace DravaTor.Mailbox
{
    public class Attachment : Page
    {
        private DravaTor.C.User user;

        private void Page_Load(object sender, System.EventArgs e)
        {
            // parameter holen
            int account = Parser.ToInt32(DravaTor.C.Security.QS("a", DravaTor.C.Security.key_File));
            int MSID = Parser.ToInt32(DravaTor.C.Security.QS("m", DravaTor.C.Security.key_File));
            int part = Parser.ToInt32(DravaTor.C.Security.QS("p", DravaTor.C.Security.key_File));
            string cID = DravaTor.C.Security.QS("cid", DravaTor.C.Security.key_File);

            Response.Clear();
            try
            {
                // nachschlagen auf serverdaten
                DravaTor.C.Moduls.Mail a = new DravaTor.C.Moduls.Mail(account, null);
                if (a.Count != 0)
                {
                    // security
                    if (a.LoginName(0) != user.LoginName)
                        throw new Exception(user.Dictionary[568]);

                    // oeffnet die verbindung zum postserver
                    Email.Pop3 pop3 = new Email.Pop3(a.ID(0), a.MailServer(0), a.Account(0), a.Password(0));
                    pop3.Open();

                    // entscheidet, ob in temporaeres verzeichnis geschrieben wird
                    // wenn nicht wird direkt zur ausgabe geschrieben
                    string tmp = null;
                    Stream stream = null;
                    // On runtime major version 2 or later, content is buffered in a temp file
                    // registered with Temp and written out after POP3 closes. Otherwise it is
                    // written straight into the response.
                    if (System.Environment.Version.Major >= 2)
                    {
                        DravaTor.C.Temp.Add(tmp = Path.GetTempFileName(), null);
                        stream = File.Create(tmp);
                    }

                    // sucht die nachricht im postfach
                    if (pop3.Count != 0)
                    {
                        // aufruf nach dem anhang oder der ganzen nachricht
                        if (cID != "")
                            pop3.ReadMessage(MSID, stream != null ? stream : Response.OutputStream, cID);
                        else
                        {
                            // sucht zuerst die ganze nachricht dann den anhang in der nachricht
                            Email.Message m = pop3.ReadMessage(MSID, stream != null ? stream : Response.OutputStream, part);
                            Email.Attachment attach = m.AttachmentByPart(part, user.Dictionary[82] + ".zip");

                            // write attachment to output
                            Response.AppendHeader("Content-Disposition", "attachment; filename=" + DravaTor.C.Attachment.DownloadFileName(DbName.RemoveDiacritics(attach.FileName)));
                            Response.ContentType = attach.ContentType;
                        }
                    }

                    // schliesst die verbindung
                    pop3.Close();

                    // schreiben der in eine datei gepufferte anhangsdatei in den ausgabestream
                    if (tmp != null)
                    {
                        stream.Close();
                        Response.WriteFile(tmp);
                    }
                }
                a.Dispose();
                a = null;
            }
            catch (Exception x)
            {
                // Discards any partial output before writing the error container.
                Response.Clear();
                Response.Write(Email.Message.Container(x.Message));
            }
            Response.End();
        }

        #region Web Form Designer generated code
        override protected void OnInit(System.EventArgs e)
        {
            //
            // CODEGEN: Dieser Aufruf ist für den ASP.NET Web Form-Designer erforderlich.
            //
            InitializeComponent();
            base.OnInit(e);
            user = DravaTor.C.User.Current;
        }
		
        /// <summary>
        /// Erforderliche Methode für die Designeruntertsützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);

        }
        #endregion
    }
}
