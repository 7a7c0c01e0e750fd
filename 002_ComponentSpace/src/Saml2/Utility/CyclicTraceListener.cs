using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Provides a file based implementation of the standard <see cref="TraceListener"/> for
	/// tracing SAML messages. Traces are cyclic, a new trace file is written each day.
	/// </summary>
	public class CyclicTraceListener : TraceListener
	{
		private string directoryName;

		/// <summary>
		/// Gets the stream writer for the current day's trace file.
		/// </summary>
		/// <returns>StreamWriter for the trace.</returns>
		private StreamWriter GetStreamWriter()
		{
			DateTime now = DateTime.Now;
			string fileName = String.Format("{0:d4}-{1:d2}-{2:d2}.log", now.Year, now.Month, now.Day);
			FileStream fileStream = File.Open(Path.Combine(directoryName, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			StreamWriter streamWriter = new StreamWriter(fileStream);

			return streamWriter;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CyclicTraceListener"/> class.
		/// </summary>
		/// <param name="directoryName">The name of the directory to which to write the trace files.</param>
		public CyclicTraceListener(string directoryName)
		{
			// Make sure the specified directory exists. Create it if not.
			if (!Path.IsPathRooted(directoryName) && !string.IsNullOrEmpty(HttpRuntime.AppDomainAppPath))
				directoryName = Path.Combine(HttpRuntime.AppDomainAppPath, directoryName);

			Directory.CreateDirectory(directoryName);

			this.directoryName = directoryName;
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
		{
			TraceEvent(eventCache, source, eventType, id, null);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			TraceEvent(eventCache, source, eventType, id, message, null);
		}

		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
		{
			StringBuilder stringBuilder = new StringBuilder();
			
			if (!String.IsNullOrEmpty(format))
			{
				if (args != null)
					stringBuilder.AppendFormat(format, args);
				else
					stringBuilder.Append(format);
			}
			
			WriteLine(stringBuilder.ToString());
		}

		public override void Write(string message)
		{
			lock (this)
			{
				using (StreamWriter streamWriter = GetStreamWriter())
				{
					streamWriter.Write(message);
					streamWriter.Flush();
				}
			}
		}

		public override void WriteLine(string message)
		{
			lock (this)
			{
				using (StreamWriter streamWriter = GetStreamWriter())
				{
					streamWriter.WriteLine(message);
					streamWriter.Flush();
				}
			}
		}
	}
}
