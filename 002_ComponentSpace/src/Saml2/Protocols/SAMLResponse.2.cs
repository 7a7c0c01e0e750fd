using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports a SAML response.
	/// </summary>
	public class SAMLResponse : StatusResponseType
	{
		IList assertions = new ArrayList();

		/// <summary>
		/// Checks whether the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Response") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SAMLResponse"/> class.
		/// </summary>
		public SAMLResponse()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SAMLResponse"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SAMLResponse(XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a SAMLResponse.");
			}

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement) node;

					if (SAMLAssertion.IsValid(childElement))
					{
						if (SAMLAssertionSignature.IsSigned(childElement))
						{
							assertions.Add(childElement);
						}
						else
						{
							assertions.Add(new SAMLAssertion(childElement));
						}
					}
					else if (EncryptedAssertion.IsValid(childElement))
					{
						assertions.Add(new EncryptedAssertion(childElement));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the assertions.
		/// </summary>
		public IList Assertions
		{
			get { return assertions; }
			set { assertions = value; }
		}

		/// <summary>
		/// Returns the first assertion without verifying any signature.
		/// Returns null if no such assertion is found.
		/// </summary>
		/// <returns>The SAMLAssertion.</returns>
		public SAMLAssertion GetUnsignedAssertion()
		{
			SAMLAssertion samlAssertion = null;

			if (assertions != null && assertions.Count > 0)
			{
				if (assertions[0] is SAMLAssertion)
				{
					samlAssertion = (SAMLAssertion) assertions[0];
				}
				else if (assertions[0] is XmlElement)
				{
					samlAssertion = new SAMLAssertion((XmlElement) assertions[0]);
				}
			}

			return samlAssertion;
		}

		/// <summary>
		/// Returns the signed assertion, verifying its signature against the certificate.
		/// Returns null if a signed assertion isn't found and throws an exception if the
		/// signed assertion can't be verified.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <returns>The SAMLAssertion.</returns>
		public SAMLAssertion GetSignedAssertion(X509Certificate2 x509Certificate)
		{
			SAMLAssertion samlAssertion = null;

			if (assertions != null && assertions.Count > 0 && assertions[0] is XmlElement)
			{
				XmlElement assertionElement = (XmlElement) assertions[0];

				// Verify the signature over the assertion.
				if (!SAMLAssertionSignature.Verify(assertionElement, x509Certificate))
				{
					throw new SAMLSignatureException("The XML signature couldn't be verified.");
				}
				else
				{
					samlAssertion = new SAMLAssertion(assertionElement);
				}
			}

			return samlAssertion;
		}

		/// <summary>
		/// Returns the encrypted assertion.
		/// </summary>
		/// <returns>The EncryptedAssertion.</returns>
		public EncryptedAssertion GetEncryptedAssertion()
		{
			EncryptedAssertion encryptedAssertion = null;

			if (assertions != null && assertions.Count > 0 && assertions[0] is EncryptedAssertion)
			{
				encryptedAssertion = (EncryptedAssertion) assertions[0];
			}

			return encryptedAssertion;
		}

		/// <summary>
		/// Returns the collection of unsigned assertions.
		/// </summary>
		/// <returns>The collection of SAMLAssertions.</returns>
		public IList<SAMLAssertion> GetUnsignedAssertions()
		{
			IList<SAMLAssertion> samlAssertions = new List<SAMLAssertion>();

			if (assertions != null)
			{
				foreach (object assertion in assertions)
				{
					if (assertion is SAMLAssertion)
					{
						samlAssertions.Add((SAMLAssertion) assertion);
					}
				}
			}

			return samlAssertions;
		}

		/// <summary>
		/// Returns the collection of signed assertions.
		/// </summary>
		/// <returns>The collection of signed assertions.</returns>
		public IList<XmlElement> GetSignedAssertions()
		{
			IList<XmlElement> signedAssertions = new List<XmlElement>();

			if (assertions != null)
			{
				foreach (object assertion in assertions)
				{
					if (assertion is XmlElement)
					{
						signedAssertions.Add((XmlElement) assertion);
					}
				}
			}

			return signedAssertions;
		}

		/// <summary>
		/// Returns the collection of encrypted assertions.
		/// </summary>
		/// <returns>The collection of EncryptedAssertions.</returns>
		public IList<EncryptedAssertion> GetEncryptedAssertions()
		{
			IList<EncryptedAssertion> encryptedAssertions = new List<EncryptedAssertion>();

			if (assertions != null)
			{
				foreach (object assertion in assertions)
				{
					if (assertion is EncryptedAssertion)
					{
						encryptedAssertions.Add((EncryptedAssertion) assertion);
					}
				}
			}

			return encryptedAssertions;
		}

		/// <summary>
		/// Returns the SAML response as an XML element.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Xml.CreateDocument();

			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Returns the SAML response as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element will be added.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				"samlp", "Response", "urn:oasis:names:tc:SAML:2.0:protocol");

			ToXml(xmlElement);

			foreach (object assertion in assertions)
			{
				if (assertion is SAMLAssertion)
				{
					xmlElement.AppendChild(((SAMLAssertion) assertion).ToXml(xmlDocument));
				}
				else if (assertion is XmlElement)
				{
					xmlElement.AppendChild(xmlDocument.ImportNode((XmlElement) assertion, true));
				}
				else if (assertion is EncryptedAssertion)
				{
					xmlElement.AppendChild(((EncryptedAssertion) assertion).ToXml(xmlDocument));
				}
			}

			return xmlElement;
		}

		/// <summary>
		/// Returns a string representation of the message.
		/// </summary>
		/// <returns>A string representation of the message.</returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}
	}
}
