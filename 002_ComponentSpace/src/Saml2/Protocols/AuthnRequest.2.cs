/*
 * Models an authentication request and reads and writes its optional attributes and child
 * elements. The element constructor lets the base request class parse the shared content, checks
 * the element name and namespace, then reads each attribute only when it is present and picks out
 * the subject, name ID policy, conditions, requested context and scoping children by type. ToXml
 * writes the base content first, then the attributes, then the children in a fixed order, whatever
 * order they were read in. The two integer indexes use -1 to mean unset, and both boolean flags
 * default to false.
 */
#region Using directives

using System;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;

#endregion

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// Class to represent an SAML authenticate request.
	/// </summary>
    public class AuthnRequest : RequestAbstractType
    {
		/// <summary>
		/// Matches on local name and namespace URI only, so any prefix bound to the protocol
		/// namespace is accepted.
		/// </summary>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals(SAMLIdentifiers.ElementNames.AUTHNREQUEST) &&
				   xmlElement.NamespaceURI.Equals(SAMLIdentifiers.Protocol.NAMESPACE);
		}
		
        #region Protected Fields

		/// <summary>
		/// Both flags stay false unless they are set or read from XML. ToXml always writes them, so
		/// a request read without these attributes gains them as false on output.
		/// </summary>
		protected bool forceAuthn;
		protected bool isPassive;
		protected string protocolBinding;
		/// <summary>
		/// -1 marks the index as unset. A value read from XML must parse as an int or the
		/// constructor throws. A parsed negative value such as "-3" is stored as -3 but is then
		/// skipped by ToXml, because only values of zero or more are written.
		/// </summary>
		protected int assertionConsumerServiceIndex = -1;
		protected string assertionConsumerServiceURL;
		/// <summary>
		/// Uses the same -1 unset marker and the same parse and write rules as the assertion
		/// consumer service index.
		/// </summary>
		protected int attributeConsumingServiceIndex = -1;
		protected string providerName;

		protected Subject subject;
		protected NameIDPolicy nameIDPolicy;
		protected Conditions conditions;
		protected RequestedAuthnContext requestedAuthnContext;
		protected Scoping scoping;
		
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public AuthnRequest()
        {
        }

        /// <summary>
        /// Constructor to deserialize an authentication request.
        /// </summary>
        /// <param name="xmlElement">Authentication request element.</param>
        public AuthnRequest(XmlElement xmlElement) : base(xmlElement)
        {
			// The base constructor runs before this check, so the element has already been read by
			// the base class when a mismatch throws.
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an authentication request.");

			// The forceAuthn attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.FORCEAUTHN))
				forceAuthn = SAML.ToBoolean(xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.FORCEAUTHN).Trim());

			// The isPassive attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.ISPASSIVE))
				isPassive = SAML.ToBoolean(xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.ISPASSIVE).Trim());

			// The protocolBinding attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.PROTOCOLBINDING))
				protocolBinding = xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.PROTOCOLBINDING).Trim();

			// The assertionConsumerServiceIndex attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.ASSERTIONCONSUMERSERVICEINDEX))
				if (!int.TryParse(xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.ASSERTIONCONSUMERSERVICEINDEX).Trim(), out assertionConsumerServiceIndex))
					throw new SAMLSerializationException("An integer value was expected.");

			// The assertionConsumerServiceUrl attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.ASSERTIONCONSUMERSERVICEURL))
				assertionConsumerServiceURL = xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.ASSERTIONCONSUMERSERVICEURL).Trim();

			// The attributeConsumingServiceIndex attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.ATTRIBUTECONSUMINGSERVICEINDEX))
				if (!int.TryParse(xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.ATTRIBUTECONSUMINGSERVICEINDEX).Trim(), out attributeConsumingServiceIndex))
					throw new SAMLSerializationException("An integer value was expected.");

			// The providerName attribute is optional.
			if (xmlElement.HasAttribute(SAMLIdentifiers.AttributeNames.PROVIDERNAME))
				providerName = xmlElement.GetAttribute(SAMLIdentifiers.AttributeNames.PROVIDERNAME).Trim();

			// Each child element is tested against the recognised types in turn, and the first
			// match wins. A later child of the same type overwrites an earlier one, and
			// unrecognised children are ignored here.
			foreach (XmlNode node in xmlElement.ChildNodes)
			{
				if (node is XmlElement)
				{
                    XmlElement childElement = (XmlElement)node;

                    if (Assertions.Subject.IsValid(childElement))
                        subject = new Assertions.Subject(childElement);
					else if (NameIDPolicy.IsValid(childElement))
						nameIDPolicy = new NameIDPolicy(childElement);
					else if (Assertions.Conditions.IsValid(childElement))
						conditions = new Assertions.Conditions(childElement);
					else if (RequestedAuthnContext.IsValid(childElement))
						requestedAuthnContext = new RequestedAuthnContext(childElement);
					else if (Scoping.IsValid(childElement))
						scoping = new Scoping(childElement);
				}
			}
        }

        #endregion

        #region Public Properties

		/// <summary>
		/// Gets or sets the forced authentication indicator.
		/// </summary>
		public bool ForceAuthn
		{
			get {return forceAuthn;}
			set {forceAuthn = value;}
		}
		
		/// <summary>
		/// Gets or sets the passive indicator.
		/// </summary>
		public bool IsPassive
		{
			get {return isPassive;}
			set {isPassive = value;}
		}
		
		/// <summary>
		/// Gets or sets the protocol binding.
		/// </summary>
		public string ProtocolBinding
		{
			get {return protocolBinding;}
			set {protocolBinding = value;}
		}

		/// <summary>
		/// Gets or sets the assertion consumer service index.
		/// </summary>
		public int AssertionConsumerServiceIndex
		{
			// Setting -1, or any negative value, leaves the attribute out of the XML.
			get {return assertionConsumerServiceIndex;}
			set {assertionConsumerServiceIndex = value;}
		}
		
		/// <summary>
		/// Gets or sets the assertion consumer service URL.
		/// </summary>
		public string AssertionConsumerServiceURL
		{
			get {return assertionConsumerServiceURL;}
			set {assertionConsumerServiceURL = value;}
		}
		
		/// <summary>
		/// Gets or sets the attribute consuming service index.
		/// </summary>
		public int AttributeConsumingServiceIndex
		{
			// Setting -1, or any negative value, leaves the attribute out of the XML.
			get {return attributeConsumingServiceIndex;}
			set {attributeConsumingServiceIndex = value;}
		}

		/// <summary>
		/// Gets or sets the provider name.
		/// </summary>
		public string ProviderName
		{
			get {return providerName;}
			set {providerName = value;}
		}

		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		public Subject Subject
		{
			get {return subject;}
			set {subject = value;}
		}

		/// <summary>
		/// Gets or sets the name ID policy.
		/// </summary>
		public NameIDPolicy NameIDPolicy
		{
			get {return nameIDPolicy;}
			set {nameIDPolicy = value;}
		}
		
		/// <summary>
		/// Gets or sets the conditions.
		/// </summary>
		public Conditions Conditions
		{
			get {return conditions;}
			set {conditions = value;}
		}
		
		/// <summary>
		/// Gets or sets the authentication context.
		/// </summary>
		public RequestedAuthnContext RequestedAuthnContext
		{
			get {return requestedAuthnContext;}
			set {requestedAuthnContext = value;}
		}

		/// <summary>
		/// Gets or sets the scoping.
		/// </summary>
		public Scoping Scoping
		{
			get {return scoping;}
			set {scoping = value;}
		}
        #endregion

        #region Public Methods

		/// <summary>
        /// Get the XML representation of the authentication request.
		/// </summary>
        public XmlElement ToXml()
        {
            // A new document is created for each call, and the request element becomes its
            // document element.
            XmlDocument xmlDocument = Utility
                .Xml
                .CreateDocument();

            XmlElement xmlElement = ToXml(xmlDocument);

            xmlDocument.AppendChild(xmlElement);

            return xmlElement;
        }

        /// <summary>
        /// Get the XML representation of the authentication request using the specified document.
        /// </summary>
        /// <param name="xmlDocument">XmlDocument to use.</param>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAMLIdentifiers.ElementPrefix.SAMLPROTOCOL, SAMLIdentifiers.ElementNames.AUTHNREQUEST, SAMLIdentifiers.Protocol.NAMESPACE);
			// The base content is added first, so whatever the base class writes comes before the
			// attributes and children below.
			base.ToXml(xmlElement);

			// The two flags are written on every call, even when false, unlike the other
			// attributes, which are written only when they are set.
			xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.FORCEAUTHN, forceAuthn ? SAMLIdentifiers.BooleanValues.TRUE : SAMLIdentifiers.BooleanValues.FALSE);
			xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.ISPASSIVE, isPassive ? SAMLIdentifiers.BooleanValues.TRUE : SAMLIdentifiers.BooleanValues.FALSE);
			
			// Null and empty strings are treated the same and produce no attribute. The same holds
			// for the other string attributes below.
			if (!String.IsNullOrEmpty(protocolBinding))
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.PROTOCOLBINDING, protocolBinding);

			// Zero is a valid index and is written. Only negative values are left out, so 0 writes
			// "0" and the default -1 writes nothing.
			if (assertionConsumerServiceIndex >= 0)
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.ASSERTIONCONSUMERSERVICEINDEX, assertionConsumerServiceIndex.ToString());
				
			if (!String.IsNullOrEmpty(assertionConsumerServiceURL))
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.ASSERTIONCONSUMERSERVICEURL, assertionConsumerServiceURL);
				
			if (attributeConsumingServiceIndex >= 0)
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.ATTRIBUTECONSUMINGSERVICEINDEX, attributeConsumingServiceIndex.ToString());
				
			if (!String.IsNullOrEmpty(providerName))
				xmlElement.SetAttribute(SAMLIdentifiers.AttributeNames.PROVIDERNAME, providerName);
		
			// Append the subject if specified.
			if (subject != null)
				xmlElement.AppendChild(subject.ToXml(xmlDocument));
		
			// Append the name ID policy.
			if (nameIDPolicy != null)
				xmlElement.AppendChild(nameIDPolicy.ToXml(xmlDocument));

			// Append the conditions if specified.
			if (conditions != null)
				xmlElement.AppendChild(conditions.ToXml(xmlDocument));

			// Append the authn context.
            if (requestedAuthnContext != null)
				xmlElement.AppendChild(requestedAuthnContext.ToXml(xmlDocument));

			// Append the scoping if specified.
			if (scoping != null)
				xmlElement.AppendChild(scoping.ToXml(xmlDocument));

            return xmlElement;
        }
		
		/// <summary>
		/// Get the string value.
		/// </summary>
		/// <returns>String value.</returns>
		public override string ToString()
		{
			// Re-serializes into a new document on every call, so the output reflects the current
			// property values.
			return ToXml().OuterXml;
		}
        #endregion
    }
}
