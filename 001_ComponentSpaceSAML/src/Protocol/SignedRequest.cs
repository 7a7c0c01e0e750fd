/*
 * Extends SignedXml so that a signature reference such as #abc123 resolves to a Request element
 * without a DTD. GetIdElement searches the whole document with XPath for a protocol-namespace
 * Request whose ID attribute matches. It returns that element only when there is exactly one match
 * and the match is the document's root element. Any other outcome is traced and returns null, so
 * SignedXml gets no element to check. RequestSignature creates one of these objects for each
 * generate and verify call.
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
	/// Provides a SAML v1.1 signed request.
	/// </summary>
	/// <remarks>
	/// This class is an overload of SignedXml to override the ID validation
	/// procedure. A DTD is not used for request messages since this would
	/// unnecessarily complicate parsing in most programming environments.
	/// A DTD defines ID attributes. With the pre-parsed DTD, validation using
	/// the GetIdElement and FindId methods below is straightforward.
	/// Since a DTD is not used, we need to override these methods to specify what
	/// constitutes an ID.
	/// </remarks>
	internal class SignedRequest : SignedXml
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public SignedRequest()
		{
		}
	
		/// <summary>
		/// Construct from an XML document.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		public SignedRequest(XmlDocument xmlDocument) : base(xmlDocument)
		{
		}

		/// <summary>
		/// Construct from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public SignedRequest(XmlElement xmlElement) : base(xmlElement)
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
				// A rejected ID is traced and returns null rather than throwing, the same as every
				// other failed lookup in this method.
				Diagnostics.Trace(String.Format("The message ID {0} is not a valid ID", idValue));
				return null;
			}

			StringBuilder nsBuilder = new StringBuilder();

			// With idValue abc123, the expression matches any element whose local name and
			// namespace are those of a Request and whose SAML.Saml1ProtocolRequestIDAttribute
			// attribute equals 'abc123'. A null idValue passes the quote check and is formatted as
			// an empty string, so it matches only an empty attribute.
			nsBuilder.AppendFormat("//*[local-name(.) = '{0}' and namespace-uri(.) = '{1}' and @{2}='{3}']",
								   SAML.Saml1ProtocolRequestLocalName, SAML.Saml1ProtocolNamespaceURI, SAML.Saml1ProtocolRequestIDAttribute, idValue);

			string xpath = nsBuilder.ToString();

			// No namespace manager is needed, because the expression compares names and namespaces
			// as strings instead of using prefixes.
			XmlNodeList idNodes = document.SelectNodes(xpath);

			// Make sure we find an element to validate before we access it.
			if (idNodes == null || idNodes.Count == 0)
			{
				Diagnostics.Trace(String.Format("No XML element was found with a message ID of {0} in the document {1}", idValue, document.OuterXml));
				return null;
			}

			// A duplicated ID is refused rather than one copy being picked, so the lookup never
			// has to choose between two candidates.
			if (idNodes.Count > 1)
			{
				Diagnostics.Trace(String.Format("Multiple XML elements were found with a message ID of {0} in the document {1}", idValue, document.OuterXml));
				return null;
			}

			// The cast holds because the * step selects only elements.
			XmlElement idElement = (XmlElement)idNodes[0];

			// Only the root element qualifies. A Request with the right ID that is nested inside
			// another element is rejected, even when it is the only match.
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
