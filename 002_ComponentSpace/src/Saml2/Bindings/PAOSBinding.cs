/*
 * Carries SAML messages over PAOS in both directions. The HttpResponse and HttpRequest methods
 * each have an HttpResponseBase or HttpRequestBase overload with identical logic, and the two must
 * be kept in step. A web application writes a request into its own response body with SendRequest.
 * The other side fetches it with ReceiveRequest, an HTTP GET carrying the PAOS Accept and PAOS
 * headers, and unwraps the returned envelope. The reply goes back with SendResponse, a POST of a
 * new SOAP document, and the application picks it out of its request body with ReceiveResponse.
 * Every method passes SAMLException through unchanged and wraps any other failure in a
 * SAMLBindingException that keeps the original as its inner exception.
 */
using System;
using System.Web;
using System.Xml;
using System.IO;
using System.Net;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// Enables sending/receiving SAML messages using PAOS.
    /// </summary>
    public static class PAOSBinding
    {
        #region Constants
        /// <summary>
        /// Accept is a restricted header on HttpWebRequest, so this name is only used through
        /// Headers.Add for other WebRequest types.
        /// </summary>
        private const string AcceptHeader = "Accept";
        private const string AcceptValue = "application/vnd.paos+xml";
        /// <summary>
        /// This header and its value are sent on every outgoing PAOS call, in both ReceiveRequest
        /// and SendResponse.
        /// </summary>
        private const string PAOSHeader = "PAOS";
        private const string PAOSValue = "urn:liberty:paos:2003-08";
        #endregion

        #region Public Methods
        /// <summary>
        /// Sends a SAML request (e.g. AuthnRequest or LogoutRequest) as an inline SOAP message over PAOS from a web application.
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <param name="samlMessage">The SAML message XML element.</param>
        public static void SendRequest(HttpResponseBase httpResponse, XmlElement samlMessage)
        {
            try
            {
                // The VerboseEnabled check stops OuterXml from serializing the whole message when
                // verbose logging is off.
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending request over PAOS, samlMessage={0}", samlMessage.OuterXml));
                }

                // The element returned here is saved through its OwnerDocument below, so the whole
                // owning document becomes the response body, not only this element.
                XmlElement soapElement = SOAP.ToSoap(samlMessage);

                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose("Sending SOAP request: " + soapElement.OuterXml);
                }

                // This writes straight into the response body; nothing here sets headers or ends
                // the response, so the caller decides when the response completes.
                soapElement.OwnerDocument.Save(httpResponse.OutputStream);
                
                Diagnostics.Verbose("Request sent over PAOS.");
            }
            catch (SAMLException)
            {
                // Library exceptions are rethrown as they are, so their type and stack trace
                // survive; only other exceptions are wrapped below.
                throw;
            }
            catch (Exception exception)
            {
                // Wrapping keeps the original exception as InnerException for diagnosis.
                throw new SAMLBindingException("Failed to send request over PAOS.", exception);
            }
        }

        /// <summary>
        /// Sends a SAML request (e.g. AuthnRequest or LogoutRequest) as an inline SOAP message over PAOS from a web application.
        /// </summary>
        /// <param name="httpResponse">The HTTP response.</param>
        /// <param name="samlMessage">The SAML message XML element.</param>
        public static void SendRequest(HttpResponse httpResponse, XmlElement samlMessage)
        {
            // This follows the same steps as the HttpResponseBase overload; a change to one must
            // be copied to the other.
            try
            {
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending request over PAOS, samlMessage={0}", samlMessage.OuterXml));
                }

                XmlElement soapElement = SOAP.ToSoap(samlMessage);

                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose("Sending SOAP request: " + soapElement.OuterXml);
                }

                soapElement.OwnerDocument.Save(httpResponse.OutputStream);
                
                Diagnostics.Verbose("Request sent over PAOS.");
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to send request over PAOS.", exception);
            }
        }

        /// <summary>
        /// Receives a SAML request (e.g. AuthnRequest or LogoutRequest) as an inline SOAP message over PAOS at a destination web application.
        /// </summary>
        /// <param name="destinationURL">The destination URL.</param>
        /// <returns>The received SAML message.</returns>
        public static XmlElement ReceiveRequest(string destinationURL)
        {
            try
            {
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Receiving request over PAOS, destinationURL={0}", destinationURL));
                }

                // WebRequest.Create picks the request type from the URL scheme, so an http or
                // https URL yields an HttpWebRequest. An unsupported scheme throws
                // NotSupportedException, which is wrapped below.
                XmlElement samlMessage = ReceiveRequest(WebRequest.Create(destinationURL));

                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Received request over PAOS, samlMessage={0}", samlMessage.OuterXml));
                }

                return samlMessage;
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive request over PAOS.", exception);
            }
        }

        /// <summary>
        /// Receives a SAML request (e.g. AuthnRequest or LogoutRequest) as an inline SOAP message over PAOS at a destination web application.
        /// </summary>
        /// <param name="webRequest">The Web request.</param>
        /// <returns>The received SAML message.</returns>
        public static XmlElement ReceiveRequest(WebRequest webRequest)
        {
            try
            {
                Diagnostics.Verbose("Receiving request over PAOS");

                // The request is a GET. The PAOS headers tell the server that this client accepts
                // a SOAP request in the response body.
                webRequest.Method = "GET";

                // HttpWebRequest rejects Accept through Headers.Add with an ArgumentException, so
                // it must be set through the Accept property; other WebRequest types take it as a
                // plain header.
                if (webRequest is HttpWebRequest)
                {
                    ((HttpWebRequest)webRequest).Accept = AcceptValue;
                }
                else
                {
                    webRequest.Headers.Add(AcceptHeader, AcceptValue);
                }

                webRequest.Headers.Add(PAOSHeader, PAOSValue);

                // GetResponse sends the GET. For HttpWebRequest, a non-success status throws
                // WebException, which ends up as a SAMLBindingException. Both using blocks dispose
                // the response and its stream even on the early return.
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        // The whole body is read as text; StreamReader assumes UTF-8 unless a byte
                        // order mark says otherwise.
                        string soap = streamReader.ReadToEnd();

                        if (Diagnostics.VerboseEnabled)
                        {
                            Diagnostics.Verbose("Received SOAP request: " + soap);
                        }

                        // The envelope is parsed into a new document, and SOAP.FromSoap takes the
                        // SAML message from its root element.
                        XmlElement samlMessage = SOAP.FromSoap(Xml.LoadDocument(soap).DocumentElement);
                        
                        if (Diagnostics.VerboseEnabled)
                        {
                            Diagnostics.Verbose(String.Format("Received request over PAOS, samlMessage={0}", samlMessage.OuterXml));
                        }

                        return samlMessage;
                    }
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive request over PAOS.", exception);
            }
        }

        /// <summary>
        /// Sends a SAML response (e.g. Response or LogoutResponse) as an inline SOAP message over PAOS.
        /// </summary>
        /// <param name="destinationURL">The destination URL.</param>
        /// <param name="samlMessage">The SAML message XML element.</param>
        public static void SendResponse(string destinationURL, XmlElement samlMessage)
        {
            try
            {
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending response over PAOS, destinationURL={0}, samlMessage={1}", destinationURL, samlMessage.OuterXml));
                }

                SendResponse(WebRequest.Create(destinationURL), samlMessage);

                Diagnostics.Verbose("Response sent over PAOS.");
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to send response over PAOS.", exception);
            }
        }

        /// <summary>
        /// Sends a SAML response (e.g. Response or LogoutResponse) as an inline SOAP message over PAOS.
        /// </summary>
        /// <param name="webRequest">The Web request.</param>
        /// <param name="samlMessage">The SAML message XML element.</param>
        public static void SendResponse(WebRequest webRequest, XmlElement samlMessage)
        {
            try
            {
                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose(String.Format("Sending response over PAOS, samlMessage={0}", samlMessage.OuterXml));
                }

                // This builds a fresh document with the envelope as its root, unlike SendRequest,
                // which saves the owner document of the element ToSoap returns.
                XmlDocument document = Xml.CreateDocument();

                XmlElement soapElement = SOAP.ToSoap(samlMessage, document);
                document.AppendChild(soapElement);

                if (Diagnostics.VerboseEnabled)
                {
                    Diagnostics.Verbose("Sending SOAP response: " + document.OuterXml);
                }

                // Method, content type and headers must all be set before GetRequestStream,
                // because HttpWebRequest refuses header changes once the request has started.
                webRequest.Method = "POST";
                webRequest.ContentType = "text/xml";

                if (webRequest is HttpWebRequest)
                {
                    ((HttpWebRequest)webRequest).Accept = AcceptValue;
                }
                else
                {
                    webRequest.Headers.Add(AcceptHeader, AcceptValue);
                }

                webRequest.Headers.Add(PAOSHeader, PAOSValue);

                // The request stream is closed before GetResponse, so the body is complete when
                // the request is sent.
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    document.Save(requestStream);
                }

                // GetResponse waits for the server's reply but its body is never read. For
                // HttpWebRequest, an error status raises WebException, which is wrapped below.
                using (webRequest.GetResponse())
                {
                }
                
                Diagnostics.Verbose("Response sent over PAOS.");
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to send response over PAOS.", exception);
            }
        }

        /// <summary>
        /// Receives a SAML response (e.g. Response or LogoutResponse) as an inline SOAP message over PAOS.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <returns>The received SAML message.</returns>
        public static XmlElement ReceiveResponse(HttpRequestBase httpRequest)
        {
            try
            {
                Diagnostics.Verbose("Receiving response over PAOS");
                // The incoming request itself is logged before its body is consumed.
                Diagnostics.Verbose(httpRequest);

                // The body is read from the stream's current position to the end. Disposing the
                // reader also closes InputStream, so the stream cannot be read again afterwards.
                using (StreamReader streamReader = new StreamReader(httpRequest.InputStream))
                {
                    string soap = streamReader.ReadToEnd();

                    if (Diagnostics.VerboseEnabled)
                    {
                        Diagnostics.Verbose("Received SOAP response: " + soap);
                    }

                    // Any failure while parsing or unwrapping surfaces as a SAMLBindingException,
                    // unless it is already a SAMLException.
                    XmlElement samlMessage = SOAP.FromSoap(Xml.LoadDocument(soap).DocumentElement);

                    if (Diagnostics.VerboseEnabled)
                    {
                        Diagnostics.Verbose(String.Format("Received response over PAOS, samlMessage={0}", samlMessage.OuterXml));
                    }

                    return samlMessage;
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive response over PAOS.", exception);
            }
        }

        /// <summary>
        /// Receives a SAML response (e.g. Response or LogoutResponse) as an inline SOAP message over PAOS.
        /// </summary>
        /// <param name="httpRequest">The HTTP request.</param>
        /// <returns>The received SAML message.</returns>
        public static XmlElement ReceiveResponse(HttpRequest httpRequest)
        {
            // This mirrors the HttpRequestBase overload for code that holds the concrete
            // HttpRequest.
            try
            {
                Diagnostics.Verbose("Receiving response over PAOS");
                Diagnostics.Verbose(httpRequest);

                using (StreamReader streamReader = new StreamReader(httpRequest.InputStream))
                {
                    string soap = streamReader.ReadToEnd();

                    if (Diagnostics.VerboseEnabled)
                    {
                        Diagnostics.Verbose("Received SOAP response: " + soap);
                    }

                    XmlElement samlMessage = SOAP.FromSoap(Xml.LoadDocument(soap).DocumentElement);

                    if (Diagnostics.VerboseEnabled)
                    {
                        Diagnostics.Verbose(String.Format("Received response over PAOS, samlMessage={0}", samlMessage.OuterXml));
                    }

                    return samlMessage;
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLBindingException("Failed to receive response over PAOS.", exception);
            }
        }
        #endregion
    }
}
