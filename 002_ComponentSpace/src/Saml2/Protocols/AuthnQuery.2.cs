/*
 * Models an authentication query, which is a subject query with an optional session index and an
 * optional requested authentication context. Parsing lets the base class read the shared content
 * first, then checks the element name and namespace, reads the trimmed session index attribute and
 * picks out the requested context child. Serializing mirrors this, leaving out the session index
 * when it is null or empty and the context when it is null.
 */
#region Using directives

using System;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Class to represent an SAML authentication query.
	/// </summary>
    public class AuthnQuery : SubjectQueryAbstractType
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so the element's prefix does not matter.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.AUTHNQUERY) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}

        #region Protected Fields

		protected string sessionIndex;
		protected RequestedAuthnContext requestedAuthnContext;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public AuthnQuery()
        {
        }

        /// <summary>
        /// Constructor to deserialize an authentication query.
        /// </summary>
        /// <param name="xmlElement">Authentication query element.</param>
        public AuthnQuery(XmlElement xmlElement) : base(xmlElement)
        {
			// The base constructor has already parsed the element by this point, so the name check
			// only rejects it afterwards.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an authentication query.");

			// The session index attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.SESSIONINDEX))
				sessionIndex = xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.SESSIONINDEX).Trim();

			// Only a requested-context child is recognised here. If several appear, each one
			// replaces the previous one, so the last one wins. Other children are left to the base
			// class or ignored.
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
                    XmlElement childElement = (XmlElement)node;

                    if (RequestedAuthnContext.IsValid(childElement))
                        requestedAuthnContext = new RequestedAuthnContext(childElement);
				}
			}
        }

        #endregion

        #region Public Properties

		/// <summary>
		/// Gets or sets the session index.
		/// </summary>
		public string SessionIndex
		{
			get {return sessionIndex;}
			set {sessionIndex = value;}
		}

		/// <summary>
		/// Gets or sets the requested authentication context.
		/// </summary>
		public RequestedAuthnContext RequestedAuthnContext
		{
			get {return requestedAuthnContext;}
			set {requestedAuthnContext = value;}
		}
        #endregion

        #region Public Methods

		/// <summary>
        /// Get the XML representation of the authentication query.
		/// </summary>
        public XmlElement ToXml()
        {
            // A new document is created for each call, and the query element becomes its document
            // element.
            XmlDocument xmlDocument = Utility
                .Xml
                .CreateDocument();

            XmlElement xmlElement = ToXml(xmlDocument);

            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Get the XML representation of the authentication query using the specified document.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.AUTHNQUERY, SAMLIdentifiers.Protocol.NAMESPACE);
			// Base content is written before the session index and context, so the base class's
			// children come first in the output.
			base.ToXml(xmlElement);

			// An empty value counts as absent. For example, SessionIndex="   " is read as "" after
			// trimming and is then not written back at all.
			if (!String.IsNullOrEmpty(sessionIndex))
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.SESSIONINDEX, sessionIndex);

			if (requestedAuthnContext != null)
				xmlElement.AppendChild(requestedAuthnContext.ToXml(xmlDocument));

            return xmlElement;
        }
		
		/// <summary>
		/// Get the string value.
		/// </summary>
		/// <returns>String value.</returns>
		public override string ToString()
		{
			// Builds a new document on every call, so the string always reflects the current
			// property values.
			return ToXml().OuterXml;
		}
        #endregion
    }
}
