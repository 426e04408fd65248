/*
 * Exercises the application's helper classes in-process, without a host: the view state
 * compression round trip, zipping and unzipping a folder, server-side validation, markup
 * sanitizing, and text-area values shown as text. Where a helper reads the posted form,
 * HttpContext.Current is set to a fake POST built from a hand-made worker request. Dispose clears
 * that context and deletes the per-test temporary folder. The non-public Html class is reached by
 * reflection through the assembly that holds Zip.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DravaTor;
using DravaTor.C;
using Xunit;

namespace Tests
{
    // The web app's helpers: compressed view state, zip of a folder, server-side validation,
    // removal of unsafe markup.
    public class WebHelpersTests : IDisposable
    {
        /// <summary>
        /// A fresh path under the temp folder per test instance. Only the zip test creates it, so
        /// Dispose checks that it exists before deleting.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "webhelpers-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Cleared so that no later test sees this test's fake request.
            HttpContext.Current = null;
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }

        // A posted form, as the browser sends the page back.
        class Post : HttpWorkerRequest
        {
            /// <summary>
            /// The url-encoded form as ASCII bytes. GetPreloadedEntityBody hands over the whole
            /// body at once, and IsEntireEntityBodyIsPreloaded reports that nothing more is to be
            /// read.
            /// </summary>
            readonly byte[] body;
            public Post(string form) { body = Encoding.ASCII.GetBytes(form); }
            public override string GetUriPath() { return "/Form.aspx"; }
            public override string GetQueryString() { return ""; }
            public override string GetRawUrl() { return "/Form.aspx"; }
            public override string GetHttpVerbName() { return "POST"; }
            public override string GetHttpVersion() { return "HTTP/1.1"; }
            public override string GetRemoteAddress() { return "127.0.0.1"; }
            public override int GetRemotePort() { return 1024; }
            public override string GetLocalAddress() { return "127.0.0.1"; }
            public override int GetLocalPort() { return 80; }
            /// <summary>
            /// The response methods discard everything, since the tests only read the request side.
            /// </summary>
            public override void SendStatus(int code, string text) { }
            public override void SendKnownResponseHeader(int index, string value) { }
            public override void SendUnknownResponseHeader(string name, string value) { }
            public override void SendResponseFromMemory(byte[] data, int length) { }
            public override void SendResponseFromFile(string file, long offset, long length) { }
            public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
            public override void FlushResponse(bool finalFlush) { }
            public override void EndOfRequest() { }
            public override byte[] GetPreloadedEntityBody() { return body; }
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            /// <summary>
            /// Only the content type and length are answered; the form content type lets ASP.NET
            /// parse the body into the posted form.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                if (index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (index == HeaderContentLength) return body.Length.ToString();
                return null;
            }
        }

        [Fact]
        public void ViewStateCompressThenDecompressReturnsTheState()
        {
            System.Web.UI.Page page = new System.Web.UI.Page();
            Pair state = new Pair("tab", new ArrayList { 3, "value", new Triplet(1, null, "x") });

            // Compress returns the field's text, which the fake request posts back under
            // ViewState.Field, url-encoded as a browser would send it.
            string field = DravaTor.Web.ViewState.Compress(page, state);
            HttpContext.Current = new HttpContext(new Post(DravaTor.Web.ViewState.Field + "=" + HttpUtility.UrlEncode(field)));
            // Decompress reads the field from the posted form of HttpContext.Current, so the
            // context is set on the line above first.
            Pair back = (Pair)DravaTor.Web.ViewState.Decompress(page);

            Assert.Equal("tab", back.First);
            ArrayList list = (ArrayList)back.Second;
            Assert.Equal(3, list[0]);
            Assert.Equal("value", list[1]);
            // Reading Third from the inner Triplet checks that the nested objects survived the
            // round trip.
            Assert.Equal("x", ((Triplet)list[2]).Third);
        }

        [Fact]
        public void ZipDirectoryThenUnzipDirectoryRestoresTheFolder()
        {
            string source = Path.Combine(folder, "source"), target = Path.Combine(folder, "target");
            Directory.CreateDirectory(Path.Combine(source, "Files"));
            File.WriteAllText(Path.Combine(source, "db.xml"), "<db/>");
            File.WriteAllText(Path.Combine(source, "Files", "7.txt"), "attachment");

            // ZipDirectory returns the path of the zip it wrote, which is deleted once it has been
            // unpacked.
            string zip = Zip.ZipDirectory(source);
            ArrayList files = Zip.UnzipDirectory(zip, target);
            File.Delete(zip);

            // Two entries, db.xml and Files/7.txt, and the subfolder comes back in place.
            Assert.Equal(2, files.Count);
            Assert.Equal("<db/>", File.ReadAllText(Path.Combine(target, "db.xml")));
            Assert.Equal("attachment", File.ReadAllText(Path.Combine(target, "Files", "7.txt")));
        }

        /// <summary>
        /// The text box and the validator are added to a fresh page, and the validator is also
        /// registered in page.Validators. The summary's header and vsjs are passed in so the
        /// failure message can be checked afterwards.
        /// </summary>
        static bool Validate(TextBox tb, BaseValidator validator, Literal vsjs)
        {
            System.Web.UI.Page page = new System.Web.UI.Page();
            page.Controls.Add(tb);
            page.Controls.Add(validator);
            page.Validators.Add(validator);
            return Validation.Validate(page, new ValidationSummary { HeaderText = "Please fill in:" }, vsjs);
        }

        [Fact]
        public void ValidateFailsOnAnEmptyRequiredField()
        {
            TextBox tb = new TextBox { ID = "tbName" };
            Literal vsjs = new Literal();

            // The text box has no Text, so the required-field check fails and its message names
            // the field.
            Assert.False(Validate(tb, Validation.RequiredField(tb, "Name"), vsjs));
            Assert.Contains("Name", vsjs.Text);
        }

        [Fact]
        public void ValidateFailsOnAMalformedDate()
        {
            // Day 32 and month 13 are out of range whichever of the two is read as the day.
            TextBox tb = new TextBox { ID = "tbDate", Text = "32.13.2020" };
            Literal vsjs = new Literal();

            Assert.False(Validate(tb, Validation.Date(tb, "Date"), vsjs));
            Assert.Contains("Date", vsjs.Text);
        }

        [Fact]
        public void RemoveUnsafeTagsDropsAScriptAndKeepsTheText()
        {
            // Html is not public, so RemoveUnsafeTags is found by name and invoked with a null
            // target as a static method.
            System.Reflection.MethodInfo remove = typeof(Zip).Assembly.GetType("DravaTor.C.Html").GetMethod("RemoveUnsafeTags");
            string html = (string)remove.Invoke(null, new object[] { "<p onclick=\"steal()\">Hello <script>alert(1)</script><b>world</b></p>" });

            // The onclick attribute goes, and so does the script element together with its
            // content, while p and b stay.
            Assert.Equal("<p>Hello <b>world</b></p>", html);
        }

        [Fact]
        public void ATextAreaValueIsShownAsItsTextWithItsLineBreaks()
        {
            // The markup characters <, > and & are encoded, and \r\n becomes <br>.
            string html = Parser.FormatValue(Parser.FormatDetail, "a <b> c\r\nTom & Jerry", "note", "TextArea", "", "", false, false, false, "", true, false, null, null);

            Assert.Equal("a &lt;b&gt; c<br>Tom &amp; Jerry", html);
        }

        [Fact]
        public void ATextAreaValueInAGridIsShownAsItsTextWithItsLineBreaks()
        {
            // The same check for the grid style of Parser2, where the tags themselves also come
            // out encoded.
            string html = Parser2.FormatValue(Parser2.ValueStyle.Grid, "<b>x</b> & y\r\na < b", 100, 1, 0, 1005, "Note", "note", "TextArea", "", "", false, false, false, false, false, false, "", true, true, true, false, false, false, false, null, false, new User(), null);

            Assert.Equal("&lt;b&gt;x&lt;/b&gt; &amp; y<br>a &lt; b", html);
        }
    }
}
