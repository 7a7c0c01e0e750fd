using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
	/// <summary>
	/// The AssertionSignature class models a SAML assertion's XML digital signature.
	/// </summary>
	public static class AssertionSignature
	{
        /// <summary>
        /// The default list of namespaces to hash during canonicalization.
        /// </summary>
        public const string DefaultInclusiveNamespacesPrefixList = "#default " + SAML.NamespaceQualifier + " ds xs xsi"; 

		/// <summary>
		/// Initialize the AssertionSignature class.
		/// </summary>
		static AssertionSignature()
		{
            License.CheckLicense();
        }

        private static string GetAssertionId(XmlElement xmlElement)
        {
            string id = xmlElement.GetAttribute("AssertionID").Trim();

            if (string.IsNullOrEmpty(id))
            {
            	throw new SAMLSignatureException("The assertion ID is missing.");
            }

            return id;
        }

        private static void AddSignature(XmlElement xmlElement, XmlElement xmlSignature)
        {
            // Add the signature to the end of the assertion.
            xmlElement.AppendChild(xmlSignature);
        }

        /// <summary>
        /// Determine if the assertion is digitally signed.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <returns>true if the assertion is digitally signed.</returns>
        public static bool IsSigned(XmlElement xmlElement)
        {
			Assertion.Validate(xmlElement);
			
            return XmlSignature.IsSigned(xmlElement);
        }

        /// <summary>
        /// Remove the signature from the assertion.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        public static void RemoveSignature(XmlElement xmlElement)
        {
			Assertion.Validate(xmlElement);
			
            XmlSignature.RemoveSignature(xmlElement);
        }

		/// <summary>
		/// Generate an assertion's XML digital signature.
		/// </summary>
		/// <param name="xmlElement">The XML element containing the assertion.</param>
		/// <param name="signingKey">The private signing key to use.</param>
		/// <param name="keyInfo">Information about the signing key to include in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
		/// <param name="digestMethod">The digest method to include in the signature.</param>
		/// <param name="signatureMethod">The signature method to include in the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Assertion.Validate(xmlElement);
			
			if (inclusiveNamespacesPrefixList == null)
			{
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;
			}
			
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey, keyInfo, new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate an assertion's XML digital signature.
		/// </summary>
		/// <param name="xmlElement">The XML element containing the assertion.</param>
		/// <param name="signingKey">The private signing key to use.</param>
		/// <param name="keyInfo">Information about the signing key to include in the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfo keyInfo)
        {
            Generate(xmlElement, signingKey, keyInfo, DefaultInclusiveNamespacesPrefixList, null, null);
        }

		/// <summary>
		/// Generate an assertion's XML digital signature.
		/// </summary>
		/// <param name="xmlElement">The XML element containing the assertion.</param>
		/// <param name="signingKey">The private signing key to use.</param>
		/// <param name="keyInfoX509Data">X.509 keys to include in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
		/// <param name="digestMethod">The digest method to include in the signature.</param>
		/// <param name="signatureMethod">The signature method to include in the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Assertion.Validate(xmlElement);
			
			if (inclusiveNamespacesPrefixList == null)
			{
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;
			}
			
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey, keyInfoX509Data, new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			AddSignature(xmlElement, xmlSignature);
		}

		/// <summary>
		/// Generate an assertion's XML digital signature.
		/// </summary>
		/// <param name="xmlElement">The XML element containing the assertion.</param>
		/// <param name="signingKey">The private signing key to use.</param>
		/// <param name="keyInfoX509Data">X.509 keys to include in the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data)
		{
			Generate(xmlElement, signingKey, keyInfoX509Data, DefaultInclusiveNamespacesPrefixList, null, null);
		}

		/// <summary>
		/// Generate an assertion's XML digital signature.
		/// </summary>
		/// <param name="xmlElement">The XML element containing the assertion.</param>
		/// <param name="signingKey">The private signing key to use.</param>
		/// <param name="x509Certificates">X.509 certificates to include in the signature.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
		/// <param name="digestMethod">The digest method to include in the signature.</param>
		/// <param name="signatureMethod">The signature method to include in the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Assertion.Validate(xmlElement);
			
			if (inclusiveNamespacesPrefixList == null)
			{
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;
			}
			
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey, x509Certificates, new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

			AddSignature(xmlElement, xmlSignature);
		}

        /// <summary>
        /// Generate an assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="signingKey">The private signing key to use.</param>
        /// <param name="x509Certificates">X.509 certificates to include in the signature.</param>
        public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates)
        {
            Generate(xmlElement, signingKey, x509Certificates, DefaultInclusiveNamespacesPrefixList, null, null);
        }

        /// <summary>
        /// Generate an assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="signingKey">The private signing key to use.</param>
        /// <param name="x509Certificate">The X.509 certificate to include in the signature.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
        /// <param name="digestMethod">The digest method to include in the signature.</param>
        /// <param name="signatureMethod">The signature method to include in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Assertion.Validate(xmlElement);
			
			if (inclusiveNamespacesPrefixList == null)
			{
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;
			}
			
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey, x509Certificate, new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

            AddSignature(xmlElement, xmlSignature);
        }

		/// <summary>
		/// Generate an assertion's XML digital signature.
		/// </summary>
		/// <param name="xmlElement">The XML element containing the assertion.</param>
		/// <param name="signingKey">The private signing key to use.</param>
		/// <param name="x509Certificate">The X.509 certificate to include in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate)
		{
			Generate(xmlElement, signingKey, x509Certificate, DefaultInclusiveNamespacesPrefixList, null, null);
		}

        /// <summary>
        /// Generate an assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="signingKey">The signing key to use.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
        /// <param name="digestMethod">The digest method to include in the signature.</param>
        /// <param name="signatureMethod">The signature method to include in the signature.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
		{
			Assertion.Validate(xmlElement);
			
			if (inclusiveNamespacesPrefixList == null)
			{
				inclusiveNamespacesPrefixList = DefaultInclusiveNamespacesPrefixList;
			}
			
			XmlElement xmlSignature = XmlSignature.Generate(xmlElement, GetAssertionId(xmlElement), signingKey, new SignedAssertion(xmlElement), inclusiveNamespacesPrefixList, digestMethod, signatureMethod);

            AddSignature(xmlElement, xmlSignature);
        }

        /// <summary>
        /// Generate an assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="signingKey">The signing key to use.</param>
		public static void Generate(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
		{
			Generate(xmlElement, signingKey, DefaultInclusiveNamespacesPrefixList, null, null);
		}

        /// <summary>
        /// Verify the assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="keyInfo">A weakly typed key container.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfo keyInfo)
        {
			Assertion.Validate(xmlElement);
			
			return XmlSignature.Verify(xmlElement, keyInfo, new SignedAssertion(xmlElement));
        }

        /// <summary>
        /// Verify the assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="keyInfoX509Data">X.509 keys to use to validate the signature.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, KeyInfoX509Data keyInfoX509Data)
        {
			Assertion.Validate(xmlElement);
			
			return XmlSignature.Verify(xmlElement, keyInfoX509Data, new SignedAssertion(xmlElement));
        }

        /// <summary>
        /// Verify the assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="signingKey">The public signing key to use to validate the signature.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, AsymmetricAlgorithm signingKey)
        {
			Assertion.Validate(xmlElement);
			
			return XmlSignature.Verify(xmlElement, signingKey, new SignedAssertion(xmlElement));
        }

        /// <summary>
        /// Verify the assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <param name="x509Certificate">The X.509 certificate to use to validate the signature.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement, X509Certificate2 x509Certificate)
        {
			Assertion.Validate(xmlElement);
			
			return XmlSignature.Verify(xmlElement, x509Certificate, new SignedAssertion(xmlElement));
        }

        /// <summary>
        /// Verify the assertion's XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
		public static bool Verify(XmlElement xmlElement)
        {
			Assertion.Validate(xmlElement);
			
			return XmlSignature.Verify(xmlElement, new SignedAssertion(xmlElement));
        }

        /// <summary>
        /// Get the key information used to create the XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <returns>A list of key information.</returns>
        public static KeyInfo GetKeyInfo(XmlElement xmlElement)
        {
			Assertion.Validate(xmlElement);
			
			return XmlSignature.GetKeyInfo(xmlElement);
        }

        /// <summary>
        /// Get the X.509 certificate used to create the XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element containing the assertion.</param>
        /// <returns>An X.509 certificate.</returns>
        public static X509Certificate2 GetCertificate(XmlElement xmlElement)
        {
			Assertion.Validate(xmlElement);
			
			return XmlSignature.GetCertificate(xmlElement);
        }
    }
}
