using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using ComponentSpace.SAML2.Configuration;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Writes the SAML library's diagnostic messages to the trace listeners of the trace source
	/// named ComponentSpace.SAML2, such as the <see cref="CyclicTraceListener"/>.
	/// </summary>
	/// <remarks>
	/// Verbose tracing is turned on in the application configuration file by giving the trace source
	/// the switch value Verbose and adding its listeners.
	/// </remarks>
	public static class Diagnostics
	{
		/// <summary>
		/// The name of the trace source.
		/// </summary>
		private const string traceSourceName = "ComponentSpace.SAML2";

		/// <summary>
		/// The text that replaces a redacted password.
		/// </summary>
		private const string redactedPassword = "********";

		/// <summary>
		/// Matches an XML attribute whose name ends in Password, with its quoted value.
		/// </summary>
		private static readonly Regex passwordAttribute = new Regex("(\\w*Password\\s*=\\s*)(\"[^\"]*\"|'[^']*')", RegexOptions.IgnoreCase);

		private static readonly TraceSource traceSource = new TraceSource(traceSourceName, SourceLevels.Off);

		/// <summary>
		/// Gets the trace source, whose switch and listeners may also be set in code.
		/// </summary>
		public static TraceSource TraceSource
		{
			get { return traceSource; }
		}

		/// <summary>
		/// Gets a flag indicating whether verbose tracing is enabled.
		/// </summary>
		public static bool VerboseEnabled
		{
			get { return traceSource.Switch.ShouldTrace(TraceEventType.Verbose); }
		}

		/// <summary>
		/// Traces a message as is; braces in it are not taken as format items.
		/// </summary>
		/// <param name="message">The message.</param>
		public static void Verbose(string message)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, message);
		}

		/// <summary>
		/// Traces a formatted message.
		/// </summary>
		/// <param name="format">The composite format string.</param>
		/// <param name="args">The format arguments.</param>
		public static void Verbose(string format, params object[] args)
		{
			traceSource.TraceEvent(TraceEventType.Verbose, 0, format, args);
		}

		/// <summary>
		/// Traces an exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		public static void Verbose(Exception exception)
		{
			if (VerboseEnabled)
			{
				Verbose(exception.ToString());
			}
		}

		/// <summary>
		/// Traces an HTTP request: its method, URL, headers, query string, form and cookies.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		public static void Verbose(HttpRequestBase httpRequest)
		{
			if (!VerboseEnabled)
			{
				return;
			}

			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendFormat("HTTP request: {0} {1}", httpRequest.HttpMethod, httpRequest.Url);
			stringBuilder.AppendLine();

			foreach (string name in httpRequest.Headers)
			{
				stringBuilder.AppendFormat("Header: {0}={1}", name, httpRequest.Headers[name]);
				stringBuilder.AppendLine();
			}

			foreach (string name in httpRequest.QueryString)
			{
				stringBuilder.AppendFormat("Query string: {0}={1}", name, httpRequest.QueryString[name]);
				stringBuilder.AppendLine();
			}

			foreach (string name in httpRequest.Form)
			{
				stringBuilder.AppendFormat("Form: {0}={1}", name, httpRequest.Form[name]);
				stringBuilder.AppendLine();
			}

			if (httpRequest.Cookies != null)
			{
				for (int i = 0; i < httpRequest.Cookies.Count; ++i)
				{
					stringBuilder.AppendLine(ToString(httpRequest.Cookies[i]));
				}
			}

			Verbose(stringBuilder.ToString());
		}

		/// <summary>
		/// Traces an HTTP request.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		public static void Verbose(HttpRequest httpRequest)
		{
			if (VerboseEnabled)
			{
				Verbose(new HttpRequestWrapper(httpRequest));
			}
		}

		/// <summary>
		/// Traces an HTTP cookie.
		/// </summary>
		/// <param name="httpCookie">The HTTP cookie.</param>
		public static void Verbose(HttpCookie httpCookie)
		{
			if (VerboseEnabled)
			{
				Verbose(ToString(httpCookie));
			}
		}

		/// <summary>
		/// Traces the SAML configurations as XML, with the passwords redacted.
		/// </summary>
		/// <param name="samlConfigurations">The SAML configurations.</param>
		public static void Verbose(SAMLConfigurations samlConfigurations)
		{
			if (VerboseEnabled)
			{
				Verbose(RedactPasswords(samlConfigurations.ToXml().OuterXml));
			}
		}

		/// <summary>
		/// Traces a SAML configuration as XML, with the passwords redacted.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		public static void Verbose(SAMLConfiguration samlConfiguration)
		{
			if (VerboseEnabled)
			{
				Verbose(RedactPasswords(samlConfiguration.ToXml().OuterXml));
			}
		}

		/// <summary>
		/// Hides the values of the password attributes in configuration XML text.
		/// </summary>
		/// <param name="text">The XML text.</param>
		/// <returns>The text with each password attribute value replaced.</returns>
		public static string RedactPasswords(string text)
		{
			if (text == null)
			{
				return null;
			}

			return passwordAttribute.Replace(text, "$1\"" + redactedPassword + "\"");
		}

		/// <summary>
		/// Describes an HTTP cookie.
		/// </summary>
		/// <param name="httpCookie">The HTTP cookie.</param>
		/// <returns>The description.</returns>
		private static string ToString(HttpCookie httpCookie)
		{
			return String.Format("Cookie: {0}={1}, domain={2}, path={3}, expires={4}, secure={5}, HTTP only={6}",
				httpCookie.Name, httpCookie.Value, httpCookie.Domain, httpCookie.Path, httpCookie.Expires, httpCookie.Secure, httpCookie.HttpOnly);
		}
	}
}
