using ComponentSpace.SAML2.Exceptions;
using System.Xml;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a SAML 2.0 metadata additional metadata location.
	/// </summary>
	public class AdditionalMetadataLocation
	{
		/// <summary>
		/// Gets a value indicating whether the specified element is an additional metadata location.
		/// </summary>
		/// <param name="xmlElement">
		/// The element to test.
		/// </param>
		/// <returns>
		/// A Boolean indicating whether the specified element is an additional metadata location.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName == "AdditionalMetadataLocation" &&
				xmlElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata";
		}

		private string xmlNamespace;
		private string uri;

		/// <summary>
		/// Initializes a new instance of the AdditionalMetadataLocation class.
		/// </summary>
		public AdditionalMetadataLocation()
		{
		}

		/// <summary>
		/// Initializes a new instance of the AdditionalMetadataLocation class.
		/// </summary>
		/// <param name="xmlNamespace">
		/// The namespace.
		/// </param>
		/// <param name="uri">
		/// The URI.
		/// </param>
		public AdditionalMetadataLocation(string xmlNamespace, string uri)
		{
			this.xmlNamespace = xmlNamespace;
			this.uri = uri;
		}

		/// <summary>
		/// Initializes a new instance of the AdditionalMetadataLocation class.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement containing an additional metadata location.
		/// </param>
		public AdditionalMetadataLocation(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an additional metadata location.");

			if (xmlElement.HasAttribute("Namespace"))
				xmlNamespace = xmlElement.GetAttribute("Namespace").Trim();

			uri = xmlElement.InnerText.Trim();
		}

		/// <summary>
		/// Gets or sets the namespace.
		/// </summary>
		public string XmlNamespace
		{
			get { return xmlNamespace; }
			set { xmlNamespace = value; }
		}

		/// <summary>
		/// Gets or sets the URI.
		/// </summary>
		public string URI
		{
			get { return uri; }
			set { uri = value; }
		}

		/// <summary>
		/// Create an XmlElement representing the additional metadata location.
		/// </summary>
		/// <returns>
		/// The newly created XmlElement.
		/// </returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "AdditionalMetadataLocation",
				"urn:oasis:names:tc:SAML:2.0:metadata");

			if (!string.IsNullOrEmpty(xmlNamespace))
				xmlElement.SetAttribute("Namespace", xmlNamespace);

			xmlElement.AppendChild(xmlDocument.CreateTextNode(uri));

			return xmlElement;
		}
	}
}
