/*
 * Extends SignedXml so that a signature reference to a Response resolves by its response ID
 * attribute without a DTD. GetIdElement builds an XPath query for a protocol-namespace Response
 * with that ID value anywhere in the document. It returns the match only when there is exactly one
 * and it is the document's root element. Every other case is traced and returns null, so SignedXml
 * gets no element to check.
 */
#pragma warning disable 1591

using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides a SAML v1.1 signed response.
	/// </summary>
	/// <remarks>
	/// This class is an overload of SignedXml to override the ID validation procedure.
	/// A DTD is not used for response messages since this would unnecessarily complicate
	/// parsing in most programming environments. A DTD defines ID attributes. With the
	/// pre-parsed DTD, validation using the GetIdElement and FindId methods below is
	/// straightforward. Since a DTD is not used, we need to override these methods to
	/// specify what constitutes an ID.
	/// </remarks>
	internal class SignedResponse : SignedXml
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public SignedResponse()
		{
		}
	
		/// <summary>
		/// Construct from an XML document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		public SignedResponse(XmlDocument xmlDocument) : base(xmlDocument)
		{
		}

		/// <summary>
		/// Construct from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SignedResponse(XmlElement xmlElement) : base(xmlElement)
		{
		}

		/// <summary>
		/// Get the refererence element with the ID.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="idValue">The ID value.</param>
		/// <returns>The element.</returns>
		public override XmlElement GetIdElement(XmlDocument document, string idValue)
		{
			// This method is overridden to specify what constitutes an ID.
			// The base method uses the DTD to determine ID values. Since we aren't
			// using a DTD, the code for the base method would always fail.
			// We want to ensure that the document element has the specified ID value.
			// It is highly unlikely that the signature would indicate that an element
			// other than the signed document element is signed, but we'll cater for
			// it anyway by allowing try to find the element in the document.

			if (document == null)
				return null;

			// An ID containing a quote would alter the XPath expression.
			if (idValue != null && idValue.IndexOf('\'') >= 0)
			{
				// A rejected ID is traced and returns null rather than throwing, as every other
				// failed lookup in this method does.
				Diagnostics.Trace(String.Format("The message ID {0} is not a valid ID", idValue));
				return null;
			}

			StringBuilder nsBuilder = new StringBuilder();

			// With idValue r42, the expression matches any element whose local name and namespace
			// are those of a Response and whose SAML.Saml1ProtocolResponseIDAttribute attribute
			// equals 'r42'. A null idValue is formatted as an empty string, so it matches only an
			// empty attribute.
			nsBuilder.AppendFormat("//*[local-name(.) = '{0}' and namespace-uri(.) = '{1}' and @{2}='{3}']",
								   SAML.Saml1ProtocolResponseLocalName, SAML.Saml1ProtocolNamespaceURI, SAML.Saml1ProtocolResponseIDAttribute, idValue);

			string xpath = nsBuilder.ToString();

			// No namespace manager is needed, because names and namespaces are compared as strings
			// and no prefixes are used.
			XmlNodeList idNodes = document.SelectNodes(xpath);

			// Make sure we find an element to validate before we access it.
			if (idNodes == null || idNodes.Count == 0)
			{
				Diagnostics.Trace(String.Format("No XML element was found with a message ID of {0} in the document {1}", idValue, document.OuterXml));
				return null;
			}

			// A duplicated ID is refused rather than one copy being picked.
			if (idNodes.Count > 1)
			{
				Diagnostics.Trace(String.Format("Multiple XML elements were found with a message ID of {0} in the document {1}", idValue, document.OuterXml));
				return null;
			}

			// The cast holds because the * step selects only elements.
			XmlElement idElement = (XmlElement)idNodes[0];

			// Only the root element qualifies. A single matching Response nested inside another
			// element, for example inside a wrapper, is rejected.
			if (idElement.ParentNode != document)
			{
				Diagnostics.Trace(String.Format("The XML element with a message ID of {0} is not the parent element in the document {1}", idValue, document.OuterXml));
				return null;
			}

			// SignedXml uses the root element as the referenced content for the digest.
			return idElement;
		}
	}
}
#pragma warning restore 1591
