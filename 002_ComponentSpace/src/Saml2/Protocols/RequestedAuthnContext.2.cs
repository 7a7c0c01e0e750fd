using System.Xml;
using System.Collections;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Assertions;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The RequestedAuthnContext element specifies the authentication context requirements of authentication statements returned
	/// in response to a request or query.
	/// </summary>
	public class RequestedAuthnContext
	{
		#region IsValid method

		/// <summary>
		/// Determines whether the given XML element is a valid requested authentication context.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if the given XML element is a valid requested authentication context. Otherwise, false.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("RequestedAuthnContext") && xmlElement.NamespaceURI.Equals(XmlNames.SAMLProtocolNamespaceUri);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create a requested authentication context.
		/// </summary>
		public RequestedAuthnContext()
		{
		}

		/// <summary>
		/// Create a requested authentication context from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public RequestedAuthnContext(XmlElement xmlElement)
		{
			if(xmlElement.HasAttribute("Comparison"))
				this.comparison = xmlElement.GetAttribute("Comparison").Trim();

			foreach(XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if(xmlNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)xmlNode;

					if(AuthnContextClassRef.IsValid(childElement))
						authnContexts.Add(new AuthnContextClassRef(childElement));
					else if(AuthnContextDeclRef.IsValid(childElement))
						authnContexts.Add(new AuthnContextDeclRef(childElement));
				}
			}
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Get or set the comparison.
		/// </summary>
		public string Comparison
		{
			get{return comparison;}
			set{comparison = value;}
		}
		private string comparison;
		
		/// <summary>
		/// Get or set the authenticaton contexts.
		/// </summary>
		public IList AuthenticationContexts
		{
			get{return authnContexts;}
			set{authnContexts = value;}
		}
		private IList authnContexts = new ArrayList();

		#endregion

		#region Public methods

		/// <summary>
		/// Serialize the requested authentication context to XML using the given XML document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)

		{
			XmlElement xmlElement = xmlDocument.CreateElement(XmlNames.SAMLProtocolNamespacePrefix, "RequestedAuthnContext", XmlNames.SAMLProtocolNamespaceUri);

			// Include the Comparison attribute.
			if(!string.IsNullOrEmpty(comparison))
				xmlElement.SetAttribute("Comparison", comparison);

			// Include the authentication contexts.
			foreach(object obj in authnContexts)
			{
				if(obj is AuthnContextClassRef)
					xmlElement.AppendChild(((AuthnContextClassRef)obj).ToXml(xmlDocument));
				else if(obj is AuthnContextDeclRef)
					xmlElement.AppendChild(((AuthnContextDeclRef)obj).ToXml(xmlDocument));
			}

			return xmlElement;
		}

		#endregion
	}
}
