/*
 * Fetches the body of a URL as a string, either by GET through Read(Encoding) or by a form-encoded
 * POST through Read(string, Encoding), optionally on a background thread. Both reads turn any
 * exception into an empty string, writing a line to the System log only when LogErrors is true.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;

namespace DravaTor.C
{
	/// <summary>
	/// Summary description for Request.
	/// </summary>
	internal class Request
	{
		private string url;

		/// <summary>
		/// Log errors
		/// </summary>
		public bool LogErrors = false;

		public Request(string url)
		{
			this.url = url;
		}

		/// <summary>
		/// Runs the GET read with Encoding.Default on a new thread; the returned text is discarded,
		/// so this only fires the request.
		/// </summary>
		public void ReadInNewThread()
		{
			// start thread
			Thread t = new Thread(new ThreadStart(Start));
			t.Start();
		}

		private void Start()
		{
			Read(Encoding.Default); // just read if in new thread
		}

		public string Read(Encoding encoding)
		{
			try
			{
				// send request
				WebRequest req = WebRequest.Create(url);
				
				// get response
				StreamReader reader = new StreamReader(req.GetResponse().GetResponseStream(), encoding);            		

				// return answer
				string answer = reader.ReadToEnd();
				reader.Close();
				return answer;
			}
			catch (Exception e)
			{
				if (LogErrors == true) Log.WriteToLogsDirectory("System", "Get " + url + " ERROR " + e.Message); 
				return "";
			}
		}

		public string Read(string queryString, Encoding encoding)
		{
			try
			{
				// send request
				HttpWebRequest req = (HttpWebRequest) WebRequest.Create(url);
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				// The body is written and the writer closed before GetResponse, because the
				// request stream has to be complete before the response is requested.
				StreamWriter writer = new StreamWriter(req.GetRequestStream());
				writer.Write(queryString);
				writer.Close();

				// get response
				HttpWebResponse resp = (HttpWebResponse) req.GetResponse();
				StreamReader reader = new StreamReader(resp.GetResponseStream(), encoding);            		

				// return answer
				string answer = reader.ReadToEnd();
				reader.Close();
				return answer;
			}
			catch (Exception e)
			{
				if (LogErrors == true) Log.WriteToLogsDirectory("System", "Get " + url + " ERROR " + e.Message); 
				return "";
			}
		}
	}
}
