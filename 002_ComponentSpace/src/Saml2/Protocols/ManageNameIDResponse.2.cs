using System.Xml;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The ManageNameIDResponse type defines a SAML protocol message used to report the results of a ManageNameIDRequest.
	/// A ManageNameIDResponse must be returned only to the requester and only in response to a ManageNameIDRequest.
	/// </summary>
	public class ManageNameIDResponse : StatusResponseType
	{
		#region IsValid method

		/// <summary>
		/// Determines whether the given XML element is a valid manage nameid response.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if the given XML element is a valid response. Otherwise, false.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("ManageNameIDResponse") && xmlElement.NamespaceURI.Equals(XmlNames.SAMLProtocolNamespaceUri);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create a manage nameid response.
		/// </summary>
		public ManageNameIDResponse()
		{
		}

		/// <summary>
		/// Create a manage nameid response from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public ManageNameIDResponse(XmlElement xmlElement) : base(xmlElement)
		{
			if(!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an ManageNameIDResponse.");

		}

		#endregion

		#region Public methods

		/// <summary>
		/// Serialize the manage nameid response to XML.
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
		/// Serialize the manage nameid response to XML using the given XML document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(XmlNames.SAMLProtocolNamespacePrefix, "ManageNameIDResponse", XmlNames.SAMLProtocolNamespaceUri);
			ToXml(xmlElement);

			return xmlElement;
		}

		#endregion

		#region Object overrides.

		/// <summary>
		/// Returns the manage nameid response XML.
		/// </summary>
		/// <returns>Response XML.</returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}

		#endregion
	}
}
