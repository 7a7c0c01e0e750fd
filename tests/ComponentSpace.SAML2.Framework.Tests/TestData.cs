using System;
using System.IO;
using System.Xml;
using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Data;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using Xunit;

// The library keeps its context, configuration and session store in static fields: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ComponentSpace.SAML2.Tests
{
    /// <summary>
    /// Names, certificate files and messages shared by the tests.
    /// </summary>
    internal static class TestData
    {
        public const string ServiceProvider = "https://sp.example.com";
        public const string AssertionConsumerServiceUrl = "https://sp.example.com/SAML/AssertionConsumerService";
        public const string IdentityProvider = "https://idp.example.com";
        public const string SingleSignOnServiceUrl = "https://idp.example.com/SAML/SSOService";
        public const string SingleLogoutServiceUrl = "https://idp.example.com/SAML/SLOService";
        public const string Password = "password";

        public static string CertificateFile(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates", fileName);
        }

        /// <summary>
        /// A login response from the identity provider, valid against the SAML schemas.
        /// </summary>
        public static string ResponseXml(string issuer = IdentityProvider)
        {
            string instant = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");

            return "<samlp:Response xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\" xmlns:saml=\"urn:oasis:names:tc:SAML:2.0:assertion\"" +
                " ID=\"_response\" Version=\"2.0\" IssueInstant=\"" + instant + "\" Destination=\"" + AssertionConsumerServiceUrl + "\">" +
                "<saml:Issuer>" + issuer + "</saml:Issuer>" +
                "<samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>" +
                "<saml:Assertion ID=\"_assertion\" Version=\"2.0\" IssueInstant=\"" + instant + "\">" +
                "<saml:Issuer>" + issuer + "</saml:Issuer>" +
                "<saml:Subject><saml:NameID>alice</saml:NameID></saml:Subject>" +
                "</saml:Assertion></samlp:Response>";
        }

        public static XmlElement ToElement(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = true };
            xmlDocument.LoadXml(xml);
            return xmlDocument.DocumentElement;
        }

        public static string ToBase64(string xml)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml));
        }

        /// <summary>
        /// A fresh context outside a web request, with the provider session kept in its session state.
        /// </summary>
        public static SAMLHttpContext NewContext()
        {
            SAMLHttpContext context = new SAMLHttpContext();
            SAML.HttpContext = context;
            SAMLController.SSOSessionStore = new HttpSSOSessionStore();
            return context;
        }

        /// <summary>
        /// Asserts that the call ended at the licence check, thrown directly or from a static constructor.
        /// </summary>
        public static void AssertLicenceRefused(Exception exception)
        {
            Assert.NotNull(exception);
            if (exception is TypeInitializationException)
                exception = exception.InnerException;
            Assert.IsType<SAMLLicenseException>(exception);
        }
    }
}
