using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Protocols;

namespace ComponentSpace.SAML2.Notifications
{
  /// <summary>
  /// Implements the subject.
  /// </summary>
  public static class SAMLObservable
  {
    /// <summary>
    /// Initializes the <see cref="SAMLObservable" /> class.
    /// </summary>
    static SAMLObservable()
    {
      samlObservers = new List<ISAMLObserver>();

      // Tracing enabled? Create and subscribe a tracing observer.
      if (Utility.Diagnostics.VerboseEnabled)
      {
        Subscribe(new TraceSAMLObserver());
      }
    }

    /// <summary>
    /// Called when a SAML message is sent to a partner.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlMessage">The SAML message being sent.</param>
    /// <param name="relayState">The relay state.</param>
    /// <param name="destinationUrl">The destination URL.</param>
    internal static void OnSAMLMessageSent(string partnerName, XmlElement samlMessage, string relayState, string destinationUrl)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlObserver.OnSAMLMessageSent(partnerName, samlMessage, relayState, destinationUrl);
      }
    }

    /// <summary>
    /// Called after a SAML message is received from a partner.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlMessage">The received SAML message.</param>
    /// <param name="relayState">The relay state.</param>
    internal static void OnSAMLMessageReceived(string partnerName, XmlElement samlMessage, string relayState)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlObserver.OnSAMLMessageReceived(partnerName, samlMessage, relayState);
      }
    }

    /// <summary>
    /// Called after an authentication request is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="authnRequest">The authentication request.</param>
    /// <returns>The authentication request.</returns>
    internal static AuthnRequest OnAuthnRequestCreated(string partnerName, AuthnRequest authnRequest)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        authnRequest = samlObserver.OnAuthnRequestCreated(partnerName, authnRequest);
      }

      return authnRequest;
    }

    /// <summary>
    /// Called after an authentication request is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="authnRequest">The authentication request.</param>
    internal static void OnAuthnRequestReceived(string partnerName, AuthnRequest authnRequest)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlObserver.OnAuthnRequestReceived(partnerName, authnRequest);
      }
    }

    /// <summary>
    /// Called after a SAML assertion is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlAssertion">The SAML assertion.</param>
    /// <returns>The SAML assertion.</returns>
    internal static SAMLAssertion OnSAMLAssertionCreated(string partnerName, SAMLAssertion samlAssertion)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlAssertion = samlObserver.OnSAMLAssertionCreated(partnerName, samlAssertion);
      }

      return samlAssertion;
    }

    /// <summary>
    /// Called after a SAML assertion is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlAssertion">The SAML assertion.</param>
    internal static void OnSAMLAssertionReceived(string partnerName, SAMLAssertion samlAssertion)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlObserver.OnSAMLAssertionReceived(partnerName, samlAssertion);
      }
    }

    /// <summary>
    /// Called after a SAML response is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlResponse">The SAML response.</param>
    /// <returns>The SAML response.</returns>
    internal static SAMLResponse OnSAMLResponseCreated(string partnerName, SAMLResponse samlResponse)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlResponse = samlObserver.OnSAMLResponseCreated(partnerName, samlResponse);
      }

      return samlResponse;
    }

    /// <summary>
    /// Called after a SAML response is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="samlResponse">The SAML response.</param>
    internal static void OnSAMLResponseReceived(string partnerName, SAMLResponse samlResponse)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlObserver.OnSAMLResponseReceived(partnerName, samlResponse);
      }
    }

    /// <summary>
    /// Called after a logout request is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutRequest">The logout request.</param>
    /// <returns>The logout request.</returns>
    internal static LogoutRequest OnLogoutRequestCreated(string partnerName, LogoutRequest logoutRequest)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        logoutRequest = samlObserver.OnLogoutRequestCreated(partnerName, logoutRequest);
      }

      return logoutRequest;
    }

    /// <summary>
    /// Called after a logout request is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutRequest">The logout request.</param>
    internal static void OnLogoutRequestReceived(string partnerName, LogoutRequest logoutRequest)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlObserver.OnLogoutRequestReceived(partnerName, logoutRequest);
      }
    }

    /// <summary>
    /// Called after a logout response is created.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutResponse">The logout response.</param>
    /// <returns>The logout response.</returns>
    internal static LogoutResponse OnLogoutResponseCreated(string partnerName, LogoutResponse logoutResponse)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        logoutResponse = samlObserver.OnLogoutResponseCreated(partnerName, logoutResponse);
      }

      return logoutResponse;
    }

    /// <summary>
    /// Called after a logout response is received.
    /// </summary>
    /// <param name="partnerName">The name of the partner.</param>
    /// <param name="logoutResponse">The logout response.</param>
    internal static void OnLogoutResponseReceived(string partnerName, LogoutResponse logoutResponse)
    {
      foreach (ISAMLObserver samlObserver in samlObservers)
      {
        samlObserver.OnLogoutResponseReceived(partnerName, logoutResponse);
      }
    }

    /// <summary>
    /// Subscribe an observer.
    /// </summary>
    /// <param name="samlObserver">The SAML observer.</param>
    public static void Subscribe(ISAMLObserver samlObserver)
    {
      samlObservers.Add(samlObserver);
    }

    /// <summary>
    /// Unsubscribe an observer.
    /// </summary>
    /// <param name="samlObserver">The SAML observer.</param>
    public static void Unsubscribe(ISAMLObserver samlObserver)
    {
      samlObservers.Remove(samlObserver);
    }

    /// <summary>
    /// List of observers.
    /// </summary>
    private static IList<ISAMLObserver> samlObservers;
  }
}
