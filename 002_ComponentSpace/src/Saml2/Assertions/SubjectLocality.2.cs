using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
	/// <summary>
	/// Encapsulates subject locality.
	/// </summary>
	public class SubjectLocality
	{
		private string address;
		private string dnsName;

		/// <summary>
		/// Is an XML element valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True, if the XML element is valid, otherwise false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("SubjectLocality") &&
						 xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectLocality"/> class.
		/// </summary>
		public SubjectLocality()
		{
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.SAML2.Assertions.SubjectLocality"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SubjectLocality(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a SubjectLocality.");

			if (xmlElement.HasAttribute("Address"))
				address = xmlElement.GetAttribute("Address").Trim();

			if (xmlElement.HasAttribute("DNSName"))
				dnsName = xmlElement.GetAttribute("DNSName").Trim();
		}
		/// <summary>
		/// Gets or sets the address.
		/// </summary>
		public string Address
		{
			get {return(address);}
			set {address = value;}
		}
		/// <summary>
		/// Gets or sets the DNS name.
		/// </summary>
		public string DNSName
		{
			get {return(dnsName);}
			set {dnsName = value;}
		}
		/// <summary>
		///Serialize to an XML element.
		/// </summary>
		/// <param name="xmlDocument">The parent XML document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("saml", "SubjectLocality", "urn:oasis:names:tc:SAML:2.0:assertion");

			if (!string.IsNullOrEmpty(address))
				xmlElement.SetAttribute("Address", address);

			if (!string.IsNullOrEmpty(dnsName))
				xmlElement.SetAttribute("DNSName", dnsName);

			return(xmlElement);
		}
	}
}
