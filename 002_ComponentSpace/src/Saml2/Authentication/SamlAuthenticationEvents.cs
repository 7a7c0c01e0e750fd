using System;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using ComponentSpace.Saml2.Events;

namespace ComponentSpace.Saml2.Authentication
{
    /// <summary>
    /// Specifies SAML authentication events.
    /// </summary>
    public class SamlAuthenticationEvents : SamlServiceProviderEvents
    {
        /// <summary>
        /// Gets or sets the delegate to handle the SSO to be initiated in the SAML authentication handler. The delegate can inspect and change the return URL, relay state and SSO options.
        /// </summary>
        public Func<HttpContext, string, string, ISsoOptions, (string returnUrl, string relayState, ISsoOptions)> OnInitiateSso { get; set; }

        /// <summary>
        /// Gets or sets the delegate to handle the SLO to be initiated in the SAML authentication handler. The delegate can inspect and change the SLO parameters.
        /// </summary>
        public Func<HttpContext, string, string, string, (string returnUrl, string idpName, string relayState)> OnInitiateSlo { get; set; }

        /// <summary>
        /// Gets or sets the delegate to handle the SLO to be sent in the SAML authentication handler. The delegate can inspect and change the SLO data.
        /// </summary>
        public Func<HttpContext, string, string> OnSendSlo { get; set; }

        /// <summary>
        /// Gets or sets the delegate to handle an authentication error. The delegate can inspect the exception and cancel handling the error.
        /// </summary>
        public Func<HttpContext, Exception, bool> OnError { get; set; }
    }
}
