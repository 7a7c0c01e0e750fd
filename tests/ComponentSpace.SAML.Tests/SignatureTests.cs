using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using ComponentSpace.SAML.Assertions;
using ComponentSpace.SAML.Protocol;
using Xunit;

namespace ComponentSpace.SAML.Tests
{
    /// <summary>
    /// The signing behind the licence-checked signature classes: XmlSignature with the ID-resolving SignedXml classes.
    /// </summary>
    public class SignatureTests
    {
        private const string assertionXml = "<saml:Assertion " + TestData.AssertionNamespaces + " AssertionID=\"_a1\" Issuer=\"https://idp.example.com\">\n  <saml:AuthenticationStatement AuthenticationMethod=\"urn:oasis:names:tc:SAML:1.0:am:password\"/>\n</saml:Assertion>";

        private static XmlElement SignAssertion(XmlElement assertion, string digestMethod, string signatureMethod)
        {
            XmlElement signature = XmlSignature.Generate(assertion, "_a1", TestData.PrivateKey, TestData.Certificate, new SignedAssertion(assertion), AssertionSignature.DefaultInclusiveNamespacesPrefixList, digestMethod, signatureMethod);
            assertion.AppendChild(signature);
            return TestData.Reload(assertion);
        }

        [Fact]
        public void SignedAssertion_VerifiesAfterTransportWithEachKeyForm()
        {
            XmlElement assertion = SignAssertion(TestData.Load(assertionXml), null, null);

            Assert.True(XmlSignature.Verify(assertion, TestData.Certificate, new SignedAssertion(assertion)));
            Assert.True(XmlSignature.Verify(assertion, TestData.Certificate.PublicKey.Key, new SignedAssertion(assertion)));
            Assert.True(XmlSignature.Verify(assertion, new KeyInfoX509Data(TestData.Certificate), new SignedAssertion(assertion)));
            Assert.True(XmlSignature.Verify(assertion, new SignedAssertion(assertion)));
            Assert.Equal(TestData.Certificate.Thumbprint, XmlSignature.GetCertificate(assertion).Thumbprint);
        }

        [Fact]
        public void SignedAssertion_FailsWhenChangedOrCheckedWithAnotherKey()
        {
            XmlElement assertion = SignAssertion(TestData.Load(assertionXml), null, null);

            Assert.False(XmlSignature.Verify(assertion, new RSACryptoServiceProvider(1024), new SignedAssertion(assertion)));

            assertion.SetAttribute("Issuer", "https://attacker.example.com");
            Assert.False(XmlSignature.Verify(assertion, TestData.Certificate, new SignedAssertion(assertion)));
        }

        [Fact]
        public void Generate_UsesTheGivenDigestAndSignatureMethods()
        {
            XmlElement assertion = SignAssertion(TestData.Load(assertionXml), "http://www.w3.org/2001/04/xmlenc#sha256", "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");

            string signatureXml = XmlSignature.GetSignatureElement(assertion).OuterXml;
            Assert.Contains("xmldsig-more#rsa-sha256", signatureXml);
            Assert.Contains("xmlenc#sha256", signatureXml);
            Assert.True(XmlSignature.Verify(assertion, TestData.Certificate, new SignedAssertion(assertion)));
        }

        [Fact]
        public void SignedAssertionInsideResponse_VerifiesOnlyOnceItIsPreparedAsARootElement()
        {
            const string xs = " xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"";
            XmlElement assertion = SignAssertion(TestData.Load(assertionXml.Replace("<saml:Assertion", "<saml:Assertion" + xs)), null, null);
            // The saml and xs (an inclusive prefix) declarations move to the response, as a partner may send them.
            string inner = assertion.OuterXml.Replace(" " + TestData.AssertionNamespaces, "").Replace(xs, "");
            XmlElement response = TestData.Load("<samlp:Response " + TestData.ProtocolNamespaces + xs + " ResponseID=\"_r1\">" + inner + "</samlp:Response>");
            XmlElement nested = (XmlElement)response.FirstChild;

            // In place the reference resolves to no root assertion.
            Assert.Throws<SAMLSignatureException>(() => XmlSignature.Verify(nested, TestData.Certificate, new SignedAssertion(nested)));

            XmlElement prepared = XmlSignature.PrepareForSignatureVerification(nested);
            Assert.Same(prepared.OwnerDocument.DocumentElement, prepared);
            Assert.True(XmlSignature.Verify(prepared, TestData.Certificate, new SignedAssertion(prepared)));
        }

        [Fact]
        public void SignedRequest_SignsAndVerifiesWithoutKeyInfo_AndRemoveSignatureUnsignsIt()
        {
            XmlElement request = TestData.Load("<samlp:Request " + TestData.ProtocolNamespaces + " RequestID=\"_r1\"><samlp:AssertionArtifact>AAE=</samlp:AssertionArtifact></samlp:Request>");
            request.PrependChild(XmlSignature.Generate(request, "_r1", TestData.PrivateKey, new SignedRequest(request), RequestSignature.DefaultInclusiveNamespacesPrefixList, null, null));
            request = TestData.Reload(request);

            Assert.Null(XmlSignature.GetKeyInfo(request));
            Assert.True(XmlSignature.Verify(request, TestData.Certificate, new SignedRequest(request)));

            XmlSignature.RemoveSignature(request);
            Assert.False(XmlSignature.IsSigned(request));
            Assert.Throws<SAMLSignatureException>(() => XmlSignature.Verify(request, TestData.Certificate, new SignedRequest(request)));
        }

        [Fact]
        public void SignedResponse_ReferenceMustNameTheRootResponseId()
        {
            XmlElement response = TestData.Load("<samlp:Response " + TestData.ProtocolNamespaces + " ResponseID=\"_r1\"/>");
            X509Certificate2Collection certificates = new X509Certificate2Collection(TestData.Certificate);
            response.PrependChild(XmlSignature.Generate(response, "_r1", TestData.PrivateKey, certificates, new SignedResponse(response), "#default samlp saml ds", null, null));
            response = TestData.Reload(response);
            Assert.True(XmlSignature.Verify(response, TestData.Certificate, new SignedResponse(response)));

            // The same signature no longer resolves once the root carries another ID.
            response.SetAttribute("ResponseID", "_other");
            Assert.Throws<SAMLSignatureException>(() => XmlSignature.Verify(response, TestData.Certificate, new SignedResponse(response)));
            Assert.Null(new SignedResponse(response).GetIdElement(response.OwnerDocument, "_r1' or '1'='1"));
        }
    }
}
