using System.Xml;

namespace ComponentSpace.Saml2.Notifications
{
	/// <summary>
	/// The interface to define the SAML events.
	/// </summary>
	public interface ISamlObserver
	{
		/// <summary>
		/// The event notification when an authn request is sent (originated).
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="authnRequest">The authn request.</param>
		/// <param name="relayState">The relay state.</param>
		void OnAuthnRequestSent(string partnerName, XmlElement authnRequest, string relayState);

		/// <summary>
		/// The event notification when an authn request is received.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="authnRequest">The authn request.</param>
		/// <param name="relayState">The relay state.</param>
		void OnAuthnRequestReceived(string partnerName, XmlElement authnRequest, string relayState);

		/// <summary>
		/// The event notification when a SAML response is sent.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlResponse">The SAML response.</param>
		/// <param name="relayState">The relay state.</param>
		void OnSamlResponseSent(string partnerName, XmlElement samlResponse, string relayState);

		/// <summary>
		/// The event notification when a SAML response is received.
		/// </summary> 
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlResponse">The SAML response.</param>
		/// <param name="relayState">The relay state.</param>
		void OnSamlResponseReceived(string partnerName, XmlElement samlResponse, string relayState);

		/// <summary>
		/// The event notification when a SAML assertion element is decrypted from any encrypted assertions in the SAML response.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="samlAssertion">The SAML assertion.</param>
		void OnSamlAssertionDecrypted(string partnerName, XmlElement samlAssertion);

		/// <summary>
		/// The event notification when a logout request is sent (originated).
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutRequest">The logout request.</param>
		/// <param name="relayState">The relay state.</param>
		void OnLogoutRequestSent(string partnerName, XmlElement logoutRequest, string relayState);

		/// <summary>
		/// The event notification when a logout request is received.
		/// </summary> 
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutRequest">The logout request.</param>
		/// <param name="relayState">The relay state.</param>
		void OnLogoutRequestReceived(string partnerName, XmlElement logoutRequest, string relayState);

		/// <summary>
		/// The event notification when a logout response is sent.
		/// </summary>
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutResponse">The logout response.</param>
		/// <param name="relayState">The relay state.</param>
		void OnLogoutResponseSent(string partnerName, XmlElement logoutResponse, string relayState);

		/// <summary>
		/// The event notification when a logout response is received.
		/// </summary> 
		/// <param name="partnerName">The partner name.</param>
		/// <param name="logoutResponse">The logout response.</param>
		/// <param name="relayState">The relay state.</param>
		void OnLogoutResponseReceived(string partnerName, XmlElement logoutResponse, string relayState);
	}
}
