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
    /// Job F6: each binding sends and receives raw SAML XML through SAMLHttpRequest/SAMLHttpResponse;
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
                HTTPRedirectBinding.SendRequest(httpResponse, "https://idp.example.com/sso", authnRequest, "state 1", TestData.IdPKey);

                Assert.StartsWith("https://idp.example.com/sso?SAMLRequest=", httpResponse.URL);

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
    }
}
