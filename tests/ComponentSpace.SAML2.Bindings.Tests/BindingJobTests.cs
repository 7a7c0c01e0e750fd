/*
 * Runs each SAML 2.0 binding end to end, sending a TestData message and receiving it again, then
 * comparing the XML and relay state with what was sent. HTTP-Redirect, HTTP-POST and HTTP-Artifact
 * need no network: the redirect URL or the form's hidden controls carry the message from the
 * SAMLHttpResponse to a new SAMLHttpRequest. SOAP, PAOS and URI start a PartnerServer whose
 * callback plays the partner. The callback stores what it received in captured locals, which are
 * asserted once the exchange has returned.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using ComponentSpace.SAML2.Utility;
using Xunit;

namespace ComponentSpace.SAML2.Bindings.Tests
{
    /// <summary>
    /// Each binding sends and receives raw SAML XML through SAMLHttpRequest/SAMLHttpResponse;
    /// SOAP, PAOS and URI talk to the partner on 127.0.0.1.
    /// </summary>
    public class BindingJobTests
    {
        [Fact]
        public void HTTPRedirect_SendsASignedRequestInTheURLAndReceivesItBack()
        {
            XmlElement authnRequest = TestData.Message("AuthnRequest");

            using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
            {
                // The key argument signs the redirect, and receiving with the matching
                // certificate's public key sets signed to true.
                HTTPRedirectBinding.SendRequest(httpResponse, "https://idp.example.com/sso", authnRequest, "state 1", TestData.IdPKey);

                Assert.StartsWith("https://idp.example.com/sso?SAMLRequest=", httpResponse.URL);

                // The request is rebuilt from the redirect URL alone, so the message, relay state
                // and signature all travel in the query string.
                using (SAMLHttpRequest httpRequest = new SAMLHttpRequest(new Uri(httpResponse.URL), null))
                {
                    HTTPRedirectBinding.ReceiveRequest(httpRequest, out XmlElement received, out string relayState, out bool signed,
                        TestData.IdPPublicCertificate.PublicKey.Key);

                    Assert.Equal(authnRequest.OuterXml, received.OuterXml);
                    Assert.Equal("state 1", relayState);
                    Assert.True(signed);
                }
            }
        }

        [Fact]
        public void HTTPPost_WritesAnAutoSubmittingFormAndReceivesTheResponseFromIt()
        {
            XmlElement samlResponse = TestData.Message("Response");

            using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
            {
                HTTPPostBinding.SendResponse(httpResponse, "https://sp.example.com/acs", samlResponse, "state 1");

                string html = httpResponse.GetOutputAsString();
                Assert.Equal("text/html; charset=utf-8", httpResponse.Headers["Content-Type"]);
                Assert.Contains("action=\"https://sp.example.com/acs\" method=\"post\"", html);
                Assert.Contains("document.forms.samlform.submit()", html);

                // HiddenControl reads the SAMLResponse and RelayState values out of the generated
                // form, as a browser submitting it would send them.
                using (SAMLHttpRequest httpRequest = new SAMLHttpRequest(TestData.HiddenControl(html, "SAMLResponse"),
                    TestData.HiddenControl(html, "RelayState"), new Uri("https://sp.example.com/acs"), null))
                {
                    HTTPPostBinding.ReceiveResponse(httpRequest, out XmlElement received, out string relayState);

                    Assert.Equal(samlResponse.OuterXml, received.OuterXml);
                    Assert.Equal("state 1", relayState);
                }
            }
        }

        [Fact]
        public void HTTPArtifact_SendsTheArtifactInTheQueryStringAndReceivesIt()
        {
            // The two-byte array is the endpoint index, checked below as EndpointIndex; the source
            // ID is derived from the issuer name.
            HTTPArtifactType4 artifact = new HTTPArtifactType4(new byte[] { 0, 1 },
                HTTPArtifactType4.CreateSourceId("https://idp.example.com"), HTTPArtifactType4.CreateMessageHandle());

            using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
            {
                HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, "https://sp.example.com/acs", artifact, "state 1");

                using (SAMLHttpRequest httpRequest = new SAMLHttpRequest(new Uri(httpResponse.URL), null))
                {
                    HTTPArtifactBinding.ReceiveArtifactInQueryString(httpRequest, out HTTPArtifact received, out string relayState);

                    // Comparing the ToString output checks the whole encoded artifact at once.
                    Assert.Equal(artifact.ToString(), received.ToString());
                    Assert.Equal(new byte[] { 0, 1 }, received.EndpointIndex);
                    Assert.Equal("state 1", relayState);
                }
            }
        }

        [Fact]
        public void SOAP_SendsTheRequestToThePartnerAndReceivesItsResponse()
        {
            XmlElement attributeQuery = TestData.Message("AttributeQuery");
            string receivedByPartner = null;

            // The callback answers for the partner: it reads the SOAP request from the listener
            // and writes a SOAP response to the listener's output stream and headers.
            using (PartnerServer partner = new PartnerServer(context =>
            {
                receivedByPartner = SOAPBinding.ReceiveRequest(new ListenerRequest(context.Request)).OuterXml;

                SOAPBinding.SendResponse(new SAMLHttpResponse(context.Response.OutputStream, context.Response.Headers, null),
                    TestData.Message("Response", "_response1"));
            }))
            {
                // This call returns only after the partner's response arrives, so the handler has
                // already stored receivedByPartner.
                XmlElement samlResponse = SOAPBinding.SendRequestReceiveResponse(partner.URL, attributeQuery);

                Assert.Equal("Response", samlResponse.LocalName);
                Assert.Equal("_response1", samlResponse.GetAttribute("ID"));
            }

            // The partner received exactly the XML that was sent, with nothing added or lost
            // inside the SOAP envelope.
            Assert.Equal(attributeQuery.OuterXml, receivedByPartner);
        }

        [Fact]
        public void PAOS_TheClientFetchesTheRequestAndPostsTheResponseBack()
        {
            XmlElement authnRequest = TestData.Message("AuthnRequest");
            string acceptHeader = null, paosHeader = null, receivedByServiceProvider = null;

            using (PartnerServer serviceProvider = new PartnerServer(context =>
            {
                // The handler branches on the HTTP method: a GET is answered with the
                // AuthnRequest, and any other request is read as the client's PAOS response.
                if (context.Request.HttpMethod == "GET")
                {
                    // The headers are captured so the test can check how the client announced PAOS
                    // support.
                    acceptHeader = context.Request.Headers["Accept"];
                    paosHeader = context.Request.Headers["PAOS"];
                    PAOSBinding.SendRequest(new SAMLHttpResponse(context.Response.OutputStream, null), authnRequest);
                }
                else
                {
                    receivedByServiceProvider = PAOSBinding.ReceiveResponse(new ListenerRequest(context.Request)).OuterXml;
                }
            }, 2))
            {
                // The client fetches the AuthnRequest from the service provider's URL.
                XmlElement received = PAOSBinding.ReceiveRequest(serviceProvider.URL);
                Assert.Equal(authnRequest.OuterXml, received.OuterXml);

                // The client then posts the response back to the same URL, which reaches the else
                // branch of the handler.
                PAOSBinding.SendResponse(serviceProvider.URL, TestData.Message("Response", "_response1"));
            }

            // These header values are the ones sent with the GET by PAOSBinding.ReceiveRequest.
            Assert.Equal("application/vnd.paos+xml", acceptHeader);
            Assert.Equal("urn:liberty:paos:2003-08", paosHeader);
            Assert.Contains("ID=\"_response1\"", receivedByServiceProvider);
        }

        [Fact]
        public void URI_SendsTheIdentifierAndReceivesTheMessageItNames()
        {
            string receivedID = null;

            using (PartnerServer partner = new PartnerServer(context =>
            {
                // The ID is read from the request URL, and the partner returns a response carrying
                // that same ID.
                receivedID = URIBinding.ReceiveID(new SAMLHttpRequest(context.Request.Url, null));
                URIBinding.SendResponse(new SAMLHttpResponse(context.Response.OutputStream, null), TestData.Message("Response", receivedID));
            }))
            {
                XmlElement samlResponse = URIBinding.SendIDReceiveResponse(partner.URL, "_assertion1");

                Assert.Equal("_assertion1", samlResponse.GetAttribute("ID"));
            }

            Assert.Equal("_assertion1", receivedID);
        }
    }
}
