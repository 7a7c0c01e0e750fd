/*
 * Drives each SAML profile end to end through its send and receive calls, using protocol messages
 * that TestData builds from literal XML. The back-channel profiles run against a PartnerServer on
 * the loopback address: its handler plays the responder on a background task while the test thread
 * plays the requester. Values the handler captures are asserted only after the using block,
 * because disposing the server waits for the handler and rethrows any failure from it. The
 * front-channel profiles write into a SAMLHttpResponse, and its redirect URL or posted form is fed
 * back as a SAMLHttpRequest for the other side.
 */
using System;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2.Profiles.ArtifactResolution;
using ComponentSpace.SAML2.Profiles.AttributeQuery;
using ComponentSpace.SAML2.Profiles.AuthenticationQuery;
using ComponentSpace.SAML2.Profiles.IdPDiscovery;
using ComponentSpace.SAML2.Profiles.NameIdentifierManagement;
using ComponentSpace.SAML2.Profiles.NameIdentifierMapping;
using ComponentSpace.SAML2.Profiles.RequestAssertionByIdentifier;
using ComponentSpace.SAML2.Profiles.SingleLogout;
using ComponentSpace.SAML2.Profiles.SSOBrowser;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Tests;
using Xunit;

namespace ComponentSpace.SAML2.Bindings.Tests
{
    /// <summary>
    /// The profiles over the bindings, with raw SAML XML; the back-channel partner runs on 127.0.0.1.
    /// </summary>
    public class ProfileJobTests : ProcessSettingsRestored
    {
        [Fact]
        public void ArtifactResolution_ThePartnerResolvesTheArtifactToTheCachedMessage()
        {
            // Gives the static SAML class a fresh context before the artifact state cache is used;
            // only this test in the file sets it.
            SAML.HttpContext = new SAMLHttpContext();

            XmlElement samlResponse = TestData.Message("Response", "_response1");
            // The artifact combines a source ID derived from the identity provider's entity ID
            // with a new message handle. Its string form is what travels inside the
            // ArtifactResolve below.
            HTTPArtifactType4 artifact = new HTTPArtifactType4(HTTPArtifactType4.CreateSourceId("https://idp.example.com"), HTTPArtifactType4.CreateMessageHandle());
            // Caches the Response under the artifact, as the issuing side does before it hands out
            // an artifact. The partner handler later finds it from the artifact text alone.
            HTTPArtifactStateCache.Add(artifact, new HTTPArtifactState(samlResponse, null));

            // This handler plays the identity provider on the server's background task, answering
            // the single request that the server accepts.
            using (PartnerServer identityProvider = new PartnerServer(context =>
            {
                XmlElement artifactResolve = ArtifactResolver.ReceiveArtifactResolve(new ListenerRequest(context.Request));
                // Takes the first Artifact element in the protocol namespace; the request built
                // below always holds exactly one.
                string artifactText = artifactResolve.GetElementsByTagName("Artifact", TestData.ProtocolNamespace)[0].InnerText;
                // The text is parsed back into an artifact so the cache key matches. Remove
                // returns the state and drops the entry, which the Assert.Null after the using
                // block checks.
                HTTPArtifactState state = HTTPArtifactStateCache.Remove(new HTTPArtifactType4(artifactText));

                XmlElement artifactResponse = TestData.Message("ArtifactResponse", "_artifactResponse1",
                    "<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>");
                // The cached message belongs to a different XmlDocument, so it must be imported
                // before it can be appended; appending a node owned by another document throws
                // ArgumentException.
                artifactResponse.AppendChild(artifactResponse.OwnerDocument.ImportNode(state.SAMLMessage, true));
                // The SAMLHttpResponse wraps the listener's output stream and headers, so the SOAP
                // reply goes straight back to the waiting requester.
                ArtifactResolver.SendArtifactResponse(new SAMLHttpResponse(context.Response.OutputStream, context.Response.Headers, null), artifactResponse);
            }))
            {
                // The test thread blocks here for the whole SOAP round trip while the handler
                // runs.
                XmlElement received = ArtifactResolver.SendRequestReceiveResponse(identityProvider.URL,
                    TestData.Message("ArtifactResolve", "_resolve1", "<samlp:Artifact>" + artifact + "</samlp:Artifact>"));

                Assert.Equal("ArtifactResponse", received.LocalName);
                // The Response nested inside the ArtifactResponse keeps its original ID, which
                // shows the cached message itself was returned.
                Assert.Equal("_response1", ((XmlElement)received.GetElementsByTagName("Response", TestData.ProtocolNamespace)[0]).GetAttribute("ID"));
            }

            // Checked after Dispose has waited for the handler, so the Remove call has surely run
            // by now.
            Assert.Null(HTTPArtifactStateCache.Get(artifact));
        }

