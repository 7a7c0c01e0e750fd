/*
 * Turns an authentication query element into an object and back: the subject part is read and
 * written by SubjectQuery, and the optional AuthenticationMethod attribute by this class.
 */
using System.Xml;
using ComponentSpace.SAML.Assertions;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides an authentication query.
	/// </summary>
	public class AuthenticationQuery : SubjectQuery
	{
		private string authenticationMethod;

		/// <summary>
		/// Determine if the XML element is a valid authentication query.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>A boolean indicating if the XML element is a valid authentication query.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("AuthenticationQuery") &&
				   xmlElement.NamespaceURI.Equals(SAML.Saml1ProtocolNamespaceURI);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public AuthenticationQuery()
		{
		}

		/// <summary>
		/// Construct from a subject.
		/// </summary>
		/// <param name="subject">The subject.</param>
		public AuthenticationQuery(Subject subject)
			: base(subject)
		{
		}

		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown when the XML cannot be deserialized.</exception>
		public AuthenticationQuery(XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an authentication query.");

			if (xmlElement.HasAttribute("AuthenticationMethod"))
				authenticationMethod = xmlElement.GetAttribute("AuthenticationMethod").Trim();
		}

		/// <summary>
		/// Get or set the authentication method, or null for any.
		/// </summary>
		public string AuthenticationMethod
		{
			get {return authenticationMethod;}
			set {authenticationMethod = value;}
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>A XML element representing the object.</returns>
		public override XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAML.Saml1ProtocolPrefix, "AuthenticationQuery", SAML.Saml1ProtocolNamespaceURI);

			if (authenticationMethod != null)
				xmlElement.SetAttribute("AuthenticationMethod", authenticationMethod);

			XmlElement subjectElement = base.ToXml(xmlDocument);

			if (subjectElement != null)
				xmlElement.AppendChild(subjectElement);

			return xmlElement;
		}
	}
}
