using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The metadata entities descriptor element.
	/// </summary>
	public class EntitiesDescriptor
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("EntitiesDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Properties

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
		/// Gets or sets (optional) the name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets (optional) the extensions.
		/// </summary>
		public Extensions Extensions { get; set; }

		/// <summary>
		/// Gets or sets (optional) the entities descriptors.
		/// </summary>
		public IList<EntitiesDescriptor> EntitiesDescriptors { get; set; } = new List<EntitiesDescriptor>();

		/// <summary>
		/// Gets or sets the entity descriptors.
		/// </summary>
		public IList<EntityDescriptor> EntityDescriptors { get; set; } = new List<EntityDescriptor>();

		#endregion

		public EntitiesDescriptor()
		{
			License.Check();

			ID = RandomNumber.GenerateRandomID(32);
		}

		public EntitiesDescriptor(XmlElement xmlElement)
		{
			License.Check();

			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an entities descriptor.");
			}

			ValidUntil = xmlElement.GetDateTimeAttribute("validUntil");

			string cacheDuration = xmlElement.GetStringAttribute("cacheDuration");

			if (!String.IsNullOrEmpty(cacheDuration))
			{
				CacheDuration = new Duration(cacheDuration);
			}

			ID = xmlElement.GetStringAttribute("ID");
			Name = xmlElement.GetStringAttribute("Name");

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (Extensions.IsValid(childXmlElement))
				{
					Extensions = new Extensions(childXmlElement);
				}
				else if (IsValid(childXmlElement))
				{
					EntitiesDescriptors.Add(new EntitiesDescriptor(childXmlElement));
				}
				else if (EntityDescriptor.IsValid(childXmlElement))
				{
					EntityDescriptors.Add(new EntityDescriptor(childXmlElement));
				}
			}
		}

		/// <summary>
		/// Get the recursively searches for the entity descriptor.
		/// </summary>
		/// <param name="entityID">The entity ID.</param>
		/// <returns>The <see cref="EntityDescriptor"/> or null if no matching descriptor was found.</returns>
		public EntityDescriptor GetEntityDescriptor(string entityID)
		{
			EntityDescriptor entityDescriptor = EntityDescriptors.FirstOrDefault(e => entityID == e.EntityID.Uri);

			if (entityDescriptor != null)
			{
				return entityDescriptor;
			}

			foreach (EntitiesDescriptor entitiesDescriptor in EntitiesDescriptors)
			{
				entityDescriptor = entitiesDescriptor.GetEntityDescriptor(entityID);

				if (entityDescriptor != null)
				{
					return entityDescriptor;
				}
			}

			return null;
		}

		/// <summary>
		/// Get recursively all the entity descriptors.
		/// </summary>
		/// <returns>The entity descriptors.</returns>
		public IList<EntityDescriptor> GetAllEntityDescriptors()
		{
			var entityDescriptors = new List<EntityDescriptor>();

			entityDescriptors.AddRange(EntityDescriptors);

			foreach (EntitiesDescriptor entitiesDescriptor in EntitiesDescriptors)
			{
				entityDescriptors.AddRange(entitiesDescriptor.GetAllEntityDescriptors());
			}

			return entityDescriptors;
		}

		/// <summary>
		/// Returns the <see cref="EntitiesDescriptor"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="EntitiesDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml()
		{
			XmlDocument xmlDocument = XmlExtensions.CreateDocument();
			XmlElement xmlElement = ToXml(xmlDocument);

			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Returns the <see cref="EntitiesDescriptor"/> as a XML element.
		/// </summary>
		/// <param name="xmlDocument">The xml document.</param>
		/// <returns>The <see cref="EntitiesDescriptor"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "EntitiesDescriptor", "urn:oasis:names:tc:SAML:2.0:metadata");

			xmlElement.SetDateTimeAttribute("validUntil", ValidUntil);
			xmlElement.SetStringAttribute("cacheDuration", CacheDuration?.ToString());
			xmlElement.SetStringAttribute("ID", ID);
			xmlElement.SetStringAttribute("Name", Name);

			xmlElement.AddChild(Extensions?.ToXml(xmlDocument));

			foreach (EntitiesDescriptor entitiesDescriptor in EntitiesDescriptors)
			{
				xmlElement.AddChild(entitiesDescriptor.ToXml(xmlDocument));
			}

			foreach (EntityDescriptor entityDescriptor in EntityDescriptors)
			{
				xmlElement.AddChild(entityDescriptor.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