        [Fact]
        public void AttributeQuery_ThePartnerAnswersTheQueryBySOAP()
        {
            // Written on the handler's thread and read only after the using block, once Dispose
            // has waited for that thread.
            string query = null;

            using (PartnerServer identityProvider = new PartnerServer(context =>
            {
                // Only the local name is kept, to show the responder unwrapped the query from its
                // SOAP envelope.
                query = AttributeQueryResponder.ReceiveAttributeQueryBySOAP(new ListenerRequest(context.Request)).LocalName;
                AttributeQueryResponder.SendSAMLResponseBySOAP(new SAMLHttpResponse(context.Response.OutputStream, context.Response.Headers, null),
                    TestData.Message("Response", "_attributes1"));
            }))
            {
                // Returns the Response element that the handler sent, taken out of the reply
                // envelope.
                XmlElement samlResponse = AttributeQueryRequester.SendAttributeQueryReceiveResponseBySOAP(identityProvider.URL, TestData.Message("AttributeQuery"));

                Assert.Equal("_attributes1", samlResponse.GetAttribute("ID"));
            }

            Assert.Equal("AttributeQuery", query);
        }

        [Fact]
        public void AuthenticationQuery_ThePartnerAnswersTheQueryBySOAP()
        {
            string query = null;

            using (PartnerServer identityProvider = new PartnerServer(context =>
            {
                query = AuthenticationQueryResponder.ReceiveAuthenticationQueryBySOAP(new ListenerRequest(context.Request)).LocalName;
                AuthenticationQueryResponder.SendSAMLResponseBySOAP(new SAMLHttpResponse(context.Response.OutputStream, context.Response.Headers, null),
                    TestData.Message("Response", "_authentication1"));
            }))
            {
                // Sends an element named AuthnQuery; the handler must see the same local name,
                // which is asserted below.
                XmlElement samlResponse = AuthenticationQueryRequester.SendAuthenticationQueryReceiveResponseBySOAP(identityProvider.URL, TestData.Message("AuthnQuery"));

                Assert.Equal("_authentication1", samlResponse.GetAttribute("ID"));
            }

            Assert.Equal("AuthnQuery", query);
        }

        [Fact]
        public void NameIDManagement_RequestAndResponseTravelBySignedRedirects()
        {
            // The request carries the current NameID and the NewID that replaces it, after the
            // Issuer.
            XmlElement manageNameIDRequest = TestData.Message("ManageNameIDRequest", "_manage1",
                "<saml:NameID>user@example.com</saml:NameID><samlp:NewID>new-user</samlp:NewID>");

            using (SAMLHttpResponse requesterResponse = new SAMLHttpResponse())
            using (SAMLHttpResponse responderResponse = new SAMLHttpResponse())
            {
                // Signs with the identity provider's private key and carries relay state r1. The
                // redirect URL the call produces is read back from requesterResponse.URL.
                ManageNameIDRequester.SendManageNameIDRequestByHTTPRedirect(requesterResponse, "https://idp.example.com/mni", manageNameIDRequest, "r1", TestData.IdPKey);

                // Verifies with the public key of the same identity provider certificate, so the
                // signature must check out and signed comes back true.
                ManageNameIDResponder.ReceiveManageNameIDRequestByHTTPRedirect(new SAMLHttpRequest(new Uri(requesterResponse.URL), null),
                    out XmlElement receivedRequest, out string relayState, out bool signed, TestData.IdPPublicCertificate.PublicKey.Key);
                // The whole XML text must match, so the deflate and encode round trip keeps the
                // message exactly as sent.
                Assert.Equal(manageNameIDRequest.OuterXml, receivedRequest.OuterXml);
                Assert.True(signed);

                // The response echoes the relay state it received and is sent without a signing
                // key.
                ManageNameIDResponder.SendManageNameIDResponseByHTTPRedirect(responderResponse, "https://sp.example.com/mni",
                    TestData.Message("ManageNameIDResponse", "_manageResponse1"), relayState, null);

                // A null key means no verification is done, and the unsigned URL reports signed as
                // false.
                ManageNameIDRequester.ReceiveManageNameIDResponseByHTTPRedirect(new SAMLHttpRequest(new Uri(responderResponse.URL), null),
                    out XmlElement receivedResponse, out relayState, out signed, null);
                Assert.Equal("_manageResponse1", receivedResponse.GetAttribute("ID"));
                Assert.Equal("r1", relayState);
                Assert.False(signed);
            }
        }

