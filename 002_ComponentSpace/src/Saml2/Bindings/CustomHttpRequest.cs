using Microsoft.Extensions.Primitives;

namespace ComponentSpace.Saml2.Bindings
{
    /// <summary>
    /// A custom HTTP request.
    /// You can use this class to represent HTTP requests.
    /// </summary>
    /// <seealso cref="IHttpRequest" />
    public class CustomHttpRequest : IHttpRequest
    {
        /// <summary>
        /// Gets or sets whether the request was made by HTTPS.
        /// </summary>
        public virtual bool IsHttps { get; set; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        public virtual string? Protocol { get; set; }

        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        public virtual string Method { get; set; }

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        public virtual string? Host { get; set; }

        /// <summary>
        /// Gets or sets the port.
        /// </summary>
        public virtual int? Port { get; set; }

        /// <summary>
        /// Gets or sets the path base.
        /// </summary>
        public virtual string? PathBase { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        public virtual string? Path { get; set; }

        /// <summary>
        /// Gets or sets the query string.
        /// </summary>
        public virtual string? QueryString { get; set; }

        /// <summary>
        /// Gets the query.
        /// </summary>
        public virtual IDictionary<string, StringValues> Query { get; set; } = new Dictionary<string, StringValues>();

        /// <summary>
        /// Gets the headers.
        /// </summary>
        public virtual IDictionary<string, StringValues> Headers { get; set; } = new Dictionary<string, StringValues>();

        /// <summary>
        /// Gets the cookies.
        /// </summary>
        public virtual IDictionary<string, string> Cookies { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the form body.
        /// </summary>
        public virtual IDictionary<string, StringValues> Form { get; set; } = new Dictionary<string, StringValues>();

        /// <summary>
        /// Gets or sets the content type.
        /// </summary>
        public virtual string? ContentType { get; set; }

        /// <summary>
        /// Gets or sets the content length.
        /// </summary>
        public virtual long? ContentLength { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        public virtual System.IO.Stream Body { get; set; } = new System.IO.MemoryStream();        
    }
}
