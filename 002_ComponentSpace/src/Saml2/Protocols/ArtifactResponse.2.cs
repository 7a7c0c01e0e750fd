/*
 * Reads and writes an artifact response element. Parsing checks the element's name and namespace,
 * leaves the issuer, signature, extensions and status children to the base type, and keeps any
 * other child element as the carried message. Writing builds a new protocol element and lets the
 * inherited serializer fill the shared parts. It then appends a copy of the carried message as the
 * last child.
 */
using System.Xml;

using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Implements the SAML ArtifactResponse.
	/// </summary>
	public class ArtifactResponse : StatusResponseType
	{
		private XmlElement samlMessage;

		/// <summary>
		/// Is the XML element valid?
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Matches on both local name and namespace, so an element named ArtifactResponse in
			// any other namespace is rejected.
			return xmlElement.LocalName.Equals("ArtifactResponse") &&
				xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_PROTOCOL);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public ArtifactResponse()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public ArtifactResponse(XmlElement xmlElement) :
			base(xmlElement)
		{
			// The base constructor has already run on the element by the time this check throws.
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an ArtifactResponse.");
			}

			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				if (childNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)childNode;

					if (childElement.LocalName.Equals("Issuer") &&
						childElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_ASSERTION))
					{
						// Processed in the base class.
					}
					else if (childElement.LocalName.Equals("Signature") &&
						childElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_XMLDSIG))
					{
						// Processed in the base class.
					}
					else if (childElement.LocalName.Equals("Extensions") &&
						childElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_PROTOCOL))
					{
						// Processed in the base class.
					}
					else if (childElement.LocalName.Equals("Status") &&
						childElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_PROTOCOL))
					{
						// Processed in the base class.
					}
					else
					{
						// Every unrecognised child element overwrites the field. With Issuer,
						// Status and Response children, the Response element is kept. If several
						// such children appear, only the last one survives.
						samlMessage = childElement;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the SAML message.
		/// </summary>
		public XmlElement SAMLMessage
		{
			get { return samlMessage; }
			set { samlMessage = value; }
		}

		/// <summary>
		/// Convert to XML.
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
		/// Convert to Xml in the specified document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement artifactResponseElement = xmlDocument.CreateElement(
				SAMLConstants.PROTOCOL_PREFIX, "ArtifactResponse",
				SAMLConstants.NAMESPACE_PROTOCOL);

			// Base.
			ToXml(artifactResponseElement);

			if (samlMessage != null)
			{
				// ImportNode makes a deep copy owned by the target document, because the stored
				// element may belong to another document. Later changes to the stored element
				// therefore do not reach the output.
				artifactResponseElement.AppendChild(xmlDocument.ImportNode(samlMessage, true));
			}

			return artifactResponseElement;
		}

		/// <summary>
		/// Convert to string.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}
	}
}
