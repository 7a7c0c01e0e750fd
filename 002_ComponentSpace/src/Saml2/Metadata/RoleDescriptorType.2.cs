/*
 * Holds the attributes and child elements shared by every metadata role, and converts them between
 * objects and XML. The element constructor reads the attributes, trimmed, and sorts element
 * children into extensions, key descriptors, organization and contacts; the signature is found
 * separately. The parameterless constructor starts from defaults with a generated ID. The
 * properties expose each field directly, with no checks. ToXml writes back only values that differ
 * from their unset state and appends children in a fixed order, so an override that calls it first
 * gets its own elements after these.
 */
using System;
using System.Xml;
using System.Security.Cryptography.Xml;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Metadata
{
    /// <summary>
    /// Represents SAML entity role elements.
    /// </summary>
    public abstract class RoleDescriptorType
    {
        private string id;
        /// <summary>
        /// DateTime.MaxValue means no expiry: ToXml leaves out validUntil while the field holds
        /// this value, so an unset date, or a parsed maximum date, is written with no attribute.
        /// </summary>
        private DateTime validUntil = DateTime.MaxValue;
        private Duration cacheDuration;
        private string protocolSupportEnumeration;
        private string errorURL;
        private XmlElement signature;
        private Extensions extensions;
        /// <summary>
        /// Starts empty rather than null because ToXml always enumerates it, and a null list would
        /// make ToXml throw. The setter stores the caller's list itself, so later changes to that
        /// list show up here.
        /// </summary>
        private System.Collections.Generic.IList<KeyDescriptor> keyDescriptors = new System.Collections.Generic.List<KeyDescriptor>();
        private Organization organization;
        /// <summary>
        /// Follows the same rules as keyDescriptors: created empty, enumerated by ToXml, and
        /// replaced by reference through the setter.
        /// </summary>
        private System.Collections.Generic.IList<ContactPerson> contactPeople = new System.Collections.Generic.List<ContactPerson>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RoleDescriptorType"/> class.
        /// </summary>
        public RoleDescriptorType()
        {
            // Only the parameterless constructor supplies an ID. When parsing, id stays null if
            // the element has no ID attribute, and ToXml then writes none.
            id = SAML.CreateID();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoleDescriptorType"/> class.
        /// </summary>
        /// <param name="xmlElement">The role element.</param>
        public RoleDescriptorType(XmlElement xmlElement)
        {
            // ID.
            if (xmlElement.HasAttribute("ID"))
            {
                // Values are trimmed, so an attribute of only spaces becomes an empty string,
                // which ToXml treats as absent and leaves out. The same applies to
                // protocolSupportEnumeration and errorURL.
                this.id = xmlElement.GetAttribute("ID").Trim();
            }

            // ValidUntil.
            if (xmlElement.HasAttribute("validUntil"))
            {
                this.validUntil = SAML.ToDateTime(xmlElement.GetAttribute("validUntil").Trim());
            }

            // CacheDuration.
            if (xmlElement.HasAttribute("cacheDuration"))
            {
                // cacheDuration stays null when the attribute is missing, and ToXml uses that null
                // to skip the attribute.
                this.cacheDuration = new Duration(xmlElement.GetAttribute("cacheDuration").Trim());
            }

            // ProtocolSupportEnumeration.
            if (xmlElement.HasAttribute("protocolSupportEnumeration"))
            {
                this.protocolSupportEnumeration = xmlElement.GetAttribute("protocolSupportEnumeration").Trim();
            }

            // ErrorURL.
            if (xmlElement.HasAttribute("errorURL"))
            {
                this.errorURL = xmlElement.GetAttribute("errorURL").Trim();
            }

            // Signature.
            this.signature = ComponentSpace.SAML2.XmlSecurity.Signature.XmlSignature.GetSignatureElement(xmlElement);

            // Child elements.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                // Text, whitespace and comment nodes are skipped, so only element children are
                // classified.
                if (childNode is XmlElement)
                {
                    XmlElement childElement = (XmlElement)childNode;

                    // The first matching test wins, and elements that match none are ignored.
                    // Extensions and Organization keep only the last occurrence, because a later
                    // match overwrites the field. Key descriptors and contact people accumulate in
                    // document order; for example, two KeyDescriptor children give a list of two
                    // items.
                    if (Metadata.Extensions.IsValid(childElement))
                    {
                        this.extensions = new Extensions(childElement);
                    }
                    else if (KeyDescriptor.IsValid(childElement))
                    {
                        this.keyDescriptors.Add(new KeyDescriptor(childElement));
                    }
                    else if (Metadata.Organization.IsValid(childElement))
                    {
                        this.organization = new Organization(childElement);
                    }
                    else if (ContactPerson.IsValid(childElement))
                    {
                        this.contactPeople.Add(new ContactPerson(childElement));
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public string ID
        {
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Gets or sets the valid until.
        /// </summary>
        /// <value>The valid until.</value>
        public DateTime ValidUntil
        {
            get
            {
                return validUntil;
            }

            set
            {
                validUntil = value;
            }
        }

        /// <summary>
        /// Gets or sets the cache duration.
        /// </summary>
        /// <value>The cache duration.</value>
        public Duration CacheDuration
        {
            get
            {
                return cacheDuration;
            }

            set
            {
                cacheDuration = value;
            }
        }

        /// <summary>
        /// Gets or sets the protocol support enumeration.
        /// </summary>
        /// <value>The protocol support enumeration.</value>
        public string ProtocolSupportEnumeration
        {
            get
            {
                return protocolSupportEnumeration;
            }

            set
            {
                protocolSupportEnumeration = value;
            }
        }

        /// <summary>
        /// Gets or sets the error URL.
        /// </summary>
        /// <value>The error URL.</value>
        public string ErrorURL
        {
            get
            {
                return errorURL;
            }

            set
            {
                errorURL = value;
            }
        }

        /// <summary>
        /// Gets or sets the signature.
        /// </summary>
        /// <value>The signature.</value>
        public XmlElement Signature
        {
            get
            {
                return signature;
            }

            set
            {
                signature = value;
            }
        }

        /// <summary>
        /// Gets or sets the extensions.
        /// </summary>
        /// <value>The extensions.</value>
        public Extensions Extensions
        {
            get
            {
                return extensions;
            }

            set
            {
                extensions = value;
            }
        }

        /// <summary>
        /// Gets or sets the key descriptors.
        /// </summary>
        /// <value>The key descriptors.</value>
        public System.Collections.Generic.IList<KeyDescriptor> KeyDescriptors
        {
            get
            {
                return keyDescriptors;
            }

            set
            {
                keyDescriptors = value;
            }
        }

        /// <summary>
        /// Gets or sets the organization.
        /// </summary>
        /// <value>The organization.</value>
        public Organization Organization
        {
            get
            {
                return organization;
            }

            set
            {
                organization = value;
            }
        }

        /// <summary>
        /// Gets or sets the contact people.
        /// </summary>
        /// <value>The contact people.</value>
        public System.Collections.Generic.IList<ContactPerson> ContactPeople
        {
            get
            {
                return contactPeople;
            }

            set
            {
                contactPeople = value;
            }
        }

        /// <summary>
        /// Convert to XML.
        /// </summary>
        /// <param name="xmlElement">The xml element.</param>
        public virtual void ToXml(XmlElement xmlElement)
        {
            // ID attribute.
            if (!string.IsNullOrEmpty(id))
            {
                // Each attribute is written only when set, and SetAttribute replaces any value of
                // the same name already on the target element.
                xmlElement.SetAttribute("ID", id);
            }

            // ValidUntil attribute.
            if (validUntil != DateTime.MaxValue)
            {
                xmlElement.SetAttribute("validUntil", SAML.ToDateTimeString(validUntil));
            }

            // CacheDuration attribute.
            if (cacheDuration != null)
            {
                xmlElement.SetAttribute("cacheDuration", cacheDuration.ToString());
            }

            // ProtocolSupportEnumeration attribute.
            if (!string.IsNullOrEmpty(protocolSupportEnumeration))
            {
                xmlElement.SetAttribute("protocolSupportEnumeration", protocolSupportEnumeration);
            }

            // ErrorURL attribute.
            if (!string.IsNullOrEmpty(errorURL))
            {
                xmlElement.SetAttribute("errorURL", errorURL);
            }

            // Signature.
            if (signature != null)
            {
                // ImportNode makes a deep copy owned by the target document. Appending a node from
                // another document directly would throw, and this way the stored signature element
                // is left unchanged.
                xmlElement.AppendChild(xmlElement.OwnerDocument.ImportNode(signature, true));
            }

            // Extensions.
            if (extensions != null)
            {
                // Children are appended as Signature, Extensions, KeyDescriptor, Organization,
                // ContactPerson, the sequence the SAML metadata schema requires for role
                // descriptors. Reordering these blocks would produce metadata that fails schema
                // validation.
                xmlElement.AppendChild(extensions.ToXml(xmlElement.OwnerDocument));
            }

            // KeyDescriptor elements.
            foreach (KeyDescriptor keyDescriptor in keyDescriptors)
            {
                // Each child builds its element through the owner document, so the result can be
                // appended here without importing it.
                xmlElement.AppendChild(keyDescriptor.ToXml(xmlElement.OwnerDocument));
            }

            // Organization element.
            if (organization != null)
            {
                xmlElement.AppendChild(organization.ToXml(xmlElement.OwnerDocument));
            }

            // ContactPerson elements.
            foreach (ContactPerson contactPerson in contactPeople)
            {
                xmlElement.AppendChild(contactPerson.ToXml(xmlElement.OwnerDocument));
            }
        }
    }
}
