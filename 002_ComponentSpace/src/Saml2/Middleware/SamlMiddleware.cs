namespace ComponentSpace.Saml2.Middleware
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ComponentSpace.Saml2.Assertions;
    using ComponentSpace.Saml2.Claims;
    using ComponentSpace.Saml2.Events;
    using ComponentSpace.Saml2.Exceptions;
    using ComponentSpace.Saml2.Protocols;
    using ComponentSpace.Saml2.Utility;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.WebUtilities;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using Microsoft.Extensions.Primitives;

    /// <summary>
    /// The SAML middleware.
    /// </summary>
    public class SamlMiddleware : IMiddleware
    {
        #region Public Methods

        /// <summary>
        /// Initialize an instance of the class.
        /// </summary>
        /// <param name="options">The SAML middleware options.</param>
        /// <param name="samlIdentityProvider">The SAML identity provider.</param>
        /// <param name="samlClaimFactory">The SAML claim factory.</param>
        /// <param name="urlUtility">The URL utility.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public SamlMiddleware(IOptions<SamlMiddlewareOptions> options,
            ISamlIdentityProvider samlIdentityProvider,
            ISamlClaimFactory samlClaimFactory, 
            IUrlUtility urlUtility,
            ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<SamlMiddleware>();

            this.options = options.Value;
            this.samlIdentityProvider = samlIdentityProvider;
            this.samlClaimFactory = samlClaimFactory;
            this.urlUtility = urlUtility;
            
            samlIdentityProvider.Events = this.options.Events;
        }

        /// <summary>
        /// Process a request.
        /// </summary>
        /// <param name="context">The Http context.</param>
        /// <param name="next">The next request delegate.</param>
        public virtual async Task InvokeAsync(HttpContext context, RequestDelegate next)
        {
            try
            {
                // Possibly handle initiate sso.
                if (await HandleInitiateSsoAsync(context))
                    return;

                // Possibly handle initiate slo.
                if (await HandleInitiateSloAsync(context))
                    return;

                // Possibly handle sso.
                if (await HandleSsoAsync(context))
                    return;

                // Possibly handle sso completion.
                if (await HandleSsoCompletionAsync(context))
                    return;

                // Possibly handle slo.
                if (await HandleSloAsync(context))
                    return;

                // Possibly handle slo completion.
                if (await HandleSloCompletionAsync(context))
                    return;

                // Possibly handle artifact.
                if (await HandleArtifactAsync(context))
                    return;

                await next.Invoke(context);
            }
            catch (Exception exception)
            {
                // As a default, the SAML middleware will not suppress exceptions.
                // Exceptions may be handled with the OnError and ErrorUrl options.
                // The OnError delegate can be used to capture the error and return true to indicate that it
                // has handled it and no further error processing is required.
                // Alternatively, the user can be redirect to an error URL using the ErrorUrl option.
                // This ErrorUrl URL _must_ not error or generate an infinite loop.

                logger.LogDebug(exception, "An exception has been caught by the SAML middleware.");

                if (options?.Events?.OnError != null && options.Events.OnError(context, exception))
                {
                    // The error delegate has assumed responsibility for the error/response.
                    logger.LogDebug("The error delegate has assumed responsibility for processing the error.");
                    return;
                }

                string errorUrl = GetErrorUrl(context);

                if (string.IsNullOrEmpty(errorUrl))
                    // No error URL so simply rethrow, passing responsibility to the app to handle the error.
                    throw;

                errorUrl = UpdatePathBase(context.Request.PathBase, errorUrl);

                logger.LogDebug($"The user is being redirected to {errorUrl}.");

                context.Response.Redirect(errorUrl);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handle the initiate SSO request.
        /// </summary>
        /// <param name="context">Http context.</param>
        /// <returns>true if completed; otherwise, false.</returns>
        private async Task<bool> HandleInitiateSsoAsync(HttpContext context)
        {
            if (!context.Request.Path.Value.Equals(options.InitiateSingleSignOnPath, StringComparison.OrdinalIgnoreCase))
                return false;

            logger.LogDebug($"The SAML middleware is receiving an initiate single sign-on request at {context.Request.Path.Value}{context.Request.QueryString}.");

            if (context.User.Identity.IsAuthenticated)
            {
                // The user is authenticated.
                await SetConfigurationNameAsync(context);

                string partnerName = GetPartnerName(context);
                string nameID = samlClaimFactory.CreateSamlUserID(partnerName, context.User);
                IList<SamlAttribute> samlAttributes = samlClaimFactory.CreateSamlAttributes(partnerName, context.User);
                string returnUrl = UpdatePathBase(context.Request.PathBase, GetReturnUrl(context));

                if (string.IsNullOrEmpty(returnUrl))
                    returnUrl = GetRelayState(context);

                string sloBinding = null;
                string nameIDFormat = null;

                if (options?.Events?.OnInitiateSso != null)
                {
                    // Use the delegate to update the parameters.
                    (partnerName, nameID, samlAttributes, returnUrl, sloBinding, nameIDFormat) =
                        options.Events.OnInitiateSso(context, partnerName, nameID, samlAttributes, returnUrl, sloBinding, nameIDFormat);
                }

                await samlIdentityProvider.InitiateSsoAsync(partnerName, nameID, samlAttributes, returnUrl, nameIDFormat: nameIDFormat);
            }
            else
            {
                // The user isn't logged in so redirect to the login page.

                // Create the SSO completion file path and query, passing any query string parameters.
                string singleSignOnServiceCompletionPath = UpdatePathBase(context.Request.PathBase,
                    $"{options.SingleSignOnServiceCompletionPath}{context.Request.QueryString}");

                string loginUrl = UpdatePathBase(context.Request.PathBase, GetLoginUrl(context));
                loginUrl = QueryHelpers.AddQueryString(loginUrl, options.ReturnUrlParameter, singleSignOnServiceCompletionPath);

                logger.LogDebug($"The user is being redirected to the login page at {loginUrl}.");

                context.Response.Redirect(loginUrl);
            }

            return true;
        }

        /// <summary>
        /// Handle the initiate SLO request.
        /// </summary>
        /// <param name="context">Http context.</param>
        /// <returns>true if completed; otherwise, false.</returns>
        private async Task<bool> HandleInitiateSloAsync(HttpContext context)
        {
            // Not required but can used to demonstrate initiate single logout.
            // Not logging out would mean having to wait for the session to expire.
            if (!context.Request.Path.Value.Equals(options.InitiateSingleLogoutPath, StringComparison.OrdinalIgnoreCase))
                return false;

            logger.LogDebug($"The SAML middleware is receiving an initiate single logout request at {context.Request.Path.Value}{context.Request.QueryString}.");

            // Logout from a service can be invoked from a logout page.
            // The user may or may not be authenticated.

            await SetConfigurationNameAsync(context);
            ISsoStatus ssoStatus = await samlIdentityProvider.GetStatusAsync();

            string returnUrl = GetReturnUrl(context);
            string relayState = IsLocalUrl(returnUrl) ? UpdatePathBase(context.Request.PathBase, returnUrl) : null;

            if (string.IsNullOrEmpty(relayState))
                relayState = GetLogoutCompletionUrl(context);

            // Check whether SSO has taken place.
            if (await ssoStatus.CanSloAsync())
            {
                // User logged in via SSO.
                string partnerName = null;

                if (options?.Events?.OnInitiateSlo != null)
                {
                    // Use the delegate to update the parameters.
                    (partnerName, relayState) =
                        options.Events.OnInitiateSlo(context, partnerName, relayState);
                }

                await samlIdentityProvider.InitiateSloAsync(relayState: relayState);
            }
            else
            {
                // User not logged in via SSO.
                // Not fatal if already logged out, but no SLO is possible.
                relayState = UpdatePathBase(context.Request.PathBase, relayState);

                logger.LogDebug($"The user is being redirected to {relayState}.");

                context.Response.Redirect(relayState);
            }

            return true;
        }

        /// <summary>
        /// Handle the SSO request.
        /// </summary>
        /// <param name="context">Http context.</param>
        /// <returns>true if completed; otherwise, false.</returns>
        private async Task<bool> HandleSsoAsync(HttpContext context)
        {
            if (!context.Request.Path.Value.Equals(options.SingleSignOnServicePath, StringComparison.OrdinalIgnoreCase))
                return false;

            logger.LogDebug($"The SAML middleware is receiving a SAML authn request at {context.Request.Path.Value}.");

            await SetConfigurationNameAsync(context);

            IIdpSsoResult ssoResult = await samlIdentityProvider.ReceiveSsoAsync();

            // Respond to the SAML authn request.
            if (context.User.Identity.IsAuthenticated)
            {
                await SetConfigurationNameAsync(context);

                string nameID = samlClaimFactory.CreateSamlUserID(ssoResult.PartnerName, context.User);
                IList<SamlAttribute> samlAttributes = samlClaimFactory.CreateSamlAttributes(ssoResult.PartnerName, context.User);
                string sloBinding = null;
                string nameIDFormat = null;
                Status status = null;

                if (options?.Events?.OnSendSso != null)
                {
                    // Use the delegate to update the parameters.
                    (nameID, samlAttributes, sloBinding, nameIDFormat, status) =
                        options.Events.OnSendSso(context, nameID, samlAttributes, sloBinding, nameIDFormat);
                }

                if (status != null)
                    await samlIdentityProvider.SendSsoAsync(status, ssoResult.CorrelationID);
                else
                    await samlIdentityProvider.SendSsoAsync(nameID, samlAttributes, nameIDFormat: nameIDFormat, correlationID: ssoResult.CorrelationID);
            }
            else
            {
                // The user isn't logged in so redirect to the login page.

                // Create the SSO completion URL.
                string singleSignOnServiceCompletionPath = UpdatePathBase(context.Request.PathBase, options.SingleSignOnServiceCompletionPath);
                singleSignOnServiceCompletionPath = QueryHelpers.AddQueryString(
                    singleSignOnServiceCompletionPath, options.CorrelationIDParameter, ssoResult.CorrelationID);

                string loginUrl = UpdatePathBase(context.Request.PathBase, GetLoginUrl(context));
                loginUrl = QueryHelpers.AddQueryString(loginUrl, options.ReturnUrlParameter, singleSignOnServiceCompletionPath);

                logger.LogDebug($"The user is being redirected to the login page at {loginUrl}.");

                context.Response.Redirect(loginUrl);
            }

            return true;
        }

        /// <summary>
        /// Handle the SSO completion.
        /// </summary>
        /// <param name="context">Http context.</param>
        /// <returns>true if completed; otherwise, false.</returns>
        private async Task<bool> HandleSsoCompletionAsync(HttpContext context)
        {
            if (!context.Request.Path.Value.Equals(options.SingleSignOnServiceCompletionPath, StringComparison.OrdinalIgnoreCase))
                return false;

            logger.LogDebug($"The SAML middleware is completing SSO at {context.Request.Path.Value}{context.Request.QueryString}.");

            if (!context.User.Identity.IsAuthenticated)
            {
                logger.LogDebug("The SAML middleware cannot complete SSO as the user isn't authenticated.");
                throw new SamlException("SAML SSO cannot be completed as the user isn't authenticated.");
            }

            await SetConfigurationNameAsync(context);

            string correlationID = GetCorrelationID(context);

            ISsoStatus ssoStatus = await samlIdentityProvider.GetStatusAsync();
            string partnerName = correlationID != null ? ssoStatus.GetPartnerPendingResponse(correlationID) : GetPartnerName(context);
            string nameID = samlClaimFactory.CreateSamlUserID(partnerName, context.User);
            IList<SamlAttribute> samlAttributes = samlClaimFactory.CreateSamlAttributes(partnerName, context.User);
            string sloBinding = null;
            string nameIDFormat = null;

            if (correlationID != null)
            {
                // SP initiated SSO.
                Status status = null;

                if (options?.Events?.OnSendSso != null)
                {
                    // Use the delegate to update the parameters.
                    (nameID, samlAttributes, sloBinding, nameIDFormat, status) =
                        options.Events.OnSendSso(context, nameID, samlAttributes, sloBinding, nameIDFormat);
                }

                if (status != null)
                    await samlIdentityProvider.SendSsoAsync(status, correlationID);
                else
                    await samlIdentityProvider.SendSsoAsync(nameID, samlAttributes, nameIDFormat: nameIDFormat, correlationID: correlationID);
            }
            else
            {
                // IdP initiated SSO.
                string returnUrl = UpdatePathBase(context.Request.PathBase, GetReturnUrl(context));

                if (string.IsNullOrEmpty(returnUrl))
                    returnUrl = GetRelayState(context);

                if (options?.Events?.OnInitiateSso != null)
                {
                    // Use the delegate to update the parameters.
                    (partnerName, nameID, samlAttributes, returnUrl, sloBinding, nameIDFormat) =
                        options.Events.OnInitiateSso(context, partnerName, nameID, samlAttributes, returnUrl, sloBinding, nameIDFormat);
                }

                await samlIdentityProvider.InitiateSsoAsync(partnerName, nameID, samlAttributes, returnUrl, nameIDFormat: nameIDFormat);
            }

            return true;
        }

        /// <summary>
        /// Handle the SLO request.
        /// </summary>
        /// <param name="context">Http context.</param>
        /// <returns>true if completed; otherwise, false.</returns>
        private async Task<bool> HandleSloAsync(HttpContext context)
        {
            if (!context.Request.Path.Value.Equals(options.SingleLogoutServicePath, StringComparison.OrdinalIgnoreCase))
                return false;

            logger.LogDebug($"The SAML middleware is receiving a SAML logout message at {context.Request.Path.Value}.");

            await SetConfigurationNameAsync(context);
            ISloResult sloResult = await samlIdentityProvider.ReceiveSloAsync();

            if (sloResult.IsResponse)
            {
                if (sloResult.HasCompleted)
                {
                    // SLO has completed at the identity provider.
                    string relayState = sloResult.RelayState;

                    if (string.IsNullOrEmpty(relayState))
                        relayState = GetLogoutCompletionUrl(context);

                    relayState = UpdatePathBase(context.Request.PathBase, relayState);

                    logger.LogDebug($"The user is being redirected to {relayState}.");

                    context.Response.Redirect(relayState);
                }
            }
            else
            {
                // SLO is being initiated by the service provider.

                // Create the SLO completion URL.
                string singleLogoutServiceCompletionPath = UpdatePathBase(context.Request.PathBase, options.SingleLogoutServiceCompletionPath);
                singleLogoutServiceCompletionPath = QueryHelpers.AddQueryString(singleLogoutServiceCompletionPath, options.CorrelationIDParameter, sloResult.CorrelationID);

                string logoutUrl = UpdatePathBase(context.Request.PathBase, GetLogoutUrl(context));
                logoutUrl = QueryHelpers.AddQueryString(logoutUrl, options.ReturnUrlParameter, singleLogoutServiceCompletionPath);

                logger.LogDebug($"The user is being redirected to the logout page at {logoutUrl}.");

                context.Response.Redirect(logoutUrl);
            }

            return true;
        }

        /// <summary>
        /// Handle the SLO completion.
        /// </summary>
        /// <param name="context">Http context.</param>
        /// <returns>true if completed; otherwise, false.</returns>
        private async Task<bool> HandleSloCompletionAsync(HttpContext context)
        {
            if (!context.Request.Path.Value.Equals(options.SingleLogoutServiceCompletionPath, StringComparison.OrdinalIgnoreCase))
                return false;

            logger.LogDebug($"The SAML middleware is completing SLO at {context.Request.Path.Value}.");

            await SetConfigurationNameAsync(context);

            string partnerName = null;

            if (options?.Events?.OnSendSlo != null)
            {
                // Use the delegate to update the parameters.
                partnerName = options.Events.OnSendSlo(context, partnerName);
            }

            string correlationID = GetCorrelationID(context);

            await samlIdentityProvider.SendSloAsync(correlationID: correlationID);

            return true;
        }

        /// <summary>
        /// Handle the artifact resolution service request.
        /// </summary>
        /// <param name="context">Http context.</param>
        /// <returns>true if completed; otherwise, false.</returns>
        private async Task<bool> HandleArtifactAsync(HttpContext context)
        {
            if (!context.Request.Path.Value.Equals(options.ArtifactResolutionServicePath, StringComparison.OrdinalIgnoreCase))
                return false;

            logger.LogDebug($"The SAML middleware is receiving a SAML artifact resolve request at {context.Request.Path.Value}.");

            await SetConfigurationNameAsync(context);
            await samlIdentityProvider.ResolveArtifactAsync();

            return true;
        }

        private Task SetConfigurationNameAsync(HttpContext context)
        {
            string configurationName = GetConfigurationName(context);

            if (string.IsNullOrEmpty(configurationName))
                return Task.CompletedTask;

            return samlIdentityProvider.SetConfigurationNameAsync(configurationName);
        }

        private string GetConfigurationName(HttpContext context)
        {
            Dictionary<string, StringValues> queryParameters = QueryHelpers.ParseQuery(context.Request.QueryString.Value);

            if (queryParameters.ContainsKey(options.ConfigurationNameParameter))
                return queryParameters[options.ConfigurationNameParameter];

            return options.ConfigurationName != null ? options.ConfigurationName(context) : null;
        }

        private string GetPartnerName(HttpContext context)
        {
            Dictionary<string, StringValues> queryParameters = QueryHelpers.ParseQuery(context.Request.QueryString.Value);

            if (queryParameters.ContainsKey(options.PartnerNameParameter))
                return queryParameters[options.PartnerNameParameter];

            return options.PartnerName != null ? options.PartnerName(context) : null;
        }

        private string GetRelayState(HttpContext context)
        {
            Dictionary<string, StringValues> queryParameters = QueryHelpers.ParseQuery(context.Request.QueryString.Value);

            if (queryParameters.ContainsKey(options.RelayStateParameter))
                return queryParameters[options.RelayStateParameter];

            return options.RelayState != null ? options.RelayState(context) : null;
        }

        private string GetLoginUrl(HttpContext context)
        {
            return options.LoginUrl == null ? "/Identity/Account/Login" : options.LoginUrl(context);
        }

        private string GetLogoutUrl(HttpContext context)
        {
            return options.LogoutUrl == null ? "/Identity/Account/Logout" : options.LogoutUrl(context);
        }

        private string GetLogoutCompletionUrl(HttpContext context)
        {
            return options.LogoutCompletionUrl == null ? "/" : options.LogoutCompletionUrl(context);
        }

        private string GetErrorUrl(HttpContext context)
        {
            return options.ErrorUrl == null ? null : options.ErrorUrl(context);
        }

        private string GetCorrelationID(HttpContext context)
        {
            Dictionary<string, StringValues> queryParameters = QueryHelpers.ParseQuery(context.Request.QueryString.Value);
            return queryParameters.ContainsKey(options.CorrelationIDParameter) ? (string)queryParameters[options.CorrelationIDParameter] : null;
        }

        private string GetReturnUrl(HttpContext context)
        {
            Dictionary<string, StringValues> queryParameters = QueryHelpers.ParseQuery(context.Request.QueryString.Value);
            return queryParameters.ContainsKey(options.ReturnUrlParameter) ? (string)queryParameters[options.ReturnUrlParameter] : null;
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url[0] != '/')
                return false;

            if (url.Length > 1 && (url[1] == '/' || url[1] == '\\'))
                return false;

            foreach (char c in url)
            {
                if (char.IsControl(c))
                    return false;
            }

            return true;
        }

        private string UpdatePathBase(string pathBase, string url)
        {
            if (string.IsNullOrEmpty(pathBase) || string.IsNullOrEmpty(url) || urlUtility.IsAbsoluteUrl(url))
                return url;

            logger.LogDebug($"The URL {url} is being updated with the path base {pathBase}.");

            if (url.StartsWith(pathBase, StringComparison.OrdinalIgnoreCase))
                url = url.Substring(pathBase.Length);

            return urlUtility.AppendPath(pathBase, url);
        }

        #endregion

        #region Private Data Members

        private readonly ILogger<SamlMiddleware> logger;
        private readonly SamlMiddlewareOptions options;
        private readonly ISamlIdentityProvider samlIdentityProvider;
        private readonly ISamlClaimFactory samlClaimFactory;
        private readonly IUrlUtility urlUtility;

        #endregion
    }
}
