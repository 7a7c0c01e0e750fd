/*
 * Reads and writes an assertion ID request. The element is checked by name and namespace, and the
 * base type handles the common request parts. Each assertion ID reference child is collected in
 * document order into a list, which serializing writes back after the base content.
 */
using System.Collections.Generic;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Implements the SAML AssertionIDRequest.
	/// </summary>
	public class AssertionIDRequest : RequestAbstractType
	{
		/// <summary>
		/// Is the XML element valid?
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("AssertionIDRequest") &&
				xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_PROTOCOL);
		}

		/// <summary>
		/// Starts empty so a request built in code can add references directly; parsing appends to
		/// this same list.
		/// </summary>
		private IList<AssertionIDRef> assertionIDRefs = new List<AssertionIDRef>();
		
		/// <summary>
		/// Constructor.
		/// </summary>
		public AssertionIDRequest()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AssertionIDRequest(XmlElement xmlElement) :
			base(xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an assertion ID request.");
			}

			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				if (childNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)childNode;

					// Child elements that are not assertion ID references, including the common
					// parts the base reads, are skipped here rather than rejected.
					if (AssertionIDRef.IsValid(childElement))
					{
						assertionIDRefs.Add(new AssertionIDRef(childElement));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the assertion ID references.
		/// </summary>
		public IList<AssertionIDRef> AssertionIDRefs
		{
			get { return assertionIDRefs; }
			set { assertionIDRefs = value; }
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			// The returned element is the root of a fresh document, so its OuterXml is the
			// complete message text that ToString returns.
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
			XmlElement xmlElement = xmlDocument.CreateElement(
				SAMLConstants.PROTOCOL_PREFIX, "AssertionIDRequest",
				SAMLConstants.NAMESPACE_PROTOCOL);

			// Base.
			base.ToXml(xmlElement);

			// AssertionIDRefs
			foreach (AssertionIDRef assertionIDRef in assertionIDRefs)
			{
				// References are written in list order; an empty list yields a request with only
				// the base content.
				xmlElement.AppendChild(assertionIDRef.ToXml(xmlDocument));
			}

			return xmlElement;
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
