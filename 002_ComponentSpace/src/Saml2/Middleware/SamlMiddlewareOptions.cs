namespace ComponentSpace.Saml2.Middleware
{
    using System;
    using ComponentSpace.Saml2.Configuration;
    using Microsoft.AspNetCore.Http;

    /// <summary>
    /// The SAML middleware options.
    /// </summary>
    public class SamlMiddlewareOptions
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the delegate used to obtain the configuration name to use.
        /// </summary>
        /// <remarks>
        /// The configuration name is taken from the request query if available.
        /// Otherwise, if neither is provided, the default configuration name is used.
        /// </remarks>
        public Func<HttpContext, string> ConfigurationName { get; set; }

        /// <summary>
        /// Gets or sets the delegate used to obtain the partner name to use.
        /// </summary>
        /// <remarks>
        /// The partner name is taken from the request query if available.
        /// </remarks>
        public Func<HttpContext, string> PartnerName { get; set; }

        /// <summary>
        /// Gets or sets the delegate used to obtain the relay state to use.
        /// </summary>
        /// <remarks>
        /// The relay state is taken from the request query if available.
        /// </remarks>
        public Func<HttpContext, string> RelayState { get; set; }

        /// <summary>
        /// Gets or sets the URL path for initiating single sign-on.
        /// </summary>
        public string InitiateSingleSignOnPath { get; set; } = "/SAML/InitiateSingleSignOn";

        /// <summary>
        /// Gets or sets the URL path for initiating single logout.
        /// </summary>
        public string InitiateSingleLogoutPath { get; set; } = "/SAML/InitiateSingleLogout";

        /// <summary>
        /// Gets or sets the single sign-on service URL path.
        /// </summary>
        public string SingleSignOnServicePath { get; set; } = "/SAML/SingleSignOnService";

        /// <summary>
        /// Gets or sets the single sign-on service completion URL path.
        /// </summary>
        public string SingleSignOnServiceCompletionPath { get; set; } = "/SAML/SingleSignOnServiceCompletion";

        /// <summary>
        /// Gets or sets the single logout service URL path.
        /// </summary>
        public string SingleLogoutServicePath { get; set; } = "/SAML/SingleLogoutService";

        /// <summary>
        /// Gets or sets the single logout service completion URL path.
        /// </summary>
        public string SingleLogoutServiceCompletionPath { get; set; } = "/SAML/SingleLogoutServiceCompletion";

        /// <summary>
        /// Gets or sets the artifact resolution service URL path.
        /// </summary>
        public string ArtifactResolutionServicePath { get; set; } = "/SAML/ArtifactResolutionService";
        
        /// <summary>
        /// Gets or sets the delegate used to obtain the login URL.
        /// </summary>
        /// <remarks>
        /// If the user isn't authenticated, the user is redirected to the login URL.
        /// </remarks>
        public Func<HttpContext, string> LoginUrl { get; set; } = httpContext => "/Identity/Account/Login";

        /// <summary>
        /// Gets or sets the delegate used to obtain the logout URL.
        /// </summary>
        /// <remarks>
        /// When a logout request is received, the user is redirected to the logout URL to log out locally.
        /// </remarks>
        public Func<HttpContext, string> LogoutUrl { get; set; } = httpContext => "/Identity/Account/Logout";

        /// <summary>
        /// Gets or sets the delegate used to obtain the logout completion URL.
        /// </summary>
        /// <remarks>
        /// After SLO has been completed, the user is redirected to the logout completion URL.
        /// The default is the application's home page.
        /// </remarks>
        public Func<HttpContext, string> LogoutCompletionUrl { get; set; } = httpContext => "/";

        /// <summary>
        /// Gets or sets the delegate used to obtain the error URL.
        /// </summary>
        /// <remarks>
        /// If an error occurs, the user is redirected to the error page if the error URL is specified.
        /// Otherwise, the error is propagated.
        /// </remarks>
        public Func<HttpContext, string> ErrorUrl { get; set; } = httpContext => "/Error";

        /// <summary>
        /// Gets or sets the configuration name query parameter.
        /// </summary>
        public string ConfigurationNameParameter { get; set; } = "ConfigurationName";

        /// <summary>
        /// Gets or sets the partner name query parameter.
        /// </summary>
        public string PartnerNameParameter { get; set; } = "PartnerName";

        /// <summary>
        /// Gets or sets the relay state query parameter.
        /// </summary>
        public string RelayStateParameter { get; set; } = "RelayState";
        
        /// <summary>
        /// Gets or sets the correlation ID query parameter.
        /// </summary>
        /// <remarks>
        /// The SAML middleware uses a correlated ID query parameter to keep track of the original request.
        /// In this way, it can correlate the original request with the response, for example.
        /// This is used when single sign-on and single logout are initiated at the SP.
        /// </remarks>
        public string CorrelationIDParameter { get; set; } = "CorrelationID";

        /// <summary>
        /// Gets or sets the return URL query parameter.
        /// </summary>
        /// <remarks>
        /// The return URL query parameter is used to keep track of how to return to the original application URL.
        /// </remarks>
        public string ReturnUrlParameter { get; set; } = "ReturnUrl";

        /// <summary>
        /// Gets or sets the SAML middleware events invoked to control execution at various stages.
        /// </summary>
        public SamlMiddlewareEvents Events { get; set; } = new SamlMiddlewareEvents();

        #endregion
    }
}
