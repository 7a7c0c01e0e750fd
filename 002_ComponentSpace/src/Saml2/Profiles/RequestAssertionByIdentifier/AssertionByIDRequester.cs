/*
 * Sends a SAML request that asks for an assertion by its identifier to destinationURL over the
 * SOAP back channel, and returns the peer's response element. The one method forwards to the SOAP
 * binding, lets a SAMLException through and wraps any other failure in a SAMLProfileException.
 */
using System;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.RequestAssertionByIdentifier
{
    /// <summary>
    /// This class represents the requester role of the 'Request Assertion By Identifier' profile of SAML.
    /// </summary>
    static public class AssertionByIDRequester
    {
        /// <summary>
        /// Sends an assertion by identifier request and receives a SAML response by SOAP.
        /// </summary>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="assertionByIDRequest">Assertion by ID request.</param>
        /// <returns>SAML response.</returns>
        public static XmlElement SendAssertionByIDRequestReceiveResponseBySOAP(string destinationURL,
            XmlElement assertionByIDRequest)
        {
            try
            {
                // The returned element is the peer's response as the binding produced it; any
                // status or assertion it carries is left for the caller to check.
                return ComponentSpace.SAML2.Bindings.SOAPBinding.SendRequestReceiveResponse(destinationURL,
                    assertionByIDRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send/receive assertion by identifier request/response by SOAP",
                    exception);
            }
        }
    }
}
