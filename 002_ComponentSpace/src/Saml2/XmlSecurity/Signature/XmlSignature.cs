/*
 * Produces and checks enveloped XML signatures over SAML assertion, protocol and metadata
 * elements, picking a per-namespace SignedXml factory for each element. Generate registers any
 * extra signature algorithm and builds one reference to the element's ID, using enveloped and
 * exclusive canonicalization transforms. It optionally embeds a certificate and returns only the
 * Signature element, which the caller inserts. Verify tries up to three times on progressively
 * rebuilt copies of the element and stops at the first success. Both public methods wrap every
 * failure, including a missing key or signature, in SamlSignatureException.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.XmlSecurity.Signature
{
	/// <summary>
	/// The XML signature.
	/// </summary>
	public class XmlSignature : IXmlSignature
	{
		/// <summary>
		/// Passed on to every signed XML factory and signature description object created here;
		/// this class writes no log entries itself.
		/// </summary>
		private readonly ILoggerFactory loggerFactory;

        /// <summary>
        /// Runs once, before the first instance is created or a static member is used; if
        /// License.Check throws, the type fails to initialize and every later use of XmlSignature
        /// throws a TypeInitializationException.
        /// </summary>
        static XmlSignature()
        {
			License.Check();
        }

        /// <summary>
        /// Construct an XML signature.
        /// </summary>
        /// <param name="loggerFactory">The logger factory used to create loggers.</param>
        public XmlSignature(ILoggerFactory loggerFactory)
		{
			this.loggerFactory = loggerFactory;
		}

		/// <summary>
		/// Generate a signature.
		/// </summary>
		/// <param name="unsignedElement">The unsigned XML element.</param>
		/// <param name="signingKey">The signing key.</param>
		/// <param name="digestAlgorithm">The digest algorithm.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="inclusiveNamespacesPrefixList">The inclusive namespaces prefix list.</param>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>The signed XML element.</returns>
		public virtual XmlElement Generate(XmlElement unsignedElement, AsymmetricAlgorithm signingKey, string digestAlgorithm, string signatureAlgorithm, string inclusiveNamespacesPrefixList = null, X509Certificate2 x509Certificate = null)
		{
			try
			{
                // Registration comes first so that the signature method URI set further down can
                // be resolved when ComputeSignature runs.
                AddSignatureAlgorithmSupport(signatureAlgorithm);

				// The factory depends on the element's namespace; an element outside the
				// assertion, protocol and metadata namespaces throws here, and the catch below
				// wraps that exception.
				ISignedXmlFactory signedXmlFactory = CreateSignedXmlFactory(unsignedElement);
                SignedXml signedXml = signedXmlFactory.Create(unsignedElement);

				// Thrown inside the try block, so callers see this message as the inner exception
				// of the general generation error.
				signedXml.SigningKey = signingKey ?? throw new SamlSignatureException("A signing key is required to generate an XML signature.");

				// Exclusive canonicalization of SignedInfo keeps the signature independent of
				// namespace declarations on ancestors, so the signed element can later be moved
				// into another document.
				signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

				Reference reference = new Reference();

				// The reference points at the element's own ID attribute, e.g. ID="_abc" gives the
				// URI "#_abc"; the element must carry an ID for the reference to resolve when the
				// signature is computed.
				reference.Uri = "#" + unsignedElement.GetStringAttribute("ID");
				reference.DigestMethod = digestAlgorithm;
				// Order matters: the enveloped transform first removes the Signature element from
				// the referenced content, then exclusive canonicalization serializes what remains,
				// so inserting the signature afterwards does not change the digest.
				reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());

				XmlDsigExcC14NTransform xmlDsigExcC14NTransform = new XmlDsigExcC14NTransform();

				// A null or empty list leaves the transform without an InclusiveNamespaces
				// element; a list such as "xs xsi" forces the declarations of those prefixes into
				// the canonical output.
				if (!String.IsNullOrEmpty(inclusiveNamespacesPrefixList))
				    xmlDsigExcC14NTransform.InclusiveNamespacesPrefixList = inclusiveNamespacesPrefixList;

				reference.AddTransform(xmlDsigExcC14NTransform);
				signedXml.AddReference(reference);

				// Without a certificate the signature carries no certificate data, and a verifier
				// has to be given the key separately.
				if (x509Certificate != null)
				{
					// We need to load the certificate so the certificate thumprint is populated when the signature is serialized.
					// Note that just setting the X.509 certificate does not result in the populating of the certificate thumprint.
                    KeyInfo keyInfo = new KeyInfo();
                    KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();

                    keyInfoX509Data.AddCertificate(x509Certificate);
                    keyInfo.AddClause(keyInfoX509Data);

					signedXml.KeyInfo = keyInfo;
				}

				// ComputeSignature combines this URI with SigningKey to produce the
				// SignatureValue, so the key type must suit it, e.g. an RSA key with an RSA-SHA256
				// URI.
				signedXml.SignedInfo.SignatureMethod = signatureAlgorithm;
				signedXml.ComputeSignature();

				// Only the Signature element is returned; the caller must place it inside the
				// signed element for the enveloped reference to verify.
				return signedXml.GetXml();
			}
			catch (Exception exception)
			{
				throw new SamlSignatureException("An error occurred attempting to generate the XML signature.", exception);
			}
		}

		/// <summary>
		/// Verify a signature.
		/// </summary>
		/// <param name="signedElement">The signed XML element.</param>		
		/// <param name="verifyingKey">The verifying key.</param>
		/// <returns>True if the signature is verified.</returns>
		public virtual bool Verify(XmlElement signedElement, AsymmetricAlgorithm verifyingKey)
		{
			try
            {
                // The algorithm comes from the signed element through
                // XmlSecurityUtility.GetSignatureAlgorithm, so registration follows the signature
                // being checked rather than any configuration.
                AddSignatureAlgorithmSupport(XmlSecurityUtility.GetSignatureAlgorithm(signedElement));

                ISignedXmlFactory signedXmlFactory = CreateSignedXmlFactory(signedElement);

				// Verify the signature on the original element.
				// For some use cases (e.g. XSW attacks), the signed element can be out of scope.
				// Canonicalization will fail in this scenario.
				// We'll handle this further down.
				bool verified = Verify(signedElement, verifyingKey, signedXmlFactory, false, false);

                // Only a false result moves on to the next attempt; an exception from any attempt,
                // such as a missing Signature element, skips the remaining attempts and is wrapped
                // below.
                if (!verified)
				{
					// Clone the signed element and ensure it's within scope by declaring all visibly used namespaces.
					verified = Verify(signedElement, verifyingKey, signedXmlFactory, true, false);
				}

				if (!verified)
				{
                    // Canonicalization can fail if the element mixes XmlNode and XElement or if it contains XElement elements that were inserted into a XmlDocument.
                    // This can happen if the signed element is a metadata or assertion element that was read from a SAML metadata or message using the System.Xml.Linq namespace.
                    // Solution is to clone the signed element and ensure it's within scope by declaring all namespaces and only using XmlNodes.
                    // We don't want to always declare all namespaces because this breaks the Shibboleth IdP v4 Discovery Service.
                    verified = Verify(signedElement, verifyingKey, signedXmlFactory, true, true);
                }

                // A true result from any attempt is enough; false means all three forms of the
                // element failed the check.
                return verified;
            }
			catch (Exception exception)
			{
				throw new SamlSignatureException("An error occurred attempting to verify the XML signature.", exception);
			}
		}

		/// <summary>
		/// Add support for signature algorithms that can't be registered automatically.
		/// </summary>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		protected virtual void AddSignatureAlgorithmSupport(string signatureAlgorithm)
		{
			// Unlisted URIs fall through with no registration and rely on the platform's built-in
			// support; every call for a listed URI repeats the registration.
			switch (signatureAlgorithm)
			{
				case "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha256-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha384-rsa-MGF1":
				case "http://www.w3.org/2007/05/xmldsig-more#sha512-rsa-MGF1":
					// Typically auto registered in .NET 5 and later (but not in iOS).
					new RsaPssSignatureDescriptions(loggerFactory).AddAlgorithms();
                    break;

				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha256":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha384":
				case "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha512":
					// Typically auto registered in .NET 5 and later (but not in iOS).
					new EcDsaSignatureDescriptions(loggerFactory).AddAlgorithms();
                    break;
			}
		}

		/// <summary>
		/// Create a signed XML factory according to the XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The signed XML factory.</returns>
		private ISignedXmlFactory CreateSignedXmlFactory(XmlElement xmlElement)
		{
			// The comparison is ordinal but ignores case, so a namespace that differs only in
			// letter case still selects the same factory.
			if (xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion", StringComparison.OrdinalIgnoreCase))
				return new SignedAssertionFactory(loggerFactory);

			if (xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol", StringComparison.OrdinalIgnoreCase))
				return new SignedMessageFactory(loggerFactory);

			if (xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata", StringComparison.OrdinalIgnoreCase))
				return new SignedMetadataFactory(loggerFactory);

			throw new SamlSignatureException("The namespace " + xmlElement.NamespaceURI + " is unrecognized.");
		}

		/// <summary>
		/// Verify the signature.
		/// </summary>
		/// <param name="signedElement">The signed element.</param>
		/// <param name="verifyingKey">The verifying key. Can be null if the verification must be done using the embedded X.509 certificate.</param>
		/// <param name="signedXmlFactory">The signed XML factory.</param>
		/// <param name="clone">Clone the signed element.</param>
		/// <param name="declareAllNamespaces">Declare all namespaces on the cloned element declaring.</param>
		/// <returns>true if the signature verifies; false otherwise.</returns>
		private bool Verify(XmlElement signedElement, AsymmetricAlgorithm verifyingKey, ISignedXmlFactory signedXmlFactory, bool clone, bool declareAllNamespaces)
		{
            // Cloning moves the element into a new document, so the copy that is checked no longer
            // has its original ancestors.
            if (clone)
            {
                // Clone the signed element and ensure it's within scope by declaring all visibly used namespaces.
                signedElement = PrepareForSignatureVerification(signedElement, declareAllNamespaces);
            }

            // The lookup runs on the element actually checked, which after cloning is the copy; if
            // no Signature element is found, the method throws instead of returning false.
            XmlElement signatureElement = XmlSecurityUtility.GetSignatureElement(signedElement);

            if (signatureElement == null)
				throw new SamlSignatureException("The XML does not contain a signature.");

			// The SignedXml is built over the same element the signature came from, so the "#ID"
			// reference is resolved within that element's document.
			SignedXml signedXml = signedXmlFactory.Create(signedElement);

            signedXml.LoadXml(signatureElement);
            
            bool verified;

            // With a key, the signature must validate against that key; with null, CheckSignature
            // uses key material from the signature's own KeyInfo, such as an embedded certificate.
            if (verifyingKey != null)
				verified = signedXml.CheckSignature(verifyingKey);
			else
                verified = signedXml.CheckSignature();

			return verified;
		}

		/// <summary>
		/// Prepare the XML element for signature verification.
		/// This is done by cloning the element and declaring all of its visible namespaces.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="declareAllNamespaces">Declare all namespaces it it visibly uses.</param>
		/// <returns>The clone element.</returns>
		private XmlElement PrepareForSignatureVerification(XmlElement xmlElement, bool declareAllNamespaces)
		{
			XmlDocument xmlDocument = XmlExtensions.CreateDocument();

			// Clone the element.
			xmlDocument.AppendChild(xmlDocument.ImportNode(xmlElement, true));

			// Declare all of the XML namespaces into scope.
			if (declareAllNamespaces)
			{
				// Namespaces are read from the original element, not the clone, so declarations
				// inherited from its ancestors are included; ExcludeXml drops the implicit xml
				// prefix. Example: an Assertion inside a Response that declares xmlns:saml gets
				// xmlns:saml written onto the cloned root.
				IDictionary<string, string> namespaces = xmlElement.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);

				foreach (string prefix in namespaces.Keys)
				{
					// An empty key stands for the default namespace, which is declared with a bare
					// xmlns attribute.
					if (String.IsNullOrEmpty(prefix))
					{
						// Default namespace prefix.
						xmlDocument.DocumentElement.SetAttribute("xmlns", namespaces[prefix]);
					}
					else
					{
						xmlDocument.DocumentElement.SetAttribute("xmlns:" + prefix, namespaces[prefix]);
					}
				}
			}

			// The clone's root is returned; it belongs to the new document, not to the caller's.
			return xmlDocument.DocumentElement;
		}
	}
}
