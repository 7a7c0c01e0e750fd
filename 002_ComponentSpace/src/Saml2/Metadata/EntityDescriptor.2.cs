/*
 * Models a single metadata entity and converts it between XML and objects. The XML constructor
 * checks the element, copies the trimmed attributes and reads the signature. It then sends each
 * child element to the role, affiliation, organization, contact or location type through a chain
 * of IsValid checks. Kinds that can repeat are collected in lists, and single ones are kept in
 * fields. ToXml mirrors this: it writes the attributes, then the children grouped by kind in a
 * fixed order, no matter in which order they were read. A round trip can therefore reorder
 * children that were interleaved.
 */
using System;
using System.Collections.Generic;
using ComponentSpace.SAML2.Exceptions;
using System.Xml;
using ComponentSpace.SAML2.XmlSecurity.Signature;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Encapsulates an entity descriptor.
	/// </summary>
	public class EntityDescriptor
	{
		/// <summary>
		/// Stays null when the entityID attribute is absent, and ToXml writes the attribute only
		/// when this field is set.
		/// </summary>
		EntityIDType entityID;
		string id;
		/// <summary>
		/// DateTime.MaxValue means no validUntil: ToXml skips the attribute while this value is
		/// held.
		/// </summary>
		DateTime validUntil = DateTime.MaxValue;
		Duration cacheDuration;
		XmlElement signature;
		Extensions extensions;
		/// <summary>
		/// Each repeatable kind has its own list, and every list starts empty rather than null. A
		/// parsed entity with no children of a kind therefore enumerates that kind as empty.
		/// </summary>
		IList<RoleDescriptor> roleDescriptors = new List<RoleDescriptor>();
		IList<IDPSSODescriptor> idpSSODescriptors = new List<IDPSSODescriptor>();
		IList<SPSSODescriptor> spSSODescriptors = new List<SPSSODescriptor>();
		IList<AuthnAuthorityDescriptor> authnAuthorityDescriptors = new List<AuthnAuthorityDescriptor>();
		IList<AttributeAuthorityDescriptor> attributeAuthorityDescriptors = new List<AttributeAuthorityDescriptor>();
		IList<PDPDescriptor> pdpDescriptors = new List<PDPDescriptor>();
		/// <summary>
		/// These hold a single value each, so a later element of the same kind replaces an earlier
		/// one during parsing.
		/// </summary>
		AffiliationDescriptor affiliationDescriptor;
		Organization organization;
		IList<ContactPerson> contactPeople = new List<ContactPerson>();
		IList<AdditionalMetadataLocation> additionalMetadataLocations = new List<AdditionalMetadataLocation>();
		
		/// <summary>
		/// Determines if an XML element corresponds to an entity descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element corresponds to an entity descriptor.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// The element is accepted only if both the local name and the metadata namespace match
			// exactly.
			return xmlElement.LocalName.Equals("EntityDescriptor") &&
				xmlElement.NamespaceURI.Equals(SAML.MetadataNamespaceURI);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EntityDescriptor()
		{
			Utility.License.Check();

			// Generates an ID only for entities built in code. Parsed entities keep whatever ID
			// attribute they had, or null.
			id = SAML.CreateID();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EntityDescriptor(XmlElement xmlElement)
		{
			Utility.License.Check();

			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an entity descriptor.");

			// The entity ID is trimmed before it is wrapped, so lookups that compare against its
			// URI see the value without surrounding whitespace.
			if (xmlElement.HasAttribute("entityID"))
				entityID = new EntityIDType(xmlElement.GetAttribute("entityID").Trim());

			if (xmlElement.HasAttribute("validUntil"))
				validUntil = SAML.ToDateTime(xmlElement.GetAttribute("validUntil").Trim());

			if (xmlElement.HasAttribute("cacheDuration"))
				cacheDuration = new Duration(xmlElement.GetAttribute("cacheDuration").Trim());
	  
			if (xmlElement.HasAttribute("ID"))
				id = xmlElement.GetAttribute("ID").Trim();

			// Read the signature.
			signature = XmlSignature.GetSignatureElement(xmlElement);

			// Read the other child XML elements.
			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				// Only element nodes are dispatched; text and comments are skipped.
				if (childNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)childNode;

					// Each child goes to the first branch whose IsValid accepts it. If two checks
					// could accept the same element, the earlier branch takes it, so reordering
					// this chain can change where an element lands. Children that match no branch,
					// such as the signature, are dropped silently.
					if (Metadata.Extensions.IsValid(childElement))
						extensions = new Extensions(childElement);
					else if (RoleDescriptor.IsValid(childElement))
						roleDescriptors.Add(new RoleDescriptor(childElement));
					else if (IDPSSODescriptor.IsValid(childElement))
						idpSSODescriptors.Add(new IDPSSODescriptor(childElement));
					else if (SPSSODescriptor.IsValid(childElement))
						spSSODescriptors.Add(new SPSSODescriptor(childElement));
					else if (AuthnAuthorityDescriptor.IsValid(childElement))
						authnAuthorityDescriptors.Add(new AuthnAuthorityDescriptor(childElement));
					else if (AttributeAuthorityDescriptor.IsValid(childElement))
						attributeAuthorityDescriptors.Add(new AttributeAuthorityDescriptor(childElement));
					else if (PDPDescriptor.IsValid(childElement))
						pdpDescriptors.Add(new PDPDescriptor(childElement));
					else if (Metadata.AffiliationDescriptor.IsValid(childElement))
						affiliationDescriptor = new AffiliationDescriptor(childElement);
					else if (Metadata.Organization.IsValid(childElement))
						organization = new Organization(childElement);
					else if (ContactPerson.IsValid(childElement))
						contactPeople.Add(new ContactPerson(childElement));
					else if (AdditionalMetadataLocation.IsValid(childElement))
						additionalMetadataLocations.Add(new AdditionalMetadataLocation(childElement));
				}
			}
		}

		/// <summary>
		/// Gets and sets the entity ID.
		/// </summary>
		public EntityIDType EntityID
		{
			get {return entityID;}
			set {entityID = value;}
		}

		/// <summary>
		/// Gets and sets the ID.
		/// </summary>
		public string ID
		{
			get {return id;}
			set {id = value;}
		}

		/// <summary>
		/// Gets and sets the valid until.
		/// </summary>
		public DateTime ValidUntil
		{
			get {return validUntil;}
			set {validUntil = value;}
		}

		/// <summary>
		/// Gets and sets the cache duration.
		/// </summary>
		public Duration CacheDuration
		{
			get {return cacheDuration;}
			set {cacheDuration = value;}
		}

		/// <summary>
		/// Gets and sets the signature.
		/// </summary>
		public XmlElement Signature
		{
			get {return signature;}
			set {signature = value;}
		}

		/// <summary>
		/// Gets and sets the extensions.
		/// </summary>
		public Extensions Extensions
		{
			get {return extensions;}
			set {extensions = value;}
		}

		/// <summary>
		/// Gets and sets the role descriptors.
		/// </summary>
		public IList<RoleDescriptor> RoleDescriptors
		{
			get {return roleDescriptors;}
			set {roleDescriptors = value;}
		}

		/// <summary>
		/// Gets and sets the IdP SSO descriptors.
		/// </summary>
		public IList<IDPSSODescriptor> IDPSSODescriptors
		{
			get {return idpSSODescriptors;}
			set {idpSSODescriptors = value;}
		}

		/// <summary>
		/// Gets and sets the SP SSO descriptors.
		/// </summary>
		public IList<SPSSODescriptor> SPSSODescriptors
		{
			get {return spSSODescriptors;}
			set {spSSODescriptors = value;}
		}

		/// <summary>
		/// Gets and sets the authn authority descriptors.
		/// </summary>
		public IList<AuthnAuthorityDescriptor> AuthnAuthorityDescriptors
		{
			get {return authnAuthorityDescriptors;}
			set {authnAuthorityDescriptors = value;}
		}

		/// <summary>
		/// Gets and sets the attribute authority descriptors.
		/// </summary>
		public IList<AttributeAuthorityDescriptor> AttributeAuthorityDescriptors
		{
			get {return attributeAuthorityDescriptors;}
			set {attributeAuthorityDescriptors = value;}
		}

		/// <summary>
		/// Gets and sets the PDP descriptors.
		/// </summary>
		public IList<PDPDescriptor> PDPDescriptors
		{
			get {return pdpDescriptors;}
			set {pdpDescriptors = value;}
		}

		/// <summary>
		/// Gets and sets the affiliation descriptor.
		/// </summary>
		public AffiliationDescriptor AffiliationDescriptor
		{
			get {return affiliationDescriptor;}
			set {affiliationDescriptor = value;}
		}

		/// <summary>
		/// Gets and sets the organization.
		/// </summary>
		public Organization Organization
		{
			get {return organization;}
			set {organization = value;}
		}

		/// <summary>
		/// Gets and sets the contact people.
		/// </summary>
		public IList<ContactPerson> ContactPeople
		{
			get {return contactPeople;}
			set {contactPeople = value;}
		}

		/// <summary>
		/// Gets and sets the additional metadata locations.
		/// </summary>
		public IList<AdditionalMetadataLocation> AdditionalMetadataLocations
		{
			get {return additionalMetadataLocations;}
			set {additionalMetadataLocations = value;}
		}

		/// <summary>
		/// Represent as XML.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			// Wraps the element in a new document of its own, so it is returned with an owner
			// document and a parent.
			XmlDocument xmlDocument = Xml.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Represent as XML.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			// Attributes are written in the order entityID, validUntil, cacheDuration, ID, then
			// children grouped by kind. For example, input children SP, IDP, SP parse into IDP
			// list [IDP] and SP list [SP, SP]. They are written back as IDP, SP, SP. The signature
			// is deep-copied into this document with ImportNode.
			XmlElement xmlElement = xmlDocument.CreateElement(
				SAML.MetadataNamespacePrefix, "EntityDescriptor", SAML.MetadataNamespaceURI);

			// Entity ID. Mandatory.
			if (entityID != null)
				xmlElement.SetAttribute("entityID", entityID.ToString());

			// Valid until. Optional.
			if (validUntil != DateTime.MaxValue)
				xmlElement.SetAttribute("validUntil", SAML.ToDateTimeString(validUntil));

			// Cache duration. Optional.
			if (cacheDuration != null)
				xmlElement.SetAttribute("cacheDuration", cacheDuration.ToString());

			// ID. Optional.
			if (!string.IsNullOrEmpty(id))
				xmlElement.SetAttribute("ID", id);

			// Signature. Optional.
			if (signature != null)
				xmlElement.AppendChild(xmlDocument.ImportNode(signature, true));

			// Extensions. Optional.
			if (extensions != null)
				xmlElement.AppendChild(extensions.ToXml(xmlDocument));

			// Child role descriptors. Optional, zero or more.
			foreach (RoleDescriptor roleDescriptor in roleDescriptors)
				xmlElement.AppendChild(roleDescriptor.ToXml(xmlDocument));

			// Child IdP SSO descriptors. Optional, zero or more.
			foreach (IDPSSODescriptor idpSSODescriptor in idpSSODescriptors)
				xmlElement.AppendChild(idpSSODescriptor.ToXml(xmlDocument));

			// Child SP SSO descriptors. Optional, zero or more.
			foreach (SPSSODescriptor spSSODescriptor in spSSODescriptors)
				xmlElement.AppendChild(spSSODescriptor.ToXml(xmlDocument));

			// Child authn authority descriptors. Optional, zero or more.
			foreach (AuthnAuthorityDescriptor authnAuthorityDescriptor in authnAuthorityDescriptors)
				xmlElement.AppendChild(authnAuthorityDescriptor.ToXml(xmlDocument));

			// Child attribute authority descriptors. Optional, zero or more.
			foreach (AttributeAuthorityDescriptor attributeAuthorityDescriptor in attributeAuthorityDescriptors)
				xmlElement.AppendChild(attributeAuthorityDescriptor.ToXml(xmlDocument));

			// Child PDP descriptors. Optional, zero or more.
			foreach (PDPDescriptor pdpDescriptor in pdpDescriptors)
				xmlElement.AppendChild(pdpDescriptor.ToXml(xmlDocument));

			// Affiliation descriptor. Optional.
			if (affiliationDescriptor != null)
				xmlElement.AppendChild(affiliationDescriptor.ToXml(xmlDocument));

			// Organization. Optional.
			if (organization != null)
				xmlElement.AppendChild(organization.ToXml(xmlDocument));

			// Child contact persons. Optional, zero or more.
			foreach (ContactPerson contactPerson in contactPeople)
				xmlElement.AppendChild(contactPerson.ToXml(xmlDocument));

			// Child additional metadata locations. Optional, zero or more.
			foreach (AdditionalMetadataLocation additionalMetadataLocation in additionalMetadataLocations)
				xmlElement.AppendChild(additionalMetadataLocation.ToXml(xmlDocument));

			// The element is returned unattached, and the caller must append it into the document
			// it passed in.
			return xmlElement;
		}
	}
}
