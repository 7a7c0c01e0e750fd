/*
 * Holds the arbitrary content of a protocol extensions element as a node list and writes it back
 * out. The element constructor keeps the element's child nodes without interpreting them. ToXml
 * copies each node into the target document under a new extensions element.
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
	/// Class to represent protocol extensions.
	/// </summary>
    public class Extensions
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so the prefix does not matter.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.EXTENSIONS) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}

        #region Protected Fields

		/// <summary>
		/// Can hold any node type, including text, whitespace and comments, because every child
		/// node is kept, not just elements.
		/// </summary>
		protected XmlNodeList data;
        #endregion

        #region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public Extensions()
		{
		}
		
		/// <summary>
		/// Constructor to serialize extensions.
		/// </summary>
		/// <param name="data">Data contained within the extensions.</param>
		public Extensions(XmlNodeList data)
		{
			this.data = data;
		}
		
		/// <summary>
		/// Constructor to deserialize an extensions.
		/// </summary>
		/// <param name="xmlElement">Extensions element.</param>
		public Extensions(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an Extensions.");
				
			// This is the source element's own child node list, so it stays tied to that element
			// rather than being a separate copy.
			data = xmlElement.ChildNodes;
		}
		
        #endregion

        #region Public Properties

        /// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>The data.</value>
		public XmlNodeList Data
        {
			get {return data;}
			set {data = value;}
		}
		
        #endregion

        #region Public Methods
		
        /// <summary>
        /// Get the XML representation.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.EXTENSIONS, SAMLIdentifiers.Protocol.NAMESPACE);
			
			// A null list produces an empty extensions element.
			if (data != null)
			{
				foreach (XmlNode node in data)
				{
					// ImportNode with deep set to true copies each node and its descendants into
					// the target document, which lets nodes from another document be appended. The
					// source nodes stay where they are.
					xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(node, true));
				}
			}

			return xmlElement;
        }
        #endregion
    }
}