        [Fact]
        public void NameIDMapping_ThePartnerAnswersTheMappingRequestBySOAP()
        {
            string request = null;

            // The handler plays the identity provider answering one name-ID mapping request.
            using (PartnerServer identityProvider = new PartnerServer(context =>
            {
                request = NameIDMappingResponder.ReceiveNameIDMappingRequestBySOAP(new ListenerRequest(context.Request)).LocalName;
                NameIDMappingResponder.SendNameIDMappingResponseBySOAP(new SAMLHttpResponse(context.Response.OutputStream, context.Response.Headers, null),
                    TestData.Message("NameIDMappingResponse", "_mapping1"));
            }))
            {
                XmlElement response = NameIDMappingRequester.SendNameIDMappingRequestReceiveResponseBySOAP(identityProvider.URL,
                    TestData.Message("NameIDMappingRequest", "_mappingRequest1", "<saml:NameID>user@example.com</saml:NameID><samlp:NameIDPolicy/>"));

                Assert.Equal("_mapping1", response.GetAttribute("ID"));
            }

            Assert.Equal("NameIDMappingRequest", request);
        }

        [Fact]
        public void AssertionByID_ThePartnerReturnsTheAssertionBySOAP()
        {
            string requestedID = null;

            using (PartnerServer identityProvider = new PartnerServer(context =>
            {
                XmlElement request = AssertionByIDResponder.ReceiveAssertionByIDRequestBySOAP(new ListenerRequest(context.Request));
                // AssertionIDRef lives in the assertion namespace, not the protocol namespace,
                // matching the saml prefix used in the request below.
                requestedID = request.GetElementsByTagName("AssertionIDRef", TestData.AssertionNamespace)[0].InnerText;
                AssertionByIDResponder.SendSAMLResponseBySOAP(new SAMLHttpResponse(context.Response.OutputStream, context.Response.Headers, null),
                    TestData.Message("Response", "_assertionResponse1"));
            }))
            {
                XmlElement samlResponse = AssertionByIDRequester.SendAssertionByIDRequestReceiveResponseBySOAP(identityProvider.URL,
                    TestData.Message("AssertionIDRequest", "_request1", "<saml:AssertionIDRef>_assertion1</saml:AssertionIDRef>"));

                Assert.Equal("_assertionResponse1", samlResponse.GetAttribute("ID"));
            }

            Assert.Equal("_assertion1", requestedID);
        }

        [Fact]
        public void IdPDiscovery_TheCommonDomainCookieListsTheIdentityProvidersMostRecentLast()
        {
            // CommonDomain is given without a leading dot; the cookie written below carries
            // ".example.com".
            CommonDomainCookie written = new CommonDomainCookie { CommonDomain = "example.com" };
            written.AddIdPIdentifier("https://idp1.example.com");
            written.AddIdPIdentifier("https://idp2.example.com");
            // Adding idp1 again moves it to the end instead of listing it twice. The list goes
            // from idp1, idp2 to idp2, idp1, as the assertion below expects.
            written.AddIdPIdentifier("https://idp1.example.com");

            using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
            {
                // Writes the cookie under the name _saml_idp; the test expects it to be scoped to
                // the common domain and marked Secure.
                written.SetCookie(httpResponse);

                HttpCookie cookie = httpResponse.Cookies["_saml_idp"];
                Assert.Equal(".example.com", cookie.Domain);
                Assert.True(cookie.Secure);

                // A browser sends back only the name and value, so the request cookie is rebuilt
                // from the value alone.
                HttpCookieCollection browserCookies = new HttpCookieCollection { new HttpCookie("_saml_idp", cookie.Value) };
                CommonDomainCookie read = new CommonDomainCookie(new SAMLHttpRequest(new Uri("https://sp.example.com/discover"), browserCookies));

                // Reading the cookie keeps the order in which it was written, with the most recent
                // identity provider last.
                Assert.Equal(new[] { "https://idp2.example.com", "https://idp1.example.com" }, read.IdPIdentifiers);

                // A cookie read from a request carries no domain, so it is written back for the current host.
                read.AddIdPIdentifier("https://idp3.example.com");
                Assert.Null(read.ToCookie().Domain);
            }
        }

