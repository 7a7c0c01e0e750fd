/*
 * Models an affiliation descriptor from metadata XML and writes it back as XML. The XML
 * constructor reads the attributes, keeps the signature element and picks out extensions, member
 * IDs and key descriptors from the children. ToXml rebuilds the element from the same fields, so a
 * parsed instance can be written out again. Unset values are marked by null, an empty string or
 * DateTime.MaxValue, and those attributes are left out of the output. The cache period is parsed
 * and formatted by the Duration class.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a simple mechanism for communicating meta-information about affiliation-based groupings of SAML entities.
	/// These relationships allow prescribed metadata to be used by members of a group identified by an affiliation owner
	/// without the pairwise sharing of said metadata between all of the members of the group.
	/// </summary>
	public class AffiliationDescriptor
	{
		/// <summary>
		/// Determines whether an XML element is a valid affiliation descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element is a valid affiliation descriptor; false otherwise.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Both the local name and the namespace must match, and the prefix is ignored, so
			// "md:AffiliationDescriptor" and an unprefixed element in the metadata namespace both
			// pass.
			return xmlElement.LocalName.Equals("AffiliationDescriptor") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata");
		}

		private string affiliationOwnerID;
		private string id;
		/// <summary>
		/// DateTime.MaxValue means "no expiry set", and ToXml writes validUntil only when the value
		/// differs from it.
		/// </summary>
		private DateTime validUntil = DateTime.MaxValue;
		/// <summary>
		/// Null means no cacheDuration attribute, and ToXml omits the attribute in that case.
		/// </summary>
		private Duration cacheDuration;
		private XmlElement signature;
		private Extensions extensions;
		private IList<EntityIDType> affiliateMembers = new List<EntityIDType>();
		private IList<KeyDescriptor> keyDescriptors = new List<KeyDescriptor>();

		/// <summary>
		/// Initializes a new instance of the <see cref="AffiliationDescriptor"/> class.
		/// </summary>
		public AffiliationDescriptor()
		{
			// Only a descriptor built from scratch gets a generated ID. The XML constructor leaves
			// id null when the ID attribute is absent.
			id = SAML.CreateID();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AffiliationDescriptor"/> class.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AffiliationDescriptor(XmlElement xmlElement)
		{
			// An element that fails IsValid is rejected before any field is read, so a partly
			// filled instance is never returned.
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an affiliation descriptor.");
			}

			if (xmlElement.HasAttribute("affiliationOwnerID"))
			{
				affiliationOwnerID = xmlElement.GetAttribute("affiliationOwnerID").Trim();
			}

			if (xmlElement.HasAttribute("ID"))
			{
				id = xmlElement.GetAttribute("ID").Trim();
			}

			if (xmlElement.HasAttribute("validUntil"))
			{
				validUntil = SAML.ToDateTime(xmlElement.GetAttribute("validUntil").Trim());
			}

			if (xmlElement.HasAttribute("cacheDuration"))
			{
				cacheDuration = new Duration(xmlElement.GetAttribute("cacheDuration").Trim());
			}

			// The signature is kept as the element itself, not rebuilt from fields, so that ToXml
			// can copy it unchanged into the output document.
			signature = XmlSignature.GetSignatureElement(xmlElement);

			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				if (childNode is XmlElement)
				{
					var childElement = (XmlElement)childNode;

					// Children outside the metadata namespace, and unknown metadata children, are
					// skipped without error.
					if (childElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:metadata"))
					{
						if (Extensions.IsValid(childElement))
						{
							// When several Extensions elements appear, each one replaces the last,
							// so only the final one is kept.
							extensions = new Extensions(childElement);
						}
						else if (childElement.LocalName.Equals("AffiliateMember"))
						{
							// Each member's text is trimmed. A member whose text is empty is still
							// added, as an empty ID.
							affiliateMembers.Add(new EntityIDType(childElement.InnerText.Trim()));
						}
						else if (KeyDescriptor.IsValid(childElement))
						{
							keyDescriptors.Add(new KeyDescriptor(childElement));
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the affiliation owner.
		/// </summary>
		public string AffiliationOwnerID
		{
			get
			{
				return affiliationOwnerID;
			}

			set
			{
				affiliationOwnerID = value;
			}
		}

		/// <summary>
		/// Gets or sets the ID.
		/// </summary>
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
		/// Gets or sets the when the metadata expires.
		/// </summary>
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
		/// Gets or sets how long the containing entity should cache metadata.
		/// </summary>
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
		/// Gets or sets the XML signature.
		/// </summary>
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
		/// Gets or sets the affiliation members.
		/// </summary>
		public IList<EntityIDType> AffiliateMembers
		{
			get
			{
				return affiliateMembers;
			}

			set
			{
				// The setter stores the given list reference as is, so later changes to that list
				// show up in ToXml.
				affiliateMembers = value;
			}
		}

		/// <summary>
		/// Gets or sets the key descriptors.
		/// </summary>
		public IList<KeyDescriptor> KeyDescriptors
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
		/// Serializes to XML.
		/// </summary>
		/// <returns>The XML representation.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = Xml.CreateDocument();

			// ToXml builds the element, and this overload makes it the root of a fresh document.
			XmlElement xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML representation.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			// The element is created but not attached. The caller must append it where it belongs
			// in xmlDocument.
			XmlElement xmlElement = xmlDocument.CreateElement("md", "AffiliationDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
			
			// An empty owner or ID is treated the same as null and written as no attribute.
			if (!string.IsNullOrEmpty(affiliationOwnerID))
			{
				xmlElement.SetAttribute("affiliationOwnerID", affiliationOwnerID);
			}

			if (!string.IsNullOrEmpty(id))
			{
				xmlElement.SetAttribute("ID", id);
			}

			if (validUntil != DateTime.MaxValue)
			{
				xmlElement.SetAttribute("validUntil", SAML.ToDateTimeString(validUntil));
			}

			if (cacheDuration != null)
			{
				xmlElement.SetAttribute("cacheDuration", cacheDuration.ToString());
			}

			// ImportNode copies the signature deeply into the target document, because an element
			// owned by another document cannot be appended directly.
			if (signature != null)
			{
				xmlElement.AppendChild(xmlDocument.ImportNode(signature, true));
			}

			if (extensions != null)
			{
				xmlElement.AppendChild(extensions.ToXml(xmlDocument));
			}

			// Children are written in a fixed order: signature, extensions, members, then key
			// descriptors. This order is independent of the order in which they were parsed.
			foreach (EntityIDType affiliateMember in affiliateMembers)
			{
				XmlElement affiliateMemberElement = xmlElement.OwnerDocument.CreateElement("md", "AffiliateMember", xmlElement.NamespaceURI);
				affiliateMemberElement.AppendChild(xmlElement.OwnerDocument.CreateTextNode(affiliateMember.ToString()));
				xmlElement.AppendChild(affiliateMemberElement);
			}

			foreach (KeyDescriptor keyDescriptor in keyDescriptors)
			{
				xmlElement.AppendChild(keyDescriptor.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
