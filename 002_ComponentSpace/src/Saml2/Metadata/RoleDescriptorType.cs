using ComponentSpace.Saml2.Utility;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata;

/// <summary>
/// The role descriptor type.
/// </summary>
public abstract class RoleDescriptorType
{
	/// <summary>
	/// Gets or sets the ID of the role descriptor.
	/// </summary>
	/// <value>
	/// The ID.
	/// </value>
	public string ID { get; set; }

	/// <summary>
	/// Gets or sets the valid util.
	/// </summary>
	/// <value>
	/// The valid until.
	/// </value>
	public DateTime? ValidUntil { get; set; }

	/// <summary>
	/// Gets the cache duration.
	/// </summary>
	/// <value>
	/// The cache duration.
	/// </value>
	public Duration? CacheDuration { get; set; }

	/// <summary>
	/// Gets the key descriptors.
	/// </summary>
	/// <value>
	/// The key descriptors.
	/// </value>
	public IList<KeyDescriptor> KeyDescriptors { get; set; } = [];

	/// <summary>
	/// Gets the organization.
	/// </summary>
	/// <value>
	/// The organization.
	/// </value>
	public Organization? Organization { get; set; }

	/// <summary>
	/// Gets the contact people.
	/// </summary>
	/// <value>
	/// The contact people.
	/// </value>
	public IList<ContactPerson> ContactPeople { get; set; } = [];

	/// <summary>
	/// Gets or sets the protocol support enumeration.
	/// </summary>
	/// <value>
	/// The protocol support enumeration.
	/// </value>
	public string ProtocolSupportEnumeration { get; set; }

	/// <summary>
	/// Gets or sets the error URL.
	/// </summary>
	/// <value>
	/// The error URL.
	/// </value>
	public string ErrorUrl { get; set; }

	/// <summary>
	/// Gets or sets the extensions.
	/// </summary>
	/// <value>
	/// The extensions.
	/// </value>
	public Extensions? Extensions { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="RoleDescriptorType"/> class.
	/// </summary>
	public RoleDescriptorType()
	{
		ID = RandomNumber.GenerateRandomID(32);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RoleDescriptorType"/> class.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public RoleDescriptorType(XmlElement xmlElement)
	{
		ID = xmlElement.GetStringAttribute("ID");

		// Get the attributes.
		ValidUntil = xmlElement.GetDateTimeAttribute("validUntil");

		var cacheDuration = xmlElement.GetStringAttribute("cacheDuration");

		if (!string.IsNullOrEmpty(cacheDuration))
			CacheDuration = new Duration(cacheDuration);

		ProtocolSupportEnumeration = xmlElement.GetStringAttribute("protocolSupportEnumeration");
		ErrorUrl = xmlElement.GetStringAttribute("errorURL");

		foreach (var childXmlElement in xmlElement.GetChildElements())
		{
			if (Metadata.Extensions.IsValid(childXmlElement))
				Extensions = new Extensions(childXmlElement);
			else if (KeyDescriptor.IsValid(childXmlElement))
				KeyDescriptors.Add(new KeyDescriptor(childXmlElement));
			else if (Metadata.Organization.IsValid(childXmlElement))
				Organization = new Organization(childXmlElement);
			else if (ContactPerson.IsValid(childXmlElement))
				ContactPeople.Add(new ContactPerson(childXmlElement));
		}
	}

	/// <summary>
	/// Converts to XML.
	/// </summary>
	/// <param name="xmlElement">The XML element.</param>
	public virtual void ToXml(XmlElement xmlElement)
	{
		xmlElement.SetStringAttribute("ID", ID);
		xmlElement.SetDateTimeAttribute("validUntil", ValidUntil);
		xmlElement.SetStringAttribute("cacheDuration", CacheDuration?.ToString());
		xmlElement.SetStringAttribute("protocolSupportEnumeration", ProtocolSupportEnumeration);
		xmlElement.SetStringAttribute("errorURL", ErrorUrl);

		xmlElement.AddChild(Extensions?.ToXml(xmlElement.OwnerDocument));

		foreach (var keyDescriptor in KeyDescriptors)
			xmlElement.AddChild(keyDescriptor.ToXml(xmlElement.OwnerDocument));

		xmlElement.AddChild(Organization?.ToXml(xmlElement.OwnerDocument));

		foreach (var contactPerson in ContactPeople)
			xmlElement.AddChild(contactPerson.ToXml(xmlElement.OwnerDocument));
	}
}
