using System.Linq;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Configuration.Resolver;
using ComponentSpace.Saml2.Session.State;

namespace ComponentSpace.Saml2
{
  /// <summary>
  /// Provides status of single sign-on associated with the current user-agent session.
  /// </summary>
  /// <remarks>
  /// Initializes a new instance of the <see cref="SpSsoStatus"/> class.
  /// </remarks>
  /// <param name="samlConfigurationResolver">The SAML configuration resolver.</param>
  /// <param name="samlState">The SAML state.</param>
  class SpSsoStatus(ISamlConfigurationResolver samlConfigurationResolver, SamlState samlState) : ISsoStatus
  {
    private readonly ISamlConfigurationResolver samlConfigurationResolver = samlConfigurationResolver;
    private readonly SamlState samlState = samlState;

    /// <summary>
    /// Checks whether the user was signed in with single sign-on.
    /// </summary>
    /// <returns>
    /// Whether the user was signed in with single sign-on.
    /// Returns true if the user was signed in with single sign-on and false otherwise.
    /// </returns>
    public bool IsSso()
    {
      if (samlState.ServiceProviderSessionState == null)
      {
        return false;
      }

      // At least one sign-on.
      return samlState.ServiceProviderSessionState.SsoSessions.Count > 0;
    }

    /// <summary>
    /// Checks whether the user was signed in with single sign-on from the specified identity provider.
    /// </summary>
    /// <param name="partnerName">The name of the partner identity provider.</param>
    /// <returns>
    /// Whether the user was signed in with single sign-on.
    /// Returns true if the user was signed in with single sign-on and false otherwise.
    /// </returns>
    public bool IsSso(string partnerName)
    {
      if (samlState.ServiceProviderSessionState == null)
      {
        return false;
      }

      // The sign-on was from the specified partner.
      return samlState.ServiceProviderSessionState.SsoSessions.ContainsKey(partnerName);
    }

    /// <summary>
    /// Checks whether single sign-on completion is pending.
    /// </summary>
    /// <returns>
    /// Whether single sign-on completion is pending.
    /// Returns true if single sign-on completion is pending and false otherwise.
    /// </returns>
    public bool IsSsoCompletionPending()
    {
      if (samlState.ServiceProviderSessionState == null || samlState.ServiceProviderSessionState.PendingResponseStates == null)
      {
        return false;
      }

      // There's a pending response to receive.
      return samlState.ServiceProviderSessionState.PendingResponseStates.Values.Any(p => p.Action == PendingAction.ReceiveSamlResponse);
    }

    /// <summary>
    /// Checks whether single sign-on completion is pending with the specified identity provider.
    /// </summary>
    /// <param name="partnerName">The name of the partner identity provider.</param>
    /// <returns>
    /// Whether single sign-on completion is pending.
    /// Returns true if single sign-on completion is pending and false otherwise.
    /// </returns>
    public bool IsSsoCompletionPending(string partnerName)
    {
      if (samlState.ServiceProviderSessionState == null || samlState.ServiceProviderSessionState.PendingResponseStates == null)
      {
        return false;
      }

      // There's a pending response to receive from the specified partner.
      return samlState.ServiceProviderSessionState.PendingResponseStates.Values.Any(p => p.Action == PendingAction.ReceiveSamlResponse && p.PartnerName == partnerName);
    }

    /// <summary>
    /// Checks whether single logout completion is pending.
    /// </summary>
    /// <returns>
    /// Whether single logout completion is pending.
    /// Returns true if single logout completion is pending and false otherwise.
    /// </returns>
    public bool IsSloCompletionPending()
    {
      if (samlState.ServiceProviderSessionState == null || samlState.ServiceProviderSessionState.PendingResponseStates == null)
      {
        return false;
      }

      // There's a pending logout response to receive or send.
      return samlState.ServiceProviderSessionState.PendingResponseStates.Values.Any(p => p.Action == PendingAction.SendLogoutResponse ||
                                                                                         p.Action == PendingAction.ReceiveLogoutResponse);
    }

