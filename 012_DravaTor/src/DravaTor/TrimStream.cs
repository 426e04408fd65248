using System;
using System.IO;
using System.Web;

namespace DravaTor
{
	/// <summary>
	/// Response filter of the HTML pages (Global.PostRequestHandlerExecute): drops the spaces and
	/// tabs that begin each line of the output. With StartSequence set, the output up to the first
	/// occurrence of that text passes unchanged and the trimming starts after it.
	/// </summary>
	public class TrimStream : Stream
	{
		private Stream stream;
		private System.Text.Encoding encoding;
		private byte[] start;
		private int matched;
		private bool lineStart = true;

		public TrimStream(HttpResponse response)
		{
			stream = response.Filter;
			encoding = response.ContentEncoding;
		}

		public string StartSequence
		{
			get { return start == null ? null : encoding.GetString(start); }
			set { start = value == null || value.Length == 0 ? null : encoding.GetBytes(value); matched = 0; }
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			byte[] output = new byte[count];
			int n = 0;
			for (int i = offset; i < offset + count; i++)
			{
				byte b = buffer[i];
				if (start != null)
				{
					// Before the sequence has been seen everything passes as it is.
					output[n++] = b;
					matched = b == start[matched] ? matched + 1 : (b == start[0] ? 1 : 0);
					if (matched == start.Length) { start = null; lineStart = false; }
					continue;
				}
				if (lineStart && (b == ' ' || b == '\t')) continue;
				lineStart = b == '\n';
				output[n++] = b;
			}
			stream.Write(output, 0, n);
		}

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override void Flush() { stream.Flush(); }
		public override void Close() { stream.Close(); }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
	}
}
