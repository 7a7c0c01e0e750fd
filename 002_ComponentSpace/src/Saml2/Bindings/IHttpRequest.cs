using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Primitives;

namespace ComponentSpace.Saml2.Bindings
{
	/// <summary>
	/// Define the HTTP request.
	/// </summary>
	public interface IHttpRequest
	{
		/// <summary>
		/// Is the request HTTPS?
		/// </summary>
		bool IsHttps { get; }

		/// <summary>
		/// The request protocol.
		/// </summary>
		string Protocol { get; }

		/// <summary>
		/// The request method.
		/// </summary>
		string Method { get; }

		/// <summary>
		/// The request URL host.
		/// </summary>
		string Host { get; }

		/// <summary>
		/// The request URL port.
		/// </summary>
		int? Port { get; }

		/// <summary>
		/// The request URL path base.
		/// </summary>
		string PathBase { get; }

		/// <summary>
		/// The request URL path.
		/// </summary>
		string Path { get; }

		/// <summary>
		/// The request query string.
		/// </summary>
		string QueryString { get; }

		/// <summary>
		/// The request query.
		/// </summary>
		IDictionary<string, StringValues> Query { get; }

		/// <summary>
		/// The request headers.
		/// </summary>
		IDictionary<string, StringValues> Headers { get; }

		/// <summary>
		/// The request cookies.
		/// </summary>
		IDictionary<string, string> Cookies { get; }

		/// <summary>
		/// The request form.
		/// </summary>
		IDictionary<string, StringValues> Form { get; }

		/// <summary>
		/// The request content type.
		/// </summary>
		string ContentType { get; }

		/// <summary>
		/// The request content length.
		/// </summary>
		long? ContentLength { get; }

		/// <summary>
		/// The request body.
		/// </summary>
		Stream Body { get; }
	}
}
