/*
 * Models a metadata group that can hold nested groups and single entity descriptors, and converts
 * it between XML and objects in both directions. The XML constructor checks the element's name and
 * namespace and copies the trimmed attributes. It then picks up the signature element and walks
 * the direct children, recursing into nested groups, so one call builds the whole tree.
 * GetEntityDescriptor searches that tree depth-first. ToXml writes the attributes and children
 * back in a fixed order, and treats default field values such as DateTime.MaxValue as absent.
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
	/// Encapsulates an entities descriptor.
	/// </summary>
	public class EntitiesDescriptor
	{
		string id;
		/// <summary>
		/// DateTime.MaxValue stands for "no validUntil": ToXml omits the attribute while the field
		/// holds it, so setting ValidUntil to DateTime.MaxValue also removes the attribute from the
		/// output.
		/// </summary>
		DateTime validUntil = DateTime.MaxValue;
		Duration cacheDuration;
		string name;
		XmlElement signature;
		Extensions extensions;
		IList<EntitiesDescriptor> entitiesDescriptors = new List<EntitiesDescriptor>();
		IList<EntityDescriptor> entityDescriptors = new List<EntityDescriptor>();

		/// <summary>
		/// Determines if an XML element corresponds to an entities descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if the XML element corresponds to an entities descriptor.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			// Both the local name and the namespace must match, and string.Equals compares
			// ordinally. An EntitiesDescriptor element in another namespace, or spelled in another
			// case, is rejected.
			return xmlElement.LocalName.Equals("EntitiesDescriptor") &&
				xmlElement.NamespaceURI.Equals(SAML.MetadataNamespaceURI);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EntitiesDescriptor()
		{
			Utility.License.Check();

			// Only objects built in code get a generated ID. A parsed element without an ID
			// attribute leaves id null, so ToXml then writes no ID.
			id = SAML.CreateID();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EntitiesDescriptor(XmlElement xmlElement)
		{
			Utility.License.Check();

			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not an entities descriptor.");

			// A missing attribute leaves its field at the default. A present one is trimmed first,
			// so " abc " is stored as "abc".
			if (xmlElement.HasAttribute("ID"))
				id = xmlElement.GetAttribute("ID").Trim();

			if (xmlElement.HasAttribute("validUntil"))
				validUntil = SAML.ToDateTime(xmlElement.GetAttribute("validUntil").Trim());

			if (xmlElement.HasAttribute("cacheDuration"))
				cacheDuration = new Duration(xmlElement.GetAttribute("cacheDuration").Trim());
	  
			if (xmlElement.HasAttribute("Name"))
				name = xmlElement.GetAttribute("Name").Trim();

			// Read the signature.
			signature = XmlSignature.GetSignatureElement(xmlElement);

			// Read the other child XML elements.
			foreach (XmlNode childNode in xmlElement.ChildNodes)
			{
				// Only element children are examined, so text, comments and whitespace are
				// skipped. Elements that match no branch, including the signature picked up above,
				// are ignored.
				if (childNode is XmlElement)
				{
					XmlElement childElement = (XmlElement)childNode;

					// A second Extensions element overwrites the first, so only the last one
					// survives. Nested groups recurse through this same constructor and build
					// their own subtrees.
					if (Metadata.Extensions.IsValid(childElement))
						extensions = new Extensions(childElement);
					else if (IsValid(childElement))
						entitiesDescriptors.Add(new EntitiesDescriptor(childElement));
					else if (EntityDescriptor.IsValid(childElement))
						entityDescriptors.Add(new EntityDescriptor(childElement));
				}
			}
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
		/// Gets and sets the name.
		/// </summary>
		public string Name
		{
			get {return name;}
			set {name = value;}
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
		/// Gets and sets the entities descriptors.
		/// </summary>
		public IList<EntitiesDescriptor> EntitiesDescriptors
		{
			get {return entitiesDescriptors;}
			set {entitiesDescriptors = value;}
		}

		/// <summary>
		/// Gets and sets the entity descriptors.
		/// </summary>
		public IList<EntityDescriptor> EntityDescriptors
		{
			get {return entityDescriptors;}
			set {entityDescriptors = value;}
		}

		/// <summary>
		/// Get the entity descriptor of the specified entity ID.
		/// </summary>
		/// <param name="entityID">The entity ID.</param>
		/// <returns>The entity descriptor.</returns>
		public EntityDescriptor GetEntityDescriptor(string entityID)
		{
			// Direct entries are checked before any nested group, and the first exact, ordinal
			// match wins. If an ID appears both here and deeper in the tree, the entry at this
			// level is returned.
			foreach (EntityDescriptor entityDescriptor in entityDescriptors)
				if (entityID == entityDescriptor.EntityID.URI)
					return entityDescriptor;

			foreach (EntitiesDescriptor nestedEntitiesDescriptor in entitiesDescriptors)
			{
				// Nested groups are searched in list order, each one fully and depth-first. A null
				// result only means "try the next group".
				EntityDescriptor entityDescriptor = nestedEntitiesDescriptor.GetEntityDescriptor(entityID);

				if (entityDescriptor != null)
					return entityDescriptor;
			}

			// Null is returned when nothing matches anywhere, including when both lists are empty.
			return null;
		}

		/// <summary>
		/// Represent as XML.
		/// </summary>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml()
		{
			// Makes the element the root of a new document, so the returned element has an owner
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
			// The element is created in the caller's document but not attached; the caller appends
			// it. The stored signature is deep-copied with ImportNode, because a node owned by
			// another document cannot be appended directly. Children always follow the order
			// signature, extensions, nested groups, then entity descriptors.
			XmlElement xmlElement = xmlDocument.CreateElement(
				SAML.MetadataNamespacePrefix, "EntitiesDescriptor", SAML.MetadataNamespaceURI);

			// ID. Optional.
			if (!string.IsNullOrEmpty(id))
				xmlElement.SetAttribute("ID", id);

			// Valid until. Optional.
			if (validUntil != DateTime.MaxValue)
				xmlElement.SetAttribute("validUntil", SAML.ToDateTimeString(validUntil));

			// Cache duration. Optional.
			if (cacheDuration != null)
				xmlElement.SetAttribute("cacheDuration", cacheDuration.ToString());

			// Name. Optional.
			if (!string.IsNullOrEmpty(name))
				xmlElement.SetAttribute("Name", name);

			// Signature. Optional.
			if (signature != null)
				xmlElement.AppendChild(xmlDocument.ImportNode(signature, true));

			// Extensions. Optional.
			if (extensions != null)
				xmlElement.AppendChild(extensions.ToXml(xmlDocument));

			// Child entities descriptors. Optional, zero or more.
			foreach (EntitiesDescriptor entitiesDescriptor in entitiesDescriptors)
				xmlElement.AppendChild(entitiesDescriptor.ToXml(xmlDocument));

			// Child entity descriptors. Optional, zero or more.
			foreach (EntityDescriptor entityDescriptor in entityDescriptors)
				xmlElement.AppendChild(entityDescriptor.ToXml(xmlDocument));

			return xmlElement;
		}
	}
}
