using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Protocols;
using System.Xml;

namespace ComponentSpace.SAML2.Notifications
{
  /// <summary>
  /// Default implementation of the ISAMLObserver interface.
  /// </summary>
  public abstract class AbstractSAMLObserver : ISAMLObserver
  {
    #region ISAMLObserver Members

    /// <summary>
    /// Called when a SAML message is being asynchronously sent to a partner.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlMessage">The SAML message being sent.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="destinationUrl">The destination URL.</param>
    public virtual void OnSAMLMessageSent(string partnerName, XmlElement samlMessage, string relayState, string destinationUrl)
    {
    }

    /// <summary>
    /// Called when a SAML message is received from a partner.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlMessage">The received SAML message.</param>
    /// <param name="relayState">The relay state.</param>
    public virtual void OnSAMLMessageReceived(string partnerName, XmlElement samlMessage, string relayState)
    {
    }

    /// <summary>
    /// Called after an authentication request is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="authnRequest">The authentication request.</param>
    /// <returns>The authentication request.</returns>
    public virtual AuthnRequest OnAuthnRequestCreated(string partnerName, AuthnRequest authnRequest)
    {
      return authnRequest;
    }

    /// <summary>
    /// Called after an authentication request is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="authnRequest">The authentication request.</param>
    public virtual void OnAuthnRequestReceived(string partnerName, AuthnRequest authnRequest)
    {
    }

    /// <summary>
    /// Called after a SAML assertion is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlAssertion">The SAML assertion.</param>
    /// <returns>The SAML assertion.</returns>
    public virtual SAMLAssertion OnSAMLAssertionCreated(string partnerName, SAMLAssertion samlAssertion)
    {
      return samlAssertion;
    }

    /// <summary>
    /// Called after a SAML assertion is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlAssertion">The SAML assertion.</param>
    public virtual void OnSAMLAssertionReceived(string partnerName, SAMLAssertion samlAssertion)
    {
    }

    /// <summary>
    /// Called after a SAML response is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlResponse">The SAML response.</param>
    /// <returns>The SAML response.</returns>
    public virtual SAMLResponse OnSAMLResponseCreated(string partnerName, SAMLResponse samlResponse)
    {
      return samlResponse;
    }

    /// <summary>
    /// Called after a SAML response is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlResponse">The SAML response.</param>
    public virtual void OnSAMLResponseReceived(string partnerName, SAMLResponse samlResponse)
    {
    }

    /// <summary>
    /// Called after a logout request is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutRequest">The logout request.</param>
    /// <returns>The logout request.</returns>
    public virtual LogoutRequest OnLogoutRequestCreated(string partnerName, LogoutRequest logoutRequest)
    {
      return logoutRequest;
    }

    /// <summary>
    /// Called after a logout request is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutRequest">The logout request.</param>
    public virtual void OnLogoutRequestReceived(string partnerName, LogoutRequest logoutRequest)
    {
    }

    /// <summary>
    /// Called after a logout response is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutResponse">The logout response.</param>
    /// <returns>The logout response.</returns>
    public virtual LogoutResponse OnLogoutResponseCreated(string partnerName, LogoutResponse logoutResponse)
    {
      return logoutResponse;
    }

    /// <summary>
    /// Called after a logout response is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutResponse">The logout response.</param>
    public virtual void OnLogoutResponseReceived(string partnerName, LogoutResponse logoutResponse)
    {
    }

    #endregion
  }
}
