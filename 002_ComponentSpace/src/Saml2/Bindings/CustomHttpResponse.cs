using Microsoft.Extensions.Primitives;

namespace ComponentSpace.Saml2.Bindings
{
    /// <summary>
    /// A custom HTTP response.
    /// You can use this class to represent HTTP responses.
    /// </summary>
    /// <seealso cref="IHttpResponse"/>
    public class CustomHttpResponse : IHttpResponse
    {
        /// <summary>
        /// Gets or sets the content type.
        /// </summary>
        public virtual string ContentType { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        public virtual System.IO.Stream Body { get; set; } = new System.IO.MemoryStream();

        /// <summary>
        /// Add an HTTP response header.
        /// </summary>
        /// <param name="headerName">The header name.</param>
        /// <param name="headerValues">The header values.</param>
        public virtual void AddHeader(string headerName, StringValues headerValues)
        {
        }

        /// <summary>
        /// Add an HTTP response cookie.
        /// </summary>
        /// <param name="cookieName">The cookie name.</param>
        /// <param name="cookieValue">The cookie value.</param>
        /// <param name="cookieOptions">The cookie options.</param>
        public virtual void AddCookie(string cookieName, string cookieValue, CookieOptions? cookieOptions)
        {
        }

        /// <summary>
        /// Redirect the HTTP response.
        /// </summary>
        /// <param name="url">The redirect URL.</param>
        public virtual void Redirect(string url)
        {
        }
    }
}
