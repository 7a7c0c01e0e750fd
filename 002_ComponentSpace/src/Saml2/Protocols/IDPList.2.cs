/*
 * Models an identity provider list, which is a sequence of entries plus an optional GetComplete
 * element. Parsing walks the child elements, adding an entry for each entry element and keeping
 * the last GetComplete it finds. ToXml writes all entries in list order and then the GetComplete,
 * whatever order they had in the source.
 */
#region Using directives

using System;
using System.Collections.Generic;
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
	/// Class to represent identity provider lists in requests.
	/// </summary>
    public class IDPList
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so the prefix does not matter.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.IDPLIST) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}

        #region Protected Fields

        /// <summary>
        /// Starts as an empty list so entries can be added directly. The setter may replace it with
        /// null, which ToXml treats as having no entries.
        /// </summary>
        protected IList<IDPEntry> idpEntries = new List<IDPEntry>();
		protected GetComplete getComplete;
        
        #endregion

        #region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public IDPList()
		{
		}
		
		/// <summary>
		/// Constructor to deserialize an IDP list.
		/// </summary>
		/// <param name="xmlElement">IDP list element.</param>
		public IDPList(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an IDPList.");
			
			// Children that are neither entries nor GetComplete are ignored. Entries keep their
			// document order, duplicates included.
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
                    XmlElement childElement = (XmlElement)node;

                    if (IDPEntry.IsValid(childElement))
                    {
                        idpEntries.Add(new IDPEntry(childElement));
                    }
                    else if (GetComplete.IsValid(childElement))
                    {
                        // A second GetComplete element replaces the first, so only the last one is
                        // kept.
                        getComplete = new GetComplete(childElement);
                    }
				}
			}
		}
		
        #endregion

        #region Public Properties

        /// <summary>
		/// Gets or sets the IDP entries.
		/// </summary>
		/// <value>The IDP entries.</value>
		public IList<IDPEntry> IDPEntries
        {
			get {return idpEntries;}
			set {idpEntries = value;}
		}
	
        /// <summary>
		/// Gets or sets the get complete element.
		/// </summary>
		/// <value>The get complete element.</value>
		public GetComplete GetComplete
        {
			get {return getComplete;}
			set {getComplete = value;}
		}
		
        #endregion

        #region Public Methods

        /// <summary>
        /// Get the XML representation of the identity provider list.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.IDPLIST, SAMLIdentifiers.Protocol.NAMESPACE);

			// Append the IDP entries.
			if (idpEntries != null)
			{
				// Entries are always written before GetComplete, so a GetComplete that came first
				// in the source moves to the end.
				foreach (IDPEntry idpEntry in idpEntries)
					xmlElement.AppendChild(idpEntry.ToXml(xmlDocument));
			}
			
			// Append the get complete element.
			if (getComplete != null)
				xmlElement.AppendChild(getComplete.ToXml(xmlDocument));

			return xmlElement;
        }

        #endregion
    }
}
