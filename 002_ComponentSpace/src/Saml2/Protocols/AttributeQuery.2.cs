/*
 * Models an attribute query, which is a subject query that also carries a list of requested
 * attributes. The element constructor lets the base class read the shared subject-query content,
 * then checks the element's name and namespace and collects every child attribute element.
 * Serializing works the other way: the base class fills the new element, then the attributes are
 * appended in list order. ToString serializes into a new document on every call.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Class to represent an SAML attribute query.
	/// </summary>
    public class AttributeQuery : SubjectQueryAbstractType
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so any prefix, or none, is accepted as
		/// long as the element is in the protocol namespace.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.ATTRIBUTEQUERY) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}
 
        #region Protected Fields

		protected IList<SAMLAttribute> attributes = new List<SAMLAttribute>();

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public AttributeQuery()
        {
        }

        /// <summary>
        /// Constructor to deserialize an attribute query.
        /// </summary>
        /// <param name="xmlElement">Attribute query element.</param>
        public AttributeQuery(XmlElement xmlElement) : base(xmlElement)
        {
			// The base constructor has already parsed the element when this check runs, so a wrong
			// element is rejected only after the base class has read it.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an attribute query.");

			// Children that are not attribute elements, such as content the base class handles or
			// whitespace text nodes, are skipped. Each matching child adds one entry, so
			// duplicates are all kept in document order.
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
                    XmlElement childElement = (XmlElement)node;

					if (SAMLAttribute.IsValid(childElement))
						attributes.Add(new SAMLAttribute(childElement));
				}
			}
        }

        #endregion

        #region Public Properties

		/// <summary>
		/// Gets or sets the collection of attributes.
		/// </summary>
		public IList<SAMLAttribute> Attributes
		{
			get {return attributes;}
			set {attributes = value;}
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the XML representation of the attribute query.
        /// </summary>
        public XmlElement ToXml()
        {
            // A new document is created for each call, so the returned element becomes its
            // document element and can be serialized on its own.
            XmlDocument xmlDocument = Utility
                .Xml
                .CreateDocument();

            XmlElement xmlElement = ToXml(xmlDocument);

            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Get the XML representation of the attribute query using the specified document.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.ATTRIBUTEQUERY, SAMLIdentifiers.Protocol.NAMESPACE);
			// The base content is written first, so the attribute elements always follow it in the
			// output.
			base.ToXml(xmlElement);

			// Append the attributes.
			foreach (SAMLAttribute attribute in attributes)
				xmlElement.AppendChild(attribute.ToXml(xmlDocument));

			return xmlElement;
        }

		/// <summary>
		/// Get the string value.
		/// </summary>
		/// <returns>String value.</returns>
		public override string ToString()
		{
			return ToXml().OuterXml;
		}

        #endregion
    }
}
