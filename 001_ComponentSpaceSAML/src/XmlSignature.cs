using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.SAML
{
    /// <summary>
    /// The XmlSignature class generates and verifies the enveloped XML digital signatures of SAML elements.
    /// </summary>
    /// <remarks>
    /// The signature refers to the signed element by its ID, applies the enveloped signature and exclusive
    /// canonicalization transforms, and is a direct child of the signed element.
    /// </remarks>
    internal static class XmlSignature
    {
        private const string xmlnsNamespaceURI = "http://www.w3.org/2000/xmlns/";

        /// <summary>
        /// Generate an XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element to sign.</param>
        /// <param name="id">The ID of the XML element.</param>
        /// <param name="signingKey">The private signing key.</param>
        /// <param name="keyInfo">Information about the signing key to include in the signature, or null.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
        /// <param name="digestMethod">The digest method, or null for the default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default.</param>
        /// <returns>The signature element, owned by the XML element's document but not yet inserted.</returns>
        public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, KeyInfo keyInfo, SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            try
            {
                signedXml.SigningKey = signingKey;
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

                if (signatureMethod != null)
                {
                    signedXml.SignedInfo.SignatureMethod = signatureMethod;
                }

                Reference reference = new Reference("#" + id);
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                reference.AddTransform(new XmlDsigExcC14NTransform(inclusiveNamespacesPrefixList));

                if (digestMethod != null)
                {
                    reference.DigestMethod = digestMethod;
                }

                signedXml.AddReference(reference);

                if (keyInfo != null)
                {
                    signedXml.KeyInfo = keyInfo;
                }

                signedXml.ComputeSignature();

                return (XmlElement)xmlElement.OwnerDocument.ImportNode(signedXml.GetXml(), true);
            }
            catch (CryptographicException exception)
            {
                throw new SAMLSignatureException("Failed to generate the XML signature: " + exception.Message);
            }
        }

        /// <summary>
        /// Generate an XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element to sign.</param>
        /// <param name="id">The ID of the XML element.</param>
        /// <param name="signingKey">The private signing key.</param>
        /// <param name="keyInfoX509Data">X.509 keys to include in the signature.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
        /// <param name="digestMethod">The digest method, or null for the default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default.</param>
        /// <returns>The signature element.</returns>
        public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, KeyInfoX509Data keyInfoX509Data, SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            return Generate(xmlElement, id, signingKey, ToKeyInfo(keyInfoX509Data), signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
        }

        /// <summary>
        /// Generate an XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element to sign.</param>
        /// <param name="id">The ID of the XML element.</param>
        /// <param name="signingKey">The private signing key.</param>
        /// <param name="x509Certificates">X.509 certificates to include in the signature.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
        /// <param name="digestMethod">The digest method, or null for the default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default.</param>
        /// <returns>The signature element.</returns>
        public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, X509Certificate2Collection x509Certificates, SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();

            foreach (X509Certificate2 x509Certificate in x509Certificates)
            {
                keyInfoX509Data.AddCertificate(x509Certificate);
            }

            return Generate(xmlElement, id, signingKey, keyInfoX509Data, signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
        }

        /// <summary>
        /// Generate an XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The XML element to sign.</param>
        /// <param name="id">The ID of the XML element.</param>
        /// <param name="signingKey">The private signing key.</param>
        /// <param name="x509Certificate">The X.509 certificate to include in the signature.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
        /// <param name="digestMethod">The digest method, or null for the default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default.</param>
        /// <returns>The signature element.</returns>
        public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, X509Certificate2 x509Certificate, SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            return Generate(xmlElement, id, signingKey, new KeyInfoX509Data(x509Certificate), signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
        }

        /// <summary>
        /// Generate an XML digital signature without key information.
        /// </summary>
        /// <param name="xmlElement">The XML element to sign.</param>
        /// <param name="id">The ID of the XML element.</param>
        /// <param name="signingKey">The private signing key.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <param name="inclusiveNamespacesPrefixList">The inclusive namespace prefixes to use when canonicalizing.</param>
        /// <param name="digestMethod">The digest method, or null for the default.</param>
        /// <param name="signatureMethod">The signature method, or null for the default.</param>
        /// <returns>The signature element.</returns>
        public static XmlElement Generate(XmlElement xmlElement, string id, AsymmetricAlgorithm signingKey, SignedXml signedXml, string inclusiveNamespacesPrefixList, string digestMethod, string signatureMethod)
        {
            return Generate(xmlElement, id, signingKey, (KeyInfo)null, signedXml, inclusiveNamespacesPrefixList, digestMethod, signatureMethod);
        }

        /// <summary>
        /// Verify an XML digital signature with any of the keys in the key information.
        /// </summary>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <param name="keyInfo">The key information holding the public keys or certificates.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
        public static bool Verify(XmlElement xmlElement, KeyInfo keyInfo, SignedXml signedXml)
        {
            return CheckSignature(xmlElement, signedXml, delegate()
            {
                foreach (KeyInfoClause keyInfoClause in keyInfo)
                {
                    if (keyInfoClause is RSAKeyValue && signedXml.CheckSignature(((RSAKeyValue)keyInfoClause).Key))
                    {
                        return true;
                    }

                    if (keyInfoClause is DSAKeyValue && signedXml.CheckSignature(((DSAKeyValue)keyInfoClause).Key))
                    {
                        return true;
                    }

                    if (keyInfoClause is KeyInfoX509Data)
                    {
                        foreach (X509Certificate x509Certificate in ((KeyInfoX509Data)keyInfoClause).Certificates)
                        {
                            if (signedXml.CheckSignature(new X509Certificate2(x509Certificate), true))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            });
        }

        /// <summary>
        /// Verify an XML digital signature with any of the X.509 keys.
        /// </summary>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <param name="keyInfoX509Data">The X.509 keys.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
        public static bool Verify(XmlElement xmlElement, KeyInfoX509Data keyInfoX509Data, SignedXml signedXml)
        {
            return Verify(xmlElement, ToKeyInfo(keyInfoX509Data), signedXml);
        }

        /// <summary>
        /// Verify an XML digital signature with a public key.
        /// </summary>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <param name="signingKey">The public signing key.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
        public static bool Verify(XmlElement xmlElement, AsymmetricAlgorithm signingKey, SignedXml signedXml)
        {
            return CheckSignature(xmlElement, signedXml, delegate() { return signedXml.CheckSignature(signingKey); });
        }

        /// <summary>
        /// Verify an XML digital signature with a certificate's public key.
        /// </summary>
        /// <remarks>
        /// Only the signature is checked, not the certificate's trust chain.
        /// </remarks>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
        public static bool Verify(XmlElement xmlElement, X509Certificate2 x509Certificate, SignedXml signedXml)
        {
            return CheckSignature(xmlElement, signedXml, delegate() { return signedXml.CheckSignature(x509Certificate, true); });
        }

        /// <summary>
        /// Verify an XML digital signature with the key information it holds.
        /// </summary>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <param name="signedXml">The signed XML that resolves the ID.</param>
        /// <returns>true if the XML digital signature is valid.</returns>
        public static bool Verify(XmlElement xmlElement, SignedXml signedXml)
        {
            KeyInfo keyInfo = GetKeyInfo(xmlElement);

            return Verify(xmlElement, keyInfo != null ? keyInfo : new KeyInfo(), signedXml);
        }

        /// <summary>
        /// Get the key information held by the XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <returns>The key information, or null if the XML element is not signed or the signature holds none.</returns>
        public static KeyInfo GetKeyInfo(XmlElement xmlElement)
        {
            XmlElement xmlSignature = GetSignatureElement(xmlElement);

            if (xmlSignature == null)
            {
                return null;
            }

            foreach (XmlNode childNode in xmlSignature.ChildNodes)
            {
                if (childNode is XmlElement && childNode.LocalName.Equals("KeyInfo") && childNode.NamespaceURI.Equals(SignedXml.XmlDsigNamespaceUrl))
                {
                    KeyInfo keyInfo = new KeyInfo();
                    keyInfo.LoadXml((XmlElement)childNode);
                    return keyInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Get the first X.509 certificate held by the XML digital signature.
        /// </summary>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <returns>The X.509 certificate, or null if the signature holds none.</returns>
        public static X509Certificate2 GetCertificate(XmlElement xmlElement)
        {
            KeyInfo keyInfo = GetKeyInfo(xmlElement);

            if (keyInfo == null)
            {
                return null;
            }

            foreach (KeyInfoClause keyInfoClause in keyInfo)
            {
                if (keyInfoClause is KeyInfoX509Data && ((KeyInfoX509Data)keyInfoClause).Certificates != null && ((KeyInfoX509Data)keyInfoClause).Certificates.Count > 0)
                {
                    return new X509Certificate2((X509Certificate)((KeyInfoX509Data)keyInfoClause).Certificates[0]);
                }
            }

            return null;
        }

        /// <summary>
        /// Determine if the XML element is signed.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element has a signature child element.</returns>
        public static bool IsSigned(XmlElement xmlElement)
        {
            return GetSignatureElement(xmlElement) != null;
        }

        /// <summary>
        /// Remove the signature from the XML element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        public static void RemoveSignature(XmlElement xmlElement)
        {
            XmlElement xmlSignature = GetSignatureElement(xmlElement);

            if (xmlSignature != null)
            {
                xmlElement.RemoveChild(xmlSignature);
            }
        }

        /// <summary>
        /// Get the signature element.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>The ds:Signature child element, or null if there is none.</returns>
        public static XmlElement GetSignatureElement(XmlElement xmlElement)
        {
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement && childNode.LocalName.Equals("Signature") && childNode.NamespaceURI.Equals(SignedXml.XmlDsigNamespaceUrl))
                {
                    return (XmlElement)childNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Copy a signed XML element so that its signature can be verified.
        /// </summary>
        /// <remarks>
        /// The signed XML only accepts the document element, so the copy becomes the root of a new whitespace
        /// preserving document. The namespace declarations in scope at the original element are declared on the
        /// copy so that it canonicalizes as the original did.
        /// </remarks>
        /// <param name="xmlElement">The signed XML element.</param>
        /// <returns>The copy.</returns>
        public static XmlElement PrepareForSignatureVerification(XmlElement xmlElement)
        {
            XmlDocument xmlDocument = Xml.CreateDocument();
            XmlElement copy = (XmlElement)xmlDocument.ImportNode(xmlElement, true);

            // The nearest declaration of a prefix is the one in scope.
            for (XmlElement ancestor = xmlElement.ParentNode as XmlElement; ancestor != null; ancestor = ancestor.ParentNode as XmlElement)
            {
                foreach (XmlAttribute xmlAttribute in ancestor.Attributes)
                {
                    if (xmlAttribute.NamespaceURI.Equals(xmlnsNamespaceURI) && !copy.HasAttribute(xmlAttribute.Name))
                    {
                        copy.SetAttributeNode((XmlAttribute)xmlDocument.ImportNode(xmlAttribute, true));
                    }
                }
            }

            xmlDocument.AppendChild(copy);

            return copy;
        }

        private static KeyInfo ToKeyInfo(KeyInfoX509Data keyInfoX509Data)
        {
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(keyInfoX509Data);
            return keyInfo;
        }

        private static bool CheckSignature(XmlElement xmlElement, SignedXml signedXml, System.Func<bool> check)
        {
            XmlElement xmlSignature = GetSignatureElement(xmlElement);

            if (xmlSignature == null)
            {
                throw new SAMLSignatureException("The XML is not signed.");
            }

            try
            {
                signedXml.LoadXml(xmlSignature);

                return check();
            }
            catch (CryptographicException exception)
            {
                // For example, the reference does not resolve to the signed root element.
                throw new SAMLSignatureException("Failed to verify the XML signature: " + exception.Message);
            }
        }
    }
}
