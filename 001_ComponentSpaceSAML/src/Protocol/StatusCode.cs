/*
 * Reads and writes a SAML 1.0 StatusCode element, which holds one code in its Value attribute and
 * optionally one nested StatusCode, forming a chain that is parsed and written recursively.
 * Parsing strips the prefix from the code, and ToXml adds samlp: back when the code has no colon.
 */
using System.Xml;
using System.Text;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Class representing a SAML request/response status code.
    /// </summary>
	public class StatusCode
	{ 
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("StatusCode") &&
				   xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:1.0:protocol");
		}

		public class Codes
		{
			public const string Success = "Success";
			public const string VersionMismatch = "VersionMismatch";
			public const string Requester = "Requester";
			public const string Responder = "Responder";
			public const string RequestVersionTooHigh = "RequestVersionTooHigh";
			public const string RequestVersionTooLow = "RequestVersionTooLow";
			public const string RequestVersionDeprecated = "RequestVersionDeprecated";
			public const string TooManyResponses = "TooManyResponses";
			public const string RequestDenied = "RequestDenied";
			public const string ResourceNotRecognized = "ResourceNotRecognized";

			private Codes()
			{
			}
		}

		private const string defaultQualifiedCodePrefix = "samlp:";
		private static readonly int defaultQualifiedCodePrefixLength = defaultQualifiedCodePrefix.Length;
		private string code;
		private StatusCode subordinateStatusCode;

		public StatusCode()
		{
		}

		public StatusCode(string code)
		{
			this.code = code;
		}
		
		public StatusCode(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a status code.");

			if (xmlElement.HasAttribute("Value"))
			{
				// Extract the controlled code value for the unqualified code.
				this.code = xmlElement.GetAttribute("Value").Trim();
				// Cuts at the first colon only: " samlp:Requester " trims to "samlp:Requester" and
				// becomes "Requester", while "a:b:c" becomes "b:c". Without a Value attribute the
				// code stays null.
				int index = this.code.IndexOf(':');
				if (index >= 0)
					this.code = this.code.Substring(index + 1);
			}

			foreach (XmlNode xmlChildNode in xmlElement.ChildNodes)
			{
				XmlElement xmlChildElement = xmlChildNode as XmlElement;

				if (xmlChildElement == null)
					continue;

				// Each StatusCode child is parsed recursively; if several are present, the last
				// one replaces the others.
				if (IsValid(xmlChildElement))
					subordinateStatusCode = new StatusCode(xmlChildElement);
			}
		}

		public string Code
		{
			get { return code; }
			set { code = value; }
		}

		public StatusCode SubordinateStatusCode
		{
			get { return subordinateStatusCode; }
			set { subordinateStatusCode = value; }
		}

		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("samlp", "StatusCode", "urn:oasis:names:tc:SAML:1.0:protocol");

			// Qualify the code if it isn't qualified.
			string qualifiedCode = this.code;
			// Only a code with no colon gets the prefix: "Requester" is written as
			// "samlp:Requester", while "samlp:Requester" or "x:y" is written unchanged. The
			// literal samlp: matches the prefix given to the element created above. Code must be
			// set before ToXml is called, since IndexOf is called on it.
			if (qualifiedCode.IndexOf(":") == -1)
			{
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append(defaultQualifiedCodePrefix);
				stringBuilder.Append(this.code);
				qualifiedCode = stringBuilder.ToString();
			}

			xmlElement.SetAttribute("Value", qualifiedCode);

			if (subordinateStatusCode != null)
				xmlElement.AppendChild(subordinateStatusCode.ToXml(xmlDocument));

			return xmlElement;
		}
	}
}
