/*
 * Keeps the child elements of a SAML 1.0 StatusDetail as raw XmlElement objects without
 * interpreting them, and copies them into a new StatusDetail element on output.
 */
using System.Xml;
using System.Collections.Generic;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Class representing a SAML request/response status detail.
	/// </summary>
	public class StatusDetail
	{
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("StatusDetail") &&
				   xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
		}

		private IList<XmlElement> details = new List<XmlElement>();

		public StatusDetail()
		{
		}

		public StatusDetail(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a status detail.");

			foreach (XmlNode xmlChildNode in xmlElement.ChildNodes)
			{
				XmlElement xmlChildElement = xmlChildNode as XmlElement;

				if (xmlChildElement == null)
					continue;

				// Only element children are kept, and they are the source document's own nodes,
				// not copies.
				details.Add(xmlChildElement);
			}
		}

		public IList<XmlElement> Details
		{
			get { return details; }
			set { details = value; }
		}

		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("samlp", "StatusDetail", "urn:oasis:names:tc:SAML:1.0:protocol");

			foreach (XmlElement xmlChildElement in details)
			{
				// ImportNode with deep=true copies each stored element and its descendants into
				// xmlDocument, so the stored elements may come from any document and are left
				// unchanged.
				xmlElement.AppendChild(xmlDocument.ImportNode(xmlChildElement, true));
			}

			return xmlElement;
		}
	}
}
