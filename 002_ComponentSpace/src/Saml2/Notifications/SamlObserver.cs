/*
 * Supplies an ISamlObserver whose notification methods all do nothing, so a subclass overrides
 * only the SAML events it wants to watch. Each callback gets the partner name and the message as
 * an XmlElement, and those for sent or received messages also get the relay state.
 */
using System.Xml;

using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Notifications
{
    public abstract class SamlObserver : ISamlObserver
    {
        protected SamlObserver()
        {
        }

        public virtual void OnAuthnRequestSent(string partnerName, XmlElement authnRequest, string relayState)
        {
        }

        public virtual void OnAuthnRequestReceived(string partnerName, XmlElement authnRequest, string relayState)
        {
        }

        public virtual void OnSamlResponseSent(string partnerName, XmlElement samlResponse, string relayState)
        {
        }

        public virtual void OnSamlResponseReceived(string partnerName, XmlElement samlResponse, string relayState)
        {
        }

        /// <summary>
        /// The only callback without a relay state; it receives a single assertion element rather
        /// than a whole protocol message.
        /// </summary>
        public virtual void OnSamlAssertionDecrypted(string partnerName, XmlElement samlAssertion)
        {
        }

        public virtual void OnLogoutRequestSent(string partnerName, XmlElement logoutRequest, string relayState)
        {
        }

        public virtual void OnLogoutRequestReceived(string partnerName, XmlElement logoutRequest, string relayState)
        {
        }

        public virtual void OnLogoutResponseSent(string partnerName, XmlElement logoutResponse, string relayState)
        {
        }

        public virtual void OnLogoutResponseReceived(string partnerName, XmlElement logoutResponse, string relayState)
        {
        }
    }
}
