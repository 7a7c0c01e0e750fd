// Calls the SAML 1.1 library's main entry points and prints what each returns or the exception it ends with.
// Usage: mono Saml11Example.exe [certificate.pfx [password]]   (default: signing.pfx, password "password")
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML;
using ComponentSpace.SAML.Assertions;
using ComponentSpace.SAML.Bindings;
using ComponentSpace.SAML.Profiles;
using ComponentSpace.SAML.Protocol;

namespace Saml11Example
{
    internal static class Program
    {
        /// <summary>
        /// Runs one step so that an exception ends only that step and later steps still run. An
        /// XmlElement result prints as OuterXml and anything else through string concatenation, so
        /// null prints as nothing.
        /// </summary>
        private static void Run(string step, Func<object> call)
        {
            try
            {
                object result = call();
                Console.WriteLine(step + ": " + (result is XmlElement ? ((XmlElement)result).OuterXml : result));
            }
            catch (Exception exception)
            {
                // The signature classes check the licence in their static constructors.
                Exception cause = exception is TypeInitializationException ? exception.InnerException : exception;
                Console.WriteLine(step + ": " + cause.GetType().Name + ": " + cause.Message);
            }
        }

        private static int Main(string[] args)
        {
            // Without arguments, the certificate is looked for next to the executable, not in the
            // current directory.
            string certificateFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signing.pfx");
            // The password is the second argument, or "password" when only a file is given.
            X509Certificate2 certificate = new X509Certificate2(certificateFile, args.Length > 1 ? args[1] : "password", X509KeyStorageFlags.Exportable);
            Console.WriteLine("Certificate: " + certificate.Subject);

            // An assertion's parts, then the assertion itself.
            AuthenticationStatement statement = new AuthenticationStatement();
            // The statement is serialized twice below: once to print, once into the hand-built
            // assertion.
            statement.Subject = new Subject(new NameIdentifier("alice", null), new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:artifact"));
            statement.AuthenticationMethod = "urn:oasis:names:tc:SAML:1.0:am:password";
            statement.AuthenticationInstant = DateTime.UtcNow;
            XmlDocument xmlDocument = new XmlDocument();
            // This element is created in xmlDocument but never appended, so it does not affect the
            // root set below.
            Run("AuthenticationStatement.ToXml", () => statement.ToXml(xmlDocument));
            // JobTests expect this constructor to throw SAMLLicenseException, which Run prints
            // instead of XML.
            Run("new Assertion()", () => new Assertion().ToXml());

            // The assertion is assembled directly as XML, so the signature steps get an element
            // even if the Assertion class refuses.
            XmlElement assertionXml = xmlDocument.CreateElement(SAML.NamespaceQualifier, "Assertion", SAML.NamespaceURI);
            assertionXml.SetAttribute("AssertionID", SAML.CreateID());
            assertionXml.AppendChild(statement.ToXml(xmlDocument));
            // The assertion becomes the document's root before it is parsed or signed.
            xmlDocument.AppendChild(assertionXml);
            Run("new Assertion(xml)", () => new Assertion(assertionXml).AssertionID);
            // Generate returns nothing, so the lambda returns the element and Run prints it as
            // Generate left it.
            Run("AssertionSignature.Generate", () => { AssertionSignature.Generate(assertionXml, certificate.PrivateKey, certificate); return assertionXml; });
            // Checks whatever signature the previous step added, against the same certificate.
            Run("AssertionSignature.Verify", () => AssertionSignature.Verify(assertionXml, certificate));

            // A response, plain and Base64 encoded for the browser POST profile.
            Run("new Response()", () => { Response response = new Response(); response.Status = new Status(StatusCode.Codes.Success); return response.ToBase64String(); });
            // The response is built in its own document with the protocol prefix, a fresh
            // ResponseID and a Success status.
            XmlDocument responseDocument = new XmlDocument();
            XmlElement responseXml = responseDocument.CreateElement(SAML.Saml1ProtocolPrefix, "Response", SAML.Saml1ProtocolNamespaceURI);
            responseXml.SetAttribute("ResponseID", SAML.CreateID());
            responseXml.AppendChild(new Status(StatusCode.Codes.Success).ToXml(responseDocument));
            responseDocument.AppendChild(responseXml);
            // Encodes the element to Base64 and parses it back; true means the Success status
            // survived.
            Run("new Response(base64)", () => new Response(SAML.ToBase64String(responseXml)).Status.IsSuccess());
            Run("ResponseSignature.Generate", () => { ResponseSignature.Generate(responseXml, certificate.PrivateKey, certificate); return responseXml; });

            // A request with a query, signed and wrapped in SOAP.
            AttributeQuery query = new AttributeQuery(new Subject(new NameIdentifier("alice", null), null));
            query.AttributeDesignators.Add(new AttributeDesignator("mail", "urn:example"));
            Run("AttributeQuery.ToXml", () => query.ToXml(new XmlDocument()));
            Run("new Request()", () => { Request request = new Request(); request.Queries.Add(query); return request.ToXml(); });
            // The request is created in an unnamed new document and reached afterwards through
            // OwnerDocument; it carries an ID and no queries.
            XmlElement requestXml = new XmlDocument().CreateElement(SAML.Saml1ProtocolPrefix, "Request", SAML.Saml1ProtocolNamespaceURI);
            requestXml.SetAttribute("RequestID", SAML.CreateID());
            requestXml.OwnerDocument.AppendChild(requestXml);
            Run("RequestSignature.Generate", () => { RequestSignature.Generate(requestXml, certificate.PrivateKey, certificate); return requestXml; });
            Run("SoapBinding.ToSoap", () => new SoapBinding().ToSoap(requestXml));

            // A type 1 artifact for the browser artifact profile, and the request element that carries it.
            byte[] sourceId = BrowserArtifactProfile.CreateSourceId("https://idp.example.com");
            // The artifact is built outside Run from a source ID derived from the URL and a fresh
            // handle; ToString gives its Base64 form.
            string artifact = new BrowserArtifactProfile.ArtifactType1(sourceId, BrowserArtifactProfile.CreateAssertionHandle()).ToString();
            Run("ArtifactType1", () => artifact);
            // ArtifactTests expect true for a string built this way.
            Run("ArtifactType1.IsValid", () => BrowserArtifactProfile.ArtifactType1.IsValid(artifact));
            Run("AssertionArtifact.ToXml", () => new AssertionArtifact(artifact).ToXml(new XmlDocument()));
            // A type 2 artifact carries a location URL after the handle instead of a source ID.
            Run("ArtifactType2", () => new BrowserArtifactProfile.ArtifactType2(BrowserArtifactProfile.CreateAssertionHandle(), "https://idp.example.com/artifact").ToString());

            // Returns 0 whatever the steps printed, since Run catches each step's exception.
            return 0;
        }
    }
}
