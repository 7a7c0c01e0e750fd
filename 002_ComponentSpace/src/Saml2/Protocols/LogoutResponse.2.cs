using System.Xml;
using System.Security.Cryptography.X509Certificates;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The LogoutResponse type defines a SAML protocol message that is used to report the results of an attempt to terminate
	/// a session.
	/// </summary>
	public class LogoutResponse : StatusResponseType
	{
		#region IsValid method

		/// <summary>
		/// Determines whether the given XML element is a valid logout response.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if the given XML element is a valid response. Otherwise, false.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("LogoutResponse") && xmlElement.NamespaceURI.Equals(XmlNames.SAMLProtocolNamespaceUri);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create a logout response.
		/// </summary>
		public LogoutResponse()
		{
		}

		/// <summary>
		/// Create a logout response from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public LogoutResponse(XmlElement xmlElement) : base(xmlElement)
		{
			if(!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a LogoutResponse.");
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Serialize the logout response to XML.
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
		/// Serialize the logout response to XML using the given XML document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(XmlNames.SAMLProtocolNamespacePrefix, "LogoutResponse", XmlNames.SAMLProtocolNamespaceUri);
			ToXml(xmlElement);

			return xmlElement;
		}

		#endregion

		#region Object overrides.

		/// <summary>
		/// Returns the logout response XML.
		/// </summary>
		/// <returns>Response XML.</returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}

		#endregion
	}
}
