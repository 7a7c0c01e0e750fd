using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// Subject locality.
	/// </summary>
	public class SubjectLocality
	{
		/// <summary>
		/// Is valid Subject locality.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		/// <returns>True; if a valid Subject locality.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return (xmlElement.IsElement("SubjectLocality", "urn:oasis:names:tc:SAML:2.0:assertion"));
		}

		/// <summary>
		/// Initializes a new <see cref="SubjectLocality"/> instance.
		/// </summary>
		public SubjectLocality()
		{
		}

		/// <summary>
		/// Initializes a new <see cref="SubjectLocality"/> instance from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public SubjectLocality(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a SubjectLocality.");
			}

			Address = xmlElement.GetStringAttribute("Address");
			DnsName = xmlElement.GetStringAttribute("DNSName");
		}

		/// <summary>
		/// Gets an XML element.
		/// </summary>
		/// <param name="xmlDocument">XML document.</param>
		/// <returns>XmlElement.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("saml", "SubjectLocality", "urn:oasis:names:tc:SAML:2.0:assertion");

			xmlElement.SetStringAttribute("Address", Address);
			xmlElement.SetStringAttribute("DNSName", DnsName);

			return (xmlElement);
		}

		#region Public Properties
		/// <summary>
		/// Gets or sets the address.
		/// </summary>
		public string Address
		{
			get => this._address;
			set => this._address = value;
		}

		/// <summary>
		/// Gets or sets the DNS name.
		/// </summary>
		public string DnsName
		{
			get => this._dnsName;
			set => this._dnsName = value;
		}
		#endregion

		#region Private Fields
		private string _address;
		private string _dnsName;
		#endregion
	}
}
