/*
 * Models an authorization decision query, which is a subject query naming a resource, a list of
 * actions and optional evidence. Parsing lets the base class read the shared content, checks the
 * element name and namespace, reads the trimmed resource attribute, then collects every action
 * child and keeps the last evidence child. Serializing writes the base content, then the resource
 * when it is non-empty, the actions in list order and finally the evidence.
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
	/// Class to represent an SAML authorization decision query.
	/// </summary>
    public class AuthzDecisionQuery : SubjectQueryAbstractType
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so the prefix does not matter.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.AUTHZDECISIONQUERY) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}
		
        #region Protected Fields

		protected string resource;
        /// <summary>
        /// Starts as an empty list rather than null so actions can be added straight away. An empty
        /// list writes no action elements.
        /// </summary>
        protected IList<Assertions.Action> actions = new List<Assertions.Action>();
		protected Evidence evidence;
		
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public AuthzDecisionQuery()
        {
        }

        /// <summary>
        /// Constructor to deserialize an authorization decision query.
        /// </summary>
        /// <param name="xmlElement">Authorization decision query element.</param>
        public AuthzDecisionQuery(XmlElement xmlElement) : base(xmlElement)
        {
			// The base constructor has already parsed the element when this check runs.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an authorization decision query.");

			// The resource attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.RESOURCE))
				resource = xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.RESOURCE).Trim();
			
			// Actions accumulate in document order, duplicates included, while a repeated evidence
			// child replaces the earlier one.
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
                    XmlElement childElement = (XmlElement)node;

                    if (Assertions.Action.IsValid(childElement))
                        actions.Add(new Assertions.Action(childElement));
					else if (Assertions.Evidence.IsValid(childElement))
						evidence = new Evidence(childElement);
				}
			}
        }

        #endregion

        #region Public Properties

		/// <summary>
		/// Gets or sets the resource.
		/// </summary>
		public string Resource
		{
			get {return resource;}
			set {resource = value;}
		}

		/// <summary>
		/// Gets or sets the actions.
		/// </summary>
		public IList<Assertions.Action> Actions
		{
			get {return actions;}
			set {actions = value;}
		}

		/// <summary>
		/// Gets or sets the evidence.
		/// </summary>
		public Evidence Evidence
		{
			get {return evidence;}
			set {evidence = value;}
		}

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the XML representation of the authorization decision query.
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
        /// Get the XML representation of the authorization decision query using the specified document.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.AUTHZDECISIONQUERY, SAMLIdentifiers.Protocol.NAMESPACE);
			base.ToXml(xmlElement);
			
			// A null or empty resource is left out. An all-whitespace value read from XML trims to
			// empty and is therefore not written back.
			if (!String.IsNullOrEmpty(resource))
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.RESOURCE, resource);

			// Append the mandatory actions.
			foreach (Assertions.Action action in actions)
				xmlElement.AppendChild(action.ToXml(xmlDocument));
				
			// Append the evidence.
			if (evidence != null)
				xmlElement.AppendChild(evidence.ToXml(xmlDocument));

			return xmlElement;
        }
		
		/// <summary>
		/// Get the string value.
		/// </summary>
		/// <returns>String value.</returns>
		public override string ToString()
		{
			// Builds a new document on every call, so the string reflects the current property
			// values.
			return ToXml().OuterXml;
		}
        #endregion
    }
}
