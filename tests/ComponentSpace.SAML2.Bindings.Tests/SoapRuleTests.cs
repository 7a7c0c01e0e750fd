/*
 * Pins the SOAP 1.1 wire format from both ends. A PartnerServer handler records what the sender
 * put on the wire and writes literal replies, while ListenerRequest feeds literal bodies to the
 * receiver to show what it refuses and which exception type it throws. The file also covers the
 * URI binding's identifier round trip and the text format of the common-domain cookie value.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Profiles.ArtifactResolution;
using ComponentSpace.SAML2.Profiles.IdPDiscovery;
using ComponentSpace.SAML2.Utility;
using Xunit;

namespace ComponentSpace.SAML2.Bindings.Tests
{
    /// <summary>
    /// SOAP: the envelope sent, parsed and refused; URI: the identifier; the common-domain cookie value.
    /// </summary>
    public class SoapRuleTests
    {
        /// <summary>
        /// The SOAP 1.1 envelope namespace; an envelope in the SOAP 1.2 namespace is refused below.
        /// </summary>
        private const string SOAP11 = "http://schemas.xmlsoap.org/soap/envelope/";

        [Fact]
        public void Envelope_IsSOAP11TextXmlWithSOAPActionAndTheMessageIsReadPastAHeader()
        {
            // Filled in on the handler's thread and asserted only after Dispose has waited for it.
            string contentType = null, soapAction = null, body = null;

            using (PartnerServer partner = new PartnerServer(context =>
            {
                contentType = context.Request.ContentType;
                soapAction = context.Request.Headers["SOAPAction"];
                body = new StreamReader(context.Request.InputStream).ReadToEnd();

                // The reply puts an unrelated header element before the Body, so the reader must
                // skip the Header to reach the response.
                byte[] reply = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"" + SOAP11 + "\"><s:Header><h:Note xmlns:h=\"urn:note\"/></s:Header><s:Body>" +
                    TestData.Message("Response", "_response1").OuterXml + "</s:Body></s:Envelope>");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
            }))
            {
                // Returns the first element inside the reply's Body.
                XmlElement samlResponse = SOAPBinding.SendRequestReceiveResponse(partner.URL, TestData.Message("AttributeQuery", "_query1"));

                Assert.Equal("_response1", samlResponse.GetAttribute("ID"));
            }

            Assert.Equal("text/xml", contentType);
            // SOAP 1.1 sends text/xml together with a SOAPAction header, and the test pins both
            // values.
            Assert.Equal("http://oasis-open.org/committees/security", soapAction);

            XmlElement envelope = TestData.Element(body);
            Assert.Equal(SOAP11, envelope.NamespaceURI);
            Assert.Equal("Envelope", envelope.LocalName);
            // The document keeps whitespace nodes, so a Body as the first child means the sender
            // wrote no Header and no whitespace before it.
            Assert.Equal("Body", envelope.FirstChild.LocalName);
            Assert.Equal("_query1", ((XmlElement)envelope.FirstChild.FirstChild).GetAttribute("ID"));
        }

        [Fact]
        public void Envelope_WithoutTheSOAP11EnvelopeOrBodyOrMessageIsRefused()
        {
            string message = TestData.Message("LogoutRequest").OuterXml;

            // A bare protocol message with no envelope is refused.
            Assert.Contains("not a SOAP message", Assert.Throws<SAMLSerializationException>(() => SOAPBinding.ReceiveRequest(new ListenerRequest(message))).Message);
            // The SOAP 1.2 namespace gets the same "not a SOAP message" refusal as no envelope at
            // all.
            Assert.Contains("not a SOAP message", Assert.Throws<SAMLSerializationException>(() => SOAPBinding.ReceiveRequest(new ListenerRequest(
                "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\"><s:Body>" + message + "</s:Body></s:Envelope>"))).Message);
            Assert.Contains("body is missing", Assert.Throws<SAMLSerializationException>(() => SOAPBinding.ReceiveRequest(new ListenerRequest(
                "<s:Envelope xmlns:s=\"" + SOAP11 + "\"><s:Header/></s:Envelope>"))).Message);
            // A Body holding only whitespace counts as empty.
            Assert.Contains("body is empty", Assert.Throws<SAMLSerializationException>(() => SOAPBinding.ReceiveRequest(new ListenerRequest(
                "<s:Envelope xmlns:s=\"" + SOAP11 + "\"><s:Body> </s:Body></s:Envelope>"))).Message);

            // Text that is not XML fails as a binding exception wrapping the XmlException, while
            // XML of the wrong shape above fails as a serialization exception.
            SAMLBindingException notXml = Assert.Throws<SAMLBindingException>(() => SOAPBinding.ReceiveRequest(new ListenerRequest("not xml")));
            Assert.IsAssignableFrom<XmlException>(notXml.InnerException);
        }

        [Fact]
        public void Partner_ErrorStatusOrAReplyThatIsNoEnvelopeFailsTheSender()
        {
            // A 500 status reaches the requester as a WebException, wrapped in a binding
            // exception.
            using (PartnerServer partner = new PartnerServer(context => context.Response.StatusCode = 500))
            {
                SAMLBindingException failed = Assert.Throws<SAMLBindingException>(() =>
                    ArtifactResolver.SendRequestReceiveResponse(partner.URL, TestData.Message("ArtifactResolve")));

                Assert.IsType<System.Net.WebException>(failed.InnerException);
            }

            // The partner answers with a bare message and no envelope, which the SOAP reader
            // refuses.
            using (PartnerServer partner = new PartnerServer(context =>
                URIBinding.SendResponse(new SAMLHttpResponse(context.Response.OutputStream, null), TestData.Message("ArtifactResponse"))))
            {
                Assert.Throws<SAMLSerializationException>(() => ArtifactResolver.SendRequestReceiveResponse(partner.URL, TestData.Message("ArtifactResolve")));
            }
        }

        [Fact]
        public void URI_TheIdentifierTravelsURLEncodedAndAMissingOneIsRefused()
        {
            string receivedID = null;

            using (PartnerServer partner = new PartnerServer(context =>
            {
                // Reads the identifier back from the URL of the request that arrived.
                receivedID = URIBinding.ReceiveID(new SAMLHttpRequest(context.Request.Url, null));
                URIBinding.SendResponse(new SAMLHttpResponse(context.Response.OutputStream, null), TestData.Message("Response"));
            }))
            {
                // The ampersand, equals sign and space must be URL-encoded, or the identifier
                // would be cut short or split into other parameters.
                URIBinding.SendIDReceiveResponse(partner.URL, "a&b=c d");
            }

            Assert.Equal("a&b=c d", receivedID);
            // A query holding only identifier=1 has no identifier the binding accepts, so the call
            // throws.
            Assert.Throws<SAMLBindingException>(() => URIBinding.ReceiveID(new SAMLHttpRequest(new Uri("https://idp.example.com/assertion?identifier=1"), null)));
        }

        [Fact]
        public void CommonDomainCookie_ValueIsTheURLEncodedSpaceSeparatedBase64Identifiers()
        {
            CommonDomainCookie cookie = new CommonDomainCookie();
            cookie.AddIdPIdentifier("https://idp1.example.com/?a=1");
            cookie.AddIdPIdentifier("idp2");

            // Traced: each identifier's UTF-8 bytes are base64-encoded, the two are joined by one
            // space, and the whole string is URL-encoded, turning the space into +.
            string expected = HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes("https://idp1.example.com/?a=1")) + " " +
                Convert.ToBase64String(Encoding.UTF8.GetBytes("idp2")));
            Assert.Equal(expected, cookie.ToString());

            // Building a cookie from a domain and the raw value decodes the identifiers back in
            // their original order.
            Assert.Equal(new[] { "https://idp1.example.com/?a=1", "idp2" }, new CommonDomainCookie("example.com", cookie.ToString()).IdPIdentifiers);
            // A request with no cookie gives an empty list rather than an error.
            Assert.Empty(new CommonDomainCookie(new SAMLHttpRequest(new Uri("https://sp.example.com/"), new HttpCookieCollection())).IdPIdentifiers);
        }
    }
}
