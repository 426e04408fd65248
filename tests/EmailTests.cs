// DravaTor.Email against the local POP3 server that .ci/dovecot.sh starts (127.0.0.1:110, user mailtest):
// each test puts its message into the user's Maildir and reads it through Pop3.
using System;
using System.IO;
using DravaTor.Email;
using Xunit;

public class EmailTests
{
	/// <summary>
	/// The mailtest user's Maildir, which the tests write into directly.
	/// </summary>
	const string Maildir = "/var/lib/dravator-mail/mailtest/";

	/// <summary>
	/// A multipart message with a plain text body and one base64 attachment named data.txt; the
	/// sender's display name and the Q-encoded subject hold non-ASCII letters that must come back
	/// decoded.
	/// </summary>
	const string Eml =
		"From: \"Ana Kova\u010d\" <ana@example.org>\r\n" +
		"To: Bob <bob@example.org>, carl@example.org\r\n" +
		"Subject: =?UTF-8?Q?Pozdrav_=C4=8Dlanom?=\r\n" +
		"Date: Mon, 02 Jun 2025 10:15:00 +0200\r\n" +
		"Message-ID: <m1@example.org>\r\n" +
		"MIME-Version: 1.0\r\n" +
		"Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n" +
		"--b1\r\nContent-Type: text/plain; charset=utf-8\r\n\r\nHello Bob,\r\nsee the file.\r\n" +
		"--b1\r\nContent-Type: text/plain; name=\"data.txt\"\r\nContent-Disposition: attachment; filename=\"data.txt\"\r\n" +
		"Content-Transfer-Encoding: base64\r\n\r\nSGVsbG8gYXR0YWNobWVudA==\r\n--b1--\r\n";

	static Pop3 Deliver(string eml)
	{
		// Emptying new and cur leaves exactly one message, so each test can read it as index 0 and
		// expect a count of 1.
		foreach (string dir in new[] { "new", "cur" })
			foreach (string f in Directory.GetFiles(Maildir + dir))
				File.Delete(f);
		File.WriteAllText(Maildir + "new/" + Guid.NewGuid().ToString("N") + ".eml", eml);
		Pop3 pop = new Pop3(5, "127.0.0.1", "mailtest", "mailtest");
		pop.Open();
		// The caller must Close the returned open session.
		return pop;
	}

	[Fact]
	public void Pop3ReadsMessageWithAttachmentAndDeletesIt()
	{
		Pop3 pop = Deliver(Eml);
		Assert.Equal(1, pop.Count);
		MemoryStream part = new MemoryStream();
		// The attachment's decoded content is written to part, which is then compared with the
		// expected text.
		Message m = pop.ReadMessage(0, part, 0);
		Assert.Single(m.Attachments);
		Assert.Equal("data.txt", m.Attachment(0).FileName);
		Assert.Equal("Hello attachment", System.Text.Encoding.ASCII.GetString(part.ToArray()));
		pop.DeleteMessage(0);
		pop.Close();

		// A new session that sees no messages shows the deletion was kept after Close.
		pop = new Pop3(5, "127.0.0.1", "mailtest", "mailtest");
		pop.Open();
		Assert.Equal(0, pop.Count);
		pop.Close();
	}

	[Fact]
	public void Pop3WithWrongPasswordFailsToOpen()
	{
		// Any exception type passes.
		Assert.ThrowsAny<Exception>(() => new Pop3(5, "127.0.0.1", "mailtest", "wrong").Open());
	}

	[Fact]
	public void MessageParsesHeaderOfStoredEml()
	{
		Pop3 pop = Deliver(Eml);
		Message m = pop.ReadMessage(0, Content.Header);
		pop.Close();
		Assert.Equal("Ana Kova\u010d", m.From.Name);
		Assert.Equal("ana@example.org", m.From.EmailAddress);
		Assert.Equal("Bob <bob@example.org>, carl@example.org", m.To);
		Assert.Equal("Pozdrav \u010dlanom", m.Subject);
		// Date is expected in local time, converted from the header's +02:00 offset.
		Assert.Equal(new DateTimeOffset(2025, 6, 2, 10, 15, 0, TimeSpan.FromHours(2)).LocalDateTime, m.Date);
	}

	[Fact]
	public void ReplyQuotesTheOriginal()
	{
		Pop3 pop = Deliver(Eml);
		string reply = pop.ReadMessage(0, Content.All).Reply();
		pop.Close();
		Assert.Contains("<blockquote", reply);
		// The body's CRLF line break must turn into <br> inside the quote.
		Assert.Contains("Hello Bob,<br>see the file.", reply);
		Assert.Contains("Pozdrav \u010dlanom", reply);
		Assert.Contains("ana@example.org", reply);
	}
}
