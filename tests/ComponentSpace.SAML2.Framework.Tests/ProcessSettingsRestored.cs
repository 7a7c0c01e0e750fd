using System;
using System.Web;
using ComponentSpace.SAML2.Data;

namespace ComponentSpace.SAML2.Tests
{
    /// <summary>
    /// The library keeps the HTTP context, the SSO session store and the session-ID delegate process-wide: a test class
    /// of this base puts back after each test what it found, so that no test's result depends on which ran before it.
    /// </summary>
    public abstract class ProcessSettingsRestored : IDisposable
    {
        private readonly HttpContextBase httpContext = SAML.HttpContext;
        private readonly ISSOSessionStore ssoSessionStore = SAMLController.SSOSessionStore;
        private readonly SessionIDDelegate sessionIDDelegate = SessionIDDelegates.SessionIDDelegate;

        public void Dispose()
        {
            SAML.HttpContext = httpContext;
            SAMLController.SSOSessionStore = ssoSessionStore;
            SessionIDDelegates.SessionIDDelegate = sessionIDDelegate;
        }
    }
}
