using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Bindings
{
    /// <summary>
    /// An ASP.NET HTTP response.
    /// This implementation represents the outgoing HTTP response.
    /// </summary>
    /// <seealso cref="IHttpResponse"/>
    public class AspNetHttpResponse : IHttpResponse
    {
        IHttpContextAccessor httpContextAccessor;

        /// <summary>
        /// The content type.
        /// </summary>
        public virtual string ContentType
        {
            get
            {
                return httpContextAccessor.HttpContext!.Response.ContentType;
            }
            set
            {
                httpContextAccessor.HttpContext!.Response.ContentType = value;
            }
        }

        /// <summary>
        /// The body.
        /// </summary>
        public virtual System.IO.Stream Body
        {
            get
            {
                return httpContextAccessor.HttpContext!.Response.Body;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="httpContextAccessor">The HTTP context accessor.</param>
        public AspNetHttpResponse(IHttpContextAccessor httpContextAccessor)
        {
            if (httpContextAccessor!.HttpContext is null)
            {
                throw new SamlBindingException("There is no HTTP context.");
            }

            this.httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Add an HTTP response header.
        /// </summary>
        /// <param name="headerName">The header name.</param>
        /// <param name="headerValues">The header values.</param>
        public virtual void AddHeader(string headerName, StringValues headerValues)
        {
            httpContextAccessor.HttpContext!.Response.Headers.Append(headerName, headerValues);
        }

        /// <summary>
        /// Add an HTTP response cookie.
        /// </summary>
        /// <param name="cookieName">The cookie name.</param>
        /// <param name="cookieValue">The cookie value.</param>
        /// <param name="cookieOptions">The cookie options.</param>
        public virtual void AddCookie(string cookieName, string cookieValue, CookieOptions? cookieOptions)
        {
            if (cookieOptions is not null)
            {
                var cookieOptionsAdapter = new Microsoft.AspNetCore.Http.CookieOptions()
                {
                    Domain = cookieOptions.Domain,
                    Path = !string.IsNullOrEmpty(cookieOptions.Path) ? cookieOptions.Path : "/",
                    HttpOnly = cookieOptions.HttpOnly,
                    Secure = cookieOptions.Secure,
                    IsEssential = cookieOptions.IsEssential,
                    SameSite = ConvertSameSiteMode(cookieOptions.SameSite),
                    Expires = cookieOptions.Expires,
                    MaxAge = cookieOptions.MaxAge
                };
                httpContextAccessor.HttpContext!.Response.Cookies.Append(cookieName, cookieValue, cookieOptionsAdapter);
            }
            else
            {
                httpContextAccessor.HttpContext!.Response.Cookies.Append(cookieName, cookieValue);
            }
        }

        /// <summary>
        /// Redirect the HTTP response.
        /// </summary>
        /// <param name="url">The redirect URL.</param>
        public virtual void Redirect(string url)
        {
            httpContextAccessor.HttpContext!.Response.Redirect(url);
        }

        /// <summary>
        /// Convert the SameSiteMode from the SAML implementation to ASP.NET.
        /// </summary>
        /// <param name="sameSiteMode">The SameSiteMode.</param>
        /// <returns>The ASP.NET SameSiteMode.</returns>
        static Microsoft.AspNetCore.Http.SameSiteMode ConvertSameSiteMode(CookieOptions.SameSiteMode sameSiteMode)
        {
            switch (sameSiteMode)
            {
                case CookieOptions.SameSiteMode.None:
                    return Microsoft.AspNetCore.Http.SameSiteMode.None;
                case CookieOptions.SameSiteMode.Lax:
                    return Microsoft.AspNetCore.Http.SameSiteMode.Lax;
                case CookieOptions.SameSiteMode.Strict:
                    return Microsoft.AspNetCore.Http.SameSiteMode.Strict;
                case CookieOptions.SameSiteMode.Unspecified:
                    return Microsoft.AspNetCore.Http.SameSiteMode.Unspecified;
                default:
                    return Microsoft.AspNetCore.Http.SameSiteMode.None;
            }
        }
    }
}
