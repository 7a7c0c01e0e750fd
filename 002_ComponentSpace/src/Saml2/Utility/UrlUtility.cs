using ComponentSpace.Saml2.Bindings;
using Microsoft.Extensions.Logging;
using System;
using System.Text;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Provides utility methods related to URLs.
	/// </summary>
	public class UrlUtility : IUrlUtility
	{
		private readonly ILogger<UrlUtility> logger;
		private readonly IHttpRequest request;

		/// <summary>
		/// Initializes a new instance of the <see cref="UrlUtility"/> class.
		/// </summary>
		/// <param name="request">The HTTP request.</param>
		/// <param name="loggerFactory">The logger factory.</param>
		public UrlUtility(IHttpRequest request, ILoggerFactory loggerFactory)
		{
			this.logger = loggerFactory.CreateLogger<UrlUtility>();
			this.request = request;
		}

		/// <summary>
		/// Indicates whether the URL is absolute.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>True if the URL is absolute.</returns>
		public bool IsAbsoluteUrl(string url)
		{
			return !String.IsNullOrEmpty(url) &&
				(url.StartsWith(UrlPrefixes.HTTPS, StringComparison.OrdinalIgnoreCase) || url.StartsWith(UrlPrefixes.HTTP, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Convert a relative URL to an absolute URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The absolute URL.</returns>
		/// <remarks>
		/// AWS Elastic Load Balancing converts HTTPS to HTTP. Consequently, the relative URL is constructed with the scheme, host name, application virtual path and URL.
		/// </remarks>
		public string ToAbsoluteUrl(string url)
		{
			if (String.IsNullOrEmpty(url) || IsAbsoluteUrl(url))
			{
				return url;
			}

			var sb = new StringBuilder();

			var scheme = request.IsHttps ? UrlPrefixes.HTTPS : UrlPrefixes.HTTP;

			sb.Append(scheme);
			sb.Append(request.Host);

			if (request.Port != null)
			{
				sb.Append(":" + request.Port.ToString());
			}

			if (!String.IsNullOrEmpty(request.PathBase))
			{
				if (!request.PathBase.StartsWith("/"))
				{
					sb.Append("/");
				}

				sb.Append(request.PathBase);
			}

			if (!url.StartsWith("/"))
			{
				sb.Append("/");
			}

			sb.Append(url);

			return sb.ToString();
		}

		/// <summary>
		/// Convert an HTTP URL to an HTTPS URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <returns>The HTTPS URL.</returns>
		public string ToHttpsUrl(string url)
		{
			if (String.IsNullOrEmpty(url) || !url.StartsWith(UrlPrefixes.HTTP, StringComparison.OrdinalIgnoreCase))
			{
				return url;
			}

			var sb = new StringBuilder();

			sb.Append(UrlPrefixes.HTTPS);
			sb.Append(url.Substring(UrlPrefixes.HTTP.Length));

			return sb.ToString();
		}

		/// <summary>
		/// Appends a path to the URL.
		/// </summary>
		/// <param name="url">The URL.</param>
		/// <param name="path">The path.</param>
		/// <returns>The new URL.</returns>
		public string AppendPath(string url, string path)
		{
			if (String.IsNullOrEmpty(url))
			{
				return path;
			}

			if (String.IsNullOrEmpty(path))
			{
				return url;
			}

			var sb = new StringBuilder();

			sb.Append(url);

			if (!url.EndsWith("/") && !path.StartsWith("/"))
			{
				sb.Append("/");
			}

			if (url.EndsWith("/") && path.StartsWith("/"))
			{
				// Avoid duplicate /.
				sb.Append(path.Substring(1));
			}
			else
			{
				sb.Append(path);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Logs the request. Useful to see what URL has been received by parties.
		/// </summary>
		public void LogRequest()
		{
			LogUtility.Log(this.logger, this.request);
		}

		// Private Types

		private static class UrlPrefixes
		{
			public const string HTTP = "http://";
			public const string HTTPS = "https://";
		}

		private static class XSchemes
		{
			public const string HTTP = "http";
			public const string HTTPS = "https";
		}
	}
}
