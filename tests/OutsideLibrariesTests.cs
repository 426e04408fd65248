// The web app's own code over the outside libraries (stand-ins in stubs/ doing the work through
// NPOI, MimeKit/MailKit and ZedGraph): a workbook template filled by C.Moduls.Excel2, a message
// built by C/Smtp.cs, a chart drawn by C/ViewFields/Chart.cs.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using MimeKit;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

/// <summary>
/// Each test gets its own instance, so every test works in a fresh temporary root.
/// </summary>
public class OutsideLibrariesTests : IDisposable
{
	/// <summary>
	/// A Guid keeps the roots of parallel or repeated runs apart. The trailing slash lets file
	/// names be joined by concatenation.
	/// </summary>
	readonly string root = Path.Combine(Path.GetTempPath(), "outside-" + Guid.NewGuid().ToString("N")) + "/";

	public OutsideLibrariesTests()
	{
		// The SMTP test hands this root to Smtp.Send and then searches it, including subfolders,
		// for the saved message.
		Directory.CreateDirectory(root + "Logs");
	}

	public void Dispose()
	{
		// A recursive delete removes the workbook, the saved message and the chart images
		// together.
		Directory.Delete(root, true);
	}

	[Fact]
	public void Excel2ReplacesAPlaceholderAndSavesTheWorkbook()
	{
		string path = root + "template.xls";
		HSSFWorkbook book = new HSSFWorkbook();
		// The placeholder sits in row 0, column 1 of the sheet Data, the cell read back at the
		// end.
		book.CreateSheet("Data").CreateRow(0).CreateCell(1).SetCellValue("Dear #name#,");
		// The stream is closed before Excel2 opens the same file.
		using (FileStream fs = File.Create(path)) book.Write(fs);

		DravaTor.C.Moduls.Excel2 excel = new DravaTor.C.Moduls.Excel2(path, root);
		excel.Replace("#name#", "Eva");
		// The assertion below rereads the template path, so Save is expected to write over the
		// template itself.
		excel.Save();

		using (FileStream fs = File.OpenRead(path))
			Assert.Equal("Dear Eva,", new HSSFWorkbook(fs).GetSheet("Data").GetRow(0).GetCell(1).StringCellValue);
	}

	[Fact]
	public void SmtpWithoutAServerKeepsTheBuiltMessageWithItsAttachment()
	{
		// The type is found by name in the assembly that holds Excel2, and its methods are called
		// through reflection.
		Type smtp = typeof(DravaTor.C.Moduls.Excel2).Assembly.GetType("DravaTor.C.Smtp");
		File.WriteAllText(root + "report.txt", "Hello attachment");
		Independentsoft.Email.Mime.Message message = new Independentsoft.Email.Mime.Message();
		message.From.EmailAddress = "ana@example.org";
		// The list mixes semicolons, a comma, a case-only duplicate and an entry without @. The
		// assertion at the end expects a single recipient to remain.
		message.To = (Independentsoft.Email.MailboxCollection)smtp.GetMethod("MailboxCollection").Invoke(null, new object[] { "bob@example.org; BOB@example.org, nobody" });
		message.Subject = "Report";
		message.HtmlBody = "<p>See the file.</p>";

		// No server named: the send fails, the error comes back and the message is kept in Logs.
		object error = smtp.GetMethods().First(m => m.Name == "Send" && m.GetParameters().Length == 10)
			.Invoke(null, new object[] { message, new ArrayList { root + "report.txt" }, null, root, "", false, 0, "", "", null });

		// No server is named, so Send is expected to return an error object instead of null.
		Assert.NotNull(error);
		// Single() requires exactly one .eml file anywhere under the root.
		MimeMessage sent = MimeMessage.Load(Directory.GetFiles(root, "*.eml", SearchOption.AllDirectories).Single());
		Assert.Equal("Report", sent.Subject);
		Assert.Equal("bob@example.org", sent.To.Mailboxes.Single().Address);
		Assert.Contains("See the file.", sent.HtmlBody);
		// Exactly one attachment part is expected, named by the file's bare name rather than its
		// full path.
		MimePart attachment = sent.Attachments.OfType<MimePart>().Single();
		Assert.Equal("report.txt", attachment.FileName);
		using (StreamReader reader = new StreamReader(attachment.Content.Open()))
			Assert.Equal("Hello attachment", reader.ReadToEnd());
	}

	[Fact]
	public void ChartDrawsAColumnSeriesFromATableAsPng()
	{
		DataTable table = new DataTable();
		table.Columns.Add("month");
		table.Columns.Add("sales", typeof(int));
		table.Rows.Add("Jan", 3);
		table.Rows.Add("Feb", 5);
		table.Rows.Add("Mar", 2);
		Dundas.Charting.WebControl.Chart chart = new Dundas.Charting.WebControl.Chart();
		chart.Width = 320;
		chart.Height = 200;
		chart.ImageUrl = root + "ChartPic_#SEQ(300,3)";

		// These counters are passed by ref and updated by CreateSerie and InsertSeries; count ends
		// at 3 for the three rows.
		int bar = 0, colorIndex = 0, count = 0;
		Dundas.Charting.WebControl.Series series = DravaTor.C.ViewFields.Chart.CreateSerie("month", new[] { "6" }, "Sales", new System.Drawing.Font("Arial", 8), true, false, false, false, ref bar);
		// Reads X from month and Y from sales, with no end column.
		DravaTor.C.ViewFields.Chart.InsertSeries(1, chart, series, table.DefaultView, "month", "sales", null, null, ref colorIndex, null, ref count, null);

		Assert.Equal(3, count);
		Assert.Equal(Dundas.Charting.WebControl.SeriesChartType.Column, chart.Series[0].Type);
		// Because ImageUrl is a file-system path, the returned URL can be opened directly as a
		// file.
		string png = chart.GetCurrentImageUrl();
		using (System.Drawing.Image image = System.Drawing.Image.FromFile(png))
		{
			Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, image.RawFormat);
			// The width of 320 set on the chart carries through to the written image.
			Assert.Equal(320, image.Width);
		}
	}

	[Fact]
	public void ChartTakesDateColumnsAsTheStartAndEndOfEachBar()
	{
		DataTable table = new DataTable();
		table.Columns.Add("task");
		table.Columns.Add("start", typeof(DateTime));
		table.Columns.Add("end", typeof(DateTime));
		table.Rows.Add("Build", new DateTime(2026, 3, 2), new DateTime(2026, 3, 9));
		Dundas.Charting.WebControl.Chart chart = new Dundas.Charting.WebControl.Chart();
		chart.ImageUrl = root + "ChartPic_#SEQ(300,3)";

		int bar = 0, colorIndex = 0, count = 0;
		Dundas.Charting.WebControl.Series series = DravaTor.C.ViewFields.Chart.CreateSerie("task", new[] { "7" }, "Plan", new System.Drawing.Font("Arial", 8), true, false, false, false, ref bar);
		// Set before InsertSeries so the date columns are taken as dates.
		series.YValueType = Dundas.Charting.WebControl.ChartValueTypes.Date;
		// Passing both start and end gives each point two Y values, in that order.
		DravaTor.C.ViewFields.Chart.InsertSeries(1, chart, series, table.DefaultView, "task", "start", "end", null, ref colorIndex, null, ref count, null);

		// The dates are stored as OLE Automation doubles.
		Assert.Equal(new[] { new DateTime(2026, 3, 2).ToOADate(), new DateTime(2026, 3, 9).ToOADate() }, chart.Series[0].Points[0].YValues);
		Assert.True(File.Exists(chart.GetCurrentImageUrl()));
	}
}
