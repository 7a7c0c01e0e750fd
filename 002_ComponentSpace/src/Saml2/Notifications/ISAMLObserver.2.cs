using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Protocols;

namespace ComponentSpace.SAML2.Notifications
{
	/// <summary>
	/// Defines the interface for a SAML observer.
	/// </summary>
	public interface ISAMLObserver
	{
		/// <summary>
		/// Notification that a SAML message was sent.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlMessage">The sent SAML message.</param>
		/// <param name="relayState">The relay state or null.</param>
		/// <param name="destinationUrl">The destination URL.</param>
		void OnSAMLMessageSent(string partnerName, XmlElement samlMessage, string relayState, string destinationUrl);

		/// <summary>
		/// Notification that a SAML message was received.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlMessage">The received SAML message.</param>
		/// <param name="relayState">The relay state or null.</param>
		void OnSAMLMessageReceived(string partnerName, XmlElement samlMessage, string relayState);

		/// <summary>
		/// Notification that a SAML authentication request was created.
		/// The process may be aborted or the SAML authentication request message may be modified.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="authnRequest">The created SAML authentication request.</param>
		/// <returns>The SAML authentication request.</returns>
		AuthnRequest OnAuthnRequestCreated(string partnerName, AuthnRequest authnRequest);

		/// <summary>
		/// Notification that a SAML authentication request was received.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="authnRequest">The received SAML authentication request.</param>
		void OnAuthnRequestReceived(string partnerName, AuthnRequest authnRequest);

		/// <summary>
		/// Notification that a SAML assertion was created.
		/// The process may be aborted or the SAML assertion message may be modified.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlAssertion">The created SAML assertion.</param>
		/// <returns>The SAML assertion.</returns>
		SAMLAssertion OnSAMLAssertionCreated(string partnerName, SAMLAssertion samlAssertion);

		/// <summary>
		/// Notification that a SAML assertion was received.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlAssertion">The received SAML assertion.</param>
		void OnSAMLAssertionReceived(string partnerName, SAMLAssertion samlAssertion);

		/// <summary>
		/// Notification that a SAML response was created.
		/// The process may be aborted or the SAML response message may be modified.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlResponse">The created SAML response.</param>
		/// <returns>The SAML response.</returns>
		SAMLResponse OnSAMLResponseCreated(string partnerName, SAMLResponse samlResponse);

		/// <summary>
		/// Notification that a SAML response was received.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlResponse">The received SAML response.</param>
		void OnSAMLResponseReceived(string partnerName, SAMLResponse samlResponse);

		/// <summary>
		/// Notification that a SAML logout request was created.
		/// The process may be aborted or the SAML logout request message may be modified.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutRequest">The created SAML logout request.</param>
		/// <returns>The SAML logout request.</returns>
		LogoutRequest OnLogoutRequestCreated(string partnerName, LogoutRequest logoutRequest);

		/// <summary>
		/// Notification that a SAML logout request was received.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutRequest">The received SAML logout request.</param>
		void OnLogoutRequestReceived(string partnerName, LogoutRequest logoutRequest);

		/// <summary>
		/// Notification that a SAML logout response was created.
		/// The process may be aborted or the SAML logout response message may be modified.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutResponse">The created SAML logout response.</param>
		/// <returns>The SAML logout response.</returns>
		LogoutResponse OnLogoutResponseCreated(string partnerName, LogoutResponse logoutResponse);

		/// <summary>
		/// Notification that a SAML logout response was received.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutResponse">The received SAML logout response.</param>
		void OnLogoutResponseReceived(string partnerName, LogoutResponse logoutResponse);
	}
}
