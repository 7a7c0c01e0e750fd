using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports a scoping.
	/// </summary>
	public class Scoping
	{
		int proxyCount = -1;
		IDPList idpList;
		IList<RequesterID> requesterIDs = new List<RequesterID>();

		/// <summary>
		/// Checks whether the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Scoping") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Scoping"/> class.
		/// </summary>
		public Scoping()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Scoping"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Scoping(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a Scoping.");
			}

			if (xmlElement.HasAttribute("ProxyCount") &&
				!int.TryParse(xmlElement.GetAttribute("ProxyCount").Trim(), out proxyCount))
			{
				throw new SAMLSerializationException("An integer value was expected.");
			}

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement) node;

					if (IDPList.IsValid(childElement))
					{
						idpList = new IDPList(childElement);
					}
					else if (RequesterID.IsValid(childElement))
					{
						requesterIDs.Add(new RequesterID(childElement));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the proxy count.
		/// </summary>
		public int ProxyCount
		{
			get { return proxyCount; }
			set { proxyCount = value; }
		}

		/// <summary>
		/// Gets or sets the IDP list.
		/// </summary>
		public IDPList IDPList
		{
			get { return idpList; }
			set { idpList = value; }
		}

		/// <summary>
		/// Gets or sets the requester IDs.
		/// </summary>
		public IList<RequesterID> RequesterIDs
		{
			get { return requesterIDs; }
			set { requesterIDs = value; }
		}

		/// <summary>
		/// Returns the scoping as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element will be added.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				"samlp", "Scoping", "urn:oasis:names:tc:SAML:2.0:protocol");

			if (proxyCount >= 0)
			{
				xmlElement.SetAttribute("ProxyCount", proxyCount.ToString());
			}

			if (idpList != null)
			{
				xmlElement.AppendChild(idpList.ToXml(xmlDocument));
			}

			if (requesterIDs != null)
			{
				foreach (RequesterID requesterID in requesterIDs)
				{
					xmlElement.AppendChild(requesterID.ToXml(xmlDocument));
				}
			}

			return xmlElement;
		}
	}
}