    /// <summary>
    /// Checks whether single logout completion is pending with the specified identity provider.
    /// </summary>
    /// <param name="partnerName">The name of the partner identity provider.</param>
    /// <returns>
    /// Whether single logout completion is pending.
    /// Returns true if single logout completion is pending and false otherwise.
    /// </returns>
    public bool IsSloCompletionPending(string partnerName)
    {
      if (samlState.ServiceProviderSessionState == null || samlState.ServiceProviderSessionState.PendingResponseStates == null)
      {
        return false;
      }

      // There's a pending logout response to receive or send with the specified partner.
      return samlState.ServiceProviderSessionState.PendingResponseStates.Values.Any(p => (p.Action == PendingAction.SendLogoutResponse ||
                                                                                          p.Action == PendingAction.ReceiveLogoutResponse) &&
                                                                                         p.PartnerName == partnerName);
    }

    /// <summary>
    /// Checks whether the user can be signed out with single logout.
    /// </summary>
    /// <returns>
    /// Whether the user can be signed out with single logout.
    /// Returns true if the user can be signed out with single logout and false otherwise.
    /// </returns>
    public async Task<bool> CanSloAsync()
    {
      var configurationName = samlState.ConfigurationState?.ConfigurationName;

      if (samlState.ServiceProviderSessionState != null)
      {
        foreach (var partnerName in samlState.ServiceProviderSessionState.SsoSessions.Keys)
        {
          // Can initiate single logout with this partner.
          var partnerIdpConfiguration = await samlConfigurationResolver.GetPartnerIdentityProviderConfigurationAsync(configurationName, partnerName);
          if (partnerIdpConfiguration != null && !partnerIdpConfiguration.DisableOutboundLogout && !string.IsNullOrEmpty(partnerIdpConfiguration.SingleLogoutServiceUrl))
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Checks whether the user can be signed out from the specified identity provider with single logout.
    /// </summary>
    /// <param name="partnerName">The name of the partner identity provider.</param>
    /// <returns>
    /// Whether the user can be signed out with single logout.
    /// Returns true if the user can be signed out with single logout and false otherwise.
    /// </returns>
    public async Task<bool> CanSloAsync(string partnerName)
    {
      var configurationName = samlState.ConfigurationState?.ConfigurationName;

      if (samlState.ServiceProviderSessionState != null && samlState.ServiceProviderSessionState.SsoSessions.ContainsKey(partnerName))
      {
        // Can initiate single logout with this partner.
        var partnerIdpConfiguration = await samlConfigurationResolver.GetPartnerIdentityProviderConfigurationAsync(configurationName, partnerName);
        return partnerIdpConfiguration != null && !partnerIdpConfiguration.DisableOutboundLogout && !string.IsNullOrEmpty(partnerIdpConfiguration.SingleLogoutServiceUrl);
      }

      return false;
    }

    /// <summary>
    /// Gets the partner name associated with a pending response.
    /// </summary>
    /// <param name="correlationID">The request's correlation ID.</param>
    /// <returns>The partner name.</returns>
    /// <remarks>
    /// Returns null if the request is unknown or unrecognised.
    /// </remarks>
    public string GetPartnerPendingResponse(string correlationID)
    {
      if (samlState.ServiceProviderSessionState == null)
      {
        return null;
      }

      var pendingResponseState = samlState.ServiceProviderSessionState.GetPendingResponseState(correlationID);
      if (pendingResponseState == null)
      {
        return null;
      }

      return pendingResponseState.PartnerName;
    }

    /// <summary>
    /// Gets the partners with pending responses.
    /// </summary>
    /// <returns>The array of partner names.</returns>
    /// <remarks>
    /// Returns null if there are no pending states.
    /// </remarks>
    public string[] GetPartnersPendingResponse()
    {
      if (samlState.ServiceProviderSessionState == null || samlState.ServiceProviderSessionState.PendingResponseStates == null)
      {
        return null;
      }

      return samlState.ServiceProviderSessionState.PendingResponseStates.Values.Select(p => p.PartnerName).ToArray();
    }
  }
}
