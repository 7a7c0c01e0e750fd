namespace ComponentSpace.Saml2.Notifications
{
    using System.Collections.Generic;
    using System.Xml;

    /// <summary>
    /// Represents the subject responsible for notifying observers of notable events.
    /// </summary>
    public static class SamlSubject
    {
        #region Public Methods

        /// <summary>
        /// Subscribe an additional observer.
        /// </summary>
        /// <param name="samlObserver">The SAML observer.</param>
        public static void Subscribe(ISamlObserver samlObserver)
        {
            lock (samlObserversLock)
            {
                List<ISamlObserver> observers = new List<ISamlObserver>(samlObservers);
                observers.Add(samlObserver);
                samlObservers = observers;
            }
        }

        /// <summary>
        /// Unsubscribe an observer.
        /// </summary>
        /// <param name="samlObserver">The SAML observer.</param>
        public static void Unsubscribe(ISamlObserver samlObserver)
        {
            lock (samlObserversLock)
            {
                List<ISamlObserver> observers = new List<ISamlObserver>(samlObservers);
                observers.Remove(samlObserver);
                samlObservers = observers;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// A SAML authn request has been sent.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="authnRequest">The XML authn request.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnAuthnRequestSent(string partnerName, XmlElement authnRequest, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnAuthnRequestSent(partnerName, authnRequest, relayState);
        }

        /// <summary>
        /// A SAML authn request has been received.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="authnRequest">The XML authn request.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnAuthnRequestReceived(string partnerName, XmlElement authnRequest, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnAuthnRequestReceived(partnerName, authnRequest, relayState);
        }

        /// <summary>
        /// A SAML response has been sent.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="samlResponse">The XML SAML response.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnSamlResponseSent(string partnerName, XmlElement samlResponse, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnSamlResponseSent(partnerName, samlResponse, relayState);
        }

        /// <summary>
        /// A SAML response has been received.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="samlResponse">The XML SAML response.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnSamlResponseReceived(string partnerName, XmlElement samlResponse, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnSamlResponseReceived(partnerName, samlResponse, relayState);
        }

        /// <summary>
        /// A SAML assertion has been decrypted.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="samlAssertion">The XML SAML assertion.</param>
        internal static void OnSamlAssertionDecrypted(string partnerName, XmlElement samlAssertion)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnSamlAssertionDecrypted(partnerName, samlAssertion);
        }

        /// <summary>
        /// A SAML logout request has been sent.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="logoutRequest">The XML logout request.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnLogoutRequestSent(string partnerName, XmlElement logoutRequest, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnLogoutRequestSent(partnerName, logoutRequest, relayState);
        }

        /// <summary>
        /// A SAML logout request has been received.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="logoutRequest">The XML logout request.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnLogoutRequestReceived(string partnerName, XmlElement logoutRequest, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnLogoutRequestReceived(partnerName, logoutRequest, relayState);
        }

        /// <summary>
        /// A SAML logout response has been sent.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="logoutResponse">The XML logout response.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnLogoutResponseSent(string partnerName, XmlElement logoutResponse, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnLogoutResponseSent(partnerName, logoutResponse, relayState);
        }

        /// <summary>
        /// A SAML logout response has been received.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        /// <param name="logoutResponse">The XML logout response.</param>
        /// <param name="relayState">The relay state.</param>
        internal static void OnLogoutResponseReceived(string partnerName, XmlElement logoutResponse, string relayState)
        {
            foreach (ISamlObserver samlObserver in samlObservers)
                samlObserver.OnLogoutResponseReceived(partnerName, logoutResponse, relayState);
        }

        #endregion

        #region Private Data Members

        private static volatile IList<ISamlObserver> samlObservers = new List<ISamlObserver>();

        private static readonly object samlObserversLock = new object();

        #endregion
    }
}
