/*
 * Signs SAML assertions, verifies their signatures and reads the signer's KeyInfo or certificate,
 * passing the real work to the XmlSignature helper. Every Generate overload follows the same path.
 * It reads and checks the assertion ID, wraps the element in a SignedAssertion, has XmlSignature
 * build a detached signature element, and then inserts that element right after the assertion's
 * Issuer. Because the signature is built before it is inserted, the assertion has no signature
 * child while it is being signed. Verify overloads give XmlSignature a SignedAssertionFactory, so
 * reference lookups during checking go through the same SignedAssertion ID rule used when signing.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Assertions
{
    /// <summary>
    /// Implements support for SAML assertion signatures.
    /// </summary>
    public static class SAMLAssertionSignature
    {
        /// <summary>
        /// Matches by local-name() and namespace-uri() rather than a prefix, so it finds Issuer
        /// whatever prefix the document uses and needs no XmlNamespaceManager. The relative
        /// "*[...]" step only looks at direct children of the context element, so an Issuer nested
        /// deeper is not found.
        /// </summary>
        private const string issuerXPath = "*[local-name(.) = 'Issuer' and namespace-uri(.) = 'urn:oasis:names:tc:SAML:2.0:assertion']";

        /// <summary>
        /// The default inclusive namespace prefix list.
        /// </summary>
        public const string DefaultInclusiveNamespacesPrefixList = "#default saml ds xs xsi";

        /// <summary>
        /// The static constructor runs once, before any member of this class is first used. If
        /// License.Check throws, the type fails to initialise and every later call to it throws
        /// TypeInitializationException.
        /// </summary>
        static SAMLAssertionSignature()
        {
            License.Check();
        }

        /// <summary>
        /// XmlElement.GetAttribute returns an empty string when the attribute is missing, so a
        /// missing ID, an empty one and a whitespace-only one all end in the exception. The ID is
        /// returned as written, so ID=" _a1 " yields " _a1 ".
        /// </summary>
        private static string GetAssertionId(XmlElement xmlElement)
        {
            string assertionId = xmlElement.GetAttribute("ID");

            if (String.IsNullOrEmpty(assertionId.Trim()))
                throw new SAMLSignatureException("The SAML assertion ID is missing.");

            return assertionId;
        }

        /// <summary>
        /// Each Generate overload calls this after XmlSignature has built the signature. ImportNode
        /// makes a deep copy owned by the assertion's document, and InsertAfter needs that because
        /// it rejects a node from another document. A missing Issuer throws after the signature has
        /// been computed but before anything is changed, so the assertion is left unsigned.
        /// </summary>
        private static void AddSignature(XmlElement xmlElement, XmlElement xmlSignature)
        {
            // Import the signature element so it has the correct namespace.
            xmlSignature = (XmlElement)xmlElement.OwnerDocument.ImportNode(xmlSignature, true);

            // The cast cannot fail, because the XPath only selects elements. If several Issuer
            // children exist, only the first is used as the insertion point.
            XmlElement issuer = (XmlElement)xmlElement.SelectSingleNode(issuerXPath);

            if (issuer == null)
                throw new SAMLSignatureException("The signature cannot be added as the SAML assertion doesn't contain an Issuer.");

            // The signature must be added immediately after the Issuer element.
            xmlElement.InsertAfter(xmlSignature, issuer);
        }

        /// <summary>
        /// Determines if the assertion is signed.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <returns>
        ///   <c>true</c> if the assertion is signed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSigned(XmlElement xmlElement)
        {
            // Only reports whether a signature is present. It does not check that the signature is
            // valid.
            return XmlSignature.IsSigned(xmlElement);
        }

        /// <summary>
        /// Removes the assertion signature.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        public static void RemoveSignature(XmlElement xmlElement)
        {
            XmlSignature.RemoveSignature(xmlElement);
        }

        /// <summary>
        /// Generates a signature.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="keyInfo">The KeyInfo to be used for the signature.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefix list, or null for the default list.</param>
        /// <param name="digestMethod">The digest method, or null for the default, or for signing using the key length default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default, or for signing using the key length default.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo,
            string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            // Only null is replaced with the default list. An empty string is passed through
            // unchanged, as an empty prefix list.
            if (inclusiveNamespacesPrefixList == null)
                inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

            // GetAssertionId runs before XmlSignature.Generate, so a missing ID throws before any
            // signing work is done. The SignedAssertion wrapper makes reference URIs resolve only
            // to this element.
            XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey, keyInfo,
                new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

            // The signature is inserted only after it has been computed, so the signed content
            // never includes the signature element itself.
            AddSignature(xmlElement, xmlSignature);
        }

        /// <summary>
        /// Generates a signature using the default algorithms.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="keyInfo">The KeyInfo to be used for the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo)
        {
            // Null digest and signature methods let XmlSignature pick its defaults, which the
            // parameter docs say may depend on key length.
            Generate(xmlElement, signingKey, keyInfo, DefaultInclusiveNamespacesPrefixList, null, null);
        }

        /// <summary>
        /// Generates a signature.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="keyInfoX509Data">The X509Data to be used for the signature.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefix list, or null for the default list.</param>
        /// <param name="digestMethod">The digest method, or null for the default, or for signing using the key length default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default, or for signing using the key length default.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data,
            string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            // Same flow as the KeyInfo overload. Only the key description handed to XmlSignature
            // differs.
            if (inclusiveNamespacesPrefixList == null)
                inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

            XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey, keyInfoX509Data,
                 new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

            AddSignature(xmlElement, xmlSignature);
        }

        /// <summary>
        /// Generates a signature using the default algorithms.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="keyInfoX509Data">The X509Data to be used for the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data)
        {
            Generate(xmlElement, signingKey, keyInfoX509Data, DefaultInclusiveNamespacesPrefixList, null, null);
        }

        /// <summary>
        /// Generates a signature.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="x509Certificates">The signer's X509 certificates.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefix list, or null for the default list.</param>
        /// <param name="digestMethod">The digest method, or null for the default, or for signing using the key length default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default, or for signing using the key length default.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates,
            string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            // A null prefix list falls back to the default list here too, so every overload signs
            // with the same namespace handling unless the caller overrides it.
            if (inclusiveNamespacesPrefixList == null)
                inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

            XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey,
                x509Certificates, new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

            AddSignature(xmlElement, xmlSignature);
        }

        /// <summary>
        /// Generates a signature using the default algorithms.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="x509Certificates">The signer's X509 certificates.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates)
        {
            Generate(xmlElement, signingKey, x509Certificates, DefaultInclusiveNamespacesPrefixList, null, null);
        }

        /// <summary>
        /// Generates a signature.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="x509Certificate">The signer's X509 certificate.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefix list, or null for the default list.</param>
        /// <param name="digestMethod">The digest method, or null for the default, or for signing using the key length default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default, or for signing using the key length default.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate,
            string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            // The single-certificate variant. Like the other overloads, it needs the assertion to
            // have both an ID and an Issuer.
            if (inclusiveNamespacesPrefixList == null)
                inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

            XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey,
                x509Certificate, new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

            AddSignature(xmlElement, xmlSignature);
        }

        /// <summary>
        /// Generates a signature using the default algorithms.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="x509Certificate">The signer's X509 certificate.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate)
        {
            Generate(xmlElement, signingKey, x509Certificate, DefaultInclusiveNamespacesPrefixList, null, null);
        }

        /// <summary>
        /// Generates a signature without KeyInfo.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefix list, or null for the default list.</param>
        /// <param name="digestMethod">The digest method.</param>
        /// <param name="signatureMethod">The signature method.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey,
            string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            // No key description is passed to XmlSignature, so whoever verifies this signature
            // must already hold the matching key.
            if (inclusiveNamespacesPrefixList == null)
                inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;

            XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey,
                new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

            AddSignature(xmlElement, xmlSignature);
        }

        /// <summary>
        /// Generates a signature using the default algorithms without KeyInfo.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The key to be used for the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
        {
            // Uses the same defaults as the other short overloads: the default prefix list and
            // null algorithm choices.
            Generate(xmlElement, signingKey, DefaultInclusiveNamespacesPrefixList, null, null);
        }

        /// <summary>
        /// Verifies the signature using the specified key info information.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="keyInfo">The KeyInfo to be used for verification.</param>
        /// <returns>
        ///   <c>true</c> if signed and the signature is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool Verify(XmlElement xmlElement, KeyInfo keyInfo)
        {
            // A new SignedAssertionFactory instance is created for each call, so no factory object
            // is shared between verifications. Per the returns doc, an unsigned assertion gives
            // false rather than an exception.
            return XmlSignature.Verify(xmlElement, keyInfo, new SignedAssertionFactory());
        }

        /// <summary>
        /// Verifies the signature using the specified X509 data information.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="keyInfoX509Data">The X509Data to be used for verification.</param>
        /// <returns>
        ///   <c>true</c> if signed and the signature is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool Verify(XmlElement xmlElement, KeyInfoX509Data keyInfoX509Data)
        {
            // Checks against the key described by the caller-supplied X509Data instead of anything
            // carried in the assertion.
            return XmlSignature.Verify(xmlElement, keyInfoX509Data, new SignedAssertionFactory());
        }

        /// <summary>
        /// Verifies the signature using the specified X509 data information.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="x509Certificate">The signer's X509 certificate.</param>
        /// <returns>
        ///   <c>true</c> if signed and the signature is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool Verify(XmlElement xmlElement, X509Certificate2 x509Certificate)
        {
            // Checks against the certificate the caller supplies, so the caller decides which
            // signer is accepted.
            return XmlSignature.Verify(xmlElement, x509Certificate, new SignedAssertionFactory());
        }

        /// <summary>
        /// Verifies the signature using the specified verification key.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <param name="signingKey">The verification key.</param>
        /// <returns>
        ///   <c>true</c> if signed and the signature is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool Verify(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
        {
            // Takes a raw key, which suits signatures made by the Generate overload that omits
            // KeyInfo.
            return XmlSignature.Verify(xmlElement, signingKey, new SignedAssertionFactory());
        }

        /// <summary>
        /// Verifies the signature.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <returns>
        ///   <c>true</c> if signed and the signature is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool Verify(XmlElement xmlElement)
        {
            // No key or certificate is passed in, so any key used for checking can only come from
            // the assertion itself.
            return XmlSignature.Verify(xmlElement, new SignedAssertionFactory());
        }

        /// <summary>
        /// Gets the KeyInfo for the signed assertion.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <returns>
        /// The KeyInfo. Or null if the signature doesn't contain a KeyInfo.
        /// </returns>
        public static KeyInfo GetKeyInfo(XmlElement xmlElement)
        {
            // Returns null when the signature has no KeyInfo, so callers must handle that case
            // before reading from the result.
            return XmlSignature.GetKeyInfo(xmlElement);
        }

        /// <summary>
        /// Gets the signing certificate.
        /// </summary>
        /// <param name="xmlElement">The SAML assertion as a root XML element.</param>
        /// <returns>
        /// The X509 certificate or null if the X509Certificate within the signature doesn't specify a certificate.
        /// </returns>
        public static X509Certificate2 GetCertificate(XmlElement xmlElement)
        {
            // Null is returned when the signature's X509 data names no certificate. The
            // certificate is only read, not validated.
            return XmlSignature.GetCertificate(xmlElement);
        }
    }

    /// <summary>
    /// Subclass of SignedXml used both for signing and, through SignedAssertionFactory, for
    /// verification. Its one change is the rule for resolving reference IDs.
    /// </summary>
    internal class SignedAssertion : SignedXml
    {
        /// <summary>
        /// Holds the element given to the constructor. It is the only element GetIdElement will
        /// ever return.
        /// </summary>
        private XmlElement signedElement;

        public SignedAssertion(XmlElement xmlElement) : base(xmlElement)
        {
            signedElement = xmlElement;
        }

        /// <summary>
        /// The base SignedXml looks for a matching Id, ID or id attribute anywhere in the document.
        /// This override accepts only the wrapped element's ID attribute, compared with an exact,
        /// case-sensitive, untrimmed string match. For example, ID="_a1" with reference "#_a1" asks
        /// for "_a1" and matches. Any other id returns null, which makes SignedXml fail to resolve
        /// the reference.
        /// </summary>
        public override XmlElement GetIdElement(XmlDocument document, string id)
        {
            if (signedElement == null)
            {
                Diagnostics.Verbose("A signed SAML assertion element hasn't been specified.");
                return null;
            }

            // GetAttribute gives an empty string when ID is absent, so an element without an ID
            // never matches a non-empty reference id.
            if (signedElement.GetAttribute("ID") != id)
            {
                Diagnostics.Verbose("The SAML assertion ID {0} doesn't match the expected ID {1}.", signedElement.GetAttribute("ID"), id);
                return null;
            }

            return signedElement;
        }
    }
}
