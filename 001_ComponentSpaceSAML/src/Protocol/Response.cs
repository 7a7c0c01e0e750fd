/*
 * Represents a protocol Response message. ResponseAbstract reads the header attributes and the
 * signature, and this class reads the Status and the assertions. Unsigned assertions become
 * Assertion objects, while signed ones stay as XML elements prepared by
 * XmlSignature.PrepareForSignatureVerification. Both kinds share one untyped list, which
 * GetAssertions and GetSignedAssertions split by type. ToXml rebuilds the element from the base
 * placeholder, then adds the Status, then the assertions in list order. ToBase64String encodes the
 * result of that rebuild.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML.Assertions;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides a SAML v1.1 response message.
	/// </summary>
	public class Response : ResponseAbstract
	{
		private Status status;
		/// <summary>
		/// Holds Assertion objects and XmlElement signed assertions side by side; ToXml and both
		/// typed getters ignore entries of any other type.
		/// </summary>
		private IList assertions = new ArrayList();

		internal static void Validate(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a SAML v1.1 response message.");
		}

		/// <summary>
		/// Determine if the XML element is a valid SAML v1.1 response message.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>A boolean indicating if the XML element is a valid SAML v1.1 response message.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Response") &&
				   xmlElement.NamespaceURI.Equals(SAML.Saml1ProtocolNamespaceURI);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Response()
		{
		}
		
		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Response(XmlElement xmlElement)
			: base(xmlElement)
		{
			// This name check runs after the base constructor has already read the header from the
			// same element.
			Validate(xmlElement);

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement)node;

					// When several Status children appear, the last one is kept. Children that are
					// neither a Status nor an assertion are ignored.
					if (Status.IsValid(childElement))
						status = new Status(childElement);
					else if (Assertion.IsValid(childElement))
                    {
						// A signed assertion is stored as an XML element rather than an Assertion
						// object, so ToXml can later import that element instead of building a new
						// one from the object.
						if (AssertionSignature.IsSigned(childElement))
                        {
                            // Prepare the signed assertion.
                            assertions.Add(XmlSignature.PrepareForSignatureVerification(childElement));
                        }
                        else
                        {
						    assertions.Add(new Assertion(childElement));
                        }
                    }
				}
			}
		}

		/// <summary>
		/// Construct from a Base64 encoded string.
		/// </summary>
		/// <param name="base64String">The Base64 encoded string.</param>
		public Response(string base64String)
			: this(SAML.FromBase64String(base64String))
		{
		}

		/// <summary>
		/// Get or set the status.
		/// </summary>
		public Status Status
		{
			get {return status;}
			set {status = value;}
		}

		/// <summary>
		/// Get the assertions.
		/// </summary>
		/// <remarks>
		/// Assertions are either SAML v1.1 assertions or signed assertions represented as XML elements.
		/// If the assertion is signed, the XML element will be an assertion.
		/// </remarks>
		public IList Assertions
		{
			get {return assertions;}
			set {assertions = value;}
		}

		/// <summary>
		/// Get the SAML v1.1 assertions.
		/// </summary>
		/// <returns>A list of <see cref="Assertion"/> instances.</returns>
		public IList<Assertion> GetAssertions()
		{
			IList<Assertion> samlAssertions = new List<Assertion>();

			// Returns a new list on every call, so changes to the list do not affect the stored
			// assertions, although the Assertion objects themselves are shared. A null assertions
			// list gives an empty result.
			if (assertions != null)
			{
				foreach (object instance in assertions)
				{
					if (instance is Assertion)
						samlAssertions.Add((Assertion) instance);
				}
			}

			return samlAssertions;
		}

		/// <summary>
		/// Get the signed assertions.
		/// </summary>
		/// <returns>A list of <see cref="XmlElement"/> instances.</returns>
		public IList<XmlElement> GetSignedAssertions()
		{
			// Works the same way as GetAssertions, but keeps only the XmlElement entries, that is,
			// the signed assertions.
			IList<XmlElement> signedAssertions = new List<XmlElement>();

			if (assertions != null)
			{
				foreach (object instance in assertions)
				{
					if (instance is XmlElement)
						signedAssertions.Add((XmlElement)instance);
				}
			}

			return signedAssertions;
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <returns>A XML element representing the object.</returns>
		public XmlElement ToXml()
		{
			// The new document owns every node that ToXml creates, and the response element
			// becomes its root.
			XmlDocument xmlDocument = Xml.CreateDocument();

			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>A XML element representing the object.</returns>
		public override XmlElement ToXml(XmlDocument xmlDocument)
		{
			// The placeholder's attributes and its only possible child, the signature, are copied
			// first, so the signature comes before the Status and the assertions.
			XmlElement xmlElement = xmlDocument.CreateElement(SAML.Saml1ProtocolPrefix, "Response", SAML.Saml1ProtocolNamespaceURI);

			// Copy generic response attributes.
			XmlElement responseElement = base.ToXml(xmlDocument);

			// attributes
			foreach (XmlAttribute attribute in responseElement.Attributes)
				xmlElement.Attributes.Append((XmlAttribute)attribute.Clone());

			// child nodes
			// Must append in child element order.
			foreach (XmlNode node in responseElement.ChildNodes)
				xmlElement.AppendChild(xmlDocument.ImportNode(node, true));

			// A response with no Status is written without a Status element.
			if (status != null)
				xmlElement.AppendChild(status.ToXml(xmlDocument));

			// Assertions
			foreach (object assertion in assertions)
			{
				// Assertion objects are serialized again, while signed assertions are
				// deep-imported unchanged into the target document, in list order.
				if (assertion is Assertion)
					xmlElement.AppendChild(((Assertion) assertion).ToXml(xmlDocument));
				else if (assertion is XmlElement)
					xmlElement.AppendChild(xmlDocument.ImportNode((XmlElement) assertion, true));
			}

			return xmlElement;
		}

		/// <summary>
		/// Convert to a Base64 encoded string.
		/// </summary>
		/// <returns>The Base64 encoded string.</returns>
		public string ToBase64String()
		{
			// Every call builds a new document through the parameterless ToXml, then encodes it
			// with SAML.ToBase64String.
			return SAML.ToBase64String(ToXml());
		}
	}
}
#pragma warning restore 1591
