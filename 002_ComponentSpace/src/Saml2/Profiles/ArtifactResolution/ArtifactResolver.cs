/*
 * Handles both sides of artifact resolution over SOAP. The requester side sends an artifact
 * resolve message to a URL or a prepared WebRequest and returns the artifact response
 * synchronously. The responder side reads an incoming artifact resolve message and writes the
 * artifact response back on the same HTTP exchange. Every method hands off to the SOAP binding,
 * lets SAMLException through unchanged, and wraps any other exception in SAMLProfileException.
 * Typically this follows ReceiveArtifactByHTTPArtifact, which only yields the artifact itself.
 */
using System;
using System.Web;
using System.Xml;
using System.Net;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Protocols;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.ArtifactResolution
{
    /// <summary>
    /// Implements the Artifact Resolution Requester profile.
    /// </summary>
    public static class ArtifactResolver
    {
        /// <summary>
        /// Send artifact resolve request and receive the artifact response synchronously by SOAP.
        /// </summary>
        /// <param name="destinationURL">Destination endpoint URL.</param>
        /// <param name="artifactResolve">Artifact resolve document.</param>
        /// <returns>Artifact response.</returns>
        public static XmlElement SendRequestReceiveResponse(string destinationURL, XmlElement artifactResolve)
        {
            // Only the binding call is guarded, so every failure on the way out or back is
            // reported in one of two ways.
            try
            {
                // The call blocks until the peer replies and returns the response element from the
                // SOAP envelope.
                return SOAPBinding.SendRequestReceiveResponse(destinationURL, artifactResolve);
            }
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
            catch (Exception exception)
            {
                // The original exception is kept as the inner exception.
                throw new SAMLProfileException("Failed to send/receive artifact request/response", exception);
            }
        }

        /// <summary>
        /// Send artifact resolve request and receive the artifact response synchronously by SOAP.
        /// </summary>
        /// <param name="webRequest">Request.</param>
        /// <param name="artifactResolve">Artifact resolve document.</param>
        /// <returns>Artifact response.</returns>
        public static XmlElement SendRequestReceiveResponse(WebRequest webRequest, XmlElement artifactResolve)
        {
            // Use this overload when the WebRequest needs settings, such as credentials or a
            // timeout, that a plain URL cannot carry.
            try
            {
                // The binding posts the resolve message through the supplied request and returns
                // the reply element.
                return SOAPBinding.SendRequestReceiveResponse(webRequest, artifactResolve);
            }
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
            catch (Exception exception)
            {
                // Uses the same message as the URL overload.
                throw new SAMLProfileException("Failed to send/receive artifact request/response", exception);
            }
        }

        /// <summary>
        /// Receive artifact resolve request by SOAP.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <returns>Artifact resolve request.</returns>
        public static XmlElement ReceiveArtifactResolve(HttpRequestBase httpRequest)
        {
            // The responder side: the returned element is the resolve message, which the caller
            // looks up and answers with SendArtifactResponse.
            try
            {
                // Reads the SOAP envelope from the request body and returns the message inside it.
                return SOAPBinding.ReceiveRequest(httpRequest);
            }
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
            catch (Exception exception)
            {
                // Non-SAML failures are wrapped with the original kept as the inner exception.
                throw new SAMLProfileException("Failed to receive artifact resolve request", exception);
            }
        }

        /// <summary>
        /// Receive artifact resolve request by SOAP.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <returns>Artifact resolve request.</returns>
        public static XmlElement ReceiveArtifactResolve(HttpRequest httpRequest)
        {
            // Same as the HttpRequestBase overload, for a concrete HttpRequest.
            try
            {
                return SOAPBinding.ReceiveRequest(httpRequest);
            }
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive artifact resolve request", exception);
            }
        }

        /// <summary>
        /// Send artifact response by SOAP.
        /// </summary>
        /// <param name="httpResponse">Response.</param>
        /// <param name="artifactResponse">Artifact response document.</param>
        public static void SendArtifactResponse(HttpResponseBase httpResponse, XmlElement artifactResponse)
        {
        	// Writes the reply on the same HTTP exchange that ReceiveArtifactResolve read from, so
        	// no destination is passed.
        	try
        	{
                // The binding wraps the artifact response in a SOAP envelope and writes it to
                // httpResponse.
                SOAPBinding.SendResponse(httpResponse, artifactResponse);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				// The original exception is kept as the inner exception.
				throw new SAMLProfileException("Failed to send artifact response", exception);
			}
		}

        /// <summary>
        /// Send artifact response by SOAP.
        /// </summary>
        /// <param name="httpResponse">Response.</param>
        /// <param name="artifactResponse">Artifact response document.</param>
        public static void SendArtifactResponse(HttpResponse httpResponse, XmlElement artifactResponse)
        {
            // Same as the HttpResponseBase overload, for a concrete HttpResponse.
            try
            {
                SOAPBinding.SendResponse(httpResponse, artifactResponse);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send artifact response", exception);
            }
        }
    }
}
