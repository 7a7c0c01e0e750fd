using System;
using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The affiliation descriptor class defines the entities that form a single affiliation group and logically represents a set of Role Descriptors.
	/// </summary>
	public class AffiliationDescriptor
	{
		/// <summary>
		/// The XML element is validated to ensure it is an affiliation descriptor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AffiliationDescriptor", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// The unique identifier of the entity that owns the affiliation group.
		/// </summary>
		public string AffiliationOwnerID { get; set; }

		/// <summary>
		/// The optional unique identifier for the affiliation group.
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// The optional end date of the metadata validity in UTC. The metadata document becomes invalid after this date.
		/// </summary>
		public DateTime? ValidUntil { get; set; }

		/// <summary>
		/// The optional duration indicating how long the metadata can be cached.
		/// </summary>
		public Duration CacheDuration { get; set; }

		/// <summary>
		/// The optional affiliation extensions.
		/// </summary>
		public Extensions Extensions { get; set; }

		/// <summary>
		/// The affiliation group's affiliate members.
		/// </summary>
		public IList<AffiliateMember> AffiliateMembers { get; set; } = new List<AffiliateMember>();

		/// <summary>
		/// The affiliation group's key descriptors.
		/// </summary>
		public IList<KeyDescriptor> KeyDescriptors { get; set; } = new List<KeyDescriptor>();

		/// <summary>
		/// Construct an instance of an affiliation descriptor.
		/// </summary>
		public AffiliationDescriptor()
		{
			ID = RandomNumber.GenerateRandomID(32);
		}

		/// <summary>
		/// Construct an instance of an affiliation descriptor from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AffiliationDescriptor(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an affiliation descriptor.");

			AffiliationOwnerID = xmlElement.GetStringAttribute("affiliationOwnerID");
			ID = xmlElement.GetStringAttribute("ID");
			ValidUntil = xmlElement.GetDateTimeAttribute("validUntil");

			string cacheDuration = xmlElement.GetStringAttribute("cacheDuration");

			if (!string.IsNullOrEmpty(cacheDuration))
				CacheDuration = new Duration(cacheDuration);

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				if (Extensions.IsValid(childXmlElement))
					Extensions = new Extensions(childXmlElement);
				else if (AffiliateMember.IsValid(childXmlElement))
					AffiliateMembers.Add(new AffiliateMember(childXmlElement));
				else if (KeyDescriptor.IsValid(childXmlElement))
					KeyDescriptors.Add(new KeyDescriptor(childXmlElement));
			}
		}

		/// <summary>
		/// Get the XML representation within its own document.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml()
		{
			var xmlDocument = XmlExtensions.CreateDocument();
			var xmlElement = ToXml(xmlDocument);
			xmlDocument.AppendChild(xmlElement);

			return xmlElement;
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AffiliationDescriptor", Saml2Constants.METADATA_NS);

			xmlElement.SetStringAttribute("affiliationOwnerID", AffiliationOwnerID);
			xmlElement.SetStringAttribute("ID", ID);
			xmlElement.SetDateTimeAttribute("validUntil", ValidUntil);
			xmlElement.SetStringAttribute("cacheDuration", CacheDuration?.ToString());

			xmlElement.AddChild(Extensions?.ToXml(xmlDocument));

			foreach (var affiliateMember in AffiliateMembers)
			{
				xmlElement.AddChild(affiliateMember.ToXml(xmlDocument));
			}

			foreach (var keyDescriptor in KeyDescriptors)
			{
				xmlElement.AddChild(keyDescriptor.ToXml(xmlDocument));
			}

			return xmlElement;
		}
	}
}
