using System.Xml;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The NewID element is used by an identity provider communicating with a service provider to assign a new identifier to
	/// a principal for whom the service provider already holds an identifier.
	/// </summary>
	public class NewID
	{
		#region IsValid method

		/// <summary>
		/// Determines whether the given XML element is a valid new identifier.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if the given XML element is a valid new identifier. Otherwise, false.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("NewID") && xmlElement.NamespaceURI.Equals(XmlNames.SAMLProtocolNamespaceUri);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create a new identifier.
		/// </summary>
		public NewID()
		{
		}

		/// <summary>
		/// Create a new identifier using the specified parameter.
		/// </summary>
		/// <param name="id">The ID.</param>
		public NewID(string id)
		{
			this.id = id;
		}

		/// <summary>
		/// Create a new identifier from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public NewID(XmlElement xmlElement)
		{
			if(!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a NewID.");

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
		/// Serialize the new identifer to XML.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(XmlNames.SAMLProtocolNamespacePrefix, "NewID", XmlNames.SAMLProtocolNamespaceUri);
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
