/*
 * Models one identity provider entry in a list, made up of three optional attributes: provider ID,
 * name and location. Each attribute is read and trimmed only when present. ToXml writes only those
 * that are non-empty, so an entry with all three unset serializes as an empty element.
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
	/// Class to represent IDP entries in lists.
	/// </summary>
    public class IDPEntry
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so the prefix does not matter.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.IDPENTRY) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}

        #region Protected Fields

		/// <summary>
		/// Null means the attribute was absent. A present but blank attribute trims to an empty
		/// string.
		/// </summary>
		protected string providerID;
		protected string name;
		protected string location;
        #endregion

        #region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public IDPEntry()
		{
		}
		
		/// <summary>
		/// Constructor to deserialize an IDP entry.
		/// </summary>
		/// <param name="xmlElement">IDP entry element.</param>
		public IDPEntry(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an IDPEntry.");

			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.PROVIDERID))
				providerID = xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.PROVIDERID).Trim();
			
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.NAME))
				name = xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.NAME).Trim();
			
			// The location attribute name is written as a literal here and again in ToXml. Both
			// must stay the same, or a round trip loses the location.
			if (xmlElement.HasAttribute("Loc"))
				location = xmlElement.GetAttribute("Loc").Trim();
		}
		
        #endregion

        #region Public Properties

        /// <summary>
		/// Gets or sets the provider ID.
		/// </summary>
		/// <value>The Provider ID.</value>
		public string ProviderID
        {
			get {return providerID;}
			set {providerID = value;}
		}
		
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
        {
			get {return name;}
			set {name = value;}
		}
		
		/// <summary>
		/// Gets or sets the location.
		/// </summary>
		/// <value>The location.</value>
		public string Location
        {
			get {return location;}
			set {location = value;}
		}
		
        #endregion

        #region Public Methods

        /// <summary>
        /// Get the XML representation.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            // Has no child content; everything the entry carries goes into attributes on this
            // element.
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.IDPENTRY, SAMLIdentifiers.Protocol.NAMESPACE);

            // Null and empty are both skipped, so a blank attribute that was read in is dropped on
            // output. The same applies to name and location.
            if (!String.IsNullOrEmpty(providerID))
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.PROVIDERID, providerID);
			
			if (!String.IsNullOrEmpty(name))
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.NAME, name);
			
			if (!String.IsNullOrEmpty(location))
				xmlElement.SetAttribute("Loc", location);
			
			return xmlElement;
        }
        #endregion
    }
}
