#region Using directives

using System.Collections.Generic;
using System.Xml;

using ComponentSpace.SAML2.Exceptions;

#endregion

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Class encapsulating the SAML Metadata extensions.
	/// </summary>
	public class Extensions
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Extensions()
		{
		}

		/// <summary>
		/// XML constructor.
		/// </summary>
		/// <param name="xmlElement">
		/// XML document fragment containing the SAML metadata extensions.
		/// </param>
		public Extensions(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an extensions.");

			foreach (XmlNode childXmlNode in xmlElement.ChildNodes)
			{
				if (childXmlNode is XmlElement)
				{
					anyElements.Add((XmlElement)childXmlNode);
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get or set the XML any elements.
		/// </summary>
		public IList<XmlElement> AnyElements
		{
			get {return anyElements;}
			set {anyElements = value;}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Convert to an XML document fragment.
		/// </summary>
		/// <param name="xmlDocument">Owner XML document.</param>
		/// <returns>
		/// XML document fragment containing the SAML metadata extensions.
		/// </returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");

			foreach (XmlElement element in anyElements)
			{
				xmlElement.AppendChild(xmlDocument.ImportNode(element, true));
			}

			return xmlElement;
		}

		/// <summary>
		/// Determine whether the XML element is a valid metadata extensions.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		/// <returns>True if the element is a metadata extensions.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Extensions") &&
				   xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Private Fields

		IList<XmlElement> anyElements = new List<XmlElement>();

		#endregion
	}
}