        [Fact]
        public void SingleLogout_RequestByPostAndResponseBySignedRedirect()
        {
            using (SAMLHttpResponse serviceProviderResponse = new SAMLHttpResponse())
            using (SAMLHttpResponse identityProviderResponse = new SAMLHttpResponse())
            {
                // The POST binding renders an HTML form into the response output; the form's
                // hidden controls are read back from that output below.
                SingleLogoutService.SendLogoutRequestByHTTPPost(serviceProviderResponse, "https://idp.example.com/slo",
                    TestData.Message("LogoutRequest", "_logout1", "<saml:NameID>user@example.com</saml:NameID>"), "r1");
                string form = serviceProviderResponse.GetOutputAsString();

                // The hidden SAMLRequest and RelayState values become the form fields of a new
                // request aimed at the logout endpoint.
                SingleLogoutService.ReceiveLogoutMessageByHTTPPost(new SAMLHttpRequest(TestData.HiddenControl(form, "SAMLRequest"),
                    TestData.HiddenControl(form, "RelayState"), new Uri("https://idp.example.com/slo"), null),
                    out XmlElement logoutRequest, out string relayState, out bool isRequest);
                Assert.True(isRequest);
                Assert.Equal("_logout1", logoutRequest.GetAttribute("ID"));

                // The identity provider answers by redirect, signing with its private key and
                // passing on the relay state it received by POST.
                SingleLogoutService.SendLogoutResponseByHTTPRedirect(identityProviderResponse, "https://sp.example.com/slo",
                    TestData.Message("LogoutResponse", "_logoutResponse1"), relayState, TestData.IdPKey, null);

                // Verifying with the identity provider's public key gives signed true. The
                // SAMLResponse parameter makes isRequest false.
                SingleLogoutService.ReceiveLogoutMessageByHTTPRedirect(new SAMLHttpRequest(new Uri(identityProviderResponse.URL), null),
                    out XmlElement logoutResponse, out relayState, out isRequest, out bool signed, TestData.IdPPublicCertificate.PublicKey.Key);
                Assert.False(isRequest);
                Assert.True(signed);
                Assert.Equal("_logoutResponse1", logoutResponse.GetAttribute("ID"));
                // Relay state r1 survives both bindings: the POST form on the way out and the
                // redirect on the way back.
                Assert.Equal("r1", relayState);
            }
        }

        [Fact]
        public void SSOBrowser_TheServiceProviderSendsTheAuthnRequestByRedirect()
        {
            XmlElement authnRequest = TestData.Message("AuthnRequest", "_authn1");

            using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
            {
                // The relay state "/orders" travels in the query and is covered by the signature
                // made with the identity provider key.
                ServiceProvider.SendAuthnRequestByHTTPRedirect(httpResponse, "https://idp.example.com/sso", authnRequest, "/orders", TestData.IdPKey);

                IdentityProvider.ReceiveAuthnRequestByHTTPRedirect(new SAMLHttpRequest(new Uri(httpResponse.URL), null),
                    out XmlElement received, out string relayState, out bool signed, TestData.IdPPublicCertificate.PublicKey.Key);

                // The received XML matches the sent XML text exactly, after deflate, base64 and
                // URL escaping are undone.
                Assert.Equal(authnRequest.OuterXml, received.OuterXml);
                Assert.Equal("/orders", relayState);
                Assert.True(signed);
            }
        }

        [Fact]
        public void SSOBrowser_TheIdentityProviderPostsTheResponseToTheServiceProvider()
        {
            XmlElement samlResponse = TestData.Message("Response", "_response1");

            using (SAMLHttpResponse httpResponse = new SAMLHttpResponse())
            {
                // No key is passed, so the response is posted unsigned inside the HTML form.
                IdentityProvider.SendSAMLResponseByHTTPPost(httpResponse, "https://sp.example.com/acs", samlResponse, "/orders");
                string form = httpResponse.GetOutputAsString();

                // The form's hidden SAMLResponse and RelayState values are posted to the assertion
                // consumer URL to rebuild the incoming request.
                ServiceProvider.ReceiveSAMLResponseByHTTPPost(new SAMLHttpRequest(TestData.HiddenControl(form, "SAMLResponse"),
                    TestData.HiddenControl(form, "RelayState"), new Uri("https://sp.example.com/acs"), null),
                    out XmlElement received, out string relayState);

                Assert.Equal(samlResponse.OuterXml, received.OuterXml);
                Assert.Equal("/orders", relayState);
            }
        }
    }
}
