using System.Xml;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The RequesterID element specifies identification of the entity making a request. If this mechanism is used,
	/// then it SHOULD contain the issuer value from the corresponding SAML request. In the event the requester
	/// wishes to remain anonymous to the responder, this element MAY contain a value representing the entity
	/// through which the requestor makes the request.
	/// </summary>
	public class RequesterID
	{
		#region IsValid method

		/// <summary>
		/// Determines whether the given XML element is a valid requester identifier.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if the given XML element is a valid requester identifier. Otherwise, false.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("RequesterID") && xmlElement.NamespaceURI.Equals(XmlNames.SAMLProtocolNamespaceUri);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create a requester identifier.
		/// </summary>
		public RequesterID()
		{
		}

		/// <summary>
		/// Create a requester identifier using the specified parameter.
		/// </summary>
		/// <param name="id">The ID.</param>
		public RequesterID(string id)
		{
			this.id = id;
		}

		/// <summary>
		/// Create a requester identifier from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public RequesterID(XmlElement xmlElement)
		{
			if(!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a RequesterID.");

			this.id = xmlElement.InnerText.Trim();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Get or set the ID.
		/// </summary>
		public string ID
		{
			get{return id;}
			set{id = value;}
		}
		private string id;

		#endregion

		#region Public methods

		/// <summary>
		/// Serialize the requester identifier to XML using the given XML document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(XmlNames.SAMLProtocolNamespacePrefix, "RequesterID", XmlNames.SAMLProtocolNamespaceUri);
			xmlElement.AppendChild(xmlDocument.CreateTextNode(id));

			return xmlElement;
		}

		#endregion

		#region Object overrides.

		/// <summary>
		/// Returns the ID.
		/// </summary>
		/// <returns>The ID.</returns>
		public override string ToString()
		{
			return id;
		}

		#endregion
	}
}
