/*
 * Sends a name identifier mapping request to destinationURL over the SOAP back channel and returns
 * the response element. The single method forwards to the SOAP binding, passes a SAMLException
 * through unchanged and wraps any other exception in a SAMLProfileException.
 */
using System;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.NameIdentifierMapping
{
    /// <summary>
    /// This class represents the requester role of the name identifier mapping service in the 'Name Identifier Mapping'
    /// profile of SAML.
    /// </summary>
    static public class NameIDMappingRequester
    {
        /// <summary>
        /// Sends a name identifier mapping request and receives a name identifier mapping response by SOAP.
        /// </summary>
        /// <param name="nameIDMappingRequest">Name identifier mapping request.</param>
        /// <returns>Name identifier mapping response.</returns>
        public static XmlElement SendNameIDMappingRequestReceiveResponseBySOAP(string destinationURL, XmlElement nameIDMappingRequest)
        {
            try
            {
                // Blocks until the binding returns the response; the result is handed back without
                // any check of its contents.
                return ComponentSpace.SAML2.Bindings.SOAPBinding.SendRequestReceiveResponse(destinationURL, nameIDMappingRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send/receive name identifier mapping request/response by SOAP", exception);
            }
        }
    }
}
