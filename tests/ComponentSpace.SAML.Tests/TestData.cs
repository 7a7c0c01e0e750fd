using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ComponentSpace.SAML.Tests
{
    /// <summary>
    /// The self-signed test certificate (signing.pfx, made with openssl, password "password") and XML loading.
    /// </summary>
    internal static class TestData
    {
        public static readonly X509Certificate2 Certificate = new X509Certificate2(
            Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "signing.pfx"), "password", X509KeyStorageFlags.Exportable);

        public static AsymmetricAlgorithm PrivateKey
        {
            get { return Certificate.PrivateKey; }
        }

        public const string AssertionNamespaces = "xmlns:saml=\"urn:oasis:names:tc:SAML:1.0:assertion\"";
        public const string ProtocolNamespaces = "xmlns:samlp=\"urn:oasis:names:tc:SAML:1.0:protocol\" " + AssertionNamespaces;

        public static XmlElement Load(string xml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.PreserveWhitespace = true;
            xmlDocument.LoadXml(xml);
            return xmlDocument.DocumentElement;
        }

        /// <summary>
        /// Serialize and parse again, as a partner receiving the XML would.
        /// </summary>
        public static XmlElement Reload(XmlElement xmlElement)
        {
            return Load(xmlElement.OwnerDocument.OuterXml);
        }
    }
}
