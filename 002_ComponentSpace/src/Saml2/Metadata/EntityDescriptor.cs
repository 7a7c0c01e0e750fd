using System;
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The metadata entity descriptor element.
	/// </summary>
	public class EntityDescriptor
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("EntityDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the entity ID.
		/// </summary>
		public EntityIDType EntityID { get; set; }

		/// <summary>
		/// Gets or sets (optional) the valid until value.
		/// </summary>
		public DateTime? ValidUntil { get; set; }

		/// <summary>
		/// Gets or sets (optional) the cache duration value.
		/// </summary>
		public Duration CacheDuration { get; set; }

		/// <summary>
		/// Gets or sets (optional) the ID.
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets (optional) the extensions.
		/// </summary>
		public Extensions Extensions { get; set; }

		/// <summary>
		/// Gets or sets (optional) the role descriptors.
		/// </summary>
		public IList<RoleDescriptor> RoleDescriptors { get; set; } = new List<RoleDescriptor>();

		/// <summary>
		/// Gets or sets (optional) the IdP SSO descriptors.
		/// </summary>
		public IList<IdpSsoDescriptor> IdpSsoDescriptors { get; set; } = new List<IdpSsoDescriptor>();

		/// <summary>
		/// Gets or sets (optional) the SP SSO descriptors.
		/// </summary>
		public IList<SpSsoDescriptor> SpSsoDescriptors { get; set; } = new List<SpSsoDescriptor>();

		/// <summary>
		/// Gets or sets (optional) the authn authority descriptors.
		/// </summary>
		public IList<AuthnAuthorityDescriptor> AuthnAuthorityDescriptors { get; set; } = new List<AuthnAuthorityDescriptor>();

		/// <summary>
		/// Gets or sets (optional) the attribute authority descriptors.
		/// </summary>
		public IList<AttributeAuthorityDescriptor> AttributeAuthorityDescriptors { get; set; } = new List<AttributeAuthorityDescriptor>();

		/// <summary>
		/// Gets or sets (optional) the pdp descriptors.
		/// </summary>
		public IList<PdpDescriptor> PdpDescriptors { get; set; } = new List<PdpDescriptor>();

		/// <summary>
		/// Gets or sets (optional) the affiliation descriptor.
		/// </summary>
		public AffiliationDescriptor AffiliationDescriptor { get; set; }

		/// <summary>
		/// Gets or sets (optional) the organization.
		/// </summary>
		public Organization Organization { get; set; }

		/// <summary>
		/// Gets or sets (optional) the contact people.
		/// </summary>
		public IList<ContactPerson> ContactPeople { get; set; } = new List<ContactPerson>();

		/// <summary>
		/// Gets or sets (optional) the additional metadata locations.
		/// </summary>
		public IList<AdditionalMetadataLocation> AdditionalMetadataLocations { get; set; } = new List<AdditionalMetadataLocation>();

		#endregion

		public EntityDescriptor()
		{
			License.Check();

			ID = RandomNumber.GenerateRandomID(32);
		}

		public EntityDescriptor(XmlElement xmlElement)
		{
			License.Check();

			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an entity descriptor.");
			}

			EntityID = new EntityIDType { Uri = xmlElement.GetStringAttribute("entityID") };
			ValidUntil = xmlElement.GetDateTimeAttribute("validUntil");

			string cacheDuration = xmlElement.GetStringAttribute("cacheDuration");

			if (!String.IsNullOrEmpty(cacheDuration))
			{
				CacheDuration = new Duration(cacheDuration);
			}

			ID = xmlElement.GetStringAttribute("ID");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (Extensions.IsValid(childXmlElement))
				{
					Extensions = new Extensions(childXmlElement);
				}
				else if (RoleDescriptor.IsValid(childXmlElement))
				{
					RoleDescriptors.Add(new RoleDescriptor(childXmlElement));
				}
				else if (IdpSsoDescriptor.IsValid(childXmlElement))
				{
					IdpSsoDescriptors.Add(new IdpSsoDescriptor(childXmlElement));
				}
				else if (SpSsoDescriptor.IsValid(childXmlElement))
				{
					SpSsoDescriptors.Add(new SpSsoDescriptor(childXmlElement));
				}
				else if (AuthnAuthorityDescriptor.IsValid(childXmlElement))
				{
					AuthnAuthorityDescriptors.Add(new AuthnAuthorityDescriptor(childXmlElement));
				}
				else if (AttributeAuthorityDescriptor.IsValid(childXmlElement))
				{
					AttributeAuthorityDescriptors.Add(new AttributeAuthorityDescriptor(childXmlElement));
				}
				else if (PdpDescriptor.IsValid(childXmlElement))
				{
					PdpDescriptors.Add(new PdpDescriptor(childXmlElement));
				}
				else if (AffiliationDescriptor.IsValid(childXmlElement))
				{
					AffiliationDescriptor = new AffiliationDescriptor(childXmlElement);
				}
				else if (Organization.IsValid(childXmlElement))
				{
					Organization = new Organization(childXmlElement);
				}
				else if (ContactPerson.IsValid(childXmlElement))
				{
					ContactPeople.Add(new ContactPerson(childXmlElement));
				}
				else if (AdditionalMetadataLocation.IsValid(childXmlElement))
				{
					AdditionalMetadataLocations.Add(new AdditionalMetadataLocation(childXmlElement));
				}
			}
		}

		/// <summary>
		/// Returns the <see cref="EntityDescriptor"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="EntityDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = XmlExtensions.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);

			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Returns the <see cref="EntityDescriptor"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="EntityDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "EntityDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

			xmlElement.SetStringAttribute("entityID", EntityID?.Uri);
			xmlElement.SetDateTimeAttribute("validUntil", ValidUntil);
			xmlElement.SetStringAttribute("cacheDuration", CacheDuration?.ToString());
			xmlElement.SetStringAttribute("ID", ID);

			xmlElement.AddChild(Extensions?.ToXml(xmlDocument));

			foreach (RoleDescriptor roleDescriptor in RoleDescriptors)
			{
				xmlElement.AddChild(roleDescriptor.ToXml(xmlDocument));
			}

			foreach (IdpSsoDescriptor idpSsoDescriptor in IdpSsoDescriptors)
			{
				xmlElement.AddChild(idpSsoDescriptor.ToXml(xmlDocument));
			}

			foreach (SpSsoDescriptor spSsoDescriptor in SpSsoDescriptors)
			{
				xmlElement.AddChild(spSsoDescriptor.ToXml(xmlDocument));
			}

			foreach (AuthnAuthorityDescriptor authnAuthorityDescriptor in AuthnAuthorityDescriptors)
			{
				xmlElement.AddChild(authnAuthorityDescriptor.ToXml(xmlDocument));
			}

			foreach (AttributeAuthorityDescriptor attributeAuthorityDescriptor in AttributeAuthorityDescriptors)
			{
				xmlElement.AddChild(attributeAuthorityDescriptor.ToXml(xmlDocument));
			}

			foreach (PdpDescriptor pdpDescriptor in PdpDescriptors)
			{
				xmlElement.AddChild(pdpDescriptor.ToXml(xmlDocument));
			}

			xmlElement.AddChild(AffiliationDescriptor?.ToXml(xmlDocument));
			xmlElement.AddChild(Organization?.ToXml(xmlDocument));

			foreach (ContactPerson contactPerson in ContactPeople)
			{
				xmlElement.AddChild(contactPerson.ToXml(xmlDocument));
			}

			foreach (AdditionalMetadataLocation additionalMetadataLocation in AdditionalMetadataLocations)
			{
				xmlElement.AddChild(additionalMetadataLocation.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
