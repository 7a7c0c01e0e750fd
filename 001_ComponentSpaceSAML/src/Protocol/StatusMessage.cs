/*
 * Holds the text of a SAML 1.0 StatusMessage element, reading it from XML and writing it back as a
 * single text value.
 */
using System.Xml;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Class representing a SAML request/response status message.
	/// </summary>
	public class StatusMessage
	{
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("StatusMessage") &&
				   xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
		}

		private string message;

		public StatusMessage()
		{
		}

		public StatusMessage(string message)
		{
			this.message = message;
		}

		public StatusMessage(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a status message.");

			// InnerText joins the text of all descendants, flattening any nested markup, then the
			// ends are trimmed.
			this.message = xmlElement.InnerText.Trim();
		}

		public string Message
		{
			get { return message; }
			set { message = value; }
		}

		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("samlp", "StatusMessage", "urn:oasis:names:tc:SAML:1.0:protocol");
			// A text node is used so that characters such as < are escaped on output.
			xmlElement.AppendChild(xmlDocument.CreateTextNode(message));
			return xmlElement;
		}

		public override string ToString()
		{
			return message;
		}
	}
}
