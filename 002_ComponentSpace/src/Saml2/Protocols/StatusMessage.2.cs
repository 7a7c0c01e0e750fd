using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports a status message.
	/// </summary>
	public class StatusMessage
	{
		string message;

		/// <summary>
		/// Checks whether the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("StatusMessage") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusMessage"/> class.
		/// </summary>
		public StatusMessage()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusMessage"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public StatusMessage(string message)
		{
			this.message = message;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusMessage"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public StatusMessage(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a StatusMessage.");
			}

			message = xmlElement.InnerText.Trim();
		}

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		/// <summary>
		/// Returns the status message as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element will be added.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				"samlp", "StatusMessage", "urn:oasis:names:tc:SAML:2.0:protocol");

			xmlElement.AppendChild(xmlDocument.CreateTextNode(message));

			return xmlElement;
		}

		/// <summary>
		/// Returns a string representation of the status message.
		/// </summary>
		/// <returns>A string representation of the status message.</returns>
		public override string ToString()
		{
			return message;
		}
	}
}
