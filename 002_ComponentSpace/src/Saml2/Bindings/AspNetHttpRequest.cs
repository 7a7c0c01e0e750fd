/*
 * Adapts the current ASP.NET Core request to IHttpRequest, so that binding code can read it
 * without depending on HttpContext directly. Each property goes back through the stored accessor
 * on every read rather than copying values at construction, so it reflects whichever context the
 * accessor holds at that moment. The collection properties build a new dictionary on each read, so
 * changes made to a returned dictionary never reach the request.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Bindings
{
    /// <summary>
    /// An ASP.NET HTTP request.
    /// This implementation represents the incoming HTTP request.
    /// </summary>
    /// <seealso cref="IHttpRequest" />
    public class AspNetHttpRequest : IHttpRequest
    {
        /// <summary>
        /// The accessor is kept instead of a captured HttpContext. The constructor has already
        /// confirmed that a context existed, and the getters rely on that through the
        /// null-forgiving operator.
        /// </summary>
        IHttpContextAccessor httpContextAccessor;

        /// <summary>
        /// Indicates whether the request was made by HTTPS.
        /// </summary>
        public virtual bool IsHttps
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.IsHttps;
            }
        }

        /// <summary>
        /// The protocol.
        /// </summary>
        public virtual string Protocol
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.Protocol;
            }
        }

        /// <summary>
        /// The method.
        /// </summary>
        public virtual string Method
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.Method;
            }
        }

        /// <summary>
        /// The host.
        /// </summary>
        public virtual string? Host
        {
            get
            {
                // HostString.Host gives the host name without any port, so a Host header of
                // "h:8443" gives "h" here and 8443 from Port.
                return httpContextAccessor.HttpContext!.Request.Host.Host;
            }
        }

        /// <summary>
        /// The port.
        /// </summary>
        public virtual int? Port
        {
            get
            {
                // This is null when the Host header carries no explicit port; no scheme default
                // such as 443 is filled in.
                return httpContextAccessor.HttpContext!.Request.Host.Port;
            }
        }

        /// <summary>
        /// The path base.
        /// </summary>
        public virtual string PathBase
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.PathBase.Value;
            }
        }

        /// <summary>
        /// The path.
        /// </summary>
        public virtual string? Path
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.Path.Value;
            }
        }

        /// <summary>
        /// The query string.
        /// </summary>
        public virtual string? QueryString
        {
            get
            {
                // ASP.NET Core includes the leading '?' in this value, for example "?ID=abc", and
                // the parameter parsing used by the URI binding accepts that prefix.
                return httpContextAccessor.HttpContext!.Request.QueryString.Value;
            }
        }

        /// <summary>
        /// The query.
        /// </summary>
        public virtual IDictionary<string, StringValues> Query
        {
            get
            {
                // The copy uses the default case-sensitive comparer, unlike ASP.NET Core's
                // case-insensitive query collection, so a lookup for "ID" will not find a key sent
                // as "id". A repeated key such as "a=1&a=2" stays as one key with two StringValues
                // entries.
                var queryDictionary = new Dictionary<string, StringValues>();

                foreach (string key in httpContextAccessor.HttpContext!.Request.Query.Keys)
                {
                    queryDictionary[key] = httpContextAccessor.HttpContext!.Request.Query[key];
                }

                return queryDictionary;
            }
        }

        /// <summary>
        /// The headers.
        /// </summary>
        public virtual IDictionary<string, StringValues> Headers
        {
            get
            {
                var headersDictionary = new Dictionary<string, StringValues>();

                // This is the same case-sensitive copy as Query, so a lookup for "Content-Type"
                // will not match a header whose key arrived as "content-type".
                foreach (string key in httpContextAccessor.HttpContext!.Request.Headers.Keys)
                {
                    headersDictionary[key] = httpContextAccessor.HttpContext!.Request.Headers[key];
                }

                return headersDictionary;
            }
        }

        /// <summary>
        /// The cookies.
        /// </summary>
        public virtual IDictionary<string, string> Cookies
        {
            get
            {
                var cookiesDictionary = new Dictionary<string, string>();

                foreach (string key in httpContextAccessor.HttpContext!.Request.Cookies.Keys)
                {
                    cookiesDictionary[key] = httpContextAccessor.HttpContext!.Request.Cookies[key];
                }

                return cookiesDictionary;
            }
        }

        /// <summary>
        /// The form body.
        /// </summary>
        public virtual IDictionary<string, StringValues> Form
        {
            get
            {
                var formDictionary = new Dictionary<string, StringValues>();

                // Reading Request.Form makes ASP.NET Core read and parse the body, and it throws
                // when the request's content type is not a form; that exception propagates out of
                // this getter.
                foreach (string key in httpContextAccessor.HttpContext!.Request.Form.Keys)
                {
                    formDictionary[key] = httpContextAccessor.HttpContext!.Request.Form[key];
                }


                return formDictionary;
            }
        }

        /// <summary>
        /// The content type.
        /// </summary>
        public virtual string? ContentType
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.ContentType;
            }
        }

        /// <summary>
        /// The content length.
        /// </summary>
        public virtual long? ContentLength
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.ContentLength;
            }
        }

        /// <summary>
        /// The body.
        /// </summary>
        public virtual System.IO.Stream Body
        {
            get
            {
                return httpContextAccessor.HttpContext!.Request.Body;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public AspNetHttpRequest(IHttpContextAccessor httpContextAccessor)
        {
            // The check happens once, here, so that building the adapter outside a request fails
            // at once with a SAML binding exception rather than later on a property read.
            if (httpContextAccessor!.HttpContext is null)
            {
                throw new SamlBindingException("There is no HTTP context.");
            }

            this.httpContextAccessor = httpContextAccessor;
        }
    }
}
