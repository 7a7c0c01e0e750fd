/*
 * Exercises the message layer up to the licence check. The building blocks (Subject, Conditions,
 * AttributeStatement, Status and SubjectConfirmationData) are written with ToXml and read back
 * through their XmlElement constructors. Whole messages, assertions, signatures and encryption are
 * run only far enough to record the exception, which TestData.AssertLicenceRefused then inspects.
 * The class also covers SAMLValidator's schema checks, SAML's Base64 and absolute-URL helpers, and
 * an HTTP-Redirect request that SAMLHttpRequest signs and HTTPRedirectBinding reads back. Deriving
 * from ProcessSettingsRestored puts back the static HTTP context that the URL test replaces.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Protocols;
using ComponentSpace.SAML2.Schemas;
using ComponentSpace.SAML2.Utility;
using Xunit;

namespace ComponentSpace.SAML2.Tests
{
    /// <summary>
    /// Messages and assertions, XML security and schema validation, and the helpers they rest on.
    /// </summary>
    public class MessageTests : ProcessSettingsRestored
    {
        /// <summary>
        /// Loads the named file with TestData.Password and the Exportable flag. The signing and
        /// encryption calls use the certificate's PrivateKey.
        /// </summary>
        private static X509Certificate2 Certificate(string fileName)
        {
            return new X509Certificate2(TestData.CertificateFile(fileName), TestData.Password, X509KeyStorageFlags.Exportable);
        }

        [Fact]
        public void TheMessagesPartsBuildAndParseWhileTheMessagesAndAssertionsStopAtTheLicenceCheck()
        {
            XmlDocument xmlDocument = new XmlDocument();
            // NameID is given only the identifier and the e-mail name format; its other arguments
            // are null.
            Subject subject = new Subject(new NameID("alice", null, null, "urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress", null));
            subject.SubjectConfirmations.Add(new SubjectConfirmation("urn:oasis:names:tc:SAML:2.0:cm:bearer"));
            // IsWithinTimePeriod on the parsed copy is checked just after it is built, so the
            // five-minute span must cover the current time.
            Conditions conditions = new Conditions(TimeSpan.FromMinutes(5));
            AudienceRestriction audienceRestriction = new AudienceRestriction();
            audienceRestriction.Audiences.Add(new Audience(TestData.ServiceProvider));
            conditions.ConditionsList.Add(audienceRestriction);
            AttributeStatement attributeStatement = new AttributeStatement();
            attributeStatement.Attributes.Add(new SAMLAttribute("email", null, null, "alice@example.com"));

            // Each part is written into the same XmlDocument and rebuilt from its element, so
            // these asserts test ToXml and parsing together. Status.ToXml needs no document.
            Subject parsedSubject = new Subject(subject.ToXml(xmlDocument));
            Conditions parsedConditions = new Conditions(conditions.ToXml(xmlDocument));
            AttributeStatement parsedStatement = new AttributeStatement(attributeStatement.ToXml(xmlDocument));
            Status parsedStatus = new Status(new Status("urn:oasis:names:tc:SAML:2.0:status:Responder", "no such user").ToXml());

            Assert.Equal("alice", parsedSubject.NameID.NameIdentifier);
            Assert.Equal("urn:oasis:names:tc:SAML:2.0:cm:bearer", Assert.Single(parsedSubject.SubjectConfirmations).Method);
            Assert.True(parsedConditions.IsWithinTimePeriod());
            Assert.Equal(TestData.ServiceProvider, ((AudienceRestriction)Assert.Single(parsedConditions.ConditionsList)).Audiences[0].URI);
            // The statement has one plain attribute, so GetUnencryptedAttributes must yield
            // exactly one.
            SAMLAttribute attribute = Assert.Single(parsedStatement.GetUnencryptedAttributes());
            Assert.Equal("alice@example.com", attribute.Values[0].ToString());
            Assert.Equal("urn:oasis:names:tc:SAML:2.0:status:Responder", parsedStatus.StatusCode.Code);
            Assert.Equal("no such user", parsedStatus.StatusMessage.Message);

            // An error status exception keeps its status through serialization.
            BinaryFormatter formatter = new BinaryFormatter();
            // A BinaryFormatter round trip through memory shows that SAMLErrorStatusException
            // serializes its Status along with its message.
            using (MemoryStream stream = new MemoryStream())
            {
                formatter.Serialize(stream, new SAMLErrorStatusException("refused", parsedStatus));
                // The stream must be rewound to 0 before Deserialize, or it reads from the end.
                stream.Position = 0;
                Assert.Equal("no such user", ((SAMLErrorStatusException)formatter.Deserialize(stream)).Status.StatusMessage.Message);
            }

            // A parsed subject confirmation data writes the values set after parsing.
            SubjectConfirmationData confirmationData = new SubjectConfirmationData(new SubjectConfirmationData { Recipient = "https://sp.example.com/old" }.ToXml(xmlDocument));
            // Recipient is changed after parsing. The element written next must show the new
            // value, not the one that was parsed.
            confirmationData.Recipient = "https://sp.example.com/ACS";
            Assert.Equal("https://sp.example.com/ACS", confirmationData.ToXml(xmlDocument).GetAttribute("Recipient"));

            // Record.Exception returns null when nothing is thrown, and that null is handed on to
            // AssertLicenceRefused as well.
            TestData.AssertLicenceRefused(Record.Exception(() => new SAMLAssertion()));
            TestData.AssertLicenceRefused(Record.Exception(() => new AuthnRequest()));
            TestData.AssertLicenceRefused(Record.Exception(() => new LogoutRequest()));
            TestData.AssertLicenceRefused(Record.Exception(() => new SAMLResponse(TestData.ToElement(TestData.ResponseXml()))));
        }

        [Fact]
        public void SigningVerifyingEncryptingAndDecryptingStopAtTheLicenceCheck()
        {
            X509Certificate2 certificate = Certificate("sp.pfx");
            XmlElement response = TestData.ToElement(TestData.ResponseXml());
            // Takes the first saml:Assertion by namespace, wherever it sits in the response.
            XmlElement assertion = (XmlElement)response.GetElementsByTagName("Assertion", "urn:oasis:names:tc:SAML:2.0:assertion")[0];

            TestData.AssertLicenceRefused(Record.Exception(() => SAMLMessageSignature.Generate(response, certificate.PrivateKey, certificate)));
            TestData.AssertLicenceRefused(Record.Exception(() => SAMLMessageSignature.Verify(response, certificate)));
            TestData.AssertLicenceRefused(Record.Exception(() => SAMLAssertionSignature.Generate(assertion, certificate.PrivateKey, certificate)));
            TestData.AssertLicenceRefused(Record.Exception(() => SAMLAssertionSignature.Verify(assertion, certificate)));

            // The assertion classes wrap what the encryption code throws in their own exception.
            SAMLEncryptionException encrypt = Assert.Throws<SAMLEncryptionException>(() => new EncryptedAssertion(assertion, certificate));
            // EncryptedAssertion wraps the failure in SAMLEncryptionException, so the licence
            // refusal is looked for in InnerException.
            TestData.AssertLicenceRefused(encrypt.InnerException);
            // An EncryptedAssertion whose EncryptedData has only a CipherData and no key
            // information. Decrypting it must still go through the assertion class's wrapping.
            XmlElement encryptedAssertion = TestData.ToElement(
                "<saml:EncryptedAssertion xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\">" +
                "<xenc:EncryptedData xmlns:xenc=\"http://www.w3.org/2001/04/xmlenc#\"><xenc:CipherData><xenc:CipherValue>AAAA</xenc:CipherValue></xenc:CipherData></xenc:EncryptedData>" +
                "</saml:EncryptedAssertion>");
            // Construction from the element succeeds; only DecryptToXml throws.
            SAMLEncryptionException decrypt = Assert.Throws<SAMLEncryptionException>(() => new EncryptedAssertion(encryptedAssertion).DecryptToXml(certificate));
            TestData.AssertLicenceRefused(decrypt.InnerException);
        }

        [Fact]
        public void TheValidatorAcceptsValidSAMLAndRefusesBrokenOrForeignXml()
        {
            // One validator is reused for every call below, and Errors is checked after each call.
            SAMLValidator validator = new SAMLValidator();

            Assert.True(validator.Validate(TestData.ToElement(TestData.ResponseXml())));
            Assert.Empty(validator.Errors);

            // Version is required, and the Issuer must come before the Status.
            string broken = TestData.ResponseXml().Replace(" Version=\"2.0\" IssueInstant", " IssueInstant");
            // Removing Version works only while ResponseXml contains exactly " Version=\"2.0\"
            // IssueInstant"; if that text changes, the Replace matches nothing and the assert
            // fails.
            Assert.False(validator.Validate(TestData.ToElement(broken)));
            Assert.NotEmpty(validator.Errors);
            // Moves the Issuer from just before the Status to just after it. This depends on
            // ResponseXml placing them next to each other in that form.
            string reordered = TestData.ResponseXml().Replace("<saml:Issuer>" + TestData.IdentityProvider + "</saml:Issuer><samlp:Status>", "<samlp:Status>")
                .Replace("</samlp:Status>", "</samlp:Status><saml:Issuer>" + TestData.IdentityProvider + "</saml:Issuer>");
            Assert.False(validator.Validate(TestData.ToElement(reordered)));

            // An element in a namespace outside SAML is refused as well.
            Assert.False(validator.Validate(TestData.ToElement("<Response xmlns=\"urn:example\"/>")));
        }

        [Fact]
        public void Base64HelpersRoundTripTellRequestsFromResponsesAndRefuseADocumentType()
        {
            XmlElement response = TestData.ToElement(TestData.ResponseXml());

            // The element is encoded and decoded, and the OuterXml must match character for
            // character.
            XmlElement roundTripped = SAML.FromBase64String(SAML.ToBase64String(response));

            Assert.Equal(response.OuterXml, roundTripped.OuterXml);
            // Responses, including ArtifactResponse, are told apart from requests; a LogoutRequest
            // counts as a request.
            Assert.False(SAML.IsSAMLRequest(roundTripped));
            Assert.False(SAML.IsSAMLRequest(TestData.ToElement("<samlp:ArtifactResponse xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\"/>")));
            Assert.True(SAML.IsSAMLRequest(TestData.ToElement("<samlp:LogoutRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\"/>")));
            // A document type with an internal entity. FromBase64String refuses it with
            // SAMLSerializationException instead of expanding the entity.
            string withDocumentType = "<!DOCTYPE r [<!ENTITY e \"x\">]><r>&e;</r>";
            Assert.Throws<SAMLSerializationException>(() => SAML.FromBase64String(TestData.ToBase64(withDocumentType)));
        }

        [Fact]
        public void ToAbsoluteURLResolvesARelativeURLAgainstTheRequestAndOptionallyToHttps()
        {
            // The request is at /app/page, yet the results below resolve from the host root; "~/"
            // also resolves to "/" in this context.
            SAML.HttpContext = new SAMLHttpContext(new SAMLHttpRequest(new Uri("http://sp.example.com/app/page"), null), new SAMLHttpResponse(), new SAMLHttpSessionState());

            Assert.Equal("http://sp.example.com/SAML/ACS", SAML.ToAbsoluteURL("/SAML/ACS", false));
            Assert.Equal("https://sp.example.com/SAML/ACS", SAML.ToAbsoluteURL("/SAML/ACS", true));
            Assert.Equal("https://sp.example.com/SAML/ACS", SAML.ToAbsoluteURL("~/SAML/ACS", true));
            // An absolute URL comes back unchanged, even when HTTPS is asked for.
            Assert.Equal("http://other.example.com/ACS", SAML.ToAbsoluteURL("http://other.example.com/ACS", true));
            // A null URL resolves to null; no exception is thrown.
            Assert.Null(SAML.ToAbsoluteURL(null, true));

            SAML.HttpContext = new SAMLHttpContext(new SAMLHttpRequest(new Uri("http://sp.example.com:8080/app/page"), null), new SAMLHttpResponse(), new SAMLHttpSessionState());
            // Port 8080 is kept when the scheme changes to https.
            Assert.Equal("https://sp.example.com:8080/SAML/ACS", SAML.ToAbsoluteURL("/SAML/ACS", true));
        }

        [Fact]
        public void ARequestBuiltWithAKeyCarriesAnHTTPRedirectSignatureOnlyThePartnersKeyVerifies()
        {
            X509Certificate2 sp = Certificate("sp.pfx");
            XmlElement authnRequest = TestData.ToElement(
                "<samlp:AuthnRequest xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" ID=\"_request\" Version=\"2.0\" IssueInstant=\"2026-01-01T00:00:00Z\"/>");

            // Given a private key, SAMLHttpRequest builds an HTTP-Redirect GET whose query string
            // carries a Signature. The relay state "relay" travels with it.
            SAMLHttpRequest request = new SAMLHttpRequest(authnRequest, "relay", sp.PrivateKey, null, new Uri(TestData.SingleSignOnServiceUrl), null);

            Assert.Equal("GET", request.HttpMethod);
            Assert.NotNull(request.QueryString["Signature"]);
            // Verifying with the public key of sp.cer, the partner of sp.pfx, succeeds and returns
            // the request, its relay state and signed as true.
            HTTPRedirectBinding.ReceiveRequest(request, out XmlElement received, out string relayState, out bool signed, new X509Certificate2(TestData.CertificateFile("sp.cer")).PublicKey.Key);
            Assert.True(signed);
            Assert.Equal("relay", relayState);
            Assert.Equal("_request", received.GetAttribute("ID"));
            // The same request verified with the key from idp.cer fails with
            // SAMLSignatureException instead of returning signed as false.
            Assert.Throws<SAMLSignatureException>(() =>
                HTTPRedirectBinding.ReceiveRequest(request, out received, out relayState, out signed, new X509Certificate2(TestData.CertificateFile("idp.cer")).PublicKey.Key));
        }
    }
}
