using System;
using System.Web;
using System.Web.SessionState;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
    /// <summary>
    /// The session ID delegates used to get the session ID.
    /// </summary>
    public static class SessionIDDelegates
    {
		private static SessionIDDelegate sessionIDDelegate = new SessionIDDelegate(GetSessionIDFromSAMLCookie);
		private static AddSAMLCookieDelegate addSAMLCookieDelegate = new AddSAMLCookieDelegate(AddSAMLCookie);

        /// <summary>
        /// Create a cookie using the options.
        /// </summary>
        private static HttpCookie CreateSAMLCookie(string sessionID)
        {
            // The session ID value must be a valid cookie value.
            HttpCookie httpCookie = new HttpCookie(SAMLCookieOptions.Name, sessionID);

            httpCookie.Domain = SAMLCookieOptions.Domain;

            // The path must be set, but cannot be an empty string.
            httpCookie.Path = !String.IsNullOrEmpty(SAMLCookieOptions.Path) ? 
                SAMLCookieOptions.Path : "/";

            httpCookie.HttpOnly = SAMLCookieOptions.HttpOnly;
            httpCookie.Secure = SAMLCookieOptions.Secure;
            httpCookie.SameSite = SAMLCookieOptions.SameSite;

            if (SAMLCookieOptions.Expiry != TimeSpan.Zero)
            {
                httpCookie.Expires = DateTime.Now.Add(SAMLCookieOptions.Expiry);
            }

            return httpCookie;
        }

        /// <summary>
        /// Add a SAML cookie.
        /// </summary>
        private static void AddSAMLCookie(HttpCookie httpCookie)
        {
            string userAgent = SAML.GetHttpContext().Request.Headers["User-Agent"];

            bool supportsSameSiteNone = SameSiteNone.IsSupported(userAgent);

            if (!supportsSameSiteNone)
            {
                Diagnostics.Verbose("The browser \"{0}\" doesn't support the SameSite=None cookie attribute.", userAgent);
            }

            // If no SameSite attributed is specified and it's not supported, use an invalid value to suppress setting.
            if (httpCookie.SameSite == SameSiteMode.None && !supportsSameSiteNone)
            {
                // -1 used for suppression.
                httpCookie.SameSite = (SameSiteMode)(-1);
            }

            SAML.GetHttpContext().Response.Cookies.Set(httpCookie);
        }

		/// <summary>
		/// Get or set the delegate used to set the session ID.
		/// </summary>
		public static SessionIDDelegate SessionIDDelegate
		{
			get
			{
				return sessionIDDelegate;
			}
			set
			{
				sessionIDDelegate = value;
			}
		}

		/// <summary>
		/// Get or set the delegate used to add the SAML cookie.
		/// </summary>
		public static AddSAMLCookieDelegate AddSAMLCookieDelegate
		{
			get
			{
				return addSAMLCookieDelegate;
			}
			set
			{
				addSAMLCookieDelegate = value;
			}
		}

		/// <summary>
		/// Get the HTTP Session state session ID to be used as the identifier for the identity and service provider session states.
		/// The provider session states are persisted in the HTTP Session state for the lifetime of the HTTP Session state.
		/// </summary>
		public static string GetSessionIDFromHttpSessionState()
		{
			HttpSessionStateBase httpSessionState = SAML.GetHttpSessionState();
			string sessionID = httpSessionState.SessionID;

			if (String.IsNullOrEmpty((string)httpSessionState[sessionID]))
			{
				httpSessionState[sessionID] = sessionID;
			}

			return sessionID;
		}

		/// <summary>
		/// Get the ASP.NET Anonymous identification to be used as the identifier for the identity and service provider session states.
		/// The provider session states are persisted in a database using the store.
		/// </summary>
		public static string GetSessionIDFromAnonymousID()
		{
			string anonymousID = SAML.GetHttpContext().Request.AnonymousID;

			if (String.IsNullOrEmpty(anonymousID))
			{
				throw new SAMLEnvironmentException("There is no anonymous ID as ASP.NET anonymous identification is not enabled.");
			}

			return anonymousID;
		}

		/// <summary>
		/// Get the SAML cookie value, stored in a persistent cookie, to be used as the identifier for the identity and service provider session states.
		/// The provider session states are persisted in a database using the store.
		/// </summary>
		public static string GetSessionIDFromSAMLCookie()
		{
			string sessionID = null;

			HttpCookie requestCookie = SAML.GetHttpContext().Request.Cookies[SAMLCookieOptions.Name];

			if ((requestCookie != null) && !String.IsNullOrEmpty(requestCookie.Value))
			{
				sessionID = requestCookie.Value;

				// Refresh the SAML cookie.
                if (SAMLCookieOptions.RefreshExpiry && SAMLCookieOptions.Expiry != TimeSpan.Zero)
				{
                    HttpCookie httpCookie = CreateSAMLCookie(sessionID);
                    AddSAMLCookieDelegate(httpCookie);
                }
            }
			else
			{
				HttpCookie responseCookie = SAML.GetHttpContext().Response.Cookies[SAMLCookieOptions.Name];

				if ((responseCookie != null) && !String.IsNullOrEmpty(responseCookie.Value))
				{
					sessionID = responseCookie.Value;
				}
				else
				{
					sessionID = Guid.NewGuid().ToString();

					// Set the SAML cookie.
                    HttpCookie httpCookie = CreateSAMLCookie(sessionID);
                    AddSAMLCookieDelegate(httpCookie);

                    Diagnostics.Verbose("The {0} {1} cookie with value {2} has been set.",
						SAMLCookieOptions.Name,
                        httpCookie.Expires != DateTime.MinValue ? "permanent" : "session", 
						sessionID);
					Diagnostics.Verbose(httpCookie);
				}
			}

			return sessionID;
		}
	}
}
