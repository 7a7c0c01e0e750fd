/*
 * Drives each library job up to the licence check, which refuses here. Building XML with ToXml,
 * Base64 encoding and parsing an attribute statement succeed, while the Assertion, Request and
 * Response constructors, Assertion.Find and the signature classes throw SAMLLicenseException.
 * Where the check sits in a static constructor, the exception arrives wrapped, and
 * AssertLicenceRefusedInStaticConstructor unwraps and checks it. AssertionXml hand-builds a
 * complete assertion for the tests that need one, and the others load literal XML through
 * TestData. The SOAP test also shows that Send fails before any HTTP request leaves.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using ComponentSpace.SAML.Assertions;
using ComponentSpace.SAML.Bindings;
using ComponentSpace.SAML.Profiles;
using ComponentSpace.SAML.Protocol;
using Xunit;
using SamlAttribute = ComponentSpace.SAML.Assertions.Attribute;

namespace ComponentSpace.SAML.Tests
{
    /// <summary>
    /// One test per job. The licence check refuses, so a job whose path passes it ends with SAMLLicenseException
    /// (wrapped in TypeInitializationException where the check sits in a static constructor).
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Assert.Throws and Assert.IsType match exact types, so the inner exception must be
        /// SAMLLicenseException itself, not a subclass.
        /// </summary>
        private static void AssertLicenceRefusedInStaticConstructor(System.Action action)
        {
            TypeInitializationException exception = Assert.Throws<TypeInitializationException>(action);
            Assert.IsType<SAMLLicenseException>(exception.InnerException);
        }

        /// <summary>
        /// Builds a SAML 1.1 assertion element as the root of its own document: version 1.1, a
        /// fresh ID, an issuer and an issue instant, then Conditions before the authentication
        /// statement.
        /// </summary>
        private static XmlElement AssertionXml()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement assertion = xmlDocument.CreateElement("saml", "Assertion", SAML.NamespaceURI);
            assertion.SetAttribute("MajorVersion", "1");
            assertion.SetAttribute("MinorVersion", "1");
            assertion.SetAttribute("AssertionID", SAML.CreateID());
            assertion.SetAttribute("Issuer", "https://idp.example.com");
            assertion.SetAttribute("IssueInstant", SAML.ToDateTimeString(DateTime.UtcNow));
            xmlDocument.AppendChild(assertion);

            AuthenticationStatement statement = new AuthenticationStatement();
            statement.AuthenticationMethod = "urn:oasis:names:tc:SAML:1.0:am:password";
            statement.AuthenticationInstant = DateTime.UtcNow;
            statement.Subject = new Subject(new NameIdentifier("alice", null), new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:artifact"));
            // The Conditions run from now to five minutes later and are appended first, so they
            // are the FirstChild the first test checks.
            assertion.AppendChild(new Conditions(DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5)).ToXml(xmlDocument));
            assertion.AppendChild(statement.ToXml(xmlDocument));
            return assertion;
        }

        [Fact]
        public void BuildAndParseAssertion_EndsAtLicenceCheck()
        {
            XmlElement assertion = AssertionXml();
            Assert.Equal("Conditions", ((XmlElement)assertion.FirstChild).LocalName);

            // The XML was built without error, so the throw comes from the constructors
            // themselves.
            Assert.Throws<SAMLLicenseException>(() => new Assertion());
            Assert.Throws<SAMLLicenseException>(() => new Assertion(assertion));
        }

        [Fact]
        public void FindAssertions_FindsOneAndEndsAtLicenceCheckOfTheSignatureTest()
        {
            // The response holds one assertion, so Find has something to hand to the signature
            // class.
            XmlElement response = TestData.Load("<samlp:Response " + TestData.ProtocolNamespaces + "><saml:Assertion AssertionID=\"_a1\"/></samlp:Response>");

            // With no assertion found the signature class is never reached.
            Assert.Empty(Assertion.Find((XmlElement)response.OwnerDocument.CreateElement("empty")));
            // Find on the response reaches the signature class, whose static constructor refuses.
            AssertLicenceRefusedInStaticConstructor(() => Assertion.Find(response));
        }

        [Fact]
        public void AttributeStatementRoundTrip()
        {
            AttributeStatement statement = new AttributeStatement();
            statement.Subject = new Subject(new NameIdentifier("alice", null), null);
            SamlAttribute attribute = new SamlAttribute("mail", "urn:example", "alice@example.com");
            attribute.Values.Add(new AttributeValue("a@example.com"));
            statement.Attributes.Add(attribute);

            // This parse is expected to complete without a licence exception, unlike the Assertion
            // constructors.
            AttributeStatement parsed = new AttributeStatement(statement.ToXml(new XmlDocument()));

            Assert.Equal("alice", parsed.Subject.NameIdentifier.Name);
            Assert.Equal("mail", parsed.Attributes[0].Name);
            // Values keep their order: the constructor's value comes first, then the one added.
            Assert.Equal(new object[] { "alice@example.com", "a@example.com" }, new object[] { parsed.Attributes[0].Values[0].Value, parsed.Attributes[0].Values[1].Value });
        }

        [Fact]
        public void SignAndVerifyAssertion_EndsAtLicenceCheck()
        {
            XmlElement assertion = AssertionXml();

            AssertLicenceRefusedInStaticConstructor(() => AssertionSignature.Generate(assertion, TestData.PrivateKey, TestData.Certificate));
            // Verify is on the same class whose static constructor already failed. The runtime
            // rethrows TypeInitializationException on every later use, so this holds whichever
            // test runs first.
            AssertLicenceRefusedInStaticConstructor(() => AssertionSignature.Verify(assertion, TestData.Certificate));
        }

        [Fact]
        public void BuildAndParseRequest_QueriesSerializeThenRequestEndsAtLicenceCheck()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement request = xmlDocument.CreateElement("samlp", "Request", SAML.Saml1ProtocolNamespaceURI);
            request.SetAttribute("RequestID", SAML.CreateID());
            xmlDocument.AppendChild(request);
            // RespondWith goes in first, so the query is the request's last child.
            request.AppendChild(new RespondWith("saml:AuthenticationStatement").ToXml(xmlDocument));
            request.AppendChild(new AuthenticationQuery(new Subject(new NameIdentifier("alice", null), null)).ToXml(xmlDocument));

            // The query element validates on its own, before the Request class is touched.
            Assert.True(AuthenticationQuery.IsValid((XmlElement)request.LastChild));
            Assert.Throws<SAMLLicenseException>(() => new Request());
            Assert.Throws<SAMLLicenseException>(() => new Request(request));
        }

        [Fact]
        public void SignAndVerifyRequest_EndsAtLicenceCheck()
        {
            XmlElement request = TestData.Load("<samlp:Request " + TestData.ProtocolNamespaces + " RequestID=\"_r1\"/>");

            // This overload takes the private key without a certificate.
            AssertLicenceRefusedInStaticConstructor(() => RequestSignature.Generate(request, TestData.PrivateKey));
        }

        [Fact]
        public void ResponseFromBase64_DecodesThenEndsAtLicenceCheck()
        {
            XmlDocument xmlDocument = new XmlDocument();
            XmlElement response = xmlDocument.CreateElement("samlp", "Response", SAML.Saml1ProtocolNamespaceURI);
            xmlDocument.AppendChild(response);
            response.AppendChild(new Status(StatusCode.Codes.Success).ToXml(xmlDocument));
            // Encoding the element succeeds; only the Response constructors refuse.
            string base64 = SAML.ToBase64String(response);

            Assert.Throws<SAMLLicenseException>(() => new Response());
            Assert.Throws<SAMLLicenseException>(() => new Response(base64));
        }

        [Fact]
        public void SignAndVerifyResponse_EndsAtLicenceCheck()
        {
            XmlElement response = TestData.Load("<samlp:Response " + TestData.ProtocolNamespaces + " ResponseID=\"_r1\"/>");

            AssertLicenceRefusedInStaticConstructor(() => ResponseSignature.Generate(response, TestData.PrivateKey, TestData.Certificate));
        }

        [Fact]
        public async Task SoapBindingSend_EndsAtLicenceCheckBeforeAnythingIsPosted()
        {
            // Port 0 makes the system pick a free loopback port, which is read and then released
            // so HttpListener can take it.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();
            // HttpListener prefixes must end with a slash.
            string url = "http://127.0.0.1:" + port + "/soap/";

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // This task completes only if something reaches the listener.
                Task<HttpListenerContext> received = listener.GetContextAsync();

                XmlElement request = TestData.Load("<samlp:Request " + TestData.ProtocolNamespaces + " RequestID=\"_r1\"/>");
                Assert.Throws<SAMLLicenseException>(() => new SoapBinding().Send(url, request));

                // WhenAny returns whichever task finishes first. If the 300 ms delay wins, no
                // request arrived, so Send gave up before posting.
                Assert.NotSame(received, await Task.WhenAny(received, Task.Delay(300)));
            }
        }

        [Fact]
        public void ArtifactType1_CarriesSourceIdAndHandleThroughAnAssertionArtifact()
        {
            byte[] sourceId = BrowserArtifactProfile.CreateSourceId("https://idp.example.com");
            byte[] assertionHandle = BrowserArtifactProfile.CreateAssertionHandle();
            string artifact = new BrowserArtifactProfile.ArtifactType1(sourceId, assertionHandle).ToString();

            XmlElement artifactXml = new AssertionArtifact(artifact).ToXml(new XmlDocument());
            // The artifact string is read back from the XML element and parsed again as type 1.
            BrowserArtifactProfile.ArtifactType1 parsed = new BrowserArtifactProfile.ArtifactType1(new AssertionArtifact(artifactXml).Artifact);

            Assert.Equal(sourceId, parsed.SourceId);
            Assert.Equal(assertionHandle, parsed.AssertionHandle);
        }
    }
}
