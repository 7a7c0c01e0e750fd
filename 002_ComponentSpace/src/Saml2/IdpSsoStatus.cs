using System.Linq;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Configuration.Resolver;
using ComponentSpace.Saml2.Session.State;

namespace ComponentSpace.Saml2
{
    /// <summary>
    /// Identity provider SSO status.
    /// </summary>
    internal class IdpSsoStatus : ISsoStatus
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IdpSsoStatus"/> class.
        /// </summary>
        public IdpSsoStatus(ISamlConfigurationResolver samlConfigurationResolver, SamlState samlState)
        {
            this.samlConfigurationResolver = samlConfigurationResolver;
            this.samlState = samlState;
        }

        /// <summary>
        /// True if single sign-on. False otherwise.
        /// </summary>
        /// <returns>True if single sign-on. False otherwise.</returns>
        public bool IsSso()
        {
            return samlState.IdentityProviderSessionState != null && samlState.IdentityProviderSessionState.SsoSessions.Count > 0;
        }

        /// <summary>
        /// True if single sign-on to a partner. False otherwise.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <returns>True if single sign-on. False otherwise.</returns>
        public bool IsSso(string partnerName)
        {
            return samlState.IdentityProviderSessionState != null && samlState.IdentityProviderSessionState.SsoSessions.ContainsKey(partnerName);
        }

        /// <summary>
        /// True if single sign-on completion is pending. False otherwise.
        /// </summary>
        /// <returns>True if single sign-on completion is pending. False otherwise.</returns>
        /// <remarks>
        /// This indicates a SAML response to the partner service provider is pending.
        /// </remarks>
        public bool IsSsoCompletionPending()
        {
            if (samlState.IdentityProviderSessionState == null || samlState.IdentityProviderSessionState.PendingResponseStates == null)
                return false;

            return samlState.IdentityProviderSessionState.PendingResponseStates.Values.Any(p => p.Action == PendingAction.SendSamlResponse);
        }

        /// <summary>
        /// True if single sign-on completion is pending. False otherwise.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <returns>True if single sign-on completion is pending. False otherwise.</returns>
        /// <remarks>
        /// This indicates a SAML response to the partner service provider is pending.
        /// </remarks>
        public bool IsSsoCompletionPending(string partnerName)
        {
            if (samlState.IdentityProviderSessionState == null || samlState.IdentityProviderSessionState.PendingResponseStates == null)
                return false;

            return samlState.IdentityProviderSessionState.PendingResponseStates.Values.Any(p => p.Action == PendingAction.SendSamlResponse && p.PartnerName == partnerName);
        }

        /// <summary>
        /// True if single logout completion is pending. False otherwise.
        /// </summary>
        /// <returns>True if single logout completion is pending. False otherwise.</returns>
        public bool IsSloCompletionPending()
        {
            if (samlState.IdentityProviderSessionState == null || samlState.IdentityProviderSessionState.PendingResponseStates == null)
                return false;

            return samlState.IdentityProviderSessionState.PendingResponseStates.Values.Any(p =>
                                                                                            p.Action == PendingAction.SendLogoutResponse ||
                                                                                            p.Action == PendingAction.ReceiveLogoutResponse);
        }

        /// <summary>
        /// True if single logout completion is pending. False otherwise.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <returns>True if single logout completion is pending. False otherwise.</returns>
        public bool IsSloCompletionPending(string partnerName)
        {
            if (samlState.IdentityProviderSessionState == null || samlState.IdentityProviderSessionState.PendingResponseStates == null)
                return false;

            return samlState.IdentityProviderSessionState.PendingResponseStates.Values.Any(p =>
                                                                                           (p.Action == PendingAction.SendLogoutResponse ||
                                                                                            p.Action == PendingAction.ReceiveLogoutResponse) &&
                                                                                           p.PartnerName == partnerName);
        }

        /// <summary>
        /// True if single logout is possible. False otherwise.
        /// </summary>
        /// <returns>True if single logout is possible. False otherwise.</returns>
        /// <remarks>
        /// This may become false even if IsSso is true, e.g. when all SSO sessions have been disabled for outbound logout.
        /// </remarks>
        public async Task<bool> CanSloAsync()
        {
            var configurationName = samlState.ConfigurationState?.ConfigurationName;

            if (samlState.IdentityProviderSessionState != null)
            {
                foreach (var partnerName in samlState.IdentityProviderSessionState.SsoSessions.Keys)
                {
                    var partnerServiceProviderConfiguration = await samlConfigurationResolver.GetPartnerServiceProviderConfigurationAsync(configurationName, partnerName);

                    // Can initiate logout if SP configuration found, outbound SLO is enabled, and the SLO service URL is configured.
                    if (partnerServiceProviderConfiguration != null &&
                        !partnerServiceProviderConfiguration.DisableOutboundLogout &&
                        !string.IsNullOrEmpty(partnerServiceProviderConfiguration.SingleLogoutServiceUrl))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if single logout with a partner is possible. False otherwise.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <returns>True if single logout is possible. False otherwise.</returns>
        /// <remarks>
        /// This may become false even if IsSso is true, e.g. when the SSO session has been disabled for outbound logout.
        /// </remarks>
        public async Task<bool> CanSloAsync(string partnerName)
        {
            var configurationName = samlState.ConfigurationState?.ConfigurationName;

            if (samlState.IdentityProviderSessionState != null && samlState.IdentityProviderSessionState.SsoSessions.ContainsKey(partnerName))
            {
                var partnerServiceProviderConfiguration = await samlConfigurationResolver.GetPartnerServiceProviderConfigurationAsync(configurationName, partnerName);

                // Can initiate logout if SP configuration found, outbound SLO is enabled, and the SLO service URL is configured.
                if (partnerServiceProviderConfiguration != null &&
                    !partnerServiceProviderConfiguration.DisableOutboundLogout &&
                    !string.IsNullOrEmpty(partnerServiceProviderConfiguration.SingleLogoutServiceUrl))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the partner name for a correlation ID.
        /// </summary>
        /// <param name="correlationID">The correlation ID.</param>
        /// <returns>The partner name.</returns>
        /// <remarks>
        /// The partner name can be used to display a user-friendly name to indicate which partner a response is pending from.
        /// </remarks>
        public string? GetPartnerPendingResponse(string correlationID)
        {
            if (samlState.IdentityProviderSessionState != null)
            {
                var pendingResponseState = samlState.IdentityProviderSessionState.GetPendingResponseState(correlationID);

                if (pendingResponseState != null)
                    return pendingResponseState.PartnerName;
            }

            return null;
        }

        /// <summary>
        /// Gets a list of partners for pending responses.
        /// </summary>
        /// <returns>The list of partners. Duplicates are possible.</returns>
        /// <remarks>
        /// The identity provider may have multiple pending responses for one or multiple partners.
        /// </remarks>
        public string?[] GetPartnersPendingResponse()
        {
            if (samlState.IdentityProviderSessionState != null && samlState.IdentityProviderSessionState.PendingResponseStates != null)
                return samlState.IdentityProviderSessionState.PendingResponseStates.Values.Select(p => p.PartnerName).ToArray();

            return null!;
        }

        private readonly ISamlConfigurationResolver samlConfigurationResolver;
        private readonly SamlState samlState;
    }
}
