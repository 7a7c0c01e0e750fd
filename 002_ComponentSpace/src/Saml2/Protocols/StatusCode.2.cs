using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Supports a status code.
	/// </summary>
	public class StatusCode
	{
		string code;
		StatusCode subordinateStatusCode;

		/// <summary>
		/// Checks whether the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is valid; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("StatusCode") &&
				xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusCode"/> class.
		/// </summary>
		public StatusCode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusCode"/> class.
		/// </summary>
		/// <param name="code">The code.</param>
		public StatusCode(string code)
		{
			this.code = code;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="StatusCode"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public StatusCode(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not a StatusCode.");
			}

			if (xmlElement.HasAttribute("Value"))
			{
				code = xmlElement.GetAttribute("Value").Trim();
			}

			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
					XmlElement childElement = (XmlElement) node;

					if (IsValid(childElement))
					{
						subordinateStatusCode = new StatusCode(childElement);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the code.
		/// </summary>
		public string Code
		{
			get { return code; }
			set { code = value; }
		}

		/// <summary>
		/// Gets or sets the subordinate status code.
		/// </summary>
		public StatusCode SubordinateStatusCode
		{
			get { return subordinateStatusCode; }
			set { subordinateStatusCode = value; }
		}

		/// <summary>
		/// Returns the status code as an XML element.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element will be added.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(
				"samlp", "StatusCode", "urn:oasis:names:tc:SAML:2.0:protocol");

			if (!string.IsNullOrEmpty(code))
			{
				xmlElement.SetAttribute("Value", code);
			}

			if (subordinateStatusCode != null)
			{
				xmlElement.AppendChild(subordinateStatusCode.ToXml(xmlDocument));
			}

			return xmlElement;
		}

		/// <summary>
		/// Returns a string representation of the status code.
		/// </summary>
		/// <returns>A string representation of the status code.</returns>
		public override string ToString()
		{
			return code;
		}
	}
}
