/*
 * Wraps a single RespondWith value: the text of an element in SAML.Saml1ProtocolNamespaceURI named by
 * SAML.Saml1ProtocolRespondWithLocalName. Reading takes the element's whole inner text, trimmed,
 * and ToXml writes it back as one text node under the protocol prefix. RequestAbstract collects these
 * objects from request children and writes them before any signature.
 */
using System;
using System.Xml;

namespace ComponentSpace.SAML.Protocol
{
	/// <summary>
	/// Provides the respond with values.
	/// </summary>
	public class RespondWith
	{
		private string respondWithValue;

		/// <summary>
		/// Determine if the XML element is a valid respond with.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>A boolean indicating if the XML element is a valid respond with.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Matches on local name and namespace only, so the prefix is not checked.
			return xmlElement.LocalName.Equals(SAML.Saml1ProtocolRespondWithLocalName) &&
				   xmlElement.NamespaceURI.Equals(SAML.Saml1ProtocolNamespaceURI);
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public RespondWith()
		{
		}
		
		/// <summary>
		/// Construct from value.
		/// </summary>
		/// <param name="respondWithValue">The respond with value.</param>
		public RespondWith(string respondWithValue)
		{
			this.respondWithValue = respondWithValue;
		}

		/// <summary>
		/// Construct from XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown when the XML cannot be deserialized.</exception>
		public RespondWith(XmlElement xmlElement)
		{
			// A wrong element throws SAMLSerializationException instead of producing an empty
			// value.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a respond with.");

			// InnerText joins the text of all descendants, and Trim drops the whitespace around
			// it. For example, "\n  x:Statement \n" is stored as "x:Statement".
			respondWithValue = xmlElement.InnerText.Trim();
		}
		
		/// <summary>
		/// Get or set the respond with value.
		/// </summary>
		public string Value
		{
			get {return respondWithValue;}
			set {respondWithValue = value;}
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner XML document.</param>
		/// <returns>A XML element representing the object.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAML.Saml1ProtocolPrefix, SAML.Saml1ProtocolRespondWithLocalName, SAML.Saml1ProtocolNamespaceURI);
			// The value is written exactly as stored; it is not trimmed again.
			xmlElement.AppendChild(xmlDocument.CreateTextNode(respondWithValue));

			return xmlElement;
		}
	}
}
