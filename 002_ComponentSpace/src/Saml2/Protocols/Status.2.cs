using System.Xml;
using System.Text;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports status.
	/// </summary>
	public class Status
	{
		StatusCode statusCode;
		StatusMessage statusMessage;
		StatusDetail statusDetail;

		/// <summary>
		/// Checks whether the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Status") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Status"/> class.
		/// </summary>
		public Status()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Status"/> class.
		/// </summary>
		/// <param name="statusCode">The status code.</param>
		/// <param name="statusMessage">The status message.</param>
		public Status(string statusCode, string statusMessage)
		{
			this.statusCode = new StatusCode(statusCode);
			if (!string.IsNullOrEmpty(statusMessage))
			{
				this.statusMessage = new StatusMessage(statusMessage);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Status"/> class.
		/// </summary>
		/// <param name="statusCode">The status code.</param>
		/// <param name="subordinateStatusCode">The subordinate status code.</param>
		/// <param name="statusMessage">The status message.</param>
		public Status(string statusCode, string subordinateStatusCode, string statusMessage)
		{
			this.statusCode = new StatusCode(statusCode);
			if (!string.IsNullOrEmpty(subordinateStatusCode))
			{
				this.statusCode.SubordinateStatusCode = new StatusCode(subordinateStatusCode);
			}

			if (!string.IsNullOrEmpty(statusMessage))
			{
				this.statusMessage = new StatusMessage(statusMessage);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Status"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Status(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a Status.");
			}

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement) node;

					if (StatusCode.IsValid(childElement))
					{
						statusCode = new StatusCode(childElement);
					}
					else if (StatusMessage.IsValid(childElement))
					{
						statusMessage = new StatusMessage(childElement);
					}
					else if (StatusDetail.IsValid(childElement))
					{
						statusDetail = new StatusDetail(childElement);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the status code.
		/// </summary>
		public StatusCode StatusCode
		{
			get { return statusCode; }
			set { statusCode = value; }
		}

		/// <summary>
		/// Gets or sets the status message.
		/// </summary>
		public StatusMessage StatusMessage
		{
			get { return statusMessage; }
			set { statusMessage = value; }
		}

		/// <summary>
		/// Gets or sets the status detail.
		/// </summary>
		public StatusDetail StatusDetail
		{
			get { return statusDetail; }
			set { statusDetail = value; }
		}

		/// <summary>
		/// Returns the status as an XML element.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Xml.CreateDocument();

			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Returns the status as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element will be added.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				"samlp", "Status", "urn:oasis:names:tc:SAML:2.0:protocol");

			if (statusCode != null)
			{
				xmlElement.AppendChild(statusCode.ToXml(xmlDocument));
			}

			if (statusMessage != null)
			{
				xmlElement.AppendChild(statusMessage.ToXml(xmlDocument));
			}

			if (statusDetail != null)
			{
				xmlElement.AppendChild(statusDetail.ToXml(xmlDocument));
			}

			return xmlElement;
		}

		/// <summary>
		/// Returns a string representation of the status.
		/// </summary>
		/// <returns>A string representation of the status.</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (statusCode != null)
			{
				sb.Append(statusCode.ToString());
			}

			if (statusMessage != null)
			{
				sb.AppendFormat(": {0}", statusMessage.ToString());
			}

			return sb.ToString();
		}
	}
}
