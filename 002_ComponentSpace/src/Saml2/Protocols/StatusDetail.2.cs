using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports status detail.
	/// </summary>
	public class StatusDetail
	{
		XmlNodeList details;

		/// <summary>
		/// Checks whether the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("StatusDetail") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusDetail"/> class.
		/// </summary>
		public StatusDetail()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusDetail"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public StatusDetail(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a StatusDetail.");
			}

			details = xmlElement.ChildNodes;
		}

		/// <summary>
		/// Gets or sets the details.
		/// </summary>
		public XmlNodeList Details
		{
			get { return details; }
			set { details = value; }
		}

		/// <summary>
		/// Returns the status detail as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element will be added.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				"samlp", "StatusDetail", "urn:oasis:names:tc:SAML:2.0:protocol");

			if (details != null)
			{
				foreach (XmlNode childNode in details)
				{
					xmlElement.AppendChild(xmlDocument.ImportNode(childNode, true));
				}
			}

			return xmlElement;
		}
	}
}
