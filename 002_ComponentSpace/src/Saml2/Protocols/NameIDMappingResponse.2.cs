using System.Xml;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The NameIDMappingResponse type defines a SAML protocol message used to return a mapped identifier in response to a
	/// NameIDMappingRequest. A NameIDMappingResponse must be returned only to the requester and only in response to a
	/// NameIDMappingRequest.
	/// </summary>
	public class NameIDMappingResponse : StatusResponseType
	{
		#region IsValid method

		/// <summary>
		/// Determines whether the given XML element is a valid name identifier mapping response.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if the given XML element is a valid response. Otherwise, false.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("NameIDMappingResponse") && xmlElement.NamespaceURI.Equals(XmlNames.SAMLProtocolNamespaceUri);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create a name identifier mapping response.
		/// </summary>
		public NameIDMappingResponse()
		{
		}

		/// <summary>
		/// Create a name identifier mapping response from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public NameIDMappingResponse(XmlElement xmlElement) : base(xmlElement)
		{
			if(!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a NameIDMappingResponse.");


			foreach(XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if(xmlNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)xmlNode;

					if(NameID.IsValid(childElement))
						nameID = new NameID(childElement);
					else if(EncryptedID.IsValid(childElement))
						encryptedID = new EncryptedID(childElement);
				}
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Get or set the name identifier.
		/// </summary>
		public NameID NameID
		{
			get{return nameID;}
			set{nameID = value;}
		}
		private NameID nameID;

		/// <summary>
		/// Get or set the encrypted identifier.
		/// </summary>
		public EncryptedID EncryptedID
		{
			get{return encryptedID;}
			set{encryptedID = value;}
		}
		private EncryptedID encryptedID;

		#endregion

		#region Public methods

		/// <summary>
		/// Serialize the name identifier mapping response to XML.
		/// </summary>
		/// <returns>The XML.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Utility.Xml.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Serialize the name identifier mapping response to XML using the given XML document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(XmlNames.SAMLProtocolNamespacePrefix, "NameIDMappingResponse", XmlNames.SAMLProtocolNamespaceUri);
			ToXml(xmlElement);

			if(nameID != null)
				xmlElement.AppendChild(nameID.ToXml(xmlDocument));

			if(encryptedID != null)
				xmlElement.AppendChild(encryptedID.ToXml(xmlDocument));

			return xmlElement;
		}

		#endregion

		#region Object overrides.

		/// <summary>
		/// Returns the response XML.
		/// </summary>
		/// <returns>Response XML.</returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}

		#endregion
	}
}
