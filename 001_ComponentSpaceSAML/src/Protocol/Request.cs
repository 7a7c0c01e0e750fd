/*
 * Represents a protocol Request message as an object. The XML constructor lets RequestAbstract
 * read the header attributes, RespondWith children and signature, checks the element's name and
 * namespace, then turns each recognised query child into its typed object in document order. ToXml
 * builds the real element by copying the attributes and children of the placeholder that the base
 * class produces, then appends each query. The parameterless ToXml makes the request the root of a
 * new document, which matters because SignedRequest accepts only the element whose parent is the
 * document.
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
	/// Provides a SAML v1.1 request message.
	/// </summary>
	public class Request : RequestAbstract
	{
		/// <summary>
		/// An untyped list meant to hold any of the five query types; ToXml skips entries of any
		/// other type without error.
		/// </summary>
		private IList queries = new ArrayList();

		/// <summary>
		/// RequestSignature calls this before every sign, verify and lookup, so that only a Request
		/// element in the protocol namespace gets through; anything else throws
		/// SAMLSerializationException.
		/// </summary>
		internal static void Validate(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a SAML v1.1 request message.");
		}

		/// <summary>
		/// Determine if the XML element is a valid SAML v1.1 request message.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>A boolean indicating if the XML element is a valid SAML v1.1 request message.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Only the local name and the namespace URI are compared, so the element passes
			// whatever prefix it uses.
			return xmlElement.LocalName.Equals("Request") &&
				   xmlElement.NamespaceURI.Equals(SAML.Saml1ProtocolNamespaceURI);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Request()
		{
		}

		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Request(XmlElement xmlElement)
			: base(xmlElement)
		{
			Validate(xmlElement);

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement)node;

					// The checks run in a fixed order and stop at the first match. Children that
					// match none of them, such as RespondWith or Signature, which the base class
					// has already read, are ignored here.
					if (AuthenticationQuery.IsValid(childElement))
						queries.Add(new AuthenticationQuery(childElement));
					else if (AttributeQuery.IsValid(childElement))
						queries.Add(new AttributeQuery(childElement));
					else if (AuthorizationDecisionQuery.IsValid(childElement))
						queries.Add(new AuthorizationDecisionQuery(childElement));
					else if (AssertionIDReference.IsValid(childElement))
						queries.Add(new AssertionIDReference(childElement));
					else if (AssertionArtifact.IsValid(childElement))
						queries.Add(new AssertionArtifact(childElement));
				}
			}
		}
		
		/// <summary>
		/// Get or set the queries.
		/// </summary>
		/// <remarks>
		/// One of AuthenticationQuery, AttributeQuery, AuthorizationDecisionQuery,
		/// AssertionIDReference or AssertionArtifact.
		/// </remarks>
		public IList Queries
		{
			get {return queries;}
			set {queries = value;}
		}
		
		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <returns>A XML element representing the object.</returns>
		public XmlElement ToXml()
		{
			// The new document owns every node that ToXml creates, and the request element becomes
			// its root.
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
			// The base class builds its part on a throwaway element, so its attributes are cloned
			// and its children imported onto this named element. This keeps RespondWith and
			// Signature ahead of the queries.
			XmlElement xmlElement = xmlDocument.CreateElement(SAML.Saml1ProtocolPrefix, "Request", SAML.Saml1ProtocolNamespaceURI);

			// Copy generic request attributes.
			XmlElement requestElement = base.ToXml(xmlDocument);

			// attributes
			foreach (XmlAttribute attribute in requestElement.Attributes)
				xmlElement.Attributes.Append((XmlAttribute)attribute.Clone());

			// child nodes
			// Must append in child element order.
			foreach (XmlNode node in requestElement.ChildNodes)
				xmlElement.AppendChild(xmlDocument.ImportNode(node, true));

			// Queries
			foreach (object obj in queries)
			{
				// Each query is serialized by its own type, and the list order becomes the output
				// order.
				if (obj is AuthenticationQuery)
					xmlElement.AppendChild(((AuthenticationQuery)obj).ToXml(xmlDocument));
				else if (obj is AttributeQuery)
					xmlElement.AppendChild(((AttributeQuery)obj).ToXml(xmlDocument));
				else if (obj is AuthorizationDecisionQuery)
					xmlElement.AppendChild(((AuthorizationDecisionQuery)obj).ToXml(xmlDocument));
				else if (obj is AssertionIDReference)
					xmlElement.AppendChild(((AssertionIDReference)obj).ToXml(xmlDocument));
				else if (obj is AssertionArtifact)
					xmlElement.AppendChild(((AssertionArtifact)obj).ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
#pragma warning restore 1591
