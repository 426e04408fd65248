namespace DravaTor
{
	/// <summary>
	/// A print run of a template, set on the connection while the record's scripts run.
	/// </summary>
	public class PrintingProcess
	{
		private string fileName;
		private string outputFileName;
		private string template;
		private object data;
		private int form;
		private int viewPage;

		public PrintingProcess(string fileName, string outputFileName, string template, object data, int form, int viewPage)
		{
			this.fileName = fileName;
			this.outputFileName = outputFileName;
			this.template = template;
			this.data = data;
			this.form = form;
			this.viewPage = viewPage;
		}
	}
}
