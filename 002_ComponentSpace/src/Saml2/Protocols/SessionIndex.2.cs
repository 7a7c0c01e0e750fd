using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports a session index.
	/// </summary>
	public class SessionIndex
	{
		string index;

		/// <summary>
		/// Checks whether the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("SessionIndex") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SessionIndex"/> class.
		/// </summary>
		public SessionIndex()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SessionIndex"/> class.
		/// </summary>
		/// <param name="index">The index.</param>
		public SessionIndex(string index)
		{
			this.index = index;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SessionIndex"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SessionIndex(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a SessionIndex.");
			}

			index = xmlElement.InnerText.Trim();
		}

		/// <summary>
		/// Gets or sets the index.
		/// </summary>
		public string Index
		{
			get { return index; }
			set { index = value; }
		}

		/// <summary>
		/// Returns the session index as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document from which to create the element.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				"samlp", "SessionIndex", "urn:oasis:names:tc:SAML:2.0:protocol");

			xmlElement.AppendChild(xmlDocument.CreateTextNode(index));

			return xmlElement;
		}

		/// <summary>
		/// Returns a string representation of the index.
		/// </summary>
		/// <returns>A string representation of the index.</returns>
		public override string ToString()
		{
			return index;
		}
	}
}
