/*
 * Models the GetComplete element of an identity provider list, which carries a single URI as its
 * text content. Parsing takes the element's trimmed inner text, and ToXml writes the URI back as
 * one text node.
 */
#region Using directives

using System;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Class to represent the GetComplete element in SAML identity provider lists.
	/// </summary>
    public class GetComplete
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so the prefix does not matter.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.GETCOMPLETE) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}

        #region Protected Fields

		protected string uri;
        #endregion

        #region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public GetComplete()
		{
		}
		
		/// <summary>
		/// Constructor to serialize a GetComplete element.
		/// </summary>
		/// <param name="uri">URI.</param>
		public GetComplete(string uri)
		{
			// Stores the URI as given, without trimming, unlike the value read from XML.
			this.uri = uri;
		}
		
		/// <summary>
		/// Constructor to deserialize a GetComplete element.
		/// </summary>
		/// <param name="xmlElement">GetComplete element.</param>
		public GetComplete(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a GetComplete.");

			// InnerText joins all descendant text, so any markup inside the element is flattened
			// into the URI. Leading and trailing whitespace is then trimmed.
			uri = xmlElement.InnerText.Trim();
		}
		
        #endregion

        #region Public Properties

        /// <summary>
		/// Gets or sets the URI.
		/// </summary>
		/// <value>The URI.</value>
		public string URI
        {
			get {return uri;}
			set {uri = value;}
		}
		
        #endregion

        #region Public Methods

        /// <summary>
        /// Get the XML representation.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.GETCOMPLETE, SAMLIdentifiers.Protocol.NAMESPACE);
			// The URI goes in as a text node, so characters such as & and < are escaped on output
			// rather than read as markup.
			xmlElement.AppendChild(xmlDocument.CreateTextNode(uri));
			
			return xmlElement;
        }

		/// <summary>
		/// Get the string value.
		/// </summary>
		/// <returns>String value.</returns>
		public override string ToString()
		{
			// Returns the bare URI, not XML, unlike the query classes, whose ToString serializes
			// the element.
			return uri;
		}

        #endregion
    }
}
