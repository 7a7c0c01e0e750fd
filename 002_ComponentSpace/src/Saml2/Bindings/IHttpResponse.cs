using System.IO;
using Microsoft.AspNetCore.Http;

namespace ComponentSpace.Saml2.Bindings
{
	/// <summary>
	/// Define the HTTP response.
	/// </summary>
	public interface IHttpResponse
	{
		/// <summary>
		/// Get/set the response's content type.
		/// </summary>
		string ContentType { get; set; }

		/// <summary>
		/// Get the response body.
		/// </summary>
		Stream Body { get; }

		/// <summary>
		/// Add a response header.
		/// </summary>
		/// <param name="headerName">The header name.</param>
		/// <param name="headerValues">The header value.</param>
		void AddHeader(string headerName, Microsoft.Extensions.Primitives.StringValues headerValues);

		/// <summary>
		/// Add a response cookie.
		/// </summary>
		/// <param name="cookieName">The cookie name.</param>
		/// <param name="cookieValue">The cookie value.</param>
		/// <param name="cookieOptions">The cookie options.</param>
		void AddCookie(string cookieName, string cookieValue, CookieOptions cookieOptions);

		/// <summary>
		/// The response redirect.
		/// </summary>
		/// <param name="url">The URL to redirect to.</param>
		void Redirect(string url);
	}
}
